/*
 * Content paths of the UI sound effects, one per menu action.
 */
namespace ValviLor.GameLib.Config
{
    public static class UISoundName
    {
        /// <summary>
        /// Up and Left share one sound, and Down and Right share another.
        /// </summary>
        public static string UpBink = @"SoundEffects/Tock";

        public static string LeftBink = @"SoundEffects/Tock";

        public static string DownBink = @"SoundEffects/Tick";

        public static string RightBink = @"SoundEffects/Tick";

        public static string AcceptBink = @"SoundEffects/Dink";

        public static string CancelBink = @"SoundEffects/UnDink";

        public static string ErrorBink = @"SoundEffects/ErrorBink";
    }
}
