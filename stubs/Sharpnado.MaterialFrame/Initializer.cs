// Stand-in for Sharpnado.MaterialFrame: its initializer only, which has nothing to set up without a renderer.
namespace Sharpnado.MaterialFrame
{
    public static class Initializer
    {
        public static void Initialize(bool loggerEnable, bool debugLogEnable) { }
    }
}
