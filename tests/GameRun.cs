using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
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
        /// Holds the stand-in pad's buttons for these keys for a few frames, then lets go.
        /// </summary>
        public IEnumerable<Func<bool>> Press(params Keys[] keys)
        {
            int frames = 0;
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
                    run.Seen["TimedOut"] = steps.Current.Method.Name;
                    Game.Exit();
                }
            }
        }
    }
}
