/*
 * Draws a level's main model, an optional second model extras_1, and a skinned animated form of
 * the main model. It uses transform and model fields inherited from GameObject, and lights, camera
 * and effects held in static members of Pushy3D. A static model with no texture maps is drawn
 * through each mesh's BasicEffect with the scene lights. Passing a color or normal map switches to
 * drawing each mesh part through the shared normal-mapping effect. extras_1 is drawn whenever it
 * is set. The two Draw overloads differ in placement: the object's position plus a caller world
 * matrix, or a caller position alone.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pushy3D
{
    /// <summary>
    /// Adds no state of its own. The model, extras_1, animationPlayer, position, rotation,
    /// offsetRotation and scale it reads come from GameObject.
    /// </summary>
    class Level : GameObject
    {
        public Level()
        {
        }

        /// <summary>
        /// Places the model at the inherited position and then applies worldMatrix last, so the
        /// caller can move or turn the level as a whole. extras_1 below does not use worldMatrix.
        /// </summary>
        public void Draw(Matrix viewMatrix, Matrix worldMatrix, GraphicsDevice graphics, Texture2D colorMap, Texture2D normalMap)
        {
            // The static path runs only without an animation player; with one, the skinned block
            // at the end draws the model instead.
            if (model != null && animationPlayer == null)
            {
                // Absolute bone transforms place each mesh relative to the model root. Each mesh
                // uses the entry for its parent bone.
                Matrix[] boneTransforms = new Matrix[model.Bones.Count];
                model.CopyAbsoluteBoneTransformsTo(boneTransforms);

                // BasicEffect is used only when both maps are null. Supplying either map selects
                // the normal-mapping path, which then sets both textures, passing the missing one
                // as null.
                if (colorMap == null && normalMap == null)
                {
                    foreach (ModelMesh mesh in model.Meshes)
                    {
                        // The foreach casts each effect to BasicEffect, so a mesh with any other
                        // effect type throws InvalidCastException here.
                        foreach (BasicEffect effect in mesh.Effects)
                        {
                            // attempt to use textures in model, if there are none or not checked, go with color only
                            effect.TextureEnabled = Pushy3D.enableTextures;
                            // Sets up the three standard directional lights. Each useLight flag
                            // below replaces a light's direction and color only when set;
                            // otherwise that default light stays as it is.
                            effect.EnableDefaultLighting();

                            // Perform per-pixel lighting calculations in the pixel shader.
                            effect.PreferPerPixelLighting = true;
                            effect.AmbientLightColor = Pushy3D.AmbientLighting;

                            effect.SpecularColor = Vector3.One;
                            // This second assignment wins, so the main model is drawn with black
                            // specular, meaning no highlights. extras_1 keeps white.
                            effect.SpecularColor = Color.Black.ToVector3();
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

                            // XNA multiplies row vectors, so these apply left to right: parent
                            // bone, rotation about X, then Y, then Z, then scale, then
                            // translation, then worldMatrix. Because scale comes after rotation, a
                            // non-uniform scale stretches along world axes rather than the model's
                            // own axes.
                            effect.World =
                                boneTransforms[mesh.ParentBone.Index]
                                    * Matrix.CreateRotationX(rotation.X + offsetRotation.X)
                                    * Matrix.CreateRotationY(rotation.Y + offsetRotation.Y)
                                    * Matrix.CreateRotationZ(rotation.Z + offsetRotation.Z)
                                    * Matrix.CreateScale(scale)
                                    * Matrix.CreateTranslation(position)
                                    * worldMatrix;
                            // Projection comes from the shared camera while view is the argument,
                            // so a caller can draw from another viewpoint with the same
                            // projection.
                            effect.Projection = Pushy3D.cameraProjectionMatrix;
                            effect.View = viewMatrix;
                        }
                        // Draws with every effect on the mesh as just set. These settings stay on
                        // the effect objects until they are set again.
                        mesh.Draw();
                    }
                }
                else
                {
                    //This will render the normal-mapping version of the world.
                    Pushy3D.Effect_NormalMapping.CurrentTechnique = Pushy3D.Effect_NormalMapping.Techniques["NormalMapping"];

                    // Passes form the outer loop, so each pass draws every part of every mesh
                    // before the next pass starts.
                    foreach (EffectPass pass in Pushy3D.Effect_NormalMapping.CurrentTechnique.Passes)
                    {
                        //For each mesh in the world model.
                        foreach (ModelMesh mesh in model.Meshes)
                        {
                            //Get the mesh parts in the mesh.
                            foreach (ModelMeshPart part in mesh.MeshParts)
                            {
                                //Calculate the Combined World matrix for the model mesh.
                                Matrix matWorld = boneTransforms[mesh.ParentBone.Index]
                                    * Matrix.CreateRotationX(rotation.X + offsetRotation.X)
                                    * Matrix.CreateRotationY(rotation.Y + offsetRotation.Y)
                                    * Matrix.CreateRotationZ(rotation.Z + offsetRotation.Z)
                                    * Matrix.CreateScale(scale)
                                    * Matrix.CreateTranslation(position)
                                    * worldMatrix;

                                //Camera position as the eye vector.
                                Vector4 vecEye = new Vector4(Pushy3D.cameraPosition.X,
                                    Pushy3D.cameraPosition.Y, Pushy3D.cameraPosition.Z, 0);

                                //Calculate the Light Direction Vector.
                                Vector4 vecLightDir = new Vector4(0.5f, 1.0f, 0, 1);

                                //Send the combined world, view, and projection
                                //matrix to the effect.
                                Pushy3D.Effect_NormalMapping.Parameters["matWorldViewProj"].SetValue(matWorld * viewMatrix * Pushy3D.cameraProjectionMatrix);

                                //Send Shader Variables that might have 
                                //changed between each set of vertices.
                                Pushy3D.Effect_NormalMapping.Parameters["matWorld"].SetValue(matWorld);

                                Pushy3D.Effect_NormalMapping.Parameters["vecEye"].SetValue(vecEye);
                                // The light vector is the fixed one built above, so this path
                                // ignores the useLight flags and light directions that the
                                // BasicEffect path uses.
                                Pushy3D.Effect_NormalMapping.Parameters["vecLightDir"].SetValue(vecLightDir);

                                //Set the textures to their corresponding textures.
                                Pushy3D.Effect_NormalMapping.Parameters["ColorMap"].SetValue(colorMap);
                                // Both textures are set again for every part, even though they do
                                // not change inside these loops.
                                Pushy3D.Effect_NormalMapping.Parameters["NormalMap"].SetValue(normalMap);

                                Pushy3D.Effect_NormalMapping.Parameters["A"].SetValue(0.5f);

                                //Set the vertices to draw.
                                pass.Apply();
                                // Apply, just above, has already sent the parameters to the
                                // device. A parameter changed after it has no effect on this draw
                                // unless Apply is called again.
                                graphics.SetVertexBuffer(part.VertexBuffer);
                                // The draw below uses VertexOffset as the base vertex, and
                                // StartIndex and PrimitiveCount to cover only this part's
                                // triangles within the part's buffers.
                                graphics.Indices = part.IndexBuffer;

                                //Draw the set of vertices.
                                graphics.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList,
                                    part.VertexOffset, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                            }
                        }
                    }
                }
            }
            // This does not depend on the branches above. extras_1 is drawn whenever it is set,
            // with or without an animation player, and before the skinned model.
            if (extras_1 != null)
            {
                // Uses its own bone array, because extras_1 has its own bone hierarchy separate
                // from model.
                Matrix[] boneTransforms = new Matrix[extras_1.Bones.Count];
                extras_1.CopyAbsoluteBoneTransformsTo(boneTransforms);

                foreach (ModelMesh mesh in extras_1.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        // TextureEnabled is not set here, so extras_1 keeps whatever texture
                        // setting its effects already hold.
                        effect.EnableDefaultLighting();

                        // Perform per-pixel lighting calculations in the pixel shader.
                        effect.PreferPerPixelLighting = true;
                        effect.AmbientLightColor = Pushy3D.AmbientLighting;

                        effect.SpecularColor = Vector3.One;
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

                        // Same chain as the main model but without worldMatrix, so extras_1 sits
                        // at the object's position whatever world matrix the caller passes.
                        effect.World =
                            boneTransforms[mesh.ParentBone.Index]
                                * Matrix.CreateRotationX(rotation.X + offsetRotation.X)
                                * Matrix.CreateRotationY(rotation.Y + offsetRotation.Y)
                                * Matrix.CreateRotationZ(rotation.Z + offsetRotation.Z)
                                * Matrix.CreateScale(scale)
                                * Matrix.CreateTranslation(position);
                        effect.Projection = Pushy3D.cameraProjectionMatrix;
                        effect.View = viewMatrix;
                    }
                    mesh.Draw();
                }
            }

            // Reads model.Meshes with no null check; if animationPlayer is set while model is
            // null, this throws NullReferenceException.
            if (animationPlayer != null)
            {
                // GetSkinTransforms supplies the bone matrices for the skinning shader, so no
                // absolute bone copy is made here and the world matrix below has no bone term.
                Matrix[] boneTransforms = animationPlayer.GetSkinTransforms();

                foreach (ModelMesh mesh in model.Meshes)
                {
                    // Parameters are looked up by name, so every effect on the model must expose
                    // World, Bones, View and Projection. A missing name makes the indexer return
                    // null and SetValue then throws.
                    foreach (Effect effect in mesh.Effects)
                    {
                        Matrix matWorld = Matrix.CreateRotationX(rotation.X + offsetRotation.X) * Matrix.CreateRotationY(rotation.Y + offsetRotation.Y) * Matrix.CreateRotationZ(rotation.Z + offsetRotation.Z) * Matrix.CreateScale(scale) * Matrix.CreateTranslation(position) * worldMatrix;

                        effect.Parameters["World"].SetValue(matWorld);
                        effect.Parameters["Bones"].SetValue(boneTransforms);
                        // View comes from Pushy3D.cameraViewMatrix, not from the viewMatrix
                        // argument, so the skinned model always follows the shared camera.
                        effect.Parameters["View"].SetValue(Pushy3D.cameraViewMatrix);
                        effect.Parameters["Projection"].SetValue(Pushy3D.cameraProjectionMatrix);
                    }
                    mesh.Draw();
                }
            }
        }

        /// <summary>
        /// The position parameter hides the inherited field, so every translation here uses the
        /// caller's value. Rotation, offsetRotation and scale still come from the object, and the
        /// trailing Identity factor leaves each product unchanged.
        /// </summary>
        public void Draw(Matrix viewMatrix, Vector3 position, GraphicsDevice graphics, Texture2D colorMap, Texture2D normalMap)
        {
            // Same choice as the other overload: static drawing only when there is no animation
            // player.
            if (model != null && animationPlayer == null)
            {
                Matrix[] boneTransforms = new Matrix[model.Bones.Count];
                model.CopyAbsoluteBoneTransformsTo(boneTransforms);

                // Both maps null selects BasicEffect; either map selects the normal-mapping path
                // below.
                if (colorMap == null && normalMap == null)
                {
                    foreach (ModelMesh mesh in model.Meshes)
                    {
                        foreach (BasicEffect effect in mesh.Effects)
                        {
                            // attempt to use textures in model, if there are none or not checked, go with color only
                            effect.TextureEnabled = Pushy3D.enableTextures;
                            // This overload never sets SpecularColor, so each effect keeps
                            // whatever value it already holds, including one left by the other
                            // overload.
                            effect.EnableDefaultLighting();

                            // Perform per-pixel lighting calculations in the pixel shader.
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

                            // Same left-to-right order as the first overload, with the caller's
                            // position as the translation.
                            effect.World =
                                boneTransforms[mesh.ParentBone.Index]
                                    * Matrix.CreateRotationX(rotation.X + offsetRotation.X)
                                    * Matrix.CreateRotationY(rotation.Y + offsetRotation.Y)
                                    * Matrix.CreateRotationZ(rotation.Z + offsetRotation.Z)
                                    * Matrix.CreateScale(scale)
                                    * Matrix.CreateTranslation(position)
                                    * Matrix.Identity;
                            effect.Projection = Pushy3D.cameraProjectionMatrix;
                            effect.View = viewMatrix;
                        }
                        mesh.Draw();
                    }
                }
                else
                {
                    //This will render the normal-mapping version of the world.
                    Pushy3D.Effect_NormalMapping.CurrentTechnique = Pushy3D.Effect_NormalMapping.Techniques["NormalMapping"];

                    // As in the other overload, each pass draws every mesh part before the next
                    // pass.
                    foreach (EffectPass pass in Pushy3D.Effect_NormalMapping.CurrentTechnique.Passes)
                    {
                        //For each mesh in the world model.
                        foreach (ModelMesh mesh in model.Meshes)
                        {
                            //Get the mesh parts in the mesh.
                            foreach (ModelMeshPart part in mesh.MeshParts)
                            {
                                //Calculate the Combined World matrix for the model mesh.
                                Matrix matWorld = boneTransforms[mesh.ParentBone.Index]
                                    * Matrix.CreateRotationX(rotation.X + offsetRotation.X)
                                    * Matrix.CreateRotationY(rotation.Y + offsetRotation.Y)
                                    * Matrix.CreateRotationZ(rotation.Z + offsetRotation.Z)
                                    * Matrix.CreateScale(scale)
                                    * Matrix.CreateTranslation(position)
                                    * Matrix.Identity;

                                //Camera position as the eye vector.
                                Vector4 vecEye = new Vector4(Pushy3D.cameraPosition.X,
                                    Pushy3D.cameraPosition.Y, Pushy3D.cameraPosition.Z, 0);

                                //Calculate the Light Direction Vector.
                                Vector4 vecLightDir = new Vector4(0.5f, 1.0f, 0, 1);

                                //Send the combined world, view, and projection
                                //matrix to the effect.
                                Pushy3D.Effect_NormalMapping.Parameters["matWorldViewProj"].SetValue(matWorld * viewMatrix * Pushy3D.cameraProjectionMatrix);

                                //Send Shader Variables that might have 
                                //changed between each set of vertices.
                                Pushy3D.Effect_NormalMapping.Parameters["matWorld"].SetValue(matWorld);

                                Pushy3D.Effect_NormalMapping.Parameters["vecEye"].SetValue(vecEye);
                                // The fixed light vector is used here too, independent of the
                                // Pushy3D light settings.
                                Pushy3D.Effect_NormalMapping.Parameters["vecLightDir"].SetValue(vecLightDir);

                                //Set the textures to their corresponding textures.
                                Pushy3D.Effect_NormalMapping.Parameters["ColorMap"].SetValue(colorMap);
                                Pushy3D.Effect_NormalMapping.Parameters["NormalMap"].SetValue(normalMap);

                                Pushy3D.Effect_NormalMapping.Parameters["A"].SetValue(0.5f);

                                //Set the vertices to draw.
                                pass.Apply();
                                // Buffers come from each part, so parts that share buffers simply
                                // set them again.
                                graphics.SetVertexBuffer(part.VertexBuffer);
                                graphics.Indices = part.IndexBuffer;

                                //Draw the set of vertices.
                                graphics.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList,
                                    part.VertexOffset, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                            }
                        }
                    }
                }
            }
            // extras_1 is drawn whenever it is set, before any skinned model.
            if (extras_1 != null)
            {
                Matrix[] boneTransforms = new Matrix[extras_1.Bones.Count];
                extras_1.CopyAbsoluteBoneTransformsTo(boneTransforms);

                foreach (ModelMesh mesh in extras_1.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        // As in the first overload, the default rig is set first so the useLight
                        // flags below replace only the lights they enable.
                        effect.EnableDefaultLighting();

                        // Perform per-pixel lighting calculations in the pixel shader.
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

                        // Translation is Vector3.Zero, so in this overload extras_1 is rotated and
                        // scaled like the model but stays at the origin instead of moving to the
                        // position argument.
                        effect.World =
                            boneTransforms[mesh.ParentBone.Index]
                                * Matrix.CreateRotationX(rotation.X + offsetRotation.X)
                                * Matrix.CreateRotationY(rotation.Y + offsetRotation.Y)
                                * Matrix.CreateRotationZ(rotation.Z + offsetRotation.Z)
                                * Matrix.CreateScale(scale)
                                * Matrix.CreateTranslation(Vector3.Zero);
                        effect.Projection = Pushy3D.cameraProjectionMatrix;
                        effect.View = viewMatrix;
                    }
                    mesh.Draw();
                }
            }

            if (animationPlayer != null)
            {
                // Skinned drawing as in the first overload, except that the world matrix uses the
                // caller's position.
                Matrix[] boneTransforms = animationPlayer.GetSkinTransforms();

                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        Matrix matWorld = Matrix.CreateRotationX(rotation.X + offsetRotation.X) * Matrix.CreateRotationY(rotation.Y + offsetRotation.Y) * Matrix.CreateRotationZ(rotation.Z + offsetRotation.Z) * Matrix.CreateScale(scale) * Matrix.CreateTranslation(position) * Matrix.Identity;

                        effect.Parameters["World"].SetValue(matWorld);
                        effect.Parameters["Bones"].SetValue(boneTransforms);
                        // Still uses the shared camera view rather than the viewMatrix argument.
                        effect.Parameters["View"].SetValue(Pushy3D.cameraViewMatrix);
                        effect.Parameters["Projection"].SetValue(Pushy3D.cameraProjectionMatrix);
                    }
                    mesh.Draw();
                }
            }
        }
    }
}
