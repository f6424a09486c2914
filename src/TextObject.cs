/*
 * Floating screen text that starts where a world point projects onto the screen. Each Update lifts
 * and ages it until it switches itself off.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace Pushy3D
{
    class TextObject
    {
        public bool active = false;
        public Vector2 position = new Vector2(0,0); 
        Vector3 worldPosition = new Vector3(0,0,0);
        public float lifeTime = 0;
        public string text = "";

        public TextObject(Vector3 objPosition,String Text,GraphicsDeviceManager graphics)
        {
            worldPosition = objPosition;
            text = Text;
            active = true;
            // Projection happens once, so the text doesn't follow the point if the camera later
            // moves. Only X and Y are kept, and depth is dropped.
            Vector3 screenPoint = graphics.GraphicsDevice.Viewport.Project(worldPosition, Pushy3D.cameraProjectionMatrix, Pushy3D.cameraViewMatrix, Matrix.Identity);
            position = new Vector2(screenPoint.X, screenPoint.Y);
        }

        public void Update()
        {
            // Each call raises the text 1.5 pixels and adds 0.05 to lifeTime. It deactivates after
            // about 40 calls, roughly 60 pixels higher.
            if (lifeTime < 2){
                position.Y -=1.5f; 
                lifeTime +=0.05f;
            }
            else{
               active = false;
            }
        }
    }
}
