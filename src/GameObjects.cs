/*
 * Spawns, moves, fades, draws and collision-tests the track objects, grouped by SequenceType, with
 * each type owning a fixed pool of 24 models that are reused rather than reallocated. Update moves
 * every element each frame. It then either counts down the pause between runs or places the next
 * element of the current run behind the previous one at a fixed Z spacing. SetUpNewSequence
 * chooses the type, element count and lane of each new run. Draw renders visible elements with
 * alpha blending, blinks the last collided element and overlays controller button hints on
 * approaching obstacles. InitType must be called for every type before Update or Draw, since both
 * walk every pool and dereference every slot.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion
namespace AvatarRailPanic
{
    class GameObjects
    {
        /// <summary>
        /// Back-and-forth sideways motion for one type. When active, each Move element's X is eased
        /// toward rangeMax or rangeMin, and the forward flag picks which one. The flag sits in the
        /// type's Sequence, so all elements of that type share one direction.
        /// </summary>
        public struct PingPong
        {
            /// <summary>
            /// Only when true does UpdateSequenceType apply the ping-pong easing. SetPingPongX sets
            /// it and InitType clears it.
            /// </summary>
            public bool active;
            public float rangeMin;
            public float rangeMax;
            /// <summary>
            /// True while X eases toward rangeMax and false while it eases toward rangeMin. It
            /// flips when the rounded X comes within one unit of the current target.
            /// </summary>
            public bool forward;
            /// <summary>
            /// Divisor of the frame time in milliseconds. The larger it is, the smaller the share
            /// of the remaining distance covered each frame, and the slower the motion.
            /// </summary>
            public float smoothness;
        }
        /// <summary>
        /// Configuration and object pool for one SequenceType. It is a struct held in an array, so
        /// every edit goes through sequence[index].field. Copying an element into a local and
        /// changing the copy would leave the array untouched.
        /// </summary>
        public struct Sequence
        {
            /// <summary>
            /// Pool of 24 models created by InitType. The slots stay null until then.
            /// </summary>
            public BaseModel[] model;
            /// <summary>
            /// Z gap kept between consecutive elements of one run. Update places a new element this
            /// far behind the last one once that one has moved this far from FarPointZ.
            /// </summary>
            public float interspaceZ;
            /// <summary>
            /// Bounds passed to Random.Next when a run starts. The upper bound is exclusive, so the
            /// defaults 1 and 3 give runs of 1 or 2 elements.
            /// </summary>
            public int rndMinSequence;
            public int rndMaxSequence;
            public SequenceType sequenceType;
            public Vector3 rotationSpeed;
            public bool rndXPlacement;
            public bool rndYPlacement;
            public Vector2 positionStart;
            /// <summary>
            /// Added to the shared world velocity for this type only, so its elements can move
            /// faster or slower than the track.
            /// </summary>
            public Vector3 velocityAdjust;
            /// <summary>
            /// Makes the type eligible for random selection in SetUpNewSequence. SetActive and
            /// GetActive read and write this flag.
            /// </summary>
            public bool Initialized;
            /// <summary>
            /// Cooldown that blocks this type from being chosen again. SetUpNewSequence loads it
            /// from pause when a run of the type ends, and UpdateSequenceType counts it down to
            /// zero.
            /// </summary>
            public TimeSpan timerPause;
            public TimeSpan pause;
            /// <summary>
            /// Per-slot flag that allows a button hint over that element. It is reset to true
            /// whenever a slot is activated or reset.
            /// </summary>
            public bool[] drawButtonHelp;
            public PingPong pingPongX;
            public PingPong pingPongY;
        }

        /// <summary>
        /// Timed on/off flicker for a single element, identified by sequenceIndex and objectIndex.
        /// Draw advances it only while that element is visible, and draws the element only on "on"
        /// frames.
        /// </summary>
        private class Blinker
        {
            public bool active = false;
            public TimeSpan timerDuration = TimeSpan.Zero;
            public TimeSpan timerBlink = TimeSpan.Zero;
            /// <summary>
            /// Length of one on/off cycle. With 300 ms, off_ms becomes 200, so blink_on is true
            /// while 200 to 300 ms remain in the cycle: the first 100 ms of every 300 ms.
            /// </summary>
            private double blinkInterval_ms = 300;
            private double off_ms;

            public int sequenceIndex;
            public int objectIndex;

            public Blinker()
            {
                active = false;
                timerDuration = TimeSpan.Zero;
                timerBlink = TimeSpan.Zero;
            }

            /// <summary>
            /// Arms the flicker for the given time. The 1500 ms used by StartObjectBlinker gives
            /// about five 300 ms cycles.
            /// </summary>
            public void Start(double duration_ms)
            {
                active = true;
                timerDuration = TimeSpan.FromMilliseconds(duration_ms);
            }

            /// <summary>
            /// Counts both timers down by the frame time, reloads the cycle timer when it runs out,
            /// and reports whether this frame falls in the visible part of the cycle.
            /// </summary>
            public void Update(GameTime gameTime, out bool blink_on)
            {
                blink_on = false;
                timerDuration -= gameTime.ElapsedGameTime;
                timerBlink -= gameTime.ElapsedGameTime;

                //it's not the half but to third of the interval
                //otherwise the auto update affect is a bit too fast

                off_ms = blinkInterval_ms / 1.5;

                // Starts a new cycle at the full interval once the current one has run down.
                if (timerBlink.Milliseconds <= 0)
                    timerBlink = TimeSpan.FromMilliseconds(blinkInterval_ms);
                if (timerBlink.TotalMilliseconds > off_ms && timerBlink.TotalMilliseconds < blinkInterval_ms)
                    blink_on = true;

                // Ends the flicker and clamps the timer so a later Start begins from a clean zero.
                if (timerDuration <= TimeSpan.Zero)
                {
                    active = false;
                    timerDuration = TimeSpan.Zero;
                }
            }
        }
        /// <summary>
        /// Only Move elements are advanced, rotated and faded. Off marks a free slot that
        /// ActiveSequenceElement may reuse. Init is never acted on in this code.
        /// </summary>
        public enum ElementState
        {
            Init, Move, Off
        }

        /// <summary>
        /// Z of the spawn plane. Every new run starts here, and Update measures the spacing between
        /// elements from this plane.
        /// </summary>
        private const float FarPointZ = -6000f;

        GraphicsDevice graphicsDevice = null;
        BoundingSphereRenderer bsr;
        Game gameObj;
        ContentManager contentManager;
        SoundBank soundBank;

        /// <summary>
        /// One entry per SequenceType, indexed by the enum value cast to int.
        /// </summary>
        Sequence[] sequence;

        Random rnd;

        /// <summary>
        /// Z beyond which a moving element fades out and its slot returns to Off.
        /// </summary>
        float limitZ;

        /// <summary>
        /// Elements still to place in the current run. When it is zero or below, Update counts down
        /// the pause between runs.
        /// </summary>
        int sequenceCounter;
        /// <summary>
        /// Lane X, height Y and start Z of the current run. SetUpNewSequence also reads the old X
        /// to avoid repeating a lane.
        /// </summary>
        Vector3 sequencePosition;

        SequenceType currentSequenceType = SequenceType.Panino;
        /// <summary>
        /// Recomputed at the start of every Update: true while any signal element is Active.
        /// </summary>
        public bool signsActive = false;

        Collisions collision;

        ParticleSystem particlePanino;
        ParticleSystem particleSmoke;
        ParticleSystem particleCoin;
        ParticleSystem particleExplosion;
        ParticleSystem particleWood;

        /// <summary>
        /// While positive, SetUpNewSequence forces Coin runs, and the Seconds component of this
        /// timer governs whether button hints are drawn.
        /// </summary>
        TimeSpan timerCoinsOnlyActive = TimeSpan.Zero;
        /// <summary>
        /// While nonzero, Update places no elements and does not count down the pause between runs.
        /// SetPause loads it.
        /// </summary>
        TimeSpan timerEmissionPause = TimeSpan.Zero;

        /// <summary>
        /// Flicker shown on the element passed to StartObjectBlinker.
        /// </summary>
        Blinker blinkObjectCollision = null;

        SpriteBatch spriteBatch = null;

        Texture2D texButtonA = null;
        Texture2D texButtonB = null;
        Texture2D texButtonX = null;
        Texture2D texButtonY = null;
        Texture2D texButtonAA = null;
        Texture2D texButtonLeft = null;
        Texture2D texButtonRight = null;
        Texture2D texButtonLeftRight = null;

        /// <summary>
        /// Button hints are drawn only while currentLevel is no greater than maxLevelForButtonHelp.
        /// SetLevel sets both.
        /// </summary>
        int currentLevel = 0;
        int maxLevelForButtonHelp = 0;

        /// <summary>
        /// Countdown running between the end of one run and the setup of the next. It starts at
        /// zero, so the first run is set up on the first Update.
        /// </summary>
        TimeSpan timerPauseBetweenSequence = TimeSpan.Zero;
        TimeSpan pauseBetweenSequence = TimeSpan.FromMilliseconds(2000);

        /// <summary>
        /// Type and slot of the most recently placed element. A value of -1 tells Update to place
        /// the next element at sequencePosition itself instead of spacing it behind a previous one.
        /// </summary>
        int lastActivatedSequence = -1;
        int lastActivatedIndex = -1;

        /// <summary>
        /// Creates empty pools for every SequenceType, the particle systems, the blinker, the
        /// sprite batch and the button textures. The pool slots stay null until InitType fills
        /// them.
        /// </summary>
        public GameObjects(Game game, ContentManager content_manager, GraphicsDevice graphics_device, BoundingSphereRenderer bounding_sphere_renderer, SoundBank sound_bank, float limit_z)
        {
            graphicsDevice = graphics_device;
            bsr = bounding_sphere_renderer;
            gameObj = game;
            contentManager = content_manager;
            soundBank = sound_bank;

            rnd = new Random();

            limitZ = limit_z;
            sequenceCounter = 0;

            currentSequenceType = SequenceType.Panino;

            // The array length comes from the max enum entry, so every type below it gets an
            // entry.
            sequence = new Sequence[(int)SequenceType.max];
            for (int i = 0; i < sequence.Length; i++)
            {
                // Fixed pool size of 24 per type. A run can never have more than 24 elements of
                // one type moving at once, because ActiveSequenceElement finds no free slot beyond
                // that.
                sequence[i].model = new BaseModel[24];

                sequence[i].drawButtonHelp = new bool[24];
            }

            collision = new Collisions();

            particlePanino = new ParticleSystem(gameObj, contentManager, "ParticleEffects/Particle_Point_02");
            particlePanino.DrawOrder = -100;
            Utils.AddComponent(gameObj, particlePanino);

            particleSmoke = new ParticleSystem(gameObj, contentManager, "ParticleEffects/Particle_Smoke_Med");
            // DrawOrder ranks these particle systems: smoke and wood sit above the three systems
            // set to -100, with wood highest.
            particleSmoke.DrawOrder = 100;
            Utils.AddComponent(gameObj, particleSmoke);

            particleCoin = new ParticleSystem(gameObj, contentManager, "ParticleEffects/Particle_Coin");
            particleCoin.DrawOrder = -100;
            Utils.AddComponent(gameObj, particleCoin);

            particleExplosion = new ParticleSystem(gameObj, contentManager, "ParticleEffects/Particle_Explosion");
            particleExplosion.DrawOrder = -100;
            Utils.AddComponent(gameObj, particleExplosion);

            particleWood = new ParticleSystem(gameObj, contentManager, "ParticleEffects/Particle_Wood");
            particleWood.DrawOrder = 400;
            Utils.AddComponent(gameObj, particleWood);

            blinkObjectCollision = new Blinker();

            timerCoinsOnlyActive = TimeSpan.Zero;
            timerEmissionPause = TimeSpan.Zero;

            spriteBatch = new SpriteBatch(graphicsDevice);

            // Button icons that Draw overlays on approaching obstacles. The A, B, X and Y icons go
            // over barrels, AA over boxes, and the arrow icons over signals and cages.
            texButtonA = contentManager.Load<Texture2D>("Textures\\button_A");
            texButtonB = contentManager.Load<Texture2D>("Textures\\button_B");
            texButtonX = contentManager.Load<Texture2D>("Textures\\button_X");
            texButtonY = contentManager.Load<Texture2D>("Textures\\button_Y");
            texButtonAA = contentManager.Load<Texture2D>("Textures\\button_AA");

            texButtonLeft = contentManager.Load<Texture2D>("Textures\\button_Left");
            texButtonRight = contentManager.Load<Texture2D>("Textures\\button_Right");
            texButtonLeftRight = contentManager.Load<Texture2D>("Textures\\button_Left_Right");

            timerPauseBetweenSequence = TimeSpan.Zero;
            pauseBetweenSequence = TimeSpan.FromMilliseconds(2000);

            lastActivatedSequence = -1;
            lastActivatedIndex = -1;
        }

        /// <summary>
        /// Fills every slot of the type with a new model loaded from asset_name, hidden and Off,
        /// and resets the type's settings to defaults. The Set methods can then override those
        /// settings. Calling this again replaces the whole pool.
        /// </summary>
        public void InitType(SequenceType st, string asset_name)
        {
            sequence[(int)st].rndMinSequence = 1;
            sequence[(int)st].rndMaxSequence = 3;
            sequence[(int)st].interspaceZ = 100f;
            sequence[(int)st].rotationSpeed = new Vector3(0f, 0.001f, 0f);
            sequence[(int)st].sequenceType = st;
            sequence[(int)st].positionStart = Vector2.Zero;
            sequence[(int)st].velocityAdjust = Vector3.Zero;
            sequence[(int)st].rndXPlacement = true;
            sequence[(int)st].rndYPlacement = true;

            // Marks the type as selectable for random runs.
            sequence[(int)st].Initialized = true;

            sequence[(int)st].timerPause = TimeSpan.Zero;
            sequence[(int)st].pause = TimeSpan.Zero;

            sequence[(int)st].pingPongX.active = false;
            sequence[(int)st].pingPongY.active = false;

            // Each slot starts at alpha 0 and Off, so ActiveSequenceElement can claim it and
            // UpdateSequenceType fades it in.
            for (int i = 0; i < sequence[(int)st].model.Length; i++)
            {
                sequence[(int)st].model[i] = new BaseModel(gameObj, contentManager, asset_name, bsr, null, null);
                sequence[(int)st].model[i].Active = false;
                sequence[(int)st].model[i].Visible = false;
                sequence[(int)st].model[i].alpha = 0f;
                sequence[(int)st].model[i].State = (int)ElementState.Off;

                sequence[(int)st].model[i].CollisionType = CollisionType.BoundingSphere;

                sequence[(int)st].drawButtonHelp[i] = true;
            }
        }

        /// <summary>
        /// Advances all elements, then runs the emission scheduler. Velocity is applied per
        /// millisecond of frame time. The player Z parameter is not read here.
        /// </summary>
        public void Update(GameTime gameTime, Vector3 velocity, float player_z_position, bool wagon_empty_space_active)
        {
            // Computed before the moves, so it reflects the Active flags as they stood at the end
            // of the previous frame.
            signsActive = SignsActive();

            for (int seqcounter = 0; seqcounter < sequence.Length; seqcounter++)
            {
                UpdateSequenceType(gameTime, seqcounter, velocity, player_z_position);
            }
            // An emission pause freezes both the run scheduler and the between-run countdown.
            // Elements already moving keep moving.
            if (timerEmissionPause == TimeSpan.Zero)
            {
                // The run is finished, so the scheduler waits out the between-run pause before
                // setting up the next run.
                if (sequenceCounter <= 0)
                {
                    timerPauseBetweenSequence -= gameTime.ElapsedGameTime;

                    if (timerPauseBetweenSequence <= TimeSpan.Zero)
                    {
                        // The flag says whether the wagon's empty space is in range, and
                        // SetUpNewSequence then swaps obstacle runs for coins.
                        SetUpNewSequence(wagon_empty_space_active);

                        // Forces the next placement to use sequencePosition at FarPointZ instead
                        // of spacing it from the old run's last element.
                        lastActivatedSequence = -1;

                        // Rearms the countdown from the current setting, so a
                        // SetPauseBetweenSequence change applies from the next gap on.
                        timerPauseBetweenSequence = TimeSpan.FromMilliseconds(pauseBetweenSequence.TotalMilliseconds);
                    }
                }
                else
                {
                    // the first element needs to be set
                    if (lastActivatedSequence == -1)
                    {
                        // If every slot of the type is busy, this returns -1 without counting down
                        // sequenceCounter, and the placement is retried next frame.
                        ActiveSequenceElement(currentSequenceType, sequencePosition);
                    }
                    else
                    {
                        // determine distance between last object and cancel or continue sequence
                        Vector3 position_last_sequenceobject;
                        float distance_z;
                        float interspace_z;

                        // The spacing check uses the last placed element's Z together with the
                        // current type's interspaceZ.
                        position_last_sequenceobject =
                            sequence[lastActivatedSequence].model[lastActivatedIndex].Position;
                        interspace_z = sequence[(int)currentSequenceType].interspaceZ;
                        // Elements move toward larger Z, so this is how far the last element has
                        // travelled from the spawn plane.
                        distance_z = position_last_sequenceobject.Z - FarPointZ;

                        // Example: interspaceZ 100 and last element at -5890 give distance 110.
                        // That is at least 100, so the next element goes to -5990, exactly 100
                        // behind. Basing it on the last element's Z keeps the gap fixed whatever
                        // the frame time.
                        if (distance_z >= interspace_z)
                        {
                            Vector3 position_last_activated = new Vector3(
                                sequencePosition.X, sequencePosition.Y, position_last_sequenceobject.Z - interspace_z);

                            ActiveSequenceElement(currentSequenceType, position_last_activated);
                        }
                    }
                }
            }
            else
            {
                // Counts the emission pause down and clamps it to exactly zero, because the check
                // above only tests for equality with zero.
                timerEmissionPause -= gameTime.ElapsedGameTime;

                if (timerEmissionPause <= TimeSpan.Zero)
                    timerEmissionPause = TimeSpan.Zero;
            }
            // Counts the coins-only time down. After it runs out, the value is set back to zero on
            // a later frame.
            if (timerCoinsOnlyActive > TimeSpan.Zero)
                timerCoinsOnlyActive -= gameTime.ElapsedGameTime;
            else
                timerCoinsOnlyActive = TimeSpan.Zero;
        }

        /// <summary>
        /// Moves, rotates, eases and fades every Move element of one type, emits particles for
        /// elements whose timer is running, and counts down the type's reuse cooldown.
        /// </summary>
        private void UpdateSequenceType(GameTime gameTime, int st, Vector3 velocity, float player_z_position)
        {
            // Rotation, easing and fading all scale with the frame time in milliseconds, so their
            // speed does not depend on frame rate.
            float dt_ms = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            for (int elementcounter = 0; elementcounter < sequence[st].model.Length; elementcounter++)
            {
                switch (sequence[st].model[elementcounter].State)
                {
                    case (int)ElementState.Init:
                        break;
                    case (int)ElementState.Move:
                        #region move
                        // Velocity is in units per millisecond: 0.5 on Z over a 16 ms frame moves
                        // the element 8 units toward the player.
                        sequence[st].model[elementcounter].Position += (velocity + sequence[st].velocityAdjust) * dt_ms;

                        // object rotation
                        if (sequence[st].rotationSpeed != Vector3.Zero)
                        {
                            // Angles accumulate per axis, and the rotation matrix is rebuilt from
                            // them in X, then Y, then Z order.
                            sequence[st].model[elementcounter].rotationX += dt_ms * sequence[st].rotationSpeed.X;
                            sequence[st].model[elementcounter].rotationY += dt_ms * sequence[st].rotationSpeed.Y;
                            sequence[st].model[elementcounter].rotationZ += dt_ms * sequence[st].rotationSpeed.Z;

                            sequence[st].model[elementcounter].RotationMatrix = Matrix.CreateRotationX(sequence[st].model[elementcounter].rotationX)
                                                                 * Matrix.CreateRotationY(sequence[st].model[elementcounter].rotationY)
                                                                 * Matrix.CreateRotationZ(sequence[st].model[elementcounter].rotationZ);
                        }

                        // ping pong movement - x axis
                        if (sequence[st].pingPongX.active)
                        {
                            // Position is read into a local, changed and written back so that only
                            // X changes.
                            var pos = sequence[st].model[elementcounter].Position;
                            if (sequence[st].pingPongX.forward)
                            {
                                // Each frame covers dt/smoothness of the remaining distance.
                                // Example: dt 16 and smoothness 800 cover 2% each frame, so X
                                // approaches rangeMax without ever reaching it.
                                pos.X = MathHelper.Lerp(pos.X, sequence[st].pingPongX.rangeMax, dt_ms / sequence[st].pingPongX.smoothness);
                                // Because the lerp never reaches its target, the turn happens one
                                // unit short. With rangeMax 50, the direction flips once X rounds
                                // to 49.
                                if (Math.Round(pos.X, 0) == sequence[st].pingPongX.rangeMax - 1)
                                    sequence[st].pingPongX.forward = false;
                            }
                            else
                            {
                                // Mirror of the forward branch: the turn happens once the rounded
                                // X reaches rangeMin + 1.
                                pos.X = MathHelper.Lerp(pos.X, sequence[st].pingPongX.rangeMin, dt_ms / sequence[st].pingPongX.smoothness);
                                if (Math.Round(pos.X, 0) == sequence[st].pingPongX.rangeMin + 1)
                                    sequence[st].pingPongX.forward = true;
                            }
                            sequence[st].model[elementcounter].Position = pos;
                        }

                        // deactivate if beyond limit
                        if (sequence[st].model[elementcounter].Position.Z > limitZ)
                        {
                            // Past limitZ the element fades out, covering dt/200 of the remaining
                            // alpha per frame; a 16 ms frame removes 8%.
                            sequence[st].model[elementcounter].alpha = MathHelper.Lerp(sequence[st].model[elementcounter].alpha, 0.0f, dt_ms / 200.0f);
                            // Rounding to one decimal treats alpha below 0.05 as zero. The slot
                            // then becomes Off and may be reused by ActiveSequenceElement.
                            if (Math.Round(sequence[st].model[elementcounter].alpha, 1) == 0)
                            {
                                sequence[st].model[elementcounter].Active = false;
                                sequence[st].model[elementcounter].Visible = false;
                                sequence[st].model[elementcounter].State = (int)ElementState.Off;
                            }
                        }
                        else
                        {
                            // Before limitZ, the element fades in from the 0 alpha set on
                            // activation.
                            if (st == (int)SequenceType.Panino)
                            {
                                float alpha_panino = 1f;

                                if (sequence[st].model[elementcounter].alpha < alpha_panino)
                                {
                                    // Eases toward the target and snaps to it once alpha rounds to
                                    // 1.0, that is at 0.95 or above, so the lerp does not creep on
                                    // forever.
                                    sequence[st].model[elementcounter].alpha = MathHelper.Lerp(sequence[st].model[elementcounter].alpha, alpha_panino, dt_ms / 200.0f);
                                    if (Math.Round(sequence[st].model[elementcounter].alpha, 1) == alpha_panino)
                                        sequence[st].model[elementcounter].alpha = alpha_panino;
                                }
                            }
                            else
                            {
                                // Same fade-in and snap as above, for every other type.
                                if (sequence[st].model[elementcounter].alpha < 1f)
                                {
                                    sequence[st].model[elementcounter].alpha = MathHelper.Lerp(sequence[st].model[elementcounter].alpha, 1.0f, dt_ms / 200.0f);
                                    if (Math.Round(sequence[st].model[elementcounter].alpha, 1) == 1)
                                        sequence[st].model[elementcounter].alpha = 1f;
                                }
                            }
                        }
                        break;
                    #endregion
                    case (int)ElementState.Off:
                        break;
                }
                // While the element's timer is positive, particles are emitted every frame at a
                // type-specific offset above the element. The timer is then clamped to zero.
                if (sequence[st].model[elementcounter].timer > TimeSpan.Zero)
                {
                    sequence[st].model[elementcounter].timer -= gameTime.ElapsedGameTime;

                    // Each particle gets velocity components and yaw, pitch and roll angles drawn
                    // from [0, 1).
                    switch (sequence[st].sequenceType)
                    {
                        case SequenceType.Panino:
                            Vector3 position = new Vector3(
                                sequence[st].model[elementcounter].Position.X,
                                sequence[st].model[elementcounter].Position.Y + 20,
                                sequence[st].model[elementcounter].Position.Z);

                            // Panino emits one particle per frame, 20 units above the element.
                            particlePanino.AddParticle(position,
                                            new Vector3((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble()),
                                            Matrix.CreateFromYawPitchRoll((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble()));
                            break;
                        case SequenceType.Box:
                            Vector3 position_smoke = new Vector3(
                                sequence[st].model[elementcounter].Position.X,
                                sequence[st].model[elementcounter].Position.Y + 10,
                                sequence[st].model[elementcounter].Position.Z);

                            // Box emits five smoke and four wood particles per frame, 10 units
                            // above the element.
                            for (int s = 0; s < 5; s++)
                                particleSmoke.AddParticle(position_smoke,
                                                new Vector3((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble()),
                                                Matrix.CreateFromYawPitchRoll((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble()));

                            for (int w = 0; w < 4; w++)
                                particleWood.AddParticle(position_smoke,
                                                new Vector3((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble()),
                                                Matrix.CreateFromYawPitchRoll((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble()));

                            break;
                        case SequenceType.Coin:
                            Vector3 position1 = new Vector3(
                                sequence[st].model[elementcounter].Position.X,
                                sequence[st].model[elementcounter].Position.Y + 20,
                                sequence[st].model[elementcounter].Position.Z - 10);

                            // Coin emits one particle per frame, 20 units up and 10 units farther
                            // away on Z.
                            particleCoin.AddParticle(position1,
                                            new Vector3((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble()),
                                            Matrix.CreateFromYawPitchRoll((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble()));
                            break;
                        default:
                            break;
                    }
                }
                else
                    sequence[st].model[elementcounter].timer = TimeSpan.Zero;

            }
            // Cooldown set by SetUpNewSequence. While it is nonzero, that method's selection loop
            // rejects this type.
            if (sequence[st].timerPause > TimeSpan.Zero)
            {
                sequence[st].timerPause -= gameTime.ElapsedGameTime;
            }
            else
                sequence[st].timerPause = TimeSpan.Zero;
        }

        /// <summary>
        /// Ends the current run and starts the next: it picks a type and applies the wagon, cage
        /// and lane overrides in order, then draws the element count and sets sequencePosition to
        /// the lane, height and FarPointZ.
        /// </summary>
        private void SetUpNewSequence(bool wagon_empty_space_in_range)
        {
            // at least one object in squence type to raise!
            int seq_counter;
            // The previous type drives the no-repeat rule, the cage follow-up and the signal lane
            // overrides below.
            SequenceType st_last = currentSequenceType;

            // Starts the finished type's cooldown. A zero pause leaves it eligible right away,
            // except for the no-repeat rule.
            sequence[(int)currentSequenceType].timerPause = sequence[(int)currentSequenceType].pause;

            int timeout_counter;

            // While coins-only time runs, the random choice is skipped and Coin is used.
            if (timerCoinsOnlyActive == TimeSpan.Zero)
            {
                // determine SequenceType
                timeout_counter = 0;
                // Draws until it finds a type that differs from the previous one, is Initialized,
                // has no cooldown running and is not Cage. Cage is reachable only through the
                // barrel follow-up below.
                do
                {
                    // Draws 0 to 35 and clamps the result to 0 to 11. Every draw from 11 to 35
                    // becomes 11, so type 11 comes out 25 times in 36 and each lower value once in
                    // 36.
                    currentSequenceType = (SequenceType)rnd.Next(0, 36);
                    currentSequenceType = (SequenceType)MathHelper.Clamp((int)currentSequenceType, 0f, 11f);

                    // Caps the retries at one more than the number of types, then falls back to
                    // Coin. This ends the loop even when no type qualifies.
                    if (timeout_counter > sequence.Length)
                    {
                        currentSequenceType = SequenceType.Coin;
                        break;
                    }

                    timeout_counter++;
                } while (currentSequenceType == st_last
                         || !sequence[(int)currentSequenceType].Initialized
                         || sequence[(int)currentSequenceType].timerPause != TimeSpan.Zero
                         || currentSequenceType == SequenceType.Cage);
            }
            else
                currentSequenceType = SequenceType.Coin;

            // if the wagon is out of sight... raise coins
            switch (currentSequenceType)
            {
                // While the wagon's empty space is in range, obstacle runs are replaced by coins.
                case SequenceType.Box:
                case SequenceType.Cage:
                case SequenceType.Barrel_A_Green:
                case SequenceType.Barrel_B_Red:
                case SequenceType.Barrel_X_Blue:
                case SequenceType.Barrel_Y_Yellow:
                    if (wagon_empty_space_in_range)
                        currentSequenceType = SequenceType.Coin;
                    break;
            }
            // cage mode!
            switch (st_last)
            {
                // After a barrel run, a coin flip picks Cage if Cage is initialized. This runs
                // after the wagon check, so it can override that coin substitution.
                case SequenceType.Barrel_A_Green:
                case SequenceType.Barrel_B_Red:
                case SequenceType.Barrel_X_Blue:
                case SequenceType.Barrel_Y_Yellow:
                    // The check on the Cage type's own Initialized flag keeps an unloaded pool
                    // from being chosen.
                    if ((rnd.Next() % 2) == 0 && sequence[(int)SequenceType.Cage].Initialized)
                        currentSequenceType = SequenceType.Cage;
                    break;
            }

            // Every setting read below comes from the type finally chosen.
            seq_counter = (int)currentSequenceType;

            // determine sequencecounter in range min to max
            sequenceCounter = rnd.Next(sequence[seq_counter].rndMinSequence, sequence[seq_counter].rndMaxSequence);

            // determine position
            float x, y, z;
            // Defaults come from the type's start position. The random lane choice, the signal
            // overrides and the cage rule below may replace X.
            x = sequence[seq_counter].positionStart.X;
            y = sequence[seq_counter].positionStart.Y;
            z = FarPointZ;

            // Draws 0 to 7: 1 gives -50, 3 gives 50, anything else gives 0, so the middle lane
            // wins 6 times in 8. The loop redraws until X differs from the previous run's lane. On
            // the first run sequencePosition is still zero, so the middle lane is excluded. After
            // a left or right signal run, X is then forced to 50 or -50 whatever this draw gave.
            if (sequence[seq_counter].rndXPlacement)
            {
                do
                {
                    switch (rnd.Next(0, 8))
                    {
                        case 1:
                            x = -50;
                            break;
                        case 2:
                            x = 0;
                            break;
                        case 3:
                            x = 50;
                            break;
                        default:
                            x = 0;
                            break;
                    } // last position do not repeat
                } while (x == sequencePosition.X);
            }
            // if signal type -> left, right - set position and type
            if (st_last == SequenceType.Signal_Left)
                x = 50;
            else
                if (st_last == SequenceType.Signal_Right)
                    x = -50;


            // Per-type lane rules applied after the lane choice.
            switch (seq_counter)
            {
                case (int)SequenceType.Barrel_A_Green:
                case (int)SequenceType.Barrel_B_Red:
                case (int)SequenceType.Barrel_X_Blue:
                case (int)SequenceType.Barrel_Y_Yellow:
                    // A barrel is not placed in a lane where a box element is still Active. The
                    // run becomes coins instead, with Coin's own count and start position and no
                    // random lane.
                    if (SequenceElementsActive(SequenceType.Box, x))
                    {
                        currentSequenceType = SequenceType.Coin;
                        seq_counter = (int)currentSequenceType;
                        sequenceCounter = rnd.Next(sequence[seq_counter].rndMinSequence, sequence[seq_counter].rndMaxSequence);
                        x = sequence[seq_counter].positionStart.X;
                        y = sequence[seq_counter].positionStart.Y;
                        z = FarPointZ;
                    }
                    break;
                // A cage keeps the previous run's lane, so it sits in the same lane as the barrel
                // run before it.
                case (int)SequenceType.Cage:
                    x = sequencePosition.X;
                    break;
            }
            // Draws 0 to 7: 2 gives height 60 and anything else gives 20, so the higher position
            // comes up 1 time in 8.
            if (sequence[seq_counter].rndYPlacement)
            {
                switch (rnd.Next(0, 8))
                {
                    case 1:
                        y = 20;
                        break;
                    case 2:
                        y = 60;
                        break;
                    default:
                        y = 20;
                        break;
                }
            }

            // The start Z is always the spawn plane.
            sequencePosition = new Vector3(x, y, z);
        }

        /// <summary>
        /// Claims the first Off slot of the type, puts it at the given position with alpha 0 and
        /// zero rotation, records it as the last placed element and counts down the elements left
        /// in the run. Returns the slot index, or -1 when all 24 slots are in use, in which case
        /// nothing changes.
        /// </summary>
        public int ActiveSequenceElement(SequenceType sequence_type, Vector3 position)
        {
            int seq_counter = (int)sequence_type;

            for (int elementcounter = 0; elementcounter < sequence[seq_counter].model.Length; elementcounter++)
            {
                // Slots that are still moving or fading out keep State Move, so only fully faded
                // or reset slots are reused.
                if (sequence[seq_counter].model[elementcounter].State == (int)ElementState.Off)
                {
                    sequence[seq_counter].model[elementcounter].Active = true;
                    sequence[seq_counter].model[elementcounter].Visible = true;
                    sequence[seq_counter].model[elementcounter].Position = position;
                    sequence[seq_counter].model[elementcounter].State = (int)ElementState.Move;
                    // Starting from 0 lets UpdateSequenceType fade the element in.
                    sequence[seq_counter].model[elementcounter].alpha = 0;
                    sequence[seq_counter].model[elementcounter].rotationX = 0;
                    sequence[seq_counter].model[elementcounter].rotationY = 0;
                    sequence[seq_counter].model[elementcounter].rotationZ = 0;

                    // A reused slot shows its button hint again, even if the hint was switched off
                    // during its previous use.
                    sequence[seq_counter].drawButtonHelp[elementcounter] = true;

                    // Update measures the spacing for the next element of the run from this slot.
                    lastActivatedSequence = seq_counter;
                    lastActivatedIndex = elementcounter;

                    // Counts down even when called from outside Update, so an external placement
                    // shortens the current run.
                    sequenceCounter--;

                    return elementcounter;
                }
            }

            return -1;
        }

        /// <summary>
        /// Draws every visible element with one shared set of lighting parameters, then overlays
        /// button hints, then hands the camera to the particle systems.
        /// </summary>
        public void Draw(Matrix view, Matrix projection, GameTime gameTime)
        {
            Matrix matrix;

            NormalMapEffectParam param;
        

            // The lighting values are fixed. Only outAlpha changes per element.
            param.view = view;
            param.projection = projection;
            param.lightColor = new Vector4(0.6f, 0.6f, 0.6f, 1);
            param.lightPosition = new Vector3(-100, 2000, -3000);
            param.shininess = 0.3f;
            param.specularPower = 6.0f;
            param.ambientLightColor = new Vector4(0.4f, 0.4f, 0.4f, 1);
            param.outAlpha = 0f;

            BlendState bs_last;

            for (int i = 0; i < sequence.Length; i++)
            {
                for (int k = 0; k < sequence[i].model.Length; k++)
                {
                    if (sequence[i].model[k].Visible)
                    {
                        // The blend state is saved and restored around each element, so alpha
                        // blending does not carry over into whatever is drawn after this method.
                        bs_last = graphicsDevice.BlendState;
                        graphicsDevice.BlendState = BlendState.AlphaBlend;

                        // The collided element is drawn only on the "on" frames of its flicker.
                        // Because the blinker is advanced here, its timing runs only while that
                        // element is visible.
                        if (blinkObjectCollision.active && i == blinkObjectCollision.sequenceIndex && k == blinkObjectCollision.objectIndex)
                        {
                            bool blink_on;

                            // Advancing the timers inside Draw also lets the flicker end, which
                            // clears active.
                            blinkObjectCollision.Update(gameTime, out blink_on);

                            if (blink_on)
                            {
                                param.outAlpha = sequence[i].model[k].alpha;
                                NormalMap.Draw(sequence[i].model[k], param, out matrix, this.graphicsDevice, bsr);
                            }
                        }
                        else
                        {
                            param.outAlpha = sequence[i].model[k].alpha;
                            NormalMap.Draw(sequence[i].model[k], param, out matrix, this.graphicsDevice, bsr);
                        }
                        graphicsDevice.BlendState = bs_last;
                    }
                }
            }

            // button symbols
            if (timerCoinsOnlyActive.Seconds == 0)
            {
                // The hint overlay runs only while the Seconds component of the coins-only timer
                // is zero. Each hint is scaled by viewport width and by distance, projected to the
                // screen and raised above the object.
                float limit_zmax;
                float scale_min;
                float scale_max;
                float cam_scale_x;
                float distance;

                for (int i = 0; i < sequence.Length; i++)
                {
                    for (int k = 0; k < sequence[i].model.Length; k++)
                    {
                        if (sequence[i].model[k].Visible)
                        {
                            // No hint is drawn over the element that is currently flickering.
                            if (!blinkObjectCollision.active || i != blinkObjectCollision.sequenceIndex || k != blinkObjectCollision.objectIndex)
                            {
                                if (currentLevel <= maxLevelForButtonHelp)
                                {
                                    Texture2D texture_draw = null;

                                    // A hint shows only while the element's Z lies between
                                    // limit_zmax and -4100. The default window is -4800 to -4100,
                                    // Cage uses -4400, and signals use the whole span from the
                                    // spawn plane.
                                    limit_zmax = -4800;

                                    switch ((SequenceType)i)
                                    {
                                        case SequenceType.Box:
                                            texture_draw = texButtonAA;
                                            break;
                                        case SequenceType.Barrel_A_Green:
                                            texture_draw = texButtonA;
                                            break;
                                        case SequenceType.Barrel_B_Red:
                                            texture_draw = texButtonB;
                                            break;
                                        case SequenceType.Barrel_X_Blue:
                                            texture_draw = texButtonX;
                                            break;
                                        case SequenceType.Barrel_Y_Yellow:
                                            texture_draw = texButtonY;
                                            break;
                                        // Only slot 0 of a signal type gets a hint. Signal left
                                        // shows the right button.
                                        case SequenceType.Signal_Left:
                                            if (k == 0)
                                            {
                                                texture_draw = texButtonRight;
                                                limit_zmax = FarPointZ;
                                            }
                                            else
                                            {
                                                texture_draw = null;
                                            }
                                            break;
                                        case SequenceType.Signal_Right:
                                            if (k == 0)
                                            {
                                                texture_draw = texButtonLeft;
                                                limit_zmax = FarPointZ;
                                            }
                                            else
                                                texture_draw = null;
                                            break;
                                        // The cage icon depends on its lane: -50 shows right, 0
                                        // shows left-right, 50 shows left. Any other X leaves the
                                        // texture null, and no hint is drawn.
                                        case SequenceType.Cage:
                                            limit_zmax = -4400;
                                            switch ((int)sequence[i].model[k].Position.X)
                                            {
                                                case -50:
                                                    texture_draw = texButtonRight;
                                                    break;
                                                case 0:
                                                    texture_draw = texButtonLeftRight;
                                                    break;
                                                case 50:
                                                    texture_draw = texButtonLeft;
                                                    break;
                                            }
                                            break;
                                    }
                                    // left - right buttons are lesser than Y, A, ... other buttons
                                    if (texture_draw == texButtonLeft || texture_draw == texButtonRight || texture_draw == texButtonLeftRight)
                                    {
                                        // The arrow icons are clamped to a smaller scale range
                                        // than the face-button icons.
                                        scale_min = .4f;
                                        scale_max = .5f;
                                    }
                                    else
                                    {
                                        scale_min = .5f;
                                        scale_max = 1f;
                                    }

                                    // The hint needs a texture, the slot's hint flag, a moving
                                    // element and a Z inside the window.
                                    if (texture_draw != null && sequence[i].drawButtonHelp[k] && sequence[i].model[k].State == (int)ElementState.Move && sequence[i].model[k].Position.Z > limit_zmax && sequence[i].model[k].Position.Z < -4100)
                                    {
                                        Viewport v = graphicsDevice.Viewport;
                                        // Width relative to 1280 pixels, capped at 1, so larger
                                        // screens do not enlarge the icons.
                                        cam_scale_x = v.Width / 1280f;

                                        // Distance from the origin, divided by 5670, shrinks the
                                        // icon as the object gets farther away.
                                        distance = Vector3.Distance(sequence[i].model[k].Position, Vector3.Zero) / 5670f;
                                        if (cam_scale_x > 1f)
                                            cam_scale_x = 1f;
                                        // Example: 1280 pixels wide and an element at (0, 20,
                                        // -4500) give distance of about 0.794, and (1 - 0.794) *
                                        // 2.5 is about 0.516. That lies inside the barrel range of
                                        // 0.5 to 1, so the scale stays 0.516.
                                        cam_scale_x = (cam_scale_x - distance) * 2.5f;
                                        if (cam_scale_x < scale_min)
                                            cam_scale_x = scale_min;
                                        if (cam_scale_x > scale_max)
                                            cam_scale_x = scale_max;

                                        Vector3 pos3d = new Vector3(sequence[i].model[k].Position.X, sequence[i].model[k].Position.Y, sequence[i].model[k].Position.Z);

                                        matrix = Matrix.CreateTranslation(pos3d);

                                        // Projecting the origin under a translation to the element
                                        // gives the element's screen position.
                                        Vector3 pos2d = graphicsDevice.Viewport.Project(Vector3.Zero, projection, view, matrix);

                                        Vector2 draw_position = new Vector2(pos2d.X, pos2d.Y);

                                        // Each icon gets its own Begin/End pair, using alpha
                                        // blending.
                                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

                                        // The vertical lift is multiplied by the scale here and
                                        // again at the draw call, so it grows with the square of
                                        // the scale. A box at scale 0.516 is lifted about 340 *
                                        // 0.516 * 0.516 ≈ 90 pixels.
                                        float posy_adjust;
                                        switch ((SequenceType)i)
                                        {
                                            case SequenceType.Box:
                                                posy_adjust = 340 * cam_scale_x;
                                                break;
                                            case SequenceType.Signal_Left:
                                            case SequenceType.Signal_Right:
                                                posy_adjust = 10 * cam_scale_x;
                                                break;
                                            case SequenceType.Cage:
                                                posy_adjust = -100 * cam_scale_x;
                                                break;
                                            default:
                                                posy_adjust = 190 * cam_scale_x;
                                                break;
                                        }

                                        // The origin at the texture's centre centres the icon on
                                        // the projected point.
                                        spriteBatch.Draw(texture_draw, new Vector2(draw_position.X, draw_position.Y - (posy_adjust * cam_scale_x)), null, Color.White, 0f, new Vector2(texture_draw.Width / 2, texture_draw.Height / 2), cam_scale_x, SpriteEffects.None, 0f);
                                        spriteBatch.End();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // set camera
            particlePanino.SetCamera(view, projection);
            // The particle systems get the same view and projection as the models, every frame.
            particleSmoke.SetCamera(view, projection);
            particleCoin.SetCamera(view, projection);
            particleExplosion.SetCamera(view, projection);
            particleWood.SetCamera(view, projection);
        }

        /// <summary>
        /// Tests the given model against every element whose active flag is set, in type order and
        /// then slot order, and reports the first hit. With no hit, the outputs are null and -1 and
        /// the return value is SequenceType -1.
        /// </summary>
        public SequenceType CollisionTest(BaseModel model_test, out BaseModel model_colleded, out int colleded_sequence_type_index, out int colleded_object_index)
        {
            model_colleded = null;
            colleded_sequence_type_index = -1;
            colleded_object_index = -1;

            for (int i = 0; i < sequence.Length; i++)
            {
                for (int k = 0; k < sequence[i].model.Length; k++)
                {
                    // Only elements with the active flag set can collide.
                    if (sequence[i].model[k].active)
                    {
                        if (collision.Check_BS_BS(sequence[i].model[k], model_test))
                        {
                            model_colleded = sequence[i].model[k];
                            colleded_sequence_type_index = i;
                            colleded_object_index = k;
                            return sequence[i].sequenceType;
                        }
                    }
                }
            }

            // Callers need to check for the -1 value, because no enum member is matched.
            return (SequenceType)(-1);// in case of not colleded
        }

        /// <summary>
        /// Rotation speeds are in radians per millisecond. UpdateSequenceType skips rotation
        /// entirely when all three are zero.
        /// </summary>
        public void SetRotationSpeed(SequenceType st, float x, float y, float z)
        {
            sequence[(int)st].rotationSpeed = new Vector3(x, y, z);
        }

        /// <summary>
        /// Each axis gets a speed in [0, 1) radians per millisecond, up to about 16 radians per 16
        /// ms frame.
        /// </summary>
        public void SetRotationSpeedRandom(SequenceType st)
        {
            sequence[(int)st].rotationSpeed = new Vector3((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble());
        }

        /// <summary>
        /// Changes the Z gap used by Update for later placements of this type.
        /// </summary>
        public void SetInterSpace(SequenceType st, float distance)
        {
            sequence[(int)st].interspaceZ = distance;
        }

        /// <summary>
        /// The max is exclusive in Random.Next, so max must exceed min. A run then has between min
        /// and max - 1 elements.
        /// </summary>
        public void SetMinMaxSequence(SequenceType st, int min, int max)
        {
            sequence[(int)st].rndMinSequence = min;
            sequence[(int)st].rndMaxSequence = max;
        }

        /// <summary>
        /// Switches the random lane and height choice on or off. When a choice is off,
        /// SetUpNewSequence uses positionStart for that axis.
        /// </summary>
        public void SetRandomPlacement(SequenceType st, bool x, bool y)
        {
            sequence[(int)st].rndXPlacement = x;
            sequence[(int)st].rndYPlacement = y;
        }

        /// <summary>
        /// Used as the lane and height when random placement is off, and as the coin position in
        /// the barrel-to-coin fallback.
        /// </summary>
        public void SetPositionStart(SequenceType st, float x, float y)
        {
            sequence[(int)st].positionStart = new Vector2(x, y);
        }

        /// <summary>
        /// Added to the world velocity for this type's elements on every frame.
        /// </summary>
        public void SetVelocityAdjust(SequenceType st, Vector3 velocity_adjust)
        {
            sequence[(int)st].velocityAdjust = velocity_adjust;
        }

        /// <summary>
        /// A new request is ignored while another flicker is running, so the first collided element
        /// keeps flickering for the full 1500 ms.
        /// </summary>
        public void StartObjectBlinker(int colleded_sequence_type_index, int colleded_object_index)
        {
            if (!blinkObjectCollision.active)
            {
                blinkObjectCollision.Start(1500);
                blinkObjectCollision.sequenceIndex = colleded_sequence_type_index;
                blinkObjectCollision.objectIndex = colleded_object_index;
            }
        }
        /// <summary>
        /// Makes the type eligible or ineligible for random selection. Elements already moving are
        /// not affected.
        /// </summary>
        public void SetActive(SequenceType st, bool active)
        {
            sequence[(int)st].Initialized = active;
        }

        /// <summary>
        /// Reports whether the type can be chosen for a run.
        /// </summary>
        public bool GetActive(SequenceType st)
        {
            return sequence[(int)st].Initialized;
        }

        /// <summary>
        /// Cooldown applied after each run of this type ends.
        /// </summary>
        public void SetPause(SequenceType st, double seconds)
        {
            sequence[(int)st].pause = TimeSpan.FromSeconds(seconds);
        }

        /// <summary>
        /// Turns on X ping-pong for the type and sets its range and easing divisor.
        /// </summary>
        public void SetPingPongX(SequenceType st, float range_min, float range_max, float smoothness, float position_start_y)
        {
            sequence[(int)st].pingPongX.active = true;

            sequence[(int)st].pingPongX.rangeMin = range_min;
            sequence[(int)st].pingPongX.rangeMax = range_max;
            sequence[(int)st].pingPongX.smoothness = smoothness;
        }

        /// <summary>
        /// Applies the same bounding sphere adjustment to all 24 models of the type.
        /// </summary>
        public void BoundingSphereRadiusAdjust(SequenceType st, float adjust)
        {
            for (int k = 0; k < sequence[(int)st].model.Length; k++)
            {
                sequence[(int)st].model[k].BoundingSphereRadiusAdjust = adjust;
            }
        }
        /// <summary>
        /// Ends the current run by zeroing the element count. After the between-run pause,
        /// SetUpNewSequence picks Coin until the timer expires.
        /// </summary>
        public void SetCoinsOnly(double seconds)
        {
            sequenceCounter = 0;

            timerCoinsOnlyActive = TimeSpan.FromSeconds(seconds);
        }

        /// <summary>
        /// Returns the Seconds component of the timer. It equals the whole seconds left only for
        /// durations under one minute.
        /// </summary>
        public double GetCoinsOnlySecondsLeft()
        {
            return timerCoinsOnlyActive.Seconds;
        }

        /// <summary>
        /// Applies from the next gap between runs, because the running countdown is not changed.
        /// </summary>
        public void SetPauseBetweenSequence(double milliseconds)
        {
            pauseBetweenSequence = TimeSpan.FromMilliseconds(milliseconds);
        }

        /// <summary>
        /// A level above the given maximum turns off all button hints.
        /// </summary>
        public void SetLevel(int level, int max_level_for_button_help)
        {
            currentLevel = level;
            maxLevelForButtonHelp = max_level_for_button_help;
        }

        /// <summary>
        /// The flag is reset to true whenever the slot is reused or reset.
        /// </summary>
        public void SetButtonHelpDraw(SequenceType st, int index, bool draw)
        {
            sequence[(int)st].drawButtonHelp[index] = draw;
        }
        private int GetIndexElementSmallZ(SequenceType st)
        {
            float l_zsmall = int.MaxValue;
            for (int i = 0; i < sequence.Length; i++)
            {
                for (int k = 0; k < sequence[i].model.Length; k++)
                {
                    if (sequence[i].model[k].State == (int)ElementState.Move)
                    {
                        if (sequence[i].model[k].Position.Z < l_zsmall)
                        {
                            l_zsmall = sequence[i].model[k].Position.Z;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// True if any element of either signal type is Active.
        /// </summary>
        private bool SignsActive()
        {
            for (int k = 0; k < sequence[(int)SequenceType.Signal_Left].model.Length; k++)
            {
                if (sequence[(int)SequenceType.Signal_Left].model[k].Active)
                    return true;
            }
            for (int k = 0; k < sequence[(int)SequenceType.Signal_Right].model.Length; k++)
            {
                if (sequence[(int)SequenceType.Signal_Right].model[k].Active)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks for an Active element of the type whose X equals the lane exactly. The lanes are
        /// the exact values -50, 0 and 50.
        /// </summary>
        private bool SequenceElementsActive(SequenceType st, float pos_x)
        {
            for (int k = 0; k < sequence[(int)st].model.Length; k++)
            {
                if (sequence[(int)st].model[k].Active && sequence[(int)st].model[k].Position.X == pos_x)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True if any element of the type is Active, in any lane.
        /// </summary>
        public bool SequenceElementsActive(SequenceType st)
        {
            for (int k = 0; k < sequence[(int)st].model.Length; k++)
            {
                if (sequence[(int)st].model[k].Active)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns every slot of the type to Off, hidden, alpha 0 and hint allowed, so the whole
        /// pool is free again.
        /// </summary>
        private void ResetType(SequenceType st)
        {
            for (int elementcounter = 0; elementcounter < sequence[(int)st].model.Length; elementcounter++)
            {
                sequence[(int)st].model[elementcounter].Active = false;
                sequence[(int)st].model[elementcounter].Visible = false;
                sequence[(int)st].model[elementcounter].alpha = 0;
                sequence[(int)st].model[elementcounter].State = (int)ElementState.Off;
                sequence[(int)st].drawButtonHelp[elementcounter] = true;
            }
        }
        /// <summary>
        /// Restores the scheduler to its starting state and frees every pool listed below. The next
        /// Update sets up a new run at once, because the between-run countdown is zero.
        /// </summary>
        public void Reset()
        {
            sequenceCounter = 0;

            currentSequenceType = SequenceType.Panino;
            timerCoinsOnlyActive = TimeSpan.Zero;

            timerPauseBetweenSequence = TimeSpan.Zero;
            pauseBetweenSequence = TimeSpan.FromMilliseconds(2000);

            lastActivatedSequence = -1;
            lastActivatedIndex = -1;

            ResetType(SequenceType.Barrel_A_Green);
            ResetType(SequenceType.Barrel_B_Red);
            ResetType(SequenceType.Barrel_X_Blue);
            ResetType(SequenceType.Barrel_Y_Yellow);
            ResetType(SequenceType.Box);

            ResetType(SequenceType.Coin);
            ResetType(SequenceType.CoinsBag);
            ResetType(SequenceType.Crow);

            ResetType(SequenceType.Panino);
            ResetType(SequenceType.Signal_Left);
            ResetType(SequenceType.Signal_Right);
            ResetType(SequenceType.Cage);
        }
        /// <summary>
        /// Any nonzero value stops new placements until Update has counted it down to zero.
        /// </summary>
        public void SetPause(TimeSpan pause)
        {
            timerEmissionPause = pause;
        }
        /// <summary>
        /// Releases the resources and suppresses finalization. The instance cannot be updated or
        /// drawn afterwards, because the pools are set to null.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases managed resources only when called with true. It disposes every pool model,
        /// three particle systems, some of the button textures and the sprite batch, and sets their
        /// references to null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                rnd = null;
                if (sequence != null)
                {
                    for (int i = 0; i < sequence.Length; i++)
                    {
                        for (int k = 0; k < sequence[i].model.Length; k++)
                        {
                            if (sequence[i].model[k] != null)
                            {
                                sequence[i].model[k].Dispose();
                                sequence[i].model[k] = null;
                            }
                            if (sequence[i].drawButtonHelp != null)
                            {
                                sequence[i].drawButtonHelp = null;
                            }
                        }
                    }
                    sequence = null;
                }
                collision = null;
                if (particlePanino != null)
                {
                    particlePanino.Dispose();
                    particlePanino = null;
                }
                if (particleSmoke != null)
                {
                    particleSmoke.Dispose();
                    particleSmoke = null;
                }
                if (particleWood != null)
                {
                    particleWood.Dispose();
                    particleWood = null;
                }
                blinkObjectCollision = null;

                if (texButtonA != null)
                {
                    texButtonA.Dispose();
                    texButtonA = null;
                }
                if (texButtonAA != null)
                {
                    texButtonAA.Dispose();
                    texButtonAA = null;
                }
                if (texButtonX != null)
                {
                    texButtonX.Dispose();
                    texButtonX = null;
                }
                if (spriteBatch != null)
                {
                    spriteBatch.Dispose();
                    spriteBatch = null;
                }
            }
        }
    }
}
