using System;

namespace LantaVel.Forms.Services
{
    /// <summary>Posts a notification on the device; each platform implements it.</summary>
    public interface INotificationManager
    {
        void SendNotification(string title, string message, string data = null, DateTime? notifyTime = null);
    }

    /// <summary>Wakes the device's screen for a help call, and lets it sleep again.</summary>
    public interface IWakeUpService
    {
        void Sleep();
        void WakeUp();
    }
}
