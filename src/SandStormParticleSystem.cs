/*
 * Configures a long-lived, dense field of sand particles for the ParticleSystem base, with no
 * rotation and no gravity.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Pushy3D
{
    class SandStormParticleSystem : ParticleSystem
    {
        public SandStormParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "sand";

            settings.MaxParticles = 4250;
            settings.Duration = TimeSpan.FromSeconds(20);

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;

            // Both vertical bounds are negative, so particles drift downward at 125 to 140 with no
            // sideways speed.
            settings.MinVerticalVelocity = -125;
            settings.MaxVerticalVelocity = -140;

            settings.Gravity = new Vector3(0, 0, 0);

            settings.EndVelocity = 3.75f;

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            settings.MinStartSize = 428f;
            // 64 × 6.75 is 432, so start sizes fall between 428 and 432 before growing to 780–981.
            // Colours and blend modes aren't set here, unlike the bomb system.
            settings.MaxStartSize = 64f * 6.750f;

            settings.MinEndSize = 780f;
            settings.MaxEndSize = 981f;
        }
    }
}
