/*
 * Supplies the Android side of file and package handling: a Downloads folder path, a check for
 * permission to install packages from outside the store, downloading an APK from the configured
 * server, installing it, and the device id. DownloadAndInstall calls CheckInstallNonMarketApps
 * first. It then downloads into the cache folder in the background. When the download completes,
 * it either hands the file to Install, which streams it into a PackageInstaller session, or moves
 * it to Downloads for a manual install. Both paths record the APK path in the "Updating"
 * preference.
 */
using System;
using System.IO;
using System.Net;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Widget;
using AndroidX.Core.Content;
using Java.IO;
using Syvatec.Forms;
using Syvatec.Forms.Resources;
using Syvatec.Forms.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Environment = Android.OS.Environment;
using File = Java.IO.File;
using Path = System.IO.Path;
using Uri = Android.Net.Uri;

namespace LantaVel.Droid.Services
{
  public class FileSystemService : IFileSystemService
  {
    public string GetDocumentsFolder()
    {
      // From Android 11 the app's own external Downloads folder is used; older versions get the
      // shared public Downloads folder.
      if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
        return ((Context)MainActivity.Current).GetExternalFilesDir(Environment.DirectoryDownloads).AbsolutePath; ;
      return Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads)
        .AbsolutePath;
    }

    /// <summary>
    /// Returns true when installing outside packages is allowed; otherwise it opens the matching
    /// settings screen with request code 1002 and returns false, leaving any retry to the caller.
    /// </summary>
    public bool CheckInstallNonMarketApps()
    {
      if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
      {
        // From Android 8 the permission is granted per app, so the settings intent names this
        // package through a package: URI.
        if (!((Context)MainActivity.Current).PackageManager.CanRequestPackageInstalls())
        {
          ((Activity)MainActivity.Current).StartActivityForResult(new Intent(
            "android.settings.MANAGE_UNKNOWN_APP_SOURCES", Android.Net.Uri.Parse(
#pragma warning disable CS0618 // Type or member is obsolete
              "package:" + Android.App.Application.Context.PackageName)), 1002);
#pragma warning restore CS0618 // Type or member is obsolete
          return false;
        }

        return true;
      }

      // Below 4.2 the flag is read from Secure settings and otherwise from Global settings; in
      // both, a missing value counts as 0, meaning disabled.
      if (Build.VERSION.SdkInt < BuildVersionCodes.JellyBeanMr1)
      {

        if (Settings.Secure.GetInt(
              ((Context)MainActivity.Current).ContentResolver, "install_non_market_apps", 0) ==
            0)
        {
          // Before Android 8 unknown sources are one switch in the security settings.
          ((Activity)MainActivity.Current).StartActivityForResult(new Intent(Settings.ActionSecuritySettings), 1002);
          return false;
        }

        return true;
      }


      if (Settings.Global.GetInt(
            ((Context)MainActivity.Current).ContentResolver, "install_non_market_apps", 0) == 0)
      {
        ((Activity)MainActivity.Current).StartActivityForResult(new Intent(Settings.ActionSecuritySettings), 1002);
        return false;
      }


      return true;
    }

    /// <summary>
    /// True only means the download was started, and its outcome is handled in
    /// DownloadFileCompleted. False means the permission check opened settings instead.
    /// </summary>
    public bool DownloadAndInstall(string apk, bool is_upgrade)
    {
      if (CheckInstallNonMarketApps())
      {
        // The apk path is appended right after the host, so it has to start with a slash; the auth
        // token travels as a query parameter.
        var apk_url = SyvatecService.Connection.IsSecure
          ? $"https://{SyvatecService.Connection.SyvatecHost}{apk}?Authorization="
            + $"{SyvatecService.Connection.AuthToken}"
          : $"http://{SyvatecService.Connection.SyvatecHost}{apk}?Authorization="
            + $"{SyvatecService.Connection.AuthToken}";

        var apk_filename = $"{Syvatec.Forms.Syvatec.ReplaceInvalidChars(AppInfo.Name)}.apk";

        var cacheFolder = FileSystem.CacheDirectory;
        var apk_fullpath = Path.Combine(cacheFolder, apk_filename);

        using (var w = new WebClient())
        {
          w.DownloadProgressChanged += (sender, args) =>
          {
            // Each progress percentage is posted to the message hub on the main thread.
            Syvatec.Forms.Syvatec.InvokeOnMainThread(
              () => MessagingCenter.Send<object, int>(
                SyvatecService.MessageHub, "SetDownloadProgress", args.ProgressPercentage));
          };
          w.DownloadFileCompleted += (sender, args) =>
          {
            if (args.Error == null)
            {
              var downloadedFile = Uri.Parse("file://" + apk_fullpath);

              if (is_upgrade)
              {
                Install(downloadedFile);
              }
              else
              {
                // When it is not an upgrade, the file is moved to the Downloads folder for the
                // user to install by hand; any older copy is deleted first because File.Move fails
                // when the target exists.
                var public_apk = Path.Combine(GetDocumentsFolder(), apk_filename);
                if (System.IO.File.Exists(public_apk))
                  System.IO.File.Delete(public_apk);
                Preferences.Set("Updating", public_apk);
                System.IO.File.Move(apk_fullpath, public_apk);
                // The resource text gets the path as {0}, and literal \n sequences become line
                // breaks; afterwards the updating flag is cleared and the default server calls run
                // again.
                Syvatec.Forms.Syvatec.InvokeOnMainThread(async () =>
                {
                  await Syvatec.Forms.Syvatec.DisplayAlert(
                    string.Format(AppResources.DowngradeInstruction, public_apk)
                      .Replace("\\n", "\n"));

                  Syvatec.Forms.Syvatec.HomePage.Updating = false;
                  await SyvatecService.DefaultCalls(SyvatecService.Connection, false);
                });
              }
            }
            else
            {
              Syvatec.Forms.Syvatec.InvokeOnMainThread(async () =>
              {
                await Syvatec.Forms.Syvatec.DisplayAlert(args.Error.Message);
                Syvatec.Forms.Syvatec.HomePage.Updating = false;
                await SyvatecService.DefaultCalls(SyvatecService.Connection, false);
              });
            }
          };
          w.DownloadFileAsync(new System.Uri(apk_url), apk_fullpath);
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// The installer reads the APK through the content resolver, so the path becomes a content URI
    /// from this app's FileProvider, whose authority is the package name plus ".fileprovider".
    /// </summary>
    public void Install(Uri uri)
    {
      var file = new File(uri.Path);
      Preferences.Set("Updating", uri.Path);
      var apkUri = FileProvider.GetUriForFile(MainActivity.Current, MainActivity.Current
                                                                      .ApplicationContext
#pragma warning disable CS0618 // Type or member is obsolete
                                                                      .PackageName +
#pragma warning restore CS0618 // Type or member is obsolete
                                                                    ".fileprovider", file);
      InstallPackageAndroidQAndAbove(MainActivity.Current, apkUri);
    }

    /// <summary>
    /// The session must be filled before Commit, and the commit result comes back as an intent
    /// aimed at the given context's own class.
    /// </summary>
    public static void InstallPackageAndroidQAndAbove(Context context, Uri apkUri)
    {
      var packageInstaller = context.PackageManager.PackageInstaller;
      var sessionParams =
        new
          PackageInstaller.SessionParams(
            PackageInstallMode.FullInstall); // or PackageInstallMode.InheritExisting
       
      var sessionId = packageInstaller.CreateSession(sessionParams);
      var session = packageInstaller.OpenSession(sessionId);
      addApkToInstallSession(MainActivity.Current, apkUri, session);

      var intent = new Intent(context, context.Class);
      intent.SetAction("com.galvarel.android.apis.content.SESSION_API_PACKAGE_INSTALLED");
      var pendingIntent = PendingIntent.GetActivity(context, 0, intent, 0);
      var statusReceiver = pendingIntent.IntentSender;

      session.Commit(statusReceiver);
    }
    
    private static void addApkToInstallSession(Context context, Uri apkUri, PackageInstaller.Session session)
    {
      // Offset 0 and length -1 open the session entry with its size unknown in advance, so the
      // whole stream can be copied in.
      var packageInSession = session.OpenWrite("package", 0, -1);
      var ins = context.ContentResolver.OpenInputStream(apkUri);
      if (ins != null)
        ins.CopyTo(packageInSession);
      else
        throw new Exception("Inputstream is null");

      packageInSession.Close();
      ins.Close();
      
      // This seems to help free up memory after the install
      GC.Collect();
      GC.WaitForPendingFinalizers();
      GC.Collect();
    }
    
    public string GetDeviceId()
    {
      return Settings.Secure.GetString(((Context)MainActivity.Current).ContentResolver, "android_id");
    }

    public void ShareCorrection()
    {
      
    }
  }
}
