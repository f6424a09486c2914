using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using CustomAvatarAnimation;
using Xunit;

namespace Pushy3D.Tests
{
    public class ContentTests
    {
        [Fact]
        public void CueStopsByItselfAndMusicLoopsUntilReset()
        {
            Assert.NotNull(GameFixture.Game);
            SoundLIB sounds = Pushy3D.Sounds;
            sounds.ResetMusic();
            Cue cue = sounds.GetSound("navigate");
            Stopwatch watch = Stopwatch.StartNew();
            while (!cue.IsStopped && watch.Elapsed.TotalSeconds < 2)
            {
                sounds.audioEngine.Update();
                Thread.Sleep(5);
            }
            Assert.True(cue.IsStopped);
            sounds.PlayMusic("music");
            watch.Restart();
            while (watch.Elapsed.TotalSeconds < 4)
            {
                sounds.audioEngine.Update();
                Thread.Sleep(10);
            }
            Assert.True(sounds.MusicIsPlaying());
            sounds.ResetMusic();
            Assert.False(sounds.MusicIsPlaying());
        }

        [Fact]
        public void AvatarAnimationLoadsAndPlaysToItsEnd()
        {
            CustomAvatarAnimationData data = GameFixture.Game.Content.Load<CustomAvatarAnimationData>("Models\\AvatarAnimations\\Faint");
            CustomAvatarAnimationPlayer player = new CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes);
            Assert.True(data.Length > TimeSpan.Zero);
            Matrix[] start = new Matrix[player.BoneTransforms.Count];
            player.BoneTransforms.CopyTo(start, 0);
            for (int i = 0; i < 200; i++)
                player.Update(TimeSpan.FromMilliseconds(16), false);
            Assert.Equal(player.Length, player.CurrentPosition);
            Assert.NotEqual(start, player.BoneTransforms);
        }
    }
}
