/*
 * Runs one session of a runner game on the roof of a moving train. The avatar switches between
 * three lanes, jumps coloured barrels with the matching face button, and collects or dodges
 * objects that the spawner sends along the track. LoadContent starts load on a worker thread, and
 * the loadingContent flag keeps Update, Draw and HandleInput away from every field until load has
 * built the models, camera, train, scenery and spawner. After that, HandleInput reads the pad and
 * moves the avatar, Update steps the game, jump, fall, animation and level state machines, and
 * Draw renders the scene, runs the get-ready countdown, eases the camera and calls CollisionTest.
 * Collision outcomes flow into PlayerSetError, SetGameOver and the score, and LevelSetUp
 * reconfigures the spawner and train on top of the settings earlier levels left.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;
using System.Globalization;
using System.Threading;

using BloomPostprocess;

namespace AvatarRailPanic
{
    /// <summary>
    /// Keeps all session state in fields shared by Update, Draw and the input handlers. Several
    /// timers and eases advance in Draw rather than Update: the get-ready timer, invulnerability
    /// blinking, the level-up message and the camera angles. Their pace therefore follows the
    /// number of drawn frames.
    /// </summary>
    class GameplayScreen : GameScreen
    {
        private enum Sounds
        {
            Sound_Name_01,
            Sound_Name_02,
            Sound_Name_03,
            max
        }

        /// <summary>
        /// Created on the first run of load and emptied in UnloadContent; every model, texture and
        /// animation clip of this screen is loaded through it.
        /// </summary>
        ContentManager Content;

        Game mainGame;
        GraphicsDevice graphicsDevice;

        public BoundingSphereRenderer bsr;
        public BoundingBoxRenderer bbr;

        /// <summary>
        /// The Camera field and the Camera type share a name, so inside this class Camera means the
        /// instance.
        /// </summary>
        private Camera Camera;
        /// <summary>
        /// Orbit angles in degrees. Update turns them into Camera.RotationMatrix, and Draw eases
        /// them toward a different target for each game state. ResetGame starts cameraX at -180,
        /// half a turn from the play angle of 0.
        /// </summary>
        private float cameraX, cameraY;  // Camera Orbit
       
        BloomComponent bloom;

        int bloomSettingsIndex = 6;
                
        #region Player
        
        /// <summary>
        /// Mutable state of the single player: roof position, lane target, the jump and fall
        /// sub-state machines, timers, energy, score and lighting. The fields are public because
        /// Update, Draw, HandleAvatarInput and CollisionTest read and write them directly instead
        /// of going through methods.
        /// </summary>
        public class Player
        {
            /// <summary>
            /// Upper bound for energy. Reset starts there, the panino pickup clamps to it, and
            /// DrawUI divides by it, so 100 energy gives a full 208 pixel bar.
            /// </summary>
            public const int maxEnergy = 100;

            /// <summary>
            /// Start point and running height. Y 10 is the roof level that landing and the Run
            /// check clamp to. After a fall the player returns to Y 10 and Z -4050 but keeps the
            /// current X.
            /// </summary>
            public const float defaultX = 0;
            public const float defaultY = 10;
            public const float defaultZ = -4050;

            public Matrix world;
            public ePlayerState State;
            public int energy;
            public Vector3 position;                   // Model position
            /// <summary>
            /// Target for the ease in AvatarUpdate on X and Z. Lane changes write only this field
            /// and let the ease move position.
            /// </summary>
            public Vector3 position_blend;                   // Target position
            public Vector3 defaultAmbientColor = new Vector3(0.8f,0.8f,0.8f);
            public Vector3 defaultLightColor = new Vector3(0.2f, 0.4f, 1);
            public Vector3 defaultLightDirection = new Vector3(0, 0.6f, -0.6f);

            /// <summary>
            /// Jump phase read by Update: 0 no jump, 1 start, 2 rising, 3 falling, 4 landed and
            /// waiting for the swirl timer. HandleAvatarInput moves it from 0 to 1, and a swirl can
            /// only start in phase 3.
            /// </summary>
            public int stateAddYJump;

            /// <summary>
            /// Vertical speed in units per millisecond. Update multiplies or divides it by
            /// addYJumpStep once per call, so the curve is per call rather than per millisecond.
            /// The jump and the fall both use these two fields.
            /// </summary>
            public float addYJump;
            public float addYJumpStep;

            /// <summary>
            /// Fall phase: 0 none, 1 start, 2 dropping below the roof, 3 hidden while timerFallDown
            /// runs. PlayerSetErrorFall sets 1, and the fall case that finishes sets it back to 0.
            /// </summary>
            public int stateFallDown;

            /// <summary>
            /// timerInvulnerability and timerBlink are counted down in Draw while State is
            /// Invulnerability, and timerFallDown in the fall phase 3. timerKick is only compared
            /// with zero, and jumps and swirls need it to be zero.
            /// </summary>
            public TimeSpan timerInvulnerability;
            public TimeSpan timerBlink;
            public TimeSpan timerFallDown;
            public TimeSpan timerKick;

            /// <summary>
            /// visible hides the avatar during the wait after a fall. controlEnabled gates
            /// HandleAvatarInput and is cleared by falls and by SetGameOver.
            /// </summary>
            public bool visible;
            public bool controlEnabled;

            /// <summary>
            /// Playback speed of the Run clip. SetTrainSpeed sets it to four times the train speed,
            /// so 0.38 gives 1.52.
            /// </summary>
            public float runSpeed;

            public int coinsGet;
            public int score;

            public Vector3 rotation;

            /// <summary>
            /// swirl is set by a second A press while falling from a jump. timerSwirl holds jump
            /// phase 4 for 800 ms from that press.
            /// </summary>
            public bool swirl;
            public TimeSpan timerSwirl;

            /// <summary>
            /// Lighting that AvatarUpdate copies to the avatar renderer. The coin-only phase tints
            /// lightColor red and later puts defaultLightColor back.
            /// </summary>
            public Vector3 lightColor, ambientColor, lightDirection;

            public BaseModel modelSwirl;
            public BaseModel modelShadow;

            /// <summary>
            /// Face button that started the current jump. CollisionTest compares it with the colour
            /// of a barrel under the player, and an A jump also clears train gaps safely. Reset
            /// stores Start, which matches no barrel.
            /// </summary>
            public Buttons buttonUsedToJump;

            /// <summary>
            /// Each footstep cue plays once per Run cycle; Update clears both flags when it
            /// restarts the Run clip.
            /// </summary>
            public bool playSoundStepLeft;
            public bool playSoundStepRight;

            public Player()
            {
                Reset();
            }

            /// <summary>
            /// Returns the gameplay fields to their start values and puts the player at the default
            /// point, in the Play state with full energy. It leaves timerInvulnerability,
            /// timerBlink, timerFallDown, addYJump, addYJumpStep and the two models untouched.
            /// </summary>
            public void Reset()
            {
                State = ePlayerState.Play;
                world = Matrix.Identity;
                stateAddYJump = 0;
                stateFallDown = 0;
                visible = true;
                controlEnabled = true;
                position = new Vector3(defaultX, defaultY, defaultZ);
                position_blend = position;
                timerKick = TimeSpan.Zero;
                runSpeed = 1;
                coinsGet = 0;
                score = 0;
                rotation = Vector3.Zero;
                swirl = false;
                timerSwirl = TimeSpan.Zero;
                energy = maxEnergy;
                ambientColor = defaultAmbientColor;
                lightColor = defaultLightColor;
                lightDirection = defaultLightDirection;
                playSoundStepLeft = false;
                playSoundStepRight = false;
                buttonUsedToJump = Buttons.Start;
            }

            /// <summary>
            /// Draws the shadow model flat at Y 8, just below the running height, under the
            /// player's X and Z, so it stays on the roof while the player is in the air. The blend
            /// and depth states are saved first and restored at the end, so the 3D pass that calls
            /// this continues with its own states.
            /// </summary>
            public void DrawShadow(GraphicsDevice graphicsDevice, Matrix view, Matrix projection, float time)
            {
                float alpha = 0.5f;

                BlendState blend_state = graphicsDevice.BlendState;
                DepthStencilState depthStencil = graphicsDevice.DepthStencilState;

                modelShadow.Position = new Vector3(position.X, 8, position.Z);
                modelShadow.Scale = .5f;
                if (stateAddYJump > 0)
                {
                    // During a jump the alpha follows the vertical speed: 0.5 * 1.2 / 1.2 = 0.5 at
                    // takeoff, and it fades as the rise slows toward zero.
                    modelShadow.alpha = alpha * addYJump / 1.2f;
                }
                else
                {
                    // On the roof the alpha eases back toward 0.5 by time / 100 of the remaining
                    // gap per call, about a sixth at 16.7 ms.
                    modelShadow.alpha = MathHelper.Lerp(modelShadow.alpha, alpha, time / 100);
                }

                // Alpha blending makes the shadow translucent, and with depth testing off the roof
                // it lies on cannot hide it.
                graphicsDevice.BlendState = BlendState.AlphaBlend;
                graphicsDevice.DepthStencilState = DepthStencilState.None;
                modelShadow.Draw(graphicsDevice.Viewport.AspectRatio, view, projection);

                graphicsDevice.BlendState = blend_state;
                graphicsDevice.DepthStencilState = depthStencil;
            }

            #region IDisposable Members

            /// <summary>
            /// Called from GameplayScreen.Dispose through player.Dispose; releases the swirl and
            /// shadow models.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Only the managed branch does any work; each model is checked for null and nulled, so
            /// a second call finds nothing left to free.
            /// </summary>
            protected void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (modelSwirl != null)
                    {
                        modelSwirl.Dispose();
                        modelSwirl = null;
                    }

                    if (modelShadow != null)
                    {
                        modelShadow.Dispose();
                        modelShadow = null;
                    }
                }
            }

            #endregion


         }

        /// <summary>
        /// The one Player of the session. It is created in the constructor, reset after a game over
        /// and disposed in Dispose.
        /// </summary>
        Player player;

        #endregion

        #region Input
        /// <summary>
        /// Current and previous pad states. HandleAvatarInput treats a button as pressed only when
        /// it is down now and was not down before, and HandleInput copies current to previous after
        /// the avatar input has run.
        /// </summary>
        KeyboardState currKeyboardState = new KeyboardState();
        KeyboardState prevKeyboardState = new KeyboardState();
        GamePadState currGamePadState = new GamePadState();
        GamePadState prevGamePadState = new GamePadState();

        #endregion

        #region Collisions

        /// <summary>
        /// Used for the sphere-to-sphere tests between the ground probe and the train's gap markers
        /// in CollisionTest.
        /// </summary>
        Collisions Collision;

        #endregion

        #region Sound
        /// <summary>
        /// audio comes from ScreenManager in load. soundCategory is the "Default" category: its
        /// volume follows the user's sound option, and SetGameOver stops it at once.
        /// </summary>
        AudioObjects audio;
        AudioCategory soundCategory;

        #endregion

        #region UI GUI
        SpriteBatch spriteBatch;
        SpriteFont font;
        SpriteFont fontTitle;
        SpriteFont fontSmall;
        SpriteFont fontBig;
        SpriteFont fontPoints;
        SpriteFont fontMessageBox;
       
        /// <summary>
        /// Shared random source for idle clip choice, footstep timing, flame particles and the
        /// loading barrel texture.
        /// </summary>
        Random rnd;

        #endregion

        #region Loading

        /// <summary>
        /// True from construction until the last step of load. Update, HandleInput and Draw check
        /// it first, because load runs on another thread and fills these fields one at a time.
        /// </summary>
        bool loadingContent = false;
        
        public Texture2D texUITime;
        public Texture2D texUIPlayerEnergy;
        public Texture2D texBox;
        public Texture2D[] texLoadingBarrel;
        public Texture2D texLoading;

        /// <summary>
        /// Loading screen state: the barrel's horizontal offset from the safe-area centre, a tint
        /// that pulses once a second, and which of the three barrel textures is shown.
        /// </summary>
        public int loadingBarrelAddX;
        public Color loadingColor;
        public int loadingBarrelIndex;

        #endregion

        #region Messages
        /// <summary>
        /// Floating texts such as point values and the barrel multiplier. Draw draws each entry,
        /// and UpdateMessage drops those whose active flag has gone false.
        /// </summary>
        List<Message> listMessage = new List<Message>();
        

        #endregion

        #region Objects

        List<BaseModel> listModel = new List<BaseModel>();

        Vector3 lightPosition = new Vector3(0, 1500, 0);

        /// <summary>
        /// Pulse effect: after Start, scaleAdd climbs from 1 to scaleAddMax, snaps back to 1 and
        /// repeats, and switches itself off after the fourth pulse.
        /// </summary>
        public class InterfaceFeedback
        {
            public float scaleAdd;
            public int counter;
            public bool active;
            float scaleAddMax;

            public InterfaceFeedback()
            {
                active = false;
                scaleAdd = 1;
                counter = 0;
                scaleAddMax = 2;
            }

            /// <summary>
            /// Ignored while a pulse is running, so repeated calls neither restart it nor change
            /// its maximum.
            /// </summary>
            public void Start(float scale_add_max)
            {
                if (active == true)
                {
                    return;
                }

                active = true;
                scaleAdd = 1;
                counter = 0;

                scaleAddMax = scale_add_max;
            }

            /// <summary>
            /// At 16.7 ms per call scaleAdd grows by about 0.1, so with a maximum of 2 one pulse
            /// takes about ten calls. The call that finds scaleAdd at or above the maximum resets
            /// it and counts a pulse, and once counter passes 3 the effect turns off.
            /// </summary>
            public void Update(GameTime gameTime)
            {
                float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

                if (active)
                {
                    if (scaleAdd < scaleAddMax)
                    {
                        scaleAdd += time * 0.006f;
                    }
                    else
                    {
                        counter++;
                        scaleAdd = 1;
                        if (counter > 3)
                        {
                            active = false;
                        }
                    }
                }
            }
        }

        InterfaceFeedback interfaceNotifyTimer = new InterfaceFeedback();

        /// <summary>
        /// Invisible sphere that follows the player's body. The orbit camera targets it, and
        /// gameObjects.CollisionTest checks pickups and obstacles against it.
        /// </summary>
        BaseModel dummy;
        /// <summary>
        /// Second sphere kept at Y 0 below the player, a height that does not change during a jump.
        /// It detects what lies under the player, such as train gaps and jumped barrels.
        /// </summary>
        BaseModel dummyJumpBarrelCollisionTest;

        #endregion

        #region Score

        /// <summary>
        /// Points per event. Barrel jumps are also multiplied by scoreBarrelMultiplier, which runs
        /// from 1 to 10, so one jump earns between 400 and 4000.
        /// </summary>
        public const int scoreCoin = 10;
        public const int scoreCoinsBag = 30;
        public const int scoreBarrelJump = 400;
        public const int scoreBarrelCrash = 800;
        public const int scoreBoxCrash = 150;

        /// <summary>
        /// Combo state for barrel jumps. Each scored jump sets the timer to 1 s, and Update counts
        /// it down and resets the multiplier to 1 when it runs out.
        /// </summary>
        TimeSpan timerBarrelMultiplier;
        int scoreBarrelMultiplier;

        #endregion

        #region UserInterface

        /// <summary>
        /// Group separator and no decimals. With the en-US culture used here, 12345 becomes
        /// "12,345".
        /// </summary>
        public const string scoreFormat = "#,0";

        /// <summary>
        /// Cached HUD texts and the values they were built from, so DrawUI formats a new string
        /// only when the score or level changes.
        /// </summary>
        string textUILevel, textUIScore, textUIHiScore;
        int numUILevel, numUIScore, numUIHiScore;
                
        /// <summary>
        /// Screen area in which the HUD, countdown, level-up text and loading screen are laid out.
        /// load sets it, and DrawLoading waits until it is no longer empty.
        /// </summary>
        Rectangle safeArea = new Rectangle();

        Rectangle UIborderFactor;
        /// <summary>
        /// Pixel offsets at the 1280 wide base size; DrawUI multiplies them by its width scale.
        /// </summary>
        public const int UIborderFactorLeft = 20;
        public const int UIborderFactorRight = 20;
        public const int UIborderFactorTop = 16;
        public const int UIborderFactorBottom = 16;

        /// <summary>
        /// Hides the HUD during the new hi-score celebration; ResetGame turns it back on.
        /// </summary>
        bool drawUserInterface;

        bool bDisplayDebugInfos = false;

        /// <summary>
        /// Frame counter, the last computed rate and the time gathered since the last computation;
        /// Draw updates them.
        /// </summary>
        int frame_rate_count = 0;
        int frame_rate = 0;
        TimeSpan frame_rate_time = TimeSpan.Zero;

        /// <summary>
        /// Game components created in load: smoke, two point effects and the flame effect used
        /// during the coin-only phase.
        /// </summary>
        ParticleSystem particleSmokeMed, particlePoint01, particlePoint02, particleInvulnerability01;

        #endregion

        #region Other
        
        
        #region TESTO
        Color levelMsgColor = new Color(0, 255, 255);
        Color levelMsgColorHiLight = new Color(255, 200, 0);

        #endregion

        #endregion


        #region GameState

        /// <summary>
        /// GetReady and Play drive the main switch in Update, and GameOver runs its own sub-state
        /// machine.
        /// </summary>
        enum eGameState { GetReady, Play, Pause, GameOver };

        eGameState gameState;


        #endregion

        #region GetReady

        /// <summary>
        /// Length of the get-ready phase in ms. GameOver case 0 reuses it as the length of the
        /// hi-score celebration.
        /// </summary>
        public const double GetReadyMsec = 7000;

        /// <summary>
        /// Counted down in Draw from 7000 ms. Update starts play at 1000 ms, and the countdown
        /// keeps running below zero until its text has faded.
        /// </summary>
        TimeSpan timerGetReady;
        /// <summary>
        /// Keeps each new countdown text at full alpha for 400 ms before it fades.
        /// </summary>
        TimeSpan timerGetReadyMessage;

        float countdownAlpha;
        string countdownText;

        /// <summary>
        /// Step of the get-ready sequence run in Draw: 0 wait one second, 1 trial notice, 2
        /// controls screen, 3 music, 4 countdown, 5 done.
        /// </summary>
        int stateGetReady;

        #endregion


        #region Level Up

        /// <summary>
        /// Level-up text state. The alpha is the colour multiplier, and the scale starts at 2 and
        /// shrinks in Draw.
        /// </summary>
        float levelUpMsgApha;
        float levelUpMsgScale;
        /// <summary>
        /// Highest level LevelSetUp configures. Update only advances while level is below this
        /// value, so the last level lasts until the game ends.
        /// </summary>
        public const int MaxLevels = 20;
        #endregion

        #region EndLevel

        /// <summary>
        /// While nonzero it blocks both pausing and avatar control; ResetGame sets it to 0.
        /// </summary>
        int endLevelState;

        #endregion

        #region GameOver

        /// <summary>
        /// GameOver sub-state and its timer, both set by SetGameOver and stepped by Update.
        /// </summary>
        int stateGameOver;
        TimeSpan timerGameOver;

        /// <summary>
        /// True while the final score is being celebrated as a new hi-score. It changes the camera,
        /// the dummy height, the drawn world and the avatar's final clip.
        /// </summary>
        bool addNewHiScore;

        #endregion

        /// <summary>
        /// Both are created at the end of load and reset after each game over.
        /// </summary>
        Train train;
        Scenery scenery;

        #region Animations

        // Main player
        AvatarRenderer avatarRenderer;
        /// <summary>
        /// Filled asynchronously from the signed-in gamer, or at random when there is none or the
        /// gamer's description is invalid.
        /// </summary>
        AvatarDescription avatarDescription;

        /// <summary>
        /// The four idle clips, indexed by AnimationType minus Idle1.
        /// </summary>
        AvatarAnimation[] AvatarAnimationIdle;
        AvatarAnimation AvatarAnimationWin;

        /// <summary>
        /// Indexed by AnimationType. load fills the Run and Jump slots.
        /// </summary>
        CustomAvatarAnimation.CustomAvatarAnimationPlayer[] customAnimations;

        /// <summary>
        /// Facial expression passed to every avatar draw. The idle choice sets an angry mouth and
        /// the win clip sets laughing eyes and mouth.
        /// </summary>
        AvatarExpression customExpression;

        /// <summary>
        /// Pose from whichever clip Update advanced last; Draw hands it to the avatar renderer.
        /// </summary>
        IList<Matrix> currentBoneTransforms;

        /// <summary>
        /// The values double as array indexes. Run and Jump select customAnimations slots 0 and 1,
        /// and Idle1 to Idle4 map to AvatarAnimationIdle 0 to 3 after subtracting Idle1, so the
        /// order of the members matters.
        /// </summary>
        public enum AnimationType
        {
            Run,
            Jump,
            Win,
            Idle1,
            Idle2,
            Idle3,
            Idle4
        }


        /// <summary>
        /// Decides which clip Update advances and which input HandleAvatarInput accepts: jumps from
        /// Run, swirls from Jump.
        /// </summary>
        AnimationType currentAnimationType;

        /// <summary>
        /// World scale of the avatar: 40 normally, eased toward 0 in the last second of a hi-score
        /// celebration, and back to 40 in ResetGame.
        /// </summary>
        float avatarScale;
        /// <summary>
        /// Set before the first avatar request so Update does not start a second one while the
        /// asynchronous request is pending.
        /// </summary>
        bool avatarLoading;

        #endregion

        #region GameObjects

        /// <summary>
        /// Drawn at Z -8000 behind the scene while the world is visible.
        /// </summary>
        BaseModel skybox;
        /// <summary>
        /// Spawner and mover for coins, obstacles and pickups. load registers each type, and
        /// LevelSetUp turns types on and off and tunes them per level.
        /// </summary>
        GameObjects gameObjects;

        #endregion

        #region Level

        /// <summary>
        /// 0 waits for the level time to pass, 1 advances the level or ends a trial game, 2 is
        /// entered only at the trial end and matches no case, so no further level changes happen.
        /// </summary>
        int stateLevelUp;

        /// <summary>
        /// Play time spent in the current level. It grows only in the Play state and is zeroed by
        /// LevelSetUp.
        /// </summary>
        TimeSpan timerLevelDuration;
        /// <summary>
        /// Play time a level lasts, set in each LevelSetUp case.
        /// </summary>
        TimeSpan levelDuration;
        int level;
        /// <summary>
        /// Orbit values for the Play state: yaw 0, pitch -23 degrees, distance 400.
        /// </summary>
        public const float defaultCameraX = 0;
        public const float defaultCameraY = -23;
        public const float defaultCameraDistance = 400;

        #endregion

        #region Stato Coin Only

        /// <summary>
        /// Coin-only bonus phase started by a coins bag: 0 off, 1 set up on the next Update, 2 wait
        /// until gameObjects reports no seconds left.
        /// </summary>
        int stateGetCoinsOnly;
        /// <summary>
        /// Train speed at the start of the coin-only phase, restored when the phase ends.
        /// </summary>
        float trainSpeedBackup;

        /// <summary>
        /// Last message created; each new message is also added to listMessage.
        /// </summary>
        Message msg;

        /// <summary>
        /// Last level reachable in trial mode. The trial notice shows this number, and Update ends
        /// the game when that level's time runs out.
        /// </summary>
        const int TrialMaxLevel = 6;

        #endregion

        /// <summary>
        /// Sets transition times and builds the objects that exist before loading, leaving the
        /// heavy work to load.
        /// </summary>
        public GameplayScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(1.2);
            TransitionOffTime = TimeSpan.FromSeconds(1.0);

            rnd = new Random();

            Collision = new Collisions();

            // Four idle slots and ten custom animation slots, indexed through AnimationType.
            AvatarAnimationIdle = new AvatarAnimation[4];
            customAnimations = new CustomAvatarAnimation.CustomAvatarAnimationPlayer[10];

            customExpression = new AvatarExpression();

            player = new Player();
            // ResetGame reads player.score, so the player must exist first; a new Player has score
            // 0.
            ResetGame();

            // Raised here so frames that arrive before the loader thread runs already see the
            // loading screen.
            loadingContent = true;

            // A zero timer makes the first DrawLoading call tick at once, because subtracting the
            // first frame's time makes it negative.
            timerMessageLoading = TimeSpan.Zero;
            textMessageLoading = "";
            loadingCounter = 0;

            // The loading barrel starts 1000 px right of centre, and DrawLoading moves it 200 px
            // left each second.
            loadingBarrelAddX = 1000;

            // Next(0, 2) returns 0 or 1, so the first barrel is one of the first two textures.
            loadingBarrelIndex = rnd.Next(0, 2);
        }

        /// <summary>
        /// Returns screen-level state to the start of a get-ready phase: score text, barrel combo,
        /// game-over and get-ready state machines, avatar scale, coin-only phase and camera angles.
        /// It runs from the constructor and from GameOver case 3 after player.Reset, so the score
        /// text shows 0 again.
        /// </summary>
        public void ResetGame()
        {
            #region UserInterface


            numUIScore = player.score;
            textUIScore = player.score.ToString(scoreFormat, new CultureInfo("en-US"));

            #endregion

            // An expired timer with multiplier 1 means the next barrel jump starts a new chain.
            timerBarrelMultiplier = TimeSpan.Zero;
            scoreBarrelMultiplier = 1;

            #region Game Over
            drawUserInterface = true;
            countdownText = " ";
            countdownAlpha = 255;
            endLevelState = 0;

            stateGameOver = 0;

            addNewHiScore = false;
            #endregion

            #region GetReady
            drawUserInterface = true;
            avatarScale = 40;

            stateGetCoinsOnly = 0;

            gameState = eGameState.GetReady;
            // Setting the timer back to 7000 ms and stateGetReady to 0 replays the whole get-ready
            // sequence, including the controls screen and the countdown.
            timerGetReady = TimeSpan.FromMilliseconds(GetReadyMsec);
            stateGetReady = 0;
            #endregion

            // Half a turn from the play angle. Draw eases it toward -1 during get-ready, so the
            // camera swings around the avatar before the run starts.
            cameraX = -180;
            cameraY = defaultCameraY; 
        }

        /// <summary>
        /// Starts load on a new thread and returns at once. Until load clears loadingContent, Draw
        /// shows the loading animation and the other handlers return early.
        /// </summary>
        public override void LoadContent()
        {
            Thread ThreadObj = new Thread(load);
            ThreadObj.Start();
        }


        /// <summary>
        /// Builds everything the session needs, in an order where later steps use earlier ones:
        /// content manager and shared resources, particle systems, player models, textures, the two
        /// dummies, the camera that targets dummy, animations, sound, train, scenery, the spawner's
        /// default settings per type, then level 1. It runs off the main thread, and
        /// loadingContent, cleared as its very last step, is the only signal to the rest of the
        /// class.
        /// </summary>
        private void load()
        {
            #region Load 3D Models
            // Keeps the guard raised for the whole build, whatever the flag held before.
            loadingContent = true;

            // Only the first run creates the manager; a later run reuses it.
            if (Content == null)
                Content = new ContentManager(ScreenManager.Game.Services, @"Content");

            // Fonts, device, sprite batch and audio are shared objects owned by ScreenManager;
            // this screen only keeps references to them.
            font = this.ScreenManager.font;
            fontTitle = this.ScreenManager.fontTitle;
            fontSmall = this.ScreenManager.fontSmall;
            fontBig = this.ScreenManager.fontBig;
            fontPoints = this.ScreenManager.fontPoints;
            fontMessageBox = this.ScreenManager.fontMessageBox;

            // XNA draws components in ascending DrawOrder. At -1000 the screen manager draws
            // before the particle systems at -100, so particles appear over this screen's 3D
            // scene.
            ScreenManager.DrawOrder = -1000;
            mainGame = ScreenManager.Game;
            graphicsDevice = ScreenManager.GraphicsDevice;
            spriteBatch = ScreenManager.SpriteBatch;
            audio = ScreenManager.AudioObjects;

            // DrawLoading waits for this value, since it lays the loading screen out inside the
            // safe area.
            safeArea = Utils.GetSafeArea(graphicsDevice, 95);

            #region Particle
            // Each particle system is its own game component that the game updates and draws.
            // UnloadContent later removes them by type name.
            particleSmokeMed = new ParticleSystem(mainGame, Content, "ParticleEffects/Particle_Smoke_Med");
            particleSmokeMed.DrawOrder = -100;

            particlePoint01 = new ParticleSystem(mainGame, Content, "ParticleEffects/Particle_Point_01");
            particlePoint01.DrawOrder = -100;

            particlePoint02 = new ParticleSystem(mainGame, Content, "ParticleEffects/Particle_Point_02");
            particlePoint02.DrawOrder = -100;

            particleInvulnerability01 = new ParticleSystem(mainGame, Content, "ParticleEffects/Particle_Fire_01");
            particleInvulnerability01.DrawOrder = -100;

            // Registered with the game only after all four exist.
            Utils.AddComponent(mainGame, particleSmokeMed);
            Utils.AddComponent(mainGame, particlePoint01);
            Utils.AddComponent(mainGame, particlePoint02);
            Utils.AddComponent(mainGame, particleInvulnerability01);


            #endregion

            // modelSwirl stays inactive until HandleAvatarInput starts a swirl.
            player.modelSwirl = new BaseModel(mainGame, Content,
                "swirl", null, null, null);
            player.modelSwirl.Active = false;

            player.modelShadow = new BaseModel(mainGame, Content,
                "shadow", null, null, null);

            bsr = null;
            bbr = null;


            texUIPlayerEnergy = Content.Load<Texture2D>(@"Textures\ui_energy");
            texBox = Content.Load<Texture2D>(@"Textures\box");

            // Three barrel textures, matching the index range 0 to 2 that DrawLoading clamps to.
            texLoadingBarrel = new Texture2D[3];
            texLoadingBarrel[0] = Content.Load<Texture2D>(@"Textures\loading_barrel_01");
            texLoadingBarrel[1] = Content.Load<Texture2D>(@"Textures\loading_barrel_02");
            texLoadingBarrel[2] = Content.Load<Texture2D>(@"Textures\loading_barrel_03");

            texLoading = Content.Load<Texture2D>(@"Textures\loading");

            // Sphere collision and no visibility: the body sphere for object hits and the camera's
            // orbit target.
            dummy = new BaseModel(mainGame, Content,
                "dummy",
                bsr, null, null);
            dummy.CollisionType = CollisionType.BoundingSphere;
            dummy.Visible = false;


            // Same model and setup as dummy, but Update keeps it at Y 0 as the probe under the
            // player.
            dummyJumpBarrelCollisionTest = new BaseModel(mainGame, Content,
                "dummy",
                bsr, null, null);
            dummyJumpBarrelCollisionTest.CollisionType = CollisionType.BoundingSphere;
            dummyJumpBarrelCollisionTest.Visible = false;
            



            dummy.Visible = false;

            // Skybox model; Draw places it at Z -8000 each frame.
            skybox = new BaseModel(mainGame, Content,
                "skybox",
                null, null, null);

            #region Camera
            // Single orbit camera around dummy at defaultCameraDistance. Update rebuilds its
            // rotation from cameraX and cameraY every frame.
            Camera = new Camera(this.ScreenManager.GraphicsDevice.Viewport);

            Camera.Add("Cam_01",
                new Vector3(0, 120, 500),  // Position
                new Vector3(0, 0, 0),  // Target
                MathHelper.ToRadians(45), // Field of view.
                1,
                100000);

            Camera.Set("Cam_01");

            Camera.MotionBlend = true;
            Camera.MotionBlendAmount = 100;

            Camera.OrbitDistance = defaultCameraDistance;
            Camera.Type = CameraType.Orbit;
            Camera.Position = player.position;

            // Starts the camera's blend from Z 3000, far from the player's Z of -4050.
            Camera.SetPositionBlend(new Vector3(player.position.X, player.position.Y + 10, 3000));

            // dummy starts at the player's position and becomes the orbit target; Update moves it
            // with the player from then on.
            dummy.Position = player.position;
            Camera.TargetObject = dummy;
            #endregion

            #endregion

            
            // Clears any rumble left over from an earlier screen.
            Utils.GamePadResetVibration(this.ScreenManager.playerIndex);

        
            UIborderFactor.X = 35;
            UIborderFactor.Y = 26;

            UIborderFactor.Width = 35;
            UIborderFactor.Height = 20;


            #region Animations
           
            // Run clip, stored in the slot whose index equals AnimationType.Run.
            CustomAvatarAnimation.CustomAvatarAnimationData animationData = Content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("AvatarAnimations/Run");

            customAnimations[(int)AnimationType.Run] = new CustomAvatarAnimation.CustomAvatarAnimationPlayer(
                animationData.Name, animationData.Length, animationData.Keyframes, animationData.ExpressionKeyframes);

            // The jump clip is registered 700 ms shorter than its data, and jumps start it 700 ms
            // in, so only the middle part plays. A 2000 ms clip, for example, would play from 700
            // to 1300 ms.
            animationData = Content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("AvatarAnimations/Jump");
            TimeSpan len = TimeSpan.FromMilliseconds((animationData.Length.TotalMilliseconds) - 700);

            customAnimations[(int)AnimationType.Jump] = new CustomAvatarAnimation.CustomAvatarAnimationPlayer(
                animationData.Name, len, animationData.Keyframes, animationData.ExpressionKeyframes);
                        

            // Fills the four idle slots from consecutive presets starting at value 4, so Idle1 to
            // Idle4 map onto them in order.
            for (int i = 0; i < AvatarAnimationIdle.Length; i++)
                AvatarAnimationIdle[i] = new AvatarAnimation((AvatarAnimationPreset)(4 + i));

            // Clip played when a new hi-score is celebrated.
            AvatarAnimationWin = new AvatarAnimation(AvatarAnimationPreset.Celebrate);

            // Starts with a random idle pose, which Update keeps replacing during GetReady.
            AvatarPlayAnimationRndIdle();

            #endregion

            #region Sound
            // The sound effects volume comes from the user options held by ScreenManager.
            soundCategory = this.ScreenManager.AudioObjects.audioEngine.GetCategory("Default");
            soundCategory.SetVolume(ScreenManager.userOptionsVolSoundFx);
            
            #endregion

            // Train and scenery are built after the camera and content manager they depend on.
            train = new Train(mainGame, Content, graphicsDevice, bsr, null);
            scenery = new Scenery(mainGame, Content, graphicsDevice, bsr, null);

            // Spawner shared by every object type; each type below is registered with a model and
            // spawn settings before LevelSetUp turns any on.
            gameObjects = new GameObjects(mainGame, Content, graphicsDevice, bsr, ScreenManager.AudioObjects.soundBank, -3000);
            // Coins have no sequence settings here. Every level case that needs them sets their
            // spacing and run length, starting with level 1.
            gameObjects.InitType(SequenceType.Coin, "coin");
            gameObjects.SetRotationSpeed(SequenceType.Coin, 0, 0.001f, 0);
            gameObjects.SetRandomPlacement(SequenceType.Coin, true, false);
            gameObjects.SetPositionStart(SequenceType.Coin, 0, 28);

            // Panino pickups come one at a time; level 4 first activates them and later levels
            // change spacing and run length.
            gameObjects.InitType(SequenceType.Panino, "panino");
            gameObjects.SetInterSpace(SequenceType.Panino, 100);
            gameObjects.SetMinMaxSequence(SequenceType.Panino, 1, 1);
            gameObjects.SetRotationSpeed(SequenceType.Panino, 0, 0.002f, 0);
            gameObjects.SetRandomPlacement(SequenceType.Panino, true, false);
            gameObjects.SetPositionStart(SequenceType.Panino, 0, 38);

            // Crows come one at a time with wide spacing. Levels 9 and 12 turn them on and move
            // them from side to side across the lanes.
            gameObjects.InitType(SequenceType.Crow, "crow");
            gameObjects.SetInterSpace(SequenceType.Crow, 6000);
            gameObjects.SetMinMaxSequence(SequenceType.Crow, 1, 1);
            gameObjects.SetRotationSpeed(SequenceType.Crow, 0, 0, 0);
            gameObjects.SetRandomPlacement(SequenceType.Crow, true, false);
            gameObjects.SetPositionStart(SequenceType.Crow, 0, 30);

            // Boxes use a smaller collision sphere than their model; level 2 first activates them.
            gameObjects.InitType(SequenceType.Box, "box");
            gameObjects.SetInterSpace(SequenceType.Box, 100);
            gameObjects.SetMinMaxSequence(SequenceType.Box, 1, 1);
            gameObjects.SetRotationSpeed(SequenceType.Box, 0, 0, 0);
            gameObjects.SetRandomPlacement(SequenceType.Box, true, false);
            gameObjects.SetPositionStart(SequenceType.Box, 0, 20);
            gameObjects.BoundingSphereRadiusAdjust(SequenceType.Box, .6f);

            // Coins bags start the coin-only phase when touched. Only level 9 activates them, and
            // level 10 turns them off.
            gameObjects.InitType(SequenceType.CoinsBag, "coins_bag");
            gameObjects.SetInterSpace(SequenceType.CoinsBag, 3000);
            gameObjects.SetMinMaxSequence(SequenceType.CoinsBag, 1, 1);
            gameObjects.SetRotationSpeed(SequenceType.CoinsBag, 0, 0, 0);
            gameObjects.SetRandomPlacement(SequenceType.CoinsBag, true, false);
            gameObjects.SetPositionStart(SequenceType.CoinsBag, 0, 30);
            
            // Signals come in runs of 1 to 3 here without random placement. The gap levels 5, 7,
            // 11, 16 and 19 raise the run lengths and turn them on.
            gameObjects.InitType(SequenceType.Signal_Left, "signal_left");
            gameObjects.SetInterSpace(SequenceType.Signal_Left, 200);
            gameObjects.SetMinMaxSequence(SequenceType.Signal_Left, 1, 3);
            gameObjects.SetRotationSpeed(SequenceType.Signal_Left, 0, 0, 0);
            gameObjects.SetRandomPlacement(SequenceType.Signal_Left, false, false);

            gameObjects.InitType(SequenceType.Signal_Right, "signal_right");
            gameObjects.SetInterSpace(SequenceType.Signal_Right, 200);
            gameObjects.SetMinMaxSequence(SequenceType.Signal_Right, 1, 3);
            gameObjects.SetRotationSpeed(SequenceType.Signal_Right, 0, 0, 0);
            gameObjects.SetRandomPlacement(SequenceType.Signal_Right, false, false);

            // The cage spins about X and gets an extra Z velocity like the barrels. Level 3 turns
            // it on, and no later level turns it off.
            gameObjects.InitType(SequenceType.Cage, "gabbia");
            gameObjects.SetInterSpace(SequenceType.Cage, 0);
            gameObjects.SetMinMaxSequence(SequenceType.Cage, 1, 1);
            gameObjects.SetRotationSpeed(SequenceType.Cage, 0.003f, 0, 0);
            gameObjects.SetRandomPlacement(SequenceType.Cage, false, false);
            gameObjects.SetPositionStart(SequenceType.Cage, 0, 60);
            gameObjects.SetVelocityAdjust(SequenceType.Cage, new Vector3(0, 0, 0.08f));
            gameObjects.BoundingSphereRadiusAdjust(SequenceType.Cage, .7f);
            gameObjects.SetPause(SequenceType.Cage, 0);

            
            // The four barrel types differ only in model. CollisionTest decides which face button
            // clears each one: A green, B red, X blue, Y yellow.
            gameObjects.InitType(SequenceType.Barrel_A_Green, "barrel_green");
            gameObjects.SetInterSpace(SequenceType.Barrel_A_Green, 100);
            gameObjects.SetMinMaxSequence(SequenceType.Barrel_A_Green, 1, 1);
            gameObjects.SetRotationSpeed(SequenceType.Barrel_A_Green, 0.004f, 0, 0);
            gameObjects.SetRandomPlacement(SequenceType.Barrel_A_Green, true, false);
            gameObjects.SetPositionStart(SequenceType.Barrel_A_Green, 0, 26);
            gameObjects.SetVelocityAdjust(SequenceType.Barrel_A_Green, new Vector3(0, 0, 0.08f));

            gameObjects.InitType(SequenceType.Barrel_B_Red, "barrel_red");
            gameObjects.SetInterSpace(SequenceType.Barrel_B_Red, 100);
            gameObjects.SetMinMaxSequence(SequenceType.Barrel_B_Red, 1, 1);
            gameObjects.SetRotationSpeed(SequenceType.Barrel_B_Red, 0.004f, 0, 0);
            gameObjects.SetRandomPlacement(SequenceType.Barrel_B_Red, true, false);
            gameObjects.SetPositionStart(SequenceType.Barrel_B_Red, 0, 26);
            gameObjects.SetVelocityAdjust(SequenceType.Barrel_B_Red, new Vector3(0, 0, 0.08f));

            gameObjects.InitType(SequenceType.Barrel_X_Blue, "barrel_blue");
            gameObjects.SetInterSpace(SequenceType.Barrel_X_Blue, 100);
            gameObjects.SetMinMaxSequence(SequenceType.Barrel_X_Blue, 1, 1);
            gameObjects.SetRotationSpeed(SequenceType.Barrel_X_Blue, 0.004f, 0, 0);
            gameObjects.SetRandomPlacement(SequenceType.Barrel_X_Blue, true, false);
            gameObjects.SetPositionStart(SequenceType.Barrel_X_Blue, 0, 26);
            gameObjects.SetVelocityAdjust(SequenceType.Barrel_X_Blue, new Vector3(0, 0, 0.08f));

            gameObjects.InitType(SequenceType.Barrel_Y_Yellow, "barrel_yellow");
            gameObjects.SetInterSpace(SequenceType.Barrel_Y_Yellow, 100);
            gameObjects.SetMinMaxSequence(SequenceType.Barrel_Y_Yellow, 1, 1);
            gameObjects.SetRotationSpeed(SequenceType.Barrel_Y_Yellow, 0.004f, 0, 0);
            gameObjects.SetRandomPlacement(SequenceType.Barrel_Y_Yellow, true, false);
            gameObjects.SetPositionStart(SequenceType.Barrel_Y_Yellow, 0, 26);
            gameObjects.SetVelocityAdjust(SequenceType.Barrel_Y_Yellow, new Vector3(0, 0, 0.08f));

            

            // Level
            
            level = 1;


            stateLevelUp = 0;

            // Zero alpha keeps Draw from showing a level message, and LevelSetUp(1) starts none
            // because it does so only above level 1.
            levelUpMsgApha = 0;
            levelUpMsgScale = 2;
            LevelSetUp(level);

            // Clearing the flag last means Update, Draw and HandleInput never work on a half-built
            // screen.
            ScreenManager.music.Stop();
            loadingContent = false;
        }

        /// <summary>
        /// Unloads this screen's content, then removes every particle system and bloom component
        /// from the game's component list.
        /// </summary>
        public override void UnloadContent()
        {
            Content.Unload();

            bool loop = false;
            do
            {
                loop = false;
                for (int i = 0; i < mainGame.Components.Count; i++)
                {
                    // Components are matched by the text their ToString returns. Each removal
                    // shifts later indexes, so the scan restarts from the start after every
                    // removal and ends after a pass that removes nothing.
                    if (mainGame.Components[i].ToString().Contains("AvatarRailPanic.ParticleSystem") == true ||
                        mainGame.Components[i].ToString().Contains("BloomPostprocess.BloomComponent") == true)
                    {
                        mainGame.Components.RemoveAt(i);

                        loop = true;
                        break;
                    }
                }
            }
            while(loop == true);
        }

        /// <summary>
        /// Entry point the screen manager calls to free this screen; it runs the managed branch of
        /// Dispose.
        /// </summary>
        public override void Release()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees disposable members and drops references: models, camera, player, messages,
        /// particle systems, idle clips, dummies, textures and the avatar renderer. Each member is
        /// checked for null before use, so running it twice finds nothing left to free.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Free any other managed objects here.
                if (listModel != null)
                {
                    listModel.Clear();
                    listModel = null;
                }

                if (Camera != null)
                {
                    Camera.Dispose();
                    Camera = null;
                }

                rnd = null;

                #region Collisions

                Collision = null;

                #endregion

                bsr = null;
                bbr = null;
                Collision = null;

                //Player
                if (player != null)
                {
                    player.Dispose();
                    player = null;
                }

                //Messages
                if (listMessage != null)
                {
                    listMessage.Clear();
                    listMessage = null;
                }

                #region Particle
                if (particleSmokeMed != null)
                {
                    particleSmokeMed.Dispose();
                    particleSmokeMed = null;
                }

                if (particlePoint01 != null)
                {
                    particlePoint01.Dispose();
                    particlePoint01 = null;
                }

                if (particlePoint02 != null)
                {
                    particlePoint02.Dispose();
                    particlePoint02 = null;
                }

                if (particleInvulnerability01 != null)
                {
                    particleInvulnerability01.Dispose();
                    particleInvulnerability01 = null;
                }

                #endregion

                #region Animations

                if (AvatarAnimationIdle != null)
                {
                    for (int i = 0; i < AvatarAnimationIdle.Length; i++)
                    {
                        if (AvatarAnimationIdle[i] != null)
                        {
                            AvatarAnimationIdle[i].Dispose();
                            AvatarAnimationIdle[i] = null;
                        }
                    }
                }

                // The custom animation players are only dropped, not disposed.
                if (customAnimations != null)
                {
                    for (int i = 0; i < customAnimations.Length; i++)
                    {
                        if (customAnimations[i] != null)
                        {
                            customAnimations[i] = null;
                        }
                    }
                }

                #endregion

                if (dummy != null)
                {
                    dummy.Dispose();
                    dummy = null;
                }

                if (dummyJumpBarrelCollisionTest != null)
                {
                    dummyJumpBarrelCollisionTest.Dispose();
                    dummyJumpBarrelCollisionTest = null;
                }


                if(texUIPlayerEnergy != null)
                {
                    texUIPlayerEnergy.Dispose();
                    texUIPlayerEnergy = null;
                }

                if(texBox != null)
                {
                    texBox.Dispose();
                    texBox = null;
                }

                if (texLoadingBarrel != null)
                {
                    for(int i = 0; i < texLoadingBarrel.Length; i++)
                    {
                        if(texLoadingBarrel[i] != null)
                        {
                            texLoadingBarrel[i].Dispose();
                            texLoadingBarrel[i] = null;
                        }
                    }
                }

                if(texLoading != null)
                {
                    texLoading.Dispose();
                    texLoading = null;
                }

                // Also frees the avatar renderer if one was created.
                UnloadAvatar();
            }
        }


        #region Update
        /// <summary>
        /// Per-frame logic in a fixed order: camera, the game-state switch (scrolling world,
        /// get-ready hand-off, game-over sequence), fall and jump state machines, swirl effect,
        /// message clean-up, coin-only phase, avatar loading and animation, probe positions, combo
        /// timer and level progression.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (loadingContent == true) return;
            
            // While another screen is active only the rumble is cleared, so every timer that
            // Update owns stops under menus.
            if (IsActive == false)
            {
                Utils.GamePadResetVibration(this.ScreenManager.playerIndex);
                return;
            }

            // Frame time in ms, used as the per-call step of the jump, fall and easing formulas
            // below.
            float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Pitch by cameraY is applied first, then yaw by cameraX, both converted from degrees.
            // At cameraX -180 the camera sits half a turn around the avatar.
            Camera.RotationMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(cameraY)) *
                                              Matrix.CreateRotationY(MathHelper.ToRadians(cameraX));
            
            Camera.Update(gameTime);
            Camera.GetView();
            Camera.GetProjection();

            //gameState
            switch (gameState)
            {
                // The world scrolls only in Play: train, scenery and spawned objects move, and the
                // level clock runs.
                case eGameState.Play:

                    scenery.Update(gameTime);

                    train.Update(gameTime);

                    // Objects move along Z at the train speed. The last argument tells the spawner
                    // whether the train has a gap 1000 units ahead of the player, at Z -3050 for
                    // the default player Z of -4050.
                    gameObjects.Update(gameTime, new Vector3(0, 0, train.Speed), player.position.Z, train.WagonEmptySpaceInRange(player.position.Z + 1000));

                    timerLevelDuration += gameTime.ElapsedGameTime;

                    break;


                // Draw counts timerGetReady down. When it reaches 1000 ms, the moment the
                // countdown shows Strings.GO, play starts with the Run clip and the start and
                // train cues.
                case eGameState.GetReady:

                    if (timerGetReady <= TimeSpan.FromMilliseconds(1000))
                    {
                        AvatarPlayCustomAnimation((int)AnimationType.Run, 0, player.runSpeed);

                        // Zeroed here, but Draw keeps subtracting from it until the countdown has
                        // faded, so it goes negative.
                        timerGetReady = TimeSpan.Zero;
                        gameState = eGameState.Play;

                        audio.soundBank.PlayCue("Start");
                        audio.soundBank.PlayCue("Train");
                    }

                    break;

                case eGameState.GameOver:
                    switch (stateGameOver)
                    {
                        // Decides whether the score enters the table. It must beat the last entry,
                        // the storage device must pass the check, and a gamer must be signed in on
                        // this pad. A celebration lasts GetReadyMsec (7 s) with the HUD hidden;
                        // otherwise 2 s pass before the menu opens.
                        case 0:
                            ScreenManager.music.Stop();
                            Utils.GamePadResetVibration(this.ScreenManager.playerIndex);                            
                                                        
                            if (player.score > ScreenManager.hiScores[HiScoresSaveLoad.MaxHiScore - 1].score &&
                                HiScoresSaveLoad.CheckStorageDevice(ScreenManager.storageDevice) == true &&
                                Gamer.SignedInGamers[this.ScreenManager.playerIndex] != null)
                             {
                                 addNewHiScore = true;
                                 drawUserInterface = false;

                                 timerGameOver = TimeSpan.FromMilliseconds(GetReadyMsec);

                                 ScreenManager.music.Play("ARP_NewHiScore (fx)", ScreenManager.userOptionsVolMusic);
                             }
                             else
                             {
                                 addNewHiScore = false;
                                 timerGameOver = TimeSpan.FromMilliseconds(2000);
                             }

                            stateGameOver++;

                            break;

                        // Counts the game-over wait down. In the last second of a celebration the
                        // avatar scale eases toward 0 by time / 140 per call, about an eighth of
                        // the rest at 16.7 ms.
                        case 1:
                            timerGameOver -= gameTime.ElapsedGameTime;

                            if (addNewHiScore == true && timerGameOver < TimeSpan.FromMilliseconds(1000))
                            {
                                avatarScale = MathHelper.Lerp(avatarScale, 0, time / 140);
                            }

                            if (timerGameOver <= TimeSpan.Zero)
                            {
                                stateGameOver++;
                            }

                            break;

                        // Writes the new entry over the last slot, sorts the table downward and
                        // passes the entry's new position to the save screen. Without a new
                        // hi-score it opens the game-over menu instead.
                        case 2:
                            if (addNewHiScore == true)
                            {
                                ScreenManager.hiScores[HiScoresSaveLoad.MaxHiScore - 1].score = player.score;
                                ScreenManager.hiScores[HiScoresSaveLoad.MaxHiScore - 1].gamerTag =
                                    Gamer.SignedInGamers[this.ScreenManager.playerIndex].Gamertag;

                                // The counter starts at the last slot and drops by one per swap.
                                // Because only the new entry is out of order, each swap moves it
                                // up one slot, and the final value is handed to the save screen as
                                // its position.
                                int counter = HiScoresSaveLoad.MaxHiScore - 1;
                                bool loop;
                                // Passes repeat until one makes no swap. The comparison is strict,
                                // so a new score equal to an existing one stays below it.
                                do
                                {
                                    loop = true;
                                    for (int i = 0; i < ScreenManager.hiScores.Length - 1; i++)
                                    {
                                        if (ScreenManager.hiScores[i].score < ScreenManager.hiScores[i + 1].score)
                                        {
                                            loop = false;
                                            int scoreBk = ScreenManager.hiScores[i].score;
                                            string nameBk = ScreenManager.hiScores[i].gamerTag;
                                            ScreenManager.hiScores[i].score = ScreenManager.hiScores[i + 1].score;
                                            ScreenManager.hiScores[i].gamerTag = ScreenManager.hiScores[i + 1].gamerTag;
                                            ScreenManager.hiScores[i + 1].score = scoreBk;
                                            ScreenManager.hiScores[i + 1].gamerTag = nameBk;
                                            counter--;
                                        }
                                    }


                                } while (loop == false);
                                

                                // The table is passed by reference together with the new entry's
                                // index.
                                ScreenManager.AddScreen(new SaveHiScoresMenuScreen(
                                    ScreenManager.hiScores, counter),
                                    this.ScreenManager.playerIndex);
                            }
                            else
                            {
                                ScreenManager.AddScreen(new GameOverMenuScreen(),
                                    this.ScreenManager.playerIndex);
                            }

                            stateGameOver++;
                            break;

                        // Resets player, train, scenery, objects and screen state, then sets up
                        // level 1 again. ResetGame sets gameState to GetReady and stateGameOver to
                        // 0, so this case runs only once per game over.
                        case 3:
                            player.Reset();
                            train.Reset();
                            scenery.Reset();
                            gameObjects.Reset();
                            ResetGame();
                            AvatarPlayAnimationRndIdle();

                            level = 1;


                            stateLevelUp = 0;

                            levelUpMsgApha = 0;
                            levelUpMsgScale = 2;
                            LevelSetUp(level);
                            break;
                    }

                    break;
            }



            // Fall after running into a train gap. Speed starts at 0.25 units/ms and grows by 10%
            // per call, so at 16.7 ms per frame the drop from Y 10 to below -90 takes about 13
            // frames. Z moves with the train meanwhile.
            switch (player.stateFallDown)
            {
                // Control stays off for the whole fall and is given back only in case 3.
                case 1:
                    player.controlEnabled = false;
                    player.addYJump = .25f;
                    player.addYJumpStep = 1.1f;
                    player.stateFallDown++;
                    break;
                case 2:
                    player.addYJump *= player.addYJumpStep;
                    player.position = new Vector3(player.position.X,
                        player.position.Y -= time * player.addYJump, player.position.Z + time * train.Speed);

                    // -90 is the depth at which the fall counts as finished. The player is then
                    // moved back to the default start point and hidden.
                    if (player.position.Y < -90)
                    {
                        // The player stays hidden for 500 ms before reappearing.
                        player.timerFallDown = TimeSpan.FromMilliseconds(500);
                        player.position = new Vector3(player.position.X, Player.defaultY, Player.defaultZ);
                        player.visible = false;
                        player.stateFallDown++;
                    }
                    break;

                // After the wait the player reappears with 1.5 s of blinking invulnerability. If
                // the game has ended meanwhile, the state stays here and the avatar stays hidden.
                case 3:
                    player.timerFallDown -= gameTime.ElapsedGameTime;

                    if (player.timerFallDown <= TimeSpan.Zero)
                    {
                        if (gameState != eGameState.GameOver &&
                            gameState != eGameState.Pause)
                        {
                            player.visible = true;
                            player.controlEnabled = true;
                            player.timerInvulnerability = TimeSpan.FromMilliseconds(1500);

                            player.State = ePlayerState.Invulnerability;

                            player.stateFallDown = 0;
                        }
                    }
                    break;
            }




            #region Player State

            // Jump arc stepped once per call. Rise speed starts at 1.2 units/ms and is multiplied
            // by 0.6 until it rounds to 0.0, which takes seven calls and lifts the player about 49
            // units at 16.7 ms per frame. The fall then divides the speed by 0.85 per call until
            // the player is back at roof height.
            switch (player.stateAddYJump)
            {
                // Phase 1 only sets the takeoff speed, so the first movement happens on the next
                // call.
                case 1:
                    player.addYJump = 1.2f;
                    player.stateAddYJump++;
                    break;
                case 2:
                    player.position = new Vector3(player.position.X, player.position.Y += time * player.addYJump,
                        player.position.Z);
                    player.addYJumpStep = 0.6f;
                    player.addYJump *= player.addYJumpStep;

                    if (player.addYJump < 0)
                    {
                        player.addYJump = 0;
                    }

                    // Rounding to one decimal ends the rise once the speed falls below 0.05; after
                    // seven steps 1.2 * 0.6^7 is about 0.034.
                    if (Math.Round(player.addYJump, 1) == 0)
                    {
                        player.stateAddYJump++;
                    }

                    break;
                case 3:                    
                    if(player.swirl == false)
                    {
                        player.addYJumpStep = .85f;
                    }
                    else
                    {
                        player.addYJumpStep = .85f;
                    }

                    // Dividing by 0.85 makes the fall speed grow by about 18% per call, starting
                    // from the small value the rise left.
                    player.addYJump /= player.addYJumpStep;
                    player.position = new Vector3(player.position.X, player.position.Y -= time * player.addYJump,
                        player.position.Z);
                    
                    {
                        // Player.defaultY is the roof height the player runs at. Landing clamps
                        // to it exactly, so the Run check below does not see an offset.
                        if (player.position.Y <= Player.defaultY)
                        {
                            player.position = new Vector3(player.position.X, Player.defaultY, player.position.Z);
                            player.stateAddYJump++;
                        }
                    }
                    
                    break;

                // Without a swirl timerSwirl is already zero, so the jump ends on the next call.
                // After a swirl it waits until the swirl block below has counted the 800 ms down
                // and set it to exactly zero.
                case 4:
                    if(player.timerSwirl == TimeSpan.Zero)
                    {
                        player.stateAddYJump = 0;
                    }
                    break;
            }


            // During a swirl jump the avatar spins at 0.025 rad/ms, about four turns per second,
            // and timerSwirl counts down. Once it runs out it is set to exactly zero so that phase
            // 4 can see it.
            if(player.stateAddYJump > 0 && player.swirl == true)
            {
                player.rotation.Y += time * 0.025f;
               
                if (player.timerSwirl > TimeSpan.Zero)
                {
                    player.timerSwirl -= gameTime.ElapsedGameTime;
                }
                else
                {
                    player.timerSwirl = TimeSpan.Zero;
                }
            }

            // Only applies while neither the jump nor the fall controls Y, so it cannot cut an arc
            // short.
            if (currentAnimationType == AnimationType.Run &&
            player.stateAddYJump == 0 && player.stateFallDown == 0 && player.position.Y != Player.defaultY)
            {
                player.position = new Vector3(player.position.X, Player.defaultY, player.position.Z);
            }

            // During the coin-only phase, three flame particles per call start at the player's
            // position with random velocity components between 0 and 1 and a random orientation.
            if (stateGetCoinsOnly > 0)
            {
                Vector3 pos = new Vector3(player.position.X, player.position.Y, player.position.Z);

                for (int i = 0; i < 3; i++)
                {
                    particleInvulnerability01.AddParticle(pos, new Vector3((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble()), Matrix.CreateFromYawPitchRoll((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble()));
                }
            }
            #endregion

                        
            #region Player Swirl Jump

            // The swirl model fades in toward alpha 1 and scale 0.8 while swirling, then fades out
            // more slowly toward alpha 0 and scale 0.1. It follows the player and spins by 0.02
            // rad/ms.
            if (player.modelSwirl.Active)
            {
                player.modelSwirl.Position = player.position;
                if (player.swirl)
                {
                    player.modelSwirl.alpha = MathHelper.Lerp(player.modelSwirl.alpha, 1, time / 100);
                    player.modelSwirl.Scale = MathHelper.Lerp(player.modelSwirl.Scale, .8f, time / 100);


                }
                else
                {
                    player.modelSwirl.alpha = MathHelper.Lerp(player.modelSwirl.alpha, 0, time / 300);
                    player.modelSwirl.Scale = MathHelper.Lerp(player.modelSwirl.Scale, 0.1f, time / 250);

                    // It switches off once alpha rounds to 0.00, that is below 0.005.
                    if (Math.Round(player.modelSwirl.alpha, 2) == 0)
                    {
                        player.modelSwirl.Active = false;
                    }
                }
                player.modelSwirl.RotationMatrix = Matrix.CreateRotationY(player.modelSwirl.rotationY += time * 0.02f);
            }
            #endregion

            #region Messages
            // Drops messages that finished during the last frame before this frame's new ones are
            // added.
            UpdateMessage(gameTime);
            #endregion

            // Case 1 runs on the Update after a coins bag was hit. It saves the train speed, sets
            // 0.65 through SetTrainSpeed, asks the spawner for coins only, and tints the player
            // red in the InvulnerabilityNoBlink state. PlayerSetError acts only in Play, so
            // obstacles do no harm during the phase.
            switch (stateGetCoinsOnly)
            {
                case 1:
                    trainSpeedBackup = train.Speed;

                    SetTrainSpeed(0.65f);

                    gameObjects.SetCoinsOnly(15);
                    player.State = ePlayerState.InvulnerabilityNoBlink;
                    player.lightColor = new Vector3(0.9f, 0.4f, 0.4f);

                    stateGetCoinsOnly++;
                    break;

                // Level progression waits while this phase runs, so the restored speed cannot
                // overwrite a speed set by a new level.
                case 2:
                    if (gameObjects.GetCoinsOnlySecondsLeft() == 0)
                    {
                        SetTrainSpeed(trainSpeedBackup);

                        player.State = ePlayerState.Play;
                        player.lightColor = player.defaultLightColor;

                        stateGetCoinsOnly = 0;
                    }
                    break;
            }

            // Requested from Update after loading, so the callback can use the camera that load
            // created.
            if (avatarRenderer == null && avatarLoading == false)
            {
                avatarLoading = true;
                LoadAvatar(Gamer.SignedInGamers[this.ScreenManager.playerIndex]);
            }

            // Set when the current clip has reached its end; the switch further down then picks
            // the next clip by game state.
            bool playerControlAvatar = false;

            switch (currentAnimationType)
            {
                // Updates an Idle animation.
                case AnimationType.Idle1:
                case AnimationType.Idle2:
                case AnimationType.Idle3:
                case AnimationType.Idle4:
                    // Idle1..Idle4 are consecutive, so subtracting Idle1 maps them onto
                    // AvatarAnimationIdle[0..3].
                    int i = (int)currentAnimationType - (int)AnimationType.Idle1;
                    AvatarAnimationIdle[i].Update(gameTime.ElapsedGameTime, false);
                    currentBoneTransforms = AvatarAnimationIdle[i].BoneTransforms;

                    // Start a new idle when then current animation is finished.
                    if (AvatarAnimationIdle[i].CurrentPosition == AvatarAnimationIdle[i].Length)
                    {
                        playerControlAvatar = true;
                    }
                    break;

                // Updates the win animation.
                case AnimationType.Win:
                    // The win clip is advanced like an idle; when it ends, the GameOver case below
                    // restarts it.
                    AvatarAnimationWin.Update(gameTime.ElapsedGameTime, false);
                    currentBoneTransforms = AvatarAnimationWin.BoneTransforms;

                    // Start a new idle when then current animation is finished.
                    if (AvatarAnimationWin.CurrentPosition == AvatarAnimationWin.Length)
                    {
                        playerControlAvatar = true;
                    }

                    break;
                // Updates a custom animation.
                case AnimationType.Jump:
                    // A normal jump plays the Jump clip to its end and then goes back to Run.
                    // During a swirl the clip is not advanced, since it was parked at 970 ms with
                    // speed 0.
                    if (player.swirl == false)
                    {
                        int index = (int)currentAnimationType;
                        customAnimations[index].Update(gameTime.ElapsedGameTime, false);
                        currentBoneTransforms = customAnimations[index].BoneTransforms;
                        if (customAnimations[index].CurrentPosition == customAnimations[index].Length)
                        {
                            playerControlAvatar = true;
                        }
                    }
                    else if (player.stateAddYJump == 0)
                    {
                        // When a swirl jump has landed, the spin and the swirl flag are cleared
                        // and Run restarts.
                        player.rotation.Y = 0;
                        player.swirl = false;
                        playerControlAvatar = true;
                    }
                    break;

                // Only Run reaches this branch, since every other AnimationType value has its own
                // case.
                default:
                    int customIndex = (int)currentAnimationType;
                    customAnimations[customIndex].Update(gameTime.ElapsedGameTime, false);
                    currentBoneTransforms = customAnimations[customIndex].BoneTransforms;
                    if (customAnimations[customIndex].CurrentPosition == customAnimations[customIndex].Length)
                    {
                        playerControlAvatar = true;
                    }

                    // Two footstep cues play per cycle: one once the clip passes a threshold drawn
                    // again on each call from 40 to 59 ms, the other from 400 to 419 ms. The flags
                    // allow each only once until the Run clip restarts.
                    if (customAnimations[customIndex].CurrentPosition.TotalMilliseconds >= rnd.Next(40, 60) &&
                        player.playSoundStepLeft == false)
                    {
                        player.playSoundStepLeft = true;
                        audio.soundBank.PlayCue("Footstep");                        
                    }

                    if (customAnimations[customIndex].CurrentPosition.TotalMilliseconds >= rnd.Next(400, 420) &&
                        player.playSoundStepRight == false)
                    {
                        player.playSoundStepRight = true;
                        audio.soundBank.PlayCue("Footstep");
                    }


                    break;
            }


            // A finished clip is replaced according to the game state; a plain game over has no
            // case, so the last pose stays.
            if (playerControlAvatar == true)
            {
                switch (gameState)
                {
                    // During get-ready a finished idle is followed by another random idle.
                    case eGameState.GetReady:
                        AvatarPlayAnimationRndIdle();
                        break;

                    // In play a finished clip, a jump or a Run cycle, restarts Run from 0 with
                    // fresh footstep flags at the current runSpeed.
                    case eGameState.Play:
                        
                        player.playSoundStepLeft = false;
                        player.playSoundStepRight = false;
                        
                        AvatarPlayCustomAnimation((int)AnimationType.Run, 0, player.runSpeed);
                        break;

                    // Only the celebration replays the win clip.
                    case eGameState.GameOver:
                        if (addNewHiScore == true)
                        {
                            AvatarPlayAnimationWin();
                        }
                        break;
                }
            }

            // The camera orbits dummy, so raising it 30 units during the celebration lifts the
            // view onto the avatar; dummy also stays the body sphere for object hits.
            if (addNewHiScore == false)
            {
                dummy.Position = new Vector3(player.position.X, player.position.Y, player.position.Z);
            }
            else
            {
                dummy.Position = new Vector3(player.position.X, player.position.Y + 30, player.position.Z);
            }

            // The probe keeps the player's lane and Z but stays at Y 0 during jumps.
            dummyJumpBarrelCollisionTest.Position = new Vector3(player.position.X, 0, player.position.Z);

            //Score
            if (timerBarrelMultiplier > TimeSpan.Zero)
            {
                // Counts down the 1 s window that SetUpBarrelMultiplier opens; when it has run
                // out, the chain ends and the multiplier returns to 1.
                timerBarrelMultiplier -= gameTime.ElapsedGameTime;
            }
            else
            {
                timerBarrelMultiplier = TimeSpan.Zero;
                scoreBarrelMultiplier = 1;
            }
            
            // Level progression is checked on every call after the level timer has been updated.
            switch (stateLevelUp)
            {
                case 0:
                    // A level ends once its play time has passed, unless the coin-only phase is
                    // running or the last level has been reached.
                    if (timerLevelDuration >= TimeSpan.FromSeconds(levelDuration.TotalSeconds) &&
                        stateGetCoinsOnly == 0)
                    {
                        if (level < MaxLevels)
                        {
                            stateLevelUp++;
                        }
                    }
                    break;

                // The full version advances at once. Trial mode advances up to TrialMaxLevel, then
                // ends the game and parks in state 2.
                case 1:
                    if (Guide.IsTrialMode == false)
                    {
                        LevelSetUp(++level);
                        stateLevelUp = 0;
                    }
                    else
                    {
                        if (level < TrialMaxLevel)
                        {
                            LevelSetUp(++level);
                            stateLevelUp = 0;
                        }
                        else
                        {
                            // In trial mode the game ends when the time of level 6 runs out.
                            SetGameOver();
                            stateLevelUp++;
                        }
                    }

                    break;

            }

            
            // Advances any rumble started through Utils by this frame's time.
            Utils.GamePadSetVibrationUpdate(this.ScreenManager.playerIndex, gameTime);
        }

        #endregion

        #region Draw

        /// <summary>
        /// Renders the frame and also advances the frame counter, invulnerability blinking, the
        /// level-up text, the get-ready sequence and countdown, the camera eases and CollisionTest.
        /// The get-ready steps, camera eases and collisions run only while IsActive is true.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Clearing to black also gives the hi-score celebration its empty background.
            this.ScreenManager.GraphicsDevice.Clear(ClearOptions.Target,
                Color.Black, 0, 0);


            // Nothing below runs while load is still building the objects it draws.
            if (loadingContent == true)
            {
                DrawLoading(gameTime);
                return;
            }
            

            #region FrameRate

            // Counts frames and, once more than a second has gathered, converts them to a rate.
            frame_rate_count++;
            frame_rate_time += gameTime.ElapsedGameTime;
            if (frame_rate_time.TotalSeconds > 1.0)
            {
                // For example 61 frames over 1.0167 s give (61 + 0.5) / 1.0167, about 60.5, which
                // truncates to 60.
                frame_rate = (int)((frame_rate_count + 0.5f) / (float)frame_rate_time.TotalSeconds);
                frame_rate_time = TimeSpan.Zero;
                frame_rate_count = 0;
            }

            #endregion

            // SpriteBatch changes the rasterizer, depth and blend states, so they are set back to
            // 3D values before any model is drawn.
            graphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            graphicsDevice.DepthStencilState = DepthStencilState.Default;
            graphicsDevice.BlendState = BlendState.Opaque;
            // The view and projection matrices are fetched once and used for every 3D draw and
            // particle system in this frame.
            Matrix view_matrix = Camera.GetView();
            Matrix projection_matrix = Camera.GetProjection();

            // The world is drawn in play, get-ready and a plain game over. During the hi-score
            // celebration only the avatar and effects are drawn on black.
            if (gameState == eGameState.Play || gameState == eGameState.GetReady || (gameState == eGameState.GameOver && addNewHiScore == false))
            {

                #region SkyBox

                skybox.Position = new Vector3(0,
                    0,
                    -8000);
                skybox.Draw(graphicsDevice.Viewport.AspectRatio,
                                    view_matrix, projection_matrix);


                #endregion

                // Draw order is skybox, scenery, train, then objects.
                scenery.Draw(view_matrix, projection_matrix);


                #region Train

                train.Draw(view_matrix, projection_matrix);
                #endregion

                #region Game Objects

                gameObjects.Draw(view_matrix, projection_matrix, gameTime);

                #endregion

                // The train's help button is hidden during the coin-only phase.
                if (stateGetCoinsOnly == 0)
                {
                    train.DrawHelpButton(view_matrix, projection_matrix, fontTitle);
                }
            }

            #region Player
            // Nothing of the avatar is drawn until the asynchronous load has created its renderer.
            if (avatarRenderer != null)
            {
                switch (player.State)
                {
                    case ePlayerState.Play:
                    case ePlayerState.Killed:
                    case ePlayerState.InvulnerabilityNoBlink:

                        // A visible avatar gets a shadow only when it is not falling, since the
                        // shadow is drawn at roof height.
                        if (player.visible == true)
                        {
                            if (player.stateFallDown == 0)
                            {
                                player.DrawShadow(graphicsDevice, view_matrix, projection_matrix, time);
                            }
                            
                            avatarRenderer.Draw(currentBoneTransforms, customExpression);
                        }
                        break;
                    case ePlayerState.Invulnerability:
                        // Both timers run here in Draw. The blink timer restarts at 200 ms
                        // whenever its millisecond part reaches 0 or below.
                        player.timerInvulnerability -= gameTime.ElapsedGameTime;
                        player.timerBlink -= gameTime.ElapsedGameTime;

                        double blink_add = 200;
                        double blink_add2 = blink_add / 1.5;

                        if (player.timerBlink.Milliseconds <= 0)
                        {
                            player.timerBlink = TimeSpan.FromMilliseconds(blink_add);
                        }

                        // The avatar is drawn only while the blink timer lies between 133.3 and
                        // 200 ms, so it shows for about a third of each 200 ms cycle.
                        if (player.timerBlink.TotalMilliseconds > blink_add2 && player.timerBlink.TotalMilliseconds < blink_add)
                        {
                            if (player.stateFallDown == 0)
                            {
                                player.DrawShadow(graphicsDevice, view_matrix, projection_matrix, time);
                            }
                            
                            avatarRenderer.Draw(currentBoneTransforms, customExpression);
                        }
                        // Back in Play, collisions can hurt again.
                        if (player.timerInvulnerability <= TimeSpan.Zero)
                        {
                            player.State = ePlayerState.Play;
                        }

                        break;
                }
            }
            #endregion

            #region Player Swirl
            // Additive blending without depth testing draws the swirl as a glow that nothing in
            // the scene hides; the previous states are restored afterwards.
            if (player.modelSwirl.Active)
            {
                BlendState WasBlend;
                DepthStencilState WasDepthStencil;

                WasBlend = graphicsDevice.BlendState;
                WasDepthStencil = graphicsDevice.DepthStencilState;
                graphicsDevice.BlendState = BlendState.Additive;
                graphicsDevice.DepthStencilState = DepthStencilState.None;
                player.modelSwirl.Draw(graphicsDevice.Viewport.AspectRatio,
                    view_matrix, projection_matrix);

                graphicsDevice.BlendState = WasBlend;
                graphicsDevice.DepthStencilState = WasDepthStencil;
            }

            #endregion
            

            #region Debug Info

            // Debug overlay of animation, camera, level, coin and score values, shown while
            // bDisplayDebugInfos is set.
            if (bDisplayDebugInfos)
            {
                // The line height comes from the height of one measured character.
                int linespacing = (int)(fontSmall.MeasureString("A").Y);
                int UIDebugInfoTop = 300;

                spriteBatch.Begin(
                    SpriteSortMode.Deferred,
                    BlendState.AlphaBlend);

                spriteBatch.DrawString(
                      fontSmall,
                        "AnimIndex: " + currentAnimationType.ToString(),
                        new Vector2(10, UIDebugInfoTop),
                        Color.Yellow);

                if ((int)(currentAnimationType) < (int)AnimationType.Idle1)
                {
                    spriteBatch.DrawString(
                        fontSmall,
                          "Position: " + customAnimations[(int)(currentAnimationType)].CurrentPosition.TotalMilliseconds.ToString(),
                          new Vector2(10, UIDebugInfoTop += linespacing),
                          Color.Yellow);
                }

                spriteBatch.DrawString(
                        fontSmall,
                        "Camera dinstance: " + Camera.OrbitDistance.ToString(),
                        new Vector2(10, UIDebugInfoTop += linespacing),
                        Color.Yellow);

                spriteBatch.DrawString(
                        fontSmall,
                        "Camera X angle: " + cameraX.ToString(),
                        new Vector2(10, UIDebugInfoTop += linespacing),
                        Color.Yellow);

                spriteBatch.DrawString(
                        fontSmall,
                        "Camera Y angle: " + cameraY.ToString(),
                        new Vector2(10, UIDebugInfoTop += linespacing),
                        Color.Yellow);

                spriteBatch.DrawString(
                        fontSmall,
                        "Level: " + level.ToString(),
                        new Vector2(10, UIDebugInfoTop += linespacing),
                        Color.Yellow);
                spriteBatch.DrawString(
                        fontSmall,
                        "Coins: " + player.coinsGet,
                        new Vector2(10, UIDebugInfoTop += linespacing),
                        Color.Yellow);
                spriteBatch.DrawString(
                        fontSmall,
                        "Score: " + player.score,
                        new Vector2(10, UIDebugInfoTop += linespacing),
                        Color.Yellow);

                spriteBatch.End();
            }

            #endregion

            // The HUD is drawn after the 3D scene so it sits on top of it.
            DrawUI(graphicsDevice.Viewport.AspectRatio, view_matrix, projection_matrix, gameTime);
            #region Messages
            BlendState blend_state_bk;

            blend_state_bk = graphicsDevice.BlendState;
            graphicsDevice.BlendState = BlendState.AlphaBlend;

            // Messages carry their own 3D transform and are drawn with the current view and
            // projection.
            for (int i = 0; i < listMessage.Count; i++)
            {
                listMessage[i].Draw(spriteBatch, view_matrix, projection_matrix, gameTime);
            }
            #endregion

            #region Level Up
            // The level-up text starts at scale 2 and eases toward 0 by time / 900 per frame. At
            // 16.7 ms it drops below 0.8 after about 49 frames, and from then on the alpha fades
            // by time / 160.
            if (levelUpMsgApha > 0)
            {
                if (levelUpMsgScale < 0.8)
                {
                    levelUpMsgApha = MathHelper.Lerp(levelUpMsgApha, 0, time / 160);
                }

                levelUpMsgScale = MathHelper.Lerp(levelUpMsgScale, 0, time / 900);
                string text = Strings.Level + " " + level.ToString();
                Color c = new Color(255, 255, 0) * levelUpMsgApha;
                Color c_ombra = Color.Black * levelUpMsgApha;
                
                float screenPosX = safeArea.Center.X;
                float screenPosY = safeArea.Center.Y;
                float scale = levelUpMsgScale;

                this.spriteBatch.Begin(
                    SpriteSortMode.Deferred, 
                    BlendState.AlphaBlend
                );

                // A black copy offset by one scaled pixel gives the text a shadow; both copies use
                // the same origin, half the text size times the scale.
                spriteBatch.DrawString(
                    fontBig,
                    text,
                    new Vector2(screenPosX, screenPosY) +
                    new Vector2(1 * scale, 1 * scale),
                    c_ombra,
                    0,
                    fontBig.MeasureString(text) * scale / 2,
                    scale,
                    SpriteEffects.None,
                    0);

                spriteBatch.DrawString(
                    fontBig,
                    text,
                    new Vector2(screenPosX, screenPosY),
                    c,
                    0,
                    fontBig.MeasureString(text) * scale / 2,
                    scale,
                    SpriteEffects.None,
                    0);

                this.spriteBatch.End();
            }
            else
            {
                levelUpMsgApha = 0;
            }
            #endregion
            graphicsDevice.BlendState = blend_state_bk;



            // timerGetReady is counted down only here. Because Update starts play only when it
            // reaches 1000 ms, the whole hand-off pauses while IsActive is false.
            if (IsActive == true)
            {
                // Step 5 ends the sequence, so none of this runs during play.
                if (stateGetReady < 5)
                {
                    timerGetReady -= gameTime.ElapsedGameTime;
                    switch (stateGetReady)
                    {
                        // After the first second, trial mode stops at step 1 to show the trial
                        // notice, while the full version skips straight to step 2.
                        case 0:
                            if (timerGetReady < TimeSpan.FromMilliseconds(6000))
                            {
                                stateGetReady++;

                                if (Guide.IsTrialMode == true)
                                {
                                    break;
                                }

                                stateGetReady++;
                            }
                            break;

                        // Opens the trial notice, naming the last level the trial allows.
                        case 1:

                            if (Guide.IsTrialMode == true)
                            {
                                ScreenManager.AddScreen(
                                   new NoticeTrialMenuScreen(TrialMaxLevel),
                                   this.ScreenManager.playerIndex);
                            }

                            stateGetReady++;
                            break;

                        // The controls screen opens on top each time a get-ready phase starts.
                        case 2:
                            ScreenManager.AddScreen(
                                new ControlsMenuScreen(),
                                this.ScreenManager.playerIndex);

                            stateGetReady++;
                            break;

                        // The in-game music starts only after the notice and controls screens have
                        // been opened.
                        case 3:
                            ScreenManager.music.Play("ARP_Music_In_Game", ScreenManager.userOptionsVolMusic);
                            stateGetReady++;                            
                            break;

                        // Shows the countdown from 5000 ms down. The step ends once the timer is
                        // 1000 ms past zero and the text alpha rounds to 0.0.
                        case 4:                
                            if (timerGetReady < TimeSpan.FromMilliseconds(5000))
                            {
                                DrawGetReadyCountdown(gameTime);

                                if (timerGetReady <= TimeSpan.FromMilliseconds(-1000))
                                {
                                    if (Math.Round(countdownAlpha, 1) == 0) stateGetReady++;
                                }
                            }
                            break;
                    }

                }

                // Camera eases per game state. The factors are fractions of the frame time: time /
                // 800 moves about 2% of the remaining angle per 16.7 ms frame.
                switch (gameState)
                {
                    case eGameState.GetReady:
                        if (stateGetReady > 1)
                        {
                            // The swing starts only from step 2, after the first second and any
                            // trial notice.
                            cameraX = MathHelper.Lerp(cameraX, -1, time / 2200);
                            cameraY = MathHelper.Lerp(cameraY, -18, time / 1400);
                            Camera.OrbitDistance = 200;
                        }                        
                        break;

                    // Play pulls the orbit back to the default angles and distance.
                    case eGameState.Play:
                        cameraX = MathHelper.Lerp(cameraX, 0, time / 800);
                        cameraY = MathHelper.Lerp(cameraY, defaultCameraY, time / 800);
                        Camera.OrbitDistance = defaultCameraDistance;
                        break;

                    // The celebration turns the camera around to face the avatar from close up.
                    case eGameState.GameOver:
                        if (addNewHiScore == true)
                        {
                            cameraX = MathHelper.Lerp(cameraX, -180, time / 800);
                            cameraY = MathHelper.Lerp(cameraY, 10, time / 1600);
                            Camera.OrbitDistance = 150;

                            // The player is also eased back to roof height, so a game over in
                            // mid-air ends with the avatar standing on the roof.
                            player.position = Vector3.Lerp(player.position,
                                new Vector3(player.position.X,
                                    Player.defaultY,
                                    player.position.Z),
                                time / 100);
                        }
                        else
                        {

                            // A plain game over tilts the camera further down without changing its
                            // distance.
                            cameraX = MathHelper.Lerp(cameraX, -5, time / 2200);
                            cameraY = MathHelper.Lerp(cameraY, -33.0f, time / 1600);
                        }
                        break;
                }
            }

            dummy.Draw(this.ScreenManager.GraphicsDevice.Viewport.AspectRatio, view_matrix, projection_matrix);
            dummyJumpBarrelCollisionTest.Draw(this.ScreenManager.GraphicsDevice.Viewport.AspectRatio, view_matrix, projection_matrix);

            if (IsActive == true)
            {
                #region IsActive

                // Collisions run after Update has moved both dummies this frame.
                CollisionTest();
                #endregion
            }

            // Every particle system gets the current matrices before it draws.
            particleSmokeMed.SetCamera(view_matrix, projection_matrix);
            particlePoint01.SetCamera(view_matrix, projection_matrix);
            particlePoint02.SetCamera(view_matrix, projection_matrix);
            particleInvulnerability01.SetCamera(view_matrix, projection_matrix);

            // During transitions the whole frame fades toward black by the inverse of
            // TransitionAlpha.
            if (TransitionPosition > 0)
                this.ScreenManager.FadeBackBufferToBlack(1 - TransitionAlpha);
        }

        /// <summary>
        /// Removes every message whose active flag is false. RemoveAt shifts later entries, so the
        /// scan restarts after each removal until a pass removes nothing; n finished messages take
        /// n + 1 passes.
        /// </summary>
        private void UpdateMessage(GameTime gameTime)
        {
            if (listMessage.Count > 0)
            {
                bool loop = false;
                do
                {
                    loop = false;
                    for (int i = 0; i < listMessage.Count; i++)
                    {
                        if (listMessage[i].active == false)
                        {
                            listMessage.RemoveAt(i);

                            loop = true;
                            break;
                        }
                    }
                }
                while (loop == true);
            }
        }

        /// <summary>
        /// Draws the HUD at the top left of the safe area: energy bar, score and level. It does
        /// nothing while drawUserInterface is false.
        /// </summary>
        public void DrawUI(float aspect_ratio, Matrix view, Matrix projection, GameTime gameTime)
        {
            if (drawUserInterface == true)
            {
                Viewport viewport;
                viewport = graphicsDevice.Viewport;
                // Positions and text scale follow the viewport width against a 1280 pixel base,
                // giving 1.0 at 1280 and 0.5 at 640.
                float scale = viewport.Width / 1280.0f;

                Color colorFont = new Color(225, 255, 255, 255);

				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

				spriteBatch.End();

                spriteBatch.Begin(
                    SpriteSortMode.Deferred,
                    BlendState.AlphaBlend);
               
                

                // Energy at or below 0 is drawn as 1, so the bar keeps 1 * 208 / 100 = 2 pixels;
                // full energy gives 208.
                int energy = player.energy;

                if(energy <= 0)
                {
                    energy = 1;
                }

                #region Player Info
                Vector2 UIborders = new Vector2(safeArea.Left + UIborderFactorLeft * scale, safeArea.Top + UIborderFactorTop * scale);

                Vector2 UIInfoBackColorOffset = new Vector2(88, 38);

                // The red bar is placed at a fixed offset from the HUD corner and drawn over the
                // energy frame texture.
                Rectangle UIInfoRectHealth = new Rectangle((int)UIborders.X + (int)UIInfoBackColorOffset.X, (int)UIborders.Y + (int)UIInfoBackColorOffset.Y, energy * 208 / Player.maxEnergy, 16);
                
				spriteBatch.Draw(texUIPlayerEnergy, new Vector2(UIborders.X, UIborders.Y), null, Color.White, 0,
                                                    new Vector2(0, 0), scale, SpriteEffects.None, 0);
                
				spriteBatch.Draw(texBox, UIInfoRectHealth, new Color(236, 60, 32));

                // The score is formatted only when it has changed since the last frame.
                if (numUIScore != player.score)
                {
                    numUIScore = player.score;
                    textUIScore = player.score.ToString(scoreFormat, new CultureInfo("en-US"));
                }
				// The origin is the text's full width, so the score's right edge sits 315 scaled
				// pixels from the safe area's left edge.
				spriteBatch.DrawString(
						fontSmall,
						textUIScore,
						new Vector2(safeArea.Left + 315 * scale, safeArea.Top + 1 * scale + fontSmall.MeasureString(textUIScore).Y * scale),
						colorFont,
						0,
						new Vector2(fontSmall.MeasureString(textUIScore).X, 0),
						scale,
						SpriteEffects.None,
						0);


                #endregion


                #region UI Level
                // Two digits with a leading zero, so level 7 shows as "07".
                if (numUILevel != level)
                {
                    numUILevel = level;
                    textUILevel = level.ToString("D2");
                }

				spriteBatch.DrawString(
						fontSmall,
						Strings.Level + " " + textUILevel,
						new Vector2(safeArea.Left + 244*scale, safeArea.Top + 54 * scale + fontSmall.MeasureString(textUIScore).Y * scale),
						colorFont,
						0,
						new Vector2(fontSmall.MeasureString(textUILevel).X, 0),
						scale,
						SpriteEffects.None,
						0);
                #endregion

               

                spriteBatch.End();
            }
        }
        #region Handle Input
        /// <summary>
        /// Responds to user input, pausing the game and controlling the avatar.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            // Input is ignored while loading, because the avatar handlers use the player, camera
            // and models that load creates.
            if (loadingContent == true) return;

            // Look up inputs for the active player profile.
            int playerIndex = (int)ScreenManager.playerIndex;


            // Pausing is allowed only after the transition has finished, with endLevelState at 0
            // and outside game over. A disconnected controller pauses the game too.
            if (TransitionPosition == 0 && endLevelState == 0 && gameState != eGameState.GameOver)
            {

          
                if (input.IsPauseGame(this.ScreenManager.playerIndex) ||
                    input.IsControllerDisconnected(playerIndex, input))
                {
                    this.ScreenManager.AddScreen(new PauseMenuScreen(),
                        this.ScreenManager.playerIndex);

                    Utils.GamePadResetVibration(this.ScreenManager.playerIndex);
                }
            }

            // Read the keyboard and gamepad.
            currKeyboardState = Keyboard.GetState();
            // Read after the pause check and before the avatar handlers, which compare it with the
            // state stored on the previous call.
            currGamePadState = GamePad.GetState((PlayerIndex)playerIndex);

            // Avatar input needs controlEnabled, which falls and game over clear.
            if (player.controlEnabled == true && endLevelState == 0)
            {
                HandleAvatarInput(gameTime);
            }

            // Runs even without control, so the avatar keeps following player.position and the
            // camera.
            AvatarUpdate(gameTime);

            // Update last saved gamepad state.
            prevGamePadState = currGamePadState;
        }
        #endregion
        #endregion

        #region Avatar

        /// <summary>
        /// Starts a random idle clip from the beginning with an angry mouth.
        /// </summary>
        private void AvatarPlayAnimationRndIdle()
        {
            // Next(3, 6) returns 3, 4 or 5, that is Idle1, Idle2 or Idle3.
            currentAnimationType = (AnimationType)rnd.Next(3, 6);

            int i = (int)currentAnimationType - (int)AnimationType.Idle1;

            AvatarAnimationIdle[i].CurrentPosition = TimeSpan.Zero;

            customExpression.Mouth = AvatarMouth.Angry;
        }


        /// <summary>
        /// Starts the celebration clip from the beginning with a laughing face.
        /// </summary>
        private void AvatarPlayAnimationWin()
        {
            currentAnimationType = AnimationType.Win;

            AvatarAnimationWin.CurrentPosition = TimeSpan.Zero;

            customExpression.Mouth = AvatarMouth.Laughing;
            customExpression.LeftEye = AvatarEye.Laughing;
            customExpression.RightEye = AvatarEye.Laughing;
        }


        /// <summary>
        /// Starts a custom clip at the given offset and speed and makes it current.
        /// </summary>
        private void AvatarPlayCustomAnimation(int animationIndex, double from_milliseconds, double speed)
        {
            // Indexes outside the array throw. Within it, only the Run and Jump slots hold players
            // after load.
            if (animationIndex < 0 || animationIndex >= customAnimations.Length)
            {
                throw new ArgumentOutOfRangeException("animationIndex");
            }


            // The swirl passes offset 970 with speed 0; a jump passes 700 and 0.8.
            customAnimations[animationIndex].CurrentPosition = TimeSpan.Zero + TimeSpan.FromMilliseconds(from_milliseconds);

            customAnimations[animationIndex].Speed = speed;

            currentAnimationType = (AnimationType)animationIndex;


        }

        /// <summary>
        /// Turns new button presses into jumps or swirls and stick pushes into lane changes; a
        /// button counts only on the call where it goes down.
        /// </summary>
        private void HandleAvatarInput(GameTime gameTime)
        {

            if (currentAnimationType == AnimationType.Jump)
            {
                
                // A second A press turns into a swirl only while falling from the jump (phase 3),
                // when no swirl is running and timerKick is zero.
                if (currGamePadState.Buttons.A == ButtonState.Pressed && prevGamePadState.Buttons.A != ButtonState.Pressed) //Activate Swirl
                {
                    
                    // This block runs before the Run block, so the press that starts a jump cannot
                    // also start a swirl in the same call.
                    if (player.swirl == false)
                        if (player.stateAddYJump == 3 && player.timerKick == TimeSpan.Zero)
                        {
                            player.swirl = true;
                            player.timerSwirl = TimeSpan.FromMilliseconds(800);
                            AvatarPlayCustomAnimation((int)AnimationType.Jump, 970, 0);
                            player.modelSwirl.alpha = 0;
                            player.modelSwirl.Scale = 0.1f;
                            player.modelSwirl.rotationY = 0;
                            player.modelSwirl.Active = true;

                            audio.soundBank.PlayCue("Swirl");
                        }
                }
            }

            #region Jump
            // Each face button starts the same jump and records itself in buttonUsedToJump, which
            // later decides which barrel colour the jump clears.
            if (currentAnimationType == AnimationType.Run)
            {
                if (currGamePadState.Buttons.A == ButtonState.Pressed && prevGamePadState.Buttons.A != ButtonState.Pressed)
                {
                    if (player.stateAddYJump == 0 && player.timerKick == TimeSpan.Zero)
                    {
                        player.stateAddYJump = 1;
                        player.buttonUsedToJump = Buttons.A;
                        AvatarPlayCustomAnimation((int)AnimationType.Jump, 700, 0.8f);
                    }
                }

                if (currGamePadState.Buttons.B == ButtonState.Pressed && prevGamePadState.Buttons.B != ButtonState.Pressed)
                {
                    if (player.stateAddYJump == 0 && player.timerKick == TimeSpan.Zero)
                    {
                        player.stateAddYJump = 1;
                        player.buttonUsedToJump = Buttons.B;
                        AvatarPlayCustomAnimation((int)AnimationType.Jump, 700, 0.8f);
                    }
                }

                if (currGamePadState.Buttons.X == ButtonState.Pressed && prevGamePadState.Buttons.X != ButtonState.Pressed)
                {
                    if (player.stateAddYJump == 0 && player.timerKick == TimeSpan.Zero)
                    {
                        player.stateAddYJump = 1;
                        player.buttonUsedToJump = Buttons.X;
                        AvatarPlayCustomAnimation((int)AnimationType.Jump, 700, 0.8f);
                    }
                }

                if (currGamePadState.Buttons.Y == ButtonState.Pressed && prevGamePadState.Buttons.Y != ButtonState.Pressed)
                {
                    if (player.stateAddYJump == 0 && player.timerKick == TimeSpan.Zero)
                    {
                        player.stateAddYJump = 1;
                        player.buttonUsedToJump = Buttons.Y;
                        AvatarPlayCustomAnimation((int)AnimationType.Jump, 700, 0.8f);
                    }
                }
            }
            #endregion

            // Lane changes are taken only in Play.
            if (gameState == eGameState.Play)
            {
                #region Left/Right

                #region Right
                // Lanes sit at X -50, 0 and 50. The rounded X must match a lane exactly, so a new
                // push counts only when the player is within half a unit of a lane. Easing by time
                // / 60 brings a 50 unit move that close in about 15 frames at 16.7 ms.
                float currPosX = player.position.X;
                if (currGamePadState.ThumbSticks.Left.X > 0.5)
                {
                    // Pushing right from the right lane matches no case and does nothing; the left
                    // block mirrors this.
                    switch ((int)Math.Round(currPosX,0))
                    {
                        case -50:
                            player.position_blend = new Vector3(
                                0,
                                player.position.Y,
                                player.position.Z);
                            break;
                        case 0:
                            player.position_blend = new Vector3(
                                50,
                                player.position.Y,
                                player.position.Z);
                            break;

                    }
                }
                #endregion

                #region Left
                if (currGamePadState.ThumbSticks.Left.X < -0.5)
                {
                    switch ((int)Math.Round(currPosX, 0))
                    {
                        case 50:
                            player.position_blend = new Vector3(
                                0,
                                player.position.Y,
                                player.position.Z);
                            break;
                        case 0:
                            player.position_blend = new Vector3(
                                -50,
                                player.position.Y,
                                player.position.Z);
                            break;

                    }
                }
                #endregion
                #endregion

            }

        }

        /// <summary>
        /// Eases the player toward position_blend and, once the avatar renderer exists, updates its
        /// world matrix, camera matrices and lighting.
        /// </summary>
        private void AvatarUpdate(GameTime gameTime)
        {
            float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            
            
            // X and Z move by time / 60 of the remaining gap per call, so Z drift, such as during
            // a fall, is also pulled back toward the blend target.
            player.position = new Vector3(
                MathHelper.Lerp(player.position.X, player.position_blend.X, time / 60),
                player.position.Y,
                MathHelper.Lerp(player.position.Z, player.position_blend.Z, time / 60));

           
            if (avatarRenderer != null)
            {
                // Spin about Y first, then scale, then move to the player's position, so the
                // avatar turns in place.
                avatarRenderer.World =
                    
                    Matrix.CreateRotationY(player.rotation.Y) *
                    
                    Matrix.CreateScale(avatarScale) *
                    Matrix.CreateTranslation(player.position);
                avatarRenderer.View = Camera.GetView();
                avatarRenderer.Projection = Camera.GetProjection();

                avatarRenderer.AmbientLightColor = player.ambientColor;
                avatarRenderer.LightColor = player.lightColor;
                avatarRenderer.LightDirection = player.lightDirection;
            }
        }

        /// <summary>
        /// Drops any current renderer first, then builds a new avatar for the given gamer or at
        /// random.
        /// </summary>
        private void LoadAvatar(Gamer gamer)
        {
            UnloadAvatar();

            // With a signed-in gamer the description is requested asynchronously, and
            // LoadAvatarDescription finishes the job.
            if (gamer != null)
            {
                AvatarDescription.BeginGetFromGamer(gamer, LoadAvatarDescription, null);
            }
            else
            {
                LoadRandomAvatar();
            }
        }

        /// <summary>
        /// Callback of BeginGetFromGamer. Until avatarRenderer is set, Draw and AvatarUpdate skip
        /// the avatar.
        /// </summary>
        private void LoadAvatarDescription(IAsyncResult result)
        {
            avatarDescription = AvatarDescription.EndGetFromGamer(result);

            // An invalid description falls back to a random avatar.
            if (avatarDescription.IsValid)
            {
                avatarRenderer = new AvatarRenderer(avatarDescription);
                avatarRenderer.Projection = Camera.GetProjection();
            }
            else
            {
                LoadRandomAvatar();
            }
        }

        /// <summary>
        /// Random avatar, used without a signed-in gamer or after an invalid description.
        /// </summary>
        private void LoadRandomAvatar()
        {
            UnloadAvatar();

            avatarDescription = AvatarDescription.CreateRandom();

            avatarRenderer = new AvatarRenderer(avatarDescription);
            avatarRenderer.Projection = Camera.GetProjection();
        }

        /// <summary>
        /// Disposes and clears the renderer; with none present it does nothing.
        /// </summary>
        private void UnloadAvatar()
        {
            if (avatarRenderer != null)
            {
                avatarRenderer.Dispose();
                avatarRenderer = null;
            }
        }
        #endregion

        #region Other Methods

        /// <summary>
        /// Draws the centred countdown and picks its text from timerGetReady.
        /// </summary>
        private void DrawGetReadyCountdown(GameTime gameTime)
        {
            float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            Viewport viewport;
            viewport = graphicsDevice.Viewport;
            // Text scale follows the viewport width against a 1280 pixel base.
            float scale = viewport.Width / 1280.0f;

            float alpha;
            // While the screen is still transitioning on, the transition alpha is used instead of
            // the countdown's own.
            if (TransitionAlpha >= 1)
            {
                alpha = countdownAlpha;
            }
            else
            {
                alpha = TransitionAlpha;
            }

            Color c = new Color(255, 255, 0) * alpha;
            Color c_ombra = Color.Black * alpha;

            float screenPosX = safeArea.Center.X;
            float screenPosY = safeArea.Center.Y;

            #region Countdown message
            // A new text stays at full alpha for 400 ms and then fades by time / 200 of the
            // remainder per call.
            if (timerGetReadyMessage > TimeSpan.Zero)
            {
                countdownAlpha = 1;
                timerGetReadyMessage -= gameTime.ElapsedGameTime;
            }
            else
            {
                countdownAlpha = MathHelper.Lerp(countdownAlpha, 0, time / 200);
            }

            string countdownTextBk = countdownText;

            // Between 1000 and 4000 ms the whole seconds are shown: 3999 to 3000 ms give "3" and
            // 1999 to 1000 give "1". Above 4000 ms the text keeps its previous value, which
            // ResetGame set to a space.
            if (timerGetReady >= TimeSpan.FromMilliseconds(1000) &&
              timerGetReady <= TimeSpan.FromMilliseconds(4000))
            {
                countdownText = timerGetReady.Seconds.ToString();
            }
            else
            {
                // Below 1000 ms the text is Strings.GO, the moment Update starts play.
                if (timerGetReady < TimeSpan.FromMilliseconds(1000))
                {
                    countdownText = Strings.GO;
                }
            }

            // Each change of text plays the countdown cue and restarts the full-alpha hold.
            if (countdownTextBk != countdownText)
            {
                countdownAlpha = 1;
                timerGetReadyMessage = TimeSpan.FromMilliseconds(400);
                audio.soundBank.PlayCue("Countdown");
            }

            #endregion

            this.spriteBatch.Begin(
                SpriteSortMode.Deferred,
                BlendState.AlphaBlend);

            // Shadow copy one scaled pixel down and right, drawn first so the yellow text sits
            // over it.
            spriteBatch.DrawString(
                fontBig,
                countdownText,
                new Vector2(screenPosX, screenPosY) +
                new Vector2(1 * scale, 1 * scale),
                c_ombra,
                0,
                fontBig.MeasureString(countdownText) / 2,
                scale,
                SpriteEffects.None,
                0);

            spriteBatch.DrawString(
                fontBig,
                countdownText,
                new Vector2(screenPosX, screenPosY),
                c,
                0,
                fontBig.MeasureString(countdownText) / 2,
                scale,
                SpriteEffects.None,
                0);

            spriteBatch.End();
        }


        /// <summary>
        /// Applies damage only in the Play state; in any other state nothing happens.
        /// </summary>
        private void PlayerSetError(int sub_energy_value)
        {
            if (player.State == ePlayerState.Play)
            {
                // Damage that leaves energy above 0 grants 1.5 s of blinking invulnerability.
                // Three barrel hits of 33 take energy from 100 to 67, 34 and 1, and a fourth ends
                // the game.
                player.energy -= sub_energy_value;

                if (player.energy <= 0)
                {
                    SetGameOver();
                }
                else
                {
                    player.State = ePlayerState.Invulnerability;
                    player.timerInvulnerability = TimeSpan.FromMilliseconds(1500);
                }
            }
        }

        /// <summary>
        /// Running into a train gap costs 25 energy and starts the fall, or ends the game when
        /// energy reaches 0.
        /// </summary>
        private void PlayerSetErrorFall()
        {
            if (player.State == ePlayerState.Play)
            {
                player.energy -= 25;

                if (player.energy <= 0)
                {
                    SetGameOver();
                }
                else
                {
                    player.stateFallDown = 1;
                }

                // The pad rumbles whether the fall starts or the game ends.
                Utils.GamePadSetVibration(0.6f, 200, TimeSpan.Zero, 0.3f, 200, TimeSpan.Zero);

            }
        }

        /// <summary>
        /// Puts the game into GameOver: energy 0, input off, player Killed so that no further
        /// damage applies, and the GameOver sequence at its first step. Update then decides about
        /// the hi-score.
        /// </summary>
        private void SetGameOver()
        {
            gameState = eGameState.GameOver;
            player.energy = 0;
            player.controlEnabled = false;
            player.State = ePlayerState.Killed;

            stateGameOver = 0;
            timerGameOver = TimeSpan.FromMilliseconds(2000);

            // All sounds in the Default category and the music stop at once.
            soundCategory.Stop(AudioStopOptions.Immediate);
            ScreenManager.music.Stop();
        }

        /// <summary>
        /// Three checks in order: the ground probe against train gaps, the body sphere against
        /// spawned objects, and the ground probe against objects under a plain jump. Results go
        /// through PlayerSetError, PlayerSetErrorFall, the score and listMessage. Draw calls it
        /// while the screen is active.
        /// </summary>
        private void CollisionTest()
        {
            // Gaps count only for a player in Play who is not already falling.
            if (player.State == ePlayerState.Play && player.stateFallDown == 0)
            {
                // Each train unit may carry two gap markers, and each one is tested only while
                // active.
                for (int i = 0; i < train.unit.Length; i++)
                {
                    if (train.unit[i].modelEmptySpace != null)
                    {
                        if (train.unit[i].modelEmptySpace.Active == true)
                        {
                            if (Collision.Check_BS_BS(dummyJumpBarrelCollisionTest, train.unit[i].modelEmptySpace))
                            {
                                // Over a gap, a jump is safe with a swirl or when it was started
                                // with A; other jumps cost 20. A player who is running and not
                                // jumping drops through.
                                if (player.stateAddYJump > 0)
                                {
                                    if (player.swirl == false && player.buttonUsedToJump != Buttons.A)
                                    {
                                        PlayerSetError(20);
                                    }
                                }
                                else if (currentAnimationType == AnimationType.Run)
                                {
                                    PlayerSetErrorFall();
                                }

                            }
                        }
                    }

                    // The second marker is handled exactly like the first.
                    if (train.unit[i].modelESPrev != null)
                    {
                        if (train.unit[i].modelESPrev.Active == true)
                        {
                            if (Collision.Check_BS_BS(dummyJumpBarrelCollisionTest, train.unit[i].modelESPrev))
                            {
                                if (player.stateAddYJump > 0)
                                {
                                    if (player.swirl == false && player.buttonUsedToJump != Buttons.A)
                                    {
                                        PlayerSetError(20);
                                    }
                                }
                                else if (currentAnimationType == AnimationType.Run)
                                {
                                    PlayerSetErrorFall();
                                }
                            }
                        }
                    }
                }

            }

            // gameObjects.CollisionTest returns the type hit and fills model and the two indexes
            // of the object hit.
            BaseModel model = null;
            SequenceType type;
            int indexSequence = 0;
            int indexObject = 0;

            // The body sphere is tested against all active spawned objects.
            type = gameObjects.CollisionTest(dummy, out model, out indexSequence, out indexObject);

            switch (type)
            {
                // Adds 6 energy, capped at maxEnergy, so 97 becomes 100. The model is hidden and
                // set to state 2 with a 300 ms timer.
                case SequenceType.Panino:
                    model.Active = false;
                    model.Visible = false;

                    model.State = 2;
                    model.timer = TimeSpan.FromMilliseconds(300);

                    player.energy += 6;

                    if (player.energy >= Player.maxEnergy)
                    {
                        player.energy = Player.maxEnergy;
                    }
                    audio.soundBank.PlayCue("Gulp");
                    break;

                // A coin adds 1 to the count and 10 points.
                case SequenceType.Coin:
                    model.Active = false;
                    model.Visible = false;

                    model.State = 2;
                    model.timer = TimeSpan.FromMilliseconds(200);

                    audio.soundBank.PlayCue("Get_Coin");

                    player.coinsGet++;
                    player.score += scoreCoin;

                    break;

                // Signals hurt only in Play. Every mesh index the last collision recorded is
                // checked, skipping -1.
                case SequenceType.Signal_Left:
                case SequenceType.Signal_Right:
                    if (player.State == ePlayerState.Play)
                    {
                        // Only meshes whose name contains "Cartello" cost 25. After the first hit
                        // the player is no longer in Play, so later matches in the same list do no
                        // further damage.
                        foreach (int objCollideMeshIndex in dummy.CollisionData.LastobjCollideMeshIndex)
                        {
                            if (objCollideMeshIndex != -1)
                            {
                                string meshName = model.Meshes[objCollideMeshIndex].Name;

                                if (meshName.Contains("Cartello"))
                                {
                                    model.Active = false;

                                    PlayerSetError(25);
                                    gameObjects.StartObjectBlinker(indexSequence, indexObject);

                                    audio.soundBank.PlayCue("Body_Hit");

                                    Utils.GamePadSetVibration(0.3f, 200, TimeSpan.Zero, 0.6f, 0, TimeSpan.FromMilliseconds(400));
                                }
                            }
                        }
                    }
                    break;

                // Touching a barrel while running costs 33. While jumping it hurts only during a
                // swirl, costing 16; a plain jump is scored by the probe check below.
                case SequenceType.Barrel_A_Green:
                case SequenceType.Barrel_B_Red:
                case SequenceType.Barrel_X_Blue:
                case SequenceType.Barrel_Y_Yellow:
                    switch (currentAnimationType)
                    {
                        case AnimationType.Run:
                            if (player.State == ePlayerState.Play && player.stateAddYJump == 0)
                            {
                                model.Active = false;
                                PlayerSetError(33);
                                gameObjects.StartObjectBlinker(indexSequence, indexObject);
                                audio.soundBank.PlayCue("Body_Hit");
                                Utils.GamePadSetVibration(0.4f, 300, TimeSpan.Zero, 0.6f, 0, TimeSpan.FromMilliseconds(400));
                            }
                            break;

                        // A swirl does not clear barrels; it only lowers the damage.
                        case AnimationType.Jump:
                            if (player.State == ePlayerState.Play)
                            {
                                if (player.swirl == true)
                                {
                                    model.Active = false;
                                    PlayerSetError(16);
                                    gameObjects.StartObjectBlinker(indexSequence, indexObject);
                                    audio.soundBank.PlayCue("Body_Hit");
                                    Utils.GamePadSetVibration(0.3f, 200, TimeSpan.Zero, 0.6f, 0, TimeSpan.FromMilliseconds(400));
                                }
                            }
                            break;

                    }

                    break;

                // A swirl smashes the box for 150 points and a floating "150". Any other contact
                // in Play costs 33.
                case SequenceType.Box:
                    if (currentAnimationType == AnimationType.Jump && player.swirl == true)
                    {
                        model.Active = false;

                        model.Visible = false;

                        model.State = 2;
                        model.timer = TimeSpan.FromMilliseconds(300);


                        player.score += scoreBoxCrash;

                        // The message is placed at the player's position through its transform.
                        msg = new Message(this.ScreenManager.GraphicsDevice, 
                            "150",
                            1500,
                            this.fontPoints,
                            new Vector2(100, 100),
                            Matrix.CreateTranslation(player.position));

                        listMessage.Add(msg);

                        audio.soundBank.PlayCue("Box_Crash");
                    }
                    else
                    {
                        if (player.State == ePlayerState.Play)
                        {
                            model.Active = false;
                            PlayerSetError(33);
                            gameObjects.StartObjectBlinker(indexSequence, indexObject);

                            audio.soundBank.PlayCue("Body_Hit");

                            Utils.GamePadSetVibration(0.5f, 200, TimeSpan.Zero, 0.6f, 0, TimeSpan.FromMilliseconds(400));
                        }
                    }
                    break;

                // Adds 30 points and starts the coin-only phase if it is not running; a bag during
                // the phase only adds points.
                case SequenceType.CoinsBag:
                    model.Active = false;
                    model.Visible = false;

                    model.State = 2;
                    model.timer = TimeSpan.FromMilliseconds(300);


                    player.score += scoreCoinsBag;
                    // Update picks up state 1 on its next call and sets the phase up there.
                    if (stateGetCoinsOnly == 0)
                    {
                        stateGetCoinsOnly = 1;
                    }

                    break;

                // A crow costs 16 and plays the crow cue as well as the hit cue.
                case SequenceType.Crow:
                    if (player.State == ePlayerState.Play)
                    {
                        model.Active = false;
                        PlayerSetError(16);
                        gameObjects.StartObjectBlinker(indexSequence, indexObject);
                        audio.soundBank.PlayCue("Body_Hit");
                        audio.soundBank.PlayCue("Crow");
                        Utils.GamePadSetVibration(0.4f, 300, TimeSpan.Zero, 0.7f, 10, TimeSpan.FromMilliseconds(400));
                    }
                    break;

                // A cage costs 25.
                case SequenceType.Cage:
                    if (player.State == ePlayerState.Play)
                    {
                        model.Active = false;
                        PlayerSetError(25);
                        gameObjects.StartObjectBlinker(indexSequence, indexObject);
                        audio.soundBank.PlayCue("Body_Hit");
                        Utils.GamePadSetVibration(0.5f, 300, TimeSpan.Zero, 0.7f, 0, TimeSpan.FromMilliseconds(400));
                    }
                    break;
            }

            // Barrel Jump Collision
            if (player.State == ePlayerState.Play)
            {
                // Reached only with the player still in Play, so a frame whose body check already
                // caused damage scores no jump.
                type = gameObjects.CollisionTest(dummyJumpBarrelCollisionTest, out model, out indexSequence, out indexObject);

                // Under a plain jump a barrel scores only with the matching button: A green, B
                // red, X blue, Y yellow. A wrong button, or a box underneath, costs 25.
                if (player.stateAddYJump > 0 && player.swirl == false)
                {
                    switch (type)
                    {
                        case SequenceType.Barrel_A_Green:
                            // The multiplier is updated before scoring, so the second quick jump
                            // of a chain already earns 400 * 2 = 800.
                            if (player.buttonUsedToJump == Buttons.A)
                            {
                                SetUpBarrelMultiplier();

                                player.score += scoreBarrelJump * scoreBarrelMultiplier;

                                msg = new Message(this.ScreenManager.GraphicsDevice,
                                    "400",
                                    1500,
                                    this.fontPoints,
                                    new Vector2(100, 100),
                                    Matrix.CreateTranslation(player.position));

                                listMessage.Add(msg);

                                model.Active = false;
                                
                                audio.soundBank.PlayCue("Barrel_Jump");
                            }
                            else
                            {
                                PlayerSetError(25);
                                gameObjects.StartObjectBlinker(indexSequence, indexObject);
                            }

                            break;

                        case SequenceType.Barrel_B_Red:
                            if (player.buttonUsedToJump == Buttons.B)
                            {
                                SetUpBarrelMultiplier();

                                player.score += scoreBarrelJump * scoreBarrelMultiplier;

                                msg = new Message(this.ScreenManager.GraphicsDevice,
                                    "400",
                                    1500,
                                    this.fontPoints,
                                    new Vector2(100, 100),
                                    Matrix.CreateTranslation(player.position));

                                listMessage.Add(msg);

                                model.Active = false;
                                
                                audio.soundBank.PlayCue("Barrel_Jump");
                            }
                            else
                            {
                                PlayerSetError(25);
                                gameObjects.StartObjectBlinker(indexSequence, indexObject);
                            }
                            break;

                        case SequenceType.Barrel_X_Blue:
                            if (player.buttonUsedToJump == Buttons.X)
                            {
                                SetUpBarrelMultiplier();

                                player.score += scoreBarrelJump * scoreBarrelMultiplier;

                                msg = new Message(this.ScreenManager.GraphicsDevice,
                                    "400",
                                    1500,
                                    this.fontPoints,
                                    new Vector2(100, 100),
                                    Matrix.CreateTranslation(player.position));

                                listMessage.Add(msg);

                                model.Active = false;
                                
                                audio.soundBank.PlayCue("Barrel_Jump");
                            }
                            else
                            {
                                PlayerSetError(25);
                                gameObjects.StartObjectBlinker(indexSequence, indexObject);
                            }
                            break;

                        case SequenceType.Barrel_Y_Yellow:
                            if (player.buttonUsedToJump == Buttons.Y)
                            {
                                SetUpBarrelMultiplier();

                                player.score += scoreBarrelJump * scoreBarrelMultiplier;

                                msg = new Message(this.ScreenManager.GraphicsDevice,
                                    "400",
                                    1500,
                                    this.fontPoints,
                                    new Vector2(100, 100),
                                    Matrix.CreateTranslation(player.position));

                                listMessage.Add(msg);

                                model.Active = false;
                                
                                audio.soundBank.PlayCue("Barrel_Jump");
                            }
                            else
                            {
                                PlayerSetError(25);
                                gameObjects.StartObjectBlinker(indexSequence, indexObject);
                            }
                            break;

                        case SequenceType.Box:
                            PlayerSetError(25);
                            gameObjects.StartObjectBlinker(indexSequence, indexObject);
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Keeps the world's speeds in fixed ratios: scenery and the Run clip at four times the
        /// train speed, signals at twice. Level setup and the coin-only phase both go through here.
        /// </summary>
        private void SetTrainSpeed(float speed)
        {
            train.Speed = speed;
            // For example 0.38 gives a scenery speed and run speed of 1.52.
            scenery.Speed = train.Speed * 4;
            player.runSpeed = train.Speed * 4;

            // Signals get twice the train speed as extra Z velocity, 0.76 at a train speed of
            // 0.38.
            gameObjects.SetVelocityAdjust(SequenceType.Signal_Left, new Vector3(0, 0, train.Speed * 2));
            gameObjects.SetVelocityAdjust(SequenceType.Signal_Right, new Vector3(0, 0, train.Speed * 2));

        }

        /// <summary>
        /// Each barrel jump within 1 s of the previous one raises the multiplier by one, up to
        /// 10. The timer is reset to 1 s on every jump.
        /// </summary>
        private void SetUpBarrelMultiplier()
        {
            // The first jump of a chain only starts the timer and leaves the multiplier at 1.
            // Jumps at 0, 0.6 and 1.1 s score 400, 800 and 1200.
            if (timerBarrelMultiplier > TimeSpan.Zero)
            {
                // Before the new value is shown, the first message reading "X 2" to "X 10" is
                // removed for each value, so only the latest multiplier floats on screen.
                if (scoreBarrelMultiplier >= 2)
                {
                    for (int j = 2; j <= 10; j++)
                    {
                        int counter = -1;
                        for (int i = 0; i < listMessage.Count; i++)
                        {
                            if (listMessage[i].Text == "X " + j.ToString())
                            {
                                counter = i;
                                break;
                            }
                        }

                        if (counter != -1)
                        {
                            listMessage.RemoveAt(counter);
                        }
                    }
                }

                // The cap of 10 limits a jump to 4000 points.
                scoreBarrelMultiplier++;

                if (scoreBarrelMultiplier > 10)
                {
                    scoreBarrelMultiplier = 10;
                }

                // Larger font and an orange tint set this message apart from the point messages.
                msg = new Message(this.ScreenManager.GraphicsDevice,
                            "X " + scoreBarrelMultiplier.ToString(),
                            1500,
                            300,
                            this.fontBig,
                            new Vector2(200, 170),
                            Matrix.CreateTranslation(player.position));

                msg.Scale = 0.5f;
                msg.Color = new Color(255, 200, 23);

                listMessage.Add(msg);
            }

            // Every scored jump, first or later, opens a new 1 s window.
            timerBarrelMultiplier = TimeSpan.FromMilliseconds(1000);
        }
        #endregion

        #region Loading
        /// <summary>
        /// Loading animation state: a 1 s tick timer, a text that grows by one dot per tick, and a
        /// tick count that sets the barrel's rotation.
        /// </summary>
        public TimeSpan timerMessageLoading;
        public string textMessageLoading;
        public int loadingCounter;

        /// <summary>
        /// Draws the loading screen while load runs on its thread.
        /// </summary>
        private void DrawLoading(GameTime gameTime)
        {
            float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Waits until load has created the sprite batch, safe area, font and texture it needs;
            // frames before that show only the black clear.
            if (spriteBatch != null &&
                safeArea.IsEmpty == false &&
                fontMessageBox != null &&
                texLoading != null)
            {
                timerMessageLoading -= gameTime.ElapsedGameTime;

                Viewport viewport;
                viewport = this.ScreenManager.GraphicsDevice.Viewport;


                // Once a second the barrel moves, the counter advances and the icon's tint is
                // reset.
                if (timerMessageLoading < TimeSpan.Zero)
                {
                    textMessageLoading += ".";
                    timerMessageLoading = TimeSpan.FromMilliseconds(1000);

                    loadingCounter++;

                    // From 1000 the barrel visits 800 down to -1000, and the step to -1200 wraps
                    // it back to 1000, so one sweep shows 11 positions.
                    loadingBarrelAddX -= 200;

                    if(loadingBarrelAddX < -1000)
                    {
                        loadingBarrelAddX = 1000;

                        // Next(0, 6) clamped to 0 to 2 maps 2 through 5 onto 2, so the third
                        // texture is picked four times in six.
                        loadingBarrelIndex = rnd.Next(0, 6);

                        loadingBarrelIndex = MathHelper.Clamp(loadingBarrelIndex, 0, 2);
                    }

                    // The tint restarts at full white, scaled by the transition alpha.
                    loadingColor = Color.White * TransitionAlpha;
                }

                spriteBatch.Begin();

                #region WAIT

                float scale = 1.0f;

                Vector2 pos = Vector2.Zero;
                // Rotation cycles through 0, 3 and 6 radians as the tick count advances.
                int loop = loadingCounter % 3;

                // Only j = 1 runs, so the icon is drawn once.
                for (int j = 1; j < 2; j++)
                {
                    switch(j)
                    {
                        case 0:
                            pos = new Vector2(safeArea.Center.X - (texLoading.Width + 20), safeArea.Center.Y);
                            break;

                        case 1:
                            // The icon rises 180 px during the tick when the barrel offset is
                            // exactly 0, five steps after 1000.
                            if (loadingBarrelAddX == 0)
                            {
                                pos = new Vector2(safeArea.Center.X, safeArea.Center.Y - 180);
                            }
                            else
                            {
                                pos = new Vector2(safeArea.Center.X, safeArea.Center.Y);
                            }
                            break;

                        case 2:
                            pos = new Vector2(safeArea.Center.X + (texLoading.Width + 20), safeArea.Center.Y);
                            break;
                    }


                    // The tint eases toward dark grey by time / 800 per frame, so after each reset
                    // to white it dims again, giving one pulse per second.
                    loadingColor = Color.Lerp(loadingColor, new Color(60, 60, 60) * TransitionAlpha, time / 800);


                    spriteBatch.Draw(
                        texLoading,
                        pos,
                        null,
                        loadingColor,
                        0f,
                        new Vector2(texLoading.Width / 2, texLoading.Height / 2),
                        scale,
                        SpriteEffects.None,
                        0f);

                }

                // The barrel is drawn 50 px below centre at 1 / 1.6 of the base scale.
                if(texLoadingBarrel[loadingBarrelIndex] != null)
                {
                    Color color = Color.White * TransitionAlpha;
                    pos = new Vector2(safeArea.Center.X + loadingBarrelAddX, safeArea.Center.Y + 50);


                    // The origin is the texture's centre, so the barrel spins in place.
                    spriteBatch.Draw(
                        texLoadingBarrel[loadingBarrelIndex],
                        pos,
                        null,
                        color,
                        (loop * 3) % 360,
                        new Vector2(texLoadingBarrel[loadingBarrelIndex].Width / 2, texLoadingBarrel[loadingBarrelIndex].Height / 2),
                        scale /1.6f,
                        SpriteEffects.None,
                        0f);
                }


                // The loading text is anchored 200 px below the safe-area centre.
                Vector2 barPos = new Vector2(safeArea.Center.X, safeArea.Center.Y + 200);

                


                #region Text
                string text = Strings.Loading;
                
                Vector2 size = fontMessageBox.MeasureString(Strings.Loading);

                // A bottom-centre origin places the bottom middle of the text on that anchor.
                Vector2 origin =
                    new Vector2(size.X / 2, size.Y);

                Vector2 posBorder = barPos;
                Color colorBorder = Color.White * TransitionAlpha;

                spriteBatch.DrawString(
                    fontMessageBox,
                    text,
                    posBorder,
                    colorBorder,
                    0f,
                    origin,
                    scale,
                    SpriteEffects.None,
                    0);


                #endregion

                #endregion

                spriteBatch.End();
            }
        }
        #endregion

        /// <summary>
        /// Turns off the barrels, box, coins bag, crow and both signals, while coins, the panino
        /// and the cage keep their state. Levels 9 and 12 call it before turning on only their own
        /// types.
        /// </summary>
        private void AllGameObjectsSequenceOff()
        {
            gameObjects.SetActive(SequenceType.Barrel_A_Green, false);
            gameObjects.SetActive(SequenceType.Barrel_B_Red, false);
            gameObjects.SetActive(SequenceType.Barrel_X_Blue, false);
            gameObjects.SetActive(SequenceType.Barrel_Y_Yellow, false);
            gameObjects.SetActive(SequenceType.Box, false);
            gameObjects.SetActive(SequenceType.CoinsBag, false);
            gameObjects.SetActive(SequenceType.Crow, false);
            gameObjects.SetActive(SequenceType.Signal_Left, false);
            gameObjects.SetActive(SequenceType.Signal_Right, false);
        }

        /// <summary>
        /// Configures train and spawner for a level. Each case sets only what changes, so
        /// everything else carries over from the levels before. Level 5, reached from 4, keeps
        /// speed 0.39, and level 18 changes only speed, duration and the pause between sequences.
        /// </summary>
        private void LevelSetUp(int level)
        {
            // Zeroing the level clock gives the new level its full duration.
            timerLevelDuration = TimeSpan.Zero;
            // Both the spawner and the train are told the new level.
            gameObjects.SetLevel(level, 16);
            train.SetLevel(level, 16);

            // Level 1 shows no level-up text; from level 2 each setup restarts it at full alpha
            // and scale 2.
            if (level > 1)
            {
                levelUpMsgApha = 1;
                levelUpMsgScale = 2;
            }

            switch (level)
            {
                // Level 1: barrels A and B only, with coins in runs of 3 to 6, at speed 0.38 for
                // 15 s.
                case 1:
                    
                    // All speeds in the world follow from this value through SetTrainSpeed.
                    SetTrainSpeed(0.38f);//ok
                    levelDuration = TimeSpan.FromSeconds(15);//ok

                    gameObjects.SetInterSpace(SequenceType.Coin, 80);
                    gameObjects.SetMinMaxSequence(SequenceType.Coin, 3, 6);//ok

                    gameObjects.SetActive(SequenceType.Signal_Left, false);//ok
                    gameObjects.SetActive(SequenceType.Signal_Right, false);//ok
                    gameObjects.SetActive(SequenceType.Box, false);//ok

                    // Barrels have a pause of 3 between sequences; levels 6 and 14 lower it.
                    gameObjects.SetPause(SequenceType.Barrel_A_Green, 3);
                    gameObjects.SetPause(SequenceType.Barrel_B_Red, 3);
                    gameObjects.SetPause(SequenceType.Barrel_X_Blue, 3);
                    gameObjects.SetPause(SequenceType.Barrel_Y_Yellow, 3);
                    
                    gameObjects.SetActive(SequenceType.Barrel_A_Green, true);//ok
                    gameObjects.SetActive(SequenceType.Barrel_B_Red, true);//ok
                    gameObjects.SetActive(SequenceType.Barrel_X_Blue, false);//ok
                    gameObjects.SetActive(SequenceType.Barrel_Y_Yellow, false);//ok
                    
                    gameObjects.SetActive(SequenceType.Crow, false);//ok
                    gameObjects.SetActive(SequenceType.CoinsBag, false);//ok
                    gameObjects.SetActive(SequenceType.Panino, false);
                    gameObjects.SetActive(SequenceType.Cage, false);//ok
                    
                    // Pause between object sequences; the value mostly falls as levels rise, down
                    // to 150 at level 20.
                    gameObjects.SetPauseBetweenSequence(700);

                    break;

                // Level 2: boxes only, one at a time with spacing 250, for 15 s; the barrels are
                // turned off again.
                case 2:
                    
                    SetTrainSpeed(0.38f);
                    levelDuration = TimeSpan.FromSeconds(15);
                    gameObjects.SetInterSpace(SequenceType.Coin, 80);
                    gameObjects.SetMinMaxSequence(SequenceType.Coin, 3, 6);

                    gameObjects.SetActive(SequenceType.Signal_Left, false);
                    gameObjects.SetActive(SequenceType.Signal_Right, false);

                    gameObjects.SetActive(SequenceType.Box, true);
                    gameObjects.SetMinMaxSequence(SequenceType.Box, 1, 1);
                    gameObjects.SetInterSpace(SequenceType.Box, 250);
                    gameObjects.SetPause(SequenceType.Box, 3);

                    gameObjects.SetActive(SequenceType.Barrel_A_Green, false);
                    gameObjects.SetActive(SequenceType.Barrel_B_Red, false);
                    gameObjects.SetActive(SequenceType.Barrel_X_Blue, false);
                    gameObjects.SetActive(SequenceType.Barrel_Y_Yellow, false);

                    gameObjects.SetActive(SequenceType.Crow, false);
                    gameObjects.SetActive(SequenceType.CoinsBag, false);
                    gameObjects.SetActive(SequenceType.Panino, false);
                    gameObjects.SetActive(SequenceType.Cage, false);
                    

                    gameObjects.SetPauseBetweenSequence(400);

                    break;

                // Level 3: all four barrel colours and the cage, for 20 s.
                case 3:
                    #region ola

                    SetTrainSpeed(0.38f);
                    levelDuration = TimeSpan.FromSeconds(20);
                    gameObjects.SetInterSpace(SequenceType.Coin, 80);
                    gameObjects.SetMinMaxSequence(SequenceType.Coin, 3, 6);//ok

                    gameObjects.SetActive(SequenceType.Signal_Left, false);
                    gameObjects.SetActive(SequenceType.Signal_Right, false);

                    gameObjects.SetActive(SequenceType.Crow, false);
                    gameObjects.SetActive(SequenceType.Box, false);
                    gameObjects.SetActive(SequenceType.Barrel_A_Green, true);
                    gameObjects.SetActive(SequenceType.Barrel_B_Red, true);
                    gameObjects.SetActive(SequenceType.Barrel_X_Blue, true);
                    gameObjects.SetActive(SequenceType.Barrel_Y_Yellow, true);

                    gameObjects.SetActive(SequenceType.CoinsBag, false);
                    gameObjects.SetActive(SequenceType.Panino, false);
                    gameObjects.SetActive(SequenceType.Cage, true);
                    
                    gameObjects.SetPauseBetweenSequence(700);

                    #endregion
                    break;

                // Level 4: barrels with a pause of 3, boxes with spacing 500, and the first panino
                // pickups, at speed 0.39 for 25 s.
                case 4:
                    SetTrainSpeed(0.39f);
                    levelDuration = TimeSpan.FromSeconds(25);

                    gameObjects.SetActive(SequenceType.Barrel_A_Green, true);
                    gameObjects.SetActive(SequenceType.Barrel_B_Red, true);
                    gameObjects.SetActive(SequenceType.Barrel_X_Blue, true);
                    gameObjects.SetActive(SequenceType.Barrel_Y_Yellow, true);
                    gameObjects.SetPause(SequenceType.Barrel_A_Green, 3);
                    gameObjects.SetPause(SequenceType.Barrel_B_Red, 3);
                    gameObjects.SetPause(SequenceType.Barrel_X_Blue, 3);
                    gameObjects.SetPause(SequenceType.Barrel_Y_Yellow, 3);
                    
                    gameObjects.SetActive(SequenceType.Box, true);
                    gameObjects.SetInterSpace(SequenceType.Box, 500);
                    gameObjects.SetPause(SequenceType.Box, 10);

                    gameObjects.SetActive(SequenceType.Panino, true);
                    gameObjects.SetMinMaxSequence(SequenceType.Panino, 1, 1);//ok
                    gameObjects.SetPause(SequenceType.Panino, 15);

                    gameObjects.SetPauseBetweenSequence(500);
                    break;

                // Level 5 is a gap level: the train gets wagons with empty space, barrels and
                // boxes are off, and signals and panino pickups spawn, for 15 s.
                case 5:
                    train.IncludeWaggonsWithEmptySpace = true;

                    levelDuration = TimeSpan.FromSeconds(15);
                    // This SetPause call takes a time span and no object type.
                    gameObjects.SetPause(TimeSpan.FromSeconds(6));
                    gameObjects.SetActive(SequenceType.Barrel_A_Green, false);
                    gameObjects.SetActive(SequenceType.Barrel_B_Red, false);
                    gameObjects.SetActive(SequenceType.Barrel_X_Blue, false);
                    gameObjects.SetActive(SequenceType.Barrel_Y_Yellow, false);
                    gameObjects.SetActive(SequenceType.Box, false);

                    gameObjects.SetActive(SequenceType.Signal_Left, true);
                    gameObjects.SetInterSpace(SequenceType.Signal_Left, 500);
                    gameObjects.SetMinMaxSequence(SequenceType.Signal_Left, 6, 7);
                    gameObjects.SetPause(SequenceType.Signal_Left, 0);

                    gameObjects.SetActive(SequenceType.Signal_Right, true);
                    gameObjects.SetInterSpace(SequenceType.Signal_Right, 400);
                    gameObjects.SetMinMaxSequence(SequenceType.Signal_Right, 5, 8);
                    gameObjects.SetPause(SequenceType.Signal_Right, 0);

                    gameObjects.SetActive(SequenceType.Panino, true);
                    gameObjects.SetMinMaxSequence(SequenceType.Panino, 1, 1);//ok
                    gameObjects.SetPause(SequenceType.Panino, 8);



                    break;

                // Level 6 turns the gaps off and brings back barrels with a pause of 2, boxes and
                // frequent panino pickups, at 0.41 for 40 s.
                case 6:
                    SetTrainSpeed(0.41f);
                    levelDuration = TimeSpan.FromSeconds(40);
                    train.IncludeWaggonsWithEmptySpace = false;
                    
                    gameObjects.SetActive(SequenceType.Barrel_A_Green, true);
                    gameObjects.SetActive(SequenceType.Barrel_B_Red, true);
                    gameObjects.SetActive(SequenceType.Barrel_X_Blue, true);
                    gameObjects.SetActive(SequenceType.Barrel_Y_Yellow, true);
                    gameObjects.SetPause(SequenceType.Barrel_A_Green, 2);
                    gameObjects.SetPause(SequenceType.Barrel_B_Red, 2);
                    gameObjects.SetPause(SequenceType.Barrel_X_Blue, 2);
                    gameObjects.SetPause(SequenceType.Barrel_Y_Yellow, 2);

                    gameObjects.SetActive(SequenceType.Box, true);
                    gameObjects.SetActive(SequenceType.Signal_Left, false);
                    gameObjects.SetActive(SequenceType.Signal_Right, false);
                    
                    gameObjects.SetActive(SequenceType.Box, true);
                    gameObjects.SetMinMaxSequence(SequenceType.Box, 1, 1);
                    gameObjects.SetInterSpace(SequenceType.Box, 500);
                    gameObjects.SetPause(SequenceType.Box, 15);

                    gameObjects.SetActive(SequenceType.Panino, true);
                    gameObjects.SetMinMaxSequence(SequenceType.Panino, 1, 1);//ok
                    gameObjects.SetPause(SequenceType.Panino, 1);



                    gameObjects.SetPauseBetweenSequence(450);
                    break;

                // Level 7: a shorter gap level of 10 s with shorter signal runs.
                case 7:
                    train.IncludeWaggonsWithEmptySpace = true;

                    levelDuration = TimeSpan.FromSeconds(10);
                    gameObjects.SetPause(TimeSpan.FromSeconds(6));
                    gameObjects.SetActive(SequenceType.Barrel_A_Green, false);
                    gameObjects.SetActive(SequenceType.Barrel_B_Red, false);
                    gameObjects.SetActive(SequenceType.Barrel_X_Blue, false);
                    gameObjects.SetActive(SequenceType.Barrel_Y_Yellow, false);
                    gameObjects.SetActive(SequenceType.Box, false);

                    gameObjects.SetActive(SequenceType.Signal_Left, true);
                    gameObjects.SetInterSpace(SequenceType.Signal_Left, 500);
                    gameObjects.SetMinMaxSequence(SequenceType.Signal_Left, 3, 6);
                    gameObjects.SetPause(SequenceType.Signal_Left, 0);

                    gameObjects.SetActive(SequenceType.Signal_Right, true);
                    gameObjects.SetInterSpace(SequenceType.Signal_Right, 400);
                    gameObjects.SetMinMaxSequence(SequenceType.Signal_Right, 4, 5);
                    gameObjects.SetPause(SequenceType.Signal_Right, 0);

                    gameObjects.SetPause(SequenceType.Panino, 15);
                    gameObjects.SetPauseBetweenSequence(350);

                    break;

                // Level 8: gaps off again, barrels and boxes back, at 0.42 for 35 s.
                case 8:
                    SetTrainSpeed(0.42f);
                    levelDuration = TimeSpan.FromSeconds(35);
                    train.IncludeWaggonsWithEmptySpace = false;
                    
                    gameObjects.SetActive(SequenceType.Barrel_A_Green, true);
                    gameObjects.SetActive(SequenceType.Barrel_B_Red, true);
                    gameObjects.SetActive(SequenceType.Barrel_X_Blue, true);
                    gameObjects.SetActive(SequenceType.Barrel_Y_Yellow, true);

                    gameObjects.SetActive(SequenceType.Box, true);
                    gameObjects.SetActive(SequenceType.Signal_Left, false);
                    gameObjects.SetActive(SequenceType.Signal_Right, false);

                    gameObjects.SetPause(SequenceType.Panino, 10);

                    gameObjects.SetPauseBetweenSequence(600);

                    break;

                // Level 9 runs only crows and coins bags for 12 s: the crows move from side to
                // side between X -50 and 50 with extra Z speed, and bags come after a pause of 35.
                case 9:
                    levelDuration = TimeSpan.FromSeconds(12);
                    AllGameObjectsSequenceOff();

                    gameObjects.SetActive(SequenceType.Crow, true);
                    // The crows swing across all three lanes.
                    gameObjects.SetPingPongX(SequenceType.Crow, -50, 50, 260, 80);
                    gameObjects.SetVelocityAdjust(SequenceType.Crow, new Vector3(0, 0, 0.28f));
                    gameObjects.SetPause(SequenceType.Crow, 5);

                    gameObjects.SetPause(SequenceType.CoinsBag, 35);
                    gameObjects.SetActive(SequenceType.CoinsBag, true);

                    break;

                // Level 10: barrels and boxes back, crows and bags off, at 0.43 for 40 s.
                case 10:
                    SetTrainSpeed(0.43f);
                    levelDuration = TimeSpan.FromSeconds(40);
                    gameObjects.SetActive(SequenceType.Barrel_A_Green, true);
                    gameObjects.SetActive(SequenceType.Barrel_B_Red, true);
                    gameObjects.SetActive(SequenceType.Barrel_X_Blue, true);
                    gameObjects.SetActive(SequenceType.Barrel_Y_Yellow, true);

                    gameObjects.SetActive(SequenceType.Box, true);
                    gameObjects.SetPause(SequenceType.Box, 8);

                    gameObjects.SetActive(SequenceType.CoinsBag, false);
                    gameObjects.SetActive(SequenceType.Crow, false);

                    gameObjects.SetPauseBetweenSequence(450);

                    break;

                // Level 11: a 10 s gap level with signal spacing 600 on the left.
                case 11:
                    train.IncludeWaggonsWithEmptySpace = true;

                    levelDuration = TimeSpan.FromSeconds(10);
                    gameObjects.SetPause(TimeSpan.FromSeconds(6));
                    gameObjects.SetActive(SequenceType.Barrel_A_Green, false);
                    gameObjects.SetActive(SequenceType.Barrel_B_Red, false);
                    gameObjects.SetActive(SequenceType.Barrel_X_Blue, false);
                    gameObjects.SetActive(SequenceType.Barrel_Y_Yellow, false);
                    gameObjects.SetActive(SequenceType.Box, false);

                    gameObjects.SetActive(SequenceType.Signal_Left, true);
                    gameObjects.SetInterSpace(SequenceType.Signal_Left, 600);
                    gameObjects.SetMinMaxSequence(SequenceType.Signal_Left, 3, 6);
                    gameObjects.SetPause(SequenceType.Signal_Left, 0);

                    gameObjects.SetActive(SequenceType.Signal_Right, true);
                    gameObjects.SetInterSpace(SequenceType.Signal_Right, 400);
                    gameObjects.SetMinMaxSequence(SequenceType.Signal_Right, 4, 5);
                    gameObjects.SetPause(SequenceType.Signal_Right, 0);
                    gameObjects.SetPauseBetweenSequence(400);

                    break;

                // Level 12 runs only crows for 16 s. It does not touch the train's gap setting, so
                // the gaps that level 11 turned on stay.
                case 12:
                    levelDuration = TimeSpan.FromSeconds(16);
                    AllGameObjectsSequenceOff();

                    gameObjects.SetActive(SequenceType.Crow, true);
                    gameObjects.SetPingPongX(SequenceType.Crow, -50, 50, 280, 80);
                    gameObjects.SetVelocityAdjust(SequenceType.Crow, new Vector3(0, 0, 0.28f));
                    gameObjects.SetPause(SequenceType.Crow, 5);
                    break;

                // Level 13: gaps off, barrels and boxes back, panino runs of 1 to 3 with spacing
                // 1000, at 0.44 for 30 s.
                case 13:
                    SetTrainSpeed(0.44f);
                    levelDuration = TimeSpan.FromSeconds(30);
                    train.IncludeWaggonsWithEmptySpace = false;
                    
                    gameObjects.SetActive(SequenceType.Barrel_A_Green, true);
                    gameObjects.SetActive(SequenceType.Barrel_B_Red, true);
                    gameObjects.SetActive(SequenceType.Barrel_X_Blue, true);
                    gameObjects.SetActive(SequenceType.Barrel_Y_Yellow, true);

                    gameObjects.SetActive(SequenceType.Box, true);
                    gameObjects.SetActive(SequenceType.Signal_Left, false);
                    gameObjects.SetActive(SequenceType.Signal_Right, false);

                    gameObjects.SetInterSpace(SequenceType.Panino, 1000);
                    gameObjects.SetMinMaxSequence(SequenceType.Panino, 1, 3);
                    gameObjects.SetPause(SequenceType.Box, 15);
                    break;

                // Level 14: barrel pause shortened to 1.5 and coin runs of 3 to 5, for 40 s.
                case 14:
                    SetTrainSpeed(0.44f);
                    levelDuration = TimeSpan.FromSeconds(40);
                    
                    gameObjects.SetPause(SequenceType.Barrel_A_Green, 1.5);
                    gameObjects.SetPause(SequenceType.Barrel_B_Red, 1.5);
                    gameObjects.SetPause(SequenceType.Barrel_X_Blue, 1.5);
                    gameObjects.SetPause(SequenceType.Barrel_Y_Yellow, 1.5);

                    gameObjects.SetInterSpace(SequenceType.Panino, 1000);
                    gameObjects.SetMinMaxSequence(SequenceType.Panino, 1, 1);
                    gameObjects.SetPause(SequenceType.Box, 8);

                    gameObjects.SetMinMaxSequence(SequenceType.Coin, 3, 5);//ok

                    gameObjects.SetPauseBetweenSequence(400);

                    break;

                // Level 15 keeps most of level 14's setup and changes only the panino runs and the
                // box pause, for 30 s.
                case 15:
                    SetTrainSpeed(0.44f);
                    levelDuration = TimeSpan.FromSeconds(30);
                    
                    gameObjects.SetInterSpace(SequenceType.Panino, 1000);
                    gameObjects.SetMinMaxSequence(SequenceType.Panino, 1, 3);
                    gameObjects.SetPause(SequenceType.Box, 8);
                    break;

                // Level 16: a gap level with left signals every 300 and right signals after a
                // pause of 2.
                case 16:
                    train.IncludeWaggonsWithEmptySpace = true;

                    levelDuration = TimeSpan.FromSeconds(15);
                    gameObjects.SetPause(TimeSpan.FromSeconds(6));
                    gameObjects.SetActive(SequenceType.Barrel_A_Green, false);
                    gameObjects.SetActive(SequenceType.Barrel_B_Red, false);
                    gameObjects.SetActive(SequenceType.Barrel_X_Blue, false);
                    gameObjects.SetActive(SequenceType.Barrel_Y_Yellow, false);
                    gameObjects.SetActive(SequenceType.Box, false);

                    gameObjects.SetActive(SequenceType.Signal_Left, true);
                    gameObjects.SetInterSpace(SequenceType.Signal_Left, 300);
                    gameObjects.SetMinMaxSequence(SequenceType.Signal_Left, 3, 8);
                    gameObjects.SetPause(SequenceType.Signal_Left, 0);

                    gameObjects.SetActive(SequenceType.Signal_Right, true);
                    gameObjects.SetInterSpace(SequenceType.Signal_Right, 600);
                    gameObjects.SetMinMaxSequence(SequenceType.Signal_Right, 3, 5);
                    gameObjects.SetPause(SequenceType.Signal_Right, 2);

                    break;

                // Level 17: gaps off, barrels and boxes back, pause between sequences 300.
                case 17:
                    SetTrainSpeed(0.44f);
                    levelDuration = TimeSpan.FromSeconds(30);
                    train.IncludeWaggonsWithEmptySpace = false;

                    gameObjects.SetActive(SequenceType.Barrel_A_Green, true);
                    gameObjects.SetActive(SequenceType.Barrel_B_Red, true);
                    gameObjects.SetActive(SequenceType.Barrel_X_Blue, true);
                    gameObjects.SetActive(SequenceType.Barrel_Y_Yellow, true);

                    gameObjects.SetActive(SequenceType.Box, true);
                    gameObjects.SetActive(SequenceType.Signal_Left, false);
                    gameObjects.SetActive(SequenceType.Signal_Right, false);

                    gameObjects.SetInterSpace(SequenceType.Panino, 1000);
                    gameObjects.SetMinMaxSequence(SequenceType.Panino, 1, 3);

                    gameObjects.SetPauseBetweenSequence(300);
                    break;

                // Level 18 changes only speed (0.45), duration and the pause (250).
                case 18:
                    SetTrainSpeed(0.45f);
                    levelDuration = TimeSpan.FromSeconds(30);
                    gameObjects.SetPauseBetweenSequence(250);
                    break;

                // Level 19: the last gap level, set up like level 5.
                case 19:
                    train.IncludeWaggonsWithEmptySpace = true;

                    levelDuration = TimeSpan.FromSeconds(15);
                    gameObjects.SetPause(TimeSpan.FromSeconds(6));
                    gameObjects.SetActive(SequenceType.Barrel_A_Green, false);
                    gameObjects.SetActive(SequenceType.Barrel_B_Red, false);
                    gameObjects.SetActive(SequenceType.Barrel_X_Blue, false);
                    gameObjects.SetActive(SequenceType.Barrel_Y_Yellow, false);
                    gameObjects.SetActive(SequenceType.Box, false);

                    gameObjects.SetActive(SequenceType.Signal_Left, true);
                    gameObjects.SetInterSpace(SequenceType.Signal_Left, 500);
                    gameObjects.SetMinMaxSequence(SequenceType.Signal_Left, 6, 7);
                    gameObjects.SetPause(SequenceType.Signal_Left, 0);

                    gameObjects.SetActive(SequenceType.Signal_Right, true);
                    gameObjects.SetInterSpace(SequenceType.Signal_Right, 400);
                    gameObjects.SetMinMaxSequence(SequenceType.Signal_Right, 5, 8);
                    gameObjects.SetPause(SequenceType.Signal_Right, 0);
                    break;

                // Level 20 is the last: highest speed (0.46) and shortest pause (150). Update does
                // not advance past it, so it runs until the game ends.
                case 20:
                    SetTrainSpeed(0.46f);
                    levelDuration = TimeSpan.FromSeconds(40);
                    train.IncludeWaggonsWithEmptySpace = false;
                    gameObjects.SetActive(SequenceType.Barrel_A_Green, true);
                    gameObjects.SetActive(SequenceType.Barrel_B_Red, true);
                    gameObjects.SetActive(SequenceType.Barrel_X_Blue, true);
                    gameObjects.SetActive(SequenceType.Barrel_Y_Yellow, true);
                    gameObjects.SetActive(SequenceType.Box, true);
                    gameObjects.SetActive(SequenceType.Signal_Left, false);
                    gameObjects.SetActive(SequenceType.Signal_Right, false);
                    gameObjects.SetPauseBetweenSequence(150);
                    break;

            }


        }
    }
}
