using Microsoft.Xna.Framework;
using ValviLor.GameLib;
using ValviLor.GameLib.Config;

namespace ValviLor.AutoMorpion
{
    /// <summary>
    /// Plain background behind the play screen, which draws its own grid.
    /// </summary>
    public class PlayBackground : BackgroundScreen
    {
        public PlayBackground(Game game)
            : base(game)
        {
            base.BackgroundMusicName = ManagerDefaults.BackgroundMusicName;
            base.BackgroundColor = Config.ColorBackground;
        }
    }
}
