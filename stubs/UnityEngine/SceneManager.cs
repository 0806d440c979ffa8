// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager: LoadScene goes to Engine.LoadScene.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
    }
}
