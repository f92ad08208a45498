/*
 * Abstract base with only a protected constructor, so it must be subclassed.
 */
namespace ValviLor.GameLib.Config
{
    public abstract class StandardPlayerOptions
    {
        protected StandardPlayerOptions()
        { }
    }
}
