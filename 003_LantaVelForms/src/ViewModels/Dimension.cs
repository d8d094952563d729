using System.Collections.Generic;
using Syvatec.Forms.ViewModels;

namespace LantaVel.Forms.ViewModels
{
    /// <summary>One value of a product's dimension (a colour, a size) with its stock here and in the other stores.</summary>
    public class Dimension : BaseViewModel
    {
        bool selected, showOther;

        public int BaseIndex { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public bool Selected { get => selected; set => SetProperty(ref selected, value); }
        public Models.jsonStock stock { get; set; }
        public List<Dimension> OtherStore { get; set; }
        public bool HasOtherStore => OtherStore?.Count > 0;
        public bool ShowOther { get => showOther; set => SetProperty(ref showOther, value); }
    }
}
