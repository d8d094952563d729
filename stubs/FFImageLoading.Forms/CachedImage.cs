// Stand-in for FFImageLoading.Forms: a cached image is a Xamarin.Forms image here.
namespace FFImageLoading.Forms
{
    public class CachedImage : Xamarin.Forms.Image
    {
        public bool DownsampleToViewSize { get; set; }
    }
}
