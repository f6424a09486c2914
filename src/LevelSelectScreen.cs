/*
 * Draws and animates a level-select carousel: five textured tile models slide between five preset
 * slots on a reflective floor, in front of three scrolling background layers. While Transitioning
 * is set, Update eases every tile toward its slot. Once idle, Update consumes a nonzero direction
 * by moving each tile one slot, wrapping a tile between slots 4 and 0, and then gives slots 1 to 3
 * the preview textures passed in. Draw first fills the plane's reflection map through
 * RenderReflection, then draws the backgrounds, the tiles with their outlines, the floor and a
 * stage label. LoadContent must run before Draw, because it sets the models and textures and
 * initializes the plane.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
#endregion [Using]

namespace Pushy3D
{
    class LevelSelectScreen
    {
        #region Variables
        #region Background Slideshow Textures
        /// <summary>
        /// These layers are static, so every instance of the screen shares them; LoadContent
        /// creates each one only while it is null but reloads its texture on every call.
        /// </summary>
        public static ScrollingBackground myBackgroundLayer1; //Scrolling at 10 units per second
        public static ScrollingBackground myBackgroundLayer2; //Scrolling at 30 units per second
        public static ScrollingBackground myBackgroundLayer3; //Scrolling at 50 units per second
        #endregion [BS Background]
        #region Static Elements
        Texture2D backgroundTexture;
        Texture2D levelNotFoundTexture;
        #endregion [Static tile stuff]
        #region Reflection
        planeReflection plane;
        /// <summary>
        /// Set whenever the tiles may sit in new slots; Update then copies the preview textures
        /// onto slots 1 to 3 and clears it.
        /// </summary>
        public bool texturesNeedUpdate = true;
        #endregion [Reflection stuff]
        #region Display Tiles & Sliding Level Preview Logic
        /// <summary>
        /// Five slot positions filled by the constructor, slot i at (512i, 0, -512i);
        /// getDestination turns a slot index into a world position.
        /// </summary>
        List<Vector3> PresetPositions = new List<Vector3>();
        /// <summary>
        /// Starts true so that the tiles built by the constructor slide out to their slots on the
        /// first frames.
        /// </summary>
        public bool Transitioning = true;
        List<Tile_Object> Tiles = new List<Tile_Object>();
        /// <summary>
        /// Set from outside; only its sign counts (negative moves tiles down one slot, positive
        /// up), and Update resets it to 0 once it has been applied.
        /// </summary>
        public int direction = 0;
        public int lastDirection = 0;
        private float travel_distance = 0.0f;
        #endregion [Tile Storage List]
        #endregion [Scene Variables]
        #region Construction/Load/Update
        public LevelSelectScreen()
        {
            plane = new planeReflection(21 * 315, 21 * 315, Vector3.Zero, 0.0f);
            for(int i = 0; i < 5; i++)
            {
                // The slot is added before getDestination is called below, so PresetPositions[0]
                // already exists when i is 0.
                Vector3 p = new Vector3(i * 512, 0, i * -512);
                PresetPositions.Add(p);
                Tile_Object t = new Tile_Object();
                t.isLoading = true;
                // Destination is still its default 0 here, so every tile starts at slot 0's
                // position, (-512, 0, 0), and only then gets slot i as its target; the first
                // transition fans them out from there.
                t.Position = getDestination(t.Destination);
                t.Destination = i;
                Tiles.Add(t);
            }
        }
        /// <summary>
        /// Must run before Draw, which reads the tile models and textures and the plane set up
        /// here.
        /// </summary>
        public void LoadContent(GraphicsDeviceManager graphics, ContentManager content)
        {
            //Load Background with up to 3 layers of slideshow
            if (myBackgroundLayer1 == null) myBackgroundLayer1 = new ScrollingBackground();
            if (myBackgroundLayer2 == null) myBackgroundLayer2 = new ScrollingBackground();
            if (myBackgroundLayer3 == null) myBackgroundLayer3 = new ScrollingBackground();
            myBackgroundLayer1.Load(graphics.GraphicsDevice, Pushy3D.backgroundScrollingTexture);
            myBackgroundLayer2.Load(graphics.GraphicsDevice, Pushy3D.backgroundScrollingTexture2);
            myBackgroundLayer3.Load(graphics.GraphicsDevice, Pushy3D.backgroundScrollingTexture3);
            backgroundTexture = content.Load<Texture2D>("LevelSelectScreen");
            levelNotFoundTexture = content.Load<Texture2D>("Textures\\LevelNotExist");

            plane.Initialize(graphics.GraphicsDevice, content);

            // ContentManager returns its cached Model when the same asset is loaded again, so all
            // five tiles share one tile model and one outline model, with shared effects; Draw
            // therefore sets each effect property per tile just before mesh.Draw.
            foreach (Tile_Object t in Tiles)
            {
                // Every tile shows the not-found texture until Update assigns previews to slots 1
                // to 3.
                t.Texture = levelNotFoundTexture;
                t.Model = content.Load<Model>("Models\\tile");
                t.Outline = content.Load<Model>("Models\\tileOutline");
            }
        }
        /// <summary>
        /// Update the title screen to scroll the background and update tile positions
        /// </summary>
        /// <param name="gameTime">Requires the gameTime for background speed and tile animation</param>
        public void Update(GameTime gameTime, Texture2D preview1, Texture2D preview2, Texture2D preview3)
        {
            // Elapsed time is in milliseconds, so the scroll factors below give 10, 30 and 50
            // units per second.
            float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            myBackgroundLayer1.UpdateX(time * 0.01f);
            myBackgroundLayer2.UpdateX(time * 0.03f);
            myBackgroundLayer3.UpdateX(time * 0.05f);

            if (Transitioning)
            {
                bool fullyFinished = true;
                for (int i = 0; i < Tiles.Count; i++)
                {
                    //Determine destination vector
                    Vector3 destination = this.getDestination(Tiles[i].Destination);

                    float speed = 15.0f;
                    // The blend factor is 15 divided by the remaining distance, clamped to 0..1:
                    // far tiles get a small factor, tiles 15 units away or closer get 1, and at
                    // distance 0 the division gives infinity, which clamps to 1.
                    Vector2 blend = new Vector2(speed / Vector3.Distance(Tiles[i].Position, destination), 0);
                    blend.X = MathHelper.Clamp(blend.X, 0.0f, 1.0f);

                    float scaler = blend.X;

                    float final_speed = 0.02f;
                    // On this path the step shrinks to three quarters of the normal speed.
                    if (Pushy3D.usingMemoryUnit) final_speed = 0.015f;
                    // SmoothStep maps the factor from 50 (far) toward 5 (near). Example: distance
                    // 150 gives factor 0.1, smoothed 0.028, so 50 - 45*0.028 = 48.7; at a 16.7 ms
                    // frame the step is 48.7*16.7*0.02, about 16 units. A tile within 15 units
                    // moves 5*16.7*0.02, about 1.7 units.
                    speed = MathHelper.SmoothStep(50, 5, scaler) * time * final_speed;

                    //Move Tile towards new destination
                    if (Tiles[i].Position.X > destination.X) Tiles[i].Position.X -= speed;
                    // X and Z each step by the whole speed on their own, so a diagonal move
                    // advances both axes equally; Y is never changed.
                    if (Tiles[i].Position.X < destination.X) Tiles[i].Position.X += speed;

                    if (Tiles[i].Position.Z > destination.Z) Tiles[i].Position.Z -= speed;
                    if (Tiles[i].Position.Z < destination.Z) Tiles[i].Position.Z += speed;

                    //Check if that was the final destination
                    if (Vector3.Distance(Tiles[i].Position, destination) > speed)
                    {
                        fullyFinished = false;
                    }
                    else
                    {
                        // Snapping once the tile is within one step of its slot ends the
                        // transition at exactly the slot position instead of hovering around it.
                        Tiles[i].Position = destination;
                    }
                }
                // Only when every tile has snapped does the screen accept the next direction.
                if (fullyFinished)
                {
                    //Done moving
                    Transitioning = false;
                }
            }
            else
            {
                // A direction given during a transition waits here until the slide ends.
                if (direction != 0)
                {
                    //We gotta change destinations to the next level.

                    Transitioning = true;
                    foreach (Tile_Object t in Tiles)
                    {
                        if (direction < 0) t.Destination--;
                        if (direction > 0) t.Destination++;

                        // A tile pushed past slot 4 wraps to slot 0, and one below slot 0 wraps to
                        // slot 4. Its position jumps there at once and its texture resets to
                        // not-found, so it reappears at the far end without sliding across the
                        // carousel.
                        if (t.Destination > 4)
                        {
                            t.Texture = levelNotFoundTexture;
                            t.Destination = 0;
                            t.Position = getDestination(t.Destination);
                        }
                        if (t.Destination < 0)
                        {
                            t.Texture = levelNotFoundTexture;
                            t.Destination = 4;
                            t.Position = getDestination(t.Destination);
                        }
                    }

                    // lastDirection keeps the sign of the move just applied, while direction goes
                    // back to 0 for the next request.
                    lastDirection = direction;
                    direction = 0;
                }
            }

            // After a move, lastDirection stays nonzero while direction is 0, so this sets the
            // flag on every later frame until the two match. It is also set when a direction is
            // given during a transition.
            if (lastDirection != direction)
                texturesNeedUpdate = true;

            if (texturesNeedUpdate)
            {
                foreach (Tile_Object t in Tiles)
                {
                    // Slots 0 and 4 get no preview here, so a tile there keeps the texture it had:
                    // a preview if it came from slot 1 or 3, or not-found if it just wrapped.
                    if (t.Destination == 1) t.Texture = preview1;
                    if (t.Destination == 2) t.Texture = preview2;
                    if (t.Destination == 3) t.Texture = preview3;
                }
                texturesNeedUpdate = false;
            }
        }
        /// <summary>
        /// Determine the world space of a Tile by its preset co-ords
        /// </summary>
        /// <param name="idX">Index of the preset positions for the element</param>
        /// <returns>Vector3 of supplied destination</returns>
        private Vector3 getDestination(int idX)
        {
            // All slots are shifted 512 units left, so slot 0 sits at (-512, 0, 0) and slot 2 at
            // (512, 0, -1024).
            Vector3 slotShift = new Vector3(-512, 0, 0);
            return PresetPositions[idX] + slotShift;
        }
        #endregion
        #region Drawing
        /// <summary>
        /// DraW each portion of the LevelSelectScreen (Here doesn't include Pause Overlays etc.)
        /// </summary>
        /// <param name="gameTime">Used for drawing animation speed etc.</param>
        public void Draw(GameTime gameTime, GraphicsDeviceManager graphics, SpriteBatch spritebatch)
        {
            // The reflection pass runs first, before the back buffer is cleared and drawn;
            // RenderReflection is the callback that draws the tiles with the view the plane
            // supplies.
            plane.DrawReflectionMap(RenderReflection);

            #region Matrices
            // This translation is used as the View for the tiles, not as a world transform.
            Matrix worldMatrix = Matrix.CreateTranslation(new Vector3(0, -105, -210));
            // Only the floor uses this camera, combined with camMatrix below.
            Matrix cam = Matrix.CreateTranslation(new Vector3(0, -3255, -2625)) *
                                    Matrix.CreateRotationX(MathHelper.ToRadians(55));
            #endregion
            #region Background Image
            graphics.GraphicsDevice.Clear(Color.Black);
            spritebatch.Begin();
            if(myBackgroundLayer1!=null) myBackgroundLayer1.Draw(spritebatch, (0.5f) * (float) gameTime.ElapsedGameTime.TotalSeconds); //10
            if(myBackgroundLayer2!=null) myBackgroundLayer2.Draw(spritebatch, (0.5f) * (float)gameTime.ElapsedGameTime.TotalSeconds); //30
            if(myBackgroundLayer3!=null) myBackgroundLayer3.Draw(spritebatch, (0.5f) * (float)gameTime.ElapsedGameTime.TotalSeconds); //50
            spritebatch.End();
            spritebatch.Begin();
            // The level-select picture is stretched over a 1280x720 area on top of the scrolling
            // layers.
            spritebatch.Draw(backgroundTexture, new Rectangle(0,0,1280,720), Color.White);
            spritebatch.End();
            #endregion

            // SpriteBatch.End leaves sprite render states on the device, so depth testing and
            // opaque blending are restored before the 3D tiles are drawn.
            graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            graphics.GraphicsDevice.BlendState = BlendState.Opaque;

            // Tiles are drawn from the last index to the first.
            for (int i = Tiles.Count - 1; i > -1; i--)
            {
                bool skip = false;
                // In this mode, tiles without a texture or showing the stage-missing texture are
                // hidden. When currentSLOT is above maxGameLevel - 2 (for example 9 or more when
                // maxGameLevel is 10), tiles more than 40 units to the right of slot 2 are hidden
                // too.
                if (Pushy3D.CurrentMode == "game_")
                {
                    if (Tiles[i].Texture == null || Tiles[i].Texture == Pushy3D.stageNotExistTexture) { skip = true; }
                    //Stop 'next' not existing tiles (as vocab shows them on the level select screen)
                    if (Pushy3D.currentSLOT > Pushy3D.maxGameLevel - 2 && Tiles[i].Position.X - getDestination(2).X > 40) { skip = true; }
                }
                else
                {
                    // Outside that mode, only tiles with no texture at all are hidden.
                    if (Tiles[i].Texture == null) { skip = true; }
                }

                if (!skip)
                {
                    if (Tiles[i].Model != null)
                    {
                        Matrix[] transforms = new Matrix[Tiles[i].Model.Bones.Count];
                        // The bone transforms place each mesh inside the model before the tile's
                        // own transform is applied.
                        Tiles[i].Model.CopyAbsoluteBoneTransformsTo(transforms);
                        foreach (ModelMesh mesh in Tiles[i].Model.Meshes)
                        {
                            foreach (BasicEffect effect in mesh.Effects)
                            {
                                effect.EnableDefaultLighting();
                                effect.PreferPerPixelLighting = true;

                                effect.AmbientLightColor = Pushy3D.AmbientLighting;
                                // Lights whose flag is off keep the settings from
                                // EnableDefaultLighting.
                                if (Pushy3D.useLight1)
                                {
                                    effect.DirectionalLight0.Direction = Pushy3D.LightDirection0;
                                    effect.DirectionalLight0.DiffuseColor = Pushy3D.LightDiffuse0;
                                }
                                if (Pushy3D.useLight2)
                                {
                                    effect.DirectionalLight1.Direction = Pushy3D.LightDirection1;
                                    effect.DirectionalLight1.DiffuseColor = Pushy3D.LightDiffuse1;
                                }
                                if (Pushy3D.useLight3)
                                {
                                    effect.DirectionalLight2.Direction = Pushy3D.LightDirection2;
                                    effect.DirectionalLight2.DiffuseColor = Pushy3D.LightDiffuse2;
                                }

                                // Because the effect is shared between tiles, this assignment is
                                // what gives each tile its own picture.
                                if (Tiles[i].Texture != null)
                                {
                                    effect.Texture = Tiles[i].Texture;
                                }

                                // The model is rotated about X, then Y, then Z, scaled 50 times
                                // and then moved to the tile's position.
                                effect.World = transforms[mesh.ParentBone.Index] *
                                                Matrix.CreateRotationX(Tiles[i].Rotation.X) *
                                                Matrix.CreateRotationY(Tiles[i].Rotation.Y) *
                                                Matrix.CreateRotationZ(Tiles[i].Rotation.Z) *
                                                Matrix.CreateScale(50) *
                                                Matrix.CreateTranslation(Tiles[i].Position);
                                effect.Projection = Pushy3D.cameraProjectionMatrix;
                                effect.View = worldMatrix;
                            }
                            mesh.Draw();
                        }
                    }
                    if (Tiles[i].Outline != null)
                    {
                        Matrix[] transforms = new Matrix[Tiles[i].Outline.Bones.Count];
                        Tiles[i].Outline.CopyAbsoluteBoneTransformsTo(transforms);
                        foreach (ModelMesh mesh in Tiles[i].Outline.Meshes)
                        {
                            foreach (BasicEffect effect in mesh.Effects)
                            {
                                effect.EnableDefaultLighting();
                                effect.PreferPerPixelLighting = true;

                                effect.AmbientLightColor = Pushy3D.AmbientLighting;
                                if (Pushy3D.useLight1)
                                {
                                    effect.DirectionalLight0.Direction = Pushy3D.LightDirection0;
                                    effect.DirectionalLight0.DiffuseColor = Pushy3D.LightDiffuse0;
                                }
                                if (Pushy3D.useLight2)
                                {
                                    effect.DirectionalLight1.Direction = Pushy3D.LightDirection1;
                                    effect.DirectionalLight1.DiffuseColor = Pushy3D.LightDiffuse1;
                                }
                                if (Pushy3D.useLight3)
                                {
                                    effect.DirectionalLight2.Direction = Pushy3D.LightDirection2;
                                    effect.DirectionalLight2.DiffuseColor = Pushy3D.LightDiffuse2;
                                }

                                // The outline pass sets no texture and tints the outline green.
                                effect.DiffuseColor = Color.Green.ToVector3();

                                effect.World = transforms[mesh.ParentBone.Index] *
                                                Matrix.CreateRotationX(Tiles[i].Rotation.X) *
                                                Matrix.CreateRotationY(Tiles[i].Rotation.Y) *
                                                Matrix.CreateRotationZ(Tiles[i].Rotation.Z) *
                                                Matrix.CreateScale(50) *
                                                Matrix.CreateTranslation(Tiles[i].Position);
                                effect.Projection = Pushy3D.cameraProjectionMatrix;
                                effect.View = worldMatrix;
                            }
                            mesh.Draw();
                        }
                    }
                }
            }

            #region Draw Reflective Floor
            //Draw the Reflective Floor!
            Matrix camMatrix = Matrix.CreateTranslation(0, 40 * 50, 42 * 50) *
                    Matrix.CreateRotationX(MathHelper.ToRadians(-52));
            // The floor is drawn after the tiles, with its own view built from cam and camMatrix.
            plane.Draw(cam * camMatrix, Pushy3D.cameraProjectionMatrix, gameTime);
            #endregion [Draw Reflective Floor]

            #region Draw Debug Text
            if (Pushy3D.CurrentMode == "game_")
            {
                spritebatch.Begin();
                // currentSLOT is zero-based, so slot 0 reads "Stage:001".
                string levelNumbering = string.Format("Stage:{0:000}", Pushy3D.currentSLOT + 1);

                // The black copy, 2 pixels up and left of the white text drawn next, serves as a
                // drop shadow. Both sit 32 pixels inside the title-safe left edge and 64 above its
                // bottom.
                spritebatch.DrawString(Pushy3D.menuFont, levelNumbering,
                    new Vector2(graphics.GraphicsDevice.Viewport.TitleSafeArea.Left + 32,
                                graphics.GraphicsDevice.Viewport.TitleSafeArea.Bottom - 64) - new Vector2(2, 2),
                    Color.Black);
                spritebatch.DrawString(Pushy3D.menuFont, levelNumbering,
                    new Vector2(graphics.GraphicsDevice.Viewport.TitleSafeArea.Left + 32,
                                graphics.GraphicsDevice.Viewport.TitleSafeArea.Bottom - 64),
                    Color.White);
                spritebatch.End();
            }
            #endregion [Draw Debug Text]
        }
        /// <summary>
        /// Draws the scene inverted (Vertically) to represent a reflection
        /// </summary>
        /// <param name="view">Worldview Matrix</param>
        /// <param name="reflectionCamPosition">Vector for the reflective source</param>
        private void RenderReflection(Matrix view, Vector3 reflectionCamPosition)
        {
            // The reflection draws every tile model with none of Draw's skip rules and no
            // outlines. It sets no texture, so each tile uses whatever texture the shared effect
            // last held.
            for (int i = Tiles.Count - 1; i > -1; i--)
            {
                if (Tiles[i].Model != null)
                {
                    Matrix[] transforms = new Matrix[Tiles[i].Model.Bones.Count];
                    Tiles[i].Model.CopyAbsoluteBoneTransformsTo(transforms);
                    foreach (ModelMesh mesh in Tiles[i].Model.Meshes)
                    {
                        foreach (BasicEffect effect in mesh.Effects)
                        {
                            effect.EnableDefaultLighting();
                            effect.PreferPerPixelLighting = true;

                            effect.AmbientLightColor = Pushy3D.AmbientLighting;
                            if (Pushy3D.useLight1)
                            {
                                effect.DirectionalLight0.Direction = Pushy3D.LightDirection0;
                                effect.DirectionalLight0.DiffuseColor = Pushy3D.LightDiffuse0;
                            }
                            if (Pushy3D.useLight2)
                            {
                                effect.DirectionalLight1.Direction = Pushy3D.LightDirection1;
                                effect.DirectionalLight1.DiffuseColor = Pushy3D.LightDiffuse1;
                            }
                            if (Pushy3D.useLight3)
                            {
                                effect.DirectionalLight2.Direction = Pushy3D.LightDirection2;
                                effect.DirectionalLight2.DiffuseColor = Pushy3D.LightDiffuse2;
                            }

                            effect.World = transforms[mesh.ParentBone.Index] *
                                            Matrix.CreateRotationX(Tiles[i].Rotation.X) *
                                            Matrix.CreateRotationY(Tiles[i].Rotation.Y) *
                                            Matrix.CreateRotationZ(Tiles[i].Rotation.Z) *
                                            Matrix.CreateScale(50) *
                                            Matrix.CreateTranslation(Tiles[i].Position);
                            effect.Projection = Pushy3D.cameraProjectionMatrix;
                            //For reflection, we need to change the view vertically
                            effect.View = view;
                        }
                        mesh.Draw();
                    }
                }
            }
        }
        #endregion [Graphics Subroutines]
    }
}
