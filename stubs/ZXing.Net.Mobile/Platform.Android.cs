// Stand-in for ZXing.Net.Mobile.Forms.Android: Platform.Init, which the Android head calls at start.
namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        /// <summary>
        /// Registers the scanner view's Android renderer. Nothing is drawn here (the scanner view reads the world's
        /// QR image itself), so there is no renderer to register.
        /// </summary>
        public static void Init()
        {
        }
    }
}
