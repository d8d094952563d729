// Stand-in for Rg.Plugins.Popup: popup pages and the stack that really holds them above the app's pages.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage { }
}

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    public class PopupNavigation : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack => stack;

        /// <summary>
        /// The animate argument is ignored in this stub, so pages come and go unanimated, unlike
        /// the library, which animates them when it is true.
        /// </summary>
        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            stack.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
        }

        public Task PopAsync(bool animate = true) => stack.Count == 0 ? Task.CompletedTask : RemovePageAsync(stack.Last(), animate);

        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (stack.Remove(page))
                page.SendDisappearing();
        }
    }
}
