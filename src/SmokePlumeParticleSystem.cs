/*
 * Configures a smoke plume particle effect: the constructor only forwards to ParticleSystem, and
 * InitializeSettings fills the settings with the smoke texture, particle cap, a two-second
 * lifetime, and velocity, rotation and size ranges.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Pushy3D
{
    class SmokePlumeParticleSystem : ParticleSystem
    {
		public SmokePlumeParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {

        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "smoke";
            settings.MaxParticles = 600;

            settings.Duration = TimeSpan.FromSeconds(2);

			settings.MinHorizontalVelocity = 15;
			settings.MaxHorizontalVelocity = 125;

			settings.MinVerticalVelocity = 10;
			settings.MaxVerticalVelocity = 10;

			// Gravity pushes particles along positive X and Z as well as down, so the plume drifts
			// sideways.
			settings.Gravity = new Vector3(10, -10, 10);
			settings.EndVelocity = 0.75f;

			settings.MinRotateSpeed = -1;
			settings.MaxRotateSpeed = 1;

			settings.MinStartSize = 40;
			settings.MaxStartSize = 75;

			settings.MinEndSize = 100;
			settings.MaxEndSize = 250;
		}
    }
}
