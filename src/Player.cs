/*
 * Holds the player's gameplay state and draws the player's model. The public fields (score, lives,
 * timers, level, push, web and ice flags) are plain state for other code to read and change. Draw
 * reads model, animationPlayer, position, rotation, offsetRotation and scale from GameObject and
 * takes one of two paths. A model without an animation player is drawn through BasicEffect, with
 * lighting taken from static fields on Pushy3D. A model with one is drawn through its own effect's
 * World, Bones, View and Projection parameters.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

using CustomAvatarAnimation;

namespace Pushy3D
{
    public class Player : GameObject
    {
        public BoundingBox testBox;

        public float stuckInWebTimer = 0f;
        public bool canPush = false;
        public float pushTimer = 0f;
        
        public Vector3 ambientColor = new Vector3(0.3f, 0.3f, 0.3f);
        public bool pushing = false;
        public bool readyToPush = false;
        public AvatarHelper avatar = new AvatarHelper();
        /// <summary>
        /// Written by the static path of Draw for every effect of every mesh, so afterwards it
        /// holds the matrix computed for the last mesh's last effect.
        /// </summary>
        public Matrix world = Matrix.Identity;

        public int currentLevel = 0;
        public string Name = "";
        public bool isWalking = false;

        public bool SignedIN = false;
        public int Score = 0;
        public int tempScore = 0;
        public int Lives = 3;
        public float RespawnTimer = 0.0f;
        public float SpeedupTimer = 0; // powerup time
        public float Speed = 15.750001f;
        
        public bool onIce = false;

        public float iceSpeed = 0f;

       

        public Player()
        {
        }

        public void Draw(Matrix viewMatrix, Matrix worldMatrix)
        {
            // Only models without an animation player take this path; animated ones are drawn by
            // the skinned branch below instead.
            if (model != null && this.animationPlayer == null)
            {
                // Absolute bone transforms place each mesh relative to the model root, so meshes
                // hung off child bones end up in the right spot.
                Matrix[] transforms = new Matrix[model.Bones.Count];
                model.CopyAbsoluteBoneTransformsTo(transforms);

                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.TextureEnabled = Pushy3D.enableTextures;

                        effect.EnableDefaultLighting();
                        effect.SpecularColor = new Vector3(1, 1, 1);
                        effect.PreferPerPixelLighting = true;
                        effect.AmbientLightColor = Pushy3D.AmbientLighting;

                        // Each directional light is overridden only when its flag is set;
                        // otherwise the direction and colour set by EnableDefaultLighting stay in
                        // place.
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


                        // With XNA's row-vector order this applies the mesh's bone transform
                        // first, then rotation about X, Y and Z, then scale, then the move to the
                        // player's position, and last the caller's worldMatrix. offsetRotation is
                        // added per axis, so it acts as a fixed correction on top of the player's
                        // facing.
                        this.world = transforms[mesh.ParentBone.Index] *
                            Matrix.CreateRotationX(this.rotation.X + this.offsetRotation.X) *
                            Matrix.CreateRotationY(this.rotation.Y + this.offsetRotation.Y) *
                            Matrix.CreateRotationZ(this.rotation.Z + this.offsetRotation.Z) *
                            Matrix.CreateScale(this.scale) *
                            Matrix.CreateTranslation(this.position) * worldMatrix;

                        effect.World = this.world;
                        effect.Projection = Pushy3D.cameraProjectionMatrix;
                        effect.View = viewMatrix;
                    }
                    mesh.Draw();
                }
            }

            // DRAW ANIMATED MODEL

            if (this.animationPlayer != null)
            {
                // One matrix per bone for the current pose. They go to the shader's Bones array,
                // so the model's own bone transforms used by the static path are not applied here.
                Matrix[] transforms = this.animationPlayer.GetSkinTransforms();



                foreach (ModelMesh mesh in model.Meshes)
                {
                    // Effects are set by parameter name, so every effect on the model must expose
                    // World, Bones, View and Projection parameters.
                    foreach (Effect effect in mesh.Effects)
                    {
                        Matrix skinnedWorld;
                        // Same rotation, scale and translation chain as the static path, but with
                        // no per-mesh bone transform in front, since skinning supplies bone
                        // placement.
                        skinnedWorld = Matrix.CreateRotationX(this.rotation.X + this.offsetRotation.X) *
                               Matrix.CreateRotationY(this.rotation.Y + this.offsetRotation.Y) *
                               Matrix.CreateRotationZ(this.rotation.Z + this.offsetRotation.Z) *
                               Matrix.CreateScale(this.scale) *
                               Matrix.CreateTranslation(this.position) * worldMatrix;

                        effect.Parameters["World"].SetValue(skinnedWorld);
                        effect.Parameters["Bones"].SetValue(transforms);




                        effect.Parameters["View"].SetValue(viewMatrix);
                        effect.Parameters["Projection"].SetValue(Pushy3D.cameraProjectionMatrix);
                    }

                    mesh.Draw();
                }
            }
        }
    }
}
