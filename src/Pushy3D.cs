/*
 * Runs the game as a state machine over the shared static fields declared here, which other
 * classes read directly. The constructor registers the text manager, the highscore component and
 * ten particle systems as components, and creates both players. LoadContent loads the textures and
 * menus, counts the stage files on disk and restores the saved stage slot. Each frame, Update
 * first reads the keyboard and pads, then UpdateGame acts on currentGameState, and only then do
 * the components update. Draw switches on the same state, and in stereo mode it renders the scene
 * twice before the HUD goes on top.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Pushy3D
{
    /// <summary>
    /// The game: holds the state every other class reads, loads the content, and runs the menus,
    /// the level select, the highscore page and (in Pushy3D.Play.cs) the stages.
    /// </summary>
    public partial class Pushy3D : Game
    {
        /// <summary>
        /// The values UpdateGame and Draw switch on. Options reuses the main menu's tiles, and
        /// Paused draws the frozen stage under the pause menu.
        /// </summary>
        public enum GameState
        {
            MainMenu,
            Options,
            LevelSelect,
            Playing,
            Paused,
            highscore
        }

        public enum objectTransitionState
        {
            dropping,
            finished
        }

        /// <summary>
        /// One value a particle system.
        /// </summary>
        public enum ParticleState
        {
            /// <summary>
            /// The order of these members must match the systems array in the constructor, because
            /// each system is stored under the value equal to its array index: Bomb is 0 and
            /// VolcanoSmoke is 9.
            /// </summary>
            Bomb,
            EnemyDie,
            Fire,
            ProjectileTrail,
            SandStorm,
            SmokePlume,
            Snow,
            Special,
            Star,
            VolcanoSmoke
        }

        #region Shared state
        public static GraphicsDeviceManager graphics;
        public static SpriteBatch spriteBatch;
        public static SpriteFont menuFont;
        public static float menuScale = 1f;
        /// <summary>
        /// Turns true at the end of LoadContent, after every load there, including LoadPlayContent,
        /// has run.
        /// </summary>
        public static bool contentLoaded = false;
        public static GameState currentGameState = GameState.MainMenu;
        public static objectTransitionState objectsSTATE = objectTransitionState.finished;
        public static bool showingTutorial = false;

        /// <summary>
        /// The menus draw from an eye at (0, 105, 210); planeReflection puts its mirror camera at
        /// height 1050 - Y, so this Y puts it 105 under the floor, below that eye.
        /// </summary>
        static readonly Vector3 menuCameraPosition = new Vector3(0, 1155, 210);
        /// <summary>
        /// Any change to this or to cameraRotation has no effect on drawing until UpdateCameraView
        /// rebuilds cameraViewMatrix.
        /// </summary>
        public static Vector3 cameraPosition = menuCameraPosition;
        public static Vector3 cameraRotation = Vector3.Zero;
        public static Matrix cameraViewMatrix = Matrix.Identity;
        public static Matrix cameraProjectionMatrix = Matrix.Identity;

        public static Vector3 AmbientLighting = new Vector3(0.3f, 0.3f, 0.3f);
        public static Vector3 LightDirection0 = Vector3.Normalize(new Vector3(-0.5f, -1f, -0.6f));
        public static Vector3 LightDirection1 = Vector3.Normalize(new Vector3(0.7f, -0.6f, 0.3f));
        public static Vector3 LightDirection2 = Vector3.Normalize(new Vector3(0.1f, -0.4f, 1f));
        public static Vector3 LightDiffuse0 = new Vector3(0.8f, 0.8f, 0.75f);
        public static Vector3 LightDiffuse1 = new Vector3(0.3f, 0.3f, 0.35f);
        public static Vector3 LightDiffuse2 = new Vector3(0.2f, 0.2f, 0.2f);
        public static bool useLight1 = true, useLight2 = true, useLight3 = true;
        public static bool enableTextures = false;
        public static Effect Effect_NormalMapping;

        /// <summary>
        /// ReadInput moves the current state into the previous one before it reads, so that Pressed
        /// can detect the frame on which a key goes down.
        /// </summary>
        public static KeyboardState keyboardState, previousKeyboardState;
        /// <summary>
        /// Indexed by PlayerIndex value. Entry 0 is replaced by a pad built from the keyboard
        /// whenever that pad is disconnected.
        /// </summary>
        public static GamePadState[] gamePadState = new GamePadState[4];
        public static GamePadState[] previousGamepadState = new GamePadState[4];
        /// <summary>
        /// Menus, level select and Pressed read only the pad of entry 0.
        /// </summary>
        public static PlayerIndex[] controllingPlayer = { PlayerIndex.One, PlayerIndex.Two };
        public static Player[] players = new Player[2];

        public static SoundLIB Sounds;
        public static bool sfxON = true;
        public static bool stereoON = false;

        /// <summary>
        /// Prefix of the saved screenshot names; slot 2 is looked up as "game_2".
        /// </summary>
        public static string CurrentMode = "game_";
        /// <summary>
        /// Zero-based stage index. StageFile maps slot 0 to stage1.txt, and LoadContent clamps the
        /// saved value into the stages found.
        /// </summary>
        public static int currentSLOT = 0;
        /// <summary>
        /// The number of consecutive stage files starting at stage1.txt. If stage1 to stage4 exist
        /// and stage5 does not, it ends at 4, and a stage6 beyond the gap is never counted.
        /// </summary>
        public static int maxGameLevel = 0;
        public static bool usingMemoryUnit = false;
        public static StorageDevice storageDevice = new StorageDevice();

        public static Texture2D backgroundScrollingTexture, backgroundScrollingTexture2, backgroundScrollingTexture3;
        public static Texture2D stageNotExistTexture, noPreviewTexture;
        public static Texture2D highscoreBackgroundTexture, highscoreOverlayTexture, cantViewHighscores;
        public static ScrollingBackground highscoreBackgroundLayer;
        public static bool canViewGlobalScores = false;
        /// <summary>
        /// Vertical scroll of the highscore page. Showing the page or entering the main menu resets
        /// it to 0, and it moves in steps of ten font line spacings.
        /// </summary>
        public static float offsetY = 0;
        public static string p1HighscoreString = "", p2HighscoreString = "";
        public static HighscoreComponent highscoreComponent;
        /// <summary>
        /// Static, so the constructor clears it before filling keys 0 to 9.
        /// </summary>
        public static Dictionary<ParticleState, ParticleSystem> particleSystems = new Dictionary<ParticleState, ParticleSystem>();
        #endregion

        internal MenuScreen mainMenu, optionsMenu, pauseMenu;
        internal IMenuScreen menuTiles;
        internal LevelSelectScreen levelSelect;
        internal StereoEffect stereoEffect;
        /// <summary>
        /// The choice index the menu tiles currently show. UpdateGame moves it one step at a time
        /// toward mainMenu.currentChoice.
        /// </summary>
        int menuTileSlot = 0;
        /// <summary>
        /// Holds -1 while no main-menu choice is confirmed. Otherwise it is the index waiting for
        /// the fly-out to finish in ChoiceMade.
        /// </summary>
        int pendingChoice = -1;
        bool showLocalScores = true;
        /// <summary>
        /// Caches one texture per slot so storage is opened once per slot; ForgetPreview drops an
        /// entry so the next Preview reloads it.
        /// </summary>
        Dictionary<int, Texture2D> previews = new Dictionary<int, Texture2D>();

        public Pushy3D()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
            Components.Add(new TextManager(this));
            highscoreComponent = new HighscoreComponent(this);
            // The handler is attached before the component is added, so change events are not
            // missed once components start updating.
            highscoreComponent.HighscoresChanged += OnHighscoresChanged;
            Components.Add(highscoreComponent);
            ParticleSystem[] systems = { new BombParticleSystem(this, Content), new EnemyDieParticleSystem(this, Content),
                new FireParticleSystem(this, Content), new ProjectileTrailParticleSystem(this, Content),
                new SandStormParticleSystem(this, Content), new SmokePlumeParticleSystem(this, Content),
                new SnowParticleSystem(this, Content), new SpecialParticleSystem(this, Content),
                new StarParticleSystem(this, Content), new Volcano_SmokePlumeParticleSystem(this, Content) };
            particleSystems.Clear();
            for (int i = 0; i < systems.Length; i++)
            {
                particleSystems[(ParticleState)i] = systems[i];
                Components.Add(systems[i]);
            }
            // Both avatars get idx equal to their array position, 0 or 1.
            for (int i = 0; i < players.Length; i++)
            {
                players[i] = new Player();
                players[i].avatar.idx = i;
            }
            currentGameState = GameState.MainMenu;
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            menuFont = Content.Load<SpriteFont>("Fonts\\menuFont");
            Effect_NormalMapping = Content.Load<Effect>("Effects/NormalMapping");
            backgroundScrollingTexture = Content.Load<Texture2D>("Textures\\background1");
            backgroundScrollingTexture2 = Content.Load<Texture2D>("Textures\\background2");
            backgroundScrollingTexture3 = Content.Load<Texture2D>("Textures\\background3");
            stageNotExistTexture = Content.Load<Texture2D>("Textures\\stageNotExist");
            noPreviewTexture = Content.Load<Texture2D>("Textures\\noPreview");
            highscoreBackgroundTexture = Content.Load<Texture2D>("Textures\\highscoreBackground");
            highscoreOverlayTexture = Content.Load<Texture2D>("Textures\\highscoreOverlay");
            cantViewHighscores = Content.Load<Texture2D>("Textures\\cantViewHighscores");
            highscoreBackgroundLayer = new ScrollingBackground();
            highscoreBackgroundLayer.Load(GraphicsDevice, backgroundScrollingTexture2);

            // A 45-degree field of view with the viewport's aspect, for example 1280/720 ≈ 1.78,
            // clipping between 10 and 20000 units.
            cameraProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, GraphicsDevice.Viewport.AspectRatio, 10f, 20000f);
            // Builds the first view matrix from the menu camera position the field started with.
            UpdateCameraView();

            Sounds = new SoundLIB("Content/Audio/Pushy3D.xgs", "Content/Audio/Pushy3D.xwb", "Content/Audio/Pushy3D.xsb");

            Viewport viewport = GraphicsDevice.Viewport;
            mainMenu = new MenuScreen("Pushy 3D", "Textures\\menuOverlay", Choices(viewport, "Play", "Highscores", "Options", "Exit"), Content, menuFont, viewport);
            optionsMenu = new MenuScreen("Options", "Textures\\menuOverlay", Choices(viewport, "Sound effects: On", "Stereo 3D: Off", "Back"), Content, menuFont, viewport);
            pauseMenu = new MenuScreen("Paused", "Textures\\menuOverlay", Choices(viewport, "Resume", "Quit"), Content, menuFont, viewport);
            // Overwrites the placeholder option labels with the current sfxON and stereoON values.
            UpdateOptionTexts();

            // The tiles are added in the same order as the main menu choices, so tile slot i
            // stands for choice i.
            List<Menu_Object> tiles = new List<Menu_Object>();
            foreach (string name in new string[] { "tilePlay", "tileHighscores", "tileOptions", "tileExit" })
            {
                Menu_Object tile = new Menu_Object();
                tile.Texture = Content.Load<Texture2D>("Textures\\" + name);
                tiles.Add(tile);
            }
            menuTiles = new IMenuScreen(tiles, "Textures\\menuBackground");
            menuTiles.LoadContent(graphics, Content);

            levelSelect = new LevelSelectScreen();
            levelSelect.LoadContent(graphics, Content);
            // StageFile gives a relative path, so it is anchored at the application's base
            // directory for the existence check.
            while (File.Exists(Path.Combine(AppContext.BaseDirectory, StageFile(maxGameLevel))))
                maxGameLevel++;
            using (StorageContainer container = storageDevice.OpenContainer("Pushy3D"))
            {
                playerSaver.playerData saved = new playerSaver().LoadStats("player1", container);
                currentSLOT = saved.currentLevel;
                // If the save has no star coins, starCoins keeps the value it already had.
                if (saved.starCoins != null)
                    starCoins = saved.starCoins;
            }
            // A saved level of 7 with 4 stages becomes 3. With no stages the upper bound is
            // Math.Max(-1, 0) = 0, so the slot becomes 0.
            currentSLOT = (int)MathHelper.Clamp(currentSLOT, 0, Math.Max(maxGameLevel - 1, 0));

            stereoEffect = new StereoEffect(GraphicsDevice);
            stereoEffect.Initialize();
            stereoEffect.LoadContent(Content);

            // The avatars load their content before LoadPlayContent runs.
            foreach (Player p in players)
                p.avatar.LoadContent(Content);
            LoadPlayContent();

            contentLoaded = true;
            Sounds.PlayMusic("music");
        }

        /// <summary>
        /// Builds one choice per name, centred horizontally and starting below the screen, 48
        /// pixels apart. With a 720-pixel-high viewport, choice 0 starts at y 784 and choice 1 at y
        /// 832. Each choice also gets its index.
        /// </summary>
        static List<MenuChoice> Choices(Viewport viewport, params string[] names)
        {
            List<MenuChoice> choices = new List<MenuChoice>();
            for (int i = 0; i < names.Length; i++)
            {
                // Each choice flies in from below to its default position.
                choices.Add(new MenuChoice(names[i], new Vector2(viewport.Width / 2, viewport.Height + 64 + i * 48), false, menuFont, i, viewport));
            }
            return choices;
        }

        /// <summary>
        /// Slot 0 gives Content/Stages/stage1.txt, using the platform's path separator.
        /// </summary>
        internal static string StageFile(int slot)
        {
            return Path.Combine("Content", "Stages", string.Format("stage{0}.txt", slot + 1));
        }

        /// <summary>
        /// Assumes choices 0 and 1 of optionsMenu are the two toggles, in the order Choices built
        /// them.
        /// </summary>
        void UpdateOptionTexts()
        {
            optionsMenu.menuChoices[0].text = "Sound effects: " + (sfxON ? "On" : "Off");
            optionsMenu.menuChoices[1].text = "Stereo 3D: " + (stereoON ? "On" : "Off");
        }

        /// <summary>
        /// Moves the world by the negative camera position, then rotates it about Z, then Y, then
        /// X. XNA multiplies row vectors, so the matrices apply left to right.
        /// </summary>
        internal static void UpdateCameraView()
        {
            cameraViewMatrix = Matrix.CreateTranslation(-cameraPosition)
                * Matrix.CreateRotationZ(cameraRotation.Z)
                * Matrix.CreateRotationY(cameraRotation.Y)
                * Matrix.CreateRotationX(cameraRotation.X);
        }

        /// <summary>
        /// Reads the keyboard and the four pads. With no pad connected, player one's pad is made
        /// from the arrow keys and Space, so the avatar walks and pushes from the keyboard.
        /// </summary>
        static void ReadInput()
        {
            // The current state is shifted into the previous one before it is overwritten, which
            // keeps exactly one frame between them.
            previousKeyboardState = keyboardState;
            keyboardState = Keyboard.GetState();
            for (int i = 0; i < 4; i++)
            {
                previousGamepadState[i] = gamePadState[i];
                gamePadState[i] = GamePad.GetState((PlayerIndex)i);
            }
            // Only pad 0 gets the keyboard substitute. Its previous state is last frame's
            // substitute, so edges on A still work.
            if (!gamePadState[0].IsConnected)
                gamePadState[0] = PadFromKeyboard(keyboardState);
        }

        /// <summary>
        /// Each stick axis is -1, 0 or 1; holding Left and Right together gives 0, and Up gives +Y.
        /// Space maps to A, and the other buttons, triggers and DPad stay released.
        /// </summary>
        internal static GamePadState PadFromKeyboard(KeyboardState keys)
        {
            Vector2 stick = new Vector2((keys.IsKeyDown(Keys.Right) ? 1 : 0) - (keys.IsKeyDown(Keys.Left) ? 1 : 0),
                                        (keys.IsKeyDown(Keys.Up) ? 1 : 0) - (keys.IsKeyDown(Keys.Down) ? 1 : 0));
            return new GamePadState(new GamePadThumbSticks(stick, Vector2.Zero), new GamePadTriggers(0, 0),
                new GamePadButtons(keys.IsKeyDown(Keys.Space) ? Buttons.A : 0), new GamePadDPad());
        }

        /// <summary>
        /// True only on the frame when the key, or the button of the controlling pad, goes from up
        /// to down; either source is enough.
        /// </summary>
        internal static bool Pressed(Keys key, Buttons button)
        {
            int pad = (int)controllingPlayer[0];
            return (keyboardState.IsKeyDown(key) && previousKeyboardState.IsKeyUp(key))
                || (gamePadState[pad].IsButtonDown(button) && previousGamepadState[pad].IsButtonUp(button));
        }

        static bool Back()
        {
            return Pressed(Keys.Escape, Buttons.Back);
        }

        static bool Confirm()
        {
            // Space also sets A on the keyboard-made pad, so both parts can be true in the same
            // frame; the result is the same.
            return Pressed(Keys.Enter, Buttons.Start) || Pressed(Keys.Space, Buttons.A);
        }

        protected override void Update(GameTime gameTime)
        {
            // Input must be read before UpdateGame, because every Pressed check compares against
            // the state read here. The components update afterwards in base.Update.
            ReadInput();
            UpdateGame(gameTime);
            base.Update(gameTime);
        }

        /// <summary>
        /// Runs the current state from the input already read.
        /// </summary>
        internal void UpdateGame(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            Viewport viewport = GraphicsDevice.Viewport;
            // The audio engine is updated every frame, in every state.
            Sounds.audioEngine.Update();
            // Global scores are viewable only while the controlling player's pad has a signed-in
            // gamer.
            canViewGlobalScores = Gamer.SignedInGamers[controllingPlayer[0]] != null;

            switch (currentGameState)
            {
                case GameState.MainMenu:
                    Sounds.PlayMusic("music");
                    mainMenu.Update(elapsed, viewport, previousGamepadState, previousKeyboardState, true);
                    // The tiles follow the choice one slot a step, also across a wrap-around.
                    if (!menuTiles.Transitioning && menuTiles.direction == 0 && menuTileSlot != mainMenu.currentChoice)
                    {
                        // From slot 0 toward choice 2, direction becomes -1 and the slot becomes
                        // 1; once the tiles are idle again, a second step reaches 2. From slot 3
                        // toward choice 0, the slot counts down 2, 1, 0.
                        menuTiles.direction = menuTileSlot < mainMenu.currentChoice ? -1 : 1;
                        menuTileSlot -= menuTiles.direction;
                    }
                    menuTiles.Update(gameTime);
                    // Escape exits only while no choice is pending, so pressing it during a
                    // fly-out does not quit.
                    if (pendingChoice < 0 && Back())
                        Exit();
                    else if (ChoiceMade(mainMenu))
                    {
                        // These cases follow the order Choices received the names: Play,
                        // Highscores, Options, Exit.
                        switch (pendingChoice)
                        {
                            case 0:
                                EnterLevelSelect();
                                break;
                            case 1:
                                ShowHighscores(true);
                                break;
                            case 2:
                                currentGameState = GameState.Options;
                                break;
                            case 3:
                                Exit();
                                break;
                        }
                        pendingChoice = -1;
                    }
                    break;
                case GameState.Options:
                    optionsMenu.Update(elapsed, viewport, previousGamepadState, previousKeyboardState, true);
                    menuTiles.Update(gameTime);
                    // The clicked flag is cleared at once, so a toggle flips once per click and
                    // not on every frame.
                    int clicked = ClickedChoice(optionsMenu);
                    if (clicked >= 0)
                        optionsMenu.menuChoices[clicked].clicked = false;
                    if (clicked == 0)
                        sfxON = !sfxON;
                    else if (clicked == 1)
                        stereoON = !stereoON;
                    UpdateOptionTexts();
                    // Choice 2 is Back. Options returns without ChoiceMade's fly-out.
                    if (clicked == 2 || Back())
                        EnterMainMenu();
                    break;
                case GameState.LevelSelect:
                    UpdateLevelSelect(gameTime);
                    break;
                case GameState.Playing:
                    // The frame that pauses skips UpdatePlaying, so the stage does not advance on
                    // the Escape frame.
                    if (Back())
                    {
                        currentGameState = GameState.Paused;
                        Sounds.PauseMusic();
                    }
                    else
                        UpdatePlaying(gameTime);
                    break;
                case GameState.Paused:
                    pauseMenu.Update(elapsed, viewport, previousGamepadState, previousKeyboardState, true);
                    int choice = ClickedChoice(pauseMenu);
                    if (choice >= 0)
                        pauseMenu.menuChoices[choice].clicked = false;
                    if (choice == 0 || Back())
                    {
                        currentGameState = GameState.Playing;
                        Sounds.ResumeMusic();
                    }
                    else if (choice == 1)
                    {
                        // Music is resumed before the stage ends, so the level select does not
                        // start with paused music.
                        Sounds.ResumeMusic();
                        EndStage();
                        EnterLevelSelect();
                    }
                    break;
                case GameState.highscore:
                    UpdateHighscores(elapsed);
                    break;
            }
        }

        /// <summary>
        /// A confirmed choice sends every choice flying off and fades the backdrop; once they are
        /// all off screen the choice is reported and the menu is set to fly back in next time.
        /// </summary>
        bool ChoiceMade(MenuScreen menu)
        {
            if (pendingChoice < 0)
            {
                pendingChoice = ClickedChoice(menu);
                if (pendingChoice < 0)
                    return false;
                for (int i = 0; i < menu.menuChoices.Count; i++)
                    menu.menuChoices[i].dir = i % 2 == 0 ? MenuChoice.transitionDirection.left : MenuChoice.transitionDirection.right;
                menu.bgTextureAlphaGoal = 0f;
                return false;
            }
            // In the second phase, it reports false on every frame while any choice is still
            // moving.
            foreach (MenuChoice c in menu.menuChoices)
                if (c.transitioning)
                    return false;
            foreach (MenuChoice c in menu.menuChoices)
            {
                // Clears the flags, so the same choice is not picked up again the next time the
                // menu is shown.
                c.clicked = false;
                c.dir = MenuChoice.transitionDirection.none;
            }
            menu.bgTextureAlphaGoal = 1f;
            return true;
        }

        /// <summary>
        /// The index of the first clicked choice, or -1.
        /// </summary>
        static int ClickedChoice(MenuScreen menu)
        {
            for (int i = 0; i < menu.menuChoices.Count; i++)
                if (menu.menuChoices[i].clicked)
                    return i;
            return -1;
        }

        internal void EnterMainMenu()
        {
            TextManager.Global.RemoveAllText();
            offsetY = 0;
            menuTiles.ResetMenuPositions();
            menuTileSlot = 0;
            // Deselects the old choice before selecting choice 0, so only one choice stays
            // selected.
            mainMenu.menuChoices[mainMenu.currentChoice].selected = false;
            mainMenu.currentChoice = 0;
            mainMenu.menuChoices[0].selected = true;
            // Starts the backdrop transparent, while ChoiceMade left its goal at 1.
            mainMenu.bgTextureAlpha = 0f;
            cameraPosition = menuCameraPosition;
            cameraRotation = Vector3.Zero;
            UpdateCameraView();
            currentGameState = GameState.MainMenu;
        }

        internal void EnterLevelSelect()
        {
            cameraPosition = menuCameraPosition;
            cameraRotation = Vector3.Zero;
            UpdateCameraView();
            // The flag is set so the level select can refresh its tile textures.
            levelSelect.texturesNeedUpdate = true;
            currentGameState = GameState.LevelSelect;
        }

        /// <summary>
        /// The saved screenshot of a stage, a plain texture for a stage without one, and the
        /// not-exist texture outside the stages.
        /// </summary>
        internal Texture2D Preview(int slot)
        {
            // This also handles the neighbours UpdateLevelSelect requests at the ends: slot -1
            // when on the first stage, and slot maxGameLevel when on the last.
            if (slot < 0 || slot >= maxGameLevel)
                return stageNotExistTexture;
            if (!previews.ContainsKey(slot))
            {
                using (StorageContainer container = storageDevice.OpenContainer("Pushy3D"))
                {
                    // A missing screenshot is cached as noPreviewTexture, so storage is not
                    // reopened for that slot until ForgetPreview.
                    previews[slot] = new Screenshot().LoadScreenshot(CurrentMode + slot, container, graphics) ?? noPreviewTexture;
                }
            }
            return previews[slot];
        }

        internal void ForgetPreview(int slot)
        {
            previews.Remove(slot);
        }

        void UpdateLevelSelect(GameTime gameTime)
        {
            int pad = (int)controllingPlayer[0];
            // The stick counts only when it crosses 0.5 from at or below to above. Moving from 0.3
            // to 0.8 triggers, but holding it from 0.8 to 0.9 does not.
            bool right = Pressed(Keys.Right, Buttons.DPadRight) || (gamePadState[pad].ThumbSticks.Left.X > 0.5f && previousGamepadState[pad].ThumbSticks.Left.X <= 0.5f);
            bool left = Pressed(Keys.Left, Buttons.DPadLeft) || (gamePadState[pad].ThumbSticks.Left.X < -0.5f && previousGamepadState[pad].ThumbSticks.Left.X >= -0.5f);
            // Movement input is ignored while the tiles slide, so each step waits for the previous
            // slide to finish. At stage 0 and at the last stage, the move in that direction is
            // refused.
            if (!levelSelect.Transitioning && levelSelect.direction == 0)
            {
                // The next stage's tile comes from the right, so moving right shifts the tiles one
                // slot down.
                if (right && currentSLOT < maxGameLevel - 1)
                {
                    currentSLOT++;
                    levelSelect.direction = -1;
                    if (sfxON)
                        Sounds.PlaySound("navigate");
                }
                else if (left && currentSLOT > 0)
                {
                    currentSLOT--;
                    levelSelect.direction = 1;
                    if (sfxON)
                        Sounds.PlaySound("navigate");
                }
            }
            // The neighbour previews are passed as left, centre and right around the current slot.
            levelSelect.Update(gameTime, Preview(currentSLOT - 1), Preview(currentSLOT), Preview(currentSLOT + 1));
            if (Back())
                EnterMainMenu();
            else if (Confirm() || Pressed(Keys.A, Buttons.A))
            {
                if (sfxON)
                    Sounds.PlaySound("click_3");
                // Loads the stage at the currently highlighted slot.
                LoadStage(currentSLOT);
            }
        }

        #region Highscores page
        /// <summary>
        /// Rebuilds the whole page: clears all text, adds the title, then adds one line per score,
        /// and resets scrolling to the top.
        /// </summary>
        internal void ShowHighscores(bool local)
        {
            showLocalScores = local;
            offsetY = 0;
            TextManager.Global.RemoveAllText();
            // The title's own copy is transparent; TextManager repeats it in yellow.
            TextManager.Global.NewText(local ? "Local highscores" : "Global highscores", new Vector2(200, 210), Color.Transparent);
            if (local)
            {
                List<HighscoreData> scores;
                using (StorageContainer container = storageDevice.OpenContainer("Pushy3D"))
                {
                    // A null list from the saver leaves the page with only its title.
                    scores = new HighscoreSaver().LoadStats("highscores", container);
                }
                if (scores != null)
                    foreach (HighscoreData d in scores)
                        TextManager.Global.NewText(LocalEntry(d), Vector2.Zero);
            }
            else
            {
                foreach (Highscore h in highscoreComponent.Highscores)
                    TextManager.Global.NewText(string.Format("{0} {1} {2:dd/MM/yyyy}", h.Gamer, h.Score, h.When), Vector2.Zero);
            }
            currentGameState = GameState.highscore;
        }

        /// <summary>
        /// The global page shows new entries as they arrive.
        /// </summary>
        void OnHighscoresChanged(HighscoreComponent sender, Highscore highestScore)
        {
            // Only the global page is refreshed; the local page and the other states ignore the
            // event.
            if (currentGameState == GameState.highscore && !showLocalScores)
                ShowHighscores(false);
        }

        internal static string LocalEntry(HighscoreData d)
        {
            // Day and month are padded to two digits, so 5 becomes 05; the year is written as
            // stored.
            return string.Format("{0} {1} {2:00}/{3:00}/{4}", d.scoreOwner, d.score, d.day, d.month, d.year);
        }

        void UpdateHighscores(float elapsed)
        {
            // The background scrolls by elapsed times 30, which is 30 per second of play.
            highscoreBackgroundLayer.UpdateX(elapsed * 30f);
            // The else-if chain handles at most one action per frame. Down has no upper limit,
            // while Up stops at 0; with a line spacing of 30, each press moves 300.
            if (Pressed(Keys.Left, Buttons.DPadLeft) || Pressed(Keys.Right, Buttons.DPadRight))
                ShowHighscores(!showLocalScores);
            else if (Pressed(Keys.Down, Buttons.DPadDown))
                offsetY += 10 * menuFont.LineSpacing;
            else if (Pressed(Keys.Up, Buttons.DPadUp))
                offsetY = Math.Max(0, offsetY - 10 * menuFont.LineSpacing);
            else if (Back() || Confirm())
                EnterMainMenu();
        }
        #endregion

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            switch (currentGameState)
            {
                case GameState.MainMenu:
                case GameState.Options:
                    menuTiles.Draw(gameTime, graphics, spriteBatch);
                    (currentGameState == GameState.MainMenu ? mainMenu : optionsMenu).Draw(spriteBatch);
                    break;
                case GameState.LevelSelect:
                    levelSelect.Draw(gameTime, graphics, spriteBatch);
                    break;
                case GameState.Playing:
                case GameState.Paused:
                    // In stereo, the scene is rendered once for the red pass and once for the cyan
                    // pass, and then the two are combined.
                    if (stereoON)
                    {
                        stereoEffect.DrawRed();
                        DrawScene(gameTime);
                        stereoEffect.DrawCyan();
                        DrawScene(gameTime);
                        stereoEffect.DrawFinal();
                    }
                    else
                        DrawScene(gameTime);
                    // The HUD is drawn after the stereo combine, so it appears once and is not
                    // doubled. Paused draws the last stage state, because UpdatePlaying does not
                    // run while paused.
                    DrawHud();
                    if (currentGameState == GameState.Paused)
                        pauseMenu.Draw(spriteBatch);
                    break;
            }
            // The components, such as the particle systems and the text manager, draw after the
            // state's own drawing.
            base.Draw(gameTime);
        }
    }
}
