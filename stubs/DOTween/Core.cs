// Stand-in for DOTween's DG.Tweening.Core (the getter/setter delegates of DOTween.To) and the namespace
// DG.Tweening.Plugins.Options, which the game only imports.

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Options
{
    // imported by the game, never used: the namespace needs a type to exist
    internal struct NoOptions
    {
    }
}
