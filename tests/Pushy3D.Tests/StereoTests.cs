using Microsoft.Xna.Framework;
using Xunit;

namespace Pushy3D.Tests
{
    public class StereoTests
    {
        /// <summary>
        /// Each eye's pass clears to cornflower blue where the plain scene clears to black, and
        /// the combined eyes show the block as the plain scene does: red from the left eye, green
        /// and blue from the right.
        /// </summary>
        [Fact]
        public void StereoFrameCombinesBothEyesIntoTheScene()
        {
            Pushy3D game = GameFixture.Game;
            Pushy3D.sfxON = false;
            game.LoadStage(new string[] { "#######", "#1.B..#", "#######", "###s###", "#######" }, 1);
            GameFixture.ExpireParticles();
            GameFixture.Idle(40);
            Vector3 top = GameFixture.OnScreen(new Vector3(3 * 2 * Block.size, Block.size, 2 * Block.size));
            Pushy3D.stereoON = false;
            game.RunOneFrame();
            Color plainBlock = GameFixture.Pixel(top.X, top.Y);
            Color plainOutside = GameFixture.Pixel(4, 716);
            Pushy3D.stereoON = true;
            game.RunOneFrame();
            Color stereoBlock = GameFixture.Pixel(top.X, top.Y);
            Color stereoOutside = GameFixture.Pixel(4, 716);
            Pushy3D.stereoON = false;
            game.EndStage();
            Assert.Equal(Color.Black, plainOutside);
            GameFixture.AssertNear(Color.CornflowerBlue, stereoOutside);
            Assert.NotEqual(Color.Black, plainBlock);
            GameFixture.AssertNear(plainBlock, stereoBlock);
            game.stereoEffect.DrawRed();
            game.GraphicsDevice.Clear(Color.Red);
            game.stereoEffect.DrawCyan();
            game.GraphicsDevice.Clear(new Color(0, 200, 100));
            game.stereoEffect.DrawFinal();
            GameFixture.AssertNear(new Color(255, 200, 100), GameFixture.Pixel(640, 360));
        }
    }
}
