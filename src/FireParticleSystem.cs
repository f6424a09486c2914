/*
 * Sets up the fire effect: the constructor just passes game and content to ParticleSystem, and
 * InitializeSettings fills the ParticleSettings it receives with texture, capacity, lifetime,
 * motion, colour, size and blend values.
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
    /// Custom particle system for creating the fire effect.
    /// </summary>
    class FireParticleSystem : ParticleSystem
    {
        public FireParticleSystem(Game game, ContentManager content) 
            : base(game, content)
        {
        }


        /// <summary>
        /// Sets the particle settings.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "fire";

            settings.MaxParticles = 2400;

            settings.Duration = TimeSpan.FromSeconds(8);

            settings.DurationRandomness = 1;

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 15;

            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 10;

            // Set gravity upside down, so the flames will 'fall' upward.
            settings.Gravity = new Vector3(0, 15, 0);
    
	        // Alpha stays between 10 and 40 of 255, so each large sprite is faint and the flame
	        // builds up where many overlap.
	        settings.MinColor = new Color(255, 255, 255, 10);
	        settings.MaxColor = new Color(255, 255, 255, 40);
	
	        // Sprites start at 425-440 and end at 50-70, so they shrink as they age.
	        settings.MinStartSize = 425;
	        settings.MaxStartSize = 440;
	
	        settings.MinEndSize = 50;
	        settings.MaxEndSize = 70;

            // Use additive blending.
            settings.SourceBlend = Blend.SourceAlpha;
            // SourceAlpha with One adds each particle's alpha-weighted colour onto the scene, so
            // overlaps brighten rather than hide one another.
            settings.DestinationBlend = Blend.One;
        }
    }
}
