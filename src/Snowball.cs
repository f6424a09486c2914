using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using SkinnedModel;

namespace Pushy3D
{
    /// <summary>
    /// A thrown snowball drawn either as a static model or through a skinned animation player.
    /// </summary>
    public class Snowball : GameObject 
    {
        public int type = -1;

        public float xVel = 0, zVel = 0;

        public int whoThrewMe = -1;

        /// <summary>
        /// Gets and sets the movement speed of the snowball.
        /// </summary>
        public float moveSpeed = 105;
      
        /// <summary>
        /// Basic constructor.
        /// </summary>
        public Snowball()
            : base()
        {

        }

        /// <summary>
        /// Draws the snowball with the given matrices and world matrix.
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
                        // EnableDefaultLighting resets the ambient colour and all three
                        // directional lights, so the scene values must be assigned after it. A
                        // light whose flag is off keeps its default setup.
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

                        // Row-vector order: bone transform, then rotation about X, Y, Z, then
                        // scale, then translation, then the caller's world matrix.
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
                        // No bone transform here; skinning is applied from the Bones parameter
                        // instead.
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

        /// <summary>
        /// Static, so it is shared by every snowball.
        /// </summary>
        public static float size = 57.75f;

    }
}
