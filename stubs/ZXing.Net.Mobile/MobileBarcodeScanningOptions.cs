// Stand-in for ZXing.Net.Mobile (ZXing.Mobile): the scanning options the app gives its scanner view.
using System.Collections.Generic;
using ZXing;

namespace ZXing.Mobile
{
    /// <summary>
    /// How the scanner looks for barcodes: which formats, how hard, and how often it analyses a camera frame.
    /// </summary>
    public class MobileBarcodeScanningOptions
    {
        #region Properties

        public bool UseFrontCameraIfAvailable { get; set; }

        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();

        public bool TryHarder { get; set; }

        public bool AutoRotate { get; set; }

        public bool TryInverted { get; set; }

        /// <summary>
        /// Milliseconds between two analysed camera frames.
        /// </summary>
        public int DelayBetweenAnalyzingFrames { get; set; } = 150;

        /// <summary>
        /// Milliseconds the scanner rests after a result before it analyses again.
        /// </summary>
        public int DelayBetweenContinuousScans { get; set; } = 1000;

        #endregion
    }
}
