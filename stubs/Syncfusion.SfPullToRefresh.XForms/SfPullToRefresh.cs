// Stand-in for Syncfusion's SfPullToRefresh: it holds its pullable content; a pull (Pull) raises Refreshing.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
    public enum TransitionType { Push, SlideOnTop }

    public class SfPullToRefresh : ContentView
    {
        static BindableProperty Create<T>(string name, T value = default, BindableProperty.BindingPropertyChangedDelegate changed = null) =>
            BindableProperty.Create(name, typeof(T), typeof(SfPullToRefresh), value, BindingMode.TwoWay, propertyChanged: changed);

        public static readonly BindableProperty ProgressBackgroundColorProperty = Create(nameof(ProgressBackgroundColor), Color.Default);
        public static readonly BindableProperty ProgressStrokeColorProperty = Create(nameof(ProgressStrokeColor), Color.Default);
        public static readonly BindableProperty ProgressStrokeWidthProperty = Create(nameof(ProgressStrokeWidth), 0d);
        public static readonly BindableProperty RefreshContentHeightProperty = Create(nameof(RefreshContentHeight), 0d);
        public static readonly BindableProperty RefreshContentWidthProperty = Create(nameof(RefreshContentWidth), 0d);
        public static readonly BindableProperty TransitionModeProperty = Create(nameof(TransitionMode), TransitionType.Push);
        public static readonly BindableProperty IsRefreshingProperty = Create(nameof(IsRefreshing), false);
        public static readonly BindableProperty PullableContentProperty = Create<View>(nameof(PullableContent), null, (b, o, n) => ((SfPullToRefresh)b).Content = (View)n);

        public Color ProgressBackgroundColor { get => (Color)GetValue(ProgressBackgroundColorProperty); set => SetValue(ProgressBackgroundColorProperty, value); }
        public Color ProgressStrokeColor { get => (Color)GetValue(ProgressStrokeColorProperty); set => SetValue(ProgressStrokeColorProperty, value); }
        public double ProgressStrokeWidth { get => (double)GetValue(ProgressStrokeWidthProperty); set => SetValue(ProgressStrokeWidthProperty, value); }
        public double RefreshContentHeight { get => (double)GetValue(RefreshContentHeightProperty); set => SetValue(RefreshContentHeightProperty, value); }
        public double RefreshContentWidth { get => (double)GetValue(RefreshContentWidthProperty); set => SetValue(RefreshContentWidthProperty, value); }
        public TransitionType TransitionMode { get => (TransitionType)GetValue(TransitionModeProperty); set => SetValue(TransitionModeProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public View PullableContent { get => (View)GetValue(PullableContentProperty); set => SetValue(PullableContentProperty, value); }

        public event EventHandler Refreshing;

        /// <summary>
        /// Only raises Refreshing: IsRefreshing stays as it was and no progress indicator is drawn,
        /// whereas Syncfusion sets IsRefreshing to true while the refresh runs and shows its
        /// indicator until IsRefreshing is set back to false.
        /// </summary>
        public void Pull() => Refreshing?.Invoke(this, EventArgs.Empty);
    }
}
