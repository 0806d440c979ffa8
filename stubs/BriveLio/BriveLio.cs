// Stand-in for BriveLio: the game imports the namespace and uses nothing from it, so it holds one placeholder.

namespace BriveLio
{
    internal static class Placeholder
    {
    }
}
