#region File Description
//-----------------------------------------------------------------------------
// Aspects of timing UI effects 
//-----------------------------------------------------------------------------
#endregion
namespace ValviLor.GameLib.Config
{
    public static class UITiming
    {
        /// <summary>
        /// Transition lengths and delays, stored as plain mutable floats. The two delays start at
        /// zero.
        /// </summary>
        public static float MenuTransitionOn = 1f;
        public static float MenuTransitionOff = 0.5f;
        public static float MenuTransitionNotation = 4f;
        public static float MenuAutoScrollSpeed = 3f;
        /// <summary>
        /// One MenuTransitionSlide instance is created at static initialization and shared by every
        /// reader of this field.
        /// </summary>
        public static MenuTransitionType MenuTransition = new MenuTransitionSlide();
        public static float InitialDelay = 0f;
        public static float FinalDelay = 0f;
        
    }
}
