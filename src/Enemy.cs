/*
 * Extends GameObject with per-enemy state (type, movement direction, point value, speed and
 * several timers) and draws the enemy. Draw has two render paths. One draws a static model through
 * BasicEffect using its absolute bone transforms. The other draws a skinned model whose bone
 * matrices come from the animation player and are passed to a custom effect by parameter name.
 * Both paths build the world matrix from rotation, offset rotation, scale, position and the
 * caller's world matrix, and both read the projection and ambient light from Pushy3D statics.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

namespace Pushy3D
{
    //builds on the Game Object class - adds information specific to an Enemt
    public class Enemy : GameObject
    {
        public enum enemyType
        {
            snake,
            snowman,
            spider,
            jackInTheBox
        };
        /// <summary>
        /// Within this class it is read only by the switch in Draw, which turns it into a scale.
        /// </summary>
        public enemyType myType = enemyType.snake;
        public int xDir = 0; //what direction (x) the enemy is moving in
        public int zDir = 0; //what direction (z) the enemy is moving in
        public int value = 100; //the score (in points) that this enemy is worth
        public float Speed = 10.5f; //how fast the enemy moves
        public float timeSinceLastThrow = 0;
        public float timeTillLayWeb = 1.0f;
        public float layingWebTimer = 0f;
        public float timeTillAttack = 1.0f;//for melee enemies attacking such as maggots
        public float myTimeLength = 1.0f;
        public bool attacking = false;

        public void Draw(Matrix viewMatrix, Matrix worldMatrix)
        {

            // A model with an animation player skips this path and is drawn by the skinned path
            // below; a null model draws nothing here.
            if (model != null && animationPlayer == null) //snake and jackinthebox
            {
                // Absolute bone transforms place each mesh relative to the model root, so meshes
                // attached to child bones land in the right spot.
                Matrix[] modelTransform = new Matrix[model.Bones.Count];
                model.CopyAbsoluteBoneTransformsTo(modelTransform);
                //this draws the model
                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.EnableDefaultLighting();
                        effect.PreferPerPixelLighting = true;
                        effect.SpecularColor = new Vector3(1, 1, 1);
                        effect.AmbientLightColor = Pushy3D.AmbientLighting;
                        // XNA multiplies row vectors, so the leftmost matrix applies first: bone,
                        // then rotation about X, Y and Z, then scale, then translation to
                        // position, then the caller's worldMatrix.
                        effect.World = modelTransform[mesh.ParentBone.Index] * Matrix.CreateRotationX(rotation.X + offsetRotation.X)
                                                           * Matrix.CreateRotationY(rotation.Y + offsetRotation.Y)
                                                           * Matrix.CreateRotationZ(rotation.Z + offsetRotation.Z)
                                                           * Matrix.CreateScale(scale)
                                                           * Matrix.CreateTranslation(position)
                                                           * worldMatrix;
                        effect.Projection = Pushy3D.cameraProjectionMatrix;
                        effect.View = viewMatrix;
                    }
                    mesh.Draw();
                }
            }

            // The static path above has already run, so the scale set here reaches it only on the
            // next Draw call, while the skinned path below uses it at once. Example: with
            // GameObject's default scale of 1, a first call draws a static snake at 1 and every
            // later call at 42.
            switch (myType)
            {
                case enemyType.jackInTheBox:
                    scale = 105f;
                    break;
                case enemyType.snowman:
                    scale = 131.25f;
                    break;
                case enemyType.spider:
                    scale = 21f;
                    break;
                case enemyType.snake:
                    scale = 42f;
                    break;

            }

            //snowman
            if (animationPlayer != null)
            {
                // Skin transforms already carry each bone's pose, so the world matrix below has no
                // bone term; this path needs model to be set whenever animationPlayer is.
                Matrix[] bones = animationPlayer.GetSkinTransforms();
                // Render the skinned mesh.
                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        Matrix world = Matrix.CreateRotationX(rotation.X + offsetRotation.X)
                                                          * Matrix.CreateRotationY(rotation.Y + offsetRotation.Y)
                                                          * Matrix.CreateRotationZ(rotation.Z + offsetRotation.Z)
                                                          * Matrix.CreateScale(scale)
                                                          * Matrix.CreateTranslation(position)
                                                          * worldMatrix;
                        effect.Parameters["World"].SetValue(world);
                        effect.Parameters["Bones"].SetValue(bones);
                        effect.Parameters["View"].SetValue(viewMatrix);
                        effect.Parameters["Projection"].SetValue(Pushy3D.cameraProjectionMatrix);
                        // Only the X component of the ambient light vector is sent, as a single
                        // float.
                        effect.Parameters["AmbientColor"].SetValue(Pushy3D.AmbientLighting.X);
                    }

                    mesh.Draw();
                }
            }


        }
    }
}
