using Microsoft.Xna.Framework;
#if !NETFX_CORE
using Microsoft.Xna.Framework.GamerServices;
#endif

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using VirtualInput;

namespace AvatarRailPanic
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class GameStateManagementGame : Game
    {
        private AudioObjects audio;
        public GraphicsDeviceManager graphics;

        ScreenManager screenManager;

        bool logoScreen = true;

        public GameStateManagementGame()
            : base()
        {
            Content.RootDirectory = "Content";

            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferMultiSampling = true;
            graphics.IsFullScreen = true;

            IsFixedTimeStep = false;

            audio.audioEngine = new AudioEngine("Content/Audio/AvatarEscape.xgs");
            audio.waveBank = new WaveBank(audio.audioEngine, "Content/Audio/Wave Bank.xwb");
            audio.soundBank = new SoundBank(audio.audioEngine, "Content/Audio/Sound Bank.xsb");

            Components.Add(new GamerServicesComponent(this));
            Components.Add(new KeyboardGamePad(this));

            // Create the screen Manager component.
            screenManager = new ScreenManager(this, graphics, audio);
            Components.Add(screenManager);

            if (logoScreen)
            {
                screenManager.AddScreen(new LogoMenuScreen(), null);
            }
            else
            {
                LoadingScreen.Load(screenManager, false, null, null, new StartMenuScreen());
            }
        }

        protected override void Update(GameTime gameTime)
        {
            Utils.RunGameThreadWork();
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.Clear(Color.Black);

            // The real drawing happens inside the screen manager component.
            base.Draw(gameTime);
        }
    }

    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            using (GameStateManagementGame game = new GameStateManagementGame())
            {
                game.Run();
            }
        }
    }
}
