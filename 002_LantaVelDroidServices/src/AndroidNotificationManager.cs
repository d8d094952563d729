/*
 * Posts each message as an Android notification on one fixed channel, with the given title and
 * text, and clears it when the user taps it.
 */
using System;
using Android.App;
using LantaVel.Forms.Services;

namespace LantaVel.Droid.Services
{
    /// <summary>Posts the app's notifications as Android notifications.</summary>
    public class AndroidNotificationManager : INotificationManager
    {
        const string ChannelId = "lantavel";
        int lastId;

        public void SendNotification(string title, string message, string data = null, DateTime? notifyTime = null)
        {
            var notification = new Notification.Builder(Application.Context, ChannelId)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetAutoCancel(true)
                .Build();
            // The pre-increment gives the first notification id 1 and each later one a new id, so
            // a new notification is added beside the earlier ones instead of replacing them.
            NotificationManager.FromContext(Application.Context).Notify(++lastId, notification);
        }
    }
}
