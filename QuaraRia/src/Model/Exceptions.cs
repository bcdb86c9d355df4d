using System;

namespace QuaraRia.Model
{
    /// <summary>The API could not be reached.</summary>
    public class NoInternetException : Exception
    {
        public NoInternetException(string message) : base(message) { }
    }

    /// <summary>The API refused access to the item (HTTP 403).</summary>
    public class NoAccessException : Exception
    {
        public NoAccessException(string message) : base(message) { }
    }

    /// <summary>The item asked for no longer exists (HTTP 410).</summary>
    public class ItemNoLongerExistsException : Exception
    {
        public ItemNoLongerExistsException(string message) : base(message) { }
    }

    /// <summary>The appliance did not reply to the API (HTTP 504).</summary>
    public class DeviceDidNotReplyException : Exception
    {
        public DeviceDidNotReplyException(string message) : base(message) { }
    }

    /// <summary>The guest API answered with an error.</summary>
    public class GeneralApiClientException : Exception
    {
        public GeneralApiClientException(string message) : base(message) { }
    }

    /// <summary>No token could be acquired; the user must sign in.</summary>
    public class TokenFetchException : Exception
    {
        public TokenFetchException(string message) : base(message) { }
    }

    /// <summary>The sign-in needs a browser and the phone has none.</summary>
    public class SystemBrowserNotAvailableException : Exception
    {
        /// <summary>
        /// RunUserFlow raises this when MSAL reports it cannot open a browser.
        /// </summary>
        public SystemBrowserNotAvailableException(string message) : base(message) { }
    }

    /// <summary>A Bluetooth characteristic could not be written.</summary>
    public class CharacteristicFailedWriteException : Exception
    {
        /// <summary>
        /// ReadNetworkSettingsAsync also throws this for failed reads and then catches it itself.
        /// </summary>
        public CharacteristicFailedWriteException(string message) : base(message) { }
    }

    /// <summary>A Bluetooth characteristic the app needs was not found.</summary>
    public class CharacteristicsNotDiscovered : Exception
    {
        /// <summary>
        /// Thrown when the device's characteristic list is empty, or when the connection-status
        /// characteristic is missing.
        /// </summary>
        public CharacteristicsNotDiscovered(string message) : base(message) { }
    }

    /// <summary>The appliance is not connected over Bluetooth.</summary>
    public class DeviceNotConnectedException : Exception
    {
        /// <summary>
        /// Thrown before any read or write when IsADeviceConnected returns false.
        /// </summary>
        public DeviceNotConnectedException(string message) : base(message) { }
    }

    /// <summary>The appliance removed its pairing information.</summary>
    public class PeerRemovedBondException : Exception
    {
        /// <summary>
        /// ConnectToDevice throws this when the platform reports "Peer removed pairing
        /// information"; the retries stop there.
        /// </summary>
        public PeerRemovedBondException(string message) : base(message) { }
    }

    /// <summary>Bluetooth is switched off.</summary>
    public class BluetoothNotSwitchedOnException : Exception
    {
        /// <summary>
        /// StartScanning throws this for any adapter state other than On.
        /// </summary>
        public BluetoothNotSwitchedOnException(string message) : base(message) { }
    }

    /// <summary>The appliance's Bluetooth services could not be read.</summary>
    public class CouldNotDiscoverServicesException : Exception
    {
        /// <summary>
        /// PairWithDevice throws this when the service list comes back null or empty.
        /// </summary>
        public CouldNotDiscoverServicesException(string message) : base(message) { }
    }

    /// <summary>The Bluetooth MTU request timed out.</summary>
    public class MtuTimeoutException : Exception
    {
        public MtuTimeoutException(string message) : base(message) { }
    }
}
