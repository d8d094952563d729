/*
 * Decides whether the picking page may close, as part of the page class. For a menu tap carrying a
 * labelled jsonExtrainfo, it first writes that label's stored picking suggestion into the tap
 * info, then cancels the close when the data source reports unsaved changes.
 */
using FFImageLoading;
using Forms9Patch;
using LantaVel.Forms.Helpers;
using LantaVel.Forms.Models;
using LantaVel.Forms.Services;
using LantaVel.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Backdrop;
using static Syvatec.Forms.Extensions.EnumExtensionMethods;
using Syncfusion.XForms.Buttons;
using Syvatec.Forms.Extensions;
using static Syvatec.Forms.Extensions.XamarinExtensionMethods;
using Xamarin.Essentials;
using Syvatec.Forms.Helpers;
using Syvatec.Forms.Data;
using Syncfusion.XForms.ProgressBar;
using Syvatec.Forms.ViewModels;
using System.Threading.Tasks;
using Syncfusion.XForms.ComboBox;
using System.Runtime.CompilerServices;
using Syvatec.Forms.Services;
using Rg.Plugins.Popup.Services;
using Plugin.SimpleAudioPlayer;

namespace LantaVel.Forms.Views
{   
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PickingListPageSaveTracking : ContentPage, IFABPage, IPageHasViewModel, ICanCancelClosePage
    {
        public async Task AttemptCancelClosePageAsync(Xamarin.Forms.ICancelCloseEventArgs cancelCloseEventArgs)
        {
            // The label is the key into _suggestionsDictionaryPicking; an unknown label sets value
            // to null rather than throwing.
            if (cancelCloseEventArgs is MenuTappedEventArgs extrainfo && extrainfo.info is jsonExtrainfo && ((jsonExtrainfo)extrainfo.info).label != null)
            {
                ((jsonExtrainfo)extrainfo.info).value = _suggestionsDictionaryPicking.ContainsKey(((jsonExtrainfo)extrainfo.info).label) ? _suggestionsDictionaryPicking[((jsonExtrainfo)extrainfo.info).label].ToStringInvariant() : null;

                // A tap already marked Cancel stays cancelled, and the unsaved-changes check is
                // skipped.
                if(!extrainfo.Cancel)
                {
                    cancelCloseEventArgs.Cancel = JsonDataSource.HasUnsavedChangesAndConfirmCancelHint(out string hint);
                }
                return;
            }

            // Any other close request goes straight to the unsaved-changes check, and the returned
            // hint is discarded.
            cancelCloseEventArgs.Cancel = JsonDataSource.HasUnsavedChangesAndConfirmCancelHint(out string _hint);
        }
    }
}
