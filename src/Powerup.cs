using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using SkinnedModel;
namespace Pushy3D
{
    /// <summary>
    /// A pickup drawn either as a static model or through a skinned animation player.
    /// </summary>
    public class Powerup : GameObject
    {
        // Enums
        public enum powerup_type
        {
            /// <summary>
            /// None is 0, the default for the field below. Later members take 1, 2, and so on, so
            /// inserting one shifts the values of those after it.
            /// </summary>
            None = 0,
            Lightning,
            Cherry,
            Banana,
            Grape,
            Lollypop,
            Burger
        }

        // Attributes
        public powerup_type pType = powerup_type.None;

        public float lifeTime = 0;

        public Powerup() 
        {
        }

        /// <summary>
        /// Draws the powerup model, using the given effects.
        /// If you change the method signature, make sure you
        /// make changes to GameScreen.Draw() as well.
        /// </summary>
        /// <param name="viewMatrix"></param>
        /// <param name="worldMatrix"></param>
        public void Draw(Matrix viewMatrix, Matrix worldMatrix)
        {
            // Static path: runs only when there is no animation player; the skinned path below
            // covers the other case.
            if (model != null && animationPlayer == null)
            {
                // Look up the absolute bone transforms for this model.
                Matrix[] boneTransforms = new Matrix[model.Bones.Count];
                // Absolute transforms place nested meshes relative to the model root rather than
                // their parent bone.
                model.CopyAbsoluteBoneTransformsTo(boneTransforms);

                // Draw the model. A model can have multiple meshes, so loop.
                foreach (ModelMesh mesh in model.Meshes)
                {
                    // This is where the mesh orientation is set, as well 
                    // as our camera and projection.
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.TextureEnabled = Pushy3D.enableTextures;
                        effect.EnableDefaultLighting();
                        // Set after EnableDefaultLighting, which would otherwise overwrite it, so
                        // highlights are full white.
                        effect.SpecularColor = Vector3.One;
                        effect.PreferPerPixelLighting = true;

                        // EnableDefaultLighting resets the ambient colour and the three lights, so
                        // scene values are assigned after it. A light whose flag is off keeps its
                        // default.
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

                        // Row-vector order: bone transform, rotation X, Y, Z, scale, translation,
                        // then the caller's world matrix.
                        effect.World = boneTransforms[mesh.ParentBone.Index] *
                                     Matrix.CreateRotationX(rotation.X + offsetRotation.X) *
                                     Matrix.CreateRotationY(rotation.Y + offsetRotation.Y) *
                                     Matrix.CreateRotationZ(rotation.Z + offsetRotation.Z) *
                                     Matrix.CreateScale(scale) *
                                     Matrix.CreateTranslation(position) * worldMatrix;

                        effect.Projection = Pushy3D.cameraProjectionMatrix;
                        effect.View = viewMatrix;
                    }
                    mesh.Draw();
                }
            }

            // For animated models, the bones are abstracted away.
            if (animationPlayer != null)
            {
                // Determine how the model is animated.
                Matrix[] bones = animationPlayer.GetSkinTransforms();

                // Draw the model. A model can have multiple meshes, so loop.
                foreach (ModelMesh mesh in model.Meshes)
                {
                    // This is where the mesh orientation is set, as well 
                    // as our camera and projection.
                    foreach (Effect effect in mesh.Effects)
                    {
                        // No bone transform here; skinning comes from the Bones parameter.
                        Matrix world = Matrix.CreateRotationX(rotation.X + offsetRotation.X) *
                                     Matrix.CreateRotationY(rotation.Y + offsetRotation.Y) *
                                     Matrix.CreateRotationZ(rotation.Z + offsetRotation.Z) *
                                     Matrix.CreateScale(scale) *
                                     Matrix.CreateTranslation(position) * worldMatrix;

                        // Some parameters are slightly different for skinned effects.
                        effect.Parameters["World"].SetValue(world);
                        // The skinned effect must declare parameters with exactly these names.
                        effect.Parameters["Bones"].SetValue(bones);
                        effect.Parameters["View"].SetValue(viewMatrix);
                        effect.Parameters["Projection"].SetValue(Pushy3D.cameraProjectionMatrix);
                    }

                    // Draw the mesh, using the effects set above.
                    mesh.Draw();
                }
            }
        }
    }    
}
