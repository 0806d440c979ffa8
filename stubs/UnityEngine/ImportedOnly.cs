// Stand-in for Unity's UnityEngine.Networking and UnityEngine.Analytics namespaces: src only imports them, so each needs one type to exist.
namespace UnityEngine.Networking
{
    public static class ImportedOnly { }
}

namespace UnityEngine.Analytics
{
    public static class ImportedOnly { }
}
