/*
 * Rows given to Play become a board through the game's own LoadStage, with a closing wall row
 * added below; particles left by earlier tests are aged away, and 40 idle frames let the board's
 * entry transition finish before any key is pressed. A cell at column x and row z sits at world
 * position (x * Cell, 0, z * Cell), and walls are blocks too, so BlockAt finds them. Players and
 * most game state are static, so each board resets lives and score, and tests that check saved
 * data read the "Pushy3D" storage container back.
 */
using System;
using System.IO;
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
        /// <summary>
        /// World distance between neighbouring grid cells: gridLoc (5, 1) lies at (5 * Cell, 0,
        /// Cell).
        /// </summary>
        static readonly float Cell = 2 * Block.size;

        static Pushy3D Play(params string[] rows)
        {
            return PlayStage(1, rows);
        }

        /// <summary>
        /// Stages cleared by a test other than the one that checks the kept time are played as slot 2.
        /// </summary>
        static Pushy3D PlayStage(int slot, params string[] rows)
        {
            Pushy3D.sfxON = false;
            Pushy3D game = GameFixture.Game;
            // Players are static, so lives and score are reset for every board.
            Pushy3D.players[0].Lives = 3;
            Pushy3D.players[0].Score = 0;
            string[] lines = new string[rows.Length + 1];
            rows.CopyTo(lines, 0);
            // Closes the board below its last given row, which is often Sealed.
            lines[rows.Length] = "#######";
            game.LoadStage(lines, slot);
            GameFixture.ExpireParticles();
            GameFixture.Idle(40);
            // The key presses in each test depend on the entry transition having finished by this
            // point.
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
            // Four frames walking into the block leave the player facing it; Space is then pressed
            // and 45 idle frames wait out the push.
            Assert.True(Pushy3D.players[0].canPush);
            GameFixture.Press(Keys.Space);
            GameFixture.Idle(45);
        }

        static Block BlockAt(Pushy3D game, int x, int z)
        {
            // Linear search over every block, walls included; returns null if nothing is at that
            // cell.
            foreach (Block b in game.blocks)
                if (b.gridLoc == new Vector2(x, z))
                    return b;
            return null;
        }

        static SpiderWeb WebAt(Pushy3D game, int x, int z)
        {
            // Builds a web directly at a cell, placed the same way the grid maps to world space,
            // without waiting for a spider.
            SpiderWeb web = new SpiderWeb();
            web.gridLoc = new Vector2(x, z);
            web.position = new Vector3(x * Cell, 0, z * Cell);
            game.webs.Add(web);
            return web;
        }

        static Player P1 { get { return Pushy3D.players[0]; } }

        [Fact]
        public void PushedBlockSlidesAndStopsAtTheNextBlock()
        {
            // Player at (1, 1), blocks at (2, 1) and (6, 1): the pushed block slides over cells 3
            // to 5 and stops at 5, with no velocity left.
            Pushy3D game = Play("#########", "#1B...B.#", "#########", Sealed);
            Block pushed = BlockAt(game, 2, 1);
            Push(Keys.Right);
            Assert.Equal(new Vector2(5, 1), pushed.gridLoc);
            Assert.Equal(new Vector3(5 * Cell, 0, Cell), pushed.position);
            Assert.Equal(0, pushed.xVel);
        }

        /// <summary>
        /// A narrow board drawn first leaves its floor's placement in the effect; the wide board's
        /// first frame must show its own floor out at its ends, and the player's model.
        /// </summary>
        [Fact]
        public void EachBoardIsDrawnWithItsOwnFloorAndThePlayerFromItsFirstFrame()
        {
            Pushy3D game = Play("#######", "#1....#", "#######", "#.....#", "#.....#", "#.....#", "#.....#", "#.....#", "#.....#", "#######", Sealed);
            game.RunOneFrame();
            // The wide board is loaded straight after the narrow one was drawn; end is its floor's
            // far cell (13, 1), and the player point is at block height over the player.
            Play("###############", "#1............#", "#.............#", "###############", Sealed);
            Vector3 end = GameFixture.OnScreen(new Vector3(13 * Cell, 0, Cell));
            Vector3 player = GameFixture.OnScreen(P1.position + new Vector3(0, Block.size, 0));
            game.RunOneFrame();
            Assert.NotEqual(Color.Black, GameFixture.Pixel(end.X, end.Y));
            Color withPlayer = GameFixture.Pixel(player.X, player.Y);
            Microsoft.Xna.Framework.Graphics.Model model = P1.model;
            // Drawing again without the player's model must change that pixel, which shows the
            // model was drawn before.
            P1.model = null;
            game.RunOneFrame();
            P1.model = model;
            Assert.NotEqual(withPlayer, GameFixture.Pixel(player.X, player.Y));
            game.EndStage();
        }

        [Fact]
        public void BlockCrushingTheLastEnemiesScoresMoreForEachAndClearsTheStageKeepingItsTime()
        {
            // No Sealed row, so crushing both enemies at (4, 1) and (5, 1) clears the stage; each
            // enemy crushed in the push is worth its value times its place, e.g. 100 + 200 = 300.
            Pushy3D game = Play("#######", "#1B.ss#");
            int value = game.enemies[0].value;
            Push(Keys.Right);
            Assert.Empty(game.enemies);
            Assert.Equal(value * 1 + value * 2, P1.Score);
            Assert.True(game.stageCleared);
            using (StorageContainer container = Pushy3D.storageDevice.OpenContainer("Pushy3D"))
            {
                StatsSaver.StatsData stats = new StatsSaver().LoadStats("game_1", container);
                TimeSpan time = TimeSpan.FromSeconds(game.stageTime);
                Assert.Equal(P1.Name, stats.fastestTimeOwner);
                // The kept time for stage 1 is compared as seconds-within-the-minute times 1000
                // plus milliseconds, the two fields the stats store.
                Assert.Equal(time.Seconds * 1000 + time.Milliseconds, stats.fastestTimeSeconds * 1000 + stats.fastestTimeMiliseconds);
            }
            GameFixture.Idle(200);
            Assert.Equal(Pushy3D.GameState.LevelSelect, Pushy3D.currentGameState);
            // After the clear the game returns to level select with the next slot chosen.
            Assert.Equal(2, Pushy3D.currentSLOT);
        }

        [Fact]
        public void SpecialCoinAndTheStageReachedAreSavedAndReadBackAtTheNextStart()
        {
            Pushy3D game = PlayStage(2, "#######", "#1.C..#", "#######", Sealed);
            // Cleared first so the assertion shows the pickup set it; C at (3, 1) is the special
            // coin.
            Pushy3D.starCoins[2] = false;
            Hold(Keys.Right, 20);
            Assert.Null(BlockAt(game, 3, 1));
            Assert.Equal(500, P1.Score);
            // Removing the sealed snake leaves no enemies, so one more frame clears the stage.
            game.enemies.Clear();
            GameFixture.Idle(1);
            Assert.True(game.stageCleared);
            Pushy3D.currentSLOT = 0;
            // The in-memory slot and coins are wiped so the restarted game can only get them from
            // storage.
            Pushy3D.starCoins = new bool[200];
            GameFixture.Restart();
            Assert.True(Pushy3D.starCoins[2]);
            Assert.Equal(2, Pushy3D.currentSLOT);
        }

        [Fact]
        public void StageClearSavesAScreenshotThatIsThePreviewOfItsStage()
        {
            Pushy3D game = GameFixture.Game;
            using (StorageContainer container = Pushy3D.storageDevice.OpenContainer("Pushy3D"))
            {
                // With the saved image deleted and the cache dropped, slot 2 falls back to
                // noPreviewTexture, while the slot at maxGameLevel shows stageNotExistTexture.
                File.Delete(Path.Combine(container.Path, "game_2.image"));
            }
            game.ForgetPreview(2);
            Assert.Same(Pushy3D.noPreviewTexture, game.Preview(2));
            Assert.Same(Pushy3D.stageNotExistTexture, game.Preview(Pushy3D.maxGameLevel));
            // This board has no enemies, so it counts as cleared as soon as it is played.
            PlayStage(2, "#######", "#1....#");
            Assert.True(game.stageCleared);
            game.RunOneFrame();
            Vector3 floor = GameFixture.OnScreen(new Vector3(2 * Cell, 0, Cell));
            Color[] preview = new Color[1];
            // The preview is scaled from the 1280 × 720 screen by x / 4 and y * 200 / 720, so
            // screen (640, 360) maps to preview (160, 100).
            game.Preview(2).GetData(0, new Rectangle((int)floor.X / 4, (int)floor.Y * 200 / 720, 1, 1), preview, 0, 1);
            GameFixture.AssertNear(GameFixture.Pixel(floor.X, floor.Y), preview[0]);
            game.EndStage();
        }

        [Fact]
        public void EscapePausesPlayAndItsMusicAndEscapeResumesBoth()
        {
            GameFixture.Game.EnterMainMenu();
            GameFixture.Idle(1);
            Play("#######", "#1....#", "#######", Sealed);
            GameFixture.Press(Keys.Escape);
            Assert.Equal(Pushy3D.GameState.Paused, Pushy3D.currentGameState);
            Assert.True(Pushy3D.Sounds.MusicIsPaused());
            GameFixture.Press(Keys.Escape);
            Assert.Equal(Pushy3D.GameState.Playing, Pushy3D.currentGameState);
            Assert.False(Pushy3D.Sounds.MusicIsPaused());
        }

        [Fact]
        public void LosingTheLastLifeEndsTheGameWithTheScoreInTheLocalHighscores()
        {
            // No Sealed row here; the snake in the player's row is expected to take the last life
            // within 200 frames and end the game.
            Play("#######", "#1..s##", "#######");
            P1.Lives = 1;
            P1.Score = 4321;
            GameFixture.Idle(200);
            Assert.Equal(Pushy3D.GameState.highscore, Pushy3D.currentGameState);
            Assert.Contains("4321", Pushy3D.p1HighscoreString);
            using (StorageContainer container = Pushy3D.storageDevice.OpenContainer("Pushy3D"))
            {
                bool saved = false;
                foreach (HighscoreData d in new HighscoreSaver().LoadStats("highscores", container))
                    if (d.score == 4321)
                        saved = true;
                Assert.True(saved);
            }
        }

        [Fact]
        public void ArmedBombExplodesAndRemovesTheBombableBlockNextToItButNotTheWalls()
        {
            // Bomb O at (2, 1) with a bombable block at (3, 1); the walls at (2, 0) and (3, 2)
            // border it and must survive.
            Pushy3D game = Play("#######", "#1OB###", "#######", Sealed);
            Block bomb = BlockAt(game, 2, 1);
            Push(Keys.Right);
            Assert.True(bomb.timeTillExplode > 0);
            GameFixture.Idle(200);
            Assert.DoesNotContain(bomb, game.blocks);
            Assert.Null(BlockAt(game, 3, 1));
            Assert.NotNull(BlockAt(game, 2, 0));
            Assert.NotNull(BlockAt(game, 3, 2));
        }

        [Fact]
        public void SnowballHittingAPlayerCostsALife()
        {
            Pushy3D game = Play("########", "#1....m#", "########", Sealed);
            // The throw timer is advanced so that a snowball is thrown and reaches the player
            // within the 20 frames.
            game.enemies[0].timeSinceLastThrow = 2.95f;
            GameFixture.Idle(20);
            Assert.Equal(2, P1.Lives);
            Assert.Empty(game.snowballs);
        }

        [Fact]
        public void SnowmanAnimatesInPlayAndDrawsThroughTheSkinnedEffect()
        {
            Pushy3D game = Play("#######", "#1....#", "#######", "###m###", "#######", Sealed);
            Enemy snowman = game.enemies[0];
            // Cloned so the comparison holds even if the player refills the same array in place.
            Matrix[] start = (Matrix[])snowman.animationPlayer.GetSkinTransforms().Clone();
            GameFixture.Idle(10);
            Assert.NotEqual(start, snowman.animationPlayer.GetSkinTransforms());
            Vector3 body = GameFixture.OnScreen(snowman.position + new Vector3(0, Block.size / 2, 0));
            game.RunOneFrame();
            Color with = GameFixture.Pixel(body.X, body.Y);
            // Redrawing without the snowman must change the pixel over its body, which shows it
            // was drawn through its effect.
            game.enemies.Remove(snowman);
            game.RunOneFrame();
            Assert.NotEqual(with, GameFixture.Pixel(body.X, body.Y));
        }

        [Fact]
        public void SpiderLaysAWebThatHoldsAPlayerUntilItsTimeRunsOut()
        {
            Pushy3D game = Play("#########", "#1......#", "#########", "####r####");
            GameFixture.Idle(140);
            // The spider at (4, 3) lays its first web on its own cell within 140 frames.
            Assert.Equal(new Vector2(4, 3), game.webs[0].gridLoc);
            SpiderWeb web = WebAt(game, 2, 1);
            Hold(Keys.Right, 10);
            // A web in front of the player catches them; they then stay put for 60 frames and move
            // again once the web has gone.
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
            Enemy jack = game.enemies[0];
            GameFixture.Idle(50);
            // Jack sits at (1, 2), right below the player; 50 frames of winding up cost nothing,
            // and by 20 frames later the attack has cost a life without Jack moving.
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
            // The same 30 frames of walking must cover over half a cell more after picking up the
            // lightning at (2, 1) than on the plain board.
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
            // On ice the player must slide more than half a cell in the 10 frames after the key is
            // released.
            Assert.True(P1.position.X > released + Cell / 2);
        }

        [Fact]
        public void AvatarWalksFaintsOnASpikeIsStuckInAWebAndCelebratesTheClear()
        {
            Pushy3D game = PlayStage(2, "#######", "#1..^.#", "#######", Sealed);
            Hold(Keys.Right, 3);
            Assert.Equal(AvatarHelper.AnimationType.Walk, P1.avatar.currentType);
            // Keeps walking right until the spike at (4, 1) costs a life, or 60 frames pass; 130
            // idle frames then let the faint end before the web is placed.
            for (int i = 0; i < 60 && P1.Lives == 3; i++)
                GameFixture.Press(Keys.Right);
            Assert.Equal(AvatarHelper.AnimationType.Faint, P1.avatar.currentType);
            GameFixture.Idle(130);
            WebAt(game, 2, 1);
            Hold(Keys.Right, 10);
            Assert.Equal(AvatarHelper.AnimationType.StuckInWeb, P1.avatar.currentType);
            game.enemies.Clear();
            GameFixture.Idle(1);
            Assert.Equal(AvatarHelper.AnimationType.Celebrate, P1.avatar.currentType);
        }
    }
}
