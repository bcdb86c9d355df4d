// Stand-in for the Android device itself (system server, launcher, notification shade, main looper): the simulator
// that plays the phone for the app's head. It reads the head's AndroidManifest.xml, starts the process, runs the
// activity lifecycle and back stack, delivers broadcasts and push messages, answers permission requests and shows
// (on Output) what the phone shows outside the app: notifications, spoken TalkBack text, other apps opened.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.Net.Wifi;
using Android.Runtime;
using Android.Views.Accessibility;
using Firebase.Messaging;

namespace AndroidSim
{
    /// <summary>
    /// The simulated phone with the app installed. One app, one task; every call is made on the main thread.
    /// </summary>
    public static class Phone
    {
        #region Fields

        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private static readonly List<Activity> Stack = new List<Activity>();
        private static readonly List<Tuple<Context, BroadcastReceiver, IntentFilter>> Receivers = new List<Tuple<Context, BroadcastReceiver, IntentFilter>>();
        private static readonly HashSet<string> Granted = new HashSet<string>();
        private static readonly Dictionary<string, Java.Lang.Object> Services = new Dictionary<string, Java.Lang.Object>();
        private static Assembly _head;
        private static XElement _manifest;
        private static SynchronizationContext _main;
        private static MainLooper _looper;
        private static int _mainThreadId;
        private static bool _foreground;

        #endregion

        #region For the host

        /// <summary>
        /// Where the phone shows what it shows outside the app (notifications, TalkBack, other apps); standard output.
        /// </summary>
        public static TextWriter Output { get; set; } = Console.Out;

        /// <summary>
        /// Whether the TalkBack screen reader is on (accessibility and touch exploration enabled).
        /// </summary>
        public static bool TalkBack { get; set; }

        public static Application Application { get; private set; }

        /// <summary>
        /// The activity on top of the back stack, or null when the task is empty.
        /// </summary>
        public static Activity TopActivity
        {
            get { return Stack.Count == 0 ? null : Stack[Stack.Count - 1]; }
        }

        /// <summary>
        /// Starts the app's process: reads AndroidManifest.xml beside the head assembly, creates the manifest's
        /// Application and runs its OnCreate. The calling thread becomes the main thread; its SynchronizationContext
        /// is the main looper, or the phone's own one (pumped by RunPending) when it has none.
        /// </summary>
        public static void Start(Assembly head)
        {
            _head = head;
            _manifest = XDocument.Load(Path.Combine(Path.GetDirectoryName(head.Location), "AndroidManifest.xml")).Root;
            Stack.Clear();
            Receivers.Clear();
            Granted.Clear();
            Services.Clear();
            Services[Context.WifiService] = new WifiManager();
            Services[Context.NotificationService] = new NotificationManager();
            Services[Context.LocationService] = new LocationManager();
            Services["accessibility"] = new AccessibilityManager();
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
            _main = SynchronizationContext.Current;
            if (_main == null)
            {
                _main = _looper = new MainLooper();
                SynchronizationContext.SetSynchronizationContext(_main);
            }
            var name = Name(_manifest.Element("application"));
            Application = name == null ? new Application(IntPtr.Zero, JniHandleOwnership.DoNotTransfer) : (Application)Activator.CreateInstance(TypeOf(name), IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            Run(Application.OnCreate);
        }

        /// <summary>
        /// The user taps the app's icon: the task comes back to the front, or the launcher activity starts.
        /// </summary>
        public static void Launch()
        {
            if (Stack.Count > 0)
            {
                _foreground = true;
                Run(() => Show(TopActivity));
                return;
            }
            var launcher = _manifest.Element("application").Elements("activity").First(a => a.Elements("intent-filter").Any(f =>
                f.Elements("action").Any(x => Name(x) == "android.intent.action.MAIN") && f.Elements("category").Any(x => Name(x) == "android.intent.category.LAUNCHER")));
            Run(() => Deliver(new Intent(Application, TypeOf(Name(launcher)))));
        }

        /// <summary>
        /// The user presses the back key.
        /// </summary>
        public static void Back()
        {
            if (_foreground && TopActivity != null)
            {
                Run(TopActivity.OnBackPressed);
            }
        }

        /// <summary>
        /// The user presses the home key: the app's task goes to the background.
        /// </summary>
        public static void Background()
        {
            _foreground = false;
            if (TopActivity != null)
            {
                Run(() => Hide(TopActivity));
            }
        }

        /// <summary>
        /// A push message arrives: the manifest's messaging service gets it on a worker thread, as from FCM.
        /// </summary>
        public static Task Push(string from, IDictionary<string, string> data)
        {
            var service = _manifest.Element("application").Elements("service").First(s => s.Elements("intent-filter").Elements("action").Any(a => Name(a) == "com.google.firebase.MESSAGING_EVENT"));
            var instance = (FirebaseMessagingService)Activator.CreateInstance(TypeOf(Name(service)));
            return Task.Run(() => Run(() => instance.OnMessageReceived(new RemoteMessage(from, new Dictionary<string, string>(data)))));
        }

        /// <summary>
        /// The user taps the newest notification in the shade; false when there is none.
        /// </summary>
        public static bool TapNotification()
        {
            var manager = (NotificationManager)Services[Context.NotificationService];
            return manager.TapNewest();
        }

        /// <summary>
        /// Runs what is queued on the phone's own main looper; false when nothing was queued.
        /// </summary>
        public static bool RunPending()
        {
            return _looper != null && _looper.RunPending();
        }

        #endregion

        #region For the Android stand-in

        internal static string PackageName
        {
            get { return (string)_manifest.Attribute("package"); }
        }

        internal static PackageManager PackageManager { get; } = new PackageManager();

        internal static bool OnMainThread
        {
            get { return Thread.CurrentThread.ManagedThreadId == _mainThreadId; }
        }

        internal static void Show(string what, string text)
        {
            Output.WriteLine("[" + what + "] " + text);
        }

        internal static Java.Lang.Object GetSystemService(string name)
        {
            return Services.TryGetValue(name, out var service) ? service : null;
        }

        /// <summary>
        /// Starts an activity of the app (after the current main-thread work), or hands an implicit intent to
        /// the app that handles it.
        /// </summary>
        internal static void StartActivity(Intent intent)
        {
            if (intent.Component == null)
            {
                Show("android", "opens " + intent.Action + (intent.Data == null ? string.Empty : " " + intent.Data));
                return;
            }
            Post(() => Deliver(intent));
        }

        internal static void Finish(Activity activity)
        {
            Post(() =>
            {
                if (!Stack.Contains(activity))
                {
                    return;
                }
                var wasTop = activity == TopActivity;
                if (activity.State == LifeState.Resumed)
                {
                    activity.MoveTo(LifeState.Paused);
                }
                Stack.Remove(activity);
                if (wasTop && _foreground && TopActivity != null)
                {
                    Show(TopActivity);
                }
                Destroy(activity);
                if (Stack.Count == 0)
                {
                    _foreground = false;
                }
            });
        }

        internal static void RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers)
            {
                Receivers.Add(Tuple.Create(context, receiver, filter));
            }
        }

        /// <summary>
        /// Sends a broadcast: each receiver registered for its action gets it on the main thread.
        /// </summary>
        internal static void Broadcast(Intent intent)
        {
            lock (Receivers)
            {
                foreach (var registered in Receivers.Where(r => r.Item3.Action == intent.Action))
                {
                    Post(() => registered.Item2.OnReceive(registered.Item1, intent));
                }
            }
        }

        internal static bool IsGranted(string permission)
        {
            lock (Granted)
            {
                return Granted.Contains(permission);
            }
        }

        /// <summary>
        /// The permission dialog: it covers the activity, the user allows each permission the manifest declares
        /// (Android denies the others), and the activity gets the answer before it resumes.
        /// </summary>
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Post(() =>
            {
                var resumed = activity.State == LifeState.Resumed;
                if (resumed)
                {
                    activity.MoveTo(LifeState.Paused);
                }
                var declared = _manifest.Elements("uses-permission").Select(Name).ToList();
                var results = permissions.Select(p => declared.Contains(p) ? Permission.Granted : Permission.Denied).ToArray();
                lock (Granted)
                {
                    Granted.UnionWith(permissions.Where(declared.Contains));
                }
                Show("android", "permission request answered: " + string.Join(", ", permissions.Select((p, i) => p + " " + results[i])));
                activity.OnRequestPermissionsResult(requestCode, permissions, results);
                if (resumed)
                {
                    activity.MoveTo(LifeState.Resumed);
                }
            });
        }

        internal static void Post(Action action)
        {
            _main.Post(_ => Run(action), null);
        }

        #endregion

        #region Activities

        /// <summary>
        /// Delivers an intent for one of the app's activities: clear-top finishes those above an existing instance,
        /// a singleTop activity already on top gets OnNewIntent, otherwise a new instance is created on top; the one
        /// below stops, and is removed when it is noHistory.
        /// </summary>
        private static void Deliver(Intent intent)
        {
            var element = ActivityElement(intent.Component);
            var singleTop = (string)element.Attribute(AndroidNs + "launchMode") == "singleTop";
            _foreground = true;
            var existing = Stack.FindLastIndex(a => a.GetType() == intent.Component);
            if ((intent.Flags & ActivityFlags.ClearTop) != 0 && existing >= 0)
            {
                while (Stack.Count > existing + (singleTop ? 1 : 0))
                {
                    Destroy(TopActivity);
                }
            }
            var top = TopActivity;
            if (singleTop && top != null && top.GetType() == intent.Component)
            {
                if (top.State == LifeState.Resumed)
                {
                    top.MoveTo(LifeState.Paused);
                }
                top.PerformNewIntent(intent);
                Show(top);
                return;
            }
            if (top != null && top.State == LifeState.Resumed)
            {
                top.MoveTo(LifeState.Paused);
            }
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            Stack.Add(activity);
            activity.MoveTo(LifeState.Created);
            Show(activity);
            if (top != null)
            {
                Hide(top);
                if ((string)ActivityElement(top.GetType()).Attribute(AndroidNs + "noHistory") == "true")
                {
                    Destroy(top);
                }
            }
        }

        private static void Show(Activity activity)
        {
            if (activity.State == LifeState.Created || activity.State == LifeState.Stopped)
            {
                activity.MoveTo(LifeState.Started);
            }
            if (activity.State != LifeState.Resumed)
            {
                activity.MoveTo(LifeState.Resumed);
            }
        }

        private static void Hide(Activity activity)
        {
            if (activity.State == LifeState.Resumed)
            {
                activity.MoveTo(LifeState.Paused);
            }
            if (activity.State == LifeState.Paused || activity.State == LifeState.Started)
            {
                activity.MoveTo(LifeState.Stopped);
            }
        }

        private static void Destroy(Activity activity)
        {
            Hide(activity);
            activity.MoveTo(LifeState.Destroyed);
            Stack.Remove(activity);
        }

        /// <summary>
        /// The manifest's entry for an activity type; starting an undeclared activity fails as on Android.
        /// </summary>
        private static XElement ActivityElement(Type type)
        {
            return _manifest.Element("application").Elements("activity").FirstOrDefault(a => string.Equals(Name(a), type.FullName, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException("ActivityNotFoundException: " + type.FullName + " is not declared in AndroidManifest.xml");
        }

        #endregion

        private static string Name(XElement element)
        {
            return (string)element.Attribute(AndroidNs + "name");
        }

        /// <summary>
        /// The head's type for a manifest class name (the namespace in lower case, as Xamarin names Java classes).
        /// </summary>
        private static Type TypeOf(string name)
        {
            return _head.GetTypes().FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new TypeLoadException("ClassNotFoundException: " + name);
        }

        /// <summary>
        /// Runs app code as Android calls it: an exception that escapes is reported to
        /// AndroidEnvironment.UnhandledExceptionRaiser and then crashes the app.
        /// </summary>
        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                AndroidEnvironment.Raise(ex);
                throw;
            }
        }

        /// <summary>
        /// The main looper when the host brings none: a queue of posted work.
        /// </summary>
        private sealed class MainLooper : SynchronizationContext
        {
            private readonly Queue<Action> _queue = new Queue<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (_queue)
                {
                    _queue.Enqueue(() => d(state));
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }

            public bool RunPending()
            {
                var ran = false;
                while (true)
                {
                    Action next;
                    lock (_queue)
                    {
                        if (_queue.Count == 0)
                        {
                            return ran;
                        }
                        next = _queue.Dequeue();
                    }
                    next();
                    ran = true;
                }
            }
        }
    }
}
