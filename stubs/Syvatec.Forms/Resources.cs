// Stand-in for the vendor's shared texts (English) and its theme: the colours and styles that the
// LantaVel code and XAML look up by key in the application's resources.
using Xamarin.Forms;

namespace Syvatec.Forms.Resources
{
    public static class AppResources
    {
        public static string Done => "Done";
        public static string Cancel => "Cancel";
        public static string Next => "Next";
        public static string Yes => "Yes";
        public static string No => "No";
        public static string Warning => "Warning";
        public static string FilterBy_ => "Filter by {0}";
        public static string SearchFor_ => "Search for \"{0}\"";
        public static string SearchFor_In_ => "Search for \"{0}\" in {1}";
        public static string Add => "Add";
        public static string Remove => "Remove";
        public static string Total__item_ => "Total: {0} item";
        public static string Total__items_ => "Total: {0} items";
        public static string Reopen => "Reopen";
        public static string WarningInCaseOfGiftCardItIsNecessaryToScanTheCode => "Warning: for a gift card, scan its code.";
        public static string RequiredAmountOf_Exceeded => "Required amount of {0} exceeded.";
        public static string GiftCard_AlreadyRead => "Gift card {0} already read.";
        public static string Barcode_NotFound => "Barcode {0} not found.";
        public static string Discard => "Discard";
        public static string InsertBarcode => "Insert the barcode";
        public static string DowngradeInstruction => "The installer is in {0}.\\nUninstall the app, then install it from there.";
        public static string Size => "Size";
        public static string Updating => "Updating";
        public static string PleaseWait => "Please wait...";
        public static string User => "User";
        public static string Password => "Password";
        public static string Login => "Login";
        public static string UserAndPasswordAreNeeded => "User and password are needed.";
    }

    /// <summary>The vendor theme: adds its colours and styles to the application's resources.</summary>
    public static class Theme
    {
        public static void Apply(ResourceDictionary r)
        {
            void Color(string key, string hex) => r[key] = Xamarin.Forms.Color.FromHex(hex);
            Color("Primary", "#1565C0"); Color("PrimaryVariant", "#0D47A1"); Color("PrimaryContainer", "#D1E4FF");
            Color("OnPrimary", "#FFFFFF"); Color("OnPrimaryContainer", "#001D36"); Color("Secondary", "#FF8F00");
            Color("OnSecondary", "#000000"); Color("Background", "#FAFAFA"); Color("Surface", "#FFFFFF");
            Color("SurfacePrimary", "#1565C0"); Color("OnSurfacePrimary", "#FFFFFF"); Color("OnSurfacePrimary_Active", "#FFFFFF");
            Color("OnSurfacePrimary_Inactive", "#B3FFFFFF"); Color("Elevation", "#FFFFFF"); Color("Divider", "#1F000000");
            Color("OnSurface_Active", "#DE000000"); Color("OnSurface_Inactive", "#99000000"); Color("OnSurface_Disabled", "#61000000");
            Color("OnContainer_OnPrimary", "#FFFFFF"); Color("OnContainer_OnSurface", "#DE000000"); Color("Error", "#B00020");
            foreach (var key in new[] { "ICON", "TITLE", "TITLEHOME", "TEXT", "TITLEVIEW", "TITLEVIEWHOME", "Entry_OnPrimary", "Entry_OnSurface",
                "InputLayout_OnPrimary", "InputLayout_OnSurface", "InputLayout_OnPrimary_LeadingViewInside", "TOOLBAR", "FABScan" })
                r[key] = new Style(typeof(VisualElement));
        }
    }
}
