/*
 * Checks, against the shared game from GameFixture, that star particles reach the back buffer, and
 * that a sound cue ends by itself while music keeps playing until ResetMusic stops it.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Pushy3D.Tests
{
    public class ContentTests
    {
        static bool IsNotBlack(Color c)
        {
            return c != Color.Black;
        }

        [Fact]
        public void ParticlesAddedAreDrawn()
        {
            GraphicsDevice device = GameFixture.Game.GraphicsDevice;
            ParticleSystem stars = Pushy3D.particleSystems[Pushy3D.ParticleState.Star];
            Matrix projection = Pushy3D.cameraProjectionMatrix;
            Pushy3D.cameraViewMatrix = Matrix.CreateLookAt(new Vector3(0, 0, 300), Vector3.Zero, Vector3.Up);
            Pushy3D.cameraProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1, 1, 2000);
            // Twenty still particles at the origin, which the camera 300 units out on +Z looks
            // straight at.
            for (int i = 0; i < 20; i++)
                stars.AddParticle(Vector3.Zero, Vector3.Zero);
            stars.Update(new GameTime(TimeSpan.FromSeconds(0.1), TimeSpan.FromSeconds(0.1)));
            device.Clear(Color.Black);
            stars.Draw(GameFixture.Frame);
            Color[] pixels = new Color[1280 * 720];
            device.GetBackBufferData(pixels);
            // Restored before the assert, so a failing check still leaves the projection as it was
            // for other tests.
            Pushy3D.cameraProjectionMatrix = projection;
            // FindIndex gives -1 only when every pixel is black, meaning nothing was drawn.
            Assert.NotEqual(-1, Array.FindIndex(pixels, IsNotBlack));
        }

        [Fact]
        public void CueStopsByItselfAndMusicLoopsUntilReset()
        {
            Assert.NotNull(GameFixture.Game);
            SoundLIB sounds = Pushy3D.Sounds;
            sounds.ResetMusic();
            Cue cue = sounds.GetSound("navigate");
            Stopwatch watch = Stopwatch.StartNew();
            // The engine is pumped every 5 ms; the 2 second cap stops a cue that never ends from
            // hanging the test.
            while (!cue.IsStopped && watch.Elapsed.TotalSeconds < 2)
            {
                sounds.audioEngine.Update();
                Thread.Sleep(5);
            }
            Assert.True(cue.IsStopped);
            sounds.PlayMusic("music");
            watch.Restart();
            // Music must still be playing after 4 seconds of updates.
            while (watch.Elapsed.TotalSeconds < 4)
            {
                sounds.audioEngine.Update();
                Thread.Sleep(10);
            }
            Assert.True(sounds.MusicIsPlaying());
            sounds.ResetMusic();
            Assert.False(sounds.MusicIsPlaying());
        }
    }
}
