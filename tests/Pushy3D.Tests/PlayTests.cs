using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace Pushy3D.Tests
{
    /// <summary>
    /// The rules of play on tiny boards built by the game's own stage loader (slot 1: no tutorial),
    /// run through the game's own update. A snake sealed in walls keeps a board from clearing.
    /// </summary>
    public class PlayTests
    {
        const string Sealed = "###s###";
        static readonly float Cell = 2 * Block.size;

        static Pushy3D Play(params string[] rows)
        {
            Pushy3D.sfxON = false;
            Pushy3D game = GameFixture.Game;
            Pushy3D.players[0].Lives = 3;
            Pushy3D.players[0].Score = 0;
            game.LoadStage(rows.Concat(new[] { "#######" }).ToArray(), 1);
            GameFixture.Idle(40);
            Assert.Equal(Pushy3D.objectTransitionState.finished, Pushy3D.objectsSTATE);
            return game;
        }

        static void Hold(Keys key, int frames)
        {
            for (int i = 0; i < frames; i++)
                GameFixture.Press(key);
        }

        /// <summary>
        /// Walks into the block to face it, presses A and waits out the push animation.
        /// </summary>
        static void Push(Keys direction)
        {
            Hold(direction, 4);
            Assert.True(Pushy3D.players[0].canPush);
            GameFixture.Press(Keys.Space);
            GameFixture.Idle(45);
        }

        static Player P1 { get { return Pushy3D.players[0]; } }

        [Fact]
        public void PushedBlockSlidesAndStopsAtTheNextBlock()
        {
            Pushy3D game = Play("#########", "#1B...B.#", "#########", Sealed);
            Block pushed = game.blocks.Single(b => b.gridLoc == new Vector2(2, 1));
            Push(Keys.Right);
            Assert.Equal(new Vector2(5, 1), pushed.gridLoc);
            Assert.Equal(new Vector3(5 * Cell, 0, Cell), pushed.position);
            Assert.Equal(0, pushed.xVel);
        }

        [Fact]
        public void SlidingBlockCrushesAnEnemyForItsValue()
        {
            Pushy3D game = Play("#######", "#1B.s##", "#######", Sealed);
            Enemy snake = game.enemies.Single(e => e.gridLoc.Y == 1);
            Push(Keys.Right);
            Assert.DoesNotContain(snake, game.enemies);
            Assert.Equal(snake.value, P1.Score);
        }

        [Fact]
        public void LastEnemyGoneClearsTheStageAndSavesStatsAndProgress()
        {
            Pushy3D game = Play("#######", "#1B.s##");
            Push(Keys.Right);
            Assert.True(game.stageCleared);
            using (StorageContainer container = Pushy3D.storageDevice.OpenContainer("Pushy3D"))
            {
                StatsSaver.StatsData stats = new StatsSaver().LoadStats("game_1", container);
                TimeSpan time = TimeSpan.FromSeconds(game.stageTime);
                Assert.Equal(P1.Name, stats.fastestTimeOwner);
                Assert.Equal(time.Seconds * 1000 + time.Milliseconds, stats.fastestTimeSeconds * 1000 + stats.fastestTimeMiliseconds);
                playerSaver.playerData progress = new playerSaver().LoadStats("player1", container);
                Assert.True(progress.currentLevel >= 2);
                Assert.Equal(Pushy3D.starCoins, progress.starCoins);
            }
            GameFixture.Idle(200);
            Assert.Equal(Pushy3D.GameState.LevelSelect, Pushy3D.currentGameState);
            Assert.Equal(2, Pushy3D.currentSLOT);
        }

        [Fact]
        public void LosingTheLastLifeEndsTheGameWithTheScoreInTheLocalHighscores()
        {
            Play("#######", "#1..s##", "#######");
            P1.Lives = 1;
            P1.Score = 4321;
            GameFixture.Idle(200);
            Assert.Equal(Pushy3D.GameState.highscore, Pushy3D.currentGameState);
            Assert.Contains("4321", Pushy3D.p1HighscoreString);
            using (StorageContainer container = Pushy3D.storageDevice.OpenContainer("Pushy3D"))
            {
                Assert.Contains(new HighscoreSaver().LoadStats("highscores", container), d => d.score == 4321);
            }
        }

        [Fact]
        public void ArmedBombExplodesAndRemovesTheBombableBlockNextToIt()
        {
            Pushy3D game = Play("#######", "#1OB###", "#######", Sealed);
            Block bomb = game.blocks.Single(b => b.isBomb);
            Push(Keys.Right);
            Assert.True(bomb.timeTillExplode > 0);
            GameFixture.Idle(200);
            Assert.DoesNotContain(bomb, game.blocks);
            Assert.DoesNotContain(game.blocks, b => b.gridLoc == new Vector2(3, 1));
            Assert.Contains(game.blocks, b => b.gridLoc == new Vector2(4, 1));
        }

        [Fact]
        public void SnowballHittingAPlayerCostsALife()
        {
            Pushy3D game = Play("########", "#1....m#", "########", Sealed);
            game.enemies.Single(e => e.myType == Enemy.enemyType.snowman).timeSinceLastThrow = 2.95f;
            GameFixture.Idle(20);
            Assert.Equal(2, P1.Lives);
            Assert.Empty(game.snowballs);
        }

        [Fact]
        public void SpiderLaysAWebThatHoldsAPlayerUntilItsTimeRunsOut()
        {
            Pushy3D game = Play("#########", "#1......#", "#########", "####r####");
            GameFixture.Idle(140);
            Assert.Contains(game.webs, w => w.gridLoc == new Vector2(4, 3));
            SpiderWeb web = new SpiderWeb();
            web.gridLoc = new Vector2(2, 1);
            web.position = new Vector3(2 * Cell, 0, Cell);
            game.webs.Add(web);
            Hold(Keys.Right, 10);
            Assert.True(P1.stuckInWebTimer > 0);
            float x = P1.position.X;
            Hold(Keys.Right, 60);
            Assert.Equal(x, P1.position.X);
            Hold(Keys.Right, 80);
            Assert.DoesNotContain(web, game.webs);
            Assert.True(P1.position.X > x);
        }

        [Fact]
        public void JackInTheBoxNextToAPlayerWindsUpThenAttacks()
        {
            Pushy3D game = Play("#####", "#1###", "#j###");
            Enemy jack = game.enemies.Single();
            GameFixture.Idle(50);
            Assert.Equal(3, P1.Lives);
            GameFixture.Idle(20);
            Assert.True(jack.attacking);
            Assert.Equal(2, P1.Lives);
            Assert.Equal(new Vector2(1, 2), jack.gridLoc);
        }

        [Fact]
        public void LightningMakesThePlayerCoverMoreGround()
        {
            Play("###########", "#1........#", "###########", Sealed);
            Hold(Keys.Right, 30);
            float plain = P1.position.X;
            Play("###########", "#1L.......#", "###########", Sealed);
            Hold(Keys.Right, 30);
            Assert.True(P1.SpeedupTimer > 0);
            Assert.True(P1.position.X > plain + Cell / 2);
        }

        [Fact]
        public void PlayerOnIceKeepsSlidingAfterTheKeyIsReleased()
        {
            Play("###########", "#1iiiiiii.#", "###########", Sealed);
            Hold(Keys.Right, 15);
            Assert.True(P1.onIce);
            float released = P1.position.X;
            GameFixture.Idle(10);
            Assert.True(P1.position.X > released + Cell / 2);
        }

        [Fact]
        public void CollectingTheSpecialCoinSetsTheStagesStarCoin()
        {
            Pushy3D game = Play("#######", "#1.C..#", "#######", Sealed);
            Pushy3D.starCoins[1] = false;
            Hold(Keys.Right, 20);
            Assert.True(Pushy3D.starCoins[1]);
            Assert.DoesNotContain(game.blocks, b => b.isSpecialCoin);
            Assert.Equal(500, P1.Score);
        }
    }
}
