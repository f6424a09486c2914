/*
 * Builds and runs a stage of the block-pushing game. LoadStage turns the lines of a stage file
 * into blocks, enemies, powerups, an ice grid, start cells and ambient particle systems, then sets
 * the camera, resets the players and starts the drop-in. Each update, UpdatePlaying ticks popups
 * and timers, then updates players, blocks, enemies and snowballs in that order, and ends the
 * stage on a clear or a game over. Every moving body claims cells through gridLoc; Advance moves
 * it there and asks a blocked predicate before each claim (Taken for blocks, EnemyBlocked for
 * enemies). ClearStage asks for a screenshot, which DrawHud takes on the next draw, and EndStage
 * empties the shared lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using SkinnedModel;

namespace Pushy3D
{
    /// <summary>
    /// Stages: building one from its stage file, the rules of play, and drawing the board.
    /// A stage file holds one character a cell: # wall, B block, K breakable block, O bomb, c coin,
    /// C special coin, ^ spike, i ice, s snake, m snowman, r spider, j jack-in-the-box,
    /// L lightning, h cherry, b banana, g grape, l lollypop, u burger, 1 and 2 the player starts,
    /// anything else plain floor. A line "particle Type column height row looping maxParticles"
    /// places an ambient particle system (Type a ParticleState, the place in cells).
    /// Speeds (Speed, moveSpeed) are distances per 1/60 s update.
    /// </summary>
    public partial class Pushy3D
    {
        /// <summary>
        /// Distance between neighbouring cell centres. CellCentre multiplies a cell by it and
        /// CellOf divides and rounds, so cell (3, 2) sits at world (3 * Cell, 0, 2 * Cell).
        /// </summary>
        static readonly float Cell = 2 * Block.size;
        /// <summary>
        /// Half-widths for Touches. A block's half-width is Block.size, so a player touches a block
        /// once their centres are closer than 1.6 * Block.size (0.8 of a cell) on both X and Z.
        /// </summary>
        static readonly float PlayerHalf = Block.size * 0.6f, EnemyHalf = Block.size * 0.6f;
        /// <summary>
        /// A character's index here is cast straight to Enemy.enemyType and also picks its model in
        /// EnemyModels, so the orders of both must match. For powerups the index picks the model in
        /// PowerupModels, and the index plus one is the powerup_type.
        /// </summary>
        const string EnemyChars = "smrj", PowerupChars = "Lhbglu";
        static readonly string[] EnemyModels = { "snake", "snowman", "spider", "jackInTheBox" };
        static readonly string[] PowerupModels = { "lightning", "cherry", "banana", "grape", "lollypop", "burger" };
        /// <summary>
        /// Collect reads this with pType - 2. AddObject sets pType to the character's index plus
        /// one, so 'h' (index 1, pType 2) is worth 100 and 'u' (index 5, pType 6) is worth 500.
        /// </summary>
        static readonly int[] FruitPoints = { 100, 200, 300, 400, 500 };
        /// <summary>
        /// One flag per stage slot, set when that stage's special coin is collected and written out
        /// with the progress in ClearStage.
        /// </summary>
        internal static bool[] starCoins = new bool[200];

        /// <summary>
        /// Filled by LoadPlayContent. AddObject, NewBlock, ResetPlayer and Throw all index it, so
        /// the content must be loaded before any stage is built.
        /// </summary>
        Dictionary<string, Model> models = new Dictionary<string, Model>();
        Texture2D stageColor, stageNormal, tutorialTexture;
        Level floor = new Level(), iceTile = new Level();
        Matrix floorWorld;
        internal List<Block> blocks = new List<Block>();
        internal List<Enemy> enemies = new List<Enemy>();
        internal List<Powerup> powerups = new List<Powerup>();
        internal List<Snowball> snowballs = new List<Snowball>();
        internal List<SpiderWeb> webs = new List<SpiderWeb>();
        /// <summary>
        /// Each snowball's trail emitter. Throw adds the entry and UpdateSnowballs removes it
        /// together with the snowball, because UpdateSnowballs indexes it for every live snowball.
        /// </summary>
        Dictionary<Snowball, ParticleEmitter> trails = new Dictionary<Snowball, ParticleEmitter>();
        List<particleSystemObject> ambientSystems = new List<particleSystemObject>();
        List<TextObject> popups = new List<TextObject>();
        /// <summary>
        /// Indexed [column, row]. LoadStage sizes it to the board, and the player's cell is read
        /// from it on each update.
        /// </summary>
        internal bool[,] ice = new bool[0, 0];
        int boardW, boardH, stageSlot;
        /// <summary>
        /// Player start cells. They are reset to cell (0, 0) on each load, so a stage without a '1'
        /// or a '2' starts that player in the corner.
        /// </summary>
        Vector2[] starts = new Vector2[2];
        /// <summary>
        /// Player 1 is always in play. Player 2 joins when their pad is connected, at load time or
        /// later in UpdatePlaying.
        /// </summary>
        internal bool[] inPlay = new bool[2];
        /// <summary>
        /// dropHeight lifts the blocks, enemies and powerups in DrawScene while they fall in.
        /// clearTimer counts the pause after a clear. stageTime counts only the seconds of real
        /// play.
        /// </summary>
        internal float stageTime, clearTimer, dropHeight;
        internal bool stageCleared;
        /// <summary>
        /// Set by ClearStage and consumed by the next DrawHud.
        /// </summary>
        bool screenshotPending;
        /// <summary>
        /// Kept so DrawHud can draw the board again after taking the screenshot.
        /// </summary>
        GameTime lastDrawTime = new GameTime();
        Random random = new Random();

        void LoadPlayContent()
        {
            List<string> names = new List<string>(EnemyModels);
            names.AddRange(PowerupModels);
            names.AddRange(new[] { "block", "wall", "breakable", "bomb", "coin",
                "specialCoin", "spike", "ice", "snowball", "web", "player", "floor" });
            foreach (string name in names)
                models[name] = Content.Load<Model>("Models\\" + name);
            stageColor = Content.Load<Texture2D>("Textures\\stageColor");
            stageNormal = Content.Load<Texture2D>("Textures\\stageNormal");
            tutorialTexture = Content.Load<Texture2D>("Textures\\tutorial");
            floor.model = models["floor"];
            iceTile.model = models["ice"];
            iceTile.scale = Block.size;
        }

        internal void LoadStage(int slot)
        {
            // Reads every line of the slot's stage file from the application's directory.
            LoadStage(File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, StageFile(slot))), slot);
        }

        /// <summary>
        /// Builds the board from the lines of a stage file and starts playing it.
        /// </summary>
        internal void LoadStage(string[] lines, int slot)
        {
            // AddObject appends to the shared lists, so the previous stage's objects must be
            // cleared first.
            EndStage();
            stageSlot = slot;
            // Blank lines and particle lines are skipped, so the z-th remaining line is row z
            // wherever particle lines sit. The particle test does not trim, so an indented
            // particle line becomes a board row.
            List<string> rows = new List<string>();
            foreach (string line in lines)
                if (line.Trim().Length > 0 && !line.StartsWith("particle "))
                    rows.Add(line);
            // The board is as wide as its longest row; shorter rows leave their missing cells as
            // plain floor. For example, rows "#####" and "#1#" give boardW 5, and cells (3, 1) and
            // (4, 1) stay empty.
            boardH = rows.Count;
            boardW = 0;
            foreach (string row in rows)
                if (row.Length > boardW)
                    boardW = row.Length;
            ice = new bool[boardW, boardH];
            starts[0] = starts[1] = Vector2.Zero;
            // The character in row z, column x becomes cell (x, z), which sits at world X = x *
            // Cell, Z = z * Cell.
            for (int z = 0; z < boardH; z++)
                for (int x = 0; x < rows[z].Length; x++)
                    AddObject(rows[z][x], new Vector2(x, z));
            foreach (string line in lines)
            {
                if (!line.StartsWith("particle "))
                    continue;
                // The fields are the type name, then column, height and row. A line with fewer
                // than seven fields, or a value that fails to parse, throws here, before the stage
                // is started.
                string[] p = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                particleSystemObject ps = new particleSystemObject();
                ps.pType = (ParticleState)Enum.Parse(typeof(ParticleState), p[1]);
                // The height is scaled by Cell too: "particle Snow 2 3 4 true 50" sits at (2 *
                // Cell, 3 * Cell, 4 * Cell).
                ps.position = new Vector3(Float(p[2]), Float(p[3]), Float(p[4])) * Cell;
                ps.looping = bool.Parse(p[5]);
                ps.MaxParticles = int.Parse(p[6]);
                ambientSystems.Add(ps);
            }

            // Cell centres run from 0 to (boardW - 1) * Cell, so the middle is half of that. A
            // board 10 wide centres at 4.5 * Cell.
            Vector3 centre = new Vector3(boardW - 1, 0, boardH - 1) * Cell / 2;
            // Scales the floor model by half the board's extent in X and Z and moves it to the
            // board's centre.
            floorWorld = Matrix.CreateScale(boardW * Cell / 2, 1, boardH * Cell / 2) * Matrix.CreateTranslation(centre);
            // The view distance is the larger of the board's width and 1.6 times its depth in
            // world units, looking down at 60 degrees.
            float distance = Math.Max(boardW * Cell, boardH * Cell * 1.6f), pitch = MathHelper.ToRadians(60);
            cameraRotation = new Vector3(pitch, 0, 0);
            // Puts the camera up and towards +Z from the centre along the pitch: at distance 100
            // it is 86.6 up and 50 back.
            cameraPosition = centre + new Vector3(0, (float)Math.Sin(pitch), (float)Math.Cos(pitch)) * distance;
            UpdateCameraView();

            inPlay[0] = true;
            inPlay[1] = gamePadState[(int)controllingPlayer[1]].IsConnected;
            // Both players are reset, so player 2 is ready at their start if they join later.
            for (int i = 0; i < players.Length; i++)
                ResetPlayer(i);
            stageTime = 0;
            // Objects start 1200 above the board. UpdatePlaying holds play until they land.
            dropHeight = 1200;
            objectsSTATE = objectTransitionState.dropping;
            // The tutorial page shows only on slot 0 and holds play until it is confirmed.
            showingTutorial = slot == 0;
            currentGameState = GameState.Playing;
        }

        static float Float(string s)
        {
            // The invariant culture makes "1.5" parse the same whatever the machine's locale.
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The switch adds blocks, ice and start cells. Enemy and powerup characters fall through
        /// it to the tests below, and any other character adds nothing.
        /// </summary>
        void AddObject(char ch, Vector2 cell)
        {
            Block b = null;
            switch (ch)
            {
                case '#':
                    b = NewBlock(cell, "wall");
                    break;
                case 'B':
                    b = NewBlock(cell, "block");
                    // moveable blocks can be pushed and bombable ones are removed by a blast.
                    // Walls have neither flag, so they stop blocks and survive bombs.
                    b.moveable = b.bombable = true;
                    break;
                case 'K':
                    b = NewBlock(cell, "breakable");
                    // A breakable block shatters when it is pushed against something (see Push).
                    b.moveable = b.breakable = b.bombable = true;
                    break;
                case 'O':
                    b = NewBlock(cell, "bomb");
                    // A bomb can be pushed and is armed by its first push; it is not bombable
                    // itself, so one blast does not set off another.
                    b.moveable = b.isBomb = true;
                    break;
                case 'c':
                    b = NewBlock(cell, "coin");
                    b.isCoin = true;
                    break;
                case 'C':
                    b = NewBlock(cell, "specialCoin");
                    // Coins stay in blocks. They stop sliding blocks through Taken, but players
                    // walk onto them and collect them.
                    b.isSpecialCoin = b.isSpecial = true;
                    break;
                case '^':
                    b = NewBlock(cell, "spike");
                    b.isSpikeBlock = true;
                    break;
                case 'i':
                    ice[(int)cell.X, (int)cell.Y] = true;
                    break;
                case '1':
                case '2':
                    // '1' maps to index 0 and '2' to index 1. If a character appears twice, the
                    // last one wins.
                    starts[ch - '1'] = cell;
                    break;
            }
            if (EnemyChars.IndexOf(ch) >= 0)
            {
                Enemy e = new Enemy();
                e.myType = (Enemy.enemyType)EnemyChars.IndexOf(ch);
                e.model = models[EnemyModels[(int)e.myType]];
                if (e.myType == Enemy.enemyType.snowman)
                {
                    // The snowman model's Tag holds its skinning data. Only the first clip the
                    // dictionary enumerates is started; the loop breaks after one.
                    SkinningData sd = (SkinningData)e.model.Tag;
                    e.animationPlayer = new AnimationPlayer(sd);
                    foreach (AnimationClip clip in sd.AnimationClips.Values)
                    {
                        e.animationPlayer.StartClip(clip);
                        break;
                    }
                }
                Place(e, cell);
                enemies.Add(e);
            }
            else if (PowerupChars.IndexOf(ch) >= 0)
            {
                Powerup p = new Powerup();
                p.pType = (Powerup.powerup_type)(PowerupChars.IndexOf(ch) + 1);
                p.model = models[PowerupModels[PowerupChars.IndexOf(ch)]];
                // Powerups are half a block in scale, and each disappears after 30 seconds of play
                // unless it is collected.
                p.scale = Block.size / 2;
                p.lifeTime = 30;
                Place(p, cell);
                powerups.Add(p);
            }
        }

        /// <summary>
        /// Adds the block to blocks at once and returns it so the caller can set its flags.
        /// </summary>
        Block NewBlock(Vector2 cell, string model)
        {
            Block b = new Block();
            b.model = models[model];
            b.scale = Block.size;
            Place(b, cell);
            blocks.Add(b);
            return b;
        }

        static void Place(GameObject o, Vector2 cell)
        {
            // gridLoc is the cell the object claims. Here it matches its position, but Advance
            // later moves gridLoc one cell ahead of a moving body.
            o.gridLoc = cell;
            o.position = CellCentre(cell);
            o.alive = true;
        }

        static Vector3 CellCentre(Vector2 cell)
        {
            return new Vector3(cell.X * Cell, 0, cell.Y * Cell);
        }

        static Vector2 CellOf(Vector3 position)
        {
            // Rounds to the nearest cell: X = 1.6 * Cell is column 2. A position left of or above
            // the board gives a negative cell, which InBoard rejects.
            return new Vector2((float)Math.Round(position.X / Cell), (float)Math.Round(position.Z / Cell));
        }

        static bool Touches(Vector3 a, float halfA, Vector3 b, float halfB)
        {
            // A square overlap test on X and Z only; height is ignored. Edges that only touch do
            // not count: with half-widths 6 and 10, the centres must be less than 16 apart on both
            // axes.
            return Math.Abs(a.X - b.X) < halfA + halfB && Math.Abs(a.Z - b.Z) < halfA + halfB;
        }

        static bool Near(Vector2 a, Vector2 b)
        {
            // True for the same cell and all eight neighbours, diagonals included.
            return Math.Abs(a.X - b.X) <= 1 && Math.Abs(a.Y - b.Y) <= 1;
        }

        bool InBoard(Vector2 cell)
        {
            return cell.X >= 0 && cell.Y >= 0 && cell.X < boardW && cell.Y < boardH;
        }

        /// <summary>
        /// A player still on the board (not out of lives).
        /// </summary>
        bool Active(int i)
        {
            // Also true while the last faint plays out (Lives 0 but RespawnTimer still running),
            // so the player stays drawn until the faint ends.
            return inPlay[i] && (players[i].Lives > 0 || players[i].RespawnTimer > 0);
        }

        /// <summary>
        /// Taken for a sliding block: off the board, another block's cell or a player's cell.
        /// </summary>
        bool Taken(GameObject block, Vector2 cell)
        {
            // Other blocks are found by gridLoc, so coins and blocks already heading into the cell
            // count. Players are found by the cell nearest their position.
            if (!InBoard(cell) || AnyAt(blocks, cell, block))
                return true;
            for (int i = 0; i < players.Length; i++)
                if (Active(i) && CellOf(players[i].position) == cell)
                    return true;
            return false;
        }

        /// <summary>
        /// Whether one of the objects, other than except, has claimed the cell.
        /// </summary>
        static bool AnyAt(IEnumerable<GameObject> objects, Vector2 cell, GameObject except)
        {
            // Matching on gridLoc means a moving object holds its next cell as soon as Advance
            // claims it, before it arrives.
            foreach (GameObject o in objects)
                if (o != except && o.gridLoc == cell)
                    return true;
            return false;
        }

        void ResetPlayer(int i)
        {
            // Clears motion and timers and moves the player to their start. Lives and score carry
            // over unless the player is out of lives.
            Player p = players[i];
            p.model = models["player"];
            p.scale = Block.size;
            p.position = CellCentre(starts[i]);
            p.rotation = p.offsetRotation = p.velocity = Vector3.Zero;
            p.RespawnTimer = p.SpeedupTimer = p.stuckInWebTimer = p.iceSpeed = 0;
            p.pushing = p.readyToPush = p.canPush = p.onIce = false;
            SignedInGamer gamer = Gamer.SignedInGamers[controllingPlayer[i]];
            // Uses the gamertag of the signed-in gamer on that controller, otherwise "Player 1" or
            // "Player 2".
            p.Name = gamer != null ? gamer.Gamertag : "Player " + (i + 1);
            p.currentLevel = stageSlot;
            if (p.Lives <= 0)
            {
                // Left while fainting with no lives left: a new run.
                p.Lives = 3;
                p.Score = 0;
            }
            p.avatar.PlayRandomIdle();
        }

        internal void UpdatePlaying(GameTime gameTime)
        {
            // Speeds are given per 1/60 s update, so step scales them to the real frame: 1 at 60
            // fps, 2 at 30 fps.
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds, step = dt * 60;
            foreach (TextObject t in popups)
                t.Update();
            // Walks the list backwards so removing an item does not skip the next one.
            for (int n = popups.Count - 1; n >= 0; n--)
                if (!popups[n].active)
                    popups.RemoveAt(n);
            // An ambient system gives MaxParticles every ten seconds of play; one that does not
            // loop stops after the first MaxParticles.
            foreach (particleSystemObject a in ambientSystems)
                while (a.active && a.ParticleCount < stageTime * a.MaxParticles / 10)
                {
                    // Snow and sand storms fall over the whole board from the system's height.
                    Vector3 at = a.pType == ParticleState.Snow || a.pType == ParticleState.SandStorm
                        ? new Vector3((float)random.NextDouble() * boardW * Cell, a.position.Y, (float)random.NextDouble() * boardH * Cell) : a.position;
                    particleSystems[a.pType].AddParticle(at, Vector3.Zero);
                    // The loop runs until the count reaches stageTime * MaxParticles / 10: with
                    // MaxParticles 50, 20 particles after 4 seconds. stageTime is frozen during
                    // the drop, the tutorial and the clear pause, so ambient emission pauses with
                    // it.
                    a.ParticleCount++;
                    if (!a.looping && a.ParticleCount >= a.MaxParticles)
                        a.active = false;
                }
            // A second pad plugged in mid-stage brings player 2 in at their start cell.
            if (!inPlay[1] && gamePadState[(int)controllingPlayer[1]].IsConnected)
            {
                inPlay[1] = true;
                ResetPlayer(1);
            }

            if (objectsSTATE == objectTransitionState.dropping)
            {
                // Falling 2400 per second from 1200, the objects land after half a second.
                dropHeight = Math.Max(0, dropHeight - dt * 2400);
                if (dropHeight == 0)
                    objectsSTATE = objectTransitionState.finished;
            }
            if (showingTutorial && Confirm())
                showingTutorial = false;
            // While paused, only the avatars animate. clearTimer runs down in every pause but
            // matters only after a clear, when ClearStage has set it to 3 seconds.
            if (stageCleared || showingTutorial || objectsSTATE == objectTransitionState.dropping)
            {
                for (int i = 0; i < players.Length; i++)
                    if (Active(i))
                        players[i].avatar.Update(gameTime, controllingPlayer[i], false);
                clearTimer -= dt;
                if (stageCleared && clearTimer <= 0)
                {
                    EndStage();
                    // Moves to the next slot, kept within 0 to maxGameLevel - 1, so the last stage
                    // leads back to itself.
                    currentSLOT = Math.Max(0, Math.Min(stageSlot + 1, maxGameLevel - 1));
                    EnterLevelSelect();
                }
                return;
            }

            stageTime += dt;
            foreach (SpiderWeb w in webs)
                w.remainingTime -= dt;
            for (int n = webs.Count - 1; n >= 0; n--)
                if (webs[n].remainingTime <= 0)
                    webs.RemoveAt(n);
            foreach (Powerup p in powerups)
            {
                p.lifeTime -= dt;
                p.rotation.Y += dt * 2;
            }
            for (int n = powerups.Count - 1; n >= 0; n--)
                if (powerups[n].lifeTime <= 0)
                    powerups.RemoveAt(n);
            // Players move first, so a push that lands this update is also slid by UpdateBlocks in
            // the same update.
            for (int i = 0; i < players.Length; i++)
                if (Active(i))
                    UpdatePlayer(i, gameTime, dt, step);
            UpdateBlocks(dt, step);
            UpdateEnemies(gameTime, dt, step);
            UpdateSnowballs(gameTime, step);

            // The clear is checked first, so killing the last enemy in the update that costs the
            // last life still clears the stage. A stage with no enemies clears on its first update
            // of play.
            if (enemies.Count == 0)
                ClearStage();
            else if (!Active(0) && !Active(1))
                GameOver();
        }

        void UpdatePlayer(int i, GameTime gameTime, float dt, float step)
        {
            Player p = players[i];
            int pad = (int)controllingPlayer[i];
            // The speed-up counts down and stops at zero.
            p.SpeedupTimer = Math.Max(0, p.SpeedupTimer - dt);
            if (p.stuckInWebTimer > 0)
            {
                p.stuckInWebTimer -= dt;
                if (p.stuckInWebTimer <= 0)
                {
                    // Let go: the web's animation ends with it.
                    p.stuckInWebTimer = 0;
                    p.avatar.PlayRandomIdle();
                }
            }
            // The fainting player lies flat (a quarter turn about X) for the two seconds set by
            // Hurt. They then stand again at their start if lives remain; otherwise Active turns
            // false and they leave the board.
            if (p.RespawnTimer > 0)
            {
                p.RespawnTimer -= dt;
                p.offsetRotation.X = MathHelper.PiOver2;
                if (p.RespawnTimer <= 0)
                {
                    p.RespawnTimer = 0;
                    p.offsetRotation.X = 0;
                    if (p.Lives > 0)
                    {
                        p.position = CellCentre(starts[i]);
                        p.avatar.PlayRandomIdle();
                    }
                }
                p.avatar.Update(gameTime, controllingPlayer[i], false);
                return;
            }

            // Walking: the stick past half tilt, faster with the speed-up; on ice the last walk
            // carries on once the stick is let go, until something blocks it.
            AvatarHelper.AnimationType anim = p.avatar.currentType;
            // No walking while stuck in a web or while the push, faint or web animation plays.
            bool held = p.stuckInWebTimer > 0 || anim == AvatarHelper.AnimationType.Push
                || anim == AvatarHelper.AnimationType.Faint || anim == AvatarHelper.AnimationType.StuckInWeb;
            Vector2 stick = gamePadState[pad].ThumbSticks.Left;
            // The speed-up multiplies the walking speed by 1.5, so a Speed of 2 becomes 3 per
            // update.
            float speed = p.Speed * (p.SpeedupTimer > 0 ? 1.5f : 1f);
            // TryMove keeps the player's cell on the board, so this index stays in range.
            p.onIce = ice[(int)CellOf(p.position).X, (int)CellOf(p.position).Y];
            p.isWalking = !held && stick.Length() > 0.5f;
            if (p.isWalking)
            {
                stick.Normalize();
                // Stick up maps to -Z, away from the camera, which sits on the board's +Z side.
                // The yaw is worked out so that facing, below, gives back this same direction.
                p.velocity = new Vector3(stick.X, 0, -stick.Y);
                p.rotation.Y = (float)Math.Atan2(-p.velocity.X, -p.velocity.Z);
                // iceSpeed is the speed actually moved. Off ice it drops to 0 as soon as the stick
                // is released; on ice it keeps the last walk's speed and direction.
                p.iceSpeed = speed;
            }
            else if (!p.onIce || held)
                p.iceSpeed = 0;
            if (p.iceSpeed > 0)
            {
                Vector3 move = p.velocity * p.iceSpeed * step;
                // Each axis is tried on its own, so a block that stops one axis still lets the
                // player slide along it on the other. If either axis is stopped, the slide ends;
                // walking sets the speed again on the next update.
                bool blocked = move.X != 0 && !TryMove(p, new Vector3(move.X, 0, 0));
                if (move.Z != 0 && !TryMove(p, new Vector3(0, 0, move.Z)))
                    blocked = true;
                if (blocked)
                    p.iceSpeed = 0;
                // Walking along one axis eases the other onto the cell's centre line, so the
                // player slips into corridors.
                Vector3 off = CellCentre(CellOf(p.position)) - p.position;
                // The easing is limited to this update's move. For example, moving 3 along X while
                // 5 off the row's centre line corrects Z by 3 now and by 2 on the next update.
                float ease = Math.Abs(move.X) + Math.Abs(move.Z);
                // Easing happens only when the move runs along a single axis; a diagonal move is
                // not eased.
                if (Math.Abs(move.Z) < 0.01f)
                    TryMove(p, new Vector3(0, 0, MathHelper.Clamp(off.Z, -ease, ease)));
                if (Math.Abs(move.X) < 0.01f)
                    TryMove(p, new Vector3(MathHelper.Clamp(off.X, -ease, ease), 0, 0));
            }

            Collect(i);
            foreach (SpiderWeb w in webs)
                if (p.stuckInWebTimer <= 0 && Touches(p.position, PlayerHalf, w.position, SpiderWeb.size / 2))
                {
                    p.stuckInWebTimer = w.remainingTime;
                    p.iceSpeed = 0;
                    p.avatar.PlayOtherAnimation(6);
                }

            // Pushing: facing a moveable block next to him sets canPush, A starts the push and
            // the block goes once the avatar's push animation has played (readyToPush).
            Vector3 facing = new Vector3(-(float)Math.Sin(p.rotation.Y), 0, -(float)Math.Cos(p.rotation.Y));
            // Snaps the facing to its larger axis: facing (0.8, -0.6) pushes towards +X.
            Vector2 dir = Math.Abs(facing.X) > Math.Abs(facing.Z) ? new Vector2(Math.Sign(facing.X), 0) : new Vector2(0, Math.Sign(facing.Z));
            Vector2 front = CellOf(p.position) + dir;
            Block target = null;
            // The block in front must be moveable, at rest, and close to the player; the first
            // match is taken.
            foreach (Block b in blocks)
                if (b.gridLoc == front && b.moveable && b.xVel == 0 && b.zVel == 0
                    && Vector3.Distance(b.position, p.position) < Block.size + PlayerHalf + 8)
                {
                    target = b;
                    break;
                }
            p.canPush = target != null && !held;
            // The push starts only on the update A goes down, so holding A does not repeat it.
            if (p.canPush && gamePadState[pad].IsButtonDown(Buttons.A) && previousGamepadState[pad].IsButtonUp(Buttons.A))
                p.pushing = true;
            else if (!p.canPush && anim != AvatarHelper.AnimationType.Push)
                p.pushing = false;
            p.avatar.Update(gameTime, controllingPlayer[i], p.SpeedupTimer > 0);
            // The target is found again on every update, so if no block stands in front when the
            // animation ends, the push does nothing.
            if (p.readyToPush)
            {
                p.readyToPush = p.pushing = false;
                if (target != null)
                    Push(target, dir, i);
            }
        }

        /// <summary>
        /// Moves the player unless that walks him into a block (coins excepted) or off the board;
        /// walking into a spike hurts.
        /// </summary>
        bool TryMove(Player p, Vector3 move)
        {
            // A move whose destination cell is off the board is refused.
            Vector3 next = p.position + move;
            if (!InBoard(CellOf(next)))
                return false;
            foreach (Block b in blocks)
                if (!b.isCoin && !b.isSpecialCoin && Touches(next, PlayerHalf, b.position, Block.size) && !Touches(p.position, PlayerHalf, b.position, Block.size))
                {
                    if (b.isSpikeBlock)
                        Hurt(p);
                    return false;
                }
            p.position = next;
            return true;
        }

        void Collect(int i)
        {
            Player p = players[i];
            // Loops over copies, because collected items are removed from the lists during the
            // loop.
            foreach (Block b in new List<Block>(blocks))
            {
                // Coins are picked up within half a block, a tighter box than the one used for
                // blocking.
                if (!(b.isCoin || b.isSpecialCoin) || !Touches(p.position, PlayerHalf, b.position, Block.size / 2))
                    continue;
                blocks.Remove(b);
                if (b.isSpecialCoin)
                    starCoins[stageSlot] = true;
                // A special coin scores 500 and marks this stage's star coin; a plain coin scores
                // 50.
                Score(i, b.isSpecialCoin ? 500 : 50, b.position);
                Burst(b.isSpecialCoin ? ParticleState.Special : ParticleState.Star, b.position, 20);
                if (sfxON)
                    Sounds.PlaySound("coin");
            }
            foreach (Powerup u in new List<Powerup>(powerups))
            {
                if (!Touches(p.position, PlayerHalf, u.position, Block.size / 2))
                    continue;
                powerups.Remove(u);
                // Lightning gives 10 seconds of speed-up and no points; every other powerup scores
                // from FruitPoints.
                if (u.pType == Powerup.powerup_type.Lightning)
                    p.SpeedupTimer = 10;
                else
                    Score(i, FruitPoints[(int)u.pType - 2], u.position);
                if (sfxON)
                    Sounds.PlaySound("coin");
            }
        }

        void Score(int i, int points, Vector3 at)
        {
            players[i].Score += points;
            // The popup floats one cell above the place where the points were scored.
            popups.Add(new TextObject(at + new Vector3(0, Cell, 0), points.ToString(), graphics));
        }

        void Burst(ParticleState system, Vector3 at, int count)
        {
            for (int n = 0; n < count; n++)
                particleSystems[system].AddParticle(at + new Vector3(0, Block.size, 0), Vector3.Zero);
        }

        void Hurt(Player p)
        {
            // Ignored while fainting or out of lives, so one faint takes at most one life whatever
            // else hits.
            if (p.RespawnTimer > 0 || p.Lives <= 0)
                return;
            // The faint lasts 2 seconds and plays animation 4, and it frees the player from
            // pushing, sliding and webs.
            p.Lives--;
            p.RespawnTimer = 2;
            p.pushing = p.readyToPush = false;
            p.iceSpeed = p.stuckInWebTimer = 0;
            p.avatar.PlayOtherAnimation(4);
            if (sfxON)
                Sounds.PlaySound("hurt");
        }

        void Push(Block b, Vector2 dir, int who)
        {
            if (sfxON)
                Sounds.PlaySound("push");
            // A timeTillExplode of -1 or less means the bomb is unarmed. The first push gives it 3
            // seconds, and later pushes do not reset the count.
            if (b.isBomb && b.timeTillExplode <= -1)
                b.timeTillExplode = 3;
            // If the next cell is taken, a breakable block shatters into smoke and any other block
            // stays put; a bomb remains armed either way.
            if (Taken(b, b.gridLoc + dir))
            {
                if (b.breakable)
                {
                    blocks.Remove(b);
                    Burst(ParticleState.SmokePlume, b.position, 10);
                }
                return;
            }
            b.xVel = dir.X * b.moveSpeed;
            b.zVel = dir.Y * b.moveSpeed;
            b.justPushed = true;
            b.whoPushedMe = who;
            // Velocity runs along the push direction at the block's moveSpeed, and the crush
            // multiplier starts again at 1.
            b.multiplier = 1;
        }

        /// <summary>
        /// Moves a body cell to cell towards (dir): it goes to its cell's centre, then claims the
        /// next cell unless blocked(o, next) says no, in which case it stops there and false is returned.
        /// </summary>
        static bool Advance(GameObject o, Vector2 dir, float distance, Func<GameObject, Vector2, bool> blocked)
        {
            // Distance carries on past each cell centre, so the speed is exact. For example, with
            // Cell 20, a body resting at (2, 3) moving along +X by 5 claims (3, 3) at once, then
            // moves 5 of the 20 towards it and returns true.
            while (distance > 0)
            {
                Vector3 target = CellCentre(o.gridLoc);
                float left = Vector3.Distance(o.position, target);
                if (left < 0.01f)
                {
                    // With no direction, or with the next cell refused, the body stays at its
                    // centre and false tells the caller to stop or turn.
                    if (dir == Vector2.Zero || blocked(o, o.gridLoc + dir))
                        return false;
                    o.gridLoc += dir;
                    continue;
                }
                o.position = left <= distance ? target : o.position + (target - o.position) / left * distance;
                distance -= left;
            }
            return true;
        }

        void UpdateBlocks(float dt, float step)
        {
            // Loops over a copy, because an explosion removes blocks from the list.
            foreach (Block b in new List<Block>(blocks))
            {
                // An armed bomb counts down whether it is sliding or resting.
                if (b.timeTillExplode > -1)
                {
                    b.timeTillExplode -= dt;
                    if (b.timeTillExplode <= 0)
                    {
                        Explode(b);
                        continue;
                    }
                }
                if (b.xVel == 0 && b.zVel == 0)
                    continue;
                // The direction comes from the signs of the velocities. Taken stops the block at
                // the centre of the last free cell, short of walls, other blocks and players.
                if (!Advance(b, new Vector2(Math.Sign(b.xVel), Math.Sign(b.zVel)), b.moveSpeed * step, Taken))
                {
                    b.xVel = b.zVel = 0;
                    b.justPushed = false;
                }
                // A sliding block crushes the enemies it meets, each one worth more in one slide.
                foreach (Enemy e in new List<Enemy>(enemies))
                {
                    if (!Touches(b.position, Block.size, e.position, EnemyHalf))
                        continue;
                    Kill(e, b.whoPushedMe, b.multiplier);
                    b.multiplier++;
                }
            }
        }

        void Kill(Enemy e, int who, int multiplier)
        {
            enemies.Remove(e);
            // A negative who gives the points to the first player.
            Score(Math.Max(who, 0), e.value * multiplier, e.position);
            Burst(ParticleState.EnemyDie, e.position, 20);
            if (sfxON)
                Sounds.PlaySound("explode");
        }

        /// <summary>
        /// The bomb goes off: bombable blocks and enemies in the cells around it are removed and a
        /// player there is hurt.
        /// </summary>
        void Explode(Block bomb)
        {
            // Clears the 3x3 cells around the bomb's claimed cell. Walls and other bombs are not
            // bombable, so they survive.
            blocks.Remove(bomb);
            Burst(ParticleState.Bomb, bomb.position, 30);
            if (sfxON)
                Sounds.PlaySound("explode");
            for (int n = blocks.Count - 1; n >= 0; n--)
                if (blocks[n].bombable && Near(blocks[n].gridLoc, bomb.gridLoc))
                    blocks.RemoveAt(n);
            foreach (Enemy e in new List<Enemy>(enemies))
                if (Near(CellOf(e.position), bomb.gridLoc))
                    Kill(e, bomb.whoPushedMe, 1);
            for (int i = 0; i < players.Length; i++)
                if (Active(i) && Near(CellOf(players[i].position), bomb.gridLoc))
                    Hurt(players[i]);
        }

        void UpdateEnemies(GameTime gameTime, float dt, float step)
        {
            foreach (Enemy e in new List<Enemy>(enemies))
            {
                if (e.animationPlayer != null)
                    e.animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.Identity);
                // True when the enemy has reached the centre of the cell it claimed.
                bool atCentre = Vector3.Distance(e.position, CellCentre(e.gridLoc)) < 0.01f;
                Vector2 cell = CellOf(e.position);
                int victim = -1;
                // The victim is the first active, standing player in a cell directly beside the
                // enemy (a Manhattan distance of 1); diagonals and the same cell do not count.
                for (int i = 0; i < players.Length && victim < 0; i++)
                    if (Active(i) && players[i].RespawnTimer <= 0
                        && Math.Abs(CellOf(players[i].position).X - cell.X) + Math.Abs(CellOf(players[i].position).Y - cell.Y) == 1)
                        victim = i;
                bool walk = true;
                switch (e.myType)
                {
                    case Enemy.enemyType.snowman:
                        e.timeSinceLastThrow += dt;
                        // A snowman throws every 3 seconds while it has a direction. The count
                        // keeps growing while it stands still, so it throws as soon as it moves
                        // again.
                        if (e.timeSinceLastThrow >= 3 && (e.xDir != 0 || e.zDir != 0))
                        {
                            e.timeSinceLastThrow = 0;
                            Throw(e);
                        }
                        break;
                    case Enemy.enemyType.spider:
                        // The spider stops on a cell for layingWebTimer, then leaves a web there.
                        if (e.layingWebTimer > 0)
                        {
                            walk = false;
                            e.layingWebTimer -= dt;
                            if (e.layingWebTimer <= 0 && !AnyAt(webs, e.gridLoc, null))
                            {
                                SpiderWeb w = new SpiderWeb();
                                w.model = models["web"];
                                w.scale = SpiderWeb.size;
                                Place(w, e.gridLoc);
                                webs.Add(w);
                            }
                        }
                        else
                        {
                            // After 4 seconds of walking, the spider waits for a cell centre,
                            // stops there for 1 second, then lays a web unless that cell already
                            // has one.
                            e.timeTillLayWeb -= dt;
                            if (e.timeTillLayWeb <= 0 && atCentre)
                            {
                                e.timeTillLayWeb = 4;
                                e.layingWebTimer = 1;
                                walk = false;
                            }
                        }
                        break;
                    case Enemy.enemyType.jackInTheBox:
                        // With a player next to it, it stops and winds up for timeTillAttack, then
                        // attacks (hurting him) and stays put for myTimeLength.
                        if (e.attacking)
                        {
                            walk = false;
                            // While attacking, it spins at 20 radians per second for myTimeLength
                            // seconds; then its wind-up resets to 1 second.
                            e.offsetRotation.Y += dt * 20;
                            e.timeTillAttack -= dt;
                            if (e.timeTillAttack <= 0)
                            {
                                e.attacking = false;
                                e.timeTillAttack = 1;
                                e.offsetRotation.Y = 0;
                            }
                        }
                        else if (victim >= 0)
                        {
                            walk = false;
                            e.timeTillAttack -= dt;
                            if (e.timeTillAttack <= 0)
                            {
                                e.attacking = true;
                                e.timeTillAttack = e.myTimeLength;
                                Hurt(players[victim]);
                            }
                        }
                        else
                            e.timeTillAttack = 1;
                        break;
                }
                if (walk)
                    Walk(e, step);
                // Touching any enemy hurts an active player. Hurt ignores a player who is already
                // fainting.
                for (int i = 0; i < players.Length; i++)
                    if (Active(i) && Touches(e.position, EnemyHalf, players[i].position, PlayerHalf))
                        Hurt(players[i]);
            }
        }

        /// <summary>
        /// Enemies walk cell to cell at Speed and, when the next cell is blocked, turn to a free one.
        /// </summary>
        void Walk(Enemy e, float step)
        {
            // Keeps going while Advance can move on. When blocked, or when standing with no
            // direction, it picks at random among the free neighbouring cells, which may mean
            // turning back.
            if (Advance(e, new Vector2(e.xDir, e.zDir), e.Speed * step, EnemyBlocked))
                return;
            List<Vector2> free = new List<Vector2>();
            foreach (Vector2 d in new[] { Vector2.UnitX, -Vector2.UnitX, Vector2.UnitY, -Vector2.UnitY })
                if (!EnemyBlocked(e, e.gridLoc + d))
                    free.Add(d);
            // With nothing free it stands still, and the next update tries again.
            Vector2 dir = free.Count > 0 ? free[random.Next(free.Count)] : Vector2.Zero;
            e.xDir = (int)dir.X;
            e.zDir = (int)dir.Y;
            if (dir != Vector2.Zero)
                e.rotation.Y = (float)Math.Atan2(-dir.X, -dir.Y);
        }

        /// <summary>
        /// Blocked for a walking enemy: off the board, a block's cell or another enemy's cell.
        /// </summary>
        bool EnemyBlocked(GameObject enemy, Vector2 cell)
        {
            // Coins are in blocks, so enemies walk around them. Other enemies are found by their
            // claimed cell, so two enemies never head for the same cell.
            return !InBoard(cell) || AnyAt(blocks, cell, null) || AnyAt(enemies, cell, enemy);
        }

        void Throw(Enemy e)
        {
            Snowball s = new Snowball();
            s.model = models["snowball"];
            s.scale = Snowball.size;
            s.position = e.position;
            // The snowball leaves from the snowman's position along the snowman's walking
            // direction at its own moveSpeed.
            s.xVel = e.xDir * s.moveSpeed;
            s.zVel = e.zDir * s.moveSpeed;
            // whoThrewMe is the snowman's index in enemies at the moment of the throw.
            s.whoThrewMe = enemies.IndexOf(e);
            snowballs.Add(s);
            trails[s] = new ParticleEmitter(particleSystems[ParticleState.ProjectileTrail], 40, s.position);
        }

        /// <summary>
        /// Snowballs fly straight on; one ends on a block or the board's edge, or on a player,
        /// whom it hurts.
        /// </summary>
        void UpdateSnowballs(GameTime gameTime, float step)
        {
            // Loops over a copy so finished snowballs can be removed. Snowballs pass through
            // enemies and coins.
            foreach (Snowball s in new List<Snowball>(snowballs))
            {
                s.position += new Vector3(s.xVel, 0, s.zVel) * step;
                trails[s].Update(gameTime, s.position + new Vector3(0, Snowball.size, 0));
                bool done = !InBoard(CellOf(s.position));
                foreach (Block b in blocks)
                    if (!b.isCoin && !b.isSpecialCoin && Touches(b.position, Block.size, s.position, Snowball.size / 2))
                        done = true;
                // Only the first standing player hit is hurt, and then the snowball ends.
                for (int i = 0; i < players.Length && !done; i++)
                    if (Active(i) && players[i].RespawnTimer <= 0 && Touches(players[i].position, PlayerHalf, s.position, Snowball.size / 2))
                    {
                        Hurt(players[i]);
                        done = true;
                    }
                if (done)
                {
                    snowballs.Remove(s);
                    trails.Remove(s);
                }
            }
        }

        /// <summary>
        /// All enemies gone: the players celebrate, the stage time is kept if it is the fastest
        /// and the progress is saved; the screenshot is taken at the next draw.
        /// </summary>
        void ClearStage()
        {
            // Starts the 3-second celebration pause. Both avatars celebrate, including one not in
            // play.
            stageCleared = true;
            clearTimer = 3;
            screenshotPending = true;
            for (int i = 0; i < players.Length; i++)
                players[i].avatar.currentType = AvatarHelper.AnimationType.Celebrate;
            if (sfxON)
                Sounds.PlaySound("clear");
            // The time is saved as whole minutes, seconds and milliseconds: 75.25 seconds becomes
            // 1, 15, 250. It is written when no owner is stored yet or when it is strictly faster.
            TimeSpan time = TimeSpan.FromSeconds(stageTime);
            using (StorageContainer container = storageDevice.OpenContainer("Pushy3D"))
            {
                StatsSaver stats = new StatsSaver();
                StatsSaver.StatsData best = stats.LoadStats(CurrentMode + stageSlot, container);
                if (best.fastestTimeOwner == null || time < new TimeSpan(0, 0, best.fastestTimeMinutes, best.fastestTimeSeconds, best.fastestTimeMiliseconds))
                    stats.SaveStats(CurrentMode + stageSlot, (int)time.TotalMinutes, time.Seconds, time.Milliseconds, players[0].Name, container);
                playerSaver progress = new playerSaver();
                // Saved progress never goes back: it keeps the higher of the stored level and the
                // slot after this one.
                int reached = Math.Max(progress.LoadStats("player1", container).currentLevel, stageSlot + 1);
                progress.SaveStats("player1", reached, players[0].Name, starCoins, container);
            }
        }

        /// <summary>
        /// No lives left: the scores go into the local and global highscores and their page opens.
        /// </summary>
        void GameOver()
        {
            // Each joined player's score is saved with the current date and time, shown as that
            // player's local entry and posted to the global table, and then their score and lives
            // are reset for a new run.
            for (int i = 0; i < players.Length; i++)
            {
                if (!inPlay[i])
                    continue;
                Player p = players[i];
                DateTime now = DateTime.Now;
                HighscoreData d = new HighscoreData();
                d.score = p.Score;
                d.scoreOwner = p.Name;
                d.year = now.Year;
                d.month = now.Month;
                d.day = now.Day;
                d.hour = now.Hour;
                d.minutes = now.Minute;
                d.seconds = now.Second;
                d.milliseconds = now.Millisecond;
                using (StorageContainer container = storageDevice.OpenContainer("Pushy3D"))
                {
                    new HighscoreSaver().SaveStats("highscores", d, container);
                }
                if (i == 0)
                    p1HighscoreString = LocalEntry(d);
                else
                    p2HighscoreString = LocalEntry(d);
                highscoreComponent.PostHighscore(p.Name, p.Score, "Stage " + (stageSlot + 1));
                p.Score = 0;
                p.Lives = 3;
            }
            EndStage();
            ShowHighscores(true);
        }

        /// <summary>
        /// Leaves the stage being played.
        /// </summary>
        internal void EndStage()
        {
            // Only the object lists and the transition state are cleared. The ice grid, board size
            // and camera stay until the next LoadStage.
            blocks.Clear();
            enemies.Clear();
            powerups.Clear();
            snowballs.Clear();
            webs.Clear();
            trails.Clear();
            ambientSystems.Clear();
            popups.Clear();
            stageCleared = screenshotPending = showingTutorial = false;
            objectsSTATE = objectTransitionState.finished;
            dropHeight = 0;
        }

        void DrawScene(GameTime gameTime)
        {
            lastDrawTime = gameTime;
            // Resets the render states for 3D drawing, since sprite drawing in the HUD changes
            // them.
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
            // Only blocks, enemies and powerups use drop; webs, snowballs and players are drawn at
            // their own positions.
            Matrix view = cameraViewMatrix, drop = Matrix.CreateTranslation(0, dropHeight, 0);
            floor.Draw(view, floorWorld, GraphicsDevice, stageColor, stageNormal);
            for (int x = 0; x < boardW; x++)
                for (int z = 0; z < boardH; z++)
                    if (ice[x, z])
                        iceTile.Draw(view, CellCentre(new Vector2(x, z)) + new Vector3(0, 1, 0), GraphicsDevice, null, null);
            foreach (Block b in blocks)
                b.Draw(view, drop, gameTime);
            foreach (Enemy e in enemies)
                e.Draw(view, drop);
            foreach (Powerup p in powerups)
                p.Draw(view, drop);
            foreach (SpiderWeb w in webs)
                w.Draw(view, Matrix.Identity);
            foreach (Snowball s in snowballs)
                s.Draw(view, Matrix.Identity);
            for (int i = 0; i < players.Length; i++)
                if (Active(i))
                {
                    players[i].avatar.Draw(cameraProjectionMatrix, view);
                    players[i].Draw(view, Matrix.Identity);
                }
        }

        void DrawHud()
        {
            // Runs in the first draw after ClearStage. The screenshot is stored under the same key
            // as the stage's best time.
            if (screenshotPending)
            {
                // The thumbnail leaves the back buffer cleared, so the board is drawn again.
                screenshotPending = false;
                new Screenshot().SaveScreenshot(CurrentMode + stageSlot, storageDevice, graphics, spriteBatch);
                ForgetPreview(stageSlot);
                DrawScene(lastDrawTime);
            }
            spriteBatch.Begin();
            for (int i = 0; i < players.Length; i++)
                if (inPlay[i])
                    spriteBatch.DrawString(menuFont, string.Format("P{0}  Score {1}  Lives {2}", i + 1, players[i].Score, Math.Max(players[i].Lives, 0)),
                        new Vector2(40 + i * 800, 30), Color.White, 0, Vector2.Zero, menuScale, SpriteEffects.None, 0);
            foreach (TextObject t in popups)
                spriteBatch.DrawString(menuFont, t.text, t.position, Color.Yellow);
            if (stageCleared)
                spriteBatch.DrawString(menuFont, "Stage clear!", new Vector2(560, 330), Color.Yellow);
            if (showingTutorial)
                spriteBatch.Draw(tutorialTexture, new Rectangle(240, 180, 800, 360), Color.White);
            spriteBatch.End();
        }
    }
}
