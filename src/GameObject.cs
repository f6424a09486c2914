using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

namespace Pushy3D
{
    //Contains inforamtion about each GameObject (blocks, enemies, etc) 
    public class GameObject
    {
        /// <summary>
        /// Setting position rebuilds bBox as ±size around it. With xSize 10 at X = 5, the box spans
        /// -5 to 15.
        /// </summary>
        public Vector3 position
        {
            set
            {
                _position = value;
                bBox = new BoundingBox(new Vector3(_position.X - xSize, _position.Y - ySize, _position.Z - zSize), new Vector3(_position.X + xSize, _position.Y + ySize, _position.Z + zSize));
            }
            get
            {
                return _position;
            }
        }

        public AnimationPlayer animationPlayer = null;
        public Model model = null;
        public Model extras_1 = null;
        public BoundingBox bBox = new BoundingBox();
        /// <summary>
        /// Half extents of bBox. Changing them only affects the box on the next position
        /// assignment.
        /// </summary>
        public float xSize = Block.size;
        public float ySize = Block.size;
        public float zSize = Block.size;
        public bool throwing = false;
        /// <summary>
        /// Assigning _position directly leaves bBox stale.
        /// </summary>
        Vector3 _position = Vector3.Zero; //the position of the block on the screen (x,y,z)
        public Vector3 rotation = Vector3.Zero; //rotation on screen
        public Vector2 UVscale = new Vector2(1, 1); //how many times to scale up / repeat the texture on the block
        public Vector3 offsetRotation = Vector3.Zero; //offset rotation for models loaded (?)
        public float scale = 1;  //how much to scale the block on draw - shouldn't need to touch this
        /// <summary>
        /// Velocity is stored only here; position changes only when other code applies it.
        /// </summary>
        public Vector3 velocity = Vector3.Zero; //the velocity of the GameObject (x,y,z); velocity * (dt value / dt goal value) should be added to position during each update cycle
        public bool alive = false;//introduced to deal with screen shaking (G.O destruction is picked up the next screen shake)
        public Vector2 gridLoc = new Vector2();
    }
}
