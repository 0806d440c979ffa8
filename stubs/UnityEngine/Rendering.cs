// Stand-in for Unity's rendering components and assets: Renderer, MeshRenderer, Material, Shader, Sprite, Font, ParticleSystem, Animator, CanvasGroup (state only, nothing is drawn).
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material mat;
        public bool enabled { get; set; } = true;
        public Material material { get { return mat ?? (mat = new Material()); } set { mat = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class Material : Object
    {
        public Material() { }
        /// <summary>
        /// This stub ignores the call, unlike Unity, which stores the color on the named shader
        /// property.
        /// </summary>
        public void SetColor(string name, Color value) { }
    }

    public sealed class Shader : Object
    {
        public static void WarmupAllShaders() { }
    }

    public sealed class Sprite : Object
    {
        public Sprite() { }
    }

    public sealed class Font : Object
    {
        public Font() { }
    }

    public sealed class ParticleSystem : Component
    {
        internal bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// This stub ignores the call, unlike Unity, which sets the Animator parameter.
        /// </summary>
        public void SetInteger(string name, int value) { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float a = 1f;
        public float alpha { get { return a; } set { a = Mathf.Clamp01(value); } }
        public bool blocksRaycasts { get; set; } = true;
    }
}
