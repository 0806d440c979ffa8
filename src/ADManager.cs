/*
 * Plays non-rewarded and rewarded video ads through either Unity Ads or Vungle. Each call picks
 * the first network at random and falls back to the other when the first has nothing ready. The
 * component survives scene loads and initialises Vungle once in Awake. Rewarded results go to the
 * caller's callbacks when given, otherwise to the logging handlers, and the Vungle handlers
 * unsubscribe themselves after one finished ad.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Advertisements;
using CodeStage.AntiCheat.ObscuredTypes;

public class ADManager : Singleton<ADManager>
{
    Action<string> test;

    public ObscuredString vungleAndroidID = "VUNGLE_ANDROID_APP_ID";
    public ObscuredString vungleIOSID = "VUNGLE_IOS_APP_ID";

    void Awake()
    {
        DontDestroyOnLoad(this);

        Vungle.init(vungleAndroidID, vungleIOSID, string.Empty);
    }

    public void ShowSimpleAD(float rate = 1)
    {
        // The integer overload of Range excludes 3, so r is 1 or 2 with equal odds: 1 tries Unity
        // first and 2 tries Vungle first.
        float r = UnityEngine.Random.Range(1, 3);

        if(r == 1)
        {
            if (ShowUnitySimpleAD(rate) == false)
                ShowVungleSimpleAD(rate);
        }
        else
        {
            if (ShowVungleSimpleAD(rate) == false)
                ShowUnitySimpleAD(rate);
        }        
    }

    /// <summary>
    /// Returns true whenever the placement is ready, even if the rate roll skips showing. For
    /// example, with rate 0.3 and a roll of 0.7 no ad plays yet true is returned, so the caller
    /// does not try the other network.
    /// </summary>
    bool ShowUnitySimpleAD(float rate = 1)
    {
        if (Advertisement.IsReady("video"))
        {
            float r = UnityEngine.Random.Range(0.0f, 1.0f);
            if (r <= rate)
                Advertisement.Show("video");

            return true;
        }

        return false;
    }

    /// <summary>
    /// Follows the same readiness-versus-roll rule as the Unity variant, and incentivized false
    /// makes it a non-rewarded play.
    /// </summary>
    bool ShowVungleSimpleAD(float rate = 1)
    {
        if (Vungle.isAdvertAvailable())
        {
            float r = UnityEngine.Random.Range(0.0f, 1.0f);
            if (r <= rate)
            {
                Dictionary<string, object> options = new Dictionary<string, object>();
                options["incentivized"] = false;
                Vungle.playAdWithOptions(options);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false only when neither network has an ad ready; the random order matches
    /// ShowSimpleAD, but there is no rate roll here.
    /// </summary>
    public bool ShowRewardedAD(Action<ShowResult> unityResult, Action<AdFinishedEventArgs> vungleResult)
    {
        float r = UnityEngine.Random.Range(1, 3);

        if (r == 1)
        {
            if (ShowUnityRewardedAD(unityResult) == false)
            {
                if(ShowVungleRewardedAD(vungleResult) == false)
                    return false;
                
                return true;
            }

            return true;
        }
        else
        {
            if (ShowVungleRewardedAD(vungleResult) == false)
            {
                if(ShowUnityRewardedAD(unityResult) == false)
                    return false;
                
                return true;
            }

            return true;
        }        
    }

    bool ShowUnityRewardedAD(Action<ShowResult> Result = null)
    {
        if (Advertisement.IsReady("rewardedVideo"))
        {
            ShowOptions options;
            if (Result != null)
                options = new ShowOptions { resultCallback = Result };
            else
                options = new ShowOptions { resultCallback = UnityHandleResult };
            
            Advertisement.Show("rewardedVideo", options);

            return true;
        }

        return false;
    }

    bool ShowVungleRewardedAD(Action<AdFinishedEventArgs> Result = null)
    {
        if (Vungle.isAdvertAvailable())
        {
            if (Result != null)
            {
                // The handler is declared before it is assigned so the lambda can remove itself,
                // which makes the caller's callback run for just the next finished ad rather than
                // for every later one.
                Action<AdFinishedEventArgs> handler = null;
                handler = e => { Vungle.onAdFinishedEvent -= handler; Result(e); };
                Vungle.onAdFinishedEvent += handler;
            }
            else
                Vungle.onAdFinishedEvent += VungleHandleResult;

            Dictionary<string, object> options = new Dictionary<string, object>();
            options["incentivized"] = true;

            Vungle.playAdWithOptions(options);

            return true;
        }

        return false;
    }

    void UnityHandleResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");

                break;
            case ShowResult.Skipped:

                Debug.Log("The ad was skipped before reaching the end.");

                break;
            case ShowResult.Failed:

                Debug.LogError("The ad failed to be shown.");

                break;
        }
    }

    void VungleHandleResult(AdFinishedEventArgs result)
    {
        if (result.WasCallToActionClicked)
            Debug.Log("Action Clicked");
        else
            Debug.Log("Not Clicked");

        if (result.IsCompletedView)
            Debug.Log("Is Completed");
        else
            Debug.Log("Is Not Completed");

        Debug.Log(result.TimeWatched + " / " + result.TotalDuration);

        // Unsubscribing here keeps this logging handler from firing again for later ads.
        Vungle.onAdFinishedEvent -= VungleHandleResult;
    }
}
