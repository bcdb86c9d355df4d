/*
 * Hosts a ZXing QR scanner inside the page: the scanner view is added to stkScannerView and
 * started when the page appears, then stopped and removed when it disappears. Prism's Initialize
 * gives the view model two actions, refocus and torch toggle, so it can drive the camera. A
 * decoded result stops scanning on the main thread and goes to the view model's ScanCommand.
 * Refocusing replays the disappear and appear steps to restart the scanner.
 */
using Prism.Navigation;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;
using System.Diagnostics;
using System.Collections.Generic;
using MobileControls.Common.Utils;


namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanQRCodePage : ContentPage, IInitialize
    {
        /// <summary>
        /// Created once in the constructor and reused, so each appearance re-adds this same
        /// instance.
        /// </summary>
        ZXingScannerView _scannerView;
        public ScanQRCodePage()
        {
            InitializeComponent();                        
            NavigationPage.SetHasNavigationBar(this, false);
           
            _scannerView = new ZXingScannerView();
            // Only QR codes are decoded, with the back camera; TryInverted also accepts
            // light-on-dark codes.
            _scannerView.Options = new ZXing.Mobile.MobileBarcodeScanningOptions
            {
                UseFrontCameraIfAvailable = false,
                PossibleFormats = new List<ZXing.BarcodeFormat> { BarcodeFormat.QR_CODE },
                TryHarder = true,
                AutoRotate = false,
                TryInverted = true,
                DelayBetweenAnalyzingFrames = 5,
                DelayBetweenContinuousScans = 5
            };
        }


        public virtual void Initialize(INavigationParameters parameters)
        {
            try
            {
                // With any other binding context the two actions stay unset, so the view model
                // cannot refocus or toggle the torch.
                if (BindingContext is ViewModels.ScanQRCodePageViewModel viewModel)
                {
                    viewModel.RefocusScanningAction = new Action(RefocusCamera);
                    viewModel.ToggleTorchAction = new Action(ToggleTorch);
                }
            }
            catch (Exception ex)
            {
                ex.LogException(this);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _scannerView.HorizontalOptions = LayoutOptions.FillAndExpand;
            _scannerView.VerticalOptions = LayoutOptions.FillAndExpand;
            // Subscribed on every appearance and removed in OnDisappearing; the pair must stay
            // balanced or each result is handled more than once.
            _scannerView.OnScanResult += ScannerView_OnScanResult;            
            stkScannerView.Children.Add(_scannerView);
            _scannerView.IsScanning = true;            
            _scannerView.IsAnalyzing = true; 
            _scannerView.AutoFocus();            
        }

        protected override void OnDisappearing()
        {
            _scannerView.OnScanResult -= ScannerView_OnScanResult;
            _scannerView.IsScanning = false; 
            _scannerView.IsAnalyzing = false; 
            // Removes the first child, which is the scanner only if stkScannerView held nothing
            // before OnAppearing added it.
            stkScannerView.Children.RemoveAt(0);
            base.OnDisappearing();
        }

        


        private void ScannerView_OnScanResult(Result result)
        {
            // Results can arrive off the UI thread, so the view and command are touched only on
            // the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                _scannerView.IsAnalyzing = false; 
                _scannerView.IsScanning = false; 
                // Stop analysis until we navigate away so we don't keep reading barcodes                              
                if(BindingContext is ViewModels.ScanQRCodePageViewModel viewModel)
                {
                    // With no ScanCommand the result is dropped and scanning stays off until a
                    // refocus or the page appears again.
                    viewModel.ScanCommand?.Execute(result);
                }                
            });
        }



        private void RefocusCamera()
        {
            try
            {
                // Disappearing first unsubscribes and removes the view, so the following
                // OnAppearing adds no second handler or child.
                OnDisappearing();
                OnAppearing();                
            }
            catch (Exception ex)
            {
                ex.LogException("RefocusCamera", nameof(ScanQRCodePage), "");
                Debug.WriteLine($"Exception while executing RefocusCamera {ex.Message}");                
            }
        }

        private void ToggleTorch()
        {
            try
            {                                
                _scannerView.ToggleTorch();
                // Opacity shows the state after toggling: 1 when the torch is on, 0.5 when off.
                if(_scannerView.IsTorchOn)
                {
                    frmToggleTorch.Opacity = 1;
                }
                else
                {
                    frmToggleTorch.Opacity = 0.5;
                }
            }
            catch (Exception ex)
            {
                
                ex.LogException("ToggleTorch", nameof(ScanQRCodePage),"");
                Debug.WriteLine($"Exception while executing ToggleTorch {ex.Message}");
            }
        }        
    }
}
