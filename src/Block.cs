/*
 * Renders a pushable game block, either as a static model whose meshes use BasicEffect lighting
 * from the shared Pushy3D light settings, or as a skinned model whose custom effect gets its bones
 * from the animation player. The public fields hold per-block state such as velocity, behaviour
 * flags, a push multiplier and a pusher index, which other code reads and writes. Draw itself
 * reads only the transform, the lighting statics and the countdown. While a countdown is running,
 * the block pulses red.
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
    public class Block : GameObject
    {
        //motion
        public float xVel = 0f;
        public float zVel = 0f;
        /// <summary>
        /// Draw treats any value above -1 as an active countdown and pulses the block red, so the
        /// default of -1 leaves normal lighting.
        /// </summary>
        public float timeTillExplode = -1;

        /// <summary>
        /// Static, so one value is shared by every block. SpiderWeb keeps its own smaller 57.75.
        /// </summary>
        public static float size = 89.25f;

        public bool bombable = false;
        public bool moveable = false;
        public bool breakable = false;
        public int type = -1;
        public bool justPushed = false;

        public int multiplier = 1;
        public int whoPushedMe = -1;

        public bool isBomb = false;
        public bool isCoin = false;
        public bool isSpecial = false;
        public bool isSpecialCoin = false;
        public bool isSpikeBlock = false;

        public float moveSpeed = 78.75f;

        public Block()
        {

        }

        /// <summary>
        /// Picks a path from the inherited model and animationPlayer. A model with no animation
        /// player takes the BasicEffect branch, and any non-null animation player takes the skinned
        /// branch instead. Both paths apply the caller's viewMatrix and worldMatrix, and both take
        /// projection from Pushy3D.cameraProjectionMatrix.
        /// </summary>
        public void Draw(Matrix viewMatrix, Matrix worldMatrix, GameTime gameTime)
        {
            if (model != null && animationPlayer == null)
            {
                // Calculate the base transformation by combining
                // translation, rotation, and scaling
                Matrix[] boneTransforms = new Matrix[model.Bones.Count];
                // Absolute transforms place each mesh relative to the model root, so a mesh hung
                // on a child bone keeps its offset inside the block.
                model.CopyAbsoluteBoneTransformsTo(boneTransforms);

                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.TextureEnabled = Pushy3D.enableTextures;

                        // EnableDefaultLighting runs again every frame. Each enabled light flag
                        // then overrides only the values it names and leaves the rest of the
                        // default rig in place.
                        effect.EnableDefaultLighting();
                        effect.PreferPerPixelLighting = true;
                        
                        if (Pushy3D.useLight1){
                            // The first flag sets the key light's direction and the ambient colour
                            // but keeps the default diffuse colour, unlike the other two lights.
                            effect.DirectionalLight0.Direction = Pushy3D.LightDirection0;
                            effect.AmbientLightColor = Pushy3D.AmbientLighting;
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

                        // XNA uses row vectors, so the product applies left to right: the mesh's
                        // bone offset, then rotations about X, Y and Z (each base plus offset),
                        // then scale, then the block's position, and last the caller's world
                        // matrix.
                        effect.World = boneTransforms[mesh.ParentBone.Index]
                                       * Matrix.CreateRotationX(rotation.X + offsetRotation.X) * Matrix.CreateRotationY(rotation.Y + offsetRotation.Y) * Matrix.CreateRotationZ(rotation.Z + offsetRotation.Z)
                                       * Matrix.CreateScale(scale)
                                       * Matrix.CreateTranslation(position)
                                       * worldMatrix;

                        effect.Projection = Pushy3D.cameraProjectionMatrix;
                        effect.View = viewMatrix;

                        // This runs after the light setup, so it replaces the ambient colour set
                        // by the first light flag.
                        if (timeTillExplode > -1)
                        {
                            double seconds = gameTime.TotalGameTime.TotalSeconds;
                            // Sin lies in [-1, 1], so adding 1 gives [0, 2] and halving gives a
                            // pulse in [0, 1]. Red then swings between 0 and 3, with one cycle
                            // about every 1.05 s at 6 radians per second. Where the sine is 0, the
                            // pulse is 0.5 and red is 1.5.
                            float sinResult = (float)Math.Sin(seconds * 6) + 1;

                            float pulse = sinResult * 0.5f;
                            float red = 3 * (pulse);

                            effect.AmbientLightColor = new Vector3(red, 0, 0);
                        }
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
                        // Same order as the static path but with no bone offset, because per-bone
                        // placement arrives through the Bones skin transforms.
                        Matrix world = Matrix.CreateRotationX(rotation.X + offsetRotation.X) * Matrix.CreateRotationY(rotation.Y + offsetRotation.Y) * Matrix.CreateRotationZ(rotation.Z + offsetRotation.Z)
                                       * Matrix.CreateScale(scale)
                                       * Matrix.CreateTranslation(position)
                                       * worldMatrix;

                        // Set our effect matrices.
                        effect.Parameters["World"].SetValue(world);
                        effect.Parameters["Bones"].SetValue(bones);
                        effect.Parameters["View"].SetValue(viewMatrix);
                        effect.Parameters["Projection"].SetValue(Pushy3D.cameraProjectionMatrix);

                        // The shader's AmbientColor receives only the X component of the shared
                        // ambient vector. Only two light slots are set, so useLight3 has no effect
                        // on skinned blocks.
                        effect.Parameters["AmbientColor"].SetValue(Pushy3D.AmbientLighting.X);

                        if (Pushy3D.useLight1)
                        {
                            effect.Parameters["Light1Direction"].SetValue(Pushy3D.LightDirection0);
                            effect.Parameters["Light1Color"].SetValue(Pushy3D.LightDiffuse0);
                        }
                        if (Pushy3D.useLight2)
                        {
                            effect.Parameters["Light2Direction"].SetValue(Pushy3D.LightDirection1);
                            effect.Parameters["Light2Color"].SetValue(Pushy3D.LightDiffuse1);
                        }
                    }

                    // Draw the mesh.
                    mesh.Draw();
                }
            }
        }
    }
}
