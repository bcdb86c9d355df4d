/*
 * Describes a Wi-Fi network and sorts its Frequency into a band. Values from 2000 to 2999 give
 * TwoG, values from 5000 to 5999 give FiveG, and anything else gives Unknown; for example, 2412
 * gives TwoG and 6000 gives Unknown.
 */
using QuaraRia.Common.Constants;
using MobileControls.Common.Validation;
using Xamarin.Forms;

namespace QuaraRia.Model
{
    public class WifiInformation
    {
        public string WifiSsid { get; set; }
        public int Frequency { get; set; }
        public int SignalStrength { get; set; }
        public bool IsConnected { get; set; }
        public EWifiFrequency WifiFrequency { get => GetWifiFrequency(); }
        /// <summary>
        /// On iOS every network counts as supported and no frequency is displayed, so the TwoG
        /// requirement applies only on other platforms.
        /// </summary>
        public bool IsFrequencySupported { get => WifiFrequency == EWifiFrequency.TwoG || Device.RuntimePlatform == "iOS";  }
        public bool IsFrequencyDisplaySupported { get => Device.RuntimePlatform != "iOS"; }

        public EWifiFrequency GetWifiFrequency()
        {
            if (Frequency >= 2000 && Frequency < 3000)
			{
                return EWifiFrequency.TwoG;
            }
            else if (Frequency >= 5000 && Frequency < 6000)
			{
				return EWifiFrequency.FiveG;
			}
			else
			{
				return EWifiFrequency.Unknown;
			}
        }
    }
}
