/*
 * Configures a brief sparkle of up to 50 particles with the "star" texture. Each lasts half a
 * second, rises at 40–60 with up to 15 horizontal drift, spins at 1–2, and swells from 2–10 to
 * 100–200 units.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Pushy3D
{
    class StarParticleSystem : ParticleSystem
    {
        public StarParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "star";

            settings.MaxParticles = 50;

            settings.Duration = TimeSpan.FromSeconds(.5);

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 15;
            settings.MinVerticalVelocity = 40;
            settings.MaxVerticalVelocity = 60;

            settings.Gravity = new Vector3(0, 0, 0);

            // Unlike the other systems here, it sets no colors or blend modes, so those keep
            // ParticleSettings' own values.
            settings.EndVelocity = .75f;

            settings.MinRotateSpeed = 1;
            settings.MaxRotateSpeed = 2;

            settings.MinStartSize = 2;
            settings.MaxStartSize = 10;

            settings.MinEndSize = 100;
            settings.MaxEndSize = 200;
        }
    }
}
