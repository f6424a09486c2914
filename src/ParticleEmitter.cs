/*
 * Turns the movement of a point into a steady stream of particles. Each Update places the
 * particles due for the elapsed time along the segment from the last position to the new one, and
 * gives them that segment's velocity. Time that doesn't fill a whole interval carries into the
 * next call, which keeps the rate even across frames.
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
    public class ParticleEmitter
    {
        ParticleSystem particleSystem;
        
        float timeBetweenParticles;

        Vector3 previousPosition;

        float timeLeftOver;

        public ParticleEmitter(ParticleSystem particleSystem, float particlesPerSecond, Vector3 initialPosition)
        {
            this.particleSystem = particleSystem;

            // A rate of zero gives an infinite interval under float division, so the loop never
            // runs and nothing is emitted.
            timeBetweenParticles = 1 / particlesPerSecond;

            previousPosition = initialPosition;
        }

        public void Update(GameTime gameTime, Vector3 newPosition)
        {
            if (gameTime == null)
                throw new ArgumentNullException("gameTime");
            float time = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (time > 0)
            {
                Vector3 velocity = (newPosition - previousPosition) / time;

                float timeToSpend = timeLeftOver + time;

                float currentTime = -timeLeftOver;

                // At 20 particles per second the interval is 0.05 s. With 0.04 s left over and a
                // 0.016 s frame, 0.056 exceeds 0.05 once: currentTime is 0.01 and mu is 0.625, so
                // one particle sits 62.5% along the path and 0.006 s carries over.
                while (timeToSpend > timeBetweenParticles)
                {
                    currentTime += timeBetweenParticles;
                    timeToSpend -= timeBetweenParticles;

                    float mu = currentTime / time;

                    Vector3 pos = Vector3.Lerp(previousPosition, newPosition, mu);
                    particleSystem.AddParticle(pos, velocity);
                }
                timeLeftOver = timeToSpend;
            }
            // This runs even when no time passed, so a zero-length frame moves the start point
            // without emitting anything.
            previousPosition = newPosition;
        }
    }
}
