/*
 * Measures the height in pixels a text needs when wrapped to at most a given width, using a
 * throwaway TextView and a one-entry typeface cache.
 */
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Syvatec.Forms.Services;
using Application = Android.App.Application;
using Color = Android.Graphics.Color;

namespace LantaVel.Droid.Services
{
  public class TextMeterService : ITextMeterService
  {
    Typeface textTypeface;
    string textTypefaceName;

    public double MeasureTextSize(string text, double width, double fontSize, string fontName = null)
    {
      var textView = new TextView(Application.Context)
      {
        Typeface = GetTypeface(fontName)
      };

      textView.SetText(text, TextView.BufferType.Normal);
      textView.SetTextSize(ComplexUnitType.Px, (float)fontSize);

      var x = (int)width;
      var widthMeasureSpec = View.MeasureSpec.MakeMeasureSpec(x, MeasureSpecMode.AtMost);

      // Mode Unspecified with size 0 equals the raw mode value, so the view may grow as tall as
      // its text needs.
      const int heightMeasureSpec = (int)MeasureSpecMode.Unspecified;
      textView.Measure(widthMeasureSpec, heightMeasureSpec);

      return textView.MeasuredHeight;
    }

    Typeface GetTypeface(string fontName)
    {
      if (fontName == null)
        return Typeface.Default;

      // Only the last named font is kept, so alternating two names recreates the typeface each
      // time; a null name uses the default without touching the cache.
      if (textTypefaceName != fontName)
      {
        textTypeface = Typeface.Create(fontName, TypefaceStyle.Normal);
        textTypefaceName = fontName;
      }

      return textTypeface;
    }
  }
}
