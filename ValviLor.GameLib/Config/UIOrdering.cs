namespace ValviLor.GameLib.Config
{
    /// <summary>
    /// This class holds the default update and draw ordering for screens.
    /// </summary>
    public static class UIOrdering
    {
        /// <summary>
        /// These settings describe the default update and draw
        /// order for general screens. Use these and the
        /// Top/Bottom equivalents to get the related screens
        /// into the layers that they belong.
        /// </summary>
        public static int BaseScreenDrawOrder = 260;

        /// <summary>
        /// Base screen update priority for updates.
        /// </summary>
        public static int BaseBollUpdateOrder = 240;

        /// <summary>
        /// Base screen draw priority for things that go under other screens.
        /// </summary>
        public static int BottomScreenDrawOrder = 255;

        /// <summary>
        /// Base screen update priority for things that go under other screens.
        /// </summary>
        public static int BottomScreenUpdateOrder = 245;

        /// <summary>
        /// Screen draw priority for things that go above other screens.
        /// </summary>
        public static int TopScreenDrawOrder = 290;

        /// <summary>
        /// Screen update priority for things that go above other screens.
        /// </summary>
        public static int TopScreenUpdateOrder = 210;
    }
}
