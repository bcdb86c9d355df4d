// Stand-in for FFImageLoading.Forms' Android half (FFImageLoading.Forms.Platform): CachedImageRenderer.Init, which the
// Android head calls at start, and the native image view it names.
using Android.Content;

namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        /// <summary>
        /// Registers the CachedImage renderer. Nothing is drawn here (a CachedImage is a plain view), so there is no
        /// renderer to register.
        /// </summary>
        public static void Init(bool? enableFastRenderer)
        {
        }
    }

    /// <summary>
    /// The Android view that shows a CachedImage.
    /// </summary>
    public class CachedImageView : Android.Views.View
    {
        public CachedImageView(Context context)
            : base(context)
        {
        }
    }
}
