/*
 * Splash returns a new empty page on each read, and ApplyTheme runs the activity's theme switch on
 * the main thread.
 */
using Syvatec.Forms;
using Syvatec.Forms.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LantaVel.Droid.Services
{
  public class ThemeChangerService : IThemeChangerService
  {
    public Page Splash => new Xamarin.Forms.Page();

    public void ApplyTheme(bool DarkMode)
    {
      Syvatec.Forms.Syvatec.InvokeOnMainThread(() => MainActivity.Current.ApplyTheme(DarkMode));
    }
  }
}
