// Stand-in for Firebase.Messaging (Xamarin.Firebase.Messaging) and Google Play services' tasks (Android.Gms.Tasks,
// Android.Gms.Extensions): the app's messaging service gets the push messages that AndroidSim.Phone.Push delivers;
// the app's registration token is kept in the phone's app-data folder until it is deleted.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using World;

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

    /// <summary>
    /// The app's Firebase Cloud Messaging registration.
    /// </summary>
    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        private FirebaseMessaging()
        {
        }

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        private static string TokenFile
        {
            get { return Path.Combine(WorldSettings.AppDataDirectory, "fcm-token"); }
        }

        /// <summary>
        /// The registration token, made on first use and kept until deleted.
        /// </summary>
        public Android.Gms.Tasks.Task GetToken()
        {
            if (!File.Exists(TokenFile))
            {
                File.WriteAllText(TokenFile, Guid.NewGuid().ToString("N"));
            }
            return new Android.Gms.Tasks.Task(new Java.Lang.String(File.ReadAllText(TokenFile)));
        }

        public Android.Gms.Tasks.Task DeleteToken()
        {
            File.Delete(TokenFile);
            return new Android.Gms.Tasks.Task(null);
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

namespace Android.Gms.Tasks
{
    /// <summary>
    /// A Play services task; the phone completes each one before handing it out.
    /// </summary>
    public class Task : Java.Lang.Object
    {
        internal Task(Java.Lang.Object result)
        {
            Result = result;
        }

        public Java.Lang.Object Result { get; }
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        /// <summary>
        /// The task as a .NET task of its result.
        /// </summary>
        public static System.Threading.Tasks.Task<TResult> AsAsync<TResult>(this Android.Gms.Tasks.Task task) where TResult : Java.Lang.Object
        {
            return System.Threading.Tasks.Task.FromResult((TResult)task.Result);
        }
    }
}
