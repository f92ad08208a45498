// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Net: the game only imports the namespace.
namespace Microsoft.Xna.Framework.Net
{
    static class NetworkingUnused
    {
    }
}
