/*
 * Holds the data for one menu item: its texture, model and outline model, plus position, rotation
 * and a destination stored as vectors. It has no behaviour of its own.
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
    class Menu_Object
    {
        public Texture2D Texture;
        public Model Model;
        public Model Outline;

        public Vector3 Position = Vector3.Zero;
        public Vector3 Rotation = Vector3.Zero;
        public Vector3 Destination = Vector3.Zero;
    }
}
