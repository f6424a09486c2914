using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pushy3D.Tests
{
    /// <summary>
    /// One real game for the whole test run (the game keeps its state in statics), started
    /// headless with its storage in a fresh temporary folder.
    /// </summary>
    static class GameFixture
    {
        static Pushy3D game;

        public static Pushy3D Game
        {
            get
            {
                if (game == null)
                {
                    Environment.SetEnvironmentVariable("PUSHY3D_STORAGE", Path.Combine(Path.GetTempPath(), "pushy3d-tests-" + Guid.NewGuid()));
                    game = new Pushy3D();
                    game.RunOneFrame();
                }
                return game;
            }
        }

        /// <summary>
        /// Closes the game and starts a new one on the same storage folder, as a player does.
        /// </summary>
        public static Pushy3D Restart()
        {
            Game.Dispose();
            game = new Pushy3D();
            game.RunOneFrame();
            return game;
        }

        public static GameTime Frame = new GameTime(TimeSpan.FromSeconds(10), TimeSpan.FromMilliseconds(16));

        /// <summary>
        /// Runs the game's own update with the given keys newly pressed this frame.
        /// </summary>
        public static void Press(params Keys[] keys)
        {
            Pushy3D.previousKeyboardState = new KeyboardState();
            Pushy3D.keyboardState = new KeyboardState(keys);
            for (int i = 0; i < 4; i++)
                Pushy3D.previousGamepadState[i] = Pushy3D.gamePadState[i];
            Pushy3D.gamePadState[0] = Pushy3D.PadFromKeyboard(Pushy3D.keyboardState);
            Game.UpdateGame(Frame);
        }

        /// <summary>
        /// Lets the particles of earlier tests die out: they age only in the game's own loop, so
        /// they would otherwise still be drawn over a board that a test reads pixels from.
        /// </summary>
        public static void ExpireParticles()
        {
            foreach (ParticleSystem system in Pushy3D.particleSystems.Values)
                system.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMinutes(1)));
        }

        /// <summary>
        /// The back buffer's pixel at a point of the screen.
        /// </summary>
        public static Color Pixel(float x, float y)
        {
            Color[] pixel = new Color[1];
            Game.GraphicsDevice.GetBackBufferData(new Rectangle((int)x, (int)y, 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        /// <summary>
        /// Where a point of the play scene lands on the screen.
        /// </summary>
        public static Vector3 OnScreen(Vector3 position)
        {
            return Game.GraphicsDevice.Viewport.Project(position, Pushy3D.cameraProjectionMatrix, Pushy3D.cameraViewMatrix, Matrix.Identity);
        }

        public static void AssertNear(Color expected, Color actual)
        {
            Assert.InRange(actual.R, expected.R - 8, expected.R + 8);
            Assert.InRange(actual.G, expected.G - 8, expected.G + 8);
            Assert.InRange(actual.B, expected.B - 8, expected.B + 8);
        }

        /// <summary>
        /// Runs the game's own update with no key pressed.
        /// </summary>
        public static void Idle(int frames)
        {
            for (int f = 0; f < frames; f++)
                Press();
        }
    }
}
