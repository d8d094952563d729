/*
 * Shows a message as a system notification when the app isn't open, or as a toast while it is;
 * empty or null text shows nothing.
 */
using System;
using Android.OS;
using Android.Util;
using Android.Widget;
using Java.IO;
using Java.Lang;
using Syvatec.Forms.Services;
using LantaVel.Forms.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Android.App.Application;
using Object = System.Object;

namespace LantaVel.Droid.Services
{
  public class NotificationService : INotificationService
  {

    public void Show(string body)
    {
      if (!string.IsNullOrEmpty(body))
      {
        if (!MainActivity.AppIsOpen)
        {
          // If no notification manager is registered, the message is dropped without notice.
          INotificationManager NotificationManager =
            DependencyService.Get<INotificationManager>();
          if (NotificationManager != null)
          {
            var data = new LantaVel.Forms.Models.NotificationData
            {
              Title = AppInfo.Name,
              SubTitle = body,
              Data = null
            };
            NotificationManager.SendNotification(
              data.Title, data.SubTitle, data.Data, null);
          }
         }
        else if ((Shell.Current.CurrentItem != Shell.Current.Items[1]) || (Shell.Current.CurrentItem.Navigation.NavigationStack.Count > 0))
        {
          // While the app is open, the toast appears only when the shell isn't on its second item
          // or a page is pushed on the current item's stack; otherwise nothing is shown.
          Syvatec.Forms.Syvatec.InvokeOnMainThread(() =>
            Toast.MakeText(Application.Context, body, ToastLength.Long).Show());
        }
      }
    }
   }
}
