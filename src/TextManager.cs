/*
 * Keeps a list of Text objects and draws them only while the game is in the highscore state. A
 * Text registers itself with the static Global manager when constructed and unregisters on
 * Dispose, so a TextManager must exist before any NewText call. Setting a Text's Data clears its
 * cached lines, and Draw rewraps it on demand through CalculateLines. Draw stacks, in one sprite
 * batch: background, parallax layer, ranked entries, overlay texture, a notice when global scores
 * can't be viewed, and the first text's first line as a yellow title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Pushy3D
{
    public class TextManager : DrawableGameComponent
    {
        /// <summary>
        /// Set by the constructor; Text construction and Dispose both go through it, so the last
        /// manager constructed receives all texts.
        /// </summary>
        public static TextManager Global = null;

        private List<Text> texts_ = new List<Text>();

        public TextManager(Pushy3D g)
            : base(g)
        {
            DrawOrder = 100000; // draw last
            Global = this;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Layout assumes a 1280x720 screen, matching the full-screen rectangles below.
            Vector2 screenCenter = new Vector2(640, 360); //center screen
            base.Draw(gameTime);


            if (Pushy3D.currentGameState == Pushy3D.GameState.highscore)
            {
                SpriteBatch spriteBatch = Pushy3D.spriteBatch;
                spriteBatch.Begin();

                if (Pushy3D.contentLoaded)
                {

                    spriteBatch.Draw(Pushy3D.highscoreBackgroundTexture,
                     new Rectangle(0, 0, 1280, 720),
                     Color.White);
                    if (Pushy3D.currentGameState == Pushy3D.GameState.highscore)
                    {
                        if (Pushy3D.highscoreBackgroundLayer != null)
                            Pushy3D.highscoreBackgroundLayer.Draw(spriteBatch,
                                (float)gameTime.ElapsedGameTime.TotalSeconds * 0.5f);
                    }

                    // The loop index doubles as the rank printed before each line, so text 0 shows
                    // as #0 and later texts as #1, #2 and so on.
                    for (int i = 0, n = texts_.Count; i != n; ++i)
                    {
                        var t = texts_[i];
                        if (t.Visible)
                        {
                            if (t.lines_ == null)
                                CalculateLines(t);

                            //adjust text pos based on what page of highscores we are viewing
                            Vector2 tPos = t.Pos;

                            // Reads texts_[0].lines_, which the i = 0 pass fills when the first
                            // text is visible.
                            if (Pushy3D.canViewGlobalScores || texts_[0].lines_[0] == "Local highscores")
                                foreach (var c in t.lines_)
                                {
                                    // Texts after the first are placed at x 200, one font line per
                                    // rank below screen center, minus offsetY for scrolling.
                                    // Example: LineSpacing 30, offsetY 0, i = 3 gives y = 360 + 60
                                    // - 2 = 418. Every wrapped line of that text shares this
                                    // position.
                                    if (i > 0) tPos = new Vector2(200, screenCenter.Y + ((i - 1) * Pushy3D.menuFont.LineSpacing) - 2 - Pushy3D.offsetY);
                                    spriteBatch.DrawString(t.Font, String.Format("#{0} {1}", i, c), tPos, t.Color);
                                    // A line matching either player's highscore string is drawn
                                    // again in red on top of its normal color.
                                    if (Pushy3D.p1HighscoreString == c)
                                    {
                                        spriteBatch.DrawString(t.Font, String.Format("#{0} {1}", i, c), tPos, Color.Red);
                                    }
                                    if (Pushy3D.p2HighscoreString == c)
                                    {
                                        spriteBatch.DrawString(t.Font, String.Format("#{0} {1}", i, c), tPos, Color.Red);
                                    }
                                }
                        }
                    }

                    spriteBatch.Draw(Pushy3D.highscoreOverlayTexture,
                                    new Rectangle(0, 0, 1280, 720),
                                    Color.White);

                    if (Pushy3D.canViewGlobalScores == false)
                    {
                        // The notice also appears when there are no texts at all, which the Count
                        // check handles before indexing.
                        if (texts_.Count == 0 || texts_[0].lines_[0] == "Global highscores")
                        {
                            // Origin (210, 125) is half the 420x250 source, so the notice is
                            // centered horizontally and sits 64 pixels below the vertical center.
                            spriteBatch.Draw(Pushy3D.cantViewHighscores, new Vector2(Pushy3D.graphics.GraphicsDevice.Viewport.Width / 2, Pushy3D.graphics.GraphicsDevice.Viewport.Height / 2 + 64),
                           new Rectangle(0, 0, 420, 250),
                           Color.White, 0, new Vector2(210, 125), 1.0f, SpriteEffects.None, 0);
                        }
                    }
                }

                // The title is drawn even before content loads, and wrapping is computed here if
                // the loop above did not do it.
                if (texts_.Count > 0)
                {
                    if (texts_[0].lines_ == null)
                        CalculateLines(texts_[0]);
                    spriteBatch.DrawString(texts_[0].Font, texts_[0].lines_[0], new Vector2(800, 210), Color.Yellow);
                }
                spriteBatch.End();
            }
        }

        private void CalculateLines(Text t)
        {
            var ls = new List<string>();
            var s = t.data_;
            // Wrap width runs to x 1152 with a floor of 320. Example: X = 200 gives 952; X = 900
            // gives 252, raised to 320.
            int w = (int)(1152f - t.Pos.X);
            if (w < 320)
                w = 320;
            // Each pass removes at least ten characters, or the whole remainder, so the loop ends.
            while (s != "")
            {
                Vector2 dim = t.Font.MeasureString(s);
                if (dim.X > w)
                {
                    // First guess at the cut, in proportion to width. Example: 100 characters
                    // measuring 1904 against w = 952 gives k = 50.
                    var k = (int)(s.Length * w / dim.X);
                    if (k < 10) k = 10;
                    if (k > s.Length) k = s.Length;
                    // Advances past characters IsNotLetter accepts, then past those it rejects. The
                    // cut only moves forward, so a line can be wider than w.
                    while (k < s.Length)
                    {
                        var ch = s[k];
                        if (!IsNotLetter(ch))
                            break;
                        ++k;
                    }
                    while (k < s.Length)
                    {
                        var ch = s[k];
                        if (IsNotLetter(ch))
                            break;
                        ++k;
                    }
                    ls.Add(s.Substring(0, k));
                    s = s.Substring(k);
                }
                else
                {
                    ls.Add(s);
                    s = "";
                }
            }
            t.lines_ = ls.ToArray();
        }

        public void RemoveAllText()
        {
            // Texts already created keep their reference to the manager; disposing them afterward
            // finds nothing to remove.
            texts_ = new List<Text>();
        }

        /// <summary>
        /// True for anything outside ASCII A–Z and a–z, including digits, spaces, the symbols
        /// between 'Z' and 'a', and accented letters.
        /// </summary>
        public static bool IsNotLetter(char ch)
        {
            return !(ch >= 'A' && (ch <= 'Z' || ch >= 'a') && ch <= 'z');
        }

        /// <summary>
        /// Defaults to white and the menu font; the new text is registered and visible at once.
        /// </summary>
        public Text NewText(String text, Vector2 pos)
        {
            return NewText(text, pos, Color.White, Pushy3D.menuFont);
        }

        public Text NewText(String text, Vector2 pos, Color color)
        {
            return NewText(text, pos, color, Pushy3D.menuFont);
        }

        public Text NewText(String text, Vector2 pos, Color color, SpriteFont font)
        {
            return new Text(text, pos, color, font);
        }


        internal void RemoveText(Text t)
        {
            texts_.Remove(t);
        }

        internal void AddText(Text t)
        {
            texts_.Add(t);
        }
    }

    /// <summary>
    /// A Text is tied to TextManager.Global from construction until Dispose removes it from the
    /// draw list.
    /// </summary>
    public class Text : IDisposable
    {
        internal string data_ = null;

        public void Dispose()
        {
            TextManager.Global.RemoveText(this);
        }

        /// <summary>
        /// Wrapped lines cached by CalculateLines; null means they must be recomputed.
        /// </summary>
        internal string[] lines_ = null;
        public Vector2 Pos;
        public Color Color;
        public SpriteFont Font;
        public bool Visible = false;



        internal Text(String text, Vector2 pos, Color color, SpriteFont font)
        {
            // Registration happens first, so a null Global throws before any field is set.
            TextManager.Global.AddText(this);
            Data = text;
            Pos = pos;
            Color = color;
            Font = font;
            Visible = true;
        }


        public String Data
        {
            get
            {
                return data_;
            }
            set
            {
                data_ = value;
                // Clearing the cache makes the next Draw rewrap the new string.
                lines_ = null;
            }
        }
    }
}
