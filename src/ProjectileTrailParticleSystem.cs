/*
 * Sets up the projectile trail: the constructor passes game and content to ParticleSystem, and
 * InitializeSettings fills the ParticleSettings it receives for small smoke particles that spin,
 * drift slowly and grow as they age.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Pushy3D
{
    /// <summary>
    /// Custom particle system for creating the projectile trail effect.
    /// </summary>
    class ProjectileTrailParticleSystem : ParticleSystem
    {
        public ProjectileTrailParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {
        }


        /// <summary>
        /// Sets the particle settings.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            

            settings.TextureName = "smoke";

            settings.MaxParticles = 1000;

            // Lifetimes vary around three seconds by the randomness set below.
            settings.Duration = TimeSpan.FromSeconds(3);

            settings.DurationRandomness = 1.5f;

            // Each new particle takes a tenth of the emitter's velocity, so the trail drifts
            // slightly along the projectile's path.
            settings.EmitterVelocitySensitivity = 0.1f;

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 1;

            settings.MinVerticalVelocity = -1;
            settings.MaxVerticalVelocity = 1;

            // Colours fall between a bluish grey at full alpha and white at half alpha.
            settings.MinColor = new Color(64, 96, 128, 255);
            settings.MaxColor = new Color(255, 255, 255, 128);

            settings.MinRotateSpeed = -4;
            settings.MaxRotateSpeed = 4;

            // Particles grow from 2-4 to 5-15, so the trail widens behind the projectile.
            settings.MinStartSize = 2;
            settings.MaxStartSize = 4;

            settings.MinEndSize = 5;
            settings.MaxEndSize = 15;
        }
    }
}
