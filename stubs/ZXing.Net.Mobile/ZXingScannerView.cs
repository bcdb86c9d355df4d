// Stand-in for ZXing.Net.Mobile.Forms: the scanner view and its default overlay. The camera is the device's: what it
// sees is the image file the world settings name (QrImage), which the served ZXing.Net decodes frame by frame.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using StbImageSharp;
using World;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// A camera preview that, while it is scanning and analysing, raises OnScanResult with each barcode it reads.
    /// </summary>
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        #region Bindable properties

        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((ZXingScannerView)b).OnIsScanningChanged((bool)n));
        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true, BindingMode.TwoWay);
        public static readonly BindableProperty IsTorchOnProperty = BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false, BindingMode.TwoWay);

        #endregion

        #region Fields

        /// <summary>The shortest time between two camera frames (30 frames a second).</summary>
        private const int FrameMilliseconds = 33;

        private int _cameraRun;

        #endregion

        public event ScanResultDelegate OnScanResult;

        #region Properties

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public bool IsTorchOn
        {
            get => (bool)GetValue(IsTorchOnProperty);
            set => SetValue(IsTorchOnProperty, value);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Asks the camera to focus; the camera here has a fixed focus on the image it sees.
        /// </summary>
        public void AutoFocus()
        {
        }

        public void ToggleTorch()
        {
            IsTorchOn = !IsTorchOn;
        }

        #endregion

        #region Camera

        /// <summary>
        /// Starting to scan starts the camera; stopping ends it (a restart starts a new run, the old one ends).
        /// </summary>
        private void OnIsScanningChanged(bool scanning)
        {
            var run = Interlocked.Increment(ref _cameraRun);
            if (scanning)
            {
                Task.Run(() => RunCamera(run));
            }
        }

        private async Task RunCamera(int run)
        {
            while (run == _cameraRun)
            {
                await Task.Delay(Math.Max(Options.DelayBetweenAnalyzingFrames, FrameMilliseconds));
                if (run != _cameraRun || !IsAnalyzing)
                {
                    continue;
                }
                var result = Analyze(Options);
                if (result == null)
                {
                    continue;
                }
                // The result reaches the app on the main thread, and the camera waits for it, so that what the app
                // does with it (stop analysing) comes before the next frame's result.
                var delivered = new TaskCompletionSource<bool>();
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (run == _cameraRun && IsAnalyzing)
                    {
                        OnScanResult?.Invoke(result);
                    }
                    delivered.SetResult(true);
                });
                await delivered.Task;
                await Task.Delay(Options.DelayBetweenContinuousScans);
            }
        }

        /// <summary>
        /// Decodes the camera's current frame, the world's QR image; null when it shows no barcode.
        /// </summary>
        private static Result Analyze(MobileBarcodeScanningOptions options)
        {
            var name = WorldSettings.Current.QrImage;
            var path = string.IsNullOrEmpty(name) ? null : WorldSettings.ResolvePath(name);
            if (path == null || !File.Exists(path))
            {
                return null;
            }
            var image = ImageResult.FromMemory(File.ReadAllBytes(path), ColorComponents.RedGreenBlueAlpha);
            var reader = new BarcodeReaderGeneric { AutoRotate = options.AutoRotate };
            reader.Options.PossibleFormats = options.PossibleFormats;
            reader.Options.TryHarder = options.TryHarder;
            reader.Options.TryInverted = options.TryInverted;
            return reader.Decode(new RGBLuminanceSource(image.Data, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.RGBA32));
        }

        #endregion
    }

    /// <summary>
    /// The overlay drawn over the camera preview (a frame for the code); it holds no views of its own here.
    /// </summary>
    public class ZXingDefaultOverlay : Grid
    {
    }
}
