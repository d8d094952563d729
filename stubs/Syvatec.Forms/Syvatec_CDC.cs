// Stand-in for the vendor's Syvatec_CDC module: it registers itself and adds its three menu entries.
using Syvatec.Forms.Views;

namespace Syvatec_CDC.Forms
{
    public enum FlyoutMenuItemsEnum { Nazpocitac1, Nazpocitac2, Nazpocitac3 }

    public static class Syvatec_CDC
    {
        public static void Init() => global::Syvatec.Forms.Syvatec.RegisterModule("Syvatec_CDC");

        public static void AddMenuItem(Flyout flyout, FlyoutMenuItemsEnum item) =>
            flyout.AddMenuItem(item.ToString(), () => global::Syvatec.Forms.Syvatec.DisplayAlert(item.ToString()));
    }
}
