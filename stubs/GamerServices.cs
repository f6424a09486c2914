// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (Xbox sign-in and avatar renderer): a
// plain stand-in. Nobody is signed in unless the PUSHY3D_GAMERTAG environment variable names
// player one, or SignedInGamer.SignIn is called. Avatars have a random description and the
// renderer draws nothing; avatar animations only keep time.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        static SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public string Gamertag { get; protected set; }

        /// <summary>
        /// The gamers signed in on this machine, by player index.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }
    }

    public class SignedInGamer : Gamer
    {
        AvatarDescription avatar = AvatarDescription.CreateRandom();

        internal SignedInGamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public AvatarDescription Avatar
        {
            get { return avatar; }
        }

        public static void SignIn(PlayerIndex index, string gamertag)
        {
            if (string.IsNullOrEmpty(gamertag))
                throw new ArgumentException("A gamertag is needed to sign in.", "gamertag");
            SignedInGamers.gamers[(int)index] = new SignedInGamer(gamertag);
        }
    }

    public class SignedInGamerCollection
    {
        internal SignedInGamer[] gamers = new SignedInGamer[4];

        internal SignedInGamerCollection()
        {
            string gamertag = Environment.GetEnvironmentVariable("PUSHY3D_GAMERTAG");
            if (!string.IsNullOrEmpty(gamertag))
                gamers[0] = new SignedInGamer(gamertag);
        }

        /// <summary>
        /// The gamer signed in at this index, or null.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers[(int)index]; }
        }
    }

    /// <summary>
    /// An avatar's appearance, kept as opaque bytes.
    /// </summary>
    public class AvatarDescription
    {
        const int Size = 1021;
        static Random random = new Random();
        byte[] description;

        AvatarDescription(byte[] description)
        {
            this.description = description;
        }

        public bool IsValid
        {
            get { return description != null && description.Length == Size; }
        }

        public static AvatarDescription CreateRandom()
        {
            byte[] description = new byte[Size];
            random.NextBytes(description);
            return new AvatarDescription(description);
        }
    }

    public struct AvatarExpression
    {
    }

    /// <summary>
    /// Keeps the avatar's placement and lighting; drawing draws nothing.
    /// </summary>
    public class AvatarRenderer : IDisposable
    {
        public const int BoneCount = 71;

        bool isDisposed;

        public AvatarRenderer(AvatarDescription avatarDescription)
        {
            if (avatarDescription == null || !avatarDescription.IsValid)
                throw new ArgumentException("The avatar description is not valid.", "avatarDescription");
            World = View = Projection = Matrix.Identity;
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 AmbientLightColor { get; set; }

        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
            if (isDisposed)
                throw new ObjectDisposedException("AvatarRenderer");
            if (bones.Count != BoneCount)
                throw new ArgumentException("An avatar has " + BoneCount + " bones.", "bones");
        }

        public void Dispose()
        {
            isDisposed = true;
        }
    }

    /// <summary>
    /// The first four are idle animations.
    /// </summary>
    public enum AvatarAnimationPreset
    {
        Stand0,
        Stand1,
        Stand2,
        Stand3,
        Celebrate
    }

    /// <summary>
    /// A preset animation that only keeps time: its bones stay in the rest pose.
    /// </summary>
    public class AvatarAnimation
    {
        TimeSpan length;
        TimeSpan currentPosition;
        ReadOnlyCollection<Matrix> boneTransforms;

        public AvatarAnimation(AvatarAnimationPreset animationPreset)
        {
            // Idle presets last 3 to 4.5 seconds, Celebrate 2.
            length = (animationPreset == AvatarAnimationPreset.Celebrate) ?
                TimeSpan.FromSeconds(2) : TimeSpan.FromSeconds(3 + 0.5 * (int)animationPreset);

            Matrix[] bones = new Matrix[AvatarRenderer.BoneCount];
            for (int i = 0; i < bones.Length; i++)
                bones[i] = Matrix.Identity;
            boneTransforms = new ReadOnlyCollection<Matrix>(bones);
        }

        public TimeSpan Length
        {
            get { return length; }
        }

        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set { currentPosition = value; }
        }

        public IList<Matrix> BoneTransforms
        {
            get { return boneTransforms; }
        }

        /// <summary>
        /// Moves the position on. Looping wraps past Length; otherwise the position stops at
        /// Length exactly.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            currentPosition += elapsedAnimationTime;
            if (currentPosition >= length)
                currentPosition = loop ? new TimeSpan(currentPosition.Ticks % length.Ticks) : length;
        }
    }
}
