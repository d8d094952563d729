using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;

namespace LantaVel.Forms.Models
{
    /// <summary>The RA setup that the store's device runs with; the last one received is kept for when the server cannot give it.</summary>
    public class jsonGetrasetup : IDisposable
    {
        const string Key = "RASetupResponse";

        public string name { get; set; }
        public string omnichannel { get; set; }
        public bool? send_parcels_number { get; set; }
        /// <summary>0 never asks the barcode on a manual add, 1 once per opening, 2 each time.</summary>
        public int barcode_mandatory { get; set; }
        public jsonPickinglistdetail[] AuxProducts { get; set; }

        /// <summary>Sets LantaVel.Setup from the last answer that was saved, if it was for the current setup name.</summary>
        public static void Load()
        {
            var raw = Preferences.Get(Key, null);
            var setup = raw == null ? null : JObject.Parse(raw)["data"]?.ToObject<jsonGetrasetup>();
            if (setup?.name == LantaVel.RASetup)
                LantaVel.Setup = setup;
        }

        public void Save(string raw) => Preferences.Set(Key, raw);

        public void Dispose() => AuxProducts = null;
    }

    /// <summary>A product of the store's not-found list: on it (active) since dt_not_found, or not.</summary>
    public class jsonNotfoundsquery : jsonProduct
    {
        public string id { get; set; }
        public bool active { get; set; }
        public DateTime? dt_not_found { get; set; }
    }

    public class jsonStock
    {
        public bool local { get; set; }
        public string store_description { get; set; }
        public string dimension1_code { get; set; }
        public string dimension2_code { get; set; }
        public double stock { get; set; }
        public double tosell { get; set; }
    }

    public class jsonStockProduct
    {
        public int Index { get; set; }
        public string code { get; set; }
        public string description { get; set; }
        public string image_url { get; set; }
        public string select_dimension1 { get; set; }
        public string[] dimension1_code { get; set; }
        public string[] dimension1_description { get; set; }
        public string[] dimension1_image { get; set; }
        public string input_dimension1 { get; set; }
        public string[] dimension2_code { get; set; }
        public string[] dimension2_description { get; set; }
        public string input_dimension2 { get; set; }

        public bool HasDimensions1WithImages => dimension1_image?.Any(i => !string.IsNullOrEmpty(i)) ?? false;
        /// <summary>The image of the chosen first dimension, else the product's.</summary>
        public string Image => HasDimensions1WithImages && Index < dimension1_image.Length ? dimension1_image[Index] : image_url;
        public bool HasImage => !string.IsNullOrEmpty(Image);
        public bool NoImage => !HasImage;
    }

    public class jsonCheckStocks
    {
        public jsonStockProduct product { get; set; }
        public jsonStock[] stocks { get; set; }
    }
}
