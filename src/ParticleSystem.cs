/*
 * Keeps live particles in a fixed ring sized once in Initialize, from the settings a subclass
 * fills in InitializeSettings, so Initialize must run before AddParticle. AddParticle stores only
 * the start state, a random colour and a birth time on the shared clock that Update advances.
 * Update also drops particles from the front of the ring, and Draw works out each particle's
 * current state from its age. Every frame, Draw rebuilds the quads on the CPU using the static
 * camera matrices of Pushy3D.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Pushy3D
{
    /// <summary>
    /// Base of the particle systems. A subclass fills in ParticleSettings; AddParticle starts a
    /// particle, Update retires the old ones, and Draw animates every live particle from its birth
    /// time and random values and draws it as a camera-facing quad (built on the CPU, as there are
    /// no point sprites) with Effects/ParticleEffect.
    /// </summary>
    public abstract class ParticleSystem : DrawableGameComponent
    {
        ParticleSettings settings = new ParticleSettings();
        ContentManager content;
        Effect effect;
        Texture2D texture;
        BlendState blendState;

        // A ring of live particles in birth order: firstParticle is the oldest.
        ParticleVertex[] particles;
        int firstParticle;
        int particleCount;

        VertexPositionColorTexture[] vertices;
        /// <summary>
        /// Quad i uses vertices 4i to 4i+3, and short indices limit MaxParticles to 8192, since
        /// 8191*4+3 = 32767.
        /// </summary>
        short[] indices;

        // Seconds since the system started; a particle's Time is its birth on this clock.
        float currentTime;

        /// <summary>
        /// Static, so every particle system draws from one generator.
        /// </summary>
        static Random random = new Random();

        protected ParticleSystem(Game game, ContentManager content)
            : base(game)
        {
            this.content = content;
        }

        protected abstract void InitializeSettings(ParticleSettings settings);

        public override void Initialize()
        {
            // The buffer sizes below come from these settings, so changing MaxParticles later does
            // not resize anything.
            InitializeSettings(settings);
            particles = new ParticleVertex[settings.MaxParticles];
            vertices = new VertexPositionColorTexture[settings.MaxParticles * 4];
            indices = new short[settings.MaxParticles * 6];
            for (int i = 0; i < settings.MaxParticles; i++)
            {
                // Each quad is two triangles sharing its corners 0 and 2. For example, quad 1 is
                // (4,5,6) and (4,6,7).
                indices[i * 6] = (short)(i * 4);
                indices[i * 6 + 1] = (short)(i * 4 + 1);
                indices[i * 6 + 2] = (short)(i * 4 + 2);
                indices[i * 6 + 3] = (short)(i * 4);
                indices[i * 6 + 4] = (short)(i * 4 + 2);
                indices[i * 6 + 5] = (short)(i * 4 + 3);
            }
            base.Initialize();
        }

        protected override void LoadContent()
        {
            effect = content.Load<Effect>("Effects/ParticleEffect");
            // TextureName keeps its null default unless InitializeSettings sets it.
            texture = content.Load<Texture2D>(settings.TextureName);
            blendState = new BlendState();
            // The chained assignment gives colour and alpha the same blend factors.
            blendState.ColorSourceBlend = blendState.AlphaSourceBlend = settings.SourceBlend;
            blendState.ColorDestinationBlend = blendState.AlphaDestinationBlend = settings.DestinationBlend;
        }

        /// <summary>
        /// Starts a particle; when MaxParticles are alive it is dropped.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            // A full ring means count equals capacity.
            if (particleCount == particles.Length)
                return;

            velocity *= settings.EmitterVelocitySensitivity;
            // A random t spreads the speed evenly between Min and Max, and the random angle points
            // it anywhere in the XZ plane.
            float horizontal = MathHelper.Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity, (float)random.NextDouble());
            double angle = random.NextDouble() * MathHelper.TwoPi;
            velocity.X += horizontal * (float)Math.Cos(angle);
            velocity.Z += horizontal * (float)Math.Sin(angle);
            velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity, (float)random.NextDouble());

            ParticleVertex particle;
            particle.Position = position;
            particle.Velocity = velocity;
            particle.Random = new Color((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256));
            particle.Time = currentTime;
            // The slot after the newest wraps round. With capacity 100, first 98 and count 5, the
            // slot is 3.
            particles[(firstParticle + particleCount) % particles.Length] = particle;
            particleCount++;
        }

        public override void Update(GameTime gameTime)
        {
            currentTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // No particle outlives Duration, and the oldest are at the front.
            while (particleCount > 0 && currentTime - particles[firstParticle].Time >= settings.Duration.TotalSeconds)
            {
                // Wraps the oldest index, so particles leave in birth order.
                firstParticle = (firstParticle + 1) % particles.Length;
                particleCount--;
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // The inverse view holds the camera's own Right and Up in world space, so the quads
            // face the camera.
            Matrix cameraWorld = Matrix.Invert(Pushy3D.cameraViewMatrix);
            float duration = (float)settings.Duration.TotalSeconds;
            int quads = 0;
            for (int i = 0; i < particleCount; i++)
            {
                ParticleVertex particle = particles[(firstParticle + i) % particles.Length];
                // The random colour picks the length of life (R), size (G), rotation speed (B) and colour (A).
                Vector4 r = particle.Random.ToVector4();
                // Position integrates the linearly changing velocity: with EndVelocity 0, velocity
                // 10 and age 1 s at normalizedAge 1, it moves 10*1*0.5 = 5 units.
                float age = currentTime - particle.Time;
                // DurationRandomness shortens some lives. With Duration 2 s, randomness 1 and r.X
                // 0.5, life is 2/1.5 ≈ 1.33 s. Such a particle is skipped here but stays in the
                // ring until Update drops it at the full Duration.
                float normalizedAge = age / (duration / (1 + settings.DurationRandomness * r.X));
                if (normalizedAge >= 1)
                    continue;

                // Velocity runs linearly from its start to EndVelocity times that; gravity adds on.
                Vector3 position = particle.Position + particle.Velocity * age * (1 + (settings.EndVelocity - 1) * normalizedAge / 2)
                    + settings.Gravity * age * age / 2;
                // Halved because x and y below extend from the centre both ways, so the quad is
                // size across.
                float size = MathHelper.Lerp(MathHelper.Lerp(settings.MinStartSize, settings.MaxStartSize, r.Y),
                    MathHelper.Lerp(settings.MinEndSize, settings.MaxEndSize, r.Y), normalizedAge) / 2;
                float rotation = MathHelper.Lerp(settings.MinRotateSpeed, settings.MaxRotateSpeed, r.Z) * age;
                // Alpha is then scaled by n(1−n)²·6.7, capped at 1. At n = 1/3 this gives about
                // 0.99.
                Color color = Color.Lerp(settings.MinColor, settings.MaxColor, r.W);
                // Fades in quickly and out slowly.
                color.A = (byte)(color.A * Math.Min(normalizedAge * (1 - normalizedAge) * (1 - normalizedAge) * 6.7f, 1));

                // Rotates the camera's Right and Up by the particle's angle, keeping the quad
                // facing the camera.
                Vector3 x = (cameraWorld.Right * (float)Math.Cos(rotation) + cameraWorld.Up * (float)Math.Sin(rotation)) * size;
                Vector3 y = (cameraWorld.Up * (float)Math.Cos(rotation) - cameraWorld.Right * (float)Math.Sin(rotation)) * size;
                // The corners go top-left, top-right, bottom-right, bottom-left, matching the
                // index pattern and UVs.
                vertices[quads * 4] = new VertexPositionColorTexture(position - x + y, color, new Vector2(0, 0));
                vertices[quads * 4 + 1] = new VertexPositionColorTexture(position + x + y, color, new Vector2(1, 0));
                vertices[quads * 4 + 2] = new VertexPositionColorTexture(position + x - y, color, new Vector2(1, 1));
                vertices[quads * 4 + 3] = new VertexPositionColorTexture(position - x - y, color, new Vector2(0, 1));
                quads++;
            }
            if (quads == 0)
                return;

            // The previous states are restored after drawing, so later drawing is unaffected.
            BlendState oldBlendState = GraphicsDevice.BlendState;
            DepthStencilState oldDepthStencilState = GraphicsDevice.DepthStencilState;
            GraphicsDevice.BlendState = blendState;
            // The particles are depth-tested but write no depth, so they do not hide one another.
            GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            effect.Parameters["View"].SetValue(Pushy3D.cameraViewMatrix);
            effect.Parameters["Projection"].SetValue(Pushy3D.cameraProjectionMatrix);
            effect.Parameters["Texture"].SetValue(texture);
            effect.CurrentTechnique.Passes[0].Apply();
            // Only the first quads*4 vertices are filled this frame, so only quads*2 triangles are
            // drawn.
            GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, quads * 4, indices, 0, quads * 2);
            GraphicsDevice.BlendState = oldBlendState;
            GraphicsDevice.DepthStencilState = oldDepthStencilState;
        }
    }
}
