/*
 * Content asset paths for the UI's sprite fonts, held in mutable static strings.
 */
namespace ValviLor.GameLib.Config
{
    /// <summary>
    /// This is a useful way to store asset names for UI work.
    /// </summary>
    public static class UIFontName
    {
        public static string MenuTitleLarge = "SpriteFonts/MenuTitleLarge";

        public static string MenuEntryLarge = "SpriteFonts/MenuEntryLarge";

        public static string GameTitle = "SpriteFonts/GameTitle";

        public static string Message = "SpriteFonts/Message";

        public static string Transition = "SpriteFonts/Transition";

        /// <summary>
        /// ErrorMsg points at the same asset as Message.
        /// </summary>
        public static string ErrorMsg = "SpriteFonts/Message";

        public static string MenuTitleSmall = "SpriteFonts/MenuTitleSmall";

        public static string MenuEntrySmall = "SpriteFonts/MenuEntrySmall";

        /// <summary>
        /// MenuTitle and MenuEntry copy the Large names once, at static initialization. Assigning
        /// MenuTitleLarge later does not change MenuTitle.
        /// </summary>
        public static string MenuTitle = MenuTitleLarge;

        public static string MenuEntry = MenuEntryLarge;
    }
}
