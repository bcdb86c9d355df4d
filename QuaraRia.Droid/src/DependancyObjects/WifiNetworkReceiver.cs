/*
 * Exposes Wi-Fi status, enabling, the Wi-Fi settings screen and network scanning to Xamarin.Forms
 * code as a dependency service. Scan results are not returned directly: StartWifiNetworkScan
 * registers a broadcast receiver once and starts the scan on a background thread, and the receiver
 * later reads the manager's results, turns them into WifiInformation items and publishes them
 * through MessagingCenter under "WifiNetworksMessage". The static WifiManager is shared with the
 * nested receiver and is resolved from MainActivity.Instance when the type is first used, so that
 * activity must already exist. On the error paths that the code catches, a message is still
 * published, so subscribers are not left waiting.
 */
using Android.Content;
using Android.Net.Wifi;
using QuaraRia.Common.Constants;
using QuaraRia.Common.DependancyService;
using QuaraRia.Model;
using MobileControls.Common.Utils;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Dependency(typeof(QuaraRia.Droid.DependancyObjects.WifiNetworkReceiver))]

namespace QuaraRia.Droid.DependancyObjects
{
    public class WifiNetworkReceiver : IWifiNetworkReceiver
    {
        /// <summary>
        /// Resolved once in the static initializer. If MainActivity.Instance is not set yet, the
        /// type fails to initialize.
        /// </summary>
        private static WifiManager _wifiManager = (WifiManager)MainActivity.Instance.GetSystemService(Context.WifiService);
        /// <summary>
        /// Kept across scans, so the receiver is created and registered only on the first scan
        /// through this instance.
        /// </summary>
        private WifiReceiver _wifiReceiver;

        /// <summary>
        /// Wraps a synchronous property read in an already-completed task. The result is false if
        /// the read throws.
        /// </summary>
        public async Task<bool> IsWiFiSwitchedOn()
        {
            bool result = false;
            try
            {
                result = _wifiManager.IsWifiEnabled;
            }
            catch (System.Exception ex)
            {
                
                Logger.LogException(ex, nameof(IsWiFiSwitchedOn), typeof(WifiNetworkReceiver).ToString());
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Exceptions are logged and swallowed, and the bool returned by SetWifiEnabled is ignored.
        /// The caller cannot tell whether Wi-Fi actually came on, and the "Finished" event is
        /// logged either way.
        /// </summary>
        public void TurnOnWiFi()
        {
            try
            {
                Logger.LogEvent("Trying to turn on WiFi", nameof(TurnOnWiFi), typeof(WifiNetworkReceiver).ToString());
                _wifiManager.SetWifiEnabled(isEnabled: true);

                Logger.LogEvent("Finished trying to turn on WiFi", nameof(TurnOnWiFi), typeof(WifiNetworkReceiver).ToString());
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, nameof(TurnOnWiFi), typeof(WifiNetworkReceiver).ToString());
                
            }
        }

        /// <summary>
        /// Returns true once StartActivity returns without throwing. Any exception yields false and
        /// is not logged.
        /// </summary>
        public bool OpenWiFiSettings()
        {
            try
            {
                Logger.LogEvent("Trying to open WiFi settings", nameof(OpenWiFiSettings), typeof(WifiNetworkReceiver).ToString());


                // Opens the Wi-Fi screen in the Android Settings app.
                Android.Content.Intent intent = new Android.Content.Intent(Android.Provider.Settings.ActionWifiSettings);
                var activity = MainActivity.Instance;
                activity.StartActivity(intent);

                Logger.LogEvent("Finished trying to open WiFi settings", nameof(OpenWiFiSettings), typeof(WifiNetworkReceiver).ToString());
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A true result only means the scan thread was started; the network list arrives later as
        /// a message. When Wi-Fi is off, an empty message is published and false is returned, so
        /// listeners still get a reply.
        /// </summary>
        public async Task<bool> StartWifiNetworkScan()
        {
            try
            {
                if (_wifiManager.IsWifiEnabled)
                {
                    // Exceptions on this thread cannot reach the outer catch. The thread therefore
                    // catches them itself and publishes an empty message.
                    System.Threading.Thread thread = new System.Threading.Thread(() =>
                    {
                        try
                        {
                            // Instantiates the receiver
                            if (_wifiReceiver == null)
                            {
                                _wifiReceiver = new WifiReceiver();
                                // The filter limits the receiver to the scan-results-available
                                // broadcast.
                                MainActivity.Instance.RegisterReceiver(_wifiReceiver, new IntentFilter(WifiManager.ScanResultsAvailableAction));
                            }

                            Logger.LogEvent("Starting network scan", nameof(StartWifiNetworkScan), typeof(WifiNetworkReceiver).ToString());

                            // Starts the scan
                            bool success = _wifiManager.StartScan();

                            // Checks if StartScan() failed, and in that case calls scanFailure()
                            if (!success)
                            {
                                // When StartScan refuses the request, no broadcast is awaited. The
                                // previously cached results are published immediately instead.
                                _wifiReceiver.scanFailure();
                            }
                        }
                        catch (System.Exception ex)
                        {
                            SendEmptyList();
                            Logger.LogEvent("Error starting network scan: " + ex.Message, nameof(StartWifiNetworkScan), typeof(WifiNetworkReceiver).ToString());
                            Logger.LogException(ex, nameof(StartWifiNetworkScan), typeof(WifiNetworkReceiver).ToString());
                        }
                    });
                    thread.Start();
                    return true;
                }
                else
                {
                    SendEmptyList();
                    return await Task.FromResult(false);
                }
            }
            catch (System.Exception ex)
            {
                SendEmptyList();
                Logger.LogException(ex, nameof(StartWifiNetworkScan), typeof(WifiNetworkReceiver).ToString());
                Logger.LogEvent("Error starting network scan: " + ex.Message, nameof(StartWifiNetworkScan), typeof(WifiNetworkReceiver).ToString());
                return await Task.FromResult(false);
            }
        }
        
        // https://developer.android.com/reference/android/net/wifi/WifiManager.html#startScan()
        public class WifiReceiver : BroadcastReceiver
        {
            /// <summary>
            /// A missing ExtraResultsUpdated extra defaults to false, so it is treated as a failed
            /// scan and the cached results are sent.
            /// </summary>
            public override void OnReceive(Context context, Intent intent)
            {
                try
                {
                    bool success = intent.GetBooleanExtra(WifiManager.ExtraResultsUpdated, false);
                    if (success)
                    {
                        scanSuccess();
                    }
                    else
                    {
                        // Scan failure handling
                        scanFailure();
                    }
                }
                catch (System.Exception ex)
                {
                    // Unlike SendEmptyList, this sends an explicit empty list.
                    SendResultsToForms(new System.Collections.Generic.List<ScanResult>());
                    Logger.LogException(ex, nameof(OnReceive), typeof(WifiNetworkReceiver).ToString());
                    Logger.LogEvent("Error getting network scan results: " + ex.Message, nameof(OnReceive), typeof(WifiNetworkReceiver).ToString());
                }
            }

            public void scanFailure()
            {
                // handle failure: new scan did NOT succeed
                // consider using old scan results: these are the OLD results!
                Logger.LogEvent("Scan failure", nameof(scanFailure), typeof(WifiNetworkReceiver).ToString());
                // ScanResults holds the last cached results, which may predate this request.
                var results = _wifiManager.ScanResults;
                SendResultsToForms(results);
            }

            private void scanSuccess()
            {
                // handle success: new scan results are available
                // Scan results can be obtained immediately using getScanResults() method
                Logger.LogEvent("Scan Success", nameof(scanSuccess), typeof(WifiNetworkReceiver).ToString());
                var results = _wifiManager.ScanResults;
                SendResultsToForms(results);
            }

            /// <summary>
            /// Filters out empty SSIDs and duplicates. The message is sent even when parsing throws
            /// partway; in that case it carries the entries added before the exception.
            /// </summary>
            private void SendResultsToForms(System.Collections.Generic.IList<ScanResult> scanwifinetworks)
            {
                System.Collections.Generic.List<WifiInformation> wifiInformations = new System.Collections.Generic.List<WifiInformation>();
                string ssid = string.Empty;
                try
                {
                    //Read the current connection first.
                    WifiInfo wifiInfo = _wifiManager.ConnectionInfo;

                    // ssid is reused across iterations and overwritten on each pass.
                    foreach (var scannedwife in scanwifinetworks)
                    {
                        //Fix for Android 13 changes (Maybe a temporary fix)
                        if ((int)Android.OS.Build.VERSION.SdkInt < 33)// Build.VERSION_CODES.Tiramisu
                            ssid = scannedwife.Ssid;
                        else
                            ssid = scannedwife.WifiSsid.ToString().Replace("\"", string.Empty);

                        // IsConnected strips quotes from the current connection's SSID, then trims
                        // and lowercases both sides. For example, "\"Home\"" and "home " both
                        // become "home" and match.
                        WifiInformation wifi = new WifiInformation
                        {
                            WifiSsid = ssid,
                            Frequency = scannedwife.Frequency,
                            SignalStrength = scannedwife.Level,
                            IsConnected = wifiInfo.SSID.Replace("\"", string.Empty).Trim().ToLower() == ssid.Trim().ToLower(),
                        };

                        // Entries with an empty SSID are never added.
                        if (!string.IsNullOrEmpty(wifi.WifiSsid))
                        {
                            // Skips networks already in the list
                            bool addstatus = wifiInformations.Any(x => x.WifiSsid == wifi.WifiSsid
                                            && x.WifiFrequency == wifi.WifiFrequency) ? false : true;

                            if (addstatus)
                                wifiInformations.Add(wifi);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.LogException(ex, nameof(SendResultsToForms), typeof(WifiNetworkReceiver).ToString());
                    Logger.LogEvent("Error parsing network scan results: " + ex.Message, nameof(SendResultsToForms), typeof(WifiNetworkReceiver).ToString());
                }
                // The topic string must match what subscribers register for.
                MessagingCenter.Send(new WifiNetworksMessage { WifiNetworks = wifiInformations }, "WifiNetworksMessage");
            }
        }

        private void SendEmptyList()
        {
            // WifiNetworks is left unset, so subscribers get whatever default the message type
            // provides rather than a list.
            MessagingCenter.Send(new WifiNetworksMessage { }, "WifiNetworksMessage");
        }
    }
}
