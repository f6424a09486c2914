using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
using CustomAvatarAnimation;
using Xunit;

namespace Pushy3D.Tests
{
    public class ContentTests
    {
        [Theory]
        [InlineData("Effects/Reflection")]
        [InlineData("Effects/StereoMode")]
        [InlineData("Effects/NormalMapping")]
        [InlineData("Effects/Combine")]
        public void EffectLoadsAndDrawsOnce(string name)
        {
            GraphicsDevice device = GameFixture.Game.GraphicsDevice;
            Effect effect = GameFixture.Game.Content.Load<Effect>(name);
            Texture2D white = new Texture2D(device, 1, 1);
            white.SetData(new[] { Color.White });
            foreach (EffectParameter parameter in effect.Parameters)
            {
                if (parameter.ParameterType == EffectParameterType.Texture2D)
                    parameter.SetValue(white);
                else if (parameter.ParameterClass == EffectParameterClass.Matrix && parameter.Elements.Count == 0)
                    parameter.SetValue(Matrix.Identity);
                else if (parameter.ParameterClass == EffectParameterClass.Vector && parameter.ColumnCount == 4)
                    parameter.SetValue(Vector4.One);
            }
            device.Clear(Color.Black);
            if (name == "Effects/Combine")
            {
                SpriteBatch batch = new SpriteBatch(device);
                batch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, effect);
                batch.Draw(white, new Rectangle(0, 0, 1280, 720), Color.White);
                batch.End();
            }
            else
            {
                VertexPositionNormalTexture[] triangle = {
                    new VertexPositionNormalTexture(new Vector3(-1, -1, 0.5f), Vector3.Backward, Vector2.Zero),
                    new VertexPositionNormalTexture(new Vector3(3, -1, 0.5f), Vector3.Backward, Vector2.UnitX),
                    new VertexPositionNormalTexture(new Vector3(-1, 3, 0.5f), Vector3.Backward, Vector2.UnitY) };
                device.DepthStencilState = DepthStencilState.None;
                device.RasterizerState = RasterizerState.CullNone;
                effect.CurrentTechnique.Passes[0].Apply();
                device.DrawUserPrimitives(PrimitiveType.TriangleList, triangle, 0, 1);
            }
            Color[] pixel = new Color[1];
            device.GetBackBufferData(new Rectangle(640, 360, 1, 1), pixel, 0, 1);
            Assert.NotEqual(Color.Black, pixel[0]);
        }

        [Fact]
        public void SnowmanAnimatesAndDrawsThroughTheSkinnedEffect()
        {
            GraphicsDevice device = GameFixture.Game.GraphicsDevice;
            Model snowman = GameFixture.Game.Content.Load<Model>("Models\\snowman");
            SkinningData skinning = (SkinningData)snowman.Tag;
            Enemy enemy = new Enemy { model = snowman, myType = Enemy.enemyType.snowman, animationPlayer = new AnimationPlayer(skinning) };
            enemy.animationPlayer.StartClip(skinning.AnimationClips["Walk"]);
            enemy.animationPlayer.Update(TimeSpan.Zero, true, Matrix.Identity);
            Matrix[] start = (Matrix[])enemy.animationPlayer.GetSkinTransforms().Clone();
            enemy.animationPlayer.Update(TimeSpan.FromSeconds(0.25), true, Matrix.Identity);
            Assert.NotEqual(start, enemy.animationPlayer.GetSkinTransforms());

            Pushy3D.cameraProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, device.Viewport.AspectRatio, 10f, 20000f);
            device.Clear(Color.Black);
            device.DepthStencilState = DepthStencilState.Default;
            enemy.Draw(Matrix.CreateLookAt(new Vector3(0, 100, 1000), new Vector3(0, 100, 0), Vector3.Up), Matrix.Identity);
            Color[] pixels = new Color[1280 * 720];
            device.GetBackBufferData(pixels);
            Assert.Contains(pixels, p => p != Color.Black);
        }

        [Fact]
        public void ParticlesAddedAreDrawn()
        {
            GraphicsDevice device = GameFixture.Game.GraphicsDevice;
            ParticleSystem stars = Pushy3D.particleSystems[Pushy3D.ParticleState.Star];
            Pushy3D.cameraViewMatrix = Matrix.CreateLookAt(new Vector3(0, 0, 300), Vector3.Zero, Vector3.Up);
            Pushy3D.cameraProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1, 1, 2000);
            for (int i = 0; i < 20; i++)
                stars.AddParticle(Vector3.Zero, Vector3.Zero);
            stars.Update(new GameTime(TimeSpan.FromSeconds(0.1), TimeSpan.FromSeconds(0.1)));
            device.Clear(Color.Black);
            stars.Draw(GameFixture.Frame);
            Color[] pixels = new Color[1280 * 720];
            device.GetBackBufferData(pixels);
            Assert.Contains(pixels, p => p != Color.Black);
        }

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
