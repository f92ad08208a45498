/*
 * Sets up the game: a 1280x720 window, shared UI colours and option names, the default managers,
 * and the menu background and start screen as the first components. It also wires events so that
 * options and high scores reload whenever storage changes, and a pause screen opens when a
 * controller disconnects. After base initialization it preloads textures and sounds.
 * Gamer-services failures during update are stored on the guide manager instead of ending the
 * game.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;
using ValviLor.GameLib;
using ValviLor.GameLib.Managers;
using ValviLor.GameLib.Config;

namespace ValviLor.AutoMorpion
{
    public class AutoMorpion : Game
    {
        private GraphicsDeviceManager graphics;

        private static void Main(string[] args)
        {
            GameHelper.Run<AutoMorpion>();
        }

        public AutoMorpion() : base()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferMultiSampling = false;
            graphics.ApplyChanges();
            Content.RootDirectory = "Content";
            StandardGameOptions.GameName = "AutoMorpion";
            StandardGameOptions.GameTitle = "AutoMorpion";
            StandardGameOptions.SavedOptionsContainerName = "Options and High Scores";

            UIColor.Primary = Config.ColorPrimary;
            UIColor.Secondary = Config.ColorSecondary;
            UIColor.Unselected = Config.ColorUnselected;

            // The title colour sits halfway between the primary and secondary colours, since a
            // lerp factor of 0.5 weights each equally.
            UIColor.Title = Color.Lerp(Config.ColorPrimary, Config.ColorSecondary, 0.5f);
            UIColor.Notation = Config.ColorNotation;

            StandardGameOptions.TrialBlocksStorage = true;

            // Small screens get half the cell spacing, so a spacing of 8 becomes 4.
            if (DrawHelper.SmallScreen(GraphicsDevice)) {
                Config.CellSpacing /= 2;
            }

            UITiming.MenuTransition = new MenuTransitionZoom();

            // Sound options
            ManagerDefaults.BackgroundMusicName = "Sounds/Kuroi";
            ManagerDefaults.XactName = "Content/Sounds/FancyFace.xgs";
            GameHelper.AddDefaultManagers(this);

            GuideManager g = GameHelper.GetService<GuideManager>(this.Services);
            StandardGameOptions gameOptions = new StandardGameOptions { Game = this };
            // Each storage change reloads the saved options for this game.
            g.StorageChanged += (sender, e) => OptionsScreen.MaybeLoad(this);

            this.Components.Add(new MenuBackground(this));
            this.Components.Add(new StartScreen(this));

            var hs = new HighScore(this);
            // The lambda captures hs, so every later storage change reloads the same high-score
            // object.
            g.StorageChanged += (sender, e) => hs.Load();

            ControllerDisconnectManager gamePauseManager = GameHelper.GetService<ControllerDisconnectManager>(this.Services);
            gamePauseManager.OnControllerDisconnectedEx += StartPauseScreen;
        }

        void StartPauseScreen(GameTime gameTime, PlayerIndex pi, bool connected)
        {
            // Only a disconnect adds a pause screen; a reconnect adds nothing here.
            if (!connected)
            {
                this.Components.Add(new PauseScreen(this, pi));
            }
        }

        protected override void Initialize()
        {
            // Base initialization runs first, so the components are initialized before the assets
            // load; the ContentManager caches each asset, so later loads by the same name reuse
            // it.
            base.Initialize();

            DrawHelper.LoadTextures(Content);
            Content.Load<SoundEffect>("SoundEffects/GAMEWIN");
            Content.Load<SoundEffect>("SoundEffects/WEN");
            Content.Load<Texture2D>("UtilityImages/Gradient");
            Content.Load<Texture2D>("UtilityImages/WhitePixel");
        }

        protected override void Update(GameTime gameTime)
        {
            try
            {
                base.Update(gameTime);
            }
            catch (GamerServicesNotAvailableException e)
            {
                // The exception is kept on the guide manager when that service exists; the rest of
                // this frame's update is skipped, but the game keeps running.
                GuideManager g = GameHelper.GetService<GuideManager>(this.Services);
                if (g != null)
                {
                    g.GuideException = e;
                }
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
