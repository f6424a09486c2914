/*
 * Tests Highscore encoding and ordering, HighscoreComponent merging, HighscoreSaver ordering in
 * storage, and what the highscores page draws, all on the shared game from GameFixture. Storage
 * tests open the "Pushy3D" container and erase the named table before saving, so entries from
 * earlier tests can't change the positions they check. Page tests draw a frame with RunOneFrame,
 * read the back buffer or the text list, and end with EnterMainMenu so the next test starts from
 * the menu.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace Pushy3D.Tests
{
    public class HighscoreTests
    {
        [Fact]
        public void EncodeDecodeRoundTripsAndRejectsASemicolonInTheName()
        {
            Highscore h = new Highscore { When = new DateTime(2026, 1, 2, 3, 4, 5), Gamer = "Ann", Score = 1200, Message = "stage 2" };
            Highscore back = new Highscore();
            Assert.True(back.Decode(h.Encode()));
            // A CompareTo of 0 shows the score and time came back intact; the message is checked
            // on its own line.
            Assert.Equal(0, h.CompareTo(back));
            Assert.Equal("stage 2", back.Message);
            // Decode must report failure for text encoded from a gamer name that holds a
            // semicolon.
            h.Gamer = "A;nn";
            Assert.False(new Highscore().Decode(h.Encode()));
        }

        [Fact]
        public void CompareToOrdersByScoreThenTime()
        {
            DateTime t = new DateTime(2026, 5, 1);
            Highscore low = new Highscore { When = t.AddDays(1), Gamer = "A", Score = 10 };
            Highscore high = new Highscore { When = t, Gamer = "A", Score = 20 };
            Highscore highLater = new Highscore { When = t.AddHours(1), Gamer = "A", Score = 20 };
            List<Highscore> list = new List<Highscore> { low, high, highLater };
            list.Sort();
            // Higher score first, and among equal scores the later time first: highLater (20, t +
            // 1h), then high (20, t), then low (10).
            Assert.Equal(new[] { highLater, high, low }, list);
        }

        /// <summary>
        /// Counts entries equal to the given one under CompareTo, so a value above 1 means the
        /// merge added a duplicate.
        /// </summary>
        static int Count(HighscoreComponent component, Highscore entry)
        {
            int count = 0;
            foreach (Highscore h in component.Highscores)
                if (h.CompareTo(entry) == 0)
                    count++;
            return count;
        }

        /// <summary>
        /// Posting sends each entry through the session; what arrives is merged unless the
        /// table already holds it.
        /// </summary>
        [Fact]
        public void EntryReceivedThroughTheSessionIsMergedOnce()
        {
            HighscoreComponent component = new HighscoreComponent(GameFixture.Game);
            Highscore missing = component.PostHighscore("Ann", 500, "hi");
            Highscore kept = component.PostHighscore("Bob", 700, "yo");
            // After this removal, the Ann entry exists only in what posting sent through the
            // session, so the Update must add it back once and must not add a second copy of
            // Bob's.
            component.Highscores.Remove(missing);
            component.Update(GameFixture.Frame);
            Assert.Equal(1, Count(component, missing));
            Assert.Equal(1, Count(component, kept));
        }

        [Fact]
        public void GlobalPageShowsTheNoticeUntilAGamerSignsInThenListsThePostedEntries()
        {
            Pushy3D game = GameFixture.Game;
            game.ShowHighscores(true);
            GameFixture.Press(Keys.Right);
            Color[] notice = new Color[1];
            // The notice colour is read from the cantViewHighscores texture itself, then looked
            // for at screen point (640, 424) while no gamer is signed in.
            Pushy3D.cantViewHighscores.GetData(0, new Rectangle(210, 125, 1, 1), notice, 0, 1);
            game.RunOneFrame();
            Assert.Equal(notice[0], GameFixture.Pixel(640, 424));
            // Once a gamer is signed in, the same point must show the list instead of the notice.
            SignedInGamer.SignIn(PlayerIndex.One, "Ann");
            Highscore posted = Pushy3D.highscoreComponent.PostHighscore("Ann", 987654321, "top");
            game.RunOneFrame();
            Assert.NotEqual(notice[0], GameFixture.Pixel(640, 424));
            // TextManager keeps its lines in a private list: the title first, then one line per
            // entry in table order, so the posted entry's line is at 1 plus its index.
            FieldInfo textsField = typeof(TextManager).GetField("texts_", BindingFlags.NonPublic | BindingFlags.Instance);
            List<Text> texts = (List<Text>)textsField.GetValue(TextManager.Global);
            Assert.Equal("Global highscores", texts[0].Data);
            Assert.StartsWith("Ann 987654321 ", texts[1 + Pushy3D.highscoreComponent.Highscores.IndexOf(posted)].Data);
            game.EnterMainMenu();
        }

        [Fact]
        public void SaveStatsPutsAHigherScoreFirstAndTiesAfter()
        {
            HighscoreSaver saver = new HighscoreSaver();
            using (StorageContainer container = Pushy3D.storageDevice.OpenContainer("Pushy3D"))
            {
                saver.EraseStats("order", container);
                foreach (int score in new[] { 300, 500, 300 })
                    saver.SaveStats("order", new HighscoreData { score = score, scoreOwner = "P" + score }, container);
                // The second 300 is saved after the first and "tie" after both, so an equal score
                // goes behind every entry already holding it, ending at index 3.
                saver.SaveStats("order", new HighscoreData { score = 300, scoreOwner = "tie" }, container);
                List<HighscoreData> list = saver.LoadStats("order", container);
                Assert.Equal(500, list[0].score);
                Assert.Equal(300, list[1].score);
                Assert.Equal(300, list[2].score);
                Assert.Equal("tie", list[3].scoreOwner);
            }
        }

        [Fact]
        public void PageShowsTheLocalEntriesInOrderWithThePlayersEntryRed()
        {
            Pushy3D game = GameFixture.Game;
            HighscoreData mine = new HighscoreData { score = 400, scoreOwner = "Me", day = 1, month = 2, year = 2026 };
            using (StorageContainer container = Pushy3D.storageDevice.OpenContainer("Pushy3D"))
            {
                HighscoreSaver saver = new HighscoreSaver();
                saver.EraseStats("highscores", container);
                saver.SaveStats("highscores", new HighscoreData { score = 900, scoreOwner = "Top", day = 1, month = 2, year = 2026 }, container);
                saver.SaveStats("highscores", mine, container);
            }
            // Marks which local entry is the player's; the page should draw that row red.
            Pushy3D.p1HighscoreString = Pushy3D.LocalEntry(mine);
            game.ShowHighscores(true);
            game.RunOneFrame();
            Color[] pixels = new Color[1280 * 720];
            game.GraphicsDevice.GetBackBufferData(pixels);
            int line = Pushy3D.menuFont.LineSpacing;
            // Rows start at y = 358 and are one LineSpacing tall: Top (900) fills the first row
            // and must have no red, while the player's 400 fills the second and must.
            Assert.True(RedOrYellowPixels(pixels, 360 - 2 + line, line, false) > 20, "own entry drawn red");
            Assert.Equal(0, RedOrYellowPixels(pixels, 360 - 2, line, false));
            game.ShowHighscores(true);
            // With contentLoaded false the page takes its fallback drawing, whose title should
            // come out yellow at y = 210; the finally restores the flag even if the frame throws,
            // since every later test needs it.
            Pushy3D.contentLoaded = false;
            try
            {
                game.RunOneFrame();
            }
            finally
            {
                Pushy3D.contentLoaded = true;
            }
            game.GraphicsDevice.GetBackBufferData(pixels);
            Assert.True(RedOrYellowPixels(pixels, 210, line, true) > 20, "title drawn yellow before content is loaded");
            game.EnterMainMenu();
        }

        /// <summary>
        /// Red pixels, or yellow ones (red and green), in a band of the page.
        /// </summary>
        static int RedOrYellowPixels(Color[] pixels, int top, int height, bool yellow)
        {
            // Scans x from 200 to 899 across the rows top to top + height - 1 of a 1280-wide
            // buffer; red means R > 200, G < 60, B < 60, and yellow means R > 200, G > 200, B <
            // 60.
            int count = 0;
            for (int y = top; y < top + height; y++)
                for (int x = 200; x < 900; x++)
                {
                    Color c = pixels[y * 1280 + x];
                    if (c.R > 200 && (yellow ? c.G > 200 : c.G < 60) && c.B < 60)
                        count++;
                }
            return count;
        }
    }
}
