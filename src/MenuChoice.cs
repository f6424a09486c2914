using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pushy3D
{
    /// <summary>
    /// Houses the data for a choice iin the Menu.
    /// </summary>
    class MenuChoice
    {
        /// <summary>
        /// The text to draw for this choice
        /// </summary>
        public string text;
        /// <summary>
        /// The position to draw this menu choice.
        /// </summary>
        public Vector2 position;
        /// <summary>
        /// The current rotation (useful during animations).
        /// </summary>
        public float rotation;
        /// <summary>
        /// The default position for this menu choice.  The choice will animate towards it's default position when "deselected".
        /// </summary>
        public Vector2 defaultPosition;
        /// <summary>
        /// The font used to display the text for this menu choice.
        /// </summary>
        public SpriteFont font;
        /// <summary>
        /// The screen (or window) this menu choice is shown in.
        /// </summary>
        private Viewport viewport;

        #region Movement and Selection Animation Controls
        /// <summary>
        /// Is the choice currently selected?
        /// </summary>
        public bool selected = false;
        /// <summary>
        /// Did the player click this menu choice (causing some action?)
        /// </summary>
        public bool clicked = false;
        /// <summary>
        /// in what direction is the choice moving if it's moving?
        /// </summary>
        public transitionDirection dir = transitionDirection.none;
        /// <summary>
        /// how fast will this choice translate?
        /// </summary>
        public float transitionSpeed = 15f;
        /// <summary>
        /// Is this choice moving?
        /// </summary>
        public bool transitioning = false;
        /// <summary>
        /// The enumerator for the position the choice will seek after selected.
        /// </summary>
        public enum transitionDirection
        {
            left,
            right,
            up,
            down,
            none
        }

        public bool selectable = true;

        #endregion

        public MenuChoice(string Name, Vector2 Location, bool Selected, SpriteFont Font, int offset, Viewport Viewport)
        {
            viewport = Viewport;
            text = Name;
            position = Location;
            selected = Selected;
            font = Font;
            // The default position centres the text horizontally and stacks choices one font line
            // apart from 55% of the viewport height, offset counting lines.
            defaultPosition = new Vector2(viewport.Width * 0.5f - (font.MeasureString(text).X / 2), viewport.Height * 0.55f + (offset * font.LineSpacing));
        }

        public void Update(float elapsedTime)
        {
            switch (dir)
            {
                case transitionDirection.left:
                    {
                        // Leaving directions move a fixed transitionSpeed per call until 256
                        // pixels past the viewport edge, independent of frame time.
                        if (position.X > -256)
                        {
                            position.X -= transitionSpeed;
                            transitioning = true;
                        }
                        else
                        {
                            transitioning = false;
                        }
                        break;
                    }
                case transitionDirection.right:
                    {
                        if (position.X < viewport.Width + 256)
                        {
                            position.X += transitionSpeed;
                            transitioning = true;
                        }
                        else
                        {
                            transitioning = false;
                        }
                        break;
                    }
                case transitionDirection.up:
                    {
                        if (position.Y > -256)
                        {
                            position.Y -= transitionSpeed;
                            transitioning = true;
                        }
                        else
                        {
                            transitioning = false;
                        }
                        break;
                    }
                case transitionDirection.down:
                    {
                        if (position.Y < viewport.Height + 256)
                        {
                            position.Y += transitionSpeed;
                            transitioning = true;
                        }
                        else
                        {
                            transitioning = false;
                        }
                        break;
                    }
                case transitionDirection.none:
                    // X and Y move separately by transitionSpeed, so the choice travels diagonally
                    // until one axis matches.
                    if (position.X < defaultPosition.X)
                    {
                        position.X += transitionSpeed;
                        transitioning = true;
                    }
                    if (position.X > defaultPosition.X)
                    {
                        position.X -= transitionSpeed;
                        transitioning = true;
                    }
                    if (position.Y < defaultPosition.Y)
                    {
                        position.Y += transitionSpeed;
                        transitioning = true;
                    }
                    if (position.Y > defaultPosition.Y)
                    {
                        position.Y -= transitionSpeed;
                        transitioning = true;
                    }

                    // Snapping within one step keeps the choice from jittering around a default
                    // position not on the transitionSpeed grid.
                    if (Vector2.Distance(position, defaultPosition) < transitionSpeed)
                    {
                        position = defaultPosition;
                        transitioning = false;
                    }
                    break;
            }
            // Spinning happens only while flying off in a direction; returning home or resting
            // resets rotation to zero.
            if (transitioning && dir != transitionDirection.none)
            {
                // Rotation is in radians, so adding 10 per update gives a fast, irregular-looking
                // spin.
                rotation += 10f;
            }
            else
            {
                rotation = 0f;
            }
        }

        public void Draw(SpriteBatch spritebatch)
        {
            spritebatch.DrawString(font, text, position, selected ? Color.Yellow : Color.White, rotation, new Vector2(), 1f, SpriteEffects.None, 0f);
        }

    }
}
