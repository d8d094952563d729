// Stand-in for Forms9Patch: its label, frame and image are the Xamarin.Forms ones with the members set here.
using Xamarin.Forms;

namespace Forms9Patch
{
    public enum AutoFit { None, Width, Lines }

    public enum Fill { None, Fill, AspectFill, AspectFit, Tile }

    public class Label : Xamarin.Forms.Label
    {
        public static readonly BindableProperty AutoFitProperty = BindableProperty.Create(nameof(AutoFit), typeof(AutoFit), typeof(Label), AutoFit.None);
        public static readonly BindableProperty LinesProperty = BindableProperty.Create(nameof(Lines), typeof(int), typeof(Label), 0);
        public AutoFit AutoFit { get => (AutoFit)GetValue(AutoFitProperty); set => SetValue(AutoFitProperty, value); }
        public int Lines { get => (int)GetValue(LinesProperty); set => SetValue(LinesProperty, value); }
    }

    public class Frame : Xamarin.Forms.Frame
    {
        public float BorderRadius { get => CornerRadius; set => CornerRadius = value; }
    }

    public class Image : Xamarin.Forms.Image
    {
        public Fill Fill { get; set; }
    }

    public static class ImageSource
    {
        /// <summary>An image embedded in the calling assembly under resourceId (with or without its extension).</summary>
        public static Xamarin.Forms.ImageSource FromMultiResource(string resourceId) =>
            Xamarin.Forms.ImageSource.FromResource(resourceId + ".png", System.Reflection.Assembly.GetCallingAssembly());
    }
}
