using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using ValviLor.AutoMorpion;
using ValviLor.GameLib;
using ValviLor.GameLib.Config;
using ValviLor.GameLib.Managers;
using Xunit;

namespace AutoMorpion.Tests
{
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameRun>
    {
    }

    /// <summary>
    /// MonoGame runs one game loop per process, so the game is run once, as AutoMorpion.Main
    /// builds it, through a script of steps; each step records what the tests then check.
    /// </summary>
    public class GameRun
    {
        public readonly Dictionary<string, object> Seen = new Dictionary<string, object>();
        public readonly List<string> Messages = new List<string>();
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "automorpion-tests-" + Environment.ProcessId);

        Game game;
        Keys[] held = new Keys[0];

        public GameRun()
        {
            // The storage stand-in keeps its containers under the local data folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            Guide.SimulateTrialMode = true;
            using (game = new ValviLor.AutoMorpion.AutoMorpion())
            {
                game.Components.Add(new Script(this, Steps().GetEnumerator()));
                game.Exiting += (sender, e) => Seen["ExitedOnQuit"] = Seen.ContainsKey("QuitPressed") && !Seen.ContainsKey("TimedOut");
                game.Run();
            }
            // A Boll made for the game and left behind is finalized after its game is gone, as a
            // crashed game's screens are; that must not end the process.
            LeaveBollBehind();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Seen["FinalizedAfterGame"] = true;
            foreach (var kv in Seen) Console.WriteLine("seen " + kv.Key + " = " + kv.Value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void LeaveBollBehind()
        {
            new Boll(game);
        }

        public T Find<T>(string typeName = null) where T : class
        {
            return game.Components.OfType<T>().FirstOrDefault(c => typeName == null || c.GetType().Name == typeName);
        }

        public T Service<T>()
        {
            return (T)game.Services.GetService(typeof(T));
        }

        /// <summary>
        /// Each yielded value is a condition, polled every frame until it holds; a number of
        /// seconds gives up on it.
        /// </summary>
        IEnumerable<Func<bool>> Steps()
        {
            foreach (var step in StartSteps()) yield return step;
            foreach (var step in StorageSteps()) yield return step;
            foreach (var step in PlaySteps()) yield return step;
            foreach (var step in SaveLoadSteps()) yield return step;
            foreach (var step in LibrarySteps()) yield return step;
            foreach (var step in MenuSteps()) yield return step;
        }

        IEnumerable<Func<bool>> StartSteps()
        {
            yield return () => Find<GameComponent>("MainMenu") != null || Find<DrawableGameComponent>("MainMenu") != null;
            Seen["MainMenu"] = true;
            Seen["PadConnected"] = GamePad.GetState(PlayerIndex.One).IsConnected;
        }

        IEnumerable<Func<bool>> StorageSteps()
        {
            var gm = Service<GuideManager>();
            Guide.SimulateTrialMode = false;
            gm.ClearStorageDeviceAll();
            game.Components.Add(new GuideManager.StorageScreen(game, null));
            yield return () => gm.GetStorageDevice(null) != null;
            using (var sc = gm.OpenSC(null, "Probe"))
                File.WriteAllText(Path.Combine(sc.Path, "probe.txt"), "kept");
            using (var sc = gm.OpenSC(null, "Probe"))
            {
                Seen["StoragePath"] = sc.Path;
                Seen["StorageRead"] = File.ReadAllText(Path.Combine(sc.Path, "probe.txt"));
            }

            // HighScore ranks games of a variant: best of anyone, personal best, the caps.
            var hs = Service<HighScore>();
            hs.Scores = null;
            Func<string, int, long, HighScore.NewHighScore> rank = (tag, moves, id) => hs.Update(new PlayHost.SaveStruct
                { GamerTag = tag, MoveCount = moves, GameID = id, GameVariant = PlayHost.GameVariant.T5 });
            Seen["Ranks"] = new[] { rank("me", 10, 1), rank("me", 9, 2), rank("you", 12, 3), rank("me", 11, 4), rank("me", 8, 5) };
            for (int id = 10; id < 17; id++) rank("you", 20, id);
            rank("me", 13, 20);
            Seen["RankedIds"] = hs.Scores.Select(e => e.GameID).OrderBy(id => id).ToArray();
            hs.Scores = null;

            Guide.SimulateTrialMode = true;
            gm.ClearStorageDeviceAll();
            bool closed = false;
            var refused = new GuideManager.StorageScreen(game, null);
            refused.OnClose += () => closed = true;
            game.Components.Add(refused);
            yield return () => closed;
            Seen["TrialDevice"] = gm.GetStorageDevice(null);
        }

        /// <summary>
        /// Plays T4 from the main menu with the stand-in pad, as a user would.
        /// </summary>
        IEnumerable<Func<bool>> PlaySteps()
        {
            // The purchase offer shown after the start screen is declined with Y.
            foreach (var step in Press(Keys.Y)) yield return step;
            yield return () => Find<MenuScreen>("MainMenu") != null && Find<MenuScreen>("StandardPurchaseScreen") == null;
            // The keyboard's own keys: Enter opens Help, Escape leaves it.
            foreach (var step in Select("MainMenu", 2)) yield return step;
            foreach (var step in Type(Keys.Enter)) yield return step;
            yield return () => Focused("HelpScreen");
            Seen["EnterOpenedHelp"] = true;
            foreach (var step in Type(Keys.Escape)) yield return step;
            yield return () => Find<UIScreen>("HelpScreen") == null;
            Seen["EscapeLeftHelp"] = true;
            foreach (var step in Select("MainMenu", 0)) yield return step;
            foreach (var step in Press(Keys.A)) yield return step;
            yield return () => Find<UIScreen>("SelectVariantScreen") != null && Find<GameComponent>("SignInScreen") == null;
            foreach (var step in Press(Keys.Left)) yield return step;
            foreach (var step in Press(Keys.A)) yield return step;
            Seen["SignedIn"] = Service<GuideManager>().IsSignedIn(PlayerIndex.One);
            yield return () => Service<PlayHost>() != null;
            var host = Service<PlayHost>();
            Seen["Variant"] = host.Variant;
            Seen["StartsInitial"] = host.GetInputState() == PlayHost.InputState.Initial;
            yield return () => host.GetInputState() == PlayHost.InputState.Aim;
            float clock = host.SecondsGameTime;
            int frames = 0;
            yield return () => ++frames > 30;
            Seen["ClockRuns"] = clock < host.SecondsGameTime;

            // A legal spot: A shows its first line, a direction commits it, B undoes it.
            var legal = host.Legal[0];
            foreach (var step in MoveTarget(host, legal.Location)) yield return step;
            foreach (var step in Press(Keys.A)) yield return step;
            Seen["Shown"] = host.GetInputState() == PlayHost.InputState.Fire && host.TargetLegalMove.At(legal.Location);
            foreach (var step in Press(Keys.Up)) yield return step;
            Seen["MovesAfterCommit"] = host.Moves.Count;
            Seen["CommittedScore"] = host.Board[legal.X, legal.Y].Score;
            foreach (var step in Press(Keys.B)) yield return step;
            Seen["MovesAfterUndo"] = host.Moves.Count;
            Seen["UndoneScore"] = host.Board[legal.X, legal.Y].Score;
            foreach (var step in Press(Keys.B)) yield return step;

            // An occupied spot is refused: no line is shown. Y there gives the hint, which costs
            // time when the target has no legal move.
            var dot = new Point(100, 103);
            foreach (var step in MoveTarget(host, dot)) yield return step;
            foreach (var step in Press(Keys.A)) yield return step;
            Seen["RefusedState"] = host.GetInputState();
            clock = host.SecondsGameTime;
            foreach (var step in Press(Keys.Y)) yield return step;
            Seen["HintCost"] = host.SecondsGameTime - clock;

            // Start pauses: the clock stops while the pause menu is up; B resumes.
            foreach (var step in Press(Keys.Space)) yield return step;
            yield return () => Find<MenuScreen>("PauseScreen") != null;
            clock = host.SecondsGameTime;
            frames = 0;
            yield return () => ++frames > 30;
            Seen["ClockWhilePaused"] = host.SecondsGameTime - clock;
            // Save Game in trial: the game's refusal and the purchase offer.
            foreach (var step in Select("PauseScreen", 1)) yield return step;
            foreach (var step in Press(Keys.A)) yield return step;
            yield return () => Find<MenuScreen>("StandardPurchaseScreen") != null;
            foreach (var step in Press(Keys.None, Keys.Y)) yield return step;
            yield return () => Messages.Contains(GameLibText.SaveNoTrial);
            Seen["TrialSaveRefused"] = true;
            foreach (var step in Press(Keys.None, Keys.B)) yield return step;
            yield return () => Find<MessageScreen>() == null && Find<GameComponent>("StorageScreen") == null;
            foreach (var step in Press(Keys.B)) yield return step;
            yield return () => Find<MenuScreen>("PauseScreen") == null;

            // A pad lost in play pauses the game for its player and asks for the pad back.
            var pad = Service<GamerServicesComponent>().Pad;
            pad.Detach();
            yield return () => Find<MenuScreen>("PauseScreen") != null && Find<GameComponent>("ControllerDisconnectScreen") != null;
            Seen["PausedBy"] = string.Join(" ", Find<MenuScreen>("PauseScreen").Notation);
            Seen["ReconnectPrompt"] = ((MessageScreen)Find<GameComponent>("ControllerDisconnectScreen")).Message;
            pad.Attach();
            yield return () => Find<GameComponent>("ControllerDisconnectScreen") == null;
            foreach (var step in Press(Keys.B)) yield return step;
            yield return () => Find<MenuScreen>("PauseScreen") == null;

            // Four minutes of trial play bring the purchase offer.
            host.SecondsGameTime = 4 * 60 - 0.05f;
            yield return () => Find<MenuScreen>("StandardPurchaseScreen") != null;
            Seen["Offered"] = true;
            foreach (var step in Press(Keys.None, Keys.Y)) yield return step;
            yield return () => Find<MenuScreen>("StandardPurchaseScreen") == null;

            // With no legal move left the game is over, and Y goes back to the main menu.
            host.Legal.Clear();
            yield return () => host.GetInputState() == PlayHost.InputState.GameOver;
            foreach (var step in Press(Keys.Y)) yield return step;
            yield return () => Find<MenuScreen>("MainMenu") != null && Service<PlayHost>() == null;
            Seen["GameOverToMenu"] = true;
        }

        /// <summary>
        /// With trial off (the test's own call): a game is saved from the pause menu, listed,
        /// loaded and deleted from Load Game, and a damaged save is dropped.
        /// </summary>
        IEnumerable<Func<bool>> SaveLoadSteps()
        {
            Guide.SimulateTrialMode = false;
            string folder = Path.Combine(DataFolder, "AutoMorpion - Saved Games");
            foreach (var step in Press(Keys.A)) yield return step;
            yield return () => Find<UIScreen>("SelectVariantScreen") != null && Find<GameComponent>("SignInScreen") == null;
            foreach (var step in Press(Keys.None, Keys.A)) yield return step;
            yield return () => Service<PlayHost>() != null && Service<PlayHost>().GetInputState() == PlayHost.InputState.Aim;
            var host = Service<PlayHost>();
            var legal = host.Legal[0];
            foreach (var step in MoveTarget(host, legal.Location)) yield return step;
            foreach (var step in Press(Keys.A)) yield return step;
            foreach (var step in Press(Keys.Up)) yield return step;
            long id = host.GameID;
            foreach (var step in Press(Keys.Space)) yield return step;
            foreach (var step in Select("PauseScreen", 1)) yield return step;
            foreach (var step in Press(Keys.A)) yield return step;
            yield return () => Messages.Contains(GameLibText.SaveSuccess);
            Seen["SavedFiles"] = Directory.GetFiles(folder).Select(Path.GetFileName).ToArray();
            Seen["SavedId"] = id;

            // Quit to the main menu and load the game back.
            yield return () => Find<MessageScreen>() == null;
            foreach (var step in QuitToLoadList()) yield return step;
            foreach (var step in Press(Keys.None, Keys.A)) yield return step;
            yield return () => Service<PlayHost>() != null;
            Seen["LoadedMoves"] = Service<PlayHost>().Moves.Count;
            Seen["LoadedId"] = Service<PlayHost>().GameID;

            // Back to the menu: Y on the listed save deletes it; a damaged save is dropped and the
            // list is then empty.
            File.WriteAllText(Path.Combine(folder, "SG1.xml"), "not a saved game");
            foreach (var step in Press(Keys.None, Keys.Space)) yield return step;
            foreach (var step in QuitToLoadList()) yield return step;
            Seen["DamagedKept"] = File.Exists(Path.Combine(folder, "SG1.xml"));
            foreach (var step in Press(Keys.None, Keys.Y)) yield return step;
            yield return () => Find<MenuScreen>("LoadScreen") == null;
            Seen["FilesAfterDelete"] = Directory.GetFiles(folder).Length;
            yield return () => Focused("MessageScreen");
            Seen["NoGamesMessage"] = Find<MessageScreen>().Message;
            foreach (var step in Press(Keys.A)) yield return step;
            yield return () => Focused("MainMenu");
        }

        /// <summary>
        /// From the main menu, the library's parts that the game does not use itself, called as
        /// another game would: vibration, explosions, messages, the axis and the menu transitions.
        /// </summary>
        IEnumerable<Func<bool>> LibrarySteps()
        {
            yield return () => Focused("MainMenu");
            const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;

            // Two vibrations on the first pad add up on its motors; each ends after its duration.
            var pad = Service<GamerServicesComponent>().Pad;
            var vibration = Service<VibrationManager>();
            vibration.AddVibration(PlayerIndex.One, 0.5f, 0.5f, 0.2f);
            vibration.AddVibration(PlayerIndex.One, 0.2f, 0.3f, 0f);
            var motors = new List<float[]>();
            int frames = 0;
            yield return () =>
            {
                frames++;
                if (motors.Count == 0 || motors[^1][1] != pad.LeftMotor || motors[^1][2] != pad.RightMotor)
                    motors.Add(new[] { frames, pad.LeftMotor, pad.RightMotor });
                return frames > 60;
            };
            Seen["Motors"] = motors.ToArray();
            // Disabling the manager stops the motors at once.
            vibration.AddVibration(PlayerIndex.One, 10f, 1f, 1f);
            yield return () => pad.LeftMotor > 0.9f;
            vibration.Enabled = false;
            Seen["MotorsWhenDisabled"] = pad.LeftMotor + pad.RightMotor;
            vibration.Enabled = true;
            vibration.ClearVibrations();

            // An explosion of each size: its particles, its sound; each size dies at its own age.
            var explosions = Service<ExplosionManager>();
            var audio = Service<AudioManager>();
            var sounds = typeof(AudioManager).GetField("framesSimultaneous", hidden);
            var particles = (System.Collections.IList)typeof(ExplosionManager).GetField("Particles2D", hidden).GetValue(explosions);
            int played = (int)sounds.GetValue(audio);
            foreach (ExplosionManager.Size size in Enum.GetValues(typeof(ExplosionManager.Size)))
                explosions.AddExplosion2D(new Vector2(640, 360), size);
            Seen["ExplosionSounds"] = (int)sounds.GetValue(audio) - played;
            Seen["BadSize"] = Record.Exception(() => explosions.AddExplosion2D(Vector2.Zero, (ExplosionManager.Size)9));
            var counts = new List<int[]> { new[] { 0, particles.Count } };
            frames = 0;
            yield return () =>
            {
                frames++;
                if (counts[^1][1] != particles.Count) counts.Add(new[] { frames, particles.Count });
                return !explosions.Exploding2D();
            };
            Seen["Particles"] = counts.ToArray();

            // Messages: each starts below the lines before it, slides up when one above fades out,
            // and goes after its time.
            var messages = Service<MessageManager>();
            var shown = (System.Collections.IList)typeof(MessageManager).GetField("messages", hidden).GetValue(messages);
            Func<string, object> last = name => shown[shown.Count - 1].GetType().GetField(name).GetValue(shown[shown.Count - 1]);
            messages.ShowMessage("Two\nlines {0}", 1);
            Seen["MessageText"] = last("Text");
            frames = 0;
            yield return () => ++frames > 60;
            messages.ShowMessage("Last");
            Seen["MessageLine"] = last("Position");
            var gone = new List<int>();
            yield return () =>
            {
                frames++;
                if (shown.Count < 2 && gone.Count == 0) { gone.Add(frames); Seen["MessageSlidTo"] = last("Position"); }
                if (shown.Count == 0) gone.Add(frames);
                return shown.Count == 0;
            };
            Seen["MessagesGone"] = gone.ToArray();

            // The axis, seen by a camera, with and without its negative half.
            var camera = new PerspectiveCamera(game);
            camera.SetProjection(45, 0.1f, 100f, 16f / 9f);
            camera.SetViewFromLookAt(new Vector3(2, 1.5f, 3), Vector3.Zero, Vector3.Up);
            var axis = new Axis(game);
            var half = new Axis(game) { DrawNegative = false, Length = 2 };
            game.Components.Add(camera);
            game.Components.Add(axis);
            game.Components.Add(half);
            frames = 0;
            yield return () => ++frames > 10;
            var vertices = typeof(Axis).GetField("vbl", hidden);
            Seen["AxisVertices"] = new[] { (int)vertices.GetValue(axis), (int)vertices.GetValue(half) };
            // A device reset unloads and loads the content again, without a new Initialize.
            Seen["AxisReloaded"] = Record.Exception(() =>
            {
                typeof(Axis).GetMethod("UnloadContent", hidden).Invoke(axis, null);
                typeof(Axis).GetMethod("LoadContent", hidden).Invoke(axis, null);
            });
            foreach (var c in new GameComponent[] { axis, half, camera }) { game.Components.Remove(c); c.Dispose(); }
            game.Services.RemoveService(typeof(PerspectiveCamera));

            // Each menu transition brings the options menu to rest, hides it under Volume, brings it
            // back and takes it away.
            var transition = UITiming.MenuTransition;
            foreach (var kind in new MenuTransitionType[] { new MenuTransitionNone(), new MenuTransitionSlide(), new MenuTransitionTwirl(), new MenuTransitionZoom() })
            {
                var recorded = new RecordedTransition(kind);
                UITiming.MenuTransition = recorded;
                Func<bool> atRest = () => recorded.Title.LastOrDefault(t => t.Screen == "OptionsScreen").Alpha == 1;
                foreach (var step in Select("MainMenu", 3)) yield return step;
                foreach (var step in Press(Keys.A)) yield return step;
                yield return atRest;
                foreach (var step in Press(Keys.A)) yield return step;
                yield return () => Focused("OptionsVolumeScreen");
                foreach (var step in Press(Keys.None, Keys.B)) yield return step;
                yield return atRest;
                foreach (var step in Press(Keys.B)) yield return step;
                yield return () => Find<MenuScreen>("OptionsScreen") == null;
                Seen["Transition" + kind.GetType().Name] = recorded;
            }
            UITiming.MenuTransition = transition;
        }

        /// <summary>
        /// Hands a menu the library transition's values, keeping each call's screen action and
        /// values.
        /// </summary>
        public class RecordedTransition : MenuTransitionType
        {
            static readonly PropertyInfo action = typeof(StackableScreen).GetProperty("DrawAction", BindingFlags.NonPublic | BindingFlags.Instance);
            readonly MenuTransitionType inner;
            public readonly List<(string Screen, string Action, Vector2 Position, Vector2 Scale, float Rotation, float Alpha)> Title, Entries;

            public RecordedTransition(MenuTransitionType inner)
                : this(inner, new(), new())
            {
            }

            RecordedTransition(MenuTransitionType inner, List<(string, string, Vector2, Vector2, float, float)> title, List<(string, string, Vector2, Vector2, float, float)> entries)
            {
                this.inner = inner;
                Title = title;
                Entries = entries;
            }

            public void TitlePos(MenuScreen ms, GameTime gt, out Vector2 Position, out Vector2 Origin, out Vector2 Scale, out float Rotation, out float Alpha)
            {
                inner.TitlePos(ms, gt, out Position, out Origin, out Scale, out Rotation, out Alpha);
                Title.Add((ms.GetType().Name, action.GetValue(ms).ToString(), Position, Scale, Rotation, Alpha));
            }

            public void EntryPos(MenuScreen ms, MenuEntry me, GameTime gt, out Vector2 Position, out Vector2 Origin, out Vector2 Scale, out float Rotation, out float Alpha)
            {
                inner.EntryPos(ms, me, gt, out Position, out Origin, out Scale, out Rotation, out Alpha);
                Entries.Add((ms.GetType().Name, action.GetValue(ms).ToString(), Position, Scale, Rotation, Alpha));
            }

            // Each menu gets the library transition's own clone; the records are shared and name
            // their menu.
            public MenuTransitionType CloneFor(MenuScreen ms)
            {
                return new RecordedTransition(inner.CloneFor(ms), Title, Entries);
            }
        }

        /// <summary>
        /// From the pause menu: Quit to Main Menu, then Load Game, until the list of saves shows.
        /// </summary>
        IEnumerable<Func<bool>> QuitToLoadList()
        {
            foreach (var step in Select("PauseScreen", 4)) yield return step;
            foreach (var step in Press(Keys.A)) yield return step;
            yield return () => Find<MenuScreen>("MainMenu") != null && Service<PlayHost>() == null;
            foreach (var step in Select("MainMenu", 1)) yield return step;
            foreach (var step in Press(Keys.A)) yield return step;
            yield return () => Find<MenuScreen>("LoadScreen") != null;
        }

        /// <summary>
        /// Still with trial off (the main menu was rebuilt without Buy): the high score table and its clearing, the options' volume and
        /// storage device, then Cancel on the main menu ends the game.
        /// </summary>
        IEnumerable<Func<bool>> MenuSteps()
        {
            yield return () => Find<MessageScreen>() == null;
            var hs = Service<HighScore>();
            hs.Load();
            hs.Update(new PlayHost.SaveStruct { GamerTag = "me", MoveCount = 30, SecondsGame = 95, GameID = 7, GameVariant = PlayHost.GameVariant.D5 });
            hs.Save();
            foreach (var step in Select("MainMenu", 4)) yield return step;
            foreach (var step in Press(Keys.A)) yield return step;
            yield return () => Find<MenuScreen>("HighScoreScreen") != null && Find<GameComponent>("StorageScreen") == null;
            int frames = 0;
            yield return () => ++frames > 20;
            Seen["HighScoreRows"] = hs.AsStrings();
            foreach (var step in Press(Keys.X)) yield return step;
            yield return () => Find<MenuScreen>("HighScoreScreen") == null;
            hs.Load();
            Seen["ScoresAfterClear"] = hs.Scores;

            // Options: Volume, one step right on the effects, Accept; the options are saved.
            string options = Path.Combine(DataFolder, "AutoMorpion - Options and High Scores", "SavedOptions.xml");
            foreach (var step in Select("MainMenu", 3)) yield return step;
            foreach (var step in Press(Keys.A)) yield return step;
            yield return () => Find<MenuScreen>("OptionsScreen") != null;
            float fx = Service<StandardGameOptions>().FXVolume;
            foreach (var step in Press(Keys.None, Keys.A)) yield return step;
            yield return () => Find<UIScreen>("OptionsVolumeScreen") != null;
            foreach (var step in Press(Keys.None, Keys.Right)) yield return step;
            foreach (var step in Press(Keys.A)) yield return step;
            yield return () => Find<GameComponent>("OptionsVolumeScreenWithSave`1") == null;
            // The volume screen loads the saved options first, as a new service instance.
            Seen["FxStep"] = Service<StandardGameOptions>().FXVolume - fx;
            Seen["OptionsSaved"] = File.Exists(options);

            // Storage Device: a new device is chosen and the scores and options are written again.
            File.Delete(options);
            foreach (var step in Select("OptionsScreen", 1)) yield return step;
            foreach (var step in Press(Keys.A)) yield return step;
            yield return () => Find<MenuScreen>("SaveAfterChange") == null && Find<GameComponent>("StorageScreen") == null;
            frames = 0;
            yield return () => ++frames > 10;
            Seen["OptionsSavedAgain"] = File.Exists(options);
            foreach (var step in Select("OptionsScreen", 2)) yield return step;
            foreach (var step in Press(Keys.A)) yield return step;
            yield return () => Find<MenuScreen>("OptionsScreen") == null;

            // Help from the main menu: the first page, Right and Left page, B leaves.
            foreach (var step in Select("MainMenu", 2)) yield return step;
            foreach (var step in Press(Keys.A)) yield return step;
            yield return () => Focused("HelpScreen");
            var page = Find<UIScreen>("HelpScreen").GetType().GetField("PageInx", BindingFlags.NonPublic | BindingFlags.Instance);
            var pages = new List<int> { (int)page.GetValue(Find<UIScreen>("HelpScreen")) };
            foreach (var key in new[] { Keys.Right, Keys.Right, Keys.Left })
            {
                foreach (var step in Press(Keys.None, key)) yield return step;
                pages.Add((int)page.GetValue(Find<UIScreen>("HelpScreen")));
            }
            Seen["HelpPages"] = pages.ToArray();
            foreach (var step in Press(Keys.B)) yield return step;
            yield return () => Find<UIScreen>("HelpScreen") == null;

            // Cancel on the main menu quits.
            foreach (var step in Press(Keys.None, Keys.B)) yield return step;
            Seen["QuitPressed"] = true;
            yield return () => false;
        }

        /// <summary>
        /// True while the named screen holds the input focus.
        /// </summary>
        bool Focused(string name)
        {
            var screen = game.Components.OfType<StackableBoll>().FirstOrDefault(c => c.GetType().Name == name);
            return screen != null && "Mine" == typeof(StackableBoll).GetProperty("Focus", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen).ToString();
        }

        /// <summary>
        /// Moves a menu's selection to an entry with the pad, as a user reading the screen would.
        /// </summary>
        IEnumerable<Func<bool>> Select(string menu, int entry)
        {
            var selected = typeof(MenuScreen).GetField("selectedEntry", BindingFlags.NonPublic | BindingFlags.Instance);
            Func<int> at = () => (int)selected.GetValue(Find<MenuScreen>(menu));
            yield return () => Find<MenuScreen>(menu) != null;
            yield return () => Focused(menu);
            for (int tries = 0; at() != entry && tries < 10; tries++)
                foreach (var step in Press(Keys.None, at() < entry ? Keys.Down : Keys.Up)) yield return step;
        }

        IEnumerable<Func<bool>> MoveTarget(PlayHost host, Point to)
        {
            while (host.Target.X < to.X) foreach (var step in Press(Keys.Right)) yield return step;
            while (to.X < host.Target.X) foreach (var step in Press(Keys.Left)) yield return step;
            while (host.Target.Y < to.Y) foreach (var step in Press(Keys.Down)) yield return step;
            while (to.Y < host.Target.Y) foreach (var step in Press(Keys.Up)) yield return step;
        }

        /// <summary>
        /// Holds the stand-in pad's buttons for these keys for a few frames, then lets go.
        /// </summary>
        public IEnumerable<Func<bool>> Press(params Keys[] keys)
        {
            int frames = 0;
            // Keys.None first waits a few frames, for a screen that has just opened.
            if (keys[0] == Keys.None)
                yield return () => ++frames > 10;
            frames = 0;
            held = keys;
            yield return () => ++frames > 3;
            held = new Keys[0];
            frames = 0;
            yield return () => ++frames > 3;
        }

        /// <summary>
        /// Holds a key of the keyboard itself for a few frames, in the list MonoGame's window
        /// keeps of the keys that are down.
        /// </summary>
        IEnumerable<Func<bool>> Type(Keys key)
        {
            var down = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            int frames = 0;
            yield return () => ++frames > 10;
            down.Add(key);
            frames = 0;
            yield return () => ++frames > 3;
            down.Remove(key);
            frames = 0;
            yield return () => ++frames > 3;
        }

        class Script : GameComponent
        {
            readonly GameRun run;
            readonly IEnumerator<Func<bool>> steps;
            Func<bool> current;
            double started = -1;

            public Script(GameRun run, IEnumerator<Func<bool>> steps)
                : base(run.game)
            {
                this.run = run;
                this.steps = steps;
                // After the pad stand-in, before the InputManager.
                UpdateOrder = 5;
            }

            public override void Update(GameTime gameTime)
            {
                foreach (var message in Game.Components.OfType<MessageScreen>())
                    if (message.Message != null && !run.Messages.Contains(message.Message)) run.Messages.Add(message.Message);
                var pad = run.Service<GamerServicesComponent>().Pad;
                pad.Follow(new KeyboardState(run.held));
                if (started < 0) started = gameTime.TotalGameTime.TotalSeconds;
                if (current == null || current())
                {
                    started = gameTime.TotalGameTime.TotalSeconds;
                    if (!steps.MoveNext()) { Game.Exit(); return; }
                    current = steps.Current;
                }
                else if (gameTime.TotalGameTime.TotalSeconds - started > 30)
                {
                    run.Seen["TimedOut"] = steps.Current.Method.Name + ": " + string.Join(",", Game.Components.Select(c => c.GetType().Name));
                    Game.Exit();
                }
            }
        }
    }
}
