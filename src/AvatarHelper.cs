/*
 * Drives one player's gamer avatar. It loads that gamer's avatar, or a random one, on demand, then
 * picks which animation plays each frame from game and controller state, and keeps that
 * animation's bone transforms for drawing. Update is the per-frame entry point: while no renderer
 * exists it only tries to load one. Once a renderer exists, Update refreshes the renderer's world
 * state, advances the current clip and, when a clip ends, returns to a random idle. LoadContent
 * must run before Update, since Update indexes the animation arrays it fills. currentType is the
 * state that Update, PlayRandomIdle and PlayOtherAnimation share, and Draw shows whatever
 * transforms Update last stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Pushy3D
{
    public class AvatarHelper
    {
        /// <summary>
        /// Index into Pushy3D.players for the player this avatar follows; UpdateAvatarMovement
        /// reads it for position, rotation, color and push flags, separately from the PlayerIndex
        /// passed to Update.
        /// </summary>
        public int idx = 0;
        /// <summary>
        /// Random number generator.
        /// </summary>
        Random random = new Random();

        public AvatarRenderer avatarRenderer;
        public AvatarDescription avatarDescription;

        /// <summary>
        /// Slots 0-3 hold the built-in presets cast from 0-3 and are indexed directly by
        /// AnimationType Idle1-Idle4.
        /// </summary>
        public AvatarAnimation[] idleAnimations = new AvatarAnimation[4];
        public AvatarAnimation celebrateAnimation;

        /// <summary>
        /// LoadContent fills these in the order Walk, Jump, Kick, Punch, Faint, NewPush,
        /// StuckInWeb, so slot i matches AnimationType value i + 4.
        /// </summary>
        public CustomAvatarAnimation.CustomAvatarAnimationPlayer[] customAnimations =
            new CustomAvatarAnimation.CustomAvatarAnimationPlayer[7];

        public AvatarExpression customExpression = new AvatarExpression();
        /// <summary>
        /// Stays null until the first Update that runs with a renderer; Draw skips drawing while it
        /// is null.
        /// </summary>
        public IList<Matrix> currentBoneTransforms;
        public AnimationType currentType;

        // Enums
        public enum AnimationType
        {
            /// <summary>
            /// Values 0-3 double as idleAnimations indices, and 4-10 map onto customAnimations by
            /// subtracting 4; Celebrate has its own field, so reordering these values breaks both
            /// mappings.
            /// </summary>
            Idle1,
            Idle2,
            Idle3,
            Idle4,
            Walk,
            Jump,
            Kick,
            Punch,
            Faint,
            Push,
            StuckInWeb,
            Celebrate
        }
        
        /// <summary>
        /// Loads graphics content.
        /// </summary>
        public void LoadContent(ContentManager Content)
        {
            // The order of these loads must match the enum offset used by Update and
            // PlayOtherAnimation.
            CustomAvatarAnimation.CustomAvatarAnimationData data = Content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("Models\\AvatarAnimations\\Walk");
            customAnimations[0] = new CustomAvatarAnimation.CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes);

            data = Content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("Models\\AvatarAnimations\\Jump");
            customAnimations[1] = new CustomAvatarAnimation.CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes);

            data = Content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("Models\\AvatarAnimations\\Kick");
            customAnimations[2] = new CustomAvatarAnimation.CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes);

            data = Content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("Models\\AvatarAnimations\\Punch");
            customAnimations[3] = new CustomAvatarAnimation.CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes);

            data = Content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("Models\\AvatarAnimations\\Faint");
            customAnimations[4] = new CustomAvatarAnimation.CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes);

            data = Content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("Models\\AvatarAnimations\\NewPush");
            customAnimations[5] = new CustomAvatarAnimation.CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes);

            data = Content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("Models\\AvatarAnimations\\StuckInWeb");
            customAnimations[6] = new CustomAvatarAnimation.CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes);
            
            // Load the avatar animations.
            for (int i = 0; i < idleAnimations.Length; i++)
            {
                // Casting 0-3 to AvatarAnimationPreset picks the first four values of that enum.
                idleAnimations[i] = new AvatarAnimation((AvatarAnimationPreset)i);
            }

            // Load the celebrate animation.
            celebrateAnimation = new AvatarAnimation(AvatarAnimationPreset.Celebrate);

            // Start a random idle animation.
            PlayRandomIdle();
        }

        /// <summary>
        /// Updates the avatar animation.
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(GameTime gameTime, PlayerIndex playerINDEX, bool hasSpeedUP)
        {
            // With no renderer yet, or after UnloadAvatar, this frame only tries to load one, and
            // animation waits for a later call.
            if (avatarRenderer == null)
            {
                LoadAvatar(gameTime, playerINDEX);
            }
            else
            {
                UpdateAvatarMovement(gameTime, playerINDEX);

                bool idleConditionReady = false;

                // Idle state
                if (currentType == AnimationType.Idle1 ||
                    currentType == AnimationType.Idle2 ||
                    currentType == AnimationType.Idle3 ||
                    currentType == AnimationType.Idle4)
                {
                    // Idle presets update without looping, so reaching Length can signal a switch
                    // to a new random idle.
                    idleAnimations[(int)currentType].Update(gameTime.ElapsedGameTime, false);
                    currentBoneTransforms = idleAnimations[(int)currentType].BoneTransforms;

                    if (idleAnimations[(int)currentType].CurrentPosition == idleAnimations[(int)currentType].Length)
                    {
                        idleConditionReady = true;
                    }
                }
                else if (currentType == AnimationType.Celebrate)
                {
                    // Celebrate loops, so it never sets idleConditionReady and keeps playing until
                    // something else changes currentType.
                    celebrateAnimation.Update(gameTime.ElapsedGameTime, true);
                    currentBoneTransforms = celebrateAnimation.BoneTransforms;
                }
                // Walk state
                else if (currentType == AnimationType.Walk)
                {
                    // The walk advances by elapsed time plus elapsed times this factor: a 16 ms
                    // frame moves the clip 32 ms normally and 48 ms with a speed-up.
                    long extraTimeFactor = (hasSpeedUP) ? (2) : (1);

                    customAnimations[0].Update(gameTime.ElapsedGameTime + new TimeSpan(gameTime.ElapsedGameTime.Ticks * extraTimeFactor), true);
                    currentBoneTransforms = customAnimations[0].BoneTransforms;
                }
                else
                {
                    TimeSpan skippedTime = TimeSpan.Zero;
                    // Jump through StuckInWeb (5-10) map to slots 1-6; for example, Push (9) uses
                    // slot 5.
                    int customIndex = (int)currentType - 4;

                    if (currentType == AnimationType.StuckInWeb)
                    {
                        // StuckInWeb drops 55% of the frame time, so a 16 ms frame (160000 ticks)
                        // advances the clip by 72000 ticks, 7.2 ms.
                        skippedTime = new TimeSpan((long)(gameTime.ElapsedGameTime.Ticks * 0.55f));
                    }

                    // Play the animation
                    customAnimations[customIndex].Update(gameTime.ElapsedGameTime - skippedTime, false);
                    currentBoneTransforms = customAnimations[customIndex].BoneTransforms;

                    // A non-looping clip stops at Length; rewinding it here lets the clip start
                    // from zero the next time it plays.
                    if (customAnimations[customIndex].CurrentPosition == customAnimations[customIndex].Length)
                    {
                        customAnimations[customIndex].CurrentPosition = TimeSpan.Zero;
                        idleConditionReady = true;
                    }
                }

                if (idleConditionReady)
                {
                    int index = 0;
                    // Maps this avatar to players[0] when its PlayerIndex is the first controlling
                    // player, and to players[1] otherwise.
                    if (playerINDEX != Pushy3D.controllingPlayer[0]) index = 1;

                    // When any non-walking clip ends while that player is pushing, the push is
                    // marked ready.
                    if (Pushy3D.players[index].pushing == true)
                    {
                        Pushy3D.players[index].readyToPush = true;
                    }

                    PlayRandomIdle();
                }
            }
        }

        private void UpdateAvatarMovement(GameTime gameTime, PlayerIndex playerINDEX)
        {
            Matrix newWorldMatrix = Matrix.Identity;

            // Reads the left stick of the PlayerIndex given to Update, not the player at idx.
            Vector2 direction = Pushy3D.gamePadState[(int)playerINDEX].ThumbSticks.Left;

            Vector3 newForward = newWorldMatrix.Forward;

            Vector3 move = Vector3.Zero;

            // Avatar walking stuff
            if (direction.Length() > 0.5f &&
                Pushy3D.currentGameState == Pushy3D.GameState.Playing &&
                currentType != AnimationType.Push &&
                currentType != AnimationType.Faint &&
                currentType != AnimationType.StuckInWeb && 
                !Pushy3D.showingTutorial && 
                Pushy3D.objectsSTATE == Pushy3D.objectTransitionState.finished)
            {
                // Walking starts only when all of these hold: the stick is pushed past half way,
                // play is running, no push, faint or web clip is playing, no tutorial is showing,
                // and object transitions are finished.
                direction.Normalize();

                newForward.X = direction.X;
                newForward.Y = 0;
                newForward.Z = -direction.Y;

                newForward = Vector3.Transform(newForward, Matrix.CreateRotationY(Pushy3D.cameraRotation.Y));
                newForward.Normalize();
                move = newForward * ((float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.0009f);

                // Setting Walk is what makes Update advance the walk clip.
                currentType = AnimationType.Walk;
            }
            else
            {
                // Letting go of the stick cuts off only a walk; other clips keep running to their
                // end.
                if (currentType == AnimationType.Walk)
                {
                    PlayRandomIdle();
                }
            }

            // Avatar pushing stuff
            if (currentType != AnimationType.Push &&
                Pushy3D.players[idx].pushing &&
                Pushy3D.players[idx].canPush)
            {
                // Slot 5 is the push clip; PlayOtherAnimation rewinds it, and the currentType
                // check keeps a held push from restarting it every frame.
                PlayOtherAnimation(5);
                currentType = AnimationType.Push;
            }

            newWorldMatrix.Forward = newForward;

            newWorldMatrix.Right = Vector3.Cross(newWorldMatrix.Forward, Vector3.Up);
            newWorldMatrix.Right = Vector3.Normalize(newWorldMatrix.Right);

            newWorldMatrix.Up = Vector3.Cross(newWorldMatrix.Right, newWorldMatrix.Forward);
            newWorldMatrix.Up = Vector3.Normalize(newWorldMatrix.Up);

            newWorldMatrix.Translation += move;

            if (avatarRenderer != null)
            {
                // XNA multiplies row vectors left to right, so the model is rotated about X, then
                // Y, then Z, scaled by 315 and then moved to the player's position.
                Matrix worldMatrix = Matrix.CreateRotationX(Pushy3D.players[idx].rotation.X) *
                     Matrix.CreateRotationY(Pushy3D.players[idx].rotation.Y) *
                     Matrix.CreateRotationZ(Pushy3D.players[idx].rotation.Z) *
                     Matrix.CreateScale(315f) *
                     Matrix.CreateTranslation(Pushy3D.players[idx].position);

                avatarRenderer.World = worldMatrix;
                // Draw overwrites this view with the one it receives.
                avatarRenderer.View = Pushy3D.cameraViewMatrix;
                avatarRenderer.AmbientLightColor = Pushy3D.players[idx].ambientColor;
            }
        }

        /// <summary>
        /// Draws the avatar mesh.
        /// If you change the method signature, make sure you
        /// make changes to GameScreen.Draw() as well.
        /// </summary>
        /// <param name="proj"></param>
        /// <param name="view"></param>
        public void Draw(Matrix proj, Matrix view)
        {     
            // If we have an avatar renderer, draw it.
            if (avatarRenderer != null && currentBoneTransforms != null)
            {
                // Projection and view are set just before drawing, so the caller's matrices
                // replace those set while loading or in Update.
                avatarRenderer.Projection = proj;
                avatarRenderer.View = view;
                avatarRenderer.Draw(currentBoneTransforms, customExpression);
            }
        }

        /// <summary>
        /// Starts a random idle animation from its beginning.
        /// </summary>
        public void PlayRandomIdle()
        {
            // random.Next(3) returns 0, 1 or 2, so this picks Idle1, Idle2 or Idle3.
            currentType = (AnimationType)random.Next(3);

            // Start at the beginning of the animation.
            idleAnimations[(int)currentType].CurrentPosition = TimeSpan.Zero;
        }

        /// <summary>
        /// Plays another avatar animation.
        /// </summary>
        /// <param name="animationIndex"></param>
        public void PlayOtherAnimation(int animationIndex)
        {
            // Valid indices are 0-6, the customAnimations slots.
            if (animationIndex < 0 || animationIndex >= customAnimations.Length)
                throw new ArgumentOutOfRangeException("animationIndex");

            customAnimations[animationIndex].CurrentPosition = TimeSpan.Zero;

            // Adds the enum offset back, so index 5 gives Push (9) and index 0 gives Walk (4).
            currentType = (AnimationType)(animationIndex+4);
        }
        
        /// <summary>
        /// Loads an avatar using the XNA Gamer Services library.
        /// </summary>
        private void LoadAvatar(GameTime gameTime, PlayerIndex playerINDEX)
        {
            // Runs every frame while no renderer exists. When no gamer is signed in at that index,
            // it waits until more than three seconds of game time have passed, then falls back to
            // a random avatar.
            if (!TryToLoadUserAvatar(playerINDEX))
            {
                if (gameTime.TotalGameTime.TotalSeconds > 3)
                {
                    LoadRandomAvatar();
                }
            }
        }

        /// <summary>
        /// Tries to load the avatar of the gamer signed in at the given index.
        /// </summary>
        /// <returns></returns>
        private bool TryToLoadUserAvatar(PlayerIndex playerINDEX)
        {
            // Disposes any previous renderer first, so a call while an avatar exists replaces it.
            UnloadAvatar();
            if (Gamer.SignedInGamers[playerINDEX] != null)
            {
                avatarDescription = Gamer.SignedInGamers[playerINDEX].Avatar;

                // An invalid description gets a random avatar instead; either way the method
                // returns true because a gamer is signed in.
                if (avatarDescription.IsValid)
                {
                    avatarRenderer = new AvatarRenderer(avatarDescription);
                    avatarRenderer.Projection = Pushy3D.cameraProjectionMatrix;
                }
                else
                {
                    LoadRandomAvatar();
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks a random avatar appearance combination.
        /// </summary>
        private void LoadRandomAvatar()
        {
            UnloadAvatar();

            // Each call creates a new random appearance, so every fallback load can look
            // different.
            avatarDescription = AvatarDescription.CreateRandom();

            avatarRenderer = new AvatarRenderer(avatarDescription);
            avatarRenderer.Projection = Pushy3D.cameraProjectionMatrix;
        }

        /// <summary>
        /// Frees all the resources used by the current avatar.
        /// </summary>
        public void UnloadAvatar()
        {
            if (avatarRenderer != null)
            {
                avatarRenderer.Dispose();
                // Clearing the field sends the next Update back into LoadAvatar.
                avatarRenderer = null;
            }
        }
    }
}
