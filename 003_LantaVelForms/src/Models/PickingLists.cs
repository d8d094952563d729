/*
 * Holds the data the server sends for picking lists and their lines: master rows for the tabs, a
 * full list with its products, and associated lists grouped under a global one. Beside the server
 * fields, computed read-only properties give the text, colours, icons and visibility that the rows
 * and cards bind to. Only jsonPickinglistdetail can announce changes, and only when
 * OnPropertyChanged is called, because its setters raise nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace LantaVel.Forms.Models
{
    /// <summary>
    /// Lets product lines and associated-list headers share a single ordering by sequence.
    /// </summary>
    public interface IMasterDetailPicking
    {
        long sequence { get; set; }
    }

    public class jsonAlert
    {
        public bool notified { get; set; }
        public string message { get; set; }
    }

    /// <summary>A picking list as the store's lists show it (one row of a tab).</summary>
    public class jsonPickinglistmaster
    {
        /// <summary>The status names, by status number; tabs 1 and 2 filter by them.</summary>
        public static List<string> PickingListStatus { get; } = new List<string> { "new", "picking", "picked", "shipped", "ready", "collected" };

        public string pickinglist { get; set; }
        public string plcode { get; set; }
        public string ordercode { get; set; }
        public string heading { get; set; }
        public string overline { get; set; }
        public string customer { get; set; }
        public string cname { get; set; }
        public string csurname { get; set; }
        public string pldescription { get; set; }
        public string destinationstore { get; set; }
        public string dscode { get; set; }
        public string dscity { get; set; }
        public int tab { get; set; }
        public int priority { get; set; }
        public int status { get; set; }
        public int deliverymethod { get; set; }
        public bool invoice { get; set; }
        public DateTime date { get; set; }
        public bool to_remove { get; set; }
        public bool to_engage { get; set; }
        public jsonAlert alert { get; set; }

        /// <summary>
        /// Priority 1 or lower is red, 2 is orange, and 3 or higher is green.
        /// </summary>
        public Color priority_color => priority <= 1 ? Color.Red : priority == 2 ? Color.Orange : Color.Green;
        /// <summary>
        /// deliverymethod 2 selects one icon glyph, and every other value selects the other.
        /// </summary>
        public string image => deliverymethod == 2 ? "\ue558" : "\ue8d1";
        /// <summary>
        /// Day/month, then hours:minutes, with no year.
        /// </summary>
        public string meta => date.ToString("dd/MM HH:mm");
        /// <summary>
        /// True for an invoice with no destination store.
        /// </summary>
        public bool invoicenodest => invoice && string.IsNullOrEmpty(destinationstore);
        public Color title_color => alert != null ? Color.Red : Color.Default;
        /// <summary>
        /// Without a destination store the row shows the customer's name, and otherwise the store's
        /// code and city.
        /// </summary>
        public string subtitle => string.IsNullOrEmpty(destinationstore) ? $"{cname} {csurname}" : $"{dscode} - {dscity}";
        public bool actionsite => alert != null;
    }

    public class PickinglistmasterComparer : IEqualityComparer<jsonPickinglistmaster>
    {
        /// <summary>
        /// Two rows are equal when their pickinglist matches, so two rows with null pickinglist are
        /// equal too.
        /// </summary>
        public bool Equals(jsonPickinglistmaster x, jsonPickinglistmaster y) => x?.pickinglist == y?.pickinglist;
        /// <summary>
        /// A null pickinglist hashes to 0, which agrees with Equals treating two nulls as equal.
        /// </summary>
        public int GetHashCode(jsonPickinglistmaster obj) => obj.pickinglist?.GetHashCode() ?? 0;
    }

    public class jsonPickinglists : IDisposable
    {
        public jsonPickinglistmaster[] lists { get; set; }
        /// <summary>
        /// Dispose only drops the reference to the array.
        /// </summary>
        public void Dispose() => lists = null;
    }

    public class jsonPrice
    {
        public float value { get; set; }
        public string currency { get; set; }
        /// <summary>
        /// For example, value 3.5 with currency EUR gives "3.50 EUR". The decimal separator follows
        /// the current culture.
        /// </summary>
        public string text => $"{value:0.00} {currency}";
    }

    public class jsonBarcode
    {
        public string code { get; set; }
    }

    public class jsonExtrainfo
    {
        public string label { get; set; }
        public string value { get; set; }
    }

    /// <summary>A product as the server describes it, with what its rows and cards show of it.</summary>
    public class jsonProduct
    {
        public string productcode { get; set; }
        public string productdescription { get; set; }
        public string brand { get; set; }
        public string color { get; set; }
        public string size { get; set; }
        public string image_url { get; set; }
        public jsonExtrainfo[] extra_info { get; set; }

        public bool noimage => string.IsNullOrEmpty(image_url);
        public ImageSource image => noimage ? null : ImageSource.FromUri(new Uri(image_url));
        public string overline => brand;
        public string title => productdescription;
        public string subtitle => color;
        public bool size_isvisible => !string.IsNullOrEmpty(size);
    }

    /// <summary>One line of a picking list: a product, what is requested and what is picked.</summary>
    public class jsonPickinglistdetail : jsonProduct, IMasterDetailPicking, INotifyPropertyChanged
    {
        public long sequence { get; set; }
        public string product { get; set; }
        public string supplierproductcode { get; set; }
        public string pickinglineid { get; set; }
        public int quantityrequested { get; set; }
        public int quantityallocated { get; set; }
        public int quantityflashed { get; set; }
        public int quantityshipped { get; set; }
        public int status { get; set; }
        /// <summary>0 open, 1 closed with quantities not found, 3 fully picked.</summary>
        public int close_status { get; set; }
        public bool isauxproduct { get; set; }
        public bool isgiftcard { get; set; }
        public string[] giftcardcodes { get; set; }
        public jsonPrice price { get; set; }
        public jsonBarcode[] barcodes { get; set; }
        public bool showdetails { get; set; }

        /// <summary>
        /// Example: an open line (close_status 0) with 3 requested and 1 allocated is not found.
        /// Aux products never count as not found.
        /// </summary>
        public bool notFound => !isauxproduct && close_status == 0 && quantityallocated < quantityrequested;
        /// <summary>
        /// Only closed-not-found lines (1) get text, filled with the missing count, for example 3
        /// requested minus 1 allocated gives 2.
        /// </summary>
        public string notFoundText => close_status == 1 ? string.Format(Resources.AppResources.NotFound_, quantityrequested - quantityallocated) : null;
        public bool subEnabled => quantityallocated > 0;
        /// <summary>
        /// Aux products can always be added, and other lines only until the requested quantity is
        /// reached.
        /// </summary>
        public bool addEnabled => isauxproduct || quantityallocated < quantityrequested;
        public string meta => quantityallocated.ToString();
        public string meta2 => "/" + quantityrequested;
        /// <summary>
        /// Fully picked (3) and closed-not-found (1) each get their own glyph. Every other status
        /// shows nothing.
        /// </summary>
        public string check => close_status == 3 ? "\ue86c" : close_status == 1 ? "\ue5c9" : string.Empty;
        /// <summary>
        /// Any status other than 3 gets red, though only status 1 shows a glyph in that colour.
        /// </summary>
        public Color checkcolor => close_status == 3 ? Color.Green : Color.Red;
        /// <summary>
        /// Turns the expand arrow upside down while the details are shown.
        /// </summary>
        public double rotation => showdetails ? 180 : 0;
        public bool supplierproductcode_isvisible => !string.IsNullOrEmpty(supplierproductcode);
        public string barcode => barcodes?.FirstOrDefault()?.code;
        public jsonExtrainfo[] extrainfo_Items => extra_info;
        public bool extrainfo_HasItems => extra_info?.Length > 0;
        /// <summary>
        /// Allows 22 units for each extra-info entry, for example 3 entries give 66, and 0 when
        /// there are none.
        /// </summary>
        public double extrainfo_Height => 22 * (extra_info?.Length ?? 0);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Must be called by hand after changing a bound property, because the auto-properties
        /// raise nothing themselves.
        /// </summary>
        public void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>A picking list joined to a global one: a header row that opens onto its products.</summary>
    public class jsonAssociatedpl : IMasterDetailPicking
    {
        public long sequence { get; set; }
        public int internal_sequence { get; set; }
        public DateTime date { get; set; }
        public bool is_open { get; set; }
        public string pickinglist { get; set; }
        public string plcode { get; set; }
        public string dscode { get; set; }
        public string dscity { get; set; }
        public jsonPickinglistdetail[] products { get; set; }

        /// <summary>
        /// Flips the arrow while the associated list is open.
        /// </summary>
        public double rotation => is_open ? 180 : 0;
        public string image => "\ue5cf";
        public string overline => $"{dscode} - {dscity}";
        public string meta => date.ToString("dd/MM HH:mm");
        /// <summary>
        /// The sum of the requested quantities, for example 2 and 3 give "5". Null products give
        /// "0".
        /// </summary>
        public string subtitle => $"{products?.Sum(i => i.quantityrequested) ?? 0}";
    }

    /// <summary>A picking list opened for picking: its header and its lines.</summary>
    public class jsonPickinglist
    {
        public string pickinglist { get; set; }
        public string plcode { get; set; }
        public string order { get; set; }
        public bool isgift { get; set; }
        public string giftmessage { get; set; }
        public int deliverymethod { get; set; }
        public string destinationstore { get; set; }
        public string dscode { get; set; }
        public string dscity { get; set; }
        public string cname { get; set; }
        public string csurname { get; set; }
        public int paymentstatus { get; set; }
        public int status { get; set; }
        public jsonPickinglistdetail[] products { get; set; }
        public jsonAssociatedpl[] associatedpls { get; set; }
    }

    public class jsonLock { }

    public class jsonGiftcardquery
    {
        public string barcode { get; set; }
    }

    public class jsonSavetracking
    {
        public string pickinglist { get; set; }
    }

    public class NotificationData
    {
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Data { get; set; }
    }

    public static class Enums
    {
        public enum MessageHub_Name { RefreshOfflineStatus }
    }
}
