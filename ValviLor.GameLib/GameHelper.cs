using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using ValviLor.GameLib.Managers;
using ValviLor.GameLib.Config;


namespace ValviLor.GameLib
{
    /* Game Helper is a unified pile of routines that deal with the initiation of games, and basic settings (such as what the starting managers should look like,
     * and where configuration files are stored) on a platform basis. Please read over the functions to see if they work for you! */
    public static class GameHelper
    {
        /* Call Run with an implementation of game to invoke the xna framework. */
        public static void Run<T>()
            where T : Game, new()
        {
            //If we are debugging, we don't catch exceptions, because we want those, darn it.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Under a debugger the game is run bare so exceptions break into the debugger
                // instead of reaching the crash screen.
                using (var g = new T())
                    g.Run();
                return;
            }
            else
            {
                //If we're in release mode, we capture exceptions and put them up on the screen.
                try
                {
                    // Any exception from construction, Run or Dispose of the game lands in the
                    // catch below and is shown by a fresh CrashDumpGame.
                    using (var g = new T())
                        g.Run();
                    return;
                }
                catch (Exception e)
                {
                    // The crash screen runs as a second Game after the first has been disposed by
                    // the using block; an exception thrown here is not caught.
                    // MonoGame deletes a disposed game's GL context at the next game's first frame,
                    // when SDL has restarted and that context is already gone; the stale delete
                    // is dropped so the crash screen can draw.
                    var stale = typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.NonPublic | BindingFlags.Static);
                    ((System.Collections.Generic.List<IntPtr>)stale.GetValue(null)).Clear();
                    using (var g = new CrashDumpGame(e))
                        g.Run();
                }
            }
        }



        /* AddDefaultManagers adds the the most basic of basic managers to the game, so that you have whatever you need to write a game on day one. Customizations include
         * overriding this with your own version, and also adding changes to the created components after. Alternatively you can simply create a one sided version
         * that doesn't add certain managers you don't want, but be careful of dependencies. */
        public static void AddDefaultManagers(Game g)
        {
            //If the size is small we use small fonts.
            if (DrawHelper.SmallScreen(g.GraphicsDevice))
            {
                // This overwrites the shared font names for the whole process, so it must run
                // before any screen reads them.
                UIFontName.MenuEntry = UIFontName.MenuEntrySmall;
                UIFontName.MenuTitle = UIFontName.MenuTitleSmall;
            }

            //Build a gamer services component and register it as a service.
            var gsc = new GamerServicesComponent(g);
            // Registered as a service and as a component, so the guide is pumped each frame and
            // can be looked up by type.
            g.Services.AddService(typeof(GamerServicesComponent), gsc);
            g.Components.Add(gsc);


            //Add the default managers.
            g.Components.Add(new GuideManager(g));
            // Managers are added in this order; anything that depends on another manager should
            // find it through services at Initialize, not in its constructor.
            g.Components.Add(
                new AudioManager(g)
                {
                    MusicName = ManagerDefaults.BackgroundMusicName,
                    XactName = ManagerDefaults.XactName,
                });
            g.Components.Add(
                new ExplosionManager(g)
                {
                    ExplosionShape = ManagerDefaults.ExplosionShape
                });
            g.Components.Add(new FutureManager(g));
            g.Components.Add(new InputManager(g));
            g.Components.Add(new MessageManager(g));
            g.Components.Add(new VibrationManager(g));
            g.Components.Add(new ControllerDisconnectManager(g));

            //Add a static random.
            g.Services.TryAddService<Random>(new Random());
        }

        /* The components of a game are all IGameComponents, but there are many interfaces beyond IGameComponent. Since this information is in fact
         * useful in managing all these components we have this extension method for game component collections. */
        public static void ForComponents<T>(this GameComponentCollection gc, Action<T> invoke)
            where T : class, IGameComponent
        {
            // The collection may shrink or grow while callbacks run, so Count is read on every
            // pass instead of using foreach.
            for (int i = 0; i < gc.Count; i++)
            {
                var c = gc[i] as T;
                if (null != c)
                {
                    // If the callback removed the component at i, the next one slides into i;
                    // stepping back keeps it from being skipped.
                    invoke(c);
                    //Since gc can change size as you do this, we step back if the component we invoked is no longer at this position.
                    if (i < gc.Count && gc[i] != c)
                        i--;
                }
            }
        }

        /// <summary>
        /// Returns null (or default) when the type is not registered, since the cast of null
        /// succeeds for reference types.
        /// </summary>
        public static T GetService<T>(this GameServiceContainer sc)
        {
            //Wouldn't it be great if GameServiceContainer had generics?
            return (T)sc.GetService(typeof(T));
        }

        /// <summary>
        /// Removes the registration only if it still points at this exact object, so a newer
        /// service of the same type is left alone.
        /// </summary>
        public static void RemoveService(this GameServiceContainer sc, Type type, Object service)
        {
            var s = sc.GetService(type);
            if (s == service)
                sc.RemoveService(type);
        }

        //Attempt to add service; if type is already added, returns it.
        public static T TryAddService<T>(this GameServiceContainer sc, T service)
        {
            // An existing service wins; the passed instance is then neither registered nor
            // returned.
            var serv = sc.GetService(typeof(T));
            if (null != serv)
                return (T)serv;

            sc.AddService(typeof(T), service);

            return service;
        }

        public static T LastDrawn<T>(this GameComponentCollection gc)
            where T : DrawableGameComponent
        {
            T last = null;
            // Using <= means that among equal DrawOrder values the one latest in the collection
            // wins.
            int ord = int.MinValue;
            foreach (var gco in gc)
            {
                var dgc = gco as T;
                if (null != dgc && ord <= dgc.DrawOrder)
                {
                    last = dgc;
                    ord = dgc.DrawOrder;
                }
            }
            return last;
        }

        public static string ControllerName(PlayerIndex pi)
        {
            if (pi == PlayerIndex.One) return GameLibText.PlayerOne;
            if (pi == PlayerIndex.Two) return GameLibText.PlayerTwo;
            if (pi == PlayerIndex.Three) return GameLibText.PlayerThree;
            if (pi == PlayerIndex.Four) return GameLibText.PlayerFour;
            // Only the four gamepad indexes have names; any other value cast to PlayerIndex
            // throws.
            throw new ArgumentException("ControllerName bad player index");
        }

        public static string PleaseReconnect(Game game, PlayerIndex? piq)
        {
            if (piq != null)
                return String.Format(GameLibText.PleaseReconnect, ControllerName(piq.Value));

            // Without an explicit player, the player currently holding input in the InputManager
            // is named, else a generic controller word.
            var im = game.Services.GetService<InputManager>();
            if (null != im)
            {
                var piq2 = im.Grab;
                if (piq2 != null)
                    return String.Format(GameLibText.PleaseReconnect, ControllerName(im.Grab.Value));
            }
            return String.Format(GameLibText.PleaseReconnect, GameLibText.Controller);
        }
    }

    /* This is game class that simply catches any exceptions that occur, and puts them up on the screen.
     * Then if you have the guide button, you can exit! It takes a parameter, which is the exception, and has all the functionality of a game. */
    class CrashDumpGame : Game
    {
        Exception exception;
        SpriteBatch batch;
        SpriteFont font;
        public CrashDumpGame(Exception e)
        {
            exception = e;
            // The crash game sets up its own device at 1280x720 and loads its font from the
            // Content folder; that font asset must exist or the crash screen itself fails.
            GraphicsDeviceManager gdm = new GraphicsDeviceManager(this);
            gdm.PreferMultiSampling = false;
            gdm.PreferredBackBufferHeight = 720;
            gdm.PreferredBackBufferWidth = 1280;
            this.Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            font = Content.Load<SpriteFont>("SpriteFonts/CrashDump");
            batch = new SpriteBatch(GraphicsDevice);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            batch.Begin();
            batch.DrawString(font, "**** SORRY! THE GAME HAS CRASHED! ****", new Vector2(70, 80), Color.White);
            batch.DrawString(font, ">>> Use the guide button to exit <<<", new Vector2(70, 120), Color.Yellow);
            batch.DrawString(font, exception.Message, new Vector2(70, 160), Color.White);
            // Message and stack trace are drawn as one string each from fixed positions, with no
            // wrapping or clipping.
            batch.DrawString(font, exception.StackTrace, new Vector2(70, 220), Color.White);
            batch.End();

            base.Draw(gameTime);
        }
    }
}
