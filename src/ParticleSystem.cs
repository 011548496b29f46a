using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Particle3DSample;

namespace AvatarRailPanic
{
    /// <summary>
    /// Particles of one kind, set by a settings asset: each moves, changes size and colour and
    /// fades over its duration, drawn as a textured quad facing the camera.
    /// </summary>
    public class ParticleSystem : DrawableGameComponent
    {
        struct Particle
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public Color Color;
            public float StartSize;
            public float EndSize;
            public float Age;
            public float Duration;
        }

        ContentManager content;
        string settingsName;
        ParticleSettings settings;
        Texture2D texture;
        BasicEffect effect;
        List<Particle> particles = new List<Particle>();
        VertexPositionColorTexture[] vertices = new VertexPositionColorTexture[0];
        short[] indices = new short[0];
        Random random = new Random();

        Matrix view;
        Matrix projection;

        public ParticleSystem(Game game, ContentManager content, string settingsName)
            : base(game)
        {
            this.content = content;
            this.settingsName = settingsName;
        }

        protected override void LoadContent()
        {
            settings = content.Load<ParticleSettings>(settingsName);
            texture = content.Load<Texture2D>(settings.TextureName);

            effect = new BasicEffect(GraphicsDevice);
            effect.TextureEnabled = true;
            effect.VertexColorEnabled = true;
            effect.Texture = texture;
        }

        public void SetCamera(Matrix view, Matrix projection)
        {
            this.view = view;
            this.projection = projection;
        }

        /// <summary>
        /// The velocity is turned by the rotation and scaled to the horizontal speed of the
        /// settings, and a vertical speed is added.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity, Matrix rotation)
        {
            // The settings load with the component: a particle asked for before then is dropped.
            if (settings == null || particles.Count >= settings.MaxParticles)
                return;

            Particle particle = new Particle();
            particle.Position = position;
            particle.Velocity = Vector3.Transform(velocity, rotation) *
                                Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity) +
                                Vector3.Up * Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity);
            particle.Color = Color.Lerp(settings.MinColor, settings.MaxColor, (float)random.NextDouble());
            particle.StartSize = Lerp(settings.MinStartSize, settings.MaxStartSize);
            particle.EndSize = Lerp(settings.MinEndSize, settings.MaxEndSize);
            particle.Duration = (float)settings.Duration.TotalSeconds *
                                (1 + settings.DurationRandomness * ((float)random.NextDouble() - 0.5f));
            particles.Add(particle);
        }

        float Lerp(float min, float max)
        {
            return MathHelper.Lerp(min, max, (float)random.NextDouble());
        }

        public override void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle particle = particles[i];
                particle.Age += elapsed;
                if (particle.Age >= particle.Duration)
                {
                    particles.RemoveAt(i);
                    continue;
                }

                // The velocity slows from its start to EndVelocity times it over the duration.
                float speed = MathHelper.Lerp(1, settings.EndVelocity, particle.Age / particle.Duration);
                particle.Position += (particle.Velocity * speed + settings.Gravity * particle.Age) * elapsed;
                particles[i] = particle;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (particles.Count == 0)
                return;

            if (vertices.Length < particles.Count * 4)
            {
                vertices = new VertexPositionColorTexture[particles.Count * 4];
                indices = new short[particles.Count * 6];
                for (int i = 0; i < particles.Count; i++)
                {
                    short v = (short)(i * 4);
                    indices[i * 6] = v;
                    indices[i * 6 + 1] = (short)(v + 1);
                    indices[i * 6 + 2] = (short)(v + 2);
                    indices[i * 6 + 3] = v;
                    indices[i * 6 + 4] = (short)(v + 2);
                    indices[i * 6 + 5] = (short)(v + 3);
                }
            }

            // The camera's own right and up axes make every quad face it.
            Matrix camera = Matrix.Invert(view);
            for (int i = 0; i < particles.Count; i++)
            {
                Particle particle = particles[i];
                float life = particle.Age / particle.Duration;
                float half = MathHelper.Lerp(particle.StartSize, particle.EndSize, life) / 2;
                Vector3 right = camera.Right * half;
                Vector3 up = camera.Up * half;
                // Fades in quickly and out slowly over its life.
                Color color = particle.Color * (life * (1 - life) * (1 - life) * 6.7f);

                vertices[i * 4] = new VertexPositionColorTexture(particle.Position - right + up, color, new Vector2(0, 0));
                vertices[i * 4 + 1] = new VertexPositionColorTexture(particle.Position + right + up, color, new Vector2(1, 0));
                vertices[i * 4 + 2] = new VertexPositionColorTexture(particle.Position + right - up, color, new Vector2(1, 1));
                vertices[i * 4 + 3] = new VertexPositionColorTexture(particle.Position - right - up, color, new Vector2(0, 1));
            }

            GraphicsDevice device = GraphicsDevice;
            device.BlendState = settings.Additive ? BlendState.Additive : BlendState.AlphaBlend;
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = RasterizerState.CullNone;

            effect.World = Matrix.Identity;
            effect.View = view;
            effect.Projection = projection;
            effect.CurrentTechnique.Passes[0].Apply();
            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, particles.Count * 4,
                                             indices, 0, particles.Count * 2);

            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
        }
    }
}
