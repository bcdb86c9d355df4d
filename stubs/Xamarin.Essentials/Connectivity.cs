// Stand-in for Xamarin.Essentials.Connectivity (package not served here): the phone's network state, Internet
// unless the host or a test simulates a change.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// What the phone can reach.
    /// </summary>
    public enum NetworkAccess
    {
        /// <summary>
        /// This stub has only two states; Essentials also has Unknown, Local and
        /// ConstrainedInternet.
        /// </summary>
        None,
        Internet
    }

    /// <summary>
    /// Raised when the network state changes.
    /// </summary>
    public class ConnectivityChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The phone's network state.
    /// </summary>
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// Host/test hook: the phone's network becomes the given state; ConnectivityChanged is raised on the
        /// caller's thread when the state changes.
        /// </summary>
        public static void SimulateNetworkAccess(NetworkAccess access)
        {
            if (access != NetworkAccess)
            {
                NetworkAccess = access;
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs());
            }
        }
    }
}
