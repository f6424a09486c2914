/*
 * Configures a particle system for snow: up to 4250 particles using the "snow" texture, each
 * lasting 20 seconds. Particles get no horizontal velocity and no gravity, so their motion comes
 * from a vertical start speed between -125 and -140, scaled by EndVelocity. They spin at 1 to 2,
 * and their size grows from 28–32 to 80–81.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Pushy3D
{
    class SnowParticleSystem : ParticleSystem
    {
        public SnowParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "snow";

            settings.MaxParticles = 4250;

            settings.Duration = TimeSpan.FromSeconds(20);

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;

            settings.MinVerticalVelocity = -125;
            settings.MaxVerticalVelocity = -140;

            settings.Gravity = new Vector3(0, 0, 0);

            settings.EndVelocity = 0.75f;

            settings.MinRotateSpeed = 1;
            settings.MaxRotateSpeed = 2;

            settings.MinStartSize = 28;
            settings.MaxStartSize = 32;

            settings.MinEndSize = 80;
            settings.MaxEndSize = 81;
        }
    }
}
