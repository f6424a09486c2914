/*
 * Keeps a vertical list of text choices drawn over a background that fades in. Update reads
 * keyboard and gamepad input, using edge detection so that a held key acts once. It moves the
 * highlighted entry with wrap-around and marks the entry as clicked when confirmed. It also
 * advances each choice's own animation and steps the background alpha toward its goal.
 * doneTransitioning summarises whether choices or the fade are still moving. Draw renders the
 * background, a centered title and each choice within a single SpriteBatch pass.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Pushy3D
{
    /// <summary>
    /// A Screen that lists options for the player.
    /// </summary>
    class MenuScreen
    {
        public string title;
        public Texture2D texture;
        public List<MenuChoice> menuChoices;
        public SpriteFont font;
        private Viewport viewport;

        #region Screen Animation
        /// <summary>
        /// Recomputed by every Update while content is loaded. It is true only when no choice is
        /// moving and the fade has ended, or when a confirm press sets it.
        /// </summary>
        public bool doneTransitioning = false;
        /// <summary>
        /// The background alpha moves from this value toward bgTextureAlphaGoal at
        /// bgTextureAlphaSpeed per unit of elapsedTime.
        /// </summary>
        public float bgTextureAlpha = 0f;
        public float bgTextureAlphaGoal = 1f;
        public float bgTextureAlphaSpeed = 1f;
        #endregion
        /// <summary>
        /// What is the index of the current choice the player is looking at.
        /// </summary>
        public int currentChoice = 0;
        /// <summary>
        /// Constructs a MenuScreen
        /// </summary>
        /// <param name="Title">The title of the MenuScreen</param>
        /// <param name="BackgroundTexture">The texture that will appear in the background.</param>
        /// <param name="MenuChoices">The possible choices the player can make in this menu</param>
        /// <param name="Content">The Content Manager used to load Font and Texture Content</param>
        /// <param name="Font">The Font used to draw the the MenuChoices</param>
        /// <param name="Viewport">The Screen (or Window) the MenuScreen is drawn in.</param>
        public MenuScreen(string Title, string BackgroundTexture, List<MenuChoice> MenuChoices, ContentManager Content, SpriteFont Font, Viewport Viewport)
        {
            viewport = Viewport;
            font = Font;
            title = Title;
            texture = Content.Load<Texture2D>(BackgroundTexture);
            menuChoices = MenuChoices;
            // Selects the first choice. An empty list is allowed; Update and Draw then skip all
            // choice handling.
            if (menuChoices.Count != 0)
            {
                menuChoices[currentChoice].selected = true;
            }
        }
        /// <summary>
        /// Manages the input for the MenuScreen, and Updates the MenuChoices
        /// </summary>
        /// <param name="elapsedTime"></param>
        /// <param name="viewport"></param>
        /// <param name="previousGamePadState"></param>
        /// <param name="previousKeyboardState"></param>
        public void Update(float elapsedTime, Viewport viewport, GamePadState[] previousGamePadState, KeyboardState previousKeyboardState,bool UpDownControls)
        {
            if (menuChoices.Count != 0)
            {
                if (Pushy3D.contentLoaded)
                {
                    // If any choice is still transitioning the loop stops with the flag false. If
                    // none is, every pass sets it true, so it ends up true.
                    foreach (MenuChoice mc in menuChoices)
                    {
                        doneTransitioning = true;
                        if (mc.transitioning)
                        {
                            doneTransitioning = false;
                            break;
                        }
                    }
                    // Each input fires only on the frame it changes. A key counts when it is down
                    // now and was up in the previous state. A thumbstick counts when it crosses
                    // 0.5, and a D-pad button when it goes from released to pressed. Gamepad
                    // states are read for controllingPlayer[0] from the game's static fields. The
                    // previous keyboard state comes from the argument.
                    if ((Pushy3D.keyboardState.IsKeyDown(Keys.Right) && previousKeyboardState.IsKeyUp(Keys.Right)) || (Pushy3D.gamePadState[(int)Pushy3D.controllingPlayer[0]].ThumbSticks.Left.X > 0.5f && Pushy3D.previousGamepadState[(int)Pushy3D.controllingPlayer[0]].ThumbSticks.Left.X <= 0.5f) || (Pushy3D.gamePadState[(int)Pushy3D.controllingPlayer[0]].DPad.Right == ButtonState.Pressed && Pushy3D.previousGamepadState[(int)Pushy3D.controllingPlayer[0]].DPad.Right == ButtonState.Released))
                    {
                    }
                    if ((Pushy3D.keyboardState.IsKeyDown(Keys.Left) && previousKeyboardState.IsKeyUp(Keys.Left)) || (Pushy3D.gamePadState[(int)Pushy3D.controllingPlayer[0]].ThumbSticks.Left.X < -0.5f && Pushy3D.previousGamepadState[(int)Pushy3D.controllingPlayer[0]].ThumbSticks.Left.X >= -0.5f) || (Pushy3D.gamePadState[(int)Pushy3D.controllingPlayer[0]].DPad.Left == ButtonState.Pressed && Pushy3D.previousGamepadState[(int)Pushy3D.controllingPlayer[0]].DPad.Left == ButtonState.Released))
                    {
                    }
                    if (UpDownControls)
                    {
                        if ((Pushy3D.keyboardState.IsKeyDown(Keys.Up) && previousKeyboardState.IsKeyUp(Keys.Up)) || (Pushy3D.gamePadState[(int)Pushy3D.controllingPlayer[0]].ThumbSticks.Left.Y > 0.5f && Pushy3D.previousGamepadState[(int)Pushy3D.controllingPlayer[0]].ThumbSticks.Left.Y <= 0.5f) || (Pushy3D.gamePadState[(int)Pushy3D.controllingPlayer[0]].DPad.Up == ButtonState.Pressed && Pushy3D.previousGamepadState[(int)Pushy3D.controllingPlayer[0]].DPad.Up == ButtonState.Released))
                        {
                            menuChoices[currentChoice].selected = false;
                            // Moving up from the first entry wraps to the last. With three
                            // choices, index 0 becomes 2.
                            if (currentChoice > 0)
                            {
                                currentChoice--;
                            }
                            else
                            {
                                currentChoice = menuChoices.Count - 1; //jump to the end of the list
                            }
                            menuChoices[currentChoice].selected = true;//select that one

                            if (Pushy3D.sfxON) Pushy3D.Sounds.PlaySound("navigate");
                        }

                        if ((Pushy3D.keyboardState.IsKeyDown(Keys.Down) && previousKeyboardState.IsKeyUp(Keys.Down)) || (Pushy3D.gamePadState[(int)Pushy3D.controllingPlayer[0]].ThumbSticks.Left.Y < -0.5f && Pushy3D.previousGamepadState[(int)Pushy3D.controllingPlayer[0]].ThumbSticks.Left.Y >= -0.5f) || (Pushy3D.gamePadState[(int)Pushy3D.controllingPlayer[0]].DPad.Down == ButtonState.Pressed && Pushy3D.previousGamepadState[(int)Pushy3D.controllingPlayer[0]].DPad.Down == ButtonState.Released))
                        {
                            menuChoices[currentChoice].selected = false;
                            // Moving down from the last entry wraps to the top. With three
                            // choices, index 2 becomes 0.
                            if (currentChoice < menuChoices.Count - 1)
                            {
                                currentChoice++;
                            }
                            else
                            {
                                currentChoice = 0; //jump to the top of the list

                            }
                            menuChoices[currentChoice].selected = true;

                            if (Pushy3D.sfxON) Pushy3D.Sounds.PlaySound("navigate");
                        }
                    }
                    if ((Pushy3D.keyboardState.IsKeyDown(Keys.Space) && previousKeyboardState.IsKeyUp(Keys.Space))|| (Pushy3D.keyboardState.IsKeyDown(Keys.Enter) && previousKeyboardState.IsKeyUp(Keys.Enter)) || (Pushy3D.keyboardState.IsKeyDown(Keys.A) && previousKeyboardState.IsKeyUp(Keys.A)) || (Pushy3D.gamePadState[(int)Pushy3D.controllingPlayer[0]].Buttons.A == ButtonState.Pressed && Pushy3D.previousGamepadState[(int)Pushy3D.controllingPlayer[0]].Buttons.A == ButtonState.Released))
                    {
                        // Confirming a choice only sets its clicked flag. Choices marked not
                        // selectable ignore the press. doneTransitioning is forced true even if
                        // choices are still animating.
                        if (menuChoices[currentChoice].selectable)
                        {
                            menuChoices[currentChoice].clicked = true;

                            if (Pushy3D.sfxON) Pushy3D.Sounds.PlaySound("click_3");
                            doneTransitioning = true;
                        }
                    }
                }
                // Choice animations keep running even while content is not loaded and input is
                // ignored.
                foreach (MenuChoice m in menuChoices)
                {
                    m.Update(elapsedTime);
                }
            }
            // Each frame the alpha moves one step toward the goal, and doneTransitioning is held
            // false while it differs.
            if (bgTextureAlpha != bgTextureAlphaGoal)
            {
                if (bgTextureAlphaGoal > bgTextureAlpha)
                {
                    bgTextureAlpha += bgTextureAlphaSpeed * elapsedTime;
                    doneTransitioning = false;
                }
                else
                {
                    bgTextureAlpha -= bgTextureAlphaSpeed * elapsedTime;
                    doneTransitioning = false;
                }
            }
            // When the alpha is within one step of the goal it is snapped onto it. Example: alpha
            // 0.99, goal 1, speed 1, elapsed 0.016. The step gives 1.006, which is within 0.016 of
            // the goal, so alpha becomes exactly 1.
            if (Math.Abs(bgTextureAlpha - bgTextureAlphaGoal) <= bgTextureAlphaSpeed * elapsedTime)
            {
                bgTextureAlpha = bgTextureAlphaGoal;
            }
        }
        /// <summary>
        /// Draws the background texture and each menu choice.
        /// </summary>
        /// <param name="spritebatch"></param>
        public void Draw(SpriteBatch spritebatch)
        {
            //Begin Drawing
            spritebatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            // A 1280x720 region is drawn with its origin at its own center and placed at
            // (640,360), so menuScale scales it about the screen center. The tint's alpha is
            // bgTextureAlpha, and NonPremultiplied blending lets that alpha fade the image.
            spritebatch.Draw(texture, new Vector2(640, 360), new Rectangle(0, 0, 1280, 720), new Color(255, 255, 255, bgTextureAlpha), 0f, new Vector2(640, 360), Pushy3D.menuScale, SpriteEffects.None, 0f);
            // The title is centered horizontally using the font's measured width and drawn at a
            // fixed height of 325.
            spritebatch.DrawString(font, title, new Vector2(viewport.Width / 2 - (font.MeasureString(title).X / 2), 325f), Color.Yellow);
            if (menuChoices.Count != 0)
            {
                //Draw "items"
                int current = -1;
                foreach (MenuChoice m in menuChoices)
                {
                    current++; 

                    m.Draw(spritebatch);
                }
            }
            //Finish Drawing
            spritebatch.End();
        }
    }
}
