using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Pushy3D.Tests
{
    public class StereoTests
    {
        static Color BlockPixel(Pushy3D game, Block block)
        {
            game.RunOneFrame();
            Vector3 top = game.GraphicsDevice.Viewport.Project(block.position + new Vector3(0, Block.size, 0),
                Pushy3D.cameraProjectionMatrix, Pushy3D.cameraViewMatrix, Matrix.Identity);
            Color[] pixel = new Color[1];
            game.GraphicsDevice.GetBackBufferData(new Rectangle((int)top.X, (int)top.Y, 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        [Fact]
        public void StereoFrameCombinesBothEyesIntoTheScene()
        {
            Pushy3D game = GameFixture.Game;
            Pushy3D.sfxON = false;
            game.LoadStage(new[] { "#######", "#1.B..#", "#######", "###s###", "#######" }, 1);
            GameFixture.Idle(40);
            Block block = game.blocks.Single(b => b.gridLoc == new Vector2(3, 1));
            Pushy3D.stereoON = false;
            Color plain = BlockPixel(game, block);
            Pushy3D.stereoON = true;
            Color stereo = BlockPixel(game, block);
            Pushy3D.stereoON = false;
            game.EndStage();
            Assert.NotEqual(Color.CornflowerBlue, plain);
            Assert.InRange(stereo.R, plain.R - 8, plain.R + 8);
            Assert.InRange(stereo.G, plain.G - 8, plain.G + 8);
            Assert.InRange(stereo.B, plain.B - 8, plain.B + 8);
        }
    }
}
