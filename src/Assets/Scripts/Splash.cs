/*
 * Runs the startup splash: it fades in, waits, and fades out, then goes straight to the lobby
 * scene when offline. When online, it first downloads a version file from the server. A newer
 * store version shows an update popup, and both of the popup's buttons end in the lobby.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Xml;

public class Splash : MonoBehaviour {

    public GameObject updatePopup;

    private XmlDocument versionXml = new XmlDocument();	

	private void Start()
    {
        try
        {
            // Fade errors are swallowed, so a missing fade object never stops the splash from
            // moving on.
            Singleton<ScreenFade>.Instance.FadeInPanel(0.5f);
        }
        catch { }

        StartCoroutine("SplashCoroutine");
    }

    private IEnumerator SplashCoroutine()
    {
        yield return new WaitForSeconds(2f);

        try
        {
            Singleton<ScreenFade>.Instance.FadeOutPanel(0.5f, false);
        }
        catch { }

        yield return new WaitForSeconds(0.5f);

        // With no network the version check is skipped entirely.
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            StartCoroutine("VersionCheck");
        }
        else
        {

            SceneManager.LoadScene("02_Lobby");
        }
    }

    private IEnumerator VersionCheck()
    {
        ObscuredString url = Singleton<ServerInterface_Secure>.Instance.GetDOMAIN() + "Version.xml";
        WWW w = new WWW(url);
        yield return w;

        // A failed download falls back to the lobby, so the check never holds up the player.
        if (w.error != null)
        {
            print(w.error);
            SceneManager.LoadScene("02_Lobby");
        }
        else
        {
            // This default stays if parsing fails, so then the popup appears only when the local
            // version is below 1.
            ObscuredFloat serverVersion = 1f;

            try
            {
                versionXml.LoadXml(w.text.Trim());
                // Invariant culture makes "1.2" read as 1.2 even where the device uses a comma
                // decimal separator.
                serverVersion = Convert.ToSingle(versionXml.SelectSingleNode("Patch/Version").Attributes.GetNamedItem("PlayStoreVersion").Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch { }

            if (serverVersion > Singleton<AppInfomation>.Instance.version)
            {
                Singleton<ScreenFade>.Instance.FadeInPanel(0.5f);
                updatePopup.SetActive(true);
            }
            else
            {
                SceneManager.LoadScene("02_Lobby");
            }
        }
    }

    public void StartUpdate()
    {
        // The store page opens, and the scene still moves on to the lobby behind it.
        Application.OpenURL(Singleton<Manager>.Instance.playStoreAdress);
        StartCoroutine("GoToLobby");
    }

    public void CloseUpdate()
    {
        // Closing and updating share the same fade-then-load path.
        StartCoroutine("GoToLobby");
    }

    private IEnumerator GoToLobby()
    {
        try
        {
            Singleton<ScreenFade>.Instance.FadeOutPanel(0.5f, false);
        }
        catch { }

        yield return new WaitForSeconds(0.5f);

        SceneManager.LoadScene("02_Lobby");
    }
}
