using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pushy3D
{
    /// <summary>
    /// What a ParticleSystem subclass sets in InitializeSettings. Values picked between a Min and a
    /// Max are chosen once per particle.
    /// </summary>
    public class ParticleSettings
    {
        public string TextureName = null;

        public int MaxParticles = 100;

        /// <summary>
        /// Longest life of a particle; DurationRandomness shortens some, down to
        /// Duration / (1 + DurationRandomness).
        /// </summary>
        public TimeSpan Duration = TimeSpan.FromSeconds(1);

        public float DurationRandomness = 0;

        /// <summary>
        /// Share of the emitter's own velocity a new particle keeps.
        /// </summary>
        public float EmitterVelocitySensitivity = 1;

        public float MinHorizontalVelocity = 0;
        public float MaxHorizontalVelocity = 0;

        public float MinVerticalVelocity = 0;
        public float MaxVerticalVelocity = 0;

        public Vector3 Gravity = Vector3.Zero;

        /// <summary>
        /// Velocity at the end of a particle's life as a multiple of its start velocity.
        /// </summary>
        public float EndVelocity = 1;

        public Color MinColor = Color.White;
        public Color MaxColor = Color.White;

        /// <summary>
        /// Radians per second.
        /// </summary>
        public float MinRotateSpeed = 0;
        public float MaxRotateSpeed = 0;

        /// <summary>
        /// Sizes are world units across.
        /// </summary>
        public float MinStartSize = 100;
        public float MaxStartSize = 100;

        public float MinEndSize = 100;
        public float MaxEndSize = 100;

        public Blend SourceBlend = Blend.SourceAlpha;
        public Blend DestinationBlend = Blend.InverseSourceAlpha;
    }
}
