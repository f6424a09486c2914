/*
 * Holds one level-select tile's state: its texture, model and outline, its world position and
 * rotation, and Destination, which is an integer slot index rather than a position.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SkinnedModel;

#endregion

namespace Pushy3D
{
    class Tile_Object
    {
        public Texture2D Texture;
        public Model Model;
        public Model Outline;

        public bool isLoading = false;

        public Vector3 Position = Vector3.Zero;
        public Vector3 Rotation = Vector3.Zero;

        public int Destination = 0;
    }
}
