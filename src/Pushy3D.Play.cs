using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pushy3D
{
    /// <summary>
    /// Stages: building one from its stage file, the rules of play, and drawing the board.
    /// </summary>
    public partial class Pushy3D
    {
        void LoadPlayContent()
        {
        }

        internal void LoadStage(int slot)
        {
            currentGameState = GameState.Playing;
        }

        internal void UpdatePlaying(GameTime gameTime)
        {
        }

        /// <summary>
        /// Leaves the stage being played.
        /// </summary>
        internal void EndStage()
        {
        }

        void DrawScene(GameTime gameTime)
        {
        }

        void DrawHud()
        {
        }
    }
}
