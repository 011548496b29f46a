// Stand-in for a game controller: a virtual pad attached through the SDL2 library that MonoGame
// loads, fed every frame from the keyboard (A, B, X, Y buttons; Enter Start; Backspace Back;
// arrow keys the left thumbstick and the DPad). A real controller keeps working beside it.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace VirtualInput
{
    public class KeyboardGamePad : GameComponent
    {
        const string Sdl = "libSDL2-2.0.so.0";

        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(Sdl)] static extern void SDL_JoystickUpdate();

        // SDL game-controller button numbers for each key.
        static readonly (Keys key, int button)[] buttons =
        {
            (Keys.A, 0), (Keys.B, 1), (Keys.X, 2), (Keys.Y, 3), (Keys.Back, 4), (Keys.Enter, 6),
            (Keys.Up, 11), (Keys.Down, 12), (Keys.Left, 13), (Keys.Right, 14),
        };

        readonly IntPtr joystick;

        /// <summary>
        /// Must be created after the Game constructor has started SDL.
        /// </summary>
        public KeyboardGamePad(Game game)
            : base(game)
        {
            UpdateOrder = int.MinValue;
            joystick = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
            SDL_JoystickUpdate();
        }

        public override void Update(GameTime gameTime)
        {
            KeyboardState keys = Keyboard.GetState();
            foreach (var (key, button) in buttons)
                SDL_JoystickSetVirtualButton(joystick, button, (byte)(keys.IsKeyDown(key) ? 1 : 0));
            SDL_JoystickSetVirtualAxis(joystick, 0, Axis(keys, Keys.Left, Keys.Right));
            SDL_JoystickSetVirtualAxis(joystick, 1, Axis(keys, Keys.Up, Keys.Down));
            SDL_JoystickUpdate();
        }

        static short Axis(KeyboardState keys, Keys negative, Keys positive)
        {
            return (short)((keys.IsKeyDown(positive) ? 32767 : 0) - (keys.IsKeyDown(negative) ? 32767 : 0));
        }
    }
}
