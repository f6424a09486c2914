/*
 * Captures the current back buffer, scales it down to a 320 by 200 render target and writes its
 * pixels as raw unsigned integers to a file in a storage container, and reads such a file back
 * into a texture. Both methods build the file name the same way from contentName and the container
 * path, so a shot saved under a name is loaded under that same name. The file holds an Int32
 * element count followed by that many UInt32 pixel values. MyScreenShot holds the latest texture
 * produced by either method.
 */
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework;

namespace Pushy3D
{
    /// <summary>
    /// Provides helper methods for writing and loading screenshots
    /// to the player's storage container.
    /// </summary>
    class Screenshot
    {
        // For saving and loading
        public struct ScreenCaptureData
        {
            /// <summary>
            /// Packed pixel colours, one uint per pixel in row order, as filled by GetData and
            /// consumed by SetData.
            /// </summary>
            public uint[] ScreenShot;
        }

        public Texture2D MyScreenShot;

        /// <summary>
        /// Saves a screenshot to the player's storage container.
        /// </summary>
        public void SaveScreenshot(string contentName, StorageDevice device,
            GraphicsDeviceManager graphics, SpriteBatch spriteBatch)
        {
            ScreenCaptureData recordData = new ScreenCaptureData();

            Texture2D screenshot = new Texture2D(
                graphics.GraphicsDevice,
                graphics.GraphicsDevice.PresentationParameters.BackBufferWidth,
                graphics.GraphicsDevice.PresentationParameters.BackBufferHeight);
            Color[] backBuffer = new Color[screenshot.Width * screenshot.Height];
            // The array length matches the texture's pixel count because both come from the back
            // buffer width and height.
            graphics.GraphicsDevice.GetBackBufferData(backBuffer);
            screenshot.SetData(backBuffer);

            MyScreenShot = screenshot;
            // takes backbuffer and makes it a smaller size
            RenderTarget2D renderTarget = new RenderTarget2D(
                graphics.GraphicsDevice,
                320, 200, false,
                SurfaceFormat.Color, DepthFormat.None);

            // Drawing the full-size capture into a 320x200 rectangle on this target is what scales
            // it down.
            graphics.GraphicsDevice.SetRenderTarget(renderTarget);
            graphics.GraphicsDevice.Clear(Color.White);
            spriteBatch.Begin();
            spriteBatch.Draw(MyScreenShot, new Rectangle(0, 0, 320, 200), Color.White);
            spriteBatch.End();

            // The full-size texture is no longer needed once its scaled copy has been drawn into
            // the target.
            MyScreenShot.Dispose();
            // The target must be unbound before its contents are read.
            graphics.GraphicsDevice.SetRenderTarget(null);

            MyScreenShot = renderTarget;

            // 320 x 200 = 64,000 pixels, so this array holds 64,000 values.
            recordData.ScreenShot = new uint[MyScreenShot.Width * MyScreenShot.Height];
            MyScreenShot.GetData(recordData.ScreenShot);

            StorageContainer container = device.OpenContainer("Pushy3D");
            try
            {
                // For example, contentName "save1" gives the file "save1.image" under the
                // container's path.
                string filename = Path.Combine(container.Path, string.Format("{0}.image", contentName));

                using FileStream stream = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.None);
                BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.UTF8);

                // The length prefix lets the loader size its array; a 320x200 shot makes a file of
                // 4 + 64,000 x 4 = 256,004 bytes.
                writer.Write(recordData.ScreenShot.Length);
                for (int x = 0; x < recordData.ScreenShot.Length; x++)
                {
                    writer.Write(recordData.ScreenShot[x]);
                }

                writer.Close();
                stream.Close();
            }
            catch
            {
                // nothing to do since we couldn't save the screenshot
            }
            // Reached after a successful write or a caught failure, so the container is released
            // in both cases.
            container.Dispose();
        }

        public Texture2D LoadScreenshot(string contentName, StorageContainer container, GraphicsDeviceManager graphics)
        {
            string filename = Path.Combine(container.Path, string.Format("{0}.image", contentName));
            // A missing file yields null rather than an exception, so callers must handle having
            // no screenshot.
            if (!File.Exists(filename))
                return null;

            using FileStream stream = File.Open(filename, FileMode.OpenOrCreate, FileAccess.Read);

            ScreenCaptureData recordData = new ScreenCaptureData();

            BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.UTF8);

            // The stored count sizes the array; it has to be 64,000 for the 320x200 texture
            // created below, since SetData expects the array to match the texture's pixel count.
            recordData.ScreenShot = new uint[reader.ReadInt32()];

            for (int x = 0; x < recordData.ScreenShot.Length; x++)
            {
                recordData.ScreenShot[x] = reader.ReadUInt32();
            }

            reader.Close();
            MyScreenShot = new Texture2D(graphics.GraphicsDevice,320,200,false,SurfaceFormat.Color);
            MyScreenShot.SetData(recordData.ScreenShot);

            stream.Close();

            return MyScreenShot;
        }
    }
}
