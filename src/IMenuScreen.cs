/*
 * Shows a menu of 3D tile models laid out on a diagonal, with three scrolling background layers, a
 * full-screen background image and a planar reflection of the tiles. Setting `direction` while the
 * tiles are idle moves every tile's destination by one 512-unit slot. Update then eases each tile
 * toward its destination until all of them have arrived. LoadContent must run before Update or
 * Draw, because it creates the shared background layers and loads the models. Draw first renders
 * the reflection pass through RenderReflection, then the backgrounds, then the tiles and outlines,
 * and finally the reflective plane.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace Pushy3D
{
    /// <summary>
    /// Replaces the old menu screen with a menu of 3D tiles that slide into place.
    /// </summary>
    class IMenuScreen
    {
        /// <summary>
        /// These layers are static, so every IMenuScreen shares them. A layer is created only once,
        /// on the first LoadContent, and later calls reload its texture.
        /// </summary>
        public static ScrollingBackground myBackgroundLayer1;
        public static ScrollingBackground myBackgroundLayer2;
        public static ScrollingBackground myBackgroundLayer3;

        public string TextureName;
        public Texture2D backgroundTexture;
        /// <summary>
        /// The constructor replaces this list with the caller's list, so the caller and this screen
        /// work on the same Menu_Object instances.
        /// </summary>
        private List<Menu_Object> Tiles = new List<Menu_Object>();
        /// <summary>
        /// Starts true so that the first Update runs the transition pass. Tiles built by the
        /// constructor already sit on their destinations, so that pass snaps them in place and
        /// clears the flag right away.
        /// </summary>
        public bool Transitioning = true;

        private planeReflection plane;

        /// <summary>
        /// Read only while no transition is running. Any negative value shifts the tiles one slot
        /// one way and any positive value shifts them the other way. The size of the value is
        /// ignored, and Update resets it to 0 after using it.
        /// </summary>
        public int direction = 0; 

        public IMenuScreen(List<Menu_Object> tiles,string backgroundTexture)
        {
            TextureName = backgroundTexture;
            plane = new planeReflection(6615,6615,Vector3.Zero, 0f);
            this.Tiles = tiles;
            for (int i = 0; i < Tiles.Count; i++)
            {
                // Tile i sits at (i*512, 0, -i*512 - 512). For example, tile 0 is at (0,0,-512)
                // and tile 2 is at (1024,0,-1536), so each tile is one step further along the X/-Z
                // diagonal.
                Vector3 placement = new Vector3(i * 512, 0, i * -512);
                Vector3 offset = new Vector3(0, 0, -512);
                Tiles[i].Destination = placement + offset;
                Tiles[i].Position = placement + offset;
            }
        }

        public void LoadContent(GraphicsDeviceManager graphics, ContentManager content)
        {
            if (myBackgroundLayer1 == null) myBackgroundLayer1 = new ScrollingBackground();
            if (myBackgroundLayer2 == null) myBackgroundLayer2 = new ScrollingBackground();
            if (myBackgroundLayer3 == null) myBackgroundLayer3 = new ScrollingBackground();
            myBackgroundLayer1.Load(graphics.GraphicsDevice, Pushy3D.backgroundScrollingTexture);
            myBackgroundLayer2.Load(graphics.GraphicsDevice, Pushy3D.backgroundScrollingTexture2);
            myBackgroundLayer3.Load(graphics.GraphicsDevice, Pushy3D.backgroundScrollingTexture3);

            backgroundTexture = content.Load<Texture2D>(TextureName);
            plane.Initialize(graphics.GraphicsDevice, content);

            foreach (Menu_Object m in Tiles)
            {
                // A ContentManager returns its cached instance when the same asset name is loaded
                // again, so all tiles share one Model and one set of effects. Draw therefore
                // rewrites the effect settings for each tile before drawing it.
                m.Model = content.Load<Model>("Models\\tile");
                m.Outline = content.Load<Model>("Models\\tileOutline");
            }
        }

        public void Update(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // The three multipliers scroll the layers at different speeds, which gives a parallax
            // effect.
            myBackgroundLayer1.UpdateX(elapsedTime * 0.01f);
            myBackgroundLayer2.UpdateX(elapsedTime * 0.03f);
            myBackgroundLayer3.UpdateX(elapsedTime * 0.05f);

            if (Transitioning)
            {
                bool done = true;
                for (int i = 0; i < Tiles.Count; i++)
                {
                    Vector3 destination = Tiles[i].Destination;
                    float distance = 50;
                    // The blend factor is 50 divided by the remaining distance, clamped to [0,1].
                    // It stays near 0 while a tile is far away and reaches 1 within 50 units. At
                    // distance 0 the float division gives infinity, which the clamp turns into 1.
                    Vector2 blend = new Vector2(distance/Vector3.Distance(Tiles[i].Position, destination),0);
                    blend.X = MathHelper.Clamp(blend.X, 0f, 1f);

                    float scaler = blend.X;

                    // SmoothStep eases the speed from 50 down to 5 as the blend factor rises.
                    // Example: at distance 500 the factor is 0.1, the smoothstep weight is 0.028
                    // and the speed is about 48.7. With a 16 ms frame that gives a step of
                    // 48.7*16*0.05, about 39 units.
                    distance = MathHelper.SmoothStep(50f,5f, scaler) * elapsedTime * 0.05f;
                    // X and Z each move by the full step on their own, so a diagonal move advances
                    // on both axes at once. Y is never moved.
                    if (Tiles[i].Position.X > destination.X) Tiles[i].Position.X -= distance;
                    if (Tiles[i].Position.X < destination.X) Tiles[i].Position.X += distance;
                    if (Tiles[i].Position.Z > destination.Z) Tiles[i].Position.Z -= distance;
                    if (Tiles[i].Position.Z < destination.Z) Tiles[i].Position.Z += distance;
                    // When the tile is within one step of its target it is snapped onto the
                    // destination, so it does not overshoot back and forth. The transition ends
                    // only after every tile has snapped in the same Update.
                    if (Vector3.Distance(Tiles[i].Position,destination) > distance)
                    {
                        done = false;
                    }
                    else
                    {
                        Tiles[i].Position = destination;
                    }
                }
                if (done)
                {
                    Transitioning = false;
                }
            }
            else
            {
                // A shift requested during a transition is held in `direction` and applied once
                // the current slide finishes.
                if (direction != 0)
                {
                    foreach (Menu_Object o in Tiles)
                    {
                        if (direction < 0)
                        {
                            // Each request moves every destination by (-512, 0, +512) or (+512, 0,
                            // -512), exactly one layout slot. The whole row slides until the
                            // neighbouring tile is in the spot the other tile held.
                            o.Destination.X -= 512;
                            o.Destination.Z += 512;
                        }
                        if (direction > 0)
                        {
                            o.Destination.X += 512;
                            o.Destination.Z -= 512;
                        }
                    }
                    Transitioning = true;
                    direction = 0;
                }
            }
        }

        public void Draw(GameTime gameTime, GraphicsDeviceManager graphics, SpriteBatch spritebatch)
        {
            // The reflection pass runs before the back buffer is cleared, and RenderReflection is
            // passed in as the callback that draws the tiles with the view matrix it is given.
            plane.DrawReflectionMap(RenderReflection);
            Matrix world = Matrix.CreateTranslation(new Vector3(0f, -105.0f, -210f));
            // `cam` is used only for the plane's view at the end of Draw. The tiles use `world` as
            // their view matrix.
            Matrix cam = Matrix.CreateTranslation(new Vector3(0f, -3255, -2625)) * Matrix.CreateRotationX(MathHelper.ToRadians(54));

            graphics.GraphicsDevice.Clear(Color.Black);

            #region We Draw the scrolling background now
            spritebatch.Begin();
            if (myBackgroundLayer1 != null)
                myBackgroundLayer1.Draw(spritebatch, 0.5f * (float)gameTime.ElapsedGameTime.TotalSeconds);

            if (myBackgroundLayer2 != null)
                myBackgroundLayer2.Draw(spritebatch, 0.5f * (float)gameTime.ElapsedGameTime.TotalSeconds);

            if (myBackgroundLayer3 != null)
                myBackgroundLayer3.Draw(spritebatch, 0.5f * (float)gameTime.ElapsedGameTime.TotalSeconds);
            spritebatch.End();
            #endregion

            spritebatch.Begin();
            spritebatch.Draw(backgroundTexture, new Rectangle(0, 0, 1280, 720), Color.White);
            spritebatch.End();

            // SpriteBatch.End leaves depth testing off and alpha blending on. Both are restored
            // here, or the 3D tiles would draw without depth sorting.
            graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            graphics.GraphicsDevice.BlendState = BlendState.Opaque;

            // Now let's draw the 3D from tip to tail

            for (int i = Tiles.Count - 1; i > -1; i--)
            {
                if (Tiles[i].Model != null)
                {
                    // Tiles are drawn from the last index to the first.
                    Matrix[] modelTransforms = new Matrix[Tiles[i].Model.Bones.Count];
                    Tiles[i].Model.CopyAbsoluteBoneTransformsTo(modelTransforms);
                    foreach (ModelMesh mesh in Tiles[i].Model.Meshes)
                    {
                        foreach (BasicEffect effect in mesh.Effects)
                        {
                            effect.EnableDefaultLighting();
                            effect.PreferPerPixelLighting = true;
                            effect.AmbientLightColor = Color.Gray.ToVector3();
                            effect.DiffuseColor = Color.DarkGray.ToVector3();
                            effect.EmissiveColor = Color.Black.ToVector3();
                            effect.SpecularColor = Color.Black.ToVector3();
                            effect.SpecularPower = 0f;
                            // Effect settings persist between draws on the shared model. If a tile
                            // has no Texture, the texture assigned last stays in use.
                            if (Tiles[i].Texture != null)
                            {
                                effect.Texture = Tiles[i].Texture;
                            }

                            // XNA uses row vectors, so these transforms apply from left to right:
                            // bone transform, then the X, Y and Z rotations, then a uniform scale
                            // of 50, then the move to the tile's Position.
                            effect.World = modelTransforms[mesh.ParentBone.Index] *
                            Matrix.CreateRotationX(Tiles[i].Rotation.X) *
                            Matrix.CreateRotationY(Tiles[i].Rotation.Y) *
                            Matrix.CreateRotationZ(Tiles[i].Rotation.Z) *
                            Matrix.CreateScale(50) *
                            Matrix.CreateTranslation(Tiles[i].Position);
                            effect.Projection = Pushy3D.cameraProjectionMatrix;
                            // The view here is a fixed translation and not a look-at camera. The
                            // projection comes from the game's shared camera.
                            effect.View = world;

                        }
                        mesh.Draw();
                    }
                }
                if (Tiles[i].Outline != null)
                {
                    Matrix[] modelTransforms = new Matrix[Tiles[i].Outline.Bones.Count];
                    Tiles[i].Outline.CopyAbsoluteBoneTransformsTo(modelTransforms);
                    foreach (ModelMesh mesh in Tiles[i].Outline.Meshes)
                    {

                        foreach (BasicEffect effect in mesh.Effects)
                        {
                            effect.EnableDefaultLighting();
                            effect.PreferPerPixelLighting = true;
                            effect.AmbientLightColor = Color.Gray.ToVector3();
                            effect.DiffuseColor = Color.DarkGray.ToVector3();
                            effect.EmissiveColor = Color.Black.ToVector3();
                            effect.SpecularColor = Color.White.ToVector3();
                            effect.SpecularPower = 25f;
                            // EnableDefaultLighting resets all three directional lights on every
                            // call. Each light is then replaced by the game's light only when its
                            // flag is set, and otherwise keeps the default rig.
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
                            // This assignment overrides the DarkGray diffuse set above, so
                            // outlines are drawn in brown with white specular highlights.
                            effect.DiffuseColor = Color.SaddleBrown.ToVector3();

                            effect.World = modelTransforms[mesh.ParentBone.Index] *
                            Matrix.CreateRotationX(Tiles[i].Rotation.X) *
                            Matrix.CreateRotationY(Tiles[i].Rotation.Y) *
                            Matrix.CreateRotationZ(Tiles[i].Rotation.Z) *
                            Matrix.CreateScale(50) *
                            Matrix.CreateTranslation(Tiles[i].Position);
                            effect.Projection = Pushy3D.cameraProjectionMatrix;

                            effect.View = world;
                        }
                        mesh.Draw();
                    }
                }
            }



            Matrix camMatrix = Matrix.CreateTranslation(new Vector3(0,2000,2100)) * Matrix.CreateRotationX(MathHelper.ToRadians(-52));
            // The plane's view is cam times camMatrix: two translate-then-tilt steps, one of 54
            // degrees and one of -52 degrees about X.
            plane.Draw(cam * camMatrix, Pushy3D.cameraProjectionMatrix, gameTime);
        }

        public void ResetMenuPositions()
        {
            // Puts every tile back on its constructor slot, with Position equal to Destination, so
            // nothing slides. Transitioning and direction are not changed.
            for (int i = 0; i < Tiles.Count; i++)
            {
                Vector3 placement = new Vector3(i * 512, 0, i * -512);
                Vector3 offset = new Vector3(0, 0, -512);
                Tiles[i].Destination = placement + offset;
                Tiles[i].Position = placement + offset;
            }
        }

        private void RenderReflection(Matrix view, Vector3 reflectionCamPosition)
        {
            
            // Called by the plane with the reflection view. Only tile bodies are drawn here, not
            // outlines. Diffuse, specular and texture are not set in this pass, so the values last
            // written to the shared effects carry over.
            for (int i = Tiles.Count - 1; i > -1; i--)
            {
                if (Tiles[i].Model != null)
                {
                    Matrix[] modelTransforms = new Matrix[Tiles[i].Model.Bones.Count];
                    Tiles[i].Model.CopyAbsoluteBoneTransformsTo(modelTransforms);
                    foreach (ModelMesh mesh in Tiles[i].Model.Meshes)
                    {

                        foreach (BasicEffect effect in mesh.Effects)
                        {
                            effect.EnableDefaultLighting();
                            effect.PreferPerPixelLighting = true;
                            // Ambient light here comes from the game's global setting, while the
                            // main pass uses a fixed gray.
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


                            effect.World = modelTransforms[mesh.ParentBone.Index] *
                            Matrix.CreateRotationX(Tiles[i].Rotation.X) *
                            Matrix.CreateRotationY(Tiles[i].Rotation.Y) *
                            Matrix.CreateRotationZ(Tiles[i].Rotation.Z) *
                            Matrix.CreateScale(50) *
                            Matrix.CreateTranslation(Tiles[i].Position);
                            effect.Projection = Pushy3D.cameraProjectionMatrix;

                            effect.View = view;

                        }
                        mesh.Draw();
                    }

                }


            }
        }
    }
}
