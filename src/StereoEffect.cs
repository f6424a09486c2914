/*
 * Renders anaglyph stereo: the scene is drawn twice into two viewport-sized render targets with
 * the stereo effect, shifted left and right by factor and masked to red and to green-blue, then
 * both images are merged onto the back buffer by the combine effect. Initialize and LoadContent
 * must run before the draw methods, and DrawRed and DrawCyan fill the two targets that DrawFinal
 * reads.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Pushy3D
{
    public class StereoEffect
    {
        RenderTarget2D renderTarget1, renderTarget2;
        GraphicsDevice device;
        SpriteBatch spriteBatch = null;
        Effect stereo, combine;
        /// <summary>
        /// Half the eye separation along x: with 1, the red view is translated by -1 and the cyan
        /// view by +1, two units apart.
        /// </summary>
        public float factor = 1f;

        public StereoEffect(GraphicsDevice device)
        {
            this.device = device;
        }

        public void Initialize()
        {
            // Sized from the viewport at the time of the call; each target has its own depth
            // buffer, so both passes depth-test independently.
            renderTarget1 = new RenderTarget2D(device,
                                              device.Viewport.Width,
                                              device.Viewport.Height,
                                              false, SurfaceFormat.Color, DepthFormat.Depth24);
            renderTarget2 = new RenderTarget2D(device,
                                              device.Viewport.Width,
                                              device.Viewport.Height,
                                              false, SurfaceFormat.Color, DepthFormat.Depth24);
        }

        public void LoadContent(ContentManager content)
        {   
            spriteBatch = new SpriteBatch(device);
            stereo = content.Load<Effect>("Effects/StereoMode");
            combine = content.Load<Effect>("Effects/Combine");
        }

        public void DrawRed()
        {
            // Only binds the target and sets parameters; whatever is then drawn with the stereo
            // effect lands in renderTarget1, with mask (1,0,0,0) for the red channel.
            device.SetRenderTarget(renderTarget1);
            device.Clear(Color.CornflowerBlue);
            stereo.Parameters["View"].SetValue(Pushy3D.cameraViewMatrix);
            stereo.Parameters["Projection"].SetValue(Pushy3D.cameraProjectionMatrix); 
            stereo.Parameters["Translate"].SetValue(Matrix.CreateTranslation(-factor, 0, 0));
            stereo.Parameters["mask"].SetValue(new Vector4(1, 0, 0, 0));    
        }

        public void DrawCyan()
        {
            // Same as DrawRed but into renderTarget2, shifted the other way, with mask (0,1,1,0)
            // for green and blue.
            device.SetRenderTarget(renderTarget2);
            device.Clear(Color.CornflowerBlue);
            stereo.Parameters["View"].SetValue(Pushy3D.cameraViewMatrix);
            stereo.Parameters["Projection"].SetValue(Pushy3D.cameraProjectionMatrix); 
            stereo.Parameters["Translate"].SetValue(Matrix.CreateTranslation(factor, 0, 0));
            stereo.Parameters["mask"].SetValue(new Vector4(0, 1, 1, 0));
        }

        public void DrawFinal()
        {
            device.SetRenderTarget(null);
            // The left image goes in as an effect parameter while the right image is the sprite
            // texture, so the combine shader samples both at once.
            combine.Parameters["LeftView"].SetValue(renderTarget1);
            DrawQuad(renderTarget2, combine);
        }

        private void DrawQuad(Texture2D texture, Effect effect)
        {
            // No blending, so the combined image fully replaces the back buffer.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            // Immediate sort mode sends each draw at once, so the shader state set by pass.Apply
            // is in effect for that draw.
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                spriteBatch.Draw(texture, Vector2.Zero, Color.White);
            }
            spriteBatch.End();
        }

        private enum eye
        {
            red = 0,
            blue = 1,
        }
    }
}
