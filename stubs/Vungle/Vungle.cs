// Stand-in for the Vungle ad SDK (5.x, global namespace): an ad is always available; playing one prints
// "ad shown: vungle" and raises onAdFinishedEvent with the ad watched to the end.

using System;
using System.Collections.Generic;
using UnityEngine;

public class AdFinishedEventArgs : EventArgs
{
    public AdFinishedEventArgs(bool isCompletedView, bool wasCallToActionClicked, double timeWatched, double totalDuration)
    {
        IsCompletedView = isCompletedView;
        WasCallToActionClicked = wasCallToActionClicked;
        TimeWatched = timeWatched;
        TotalDuration = totalDuration;
    }

    public bool WasCallToActionClicked { get; private set; }

    public bool IsCompletedView { get; private set; }

    public double TimeWatched { get; private set; }

    public double TotalDuration { get; private set; }
}

public static class Vungle
{
    // the length of every stand-in ad, in seconds
    private const double AdLength = 30.0;

    public static event Action<AdFinishedEventArgs> onAdFinishedEvent;

    public static void init(string androidAppId, string iosAppId, string winAppId)
    {
    }

    public static void onPause()
    {
    }

    public static void onResume()
    {
    }

    public static bool isAdvertAvailable()
    {
        return true;
    }

    public static void playAdWithOptions(Dictionary<string, object> options)
    {
        Engine.Output("ad shown: vungle");
        Action<AdFinishedEventArgs> finished = onAdFinishedEvent;
        if (finished != null)
            finished(new AdFinishedEventArgs(true, false, AdLength, AdLength));
    }
}
