namespace ValviLor.GameLib.Config
{
    /// <summary>
    /// The difficulty kept in the saved options; stored as a short and by name in XML.
    /// </summary>
    public enum GameDifficulty
    {
        Normal,
    }
}
