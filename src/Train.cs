/*
 * Keeps a fixed pool of 32 wagon models that cycles through six model types, and runs them as an
 * endless train moving along +Z. Placer lines up 14 plain wagons from Z -4000 at start and after
 * Reset. Update moves active wagons by speed times frame time, fades out those past Z 100, and
 * calls ActiveUnit once per freed wagon to attach a new one to the active wagon with the lowest Z.
 * Every sixth pool entry also carries two joint models used as bounding-sphere colliders; callers
 * can query them, and DrawHelpButton shows an A button over them on early levels. Empty-space
 * wagons are spawned only after IncludeWaggonsWithEmptySpace is set.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace AvatarRailPanic
{
    class Train
    {
        /// <summary>
        /// Number of wagons Placer lays out at start and on Reset.
        /// </summary>
        private const int maxUnitsVisible = 14;
        /// <summary>
        /// Z beyond which an active wagon starts fading out and is then returned to the pool.
        /// </summary>
        private const float LimitUnitZ = 100.0f;
        private const int maxUnitsType = 6;
        private Game gameObj;
        private ContentManager contentManager;
        private GraphicsDevice graphicsDevice;
        private BoundingSphereRenderer bsr;
        private SoundBank soundBank;
        private Random rnd;
        private float trainSpeed;
        private int currentLevel;
        private int maxLevelForButtonHelp;

        /// <summary>
        /// Unit is a struct held in an array, so its fields are set in place through unit[i]; both
        /// joint models are non-null only for type 6 entries and null otherwise.
        /// </summary>
        public struct Unit
        {
            public BaseModel model;
            public BaseModel modelEmptySpace;
            public BaseModel modelESPrev;
        }
        /// <summary>
        /// A pool entry is in use while its model.Active is true.
        /// </summary>
        public Unit[] unit;
        private SpriteBatch spriteBatch;
        private Texture2D texButtonA;
        private bool includeWaggonsWithEmptySpace;
        /// <summary>
        /// Cooldown set to 3 seconds whenever ActiveUnit spawns an empty-space wagon; Update counts
        /// it down and clamps it at zero.
        /// </summary>
        private TimeSpan timerWaggonEmptySpace;

        public Train(Game game, ContentManager content_manager, GraphicsDevice graphics_device, BoundingSphereRenderer bounding_sphere_renderer, SoundBank sound_bank)
        {
            gameObj = game;
            graphicsDevice = graphics_device;
            bsr = bounding_sphere_renderer;
            contentManager = content_manager;
            soundBank = sound_bank;
            includeWaggonsWithEmptySpace = false;
            timerWaggonEmptySpace = TimeSpan.Zero;
            trainSpeed = 0.01f;
            rnd = new Random();

            // Model names run from train_unit_01 to train_unit_06 and repeat, so entries 5, 11,
            // 17, 23 and 29 are the five type 6 wagons that get joint models.
            int type_unit_model = 1;

            unit = new Unit[32];
            for (int i = 0; i < unit.Length; i++)
            {
                unit[i].model = new BaseModel(gameObj, contentManager, "train_unit_" + type_unit_model.ToString("D2"), bsr, null, null);
                unit[i].model.Active = false;
                unit[i].model.Visible = false;
                unit[i].model.alpha = 0.0f;
                unit[i].model.CollisionType = CollisionType.None;
                if (type_unit_model == 6)
                {
                    unit[i].modelEmptySpace = new BaseModel(gameObj, contentManager, "train_joint", bsr, null, null);
                    unit[i].modelEmptySpace.Active = false;
                    unit[i].modelEmptySpace.Visible = false;
                    // Joints are never made visible; they serve as colliders and as anchors for
                    // the help button.
                    unit[i].modelEmptySpace.CollisionType = CollisionType.BoundingSphere;
                    unit[i].modelESPrev = new BaseModel(gameObj, contentManager, "train_joint", bsr, null, null);
                    unit[i].modelESPrev.Active = false;
                    unit[i].modelESPrev.Visible = false;
                    unit[i].modelESPrev.CollisionType = CollisionType.BoundingSphere;
                }
                else
                {
                    unit[i].modelEmptySpace = null;
                    unit[i].modelESPrev = null;
                }

                if (++type_unit_model > 6)
                    type_unit_model = 1;
            }

            spriteBatch = new SpriteBatch(graphicsDevice);
            texButtonA = contentManager.Load<Texture2D>("Textures\\button_A");

            // Needs the pool built first, since it picks and positions inactive entries.
            Placer();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                rnd = null;

                if (unit != null)
                {
                    for (int i = 0; i < unit.Length; i++)
                    {
                        if (unit[i].model != null)
                        {
                            unit[i].model.Dispose();
                            unit[i].model = null;
                        }
                    }
                    unit = null;
                }

                if (texButtonA != null)
                {
                    texButtonA.Dispose();
                    texButtonA = null;
                }

                if (spriteBatch != null)
                {
                    spriteBatch.Dispose();
                    spriteBatch = null;
                }
            }
        }

        /// <summary>
        /// Distance per millisecond along Z, which Update multiplies by elapsed time, so the
        /// default 0.01 moves a wagon about 0.17 units in a 16.67 ms frame.
        /// </summary>
        public float Speed
        {
            set
            {
                this.trainSpeed = value;
            }
            get
            {
                return this.trainSpeed;
            }
        }

        /// <summary>
        /// Draws every pool entry with alpha blending and passes the wagon's alpha to the
        /// normal-map shader, so fading wagons blend in and out; the previous blend state is
        /// restored after each entry.
        /// </summary>
        public void Draw(Matrix view, Matrix projection)
        {
            Matrix worldMatrix;
            NormalMapEffectParam normalMapEffectParam;

            normalMapEffectParam.view = view;
            normalMapEffectParam.projection = projection;
            normalMapEffectParam.lightColor = new Vector4(0.6f, 0.6f, 0.6f, 1.0f);
            normalMapEffectParam.lightPosition = new Vector3(-100.0f, 2000.0f, -3000.0f);
            normalMapEffectParam.shininess = 0.3f;
            normalMapEffectParam.specularPower = 6.0f;
            normalMapEffectParam.ambientLightColor = new Vector4(0.4f, 0.4f, 0.4f, 1.0f);
            normalMapEffectParam.outAlpha = 0.0f;

            for (int i = 0; i < unit.Length; i++)
            {
                BlendState blend_state = graphicsDevice.BlendState;
                graphicsDevice.BlendState = BlendState.AlphaBlend;
                normalMapEffectParam.outAlpha = unit[i].model.alpha;
                NormalMap.Draw(unit[i].model, normalMapEffectParam, out worldMatrix, graphicsDevice, bsr);
                // Joints are drawn only for active wagons, and the previous-wagon joint only when
                // it was placed.
                if (unit[i].model.Active)
                {
                    if (unit[i].modelEmptySpace != null)
                        unit[i].modelEmptySpace.Draw(graphicsDevice.Viewport.AspectRatio, view, projection);
                    if (unit[i].modelESPrev != null && unit[i].modelESPrev.Active)
                        unit[i].modelESPrev.Draw(graphicsDevice.Viewport.AspectRatio, view, projection);
                }
                graphicsDevice.BlendState = blend_state;
            }
        }

        /// <summary>
        /// Shows the hint only while the current level is below the limit set in SetLevel, and only
        /// for joints of active wagons whose Z lies between -4800 and -4000.
        /// </summary>
        public void DrawHelpButton(Matrix view, Matrix projection, SpriteFont font)
        {
            if (currentLevel < maxLevelForButtonHelp)
            {
                for (int i = 0; i < unit.Length; i++)
                {
                    if (unit[i].modelEmptySpace != null && unit[i].model.Active)
                    {
                        if (texButtonA != null)
                        {
                            if (unit[i].modelEmptySpace.Position.Z > -4800.0f && unit[i].modelEmptySpace.Position.Z < -4000.0f)
                            {
                                // Example: on a 1280-wide viewport, scale starts at 1, and wider
                                // viewports are clamped to 1. A joint at Z -4400 on the axis gives
                                // a distance of 4400 / 5670 ≈ 0.78, so scale is (1 − 0.78) × 2.5 ≈
                                // 0.56, and it grows as the joint comes closer.
                                float scale = graphicsDevice.Viewport.Width / (1280.0f);
                                float distance = Vector3.Distance(unit[i].modelEmptySpace.Position, Vector3.Zero) / (4000.0f + 1670.0f);
                                if (scale > 1.0f) scale = 1.0f;
                                scale -= distance;
                                scale *= 2.50f;

                                Vector3 PositionUP = unit[i].modelEmptySpace.Position;
                                Matrix WorldMatrixUP = Matrix.CreateTranslation(PositionUP);
                                // Projects the joint's world position to screen space, and the
                                // button sprite is centered there, raised by scale pixels.
                                Vector3 ScreenPositionUP = graphicsDevice.Viewport.Project((Vector3.Zero), projection, view, WorldMatrixUP);
                                Vector2 ScreenPositionScaledUP = new Vector2(ScreenPositionUP.X, ScreenPositionUP.Y);

                                spriteBatch.Begin();
                                spriteBatch.Draw(texButtonA, new Vector2(ScreenPositionScaledUP.X, ScreenPositionScaledUP.Y - (1.0f * scale)), null, Color.White, 0.0f, new Vector2(texButtonA.Width / 2, texButtonA.Height / 2), scale, SpriteEffects.None, 0.0f);
                                spriteBatch.End();
                            }
                            // modelESPrev is created together with modelEmptySpace, so it is
                            // non-null inside this check.
                            if (unit[i].modelESPrev.Position.Z > -4800.0f && unit[i].modelESPrev.Position.Z < -4000.0f)
                            {
                                float scale = graphicsDevice.Viewport.Width / (1280.0f);
                                float distance = Vector3.Distance(unit[i].modelESPrev.Position, Vector3.Zero) / (4000.0f + 1670.0f);
                                if (scale > 1.0f) scale = 1.0f;
                                scale -= distance;
                                scale *= 2.50f;

                                Vector3 PositionUP = unit[i].modelESPrev.Position;
                                Matrix WorldMatrixUP = Matrix.CreateTranslation(PositionUP);
                                Vector3 ScreenPositionUP = graphicsDevice.Viewport.Project((Vector3.Zero), projection, view, WorldMatrixUP);
                                Vector2 ScreenPositionScaledUP = new Vector2(ScreenPositionUP.X, ScreenPositionUP.Y);

                                spriteBatch.Begin();
                                spriteBatch.Draw(texButtonA, new Vector2(ScreenPositionScaledUP.X, ScreenPositionScaledUP.Y - (1.0f * scale)), null, Color.White, 0.0f, new Vector2(texButtonA.Width / 2, texButtonA.Height / 2), scale, SpriteEffects.None, 0.0f);
                                spriteBatch.End();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves active wagons and their joints by speed × elapsed, fades wagons out past
        /// LimitUnitZ and back in below it, then refills one wagon for each one freed.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            int updateActiveUnit = 0;

            int i;
            for (i = 0; i < unit.Length; i++)
            {
                if (unit[i].model.Active)
                {
                    unit[i].model.Position += new Vector3(0.0f, 0.0f, trainSpeed) * elapsed;

                    if (unit[i].modelEmptySpace != null)
                        unit[i].modelEmptySpace.Position += new Vector3(0.0f, 0.0f, trainSpeed) * elapsed;
                    if (unit[i].modelESPrev != null && unit[i].modelESPrev.Active)
                        unit[i].modelESPrev.Position += new Vector3(0.0f, 0.0f, trainSpeed) * elapsed;

                    if (unit[i].model.Position.Z > LimitUnitZ)
                    {
                        // Each frame closes elapsed/500 of the gap to 0. At 16.67 ms that keeps
                        // about 97% of the alpha, so from 1.0 the value rounds to 0.0 (below 0.05)
                        // after roughly 90 frames, about 1.5 seconds.
                        unit[i].model.alpha = MathHelper.Lerp(unit[i].model.alpha, 0.0f, elapsed / 500.0f);
                        if (Math.Round(unit[i].model.alpha, 1) == 0.0)
                        {
                            unit[i].model.Active = false;
                            unit[i].model.Visible = false;
                            if (unit[i].modelEmptySpace != null)
                                unit[i].modelEmptySpace.Active = false;
                            if (unit[i].modelESPrev != null)
                                unit[i].modelESPrev.Active = false;
                            // New wagons are spawned only after the whole pass, one for each
                            // freed wagon, so each is refilled in the same frame.
                            updateActiveUnit++;
                        }
                    }
                    else
                    {
                        if (unit[i].model.alpha < 1.0f)
                        {
                            unit[i].model.alpha = MathHelper.Lerp(unit[i].model.alpha, 1.0f, elapsed / 500.0f);
                            // Snaps to exactly 1 once the value rounds to 1.0, since the lerp
                            // alone only approaches 1.
                            if (Math.Round(unit[i].model.alpha, 1) == 1.0)
                            {
                                unit[i].model.alpha = 1.0f;
                            }
                        }
                    }
                }
            }
            while (updateActiveUnit > 0)
            {
                ActiveUnit();
                updateActiveUnit--;
            }

            // Counts the empty-space cooldown down; clamping at zero means a long frame leaves no
            // negative remainder.
            if (timerWaggonEmptySpace > TimeSpan.Zero)
                timerWaggonEmptySpace -= gameTime.ElapsedGameTime;
            else
                timerWaggonEmptySpace = TimeSpan.Zero;
        }

        /// <summary>
        /// Picks a random inactive pool entry under the empty-space rules, then positions it
        /// against the active wagon with the lowest Z.
        /// </summary>
        private void ActiveUnit()
        {
            int i;
            int loop;
            bool imposible_new_train_addition;
            do
            {
                // The upper bound of Random.Next is exclusive, so every entry in the pool can be
                // picked.
                i = rnd.Next(0, unit.Length);
                if (!unit[i].model.active)
                {
                    // With empty-space wagons off, only plain wagons are accepted, and the loop
                    // keeps drawing random entries until one fits.
                    if (!includeWaggonsWithEmptySpace)
                    {
                        if (unit[i].modelEmptySpace == null)
                            break;
                    }
                    else
                    {
                        // While the cooldown runs, the first inactive pick is accepted.
                        if (timerWaggonEmptySpace > TimeSpan.Zero)
                            break;
                        else
                        {
                            // Once the cooldown is over, empty-space wagons take priority: if any
                            // inactive one exists, only such a wagon is accepted, otherwise any
                            // inactive entry is.
                            imposible_new_train_addition = false;
                            for (loop = 0; loop < unit.Length; loop++)
                            {
                                if (!unit[loop].model.active && unit[loop].modelEmptySpace != null)
                                {
                                    imposible_new_train_addition = true;
                                    break;
                                }
                            }
                            if (imposible_new_train_addition)
                            {
                                if (unit[i].modelEmptySpace != null)
                                    break;
                            }
                            else
                                break;
                        }
                    }
                }
            } while (true);


            // Starts the cooldown checked above whenever an empty-space wagon is spawned.
            if (unit[i].modelEmptySpace != null)
                timerWaggonEmptySpace = TimeSpan.FromMilliseconds(3000);

            // The start value lies above any wagon Z, so the first active wagon found becomes the
            // candidate.
            float minPositionZ = 2147483648.0f;
            int previous_unit = -1;
            for (loop = 0; loop < unit.Length; loop++)
            {
                if (unit[loop].model.Active && unit[loop].model.Position.Z < minPositionZ)
                {
                    minPositionZ = unit[loop].model.Position.Z;
                    previous_unit = loop;
                }
            }

            BoundingBox boundingBoxP = unit[previous_unit].model.GetBoundingBox(0);
            BoundingBox boundingBox = unit[i].model.GetBoundingBox(0);

            unit[i].model.Active = true;
            unit[i].model.visible = true;
            unit[i].model.alpha = 0.0f;
            // The new wagon's Z is the reference wagon's Z minus the Min.Z of both bounding boxes,
            // so the spacing depends on both wagons' extents; it starts at alpha 0 and Update
            // fades it in.
            unit[i].model.Position = new Vector3(0.0f, 0.0f, unit[previous_unit].model.Position.Z - boundingBoxP.Min.Z - boundingBox.Min.Z);

            if (unit[i].modelEmptySpace != null)
            {
                unit[i].modelEmptySpace.Active = true;
                unit[i].modelEmptySpace.Visible = false;
                // The joint sits a further box Min.Z away plus 25 units; it is activated but kept
                // invisible.
                unit[i].modelEmptySpace.Position = new Vector3(0.0f, 0.0f, unit[previous_unit].model.Position.Z - boundingBoxP.Min.Z - boundingBox.Min.Z - boundingBox.Min.Z + 25.0f);

                // When the reference wagon has no joint of its own, a second joint is placed 25
                // units from that wagon's box edge, so that gap also gets a collider.
                if (unit[previous_unit].modelEmptySpace == null)
                {
                    unit[i].modelESPrev.Active = true;
                    unit[i].modelESPrev.Visible = false;
                    unit[i].modelESPrev.Position = new Vector3(0.0f, 0.0f, unit[previous_unit].model.Position.Z - boundingBoxP.Min.Z - 25.0f);
                }
            }
        }
        
        /// <summary>
        /// Places maxUnitsVisible random plain wagons end to end from Z -4000: each is centered
        /// half its length past the running end, and the end then moves by its full length.
        /// Example: a wagon with Min.Z -200 and Max.Z 200 is centered at -3800, and the end moves
        /// to -3600.
        /// </summary>
        private void Placer()
        {
            int index;

            Vector3 position_wagon_end = new Vector3(0.0f, 0.0f, -4000.0f);
            BoundingBox boundingBox;

            int maxUnits = 0;
            do
            {
                do
                {
                    // Retries until it hits an inactive entry without joints.
                    index = rnd.Next(0, unit.Length);

                } while (unit[index].model.Active || unit[index].modelEmptySpace != null);

                boundingBox = unit[index].model.GetBoundingBox(0);

                unit[index].model.Active = true;
                unit[index].model.Visible = true;
                unit[index].model.Visible = true;
                unit[index].model.alpha = 1.0f;
                unit[index].model.Position = position_wagon_end - new Vector3(0.0f, 0.0f, (boundingBox.Min.Z - boundingBox.Max.Z) / 2.0f);

                if (unit[index].modelEmptySpace != null)
                {
                    unit[index].modelEmptySpace.Active = true;
                    unit[index].modelEmptySpace.Visible = false;
                    unit[index].modelEmptySpace.Position = position_wagon_end - new Vector3(0.0f, 0.0f, boundingBox.Min.Z - boundingBox.Max.Z);
                }

                position_wagon_end -= new Vector3(0.0f, 0.0f, boundingBox.Min.Z - boundingBox.Max.Z);

            } while (++maxUnits < maxUnitsVisible);
        }

        /// <summary>
        /// Lets the caller allow empty-space wagons in ActiveUnit; Reset turns this off again.
        /// </summary>
        public bool IncludeWaggonsWithEmptySpace
        {
            get { return includeWaggonsWithEmptySpace; }
            set { includeWaggonsWithEmptySpace = value; }
        }

        /// <summary>
        /// Stores the values DrawHelpButton compares to decide whether the A button hint is shown.
        /// </summary>
        public void SetLevel(int level, int max_level_for_button_help)
        {
            currentLevel = level;
            maxLevelForButtonHelp = max_level_for_button_help;

        }

        /// <summary>
        /// True while any joint is active, meaning an empty-space wagon is on the track.
        /// </summary>
        public bool WagonEmptySpaceActive()
        {
            for (int i = 0; i < unit.Length; i++)
            {
                if (unit[i].modelEmptySpace != null)
                {
                    if (unit[i].modelEmptySpace.Active)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True if any active joint has a Z below limit.
        /// </summary>
        public bool WagonEmptySpaceInRange(float limit)
        {
            for (int i = 0; i < unit.Length; i++)
            {
                if (unit[i].modelEmptySpace != null)
                {
                    if (unit[i].modelEmptySpace.Active)
                    {
                        if (unit[i].modelEmptySpace.Position.Z < limit)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the train to its starting state: defaults are restored, every entry and joint is
        /// deactivated and hidden, and Placer lays out a fresh train.
        /// </summary>
        public void Reset()
        {
            includeWaggonsWithEmptySpace = false;
            timerWaggonEmptySpace = TimeSpan.Zero;
            trainSpeed = 0.01f;

            for (int i = 0; i < unit.Length; i++)
            {
                unit[i].model.Active = false;
                unit[i].model.Visible = false;
                unit[i].model.alpha = 0.0f;
                if (unit[i].modelEmptySpace != null)
                {
                    unit[i].modelEmptySpace.Active = false;
                    unit[i].modelEmptySpace.Visible = false;
                }
                if (unit[i].modelESPrev != null)
                {
                    unit[i].modelESPrev.Active = false;
                    unit[i].modelESPrev.Visible = false;
                }
            }

            Placer();
        }
    }
}
