// Replacement for the SkinnedModel library the game used (not served): the skeleton and animation
// clips of a skinned model, which the pipeline's SkinnedModelProcessor puts in Model.Tag, and the
// reader that loads them.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SkinnedModel
{
    public class SkinningData
    {
        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }

        /// <summary>
        /// Each bone's transform relative to its parent when the mesh was bound.
        /// </summary>
        public List<Matrix> BindPose { get; private set; }

        /// <summary>
        /// Takes a vertex from model space into its bone's space in the bind pose.
        /// </summary>
        public List<Matrix> InverseBindPose { get; private set; }

        /// <summary>
        /// Parent index of each bone (-1 for the root); parents come before their children.
        /// </summary>
        public List<int> SkeletonHierarchy { get; private set; }

        public SkinningData(Dictionary<string, AnimationClip> animationClips, List<Matrix> bindPose,
            List<Matrix> inverseBindPose, List<int> skeletonHierarchy)
        {
            AnimationClips = animationClips;
            BindPose = bindPose;
            InverseBindPose = inverseBindPose;
            SkeletonHierarchy = skeletonHierarchy;
        }
    }

    public class AnimationClip
    {
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// Keyframes of all bones, sorted by time.
        /// </summary>
        public List<Keyframe> Keyframes { get; private set; }

        public AnimationClip(TimeSpan duration, List<Keyframe> keyframes)
        {
            Duration = duration;
            Keyframes = keyframes;
        }
    }

    public class Keyframe
    {
        public int Bone { get; private set; }
        public TimeSpan Time { get; private set; }

        /// <summary>
        /// The bone's transform relative to its parent from this time on.
        /// </summary>
        public Matrix Transform { get; private set; }

        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }
    }

    /// <summary>
    /// Reads what the pipeline's SkinningDataWriter writes: the clips (name, duration, keyframes),
    /// then per bone its bind pose, inverse bind pose and parent.
    /// </summary>
    public class SkinningDataReader : ContentTypeReader<SkinningData>
    {
        protected override SkinningData Read(ContentReader input, SkinningData existingInstance)
        {
            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
            int clipCount = input.ReadInt32();
            for (int i = 0; i < clipCount; i++)
            {
                string name = input.ReadString();
                TimeSpan duration = new TimeSpan(input.ReadInt64());
                List<Keyframe> keyframes = new List<Keyframe>();
                int keyframeCount = input.ReadInt32();
                for (int k = 0; k < keyframeCount; k++)
                    keyframes.Add(new Keyframe(input.ReadInt32(), new TimeSpan(input.ReadInt64()), input.ReadMatrix()));
                clips.Add(name, new AnimationClip(duration, keyframes));
            }
            List<Matrix> bindPose = new List<Matrix>();
            List<Matrix> inverseBindPose = new List<Matrix>();
            List<int> skeletonHierarchy = new List<int>();
            int boneCount = input.ReadInt32();
            for (int i = 0; i < boneCount; i++)
            {
                bindPose.Add(input.ReadMatrix());
                inverseBindPose.Add(input.ReadMatrix());
                skeletonHierarchy.Add(input.ReadInt32());
            }
            return new SkinningData(clips, bindPose, inverseBindPose, skeletonHierarchy);
        }
    }
}
