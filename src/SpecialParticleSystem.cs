/*
 * Configures a large upward burst of up to 100 particles with the "explosion" texture. They launch
 * at 420–620 vertically and -130 to 130 horizontally, grow from 170–180 to 500–600 units over
 * about four seconds, and are tinted between dark green and alice blue. Only these settings differ
 * from the ParticleSystem base.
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
    class SpecialParticleSystem : ParticleSystem
    {
        public SpecialParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "explosion";

            settings.MaxParticles = 100;

            settings.Duration = TimeSpan.FromSeconds(4);

            settings.DurationRandomness = 1;

            settings.MinHorizontalVelocity = -130;
            settings.MaxHorizontalVelocity = 130;
            settings.MinVerticalVelocity = 420;
            settings.MaxVerticalVelocity = 620;

            settings.EndVelocity = 0;

            settings.MinColor = Color.DarkGreen;
            settings.MaxColor = Color.AliceBlue;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 170;
            settings.MaxStartSize = 180;

            settings.MinEndSize = 500;
            settings.MaxEndSize = 600;

            // Use additive blending.
            settings.SourceBlend = Blend.SourceAlpha;
            // With SourceAlpha and One, each pixel gets source times alpha added onto the
            // unchanged destination, so dense regions saturate toward white.
            settings.DestinationBlend = Blend.One;
        }
    }
}
