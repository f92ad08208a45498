using ValviLor.GameLib.Managers;
namespace ValviLor.GameLib.Config
{
    /// <summary>
    /// This static class holds shared default values for lower-level modules.
    /// </summary>
    public static class ManagerDefaults
    {
        /// <summary>
        /// This is the default XACT name.
        /// </summary>
        public static string XactName;

        /// <summary>
        /// These defaults stay null or default until a game assigns them.
        /// </summary>
        public static ExplosionManager.Shape ExplosionShape;

        public static string BackgroundMusicName;
    }
}
