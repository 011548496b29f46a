/*
 * Two tests load real content on the game's thread through a ContentManager of their own, which
 * they unload at the end. The first checks that several object models expose every effect
 * parameter the normal-map draw sets, and that one model has a mesh whose name holds the given
 * text. The second builds a Train, checks that its active wagons sit evenly spaced behind the
 * player, and checks that wagons fading out together are all replaced within one update.
 */
using System;
using System.Linq;
using AvatarRailPanic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests
{
    [Collection("game")]
    public class ContentTests
    {
        readonly GameFixture fixture;

        public ContentTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ObjectModelsCarryEveryParameterOfTheNormalMapDraw()
        {
            string[] names = { "World", "View", "Projection", "LightPosition", "LightColor", "AmbientLightColor",
                               "Shininess", "SpecularPower", "OutAlpha" };
            // Lets the game loop start first, so its graphics device exists for loading.
            fixture.RunUntil(() => true);
            fixture.Run(() =>
            {
                ContentManager content = new ContentManager(fixture.Game.Services, "Content");
                // Every effect of every mesh must expose each of the nine names; the parameter
                // collection gives null for a name it lacks, which fails the check.
                foreach (string model in new[] { "coin", "signal_left", "barrel_red", "train_unit_06" })
                    foreach (ModelMesh mesh in content.Load<Model>("Models/" + model).Meshes)
                        foreach (Effect effect in mesh.Effects)
                            Assert.All(names, name => Assert.NotNull(effect.Parameters[name]));
                Assert.Contains(content.Load<Model>("Models/signal_right").Meshes, m => m.Name.Contains("Cartello"));
                content.Unload();
            });
        }

        [Fact]
        public void TrainLaysWagonsEndToEndBehindThePlayerAndRefillsEveryWagonThatFadesOut()
        {
            fixture.RunUntil(() => true);
            fixture.Run(() =>
            {
                ContentManager content = new ContentManager(fixture.Game.Services, "Content");
                Train train = new Train(fixture.Game, content, fixture.Game.GraphicsDevice, null, null);
                // Only active wagons are taken, ordered from the largest Z, nearest the start,
                // downward.
                float[] z = train.unit.Where(u => u.model.Active).Select(u => u.model.Position.Z).OrderByDescending(p => p).ToArray();

                Assert.Equal(14, z.Length);
                // The first wagon starts at Z -4000, under the player at -4050.
                Assert.Equal(-4250, z[0], 1);
                for (int i = 1; i < z.Length; i++)
                    Assert.Equal(500, z[i - 1] - z[i], 1);

                // Two wagons past the end of the track fade out in the same frame.
                foreach (Train.Unit unit in train.unit.Where(u => u.model.Active).Take(2))
                {
                    // Z 200 with alpha near zero sets both wagons up to finish fading in the next
                    // update.
                    unit.model.Position = new Vector3(0, 0, 200);
                    unit.model.alpha = 0.01f;
                }
                train.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));
                // The count must be back at 14 after a single Update, so both wagons are refilled
                // in the same frame rather than one per frame.
                Assert.Equal(14, train.unit.Count(u => u.model.Active));
                content.Unload();
            });
        }
    }
}
