using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using ValviLor.AutoMorpion;
using ValviLor.GameLib;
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
                game.Run();
            }
            foreach (var kv in Seen) Console.WriteLine("seen " + kv.Key + " = " + kv.Value);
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
