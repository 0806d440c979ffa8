// Stand-in for the Android local-notification plugin (NotificationAndroid, global namespace): notifications are
// printed ("notification scheduled: ..."), not shown.

using UnityEngine;

public class NotificationAndroid
{
    private static readonly NotificationAndroid instance = new NotificationAndroid();

    public static NotificationAndroid Instance
    {
        get { return instance; }
    }

    public void CancelAll()
    {
        Engine.Output("notifications cancelled");
    }

    public void ClearAll()
    {
        Engine.Output("notifications cleared");
    }

    // shown hour:minute:second from now
    public void SimpleNotificationSchedule(int id, string title, string message, int hour, int minute, int second)
    {
        Engine.Output(string.Format("notification scheduled: {0}, {1}, {2}, in {3}:{4:00}:{5:00}", id, title, message, hour, minute, second));
    }
}
