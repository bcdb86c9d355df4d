// Stand-in for Syncfusion.Licensing: the licence check stays in force. No key is valid here, so every registration
// reports that the controls run unlicensed.
using System;

namespace Syncfusion.Licensing
{
    /// <summary>
    /// Takes the app's Syncfusion licence key.
    /// </summary>
    public static class SyncfusionLicenseProvider
    {
        /// <summary>
        /// Checks the key: none is valid, so it writes the unlicensed state to the program's output.
        /// </summary>
        public static void RegisterLicense(string licenseKey)
        {
            Console.Out.WriteLine("[Syncfusion] The licence key is not valid: the controls run unlicensed.");
        }
    }
}
