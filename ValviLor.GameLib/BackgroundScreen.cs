/*
 * Serves as the bottom screen layer: it clears each frame to BackgroundColor, starts
 * BackgroundMusicName through the shared AudioManager service when content loads, and can
 * optionally stop that music when it unloads. It owns a UISoundManager for its whole lifetime.
 * When the static ExitGameOnLastStackableClose is set, every Update counts StackableScreen
 * components and exits the game once none are left.
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ValviLor.GameLib.Managers;
#endregion

namespace ValviLor.GameLib
{
    public class BackgroundScreen : Screen
    {
        //NOTE: we never know whether we're "floating" or very "deep" in the UIScreen heap.
        //      Thus, we need an AudioManager bound to the game...
        protected AudioManager am;
        /// <summary>
        /// Created and registered as a game component in the constructor, then disposed again in
        /// UnloadContent.
        /// </summary>
        protected UISoundManager uism;
        public string BackgroundMusicName { get; set; }
        public bool StopMusicOnExit { get; set; }
        public Color BackgroundColor { get; set; }
        /// <summary>
        /// Static, so it applies to every BackgroundScreen at once.
        /// </summary>
        public static bool ExitGameOnLastStackableClose { get; set; }

        public BackgroundScreen(Game game)
            : base(game)
        {
            this.UpdateOrder = Config.UIOrdering.BottomScreenUpdateOrder;
            this.DrawOrder = Config.UIOrdering.BottomScreenDrawOrder;
            this.uism = new UISoundManager(Game, null, null);
            // The manager runs as its own component, so it updates beside this screen rather than
            // through it.
            game.Components.Add(this.uism);
        }

        public override void Initialize()
        {
            base.Initialize();
            // Done after base.Initialize; this screen's LoadContent is what reads am.
            this.am = GameHelper.GetService<AudioManager>(Game.Services);
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            if ((this.BackgroundMusicName != null) && (this.am != null)) {
                // Assigning the name makes an initialized AudioManager stop the current song, then
                // load and loop the new one.
                this.am.MusicName = this.BackgroundMusicName;
            }
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();
            if ((this.am != null) && this.StopMusicOnExit) {
                // A null name stops the MediaPlayer without loading anything.
                this.am.MusicName = null;
            }
            this.uism.Dispose();
            // The screen takes itself out of the component list after unloading, so it gets no
            // further Update or Draw calls.
            Game.Components.Remove(this);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (ExitGameOnLastStackableClose) {
                int count = 0;
                // The lambda only counts the stackable screens it is passed; zero means the last
                // one has closed.
                GameHelper.ForComponents<StackableScreen>(Game.Components,(StackableScreen s) => { count++; });
                if (count == 0) {
                    Game.Exit();
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Clearing comes before base.Draw, so anything the base draws lands on top; depth is
            // reset to 1 and stencil to 0.
            GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, BackgroundColor, 1, 0);
            base.Draw(gameTime);
        }

        public static void CloseAll(Game game)
        {
            // Disposes each BackgroundScreen that the helper visits in the game's components,
            // which ends up unloading it as described above.
            GameHelper.ForComponents<BackgroundScreen>(game.Components,(BackgroundScreen bs) => { bs.Dispose(); });
        }
    }
}
