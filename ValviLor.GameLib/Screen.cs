using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace ValviLor.GameLib
{
    /* The screen is a tiny wrapper about a DrawableGameComponent without a custom manager */
    public abstract class Screen : DrawableGameComponent
    {
        public Screen(Game game) : base(game)
        {

        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
        }

        //Upon finishing a Screen removes itself from the game, so that it will no longer be used.
        protected override void UnloadContent()
        {
            base.UnloadContent();
            // Unloading removes the screen from the game and drops its service entry only if that
            // entry is this instance.
            Game.Components.Remove(this);
            Game.Services.RemoveService(GetType(), this);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
    }
}
