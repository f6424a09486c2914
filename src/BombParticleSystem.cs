/*
 * Configures the explosion burst by filling in the settings that the ParticleSystem base consumes.
 * The class adds nothing beyond a constructor passthrough and this override.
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
    class BombParticleSystem : ParticleSystem
    {
        public BombParticleSystem(Game game, ContentManager content)
            : base(game, content)
        
        {
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "explosion";

            settings.MaxParticles = 100;

            settings.Duration = TimeSpan.FromSeconds(2);

            settings.DurationRandomness = 1;

            settings.MinHorizontalVelocity = -230;
            settings.MaxHorizontalVelocity = 230;

            // The vertical speeds of 520 to 720 are all positive, while the horizontal spread of
            // -230 to 230 is symmetric around zero. The burst therefore throws particles upward
            // and evenly to either side. EndVelocity is 0 here, against 3.75 in the sand storm.
            settings.MinVerticalVelocity = 520;
            settings.MaxVerticalVelocity = 720;
            settings.EndVelocity = 0;

            settings.MinColor = Color.DarkGreen;
            settings.MaxColor = Color.AliceBlue;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            // Particles start at 370 to 380 and end at 500 to 600, so each one grows over its
            // lifetime.
            settings.MinStartSize = 370f;
            settings.MaxStartSize = 380f;

            settings.MinEndSize = 500f;
            settings.MaxEndSize = 600f;

            // Use Blend.One for additive particle effects such as fire or sparks.
            settings.SourceBlend = Blend.SourceAlpha;
            settings.DestinationBlend = Blend.One;
        }
    }
}
