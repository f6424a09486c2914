/*
 * Configures a smoke-plume particle system by overriding InitializeSettings on the ParticleSystem
 * base; the constructor only passes game and content on to the base.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion
namespace Pushy3D
{
    /// <summary>
    /// Custom particle system for creating a smoke plume effect.
    /// </summary>
    class Volcano_SmokePlumeParticleSystem : ParticleSystem
    {
        public Volcano_SmokePlumeParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {
        }
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "smoke";

            // At most 600 smoke particles exist at once.
            settings.MaxParticles = 600;

            settings.Duration = TimeSpan.FromSeconds(10);

            settings.MinHorizontalVelocity = 15;
            settings.MaxHorizontalVelocity = 125;

            settings.MinVerticalVelocity = 10.5f;
            // Upward speed ranges from 10.5 to 315, against a weak downward gravity of 1.
            settings.MaxVerticalVelocity = 15.0f * 21.0f;

            settings.Gravity = new Vector3(0, -1.0f, 0);

            settings.EndVelocity = 0.5f;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            // Sizes are written as multiples of 15, and end sizes are ten times the start sizes:
            // 105 to 210 at the start, 1050 to 2100 at the end.
            settings.MinStartSize = 7.0f * 15.0f;
            settings.MaxStartSize = 14.0f * 15.0f;

            settings.MinEndSize = 70 * 15;
            settings.MaxEndSize = 140 * 15;
        }
    }
}
