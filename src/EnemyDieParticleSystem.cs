/*
 * Configures a small smoke-like burst for a dying enemy: at most 10 gray particles with the
 * "explosion" texture. They move outward at 20–30 horizontally and -20 to 20 vertically, and grow
 * from 20–50 to 150–200 units over about two seconds. Only these settings differ from the
 * ParticleSystem base.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Pushy3D
{
    class EnemyDieParticleSystem : ParticleSystem
    {
        public EnemyDieParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "explosion";

            settings.MaxParticles = 10;

            settings.Duration = TimeSpan.FromSeconds(2);

            settings.DurationRandomness = 1;

            settings.MinHorizontalVelocity = 20;
            settings.MaxHorizontalVelocity = 30;
            settings.MinVerticalVelocity = -20;
            settings.MaxVerticalVelocity = 20;

            settings.EndVelocity = 0;

            settings.MinColor = Color.DarkGray;
            settings.MaxColor = Color.Gray;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 20;
            settings.MaxStartSize = 50;

            settings.MinEndSize = 150;
            settings.MaxEndSize = 200;

            // Use additive blending.
            settings.SourceBlend = Blend.SourceAlpha;
            // With SourceAlpha and One, each pixel becomes source times its alpha plus the full
            // destination, so overlapping particles brighten.
            settings.DestinationBlend = Blend.One;
        }
    }
}
