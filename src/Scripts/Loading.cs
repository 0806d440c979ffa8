using UnityEngine;
using UnityEngine.SceneManagement;

//로딩 씬: Manager.loadingSceneName에 지정된 씬으로 이동
public class Loading : MonoBehaviour {

    void Start()
    {
        Invoke("LoadScene", 0.5f);
    }

    void LoadScene()
    {
        SceneManager.LoadScene(Singleton<Manager>.Instance.loadingSceneName);
    }
}
