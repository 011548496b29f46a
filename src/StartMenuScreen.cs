#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
#endregion

namespace AvatarRailPanic
{
    /// <summary>
    /// The start screen of the game
    /// </summary>
    internal class StartMenuScreen : MenuScreen
    {
        BaseModel mainMenu;
        Camera camera;
        ContentManager Content;

        // Textures for the background and the button
        Texture2D texBackground;
        Texture2D texButton;

        /// <summary>
        /// Holds only the last frame's elapsed milliseconds, not a running total.
        /// </summary>
        float time = 0;
        PlayerIndex playerIndex;
        /// <summary>
        /// Set by the first A press so that further presses during the transition cannot queue
        /// another loading screen. LoadContent clears it.
        /// </summary>
        bool flagStart;
        /// <summary>
        /// Counts down the blink cycle. It starts at zero, so the first frame only arms it and
        /// draws no button.
        /// </summary>
        TimeSpan timerBlinkButton;
        #region Initialization
        /// <summary>
        /// Constructor.
        /// </summary>
        public StartMenuScreen()
            : base("START")
        {
            // disable all menu transitions
            IsPopup = false;
            menuTitleVisible = false;
            transitionEntry = false;
            boxEntries = false;
            TransitionOnTime = TimeSpan.FromSeconds(0.3);
            TransitionOffTime = TimeSpan.FromSeconds(0.3);

            positionEntry = new Vector2(750, 292);


        }
        #endregion
        /// <summary>
        /// Loads graphics content for this screen.
        /// </summary>
        public override void LoadContent()
        {
            // Created once and reused if content loads again. UnloadContent releases everything it
            // loaded.
            if (Content == null)
            {
                Content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            // initialize camera
            camera = new Camera(ScreenManager.GraphicsDevice.Viewport);
            camera.Add("CamMenu", new Vector3(0, 200, -2500), new Vector3(0, 350, 0),
                MathHelper.PiOver4, 1f, 100000f);
            camera.Set("CamMenu");
            camera.MotionBlend = false;
            camera.Type = CameraType.Static;

            mainMenu = null;

            // Resets the XACT Default category to full volume each time this screen loads.
            ScreenManager.AudioObjects.audioEngine.GetCategory("Default").SetVolume(1);

            // load images
            texBackground = Content.Load<Texture2D>("Textures\\screen_background_start");
            texButton = Content.Load<Texture2D>("Textures\\button_A");


            flagStart = false;

        }


        /// <summary>
        /// Unloads graphics content for this screen.
        /// </summary>
        public override void UnloadContent()
        {
            Content.Unload();
        }


        /// <summary>
        /// Disposes the model and textures and skips finalization for this instance.
        /// </summary>
        public override void Release()
        {
            Dispose(true);
            GC.SuppressFinalize(this); 
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mainMenu != null)
                {
                    mainMenu.Dispose();
                    mainMenu = null;
                }
                camera = null;
                if (texBackground != null)
                {
                    texBackground.Dispose();
                    texBackground = null;
                }
                if (texButton != null)
                {
                    texButton.Dispose();
                    texButton = null;
                }
            }
        }
        #region Update and Draw
        /// <summary>
        /// Responds to user input, changing the selected entry and accepting or cancelling the menu.
        /// </summary>
        /// <param name="input"></param>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            // We pass in our ControllingPlayer, which may either be null (to
            // accept input from any player) or a specific index. If we pass a null
            // controlling player, the InputState helper returns to us which player
            // actually provided the input. We pass that through to our PlayerIndex,
            // so it can be returned from this screen.


            if (!flagStart && input.IsNewButtonPress(Buttons.A, ControllingPlayer, out playerIndex))
            {
                // The playerIndex filled in by IsNewButtonPress is the pad that pressed A, and it
                // goes to the loading screen as the controlling player. Only A starts the game
                // here; Space, Enter and Start are not checked.
                flagStart = true;
                ScreenManager.AudioObjects.soundBank.PlayCue("Menu_Confirm");
                LoadingScreen.Load(ScreenManager, false, playerIndex,
                                           null, new LoadHiScoresMenuScreen());
            }
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Further down, the camera closes time/800 of its distance to (0, 400, -1000) each
            // frame. At 16.7 ms that is about 2%, so it eases in without quite arriving.
            camera.Update(gameTime);
            Matrix view = camera.GetView();
            Matrix projection = camera.GetProjection();


            // rotate the board

            if (mainMenu != null)
            {
                // Below, rotationY advances 0.00006 rad per elapsed millisecond, about 0.06 rad
                // per second at any frame rate.
                mainMenu.alpha = (float)TransitionAlpha / 255;

                // change de extra modifier instead of changing this->World
                mainMenu.RotationMatrix =
                    Matrix.CreateRotationY(mainMenu.rotationY += time * 0.00006f);
            }

            // update camera
            camera.Position = Vector3.Lerp(camera.Position,
                new Vector3(0, 400, -1000), time / 800f);

            // draw alphable models
            if (mainMenu != null)
            {
                // draw models
                BlendState originalBlend = ScreenManager.GraphicsDevice.BlendState;
                // The previous blend state is restored so later drawing is unaffected.
                ScreenManager.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                mainMenu.Draw(ScreenManager.GraphicsDevice.Viewport.AspectRatio, view, projection);
                ScreenManager.GraphicsDevice.BlendState = originalBlend;
            }

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Viewport originalViewport = ScreenManager.GraphicsDevice.Viewport;

            Rectangle viewport = new Rectangle(0, 0, originalViewport.Width, originalViewport.Height);
            // 1280 is the reference width: at 1920 pixels, text and button scale by 1.5. The fixed
            // positions are not scaled.
            float factorScale = ScreenManager.GraphicsDevice.Viewport.Width / 1280f;

            // draw button screen
            SpriteFont font = ScreenManager.fontMessageBox;


            Vector2 position = Vector2.Zero;

            //sprite rotation
            Vector2 origin = Vector2.Zero;
            Color color = Color.White * TransitionAlpha;
            Color colorShadow = Color.Black * TransitionAlpha;

            ScreenManager.FadeBackBufferToBlack(TransitionAlpha);

            // The background gets its own opaque batch so it fully covers the faded back buffer,
            // ignoring its alpha channel.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
            spriteBatch.Draw(texBackground, viewport, color);
            spriteBatch.End();

            // Text and button need alpha blending for their soft edges and the transition fade.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            position.X = 760;
            position.Y = 245;

            string text = Strings.Press;
            origin = Vector2.Zero;
            // The shadow is drawn first, one scaled pixel down and right, so the text covers it.
            spriteBatch.DrawString(font, text, position + new Vector2(1 * factorScale, 1 * factorScale),
                    colorShadow, 0.0f, origin, 1.0f * factorScale, SpriteEffects.None, 0.0f);

            spriteBatch.DrawString(font, text, position, color, 0.0f, origin, 1.0f * factorScale, SpriteEffects.None, 0.0f);

            // The second phrase starts 170 pixels right of the first. The button is drawn 68
            // pixels left of it, in the gap.
            position.X += 170;


            text = Strings.ToStart;
            spriteBatch.DrawString(font, text, position + new Vector2(1 * factorScale, 1 * factorScale),
    colorShadow, 0.0f, origin, 1.0f * factorScale, SpriteEffects.None, 0.0f);

            spriteBatch.DrawString(font, text, position, color, 0.0f, origin, 1.0f * factorScale, SpriteEffects.None, 0.0f);

            timerBlinkButton = timerBlinkButton - gameTime.ElapsedGameTime;


            double totalMilliseconds = 800;
            double halfMilliseconds = totalMilliseconds / 2;

            // The button shows while 400 < remaining < 800 ms, the first half of each cycle. At
            // 600 ms remaining it is drawn; at 300 ms it is hidden.
            if ((timerBlinkButton.TotalMilliseconds > halfMilliseconds) &&
                (timerBlinkButton.TotalMilliseconds < totalMilliseconds))
            {
                spriteBatch.Draw(
                    texButton, new Vector2(position.X - 68, position.Y - 5),
                    null, color, 0.0f, new Vector2(0, 0), factorScale * 0.65f, SpriteEffects.None, 0.0f);
            }

            if (timerBlinkButton.TotalMilliseconds <= 0)
            {
                // Any time past zero is dropped, so one cycle lasts 800 ms plus up to one frame.
                timerBlinkButton = TimeSpan.FromMilliseconds(totalMilliseconds);
            }

            spriteBatch.End();

            // Runs after this screen's sprites, so anything the base class draws appears over
            // them.
            base.Draw(gameTime);

        }
        #endregion
    }

    /// <summary>
    /// Helper for reading input from keyboard and gamepad. This class tracks both
    /// the current and previous state of both input devices, and implements query
    /// properties for high level input actions such as "move up through the menu"
    /// or "pause the game".
    /// </summary>
    public class InputState
    {
        /// <summary>
        /// Matches the four PlayerIndex values; each index i is cast straight to PlayerIndex.
        /// </summary>
        public const int MaxInputs = 4;

        public readonly KeyboardState[] CurrentKeyboardStates;
        public readonly GamePadState[] CurrentGamePadStates;

        public readonly KeyboardState[] LastKeyboardStates;
        public readonly GamePadState[] LastGamePadStates;

        public readonly bool[] GamePadWasConnected;

        /// <summary>
        /// Constructs a new input state.
        /// </summary>
        public InputState()
        {
            CurrentKeyboardStates = new KeyboardState[MaxInputs];
            CurrentGamePadStates = new GamePadState[MaxInputs];

            LastKeyboardStates = new KeyboardState[MaxInputs];
            LastGamePadStates = new GamePadState[MaxInputs];

            GamePadWasConnected = new bool[MaxInputs];
        }

        /// <summary>
        /// Reads the latest state of the keyboard and gamepad.
        /// </summary>
        public void Update()
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                // The previous state must be saved before reading the new one, or new-press checks
                // compare a state with itself and never fire.
                LastKeyboardStates[i] = CurrentKeyboardStates[i];
                LastGamePadStates[i] = CurrentGamePadStates[i];

                CurrentKeyboardStates[i] = Keyboard.GetState((PlayerIndex)i);
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);

                // Keep track of whether a gamepad has ever been connected, so we can detect if it is unplugged.
                if (CurrentGamePadStates[i].IsConnected)
                {
                    // Never cleared, so it stays true after the pad is unplugged; that is what
                    // lets a disconnect be noticed.
                    GamePadWasConnected[i] = true;
                }
            }
        }

        /// <summary>
        /// Helper for checking if a key was newly pressed during this update.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player. When a keypress
        /// is detected, the output playerIndex reports which player pressed it.
        /// </summary>
        public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer,
                                                 out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;
                return (CurrentKeyboardStates[i].IsKeyDown(key) &&
                        LastKeyboardStates[i].IsKeyUp(key));
            }
            else
            {
                // Players are tried in order One to Four, and the first match wins. With no match,
                // playerIndex is left as Four from the last call.
                return (IsNewKeyPress(key, PlayerIndex.One, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Two, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Three, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// Helper for checking if a button was newly pressed during this update. The
        /// controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player. When a button press
        /// is detected, the output playerIndex reports which player pressed it.
        /// </summary>
        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer,
                                                     out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (CurrentGamePadStates[i].IsButtonDown(button) &&
                        LastGamePadStates[i].IsButtonUp(button));
            }
            else
            {
                // Same order as IsNewKeyPress, and playerIndex is Four when nothing matched.
                return (IsNewButtonPress(button, PlayerIndex.One, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Two, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Three, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// Checks for a "menu select" input action.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player. When the action
        /// is detected, the output playerIndex reports which player pressed it.
        /// </summary>
        public bool IsMenuSelect(PlayerIndex? controllingPlayer,
                                 out PlayerIndex playerIndex)
        {
            // The first matching input decides playerIndex. With a specific controlling player, it
            // is that player either way.
            return (IsNewKeyPress(Keys.Space, controllingPlayer, out playerIndex) ||
                    IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex));
        }


        /// <summary>
        /// Checks for a "menu cancel" input action.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player. When the action
        /// is detected, the output playerIndex reports which player pressed it.
        /// </summary>
        public bool IsMenuCancel(PlayerIndex? controllingPlayer,
                                 out PlayerIndex playerIndex)
        {
            // Escape and Back also count as pause, so one press satisfies both checks.
            return (IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex));
        }


        /// <summary>
        /// Checks for a "menu up" input action.
        /// The controllingPlayer parameter specifies which player to read
        /// input for. If this is null, it will accept input from any player.
        /// </summary>
        public bool IsMenuUp(PlayerIndex? controllingPlayer)
        {
            // Discarded; callers only learn whether the action happened.
            PlayerIndex playerIndex;

            return (IsNewKeyPress(Keys.Up, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex));
        }


        /// <summary>
        /// Checks for a "menu down" input action.
        /// The controllingPlayer parameter specifies which player to read
        /// input for. If this is null, it will accept input from any player.
        /// </summary>
        public bool IsMenuDown(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;

            return (IsNewKeyPress(Keys.Down, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex));
        }


        /// <summary>
        /// True when the pad of that player was connected once and is not now.
        /// </summary>
        public bool IsControllerDisconnected(int playerIndex, InputState input)
        {
            return !input.CurrentGamePadStates[playerIndex].IsConnected &&
                   input.GamePadWasConnected[playerIndex];
        }

        /// <summary>
        /// Checks for a "pause the game" input action.
        /// The controllingPlayer parameter specifies which player to read
        /// input for. If this is null, it will accept input from any player.
        /// </summary>
        public bool IsPauseGame(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;

            return (IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex));
        }
    }
}
