/*
 * Draws a repeating background texture that scrolls along one axis and can be darkened during a
 * transition. Load must run first: it stores the texture and viewport size and sets up the origins
 * and one-tile offsets. UpdateX or UpdateY moves the draw position, wraps it to one tile and picks
 * the scroll axis. Draw then places the texture at that position and one tile before and after it
 * along that axis.
 */
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Pushy3D
{
    public class ScrollingBackground
    {
        Vector2 screenpos, vOrigin, vTexturesize, hOrigin, hTexturesize;
        Texture2D mytexture;
        int screenheight, screenwidth;
        bool vScroll = false;

        public void Load(GraphicsDevice device, Texture2D backgroundTexture)
        {
            mytexture = backgroundTexture;
            screenheight = device.Viewport.Height;
            screenwidth = device.Viewport.Width;
            // vertical scroll origin means start drawing from the middle
            vOrigin = new Vector2(mytexture.Width / 2, 0);
            // horizontal scroll origin means start drawing from the edge of the image vertically
            hOrigin = new Vector2(0, mytexture.Height / 2);
            screenpos = new Vector2(screenwidth / 2, screenheight / 2);
            // texturesize is the length of the full render of the texture so it can be offset vertically
            vTexturesize = new Vector2(0, mytexture.Height);
            hTexturesize = new Vector2(mytexture.Width, 0);
        }

        public void UpdateX(float deltaX)
        {
            // The most recent update call decides which axis Draw tiles along.
            vScroll = false;
            screenpos.X += deltaX;
            // Wrapping keeps the offset within one tile. C# % keeps the sign, so with width 800 an
            // X of 820 becomes 20 and an X of -820 becomes -20.
            screenpos.X = screenpos.X % mytexture.Width;
        }

        public void UpdateY(float deltaY)
        {
            vScroll = true;
            screenpos.Y += deltaY;
            screenpos.Y = screenpos.Y % mytexture.Height;
        }

        public void Draw(SpriteBatch batch, float bgTransitionTimer)
        {
            // Brightness falls in a straight line as the timer rises to 1.5. At 0 it is 255, at
            // 0.75 it is 127.5 (cast to 127), and from 1.5 on it clamps to 0. Negative timers
            // clamp to 255.
            float temp = 255f - (255f * (bgTransitionTimer / 1.5f));
            temp = MathHelper.Clamp(temp, 0f, 255f);
            Color tempColor = new Color((byte)temp, (byte)temp, (byte)temp);

            // Draws the tile one texture length ahead on the active axis. Together with the draws
            // below, this covers the gap the wrap would otherwise leave.
            batch.Draw(mytexture, screenpos + (vScroll ? vTexturesize : hTexturesize),null, tempColor, 0.0f, vScroll ? vOrigin : hOrigin, 1.0f,SpriteEffects.None,0);
            // The middle tile is skipped once its X reaches the screen width, and this check
            // applies during vertical scrolling too.
            if (screenpos.X < screenwidth)
            {
                batch.Draw(mytexture, screenpos, null, tempColor, 0.0f, vScroll ? vOrigin : hOrigin, 1.0f, SpriteEffects.None, 0);
            }
            batch.Draw(mytexture, screenpos - (vScroll ? vTexturesize : hTexturesize), null, tempColor, 0.0f, vScroll ? vOrigin : hOrigin, 1.0f, SpriteEffects.None, 0);
        }
    }
}
