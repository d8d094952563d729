using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using LantaVel.Forms.Services;

namespace LantaVel.Droid.Services
{
  public class WakeUpService : IWakeUpService
  {
    PowerManager.WakeLock _wakeLock;

    public void Sleep()
    {
      // The task is sent to the back only when WakeUp had to turn the screen on and still holds
      // its lock.
      if (_wakeLock != null && _wakeLock.IsHeld)
      {
        _wakeLock.Release();
        ((Activity)MainActivity.Current).MoveTaskToBack(true);
      }
    }

    public void WakeUp()
    {
      MainActivity.Current.BringToFront();
      var pm = (PowerManager)Application.Context.GetSystemService(Context.PowerService);
      // A lock still held from an earlier call is kept for Sleep to release, or released before
      // a new one wakes the screen again.
      if (_wakeLock?.IsHeld != true)
        _wakeLock = null;
      var isScreenOn = pm.IsInteractive;
      // The screen is forced on only when it is off, and the lock has no timeout, so it stays held
      // until Sleep releases it.
      if (!isScreenOn)
      {
        _wakeLock?.Release();
        _wakeLock = pm.NewWakeLock(WakeLockFlags.ScreenDim |
                                   WakeLockFlags.AcquireCausesWakeup, 
                                   "LantaVel:WakeUp");
        _wakeLock.Acquire();
      }
    }
  }
}
