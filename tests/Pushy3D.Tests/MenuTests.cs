/*
 * Drives the main menu, the options menu and the level select on the shared game, either by
 * calling MenuScreen.Update directly or by feeding keys through GameFixture.Press so the game's
 * own update runs. ToMainMenu returns to the menu and mutes sound effects, so each test starts
 * from the same place whatever ran before it.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Pushy3D.Tests
{
    public class MenuTests
    {
        static void ToMainMenu()
        {
            GameFixture.Game.EnterMainMenu();
            Pushy3D.sfxON = false;
        }

        [Fact]
        public void GameStartsToTheMainMenu()
        {
            // Cleared first, so the assertion shows the restarted game loaded its content during
            // its first frame.
            Pushy3D.contentLoaded = false;
            Pushy3D game = GameFixture.Restart();
            Assert.True(Pushy3D.contentLoaded);
            Assert.Equal(Pushy3D.GameState.MainMenu, Pushy3D.currentGameState);
            string[] names = { "Play", "Highscores", "Options", "Exit" };
            Assert.Equal(names.Length, game.mainMenu.menuChoices.Count);
            for (int i = 0; i < names.Length; i++)
                Assert.Equal(names[i], game.mainMenu.menuChoices[i].text);
        }

        [Fact]
        public void DownPastTheLastChoiceWrapsAndConfirmClicks()
        {
            ToMainMenu();
            MenuScreen menu = GameFixture.Game.mainMenu;
            // Down stays held while an empty previous keyboard state is passed each time, so every
            // call counts as a new press: with four choices, 1, 2, 3 and then a wrap back to 0.
            Pushy3D.keyboardState = new KeyboardState(Keys.Down);
            for (int i = 0; i < menu.menuChoices.Count; i++)
                menu.Update(0.016f, GameFixture.Game.GraphicsDevice.Viewport, Pushy3D.previousGamepadState, new KeyboardState(), true);
            Assert.Equal(0, menu.currentChoice);
            Assert.True(menu.menuChoices[0].selected);
            Pushy3D.keyboardState = new KeyboardState(Keys.Enter);
            menu.Update(0.016f, GameFixture.Game.GraphicsDevice.Viewport, Pushy3D.previousGamepadState, new KeyboardState(), true);
            Assert.True(menu.menuChoices[0].clicked);
            // Reset so the click can't be acted on by a later test.
            menu.menuChoices[0].clicked = false;
        }

        [Fact]
        public void DownSlidesTheTilesOneSlot()
        {
            ToMainMenu();
            FieldInfo tilesField = typeof(IMenuScreen).GetField("Tiles", BindingFlags.NonPublic | BindingFlags.Instance);
            // Tiles is private to IMenuScreen and is read through reflection; two idle frames
            // first let the menu settle before the destination is recorded.
            List<Menu_Object> tiles = (List<Menu_Object>)tilesField.GetValue(GameFixture.Game.menuTiles);
            GameFixture.Idle(2);
            Vector3 before = tiles[1].Destination;
            GameFixture.Press(Keys.Down);
            GameFixture.Idle(1);
            Assert.Equal(1, GameFixture.Game.mainMenu.currentChoice);
            // One step down moves the second tile's destination by (-512, 0, 512).
            Assert.Equal(before + new Vector3(-512, 0, 512), tiles[1].Destination);
        }

        [Fact]
        public void ConfirmedChoiceFliesOffThenOpensOptionsWhichToggleAndGoBack()
        {
            ToMainMenu();
            GameFixture.Press(Keys.Down);
            GameFixture.Press(Keys.Down);
            GameFixture.Press(Keys.Enter);
            // Confirming doesn't change state at once; the choice flies off first, and 200 idle
            // frames let it finish and open Options.
            Assert.Equal(Pushy3D.GameState.MainMenu, Pushy3D.currentGameState);
            GameFixture.Idle(200);
            Assert.Equal(Pushy3D.GameState.Options, Pushy3D.currentGameState);
            // Enter on the first options choice turns sound effects on and relabels that choice.
            GameFixture.Press(Keys.Enter);
            Assert.True(Pushy3D.sfxON);
            Assert.Equal("Sound effects: On", GameFixture.Game.optionsMenu.menuChoices[0].text);
            Pushy3D.sfxON = false;
            GameFixture.Press(Keys.Escape);
            Assert.Equal(Pushy3D.GameState.MainMenu, Pushy3D.currentGameState);
        }

        [Fact]
        public void RightOnTheLevelSelectMovesOneStageAndStopsAtTheLast()
        {
            Pushy3D game = GameFixture.Game;
            Assert.True(Pushy3D.maxGameLevel >= 2);
            game.EnterLevelSelect();
            Pushy3D.sfxON = false;
            Pushy3D.currentSLOT = 0;
            // Each press waits 300 idle frames for the previous slide; the slot moves up one per
            // press and then holds at maxGameLevel - 1, so with maxGameLevel 3 the presses give 1,
            // 2, 2.
            for (int stage = 1; stage <= Pushy3D.maxGameLevel; stage++)
            {
                GameFixture.Idle(300);
                GameFixture.Press(Keys.Right);
                Assert.Equal(System.Math.Min(stage, Pushy3D.maxGameLevel - 1), Pushy3D.currentSLOT);
            }
            GameFixture.Press(Keys.Escape);
            Assert.Equal(Pushy3D.GameState.MainMenu, Pushy3D.currentGameState);
        }
    }
}
