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
        /// Runs the game's own update with no key pressed.
        /// </summary>
        public static void Idle(int frames)
        {
            for (int f = 0; f < frames; f++)
                Press();
        }
    }
}
