// Replacement for the custom avatar animation library the game used (not served): animation data
// loaded by the content manager (written by stubs/ContentPipeline/AvatarAnimations.cs) and a
// player that turns its keyframes into one transform per avatar bone.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// The transform of one bone from Time on.
    /// </summary>
    public class Keyframe
    {
        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;

        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }
    }

    public class CustomAvatarAnimationData
    {
        public string Name;
        public TimeSpan Length;
        /// <summary>
        /// Sorted by Time.
        /// </summary>
        public List<Keyframe> Keyframes;

        public CustomAvatarAnimationData(string name, TimeSpan length, List<Keyframe> keyframes)
        {
            Name = name;
            Length = length;
            Keyframes = keyframes;
        }
    }

    public class CustomAvatarAnimationDataReader : ContentTypeReader<CustomAvatarAnimationData>
    {
        protected override CustomAvatarAnimationData Read(ContentReader input, CustomAvatarAnimationData existingInstance)
        {
            string name = input.ReadString();
            TimeSpan length = new TimeSpan(input.ReadInt64());
            int count = input.ReadInt32();
            List<Keyframe> keyframes = new List<Keyframe>(count);
            for (int i = 0; i < count; i++)
                keyframes.Add(new Keyframe(input.ReadInt32(), new TimeSpan(input.ReadInt64()), input.ReadMatrix()));
            return new CustomAvatarAnimationData(name, length, keyframes);
        }
    }

    /// <summary>
    /// Plays a custom animation: each bone holds the transform of its last keyframe at or before
    /// CurrentPosition (identity before its first one).
    /// </summary>
    public class CustomAvatarAnimationPlayer
    {
        TimeSpan length;
        IList<Keyframe> keyframes;
        TimeSpan currentPosition;
        Matrix[] boneTransforms = new Matrix[AvatarRenderer.BoneCount];
        ReadOnlyCollection<Matrix> readOnlyBoneTransforms;

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, IList<Keyframe> keyframes)
        {
            this.length = length;
            this.keyframes = keyframes;
            readOnlyBoneTransforms = new ReadOnlyCollection<Matrix>(boneTransforms);
            CurrentPosition = TimeSpan.Zero;
        }

        public TimeSpan Length
        {
            get { return length; }
        }

        public IList<Matrix> BoneTransforms
        {
            get { return readOnlyBoneTransforms; }
        }

        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set
            {
                currentPosition = value;
                for (int i = 0; i < boneTransforms.Length; i++)
                    boneTransforms[i] = Matrix.Identity;
                foreach (Keyframe keyframe in keyframes)
                {
                    if (keyframe.Time > currentPosition)
                        break;
                    boneTransforms[keyframe.Bone] = keyframe.Transform;
                }
            }
        }

        /// <summary>
        /// Moves the position on. Looping wraps past Length; otherwise the position stops at
        /// Length exactly.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = currentPosition + elapsedAnimationTime;
            if (position >= length)
            {
                if (loop && length > TimeSpan.Zero)
                    position = new TimeSpan(position.Ticks % length.Ticks);
                else
                    position = length;
            }
            CurrentPosition = position;
        }
    }
}
