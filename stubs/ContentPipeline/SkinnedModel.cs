// Stand-in for the skinned model content the game's SkinnedModel library came with (not served):
// an importer for a small text model (boxes skinned to a skeleton, with keyframed clips), a model
// processor that puts the skeleton and clips in Model.Tag and gives the meshes Effects/SkinnedModel,
// and the writer for that data (read by SkinnedModel.SkinningDataReader in the game).
//
// A .skin file, one item a line ('#' starts a comment; lengths in model units, angles in degrees):
//   bone NAME PARENT X Y Z                         bind pose: offset from PARENT ('-' for the root)
//   box BONE MINX MINY MINZ MAXX MAXY MAXZ          a box in bind-pose model space, skinned to BONE
//   clip NAME SECONDS                               starts a looping clip
//   key BONE SECONDS X Y Z YAW ROLL                 the bone's transform relative to its parent
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace Pushy3D.ContentPipeline
{
    [ContentImporter(".skin", DisplayName = "Skinned Boxes - Pushy3D", DefaultProcessor = "SkinnedModelProcessor")]
    public class SkinnedBoxImporter : ContentImporter<NodeContent>
    {
        public override NodeContent Import(string filename, ContentImporterContext context)
        {
            NodeContent root = new NodeContent { Name = Path.GetFileNameWithoutExtension(filename), Identity = new ContentIdentity(filename) };
            Dictionary<string, BoneContent> bones = new Dictionary<string, BoneContent>();
            MeshBuilder builder = MeshBuilder.StartMesh(root.Name);
            int normalChannel = builder.CreateVertexChannel<Vector3>(VertexChannelNames.Normal());
            int weightsChannel = builder.CreateVertexChannel<BoneWeightCollection>(VertexChannelNames.Weights());
            List<Tuple<string, Vector3, Vector3>> boxes = new List<Tuple<string, Vector3, Vector3>>();
            AnimationContent clip = null;
            foreach (string line in File.ReadAllLines(filename))
            {
                string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0 || w[0].StartsWith("#"))
                    continue;
                float[] n = new float[w.Length];
                for (int i = 2; i < w.Length; i++)
                    float.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out n[i]);
                if (w[0] == "bone")
                {
                    BoneContent bone = new BoneContent { Name = w[1], Transform = Matrix.CreateTranslation(n[3], n[4], n[5]) };
                    (w[2] == "-" ? root : bones[w[2]]).Children.Add(bone);
                    bones.Add(w[1], bone);
                }
                else if (w[0] == "box")
                    boxes.Add(Tuple.Create(w[1], new Vector3(n[2], n[3], n[4]), new Vector3(n[5], n[6], n[7])));
                else if (w[0] == "clip")
                {
                    clip = new AnimationContent { Name = w[1], Duration = TimeSpan.FromSeconds(n[2]) };
                    MeshHelper.FindSkeleton(root).Animations.Add(clip.Name, clip);
                }
                else if (w[0] == "key")
                {
                    if (!clip.Channels.ContainsKey(w[1]))
                        clip.Channels.Add(w[1], new AnimationChannel());
                    clip.Channels[w[1]].Add(new AnimationKeyframe(TimeSpan.FromSeconds(n[2]),
                        Matrix.CreateRotationY(MathHelper.ToRadians(n[6])) * Matrix.CreateRotationZ(MathHelper.ToRadians(n[7]))
                        * Matrix.CreateTranslation(n[3], n[4], n[5])));
                }
            }
            // MeshBuilder takes every position before the first triangle: four corners per face,
            // and per box face u x v = normal, so the corners go round anticlockwise seen from outside.
            Vector3[] axes = { Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ };
            foreach (Tuple<string, Vector3, Vector3> box in boxes)
            {
                for (int face = 0; face < 6; face++)
                {
                    Vector3 normal = axes[face % 3] * (face < 3 ? 1 : -1);
                    Vector3 u = axes[(face + 1) % 3] * (face < 3 ? 1 : -1), v = axes[(face + 2) % 3];
                    foreach (Vector3 corner in new[] { normal - u - v, normal + u - v, normal + u + v, normal - u + v })
                        builder.CreatePosition((box.Item2 + box.Item3) / 2 + corner * (box.Item3 - box.Item2) / 2);
                }
            }
            for (int face = 0; face < boxes.Count * 6; face++)
            {
                // XNA's front faces are clockwise.
                foreach (int corner in new[] { 0, 2, 1, 0, 3, 2 })
                {
                    builder.SetVertexChannelData(normalChannel, axes[face % 3] * (face % 6 < 3 ? 1 : -1));
                    builder.SetVertexChannelData(weightsChannel, new BoneWeightCollection { new BoneWeight(boxes[face / 6].Item1, 1) });
                    builder.AddTriangleVertex(face * 4 + corner);
                }
            }
            root.Children.Add(builder.FinishMesh());
            return root;
        }
    }

    public class SkinningDataContent
    {
        public Dictionary<string, AnimationContent> Clips = new Dictionary<string, AnimationContent>();
        public List<BoneContent> Bones = new List<BoneContent>();
    }

    /// <summary>
    /// A ModelProcessor whose Model.Tag is the skeleton and clips, and whose mesh parts get
    /// Effects/SkinnedModel (built from ../Effects/SkinnedModel.glfx beside the model's folder).
    /// </summary>
    [ContentProcessor(DisplayName = "Skinned Model - Pushy3D")]
    public class SkinnedModelProcessor : ModelProcessor
    {
        public override ModelContent Process(NodeContent input, ContentProcessorContext context)
        {
            BoneContent skeleton = MeshHelper.FindSkeleton(input);
            SkinningDataContent data = new SkinningDataContent();
            data.Bones.AddRange(MeshHelper.FlattenSkeleton(skeleton));
            foreach (AnimationContent clip in skeleton.Animations.Values)
                data.Clips.Add(clip.Name, clip);

            EffectMaterialContent material = new EffectMaterialContent();
            material.CompiledEffect = context.BuildAsset<EffectContent, CompiledEffectContent>(
                new ExternalReference<EffectContent>("../Effects/SkinnedModel.glfx", input.Identity),
                "GlslEffectProcessor", null, "GlslEffectImporter", "Effects/SkinnedModel");
            ModelContent model = base.Process(input, context);
            foreach (ModelMeshContent mesh in model.Meshes)
                foreach (ModelMeshPartContent part in mesh.MeshParts)
                    part.Material = material;
            model.Tag = data;
            return model;
        }
    }

    /// <summary>
    /// Writes the clips (name, duration, keyframes of all bones sorted by time), then per bone its
    /// bind pose, inverse bind pose and parent index.
    /// </summary>
    [ContentTypeWriter]
    public class SkinningDataWriter : ContentTypeWriter<SkinningDataContent>
    {
        protected override void Write(ContentWriter output, SkinningDataContent value)
        {
            output.Write(value.Clips.Count);
            foreach (AnimationContent clip in value.Clips.Values)
            {
                List<Tuple<int, AnimationKeyframe>> keyframes = new List<Tuple<int, AnimationKeyframe>>();
                foreach (KeyValuePair<string, AnimationChannel> channel in clip.Channels)
                    foreach (AnimationKeyframe keyframe in channel.Value)
                        keyframes.Add(Tuple.Create(BoneIndex(value.Bones, channel.Key), keyframe));
                keyframes.Sort(ByTime);
                output.Write(clip.Name);
                output.Write(clip.Duration.Ticks);
                output.Write(keyframes.Count);
                foreach (Tuple<int, AnimationKeyframe> keyframe in keyframes)
                {
                    output.Write(keyframe.Item1);
                    output.Write(keyframe.Item2.Time.Ticks);
                    output.Write(keyframe.Item2.Transform);
                }
            }
            output.Write(value.Bones.Count);
            foreach (BoneContent bone in value.Bones)
            {
                output.Write(bone.Transform);
                output.Write(Matrix.Invert(bone.AbsoluteTransform));
                output.Write(value.Bones.IndexOf(bone.Parent as BoneContent));
            }
        }

        /// <summary>
        /// The index of the first bone called name, or -1.
        /// </summary>
        static int BoneIndex(List<BoneContent> bones, string name)
        {
            for (int i = 0; i < bones.Count; i++)
                if (bones[i].Name == name)
                    return i;
            return -1;
        }

        static int ByTime(Tuple<int, AnimationKeyframe> a, Tuple<int, AnimationKeyframe> b)
        {
            return a.Item2.Time.CompareTo(b.Item2.Time);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "SkinnedModel.SkinningDataReader, Pushy3D";
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "SkinnedModel.SkinningData, Pushy3D";
        }
    }
}
