// Outside sample code (the particle sample's settings type), written here from its callers:
// only the values that AvatarRailPanic.ParticleSystem reads, and the reader of its .xnb.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Particle3DSample
{
    public class ParticleSettings
    {
        /// <summary>
        /// Fields here have no initial values, so a new instance gets zero, null or transparent
        /// black, unlike the sample's class, which starts with values such as 100 particles, one
        /// second and white colours.
        /// </summary>
        public string TextureName;
        public int MaxParticles;
        public TimeSpan Duration;
        public float DurationRandomness;
        public float MinHorizontalVelocity;
        public float MaxHorizontalVelocity;
        public float MinVerticalVelocity;
        public float MaxVerticalVelocity;
        public Vector3 Gravity;
        /// <summary>
        /// Fraction of its starting velocity that a particle still has when it dies.
        /// </summary>
        public float EndVelocity;
        public Color MinColor;
        public Color MaxColor;
        public float MinStartSize;
        public float MaxStartSize;
        public float MinEndSize;
        public float MaxEndSize;
        public bool Additive;
    }

    public class ParticleSettingsReader : ContentTypeReader<ParticleSettings>
    {
        protected override ParticleSettings Read(ContentReader input, ParticleSettings existingInstance)
        {
            ParticleSettings s = new ParticleSettings();
            s.TextureName = input.ReadString();
            s.MaxParticles = input.ReadInt32();
            s.Duration = TimeSpan.FromSeconds(input.ReadSingle());
            s.DurationRandomness = input.ReadSingle();
            s.MinHorizontalVelocity = input.ReadSingle();
            s.MaxHorizontalVelocity = input.ReadSingle();
            s.MinVerticalVelocity = input.ReadSingle();
            s.MaxVerticalVelocity = input.ReadSingle();
            s.Gravity = input.ReadVector3();
            s.EndVelocity = input.ReadSingle();
            s.MinColor = input.ReadColor();
            s.MaxColor = input.ReadColor();
            s.MinStartSize = input.ReadSingle();
            s.MaxStartSize = input.ReadSingle();
            s.MinEndSize = input.ReadSingle();
            s.MaxEndSize = input.ReadSingle();
            s.Additive = input.ReadBoolean();
            return s;
        }
    }
}
