/*
 * Renders a spider web object through the same two paths as Block. A static model is drawn through
 * BasicEffect lighting from the shared Pushy3D settings, and a skinned model through a custom
 * effect fed with the animation player's bone transforms. remainingTime starts at 2 and is not
 * read by Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using CustomAvatarAnimation;

namespace Pushy3D
{
    public class SpiderWeb : GameObject
    {
        public float remainingTime = 2;

        /// <summary>
        /// Static and shared by every web, and smaller than Block.size of 89.25.
        /// </summary>
        public static float size = 57.75f;

        public SpiderWeb()
        {

        }

        /// <summary>
        /// Unlike Block.Draw, this takes no GameTime because nothing here animates colour. A model
        /// with no animation player uses the first branch, and any animation player selects the
        /// skinned branch.
        /// </summary>
        public void Draw(Matrix viewMatrix, Matrix worldMatrix)
        {
            if (model != null && animationPlayer == null)
            {
                // Calculate the base transformation by combining
                // translation, rotation, and scaling
                Matrix[] boneTransforms = new Matrix[model.Bones.Count];
                // Absolute bone transforms keep each mesh's offset from the model root.
                model.CopyAbsoluteBoneTransformsTo(boneTransforms);

                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.TextureEnabled = Pushy3D.enableTextures;

                        effect.EnableDefaultLighting();
                        effect.PreferPerPixelLighting = true;
                        // Ambient is set on every mesh regardless of the light flags, and the
                        // first light also gets its diffuse colour. Block's static path does
                        // neither of these.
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

                        // Same order as Block, applied left to right: bone offset, X/Y/Z rotations
                        // including offsets, scale, position, then the caller's world matrix.
                        effect.World = boneTransforms[mesh.ParentBone.Index]
                                       * Matrix.CreateRotationX(rotation.X + offsetRotation.X) * Matrix.CreateRotationY(rotation.Y + offsetRotation.Y) * Matrix.CreateRotationZ(rotation.Z + offsetRotation.Z)
                                       * Matrix.CreateScale(scale)
                                       * Matrix.CreateTranslation(position)
                                       * worldMatrix;

                        effect.Projection = Pushy3D.cameraProjectionMatrix;
                        effect.View = viewMatrix;
                    }
                    mesh.Draw();
                }
            }

            if (animationPlayer != null)
            {
                Matrix[] bones = animationPlayer.GetSkinTransforms();

                // Render the skinned mesh.
                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        Matrix world = Matrix.CreateRotationX(rotation.X + offsetRotation.X) * Matrix.CreateRotationY(rotation.Y + offsetRotation.Y) * Matrix.CreateRotationZ(rotation.Z + offsetRotation.Z)
                                       * Matrix.CreateScale(scale)
                                       * Matrix.CreateTranslation(position)
                                       * worldMatrix;

                        // Set our effect matrices.
                        effect.Parameters["World"].SetValue(world);
                        // Only matrices reach the skinned effect. No ambient or light parameters
                        // are set, so the effect keeps whatever lighting values it already holds.
                        effect.Parameters["Bones"].SetValue(bones);
                        effect.Parameters["View"].SetValue(viewMatrix);
                        effect.Parameters["Projection"].SetValue(Pushy3D.cameraProjectionMatrix);
                    }

                    // Draw the mesh.
                    mesh.Draw();
                }
            }
        }
    }
}
