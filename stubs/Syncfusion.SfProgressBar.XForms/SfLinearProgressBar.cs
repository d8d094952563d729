// Stand-in for Syncfusion's linear progress bar: the Xamarin.Forms progress bar with its extra settings.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public class SfLinearProgressBar : Xamarin.Forms.ProgressBar
    {
        public static readonly BindableProperty IsIndeterminateProperty = BindableProperty.Create(nameof(IsIndeterminate), typeof(bool), typeof(SfLinearProgressBar), false);
        public static readonly BindableProperty TrackColorProperty = BindableProperty.Create(nameof(TrackColor), typeof(Color), typeof(SfLinearProgressBar), Color.Default);

        /// <summary>
        /// IsIndeterminate and TrackColor are only stored; Syncfusion animates an indeterminate bar
        /// and paints its track.
        /// </summary>
        public bool IsIndeterminate { get => (bool)GetValue(IsIndeterminateProperty); set => SetValue(IsIndeterminateProperty, value); }
        public Color TrackColor { get => (Color)GetValue(TrackColorProperty); set => SetValue(TrackColorProperty, value); }
        public double AnimationDuration { get; set; }
        public double SecondaryAnimationDuration { get; set; }
    }
}
