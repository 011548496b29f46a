// Stand-in for the console's avatar renderer (Microsoft.Xna.Framework.GamerServices avatars),
// which MonoGame lacks: an avatar is drawn as a plain lit upright box of an avatar's
// proportions, and the preset animations hold every bone still.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The game picks the idle presets by number, from 4.
    /// </summary>
    public enum AvatarAnimationPreset
    {
        Stand4 = 4, Stand5, Stand6, Stand7, Celebrate
    }

    public enum AvatarMouth { Neutral, Laughing, Angry }

    public enum AvatarEye { Neutral, Laughing }

    public struct AvatarExpression
    {
        public AvatarMouth Mouth { get; set; }
        public AvatarEye LeftEye { get; set; }
        public AvatarEye RightEye { get; set; }
    }

    public class AvatarDescription
    {
        public bool IsValid
        {
            // Always true in this stub, unlike XNA, where a description that holds no avatar is
            // not valid.
            get { return true; }
        }

        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            // The gamer is ignored, and the call has finished, its callback already run, before it
            // returns; XNA fetches the gamer's avatar in the background.
            return new CompletedResult(new AvatarDescription(), callback, state);
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return (AvatarDescription)((CompletedResult)result).Result;
        }

        public static AvatarDescription CreateRandom()
        {
            return new AvatarDescription();
        }
    }

    public class AvatarRenderer : IDisposable
    {
        public const int BoneCount = 71;

        // An avatar stands about 1.8 units tall on its origin.
        static readonly BoundingBox body = new BoundingBox(new Vector3(-0.25f, 0, -0.15f), new Vector3(0.25f, 1.8f, 0.15f));

        BasicEffect effect;
        VertexBuffer vertices;

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public Vector3 LightColor { get; set; }
        public Vector3 LightDirection { get; set; }

        /// <summary>
        /// The description is ignored, so every avatar looks the same, whereas XNA's renderer
        /// builds the avatar it describes.
        /// </summary>
        public AvatarRenderer(AvatarDescription description)
        {
            World = View = Projection = Matrix.Identity;
        }

        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
            GraphicsDevice device = GamerServicesComponent.CurrentGame.GraphicsDevice;
            if (effect == null)
            {
                effect = new BasicEffect(device);
                vertices = new VertexBuffer(device, typeof(VertexPositionNormalTexture), 36, BufferUsage.WriteOnly);
                vertices.SetData(BoxTriangles(body));
            }
            effect.World = World;
            effect.View = View;
            effect.Projection = Projection;
            effect.LightingEnabled = true;
            effect.DiffuseColor = new Vector3(0.3f, 0.5f, 0.9f);
            effect.AmbientLightColor = AmbientLightColor;
            effect.DirectionalLight0.Enabled = true;
            effect.DirectionalLight0.DiffuseColor = LightColor;
            effect.DirectionalLight0.Direction = LightDirection == Vector3.Zero ? Vector3.Down : Vector3.Normalize(LightDirection);

            device.SetVertexBuffer(vertices);
            device.RasterizerState = RasterizerState.CullNone;
            device.DepthStencilState = DepthStencilState.Default;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawPrimitives(PrimitiveType.TriangleList, 0, 12);
            }
        }

        static VertexPositionNormalTexture[] BoxTriangles(BoundingBox box)
        {
            Vector3[] c = box.GetCorners();
            // Faces as corner quads (GetCorners: 0-3 near face, 4-7 far face) with their normals.
            int[][] faces = { new[] { 0, 1, 2, 3 }, new[] { 5, 4, 7, 6 }, new[] { 4, 0, 3, 7 },
                              new[] { 1, 5, 6, 2 }, new[] { 4, 5, 1, 0 }, new[] { 3, 2, 6, 7 } };
            Vector3[] normals = { Vector3.Backward, Vector3.Forward, Vector3.Left, Vector3.Right, Vector3.Up, Vector3.Down };
            List<VertexPositionNormalTexture> result = new List<VertexPositionNormalTexture>();
            for (int f = 0; f < 6; f++)
                foreach (int k in new[] { 0, 1, 2, 0, 2, 3 })
                    result.Add(new VertexPositionNormalTexture(c[faces[f][k]], normals[f], Vector2.Zero));
            return result.ToArray();
        }

        public void Dispose()
        {
            if (effect != null)
            {
                effect.Dispose();
                vertices.Dispose();
                effect = null;
            }
        }
    }

    /// <summary>
    /// A preset animation that keeps every bone at rest over its length.
    /// </summary>
    public class AvatarAnimation : IDisposable
    {
        static readonly ReadOnlyCollection<Matrix> rest =
            new ReadOnlyCollection<Matrix>(new List<Matrix>(new Matrix[AvatarRenderer.BoneCount]).ConvertAll(m => Matrix.Identity));

        public AvatarAnimation(AvatarAnimationPreset preset)
        {
            // The preset is ignored and every animation lasts three seconds, whereas XNA's presets
            // each have their own length.
            Length = TimeSpan.FromSeconds(3);
        }

        public TimeSpan Length { get; private set; }
        public TimeSpan CurrentPosition { get; set; }

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return rest; }
        }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = CurrentPosition + elapsedAnimationTime;
            if (position >= Length)
                position = loop ? TimeSpan.FromTicks(position.Ticks % Length.Ticks) : Length;
            CurrentPosition = position;
        }

        public void Dispose()
        {
        }
    }
}
