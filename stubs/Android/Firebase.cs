// Stand-in for Firebase.Messaging (Xamarin.Firebase.Messaging) and the Android.Gms.Extensions namespace the head
// imports: the app's messaging service gets the push messages that AndroidSim.Phone.Push delivers.
using System.Collections.Generic;
using Android.App;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token)
        {
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    public sealed class RemoteMessage : Java.Lang.Object
    {
        internal RemoteMessage(string from, IDictionary<string, string> data)
        {
            From = from;
            Data = data;
        }

        public string From { get; }

        public IDictionary<string, string> Data { get; }
    }
}

namespace Android.Gms.Extensions
{
    /// <summary>
    /// Holds the namespace that the head imports; none of its members is used yet.
    /// </summary>
    internal static class TasksExtensions
    {
    }
}
