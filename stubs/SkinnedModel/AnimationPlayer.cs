// Replacement for the SkinnedModel library the game used (not served): plays an AnimationClip on
// a skeleton and gives the skin transforms the skinned effect's Bones parameter takes.
using System;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    public class AnimationPlayer
    {
        SkinningData skinningData;
        AnimationClip currentClip;
        TimeSpan currentTime;

        Matrix[] boneTransforms;
        Matrix[] worldTransforms;
        Matrix[] skinTransforms;

        public AnimationPlayer(SkinningData skinningData)
        {
            this.skinningData = skinningData;
            int bones = skinningData.BindPose.Count;
            boneTransforms = new Matrix[bones];
            worldTransforms = new Matrix[bones];
            skinTransforms = new Matrix[bones];
            Update(TimeSpan.Zero, false, Matrix.Identity);
        }

        public void StartClip(AnimationClip clip)
        {
            currentClip = clip;
            Update(TimeSpan.Zero, false, Matrix.Identity);
        }

        /// <summary>
        /// Moves to a time in the clip (added to the current time when relativeToCurrentTime),
        /// looping past its end, and poses the skeleton there under rootTransform.
        /// </summary>
        public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform)
        {
            if (relativeToCurrentTime)
                time += currentTime;
            if (currentClip != null && currentClip.Duration > TimeSpan.Zero)
                time = TimeSpan.FromTicks(time.Ticks % currentClip.Duration.Ticks);
            currentTime = time;

            // Each bone takes its last keyframe at or before the time, else its bind pose.
            skinningData.BindPose.CopyTo(boneTransforms, 0);
            if (currentClip != null)
            {
                foreach (Keyframe keyframe in currentClip.Keyframes)
                {
                    if (keyframe.Time > time)
                        break;
                    boneTransforms[keyframe.Bone] = keyframe.Transform;
                }
            }

            for (int bone = 0; bone < boneTransforms.Length; bone++)
            {
                int parent = skinningData.SkeletonHierarchy[bone];
                worldTransforms[bone] = boneTransforms[bone] * (parent < 0 ? rootTransform : worldTransforms[parent]);
                skinTransforms[bone] = skinningData.InverseBindPose[bone] * worldTransforms[bone];
            }
        }

        public Matrix[] GetSkinTransforms()
        {
            return skinTransforms;
        }
    }
}
