/*
 * Lists the store's open help calls and lets a tap take one. The page binds to its own view model,
 * whose ObservableCollection is filled and emptied from outside, so the list updates as calls are
 * added or removed. A tap asks for confirmation, then hands the call's message id to ManageCallMe.
 */
using System.Collections.ObjectModel;
using Syvatec.Forms.Services.WebSocket.Objects;
using Xamarin.Forms;

namespace LantaVel.Forms.Views
{
    public class CallMeRequestViewModel : Syvatec.Forms.ViewModels.BaseViewModel
    {
        public ObservableCollection<jsonWsCallme> ItemsSource { get; } = new ObservableCollection<jsonWsCallme>();
    }

    /// <summary>The help calls of the store that nobody has taken yet; a tap takes one.</summary>
    public class CallMeRequestPage : ContentPage
    {
        public CallMeRequestViewModel ViewModel { get; } = new CallMeRequestViewModel();

        public CallMeRequestPage()
        {
            Title = Forms.Resources.AppResources.CallMe;
            var list = new ListView { ItemTemplate = new DataTemplate(typeof(TextCell)) };
            // The bindings reach into the callme part of each web-socket message for the reference
            // and the user.
            list.ItemTemplate.SetBinding(TextCell.TextProperty, "callme.reference");
            list.ItemTemplate.SetBinding(TextCell.DetailProperty, "callme.user");
            // The path resolves against the view model, which becomes the BindingContext at the
            // end of the constructor.
            list.SetBinding(ListView.ItemsSourceProperty, nameof(ViewModel.ItemsSource));
            list.ItemTapped += async (s, e) =>
            {
                // Goes ahead only when the tapped item is a call and the user confirms with Take.
                if (e.Item is jsonWsCallme call && await Syvatec.Forms.Syvatec.DisplayAlert(string.Format(Forms.Resources.AppResources.TakeTheCall_, call.callme.reference), Forms.Resources.AppResources.Take))
                    await Services.SyvatecService.ManageCallMe(call.envelope.messageid);
            };
            Content = list;
            BindingContext = ViewModel;
        }
    }
}
