#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
#endregion


namespace AvatarRailPanic
{
    /// <summary>
    /// Pool of scenery units that scroll toward +Z, fade out past LimitUnitZ and are put back
    /// behind the farthest active unit, so the track never ends.
    /// </summary>
    class Scenery
    {
        #region Members

        private const int maxUnitsVisible = 5;
        private const float LimitUnitZ = 100.0f;
        private const int maxUnitsType = 4;
        private const float unitLenghtZ = 5800.0f;

        /// <summary>
        /// Represents a Unit of the terrain.
        /// </summary>
        public struct Unit
        {
            public BaseModel model;
        };

        private Game gameObj;
        private ContentManager contentManager;
        private GraphicsDevice graphicsDevice;

        private BoundingSphereRenderer bsr;
        private SoundBank soundBank;
        private Random rnd;

        private float scenerySpeed;
        private TimeSpan timerParticularUnit;

        public Unit[] unit;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructs a new terrain object.
        /// </summary>
        public Scenery(Game game,
                ContentManager content_manager,
                GraphicsDevice graphics_device,
                BoundingSphereRenderer bounding_sphere_renderer,
                SoundBank sound_bank)
        {
            gameObj = game;
            graphicsDevice = graphics_device;
            bsr = bounding_sphere_renderer;
            contentManager = content_manager;
            soundBank = sound_bank;

            timerParticularUnit = TimeSpan.FromMilliseconds(5000);
            scenerySpeed = 0.01f;

            rnd = new Random();

            // Pool of 5 * 4 = 20 models, so each of the four asset types is loaded five times.
            unit = new Unit[maxUnitsVisible * maxUnitsType];

            int unit_type = 1;

            for (int loop = 0; loop < unit.Length; loop++)
            {
                // unit_type cycles 1 to 4, so index i loads "scenery_unit_0" + (i % 4 + 1); index
                // 5 gets scenery_unit_02.
                unit[loop].model = new BaseModel(gameObj, contentManager,
                        "scenery_unit_" + unit_type.ToString("D2"),
                        bsr, null, null);
                unit[loop].model.Active = false;
                unit[loop].model.Visible = false;
                unit[loop].model.alpha = 0.0f;

                unit[loop].model.CollisionType = CollisionType.None;

                unit_type++;
                if (unit_type > maxUnitsType)
                {
                    unit_type = 1;
                }
            }

            // Primera disposición de las unidades.
            Placer();
        }

        /// <summary>
        /// Disposes of the resources used by this instance of the
        /// Scenery class.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                rnd = null;

                if (unit != null)
                {
                    for (int loop = 0; loop < unit.Length; loop++)
                    {
                        if (unit[loop].model != null)
                        {
                            unit[loop].model.Dispose();
                            unit[loop].model = null;
                        }
                    }
                    unit = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the scrolling speed of the scenery.
        /// </summary>
        public float Speed
        {
            get { return scenerySpeed; }
            set { scenerySpeed = value; }
        }

        #region Graphics and update

        /// <summary>
        /// Draw the scenery.
        /// </summary>
        public void Draw(Matrix view, Matrix projection)
        {
            for (int loop = 0; loop < unit.Length; loop++)
            {
                // Depth and blend state are captured before each model and restored after it, so
                // the alpha blending set here does not carry into later drawing.
                DepthStencilState depthBufferState = graphicsDevice.DepthStencilState;
                BlendState blendState = graphicsDevice.BlendState;

                graphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                graphicsDevice.BlendState = BlendState.AlphaBlend;

                if (unit[loop].model.Visible)
                {
                    unit[loop].model.Draw(graphicsDevice.Viewport.AspectRatio,
                            view, projection);
                }

                graphicsDevice.DepthStencilState = depthBufferState;
                graphicsDevice.BlendState = blendState;
            }
        }

        /// <summary>
        /// Allows the game component to be updated.
        /// </summary>
        /// <param name="gameTime">Time passed since the last call to Update</param>
        public void Update(GameTime gameTime)
        {
            float elapsed_time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            int disabledUnit = 0;


            for (int loop = 0; loop < unit.Length; loop++)
            {
                if (unit[loop].model.Active)
                {
                    // Speed is in world units per millisecond: at 0.01 and about 16.7 ms per frame
                    // a unit moves about 0.167 per frame.
                    unit[loop].model.Position +=
                            new Vector3(0.0f, 0.0f, scenerySpeed) * elapsed_time;

                    // Collision.

                    if (unit[loop].model.Position.Z > LimitUnitZ)
                    {
                        // Past LimitUnitZ the unit fades out; at 16.7 ms the lerp factor is about
                        // 0.033 of the remaining alpha per frame.
                        unit[loop].model.alpha = MathHelper.Lerp(unit[loop].model.alpha,
                                0.0f, elapsed_time / 500.0f);

                        // Rounding to one decimal ends the fade once alpha drops below 0.05, since
                        // the lerp alone never reaches exactly zero.
                        if (Math.Round(unit[loop].model.alpha, 1) == 0.0f)
                        {
                            unit[loop].model.Active = false;
                            unit[loop].model.Visible = false;
                            // One replacement is activated per retired unit, even if several
                            // units retire in the same frame.
                            disabledUnit++;
                        }
                    }
                    else
                    {
                        if (unit[loop].model.alpha < 1.0f)
                        {
                            // Fade-in is slower (factor elapsed/800), and alpha snaps to 1 once it
                            // rounds to 1.0, that is from 0.95 up.
                            unit[loop].model.alpha =
                                    MathHelper.Lerp(unit[loop].model.alpha,
                                    1.0f, elapsed_time / 800.0f);
                            if (Math.Round(unit[loop].model.alpha, 1) == 1.0f)
                            {
                                unit[loop].model.alpha = 1.0f;
                            }
                        }
                    }
                }
            }

            // While this countdown is positive, ActiveUnit only accepts scenery_unit_01 units.
            timerParticularUnit -= gameTime.ElapsedGameTime;

            while (disabledUnit > 0)
            {
                ActiveUnit();
                disabledUnit--;
            }

        }

        #endregion

        #region Logic in unit add

        /// <summary>
        /// Enable a unit on backgroup.
        /// </summary>
        private void ActiveUnit()
        {
            // Activates one random inactive unit and places it one fixed unit length behind the
            // farthest active unit.
            int rnd_value;
            bool resetTimer = true;

            // Sleep the unit to active.
            while (true)
            {
                // Next's upper bound is exclusive, so every index 0 to 19 can be drawn. The loop
                // returns only when an inactive unit is found, and while the countdown runs it
                // must also be a scenery_unit_01 one.
                rnd_value = rnd.Next(0, unit.Length);
                if (!unit[rnd_value].model.active)
                {
                    // Picking a scenery_unit_01 under the countdown leaves it running. Any other
                    // pick restarts it at 3000 ms, so forced unit_01 picks resume 3 s later.
                    if (timerParticularUnit > TimeSpan.Zero)
                    {
                        if (unit[rnd_value].model.GetAssetName() != "scenery_unit_01")
                        {
                            continue;
                        }
                        resetTimer = false;
                    }
                    break;
                }
            }

            if (resetTimer)
            {
                timerParticularUnit = TimeSpan.FromMilliseconds(3000);
            }

            // Find whitch is the Unit with the smallest Z value.

            float distanceUnit = int.MaxValue;
            // Smallest Z is the farthest from the player, because units move toward +Z. This needs
            // at least one active unit; otherwise the index stays -1 and the array access throws.
            int indexSmallerUnit = -1;

            for (int loop = 0; loop < unit.Length; loop++)
            {
                if ((unit[loop].model.Active) &&
                        (unit[loop].model.Position.Z <
                        distanceUnit))
                {
                    distanceUnit = unit[loop].model.Position.Z;

                    indexSmallerUnit = loop;
                }
            }

            BoundingBox boundingBoxU1 =
                    unit[indexSmallerUnit].model.GetBoundingBox(0);

            BoundingBox boundingBoxU2 =
                    unit[rnd_value].model.GetBoundingBox(0);

            float z1 = Math.Abs(boundingBoxU1.Max.Z - boundingBoxU1.Min.Z);

            float z2 = z1;

            z1 = Math.Abs(boundingBoxU2.Max.Z - boundingBoxU2.Min.Z);

            z2 += Math.Abs(z1);

            z2 -= Math.Abs(z1 / 2);

            // The spacing is the fixed unitLenghtZ: with the farthest unit at Z -20000, the new
            // one goes to -25800.
            z2 = unitLenghtZ;

            // It prepare unit to active it, setting position and show it.
            unit[rnd_value].model.Active = true;
            unit[rnd_value].model.Visible = true;

            // Starts transparent and is faded in by Update.
            unit[rnd_value].model.alpha = 0.0f;

            unit[rnd_value].model.Position =
                    new Vector3(0.0f, 0.0f,
                    (unit[indexSmallerUnit].model.Position.Z - z2));
        }


        /// <summary>
        /// Place the units on the scenery,
        /// for start the game.
        /// </summary>
        private void Placer()
        {
            // Lays out maxUnitsVisible units at full alpha, at Z -3000, -8800, -14600, -20400 and
            // -26200.
            int rnd_value;

            Vector3 positionUnitOut =
                    new Vector3(0.0f, 0.0f, -3000.0f);
            BoundingBox boundingBoxU;
            string assetName = "name";     // Simple reference name.


            for (int write = 0; write < maxUnitsVisible; write++)
            {
                while (true)
                {

                    rnd_value = rnd.Next(0, unit.Length);

                    // Verify if unit is not active and determinates a different
                    // model, for avoid rewrite mixed.
                    if (!unit[rnd_value].model.Active &&
                            assetName != unit[rnd_value].model.GetAssetName())
                    {
                        break;
                    }
                }

                assetName = unit[rnd_value].model.GetAssetName();

                boundingBoxU = unit[rnd_value].model.GetBoundingBox(0);
                // Preparing Unit for active.
                unit[rnd_value].model.Active = true;
                unit[rnd_value].model.Visible = true;
                unit[rnd_value].model.alpha = 1.0f;
                unit[rnd_value].model.Position = positionUnitOut;

                // Calcule the bounding size.
                float z1 =
                        Math.Abs(boundingBoxU.Max.Z - boundingBoxU.Min.Z);

                float z2 = z1;

                // The step between units is the fixed unitLenghtZ, not the measured bounding box
                // depth.
                z1 = unitLenghtZ;

                // Prepara the new position.
                positionUnitOut -= new Vector3(0.0f, 0.0f, z1);
            }
        }

        /// <summary>
        /// Reset the data in scenery for restart the game
        /// </summary>
        public void Reset()
        {
            // Restores the start speed, hides every unit, then lays out a fresh starting set.
            scenerySpeed = 0.01f;

            for (int loop = 0; loop < unit.Length; loop++)
            {
                unit[loop].model.Active = false;
                unit[loop].model.Visible = false;
                unit[loop].model.alpha = 0.0f;
            }

            // Primera disposición de las unidades.
            Placer();

        }

        #endregion
    }
}
