// Stand-in for LitJson: the game imports the namespace and uses nothing from it, so it holds one placeholder.

namespace LitJson
{
    internal static class Placeholder
    {
    }
}
