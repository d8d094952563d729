/*
 * Supplies the home screen with theme colours, styles and images, the offline status indicator and
 * download progress. The constructor subscribes to three MessagingCenter messages sent from
 * SyvatecService.MessageHub and then applies the current UI setup. RefreshUISubscription repeats
 * exactly the same theme selection when a "RefreshUI" message arrives, so the two blocks must be
 * kept in step. "SetDownloadProgress" and "RefreshOfflineStatus" feed DownloadProgress and
 * OfflineStatus, and the OfflineStatus setter derives the indicator's track colour and
 * indeterminate flag.
 */
using System;
using Syvatec.Forms;
using Syvatec.Forms.ViewModels;
using Syvatec.Forms.Resources;
using Syvatec.Forms.Services;
using Xamarin.Forms;

using LantaVel.Forms.Resources;
using LantaVel.Forms.Models;
using LantaVel.Forms.Views;
using Xamarin.Essentials;

namespace LantaVel.Forms.ViewModels
{
    public class HomeViewModel : BaseViewModel
    {
        private bool _isLogged;
        private bool _updating;
        private Color sheetBackground;
        private ImageSource backgroundImage;
        private ImageSource logoImage;
        private Color offlineStatus;
        private bool offlineStatusIsIndeterminate;
        private Color offlineStatusTrack;
        private Color inputLeadingColor;
        private Style entryStyle;
        private Style inputLayoutStyle;
        /// <summary>
        /// Progress as a fraction, filled from the percentages carried by "SetDownloadProgress"
        /// messages.
        /// </summary>
        private float downloadProgress;

        public bool IsLogged
        {
            get => _isLogged;
            set => SetProperty(ref _isLogged, value);
        }

        public bool Updating
        {
            get => _updating;
            set
            {
                // While Updating is true the device screen is kept on; setting it false releases
                // that again.
                SetProperty(ref _updating, value);

                DeviceDisplay.KeepScreenOn = value;
            }
        }

        public HomeViewModel()
        {
            Title = Syvatec.Forms.Syvatec.Name;

            // A handler receives a message only when it is sent from the MessageHub object with
            // the same name and argument type. A progress message must carry an int and a status
            // message a Color.
            MessagingCenter.Subscribe<object, int>(
                SyvatecService.MessageHub,
                "SetDownloadProgress",
                SetDownloadProgressSubscription);

            MessagingCenter.Subscribe<object, Color>(
                SyvatecService.MessageHub,
                "RefreshOfflineStatus",
                RefreshOfflineStatusSubscription);


            MessagingCenter.Subscribe<object>(
                SyvatecService.MessageHub,
                "RefreshUI",
                RefreshUISubscription);

            // A dark background image selects the OnPrimary colour and styles, otherwise the
            // OnSurface ones. Each key must exist in the application resources, or the dictionary
            // lookup throws.
            InputLeadingColor = Syvatec.Forms.Syvatec.UISetup.BackgroundImageIsDark ?
                (Color)Syvatec.Forms.Syvatec.App.Resources["OnContainer_OnPrimary"] :
                (Color)Syvatec.Forms.Syvatec.App.Resources["OnContainer_OnSurface"];
            EntryStyle = Syvatec.Forms.Syvatec.UISetup.BackgroundImageIsDark ?
                (Style)Syvatec.Forms.Syvatec.App.Resources["Entry_OnPrimary"] :
                (Style)Syvatec.Forms.Syvatec.App.Resources["Entry_OnSurface"];
            InputLayoutStyle = Syvatec.Forms.Syvatec.UISetup.BackgroundImageIsDark ?
                (Style)Syvatec.Forms.Syvatec.App.Resources["InputLayout_OnPrimary"] :
                (Style)Syvatec.Forms.Syvatec.App.Resources["InputLayout_OnSurface"];
            // A null or empty image path falls back to the embedded Background or Logo resource;
            // otherwise the image is loaded from that file path.
            BackgroundImage = string.IsNullOrEmpty(Syvatec.Forms.Syvatec.UISetup.BackgroundImagePath) ?
                Forms9Patch.ImageSource.FromMultiResource("LantaVel.Forms.Resources.Images.Background") :
                ImageSource.FromFile(Syvatec.Forms.Syvatec.UISetup.BackgroundImagePath);
            LogoImage = string.IsNullOrEmpty(Syvatec.Forms.Syvatec.UISetup.LogoImagePath) ?
                Forms9Patch.ImageSource.FromMultiResource("LantaVel.Forms.Resources.Images.Logo") :
                ImageSource.FromFile(Syvatec.Forms.Syvatec.UISetup.LogoImagePath);
            SheetBackground = (Color)Syvatec.Forms.Syvatec.App.Resources["SurfacePrimary"];

        }

        /// <summary>
        /// Re-reads the UI setup and the resources after a "RefreshUI" message, so a theme change
        /// reaches the bound colours, styles and images.
        /// </summary>
        private void RefreshUISubscription(object sender)
        {
            InputLeadingColor = Syvatec.Forms.Syvatec.UISetup.BackgroundImageIsDark ?
                (Color)Syvatec.Forms.Syvatec.App.Resources["OnContainer_OnPrimary"] :
                (Color)Syvatec.Forms.Syvatec.App.Resources["OnContainer_OnSurface"];
            EntryStyle = Syvatec.Forms.Syvatec.UISetup.BackgroundImageIsDark ?
                (Style)Syvatec.Forms.Syvatec.App.Resources["Entry_OnPrimary"] :
                (Style)Syvatec.Forms.Syvatec.App.Resources["Entry_OnSurface"];
            InputLayoutStyle = Syvatec.Forms.Syvatec.UISetup.BackgroundImageIsDark ?
                (Style)Syvatec.Forms.Syvatec.App.Resources["InputLayout_OnPrimary"] :
                (Style)Syvatec.Forms.Syvatec.App.Resources["InputLayout_OnSurface"];
            BackgroundImage = string.IsNullOrEmpty(Syvatec.Forms.Syvatec.UISetup.BackgroundImagePath) ?
                Forms9Patch.ImageSource.FromMultiResource("LantaVel.Forms.Resources.Images.Background") :
                ImageSource.FromFile(Syvatec.Forms.Syvatec.UISetup.BackgroundImagePath);
            LogoImage = string.IsNullOrEmpty(Syvatec.Forms.Syvatec.UISetup.LogoImagePath) ?
                Forms9Patch.ImageSource.FromMultiResource("LantaVel.Forms.Resources.Images.Logo") :
                ImageSource.FromFile(Syvatec.Forms.Syvatec.UISetup.LogoImagePath);
            SheetBackground = (Color)Syvatec.Forms.Syvatec.App.Resources["SurfacePrimary"];

        }

        private void RefreshOfflineStatusSubscription(object sender, Color color)
        {
            OfflineStatus = color;
        }

        private void SetDownloadProgressSubscription(object sender, int progress)
        {
            // Converts a percentage to the 0 to 1 scale, so a message carrying 45 gives 0.45.
            // Dividing by 100f keeps the result from being truncated to 0 by integer division.
            DownloadProgress = progress / 100f;
        }


        public Color SheetBackground
        {
            get => sheetBackground;
            set => SetProperty(ref sheetBackground, value);
        }
        public ImageSource BackgroundImage
        {
            get => backgroundImage;
            set => SetProperty(ref backgroundImage, value);
        }
        public ImageSource LogoImage
        {
            get => logoImage;
            set => SetProperty(ref logoImage, value);
        }

        public Color OfflineStatus
        {
            get => offlineStatus;
            set
            {
                SetProperty(ref offlineStatus, value);

                // Orange puts the indicator into indeterminate mode with a transparent track. Any
                // other colour gives a determinate indicator whose track uses that same colour.
                if (value == Color.Orange)
                {
                    OfflineStatusTrack = Color.Transparent;
                    OfflineStatusIsIndeterminate = true;
                }
                else
                {
                    OfflineStatusIsIndeterminate = false;
                    OfflineStatusTrack = value;
                }

            }
        }

        public bool OfflineStatusIsIndeterminate
        {
            get => offlineStatusIsIndeterminate;
            set => SetProperty(ref offlineStatusIsIndeterminate, value);
        }

        public Color OfflineStatusTrack
        {
            get => offlineStatusTrack;
            set => SetProperty(ref offlineStatusTrack, value);
        }

        public Color InputLeadingColor
        {
            get => inputLeadingColor;
            set => SetProperty(ref inputLeadingColor, value);
        }
        public Style EntryStyle
        {
            get => entryStyle;
            set => SetProperty(ref entryStyle, value);
        }

        public Style InputLayoutStyle
        {
            get => inputLayoutStyle;
            set => SetProperty(ref inputLayoutStyle, value);
        }

        public float DownloadProgress
        {
            get => downloadProgress;
            set => SetProperty(ref downloadProgress, value);
        }
    }
}
