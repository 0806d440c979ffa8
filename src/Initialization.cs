/*
 * Measures a smoothed frame rate for one second, then sets Manager's CRT effect flag, saves it in
 * ObscuredPrefs and loads the splash scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;

public class Initialization : MonoBehaviour {

    float fps;
    float deltaTime;

    void Start()
    {
        Invoke("Check", 1);
    }

    void Update()
    {
        // A moving average with weight 0.1 that starts at zero, so the first frame reads fps about
        // ten times too high.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        fps = 1.0f / deltaTime;
    }

    void Check()
    {
        if (fps <= 30)
        {
            Manager.Instance.crtEffect = false;
            ObscuredPrefs.SetBool("CRTEffect", Manager.Instance.crtEffect);
        }
        else
        {
            if (ObscuredPrefs.HasKey("CRTEffect"))
                Manager.Instance.crtEffect = ObscuredPrefs.GetBool("CRTEffect");
            else
            {
                Manager.Instance.crtEffect = true;
                ObscuredPrefs.SetBool("CRTEffect", Manager.Instance.crtEffect);
            }
        }
        SceneManager.LoadScene("01_Splash");
    }
}
