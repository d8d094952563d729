// Stand-in for Syncfusion's SfTextInputLayout: its leading view beside its input view, with hint and error.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ViewPosition { Inside, Outside }

    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        /// <summary>
        /// Hint, ErrorText and HasError are only stored here and no label shows them, unlike
        /// Syncfusion, which draws the hint over the input and the error text below it.
        /// </summary>
        public static readonly BindableProperty HintProperty = BindableProperty.Create(nameof(Hint), typeof(string), typeof(SfTextInputLayout));
        public static readonly BindableProperty ErrorTextProperty = BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(SfTextInputLayout));
        public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(nameof(HasError), typeof(bool), typeof(SfTextInputLayout), false);

        readonly StackLayout row = new StackLayout { Orientation = StackOrientation.Horizontal };
        View leadingView, inputView;

        public SfTextInputLayout() => Content = row;

        public string Hint { get => (string)GetValue(HintProperty); set => SetValue(HintProperty, value); }
        public string ErrorText { get => (string)GetValue(ErrorTextProperty); set => SetValue(ErrorTextProperty, value); }
        public bool HasError { get => (bool)GetValue(HasErrorProperty); set => SetValue(HasErrorProperty, value); }
        public bool ReserveSpaceForAssistiveLabels { get; set; }
        public ViewPosition LeadingViewPosition { get; set; }
        public Color CurrentActiveColor => HasError ? Color.Red : Color.Default;
        public View LeadingView { get => leadingView; set { if (leadingView != null) row.Children.Remove(leadingView); row.Children.Insert(0, leadingView = value); } }
        public View InputView { get => inputView; set { if (inputView != null) row.Children.Remove(inputView); row.Children.Add(inputView = value); } }
    }
}
