// Stand-in for the custom avatar animation content tools the game used: reads a plain .avatar
// animation text file (name, length, keyframes) and writes it for the game's
// CustomAvatarAnimation.CustomAvatarAnimationDataReader (stubs/CustomAvatarAnimation).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace Pushy3D.ContentPipeline
{
    public class AvatarKeyframeContent
    {
        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;
    }

    public class AvatarAnimationContent
    {
        public string Name;
        public TimeSpan Length;
        public List<AvatarKeyframeContent> Keyframes = new List<AvatarKeyframeContent>();
    }

    /// <summary>
    /// Reads lines "name Walk", "length seconds" and keyframes "seconds bone yaw pitch roll" (the
    /// bone's rotation in degrees); '#' starts a comment.
    /// </summary>
    [ContentImporter(".avatar", DisplayName = "Avatar Animation Importer", DefaultProcessor = "PassThroughProcessor")]
    public class AvatarAnimationImporter : ContentImporter<AvatarAnimationContent>
    {
        const int AvatarBoneCount = 71;

        public override AvatarAnimationContent Import(string filename, ContentImporterContext context)
        {
            AvatarAnimationContent animation = new AvatarAnimationContent();
            animation.Name = Path.GetFileNameWithoutExtension(filename);
            foreach (string line in File.ReadAllLines(filename))
            {
                string[] parts = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    continue;

                if (parts[0] == "name")
                    animation.Name = parts[1];
                else if (parts[0] == "length")
                    animation.Length = TimeSpan.FromSeconds(double.Parse(parts[1], CultureInfo.InvariantCulture));
                else
                {
                    AvatarKeyframeContent keyframe = new AvatarKeyframeContent();
                    keyframe.Time = TimeSpan.FromSeconds(double.Parse(parts[0], CultureInfo.InvariantCulture));
                    keyframe.Bone = int.Parse(parts[1], CultureInfo.InvariantCulture);
                    if (keyframe.Bone < 0 || keyframe.Bone >= AvatarBoneCount)
                        throw new InvalidContentException("An avatar has " + AvatarBoneCount + " bones: " + line);
                    keyframe.Transform = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(Parse(parts[2])),
                        MathHelper.ToRadians(Parse(parts[3])), MathHelper.ToRadians(Parse(parts[4])));
                    animation.Keyframes.Add(keyframe);
                }
            }
            if (animation.Length <= TimeSpan.Zero)
                throw new InvalidContentException("Avatar animation " + filename + " needs a length above zero.");
            animation.Keyframes.Sort(ByTime);
            return animation;
        }

        static int ByTime(AvatarKeyframeContent a, AvatarKeyframeContent b)
        {
            return a.Time.CompareTo(b.Time);
        }

        static float Parse(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    [ContentTypeWriter]
    public class AvatarAnimationWriter : ContentTypeWriter<AvatarAnimationContent>
    {
        protected override void Write(ContentWriter output, AvatarAnimationContent value)
        {
            output.Write(value.Name);
            output.Write(value.Length.Ticks);
            output.Write(value.Keyframes.Count);
            foreach (AvatarKeyframeContent keyframe in value.Keyframes)
            {
                output.Write(keyframe.Bone);
                output.Write(keyframe.Time.Ticks);
                output.Write(keyframe.Transform);
            }
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "CustomAvatarAnimation.CustomAvatarAnimationData, Pushy3D";
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "CustomAvatarAnimation.CustomAvatarAnimationDataReader, Pushy3D";
        }
    }
}
