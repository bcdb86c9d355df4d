using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AndroidSim;
using QuaraRia.Droid;
using World;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace QuaraRia.Example
{
    /// <summary>
    /// Plays Android for the app and acts as its screen: starts the app's process, launches the manifest's launcher
    /// activity, pumps the main thread, prints the visible page and carries out the user's actions. The thread that
    /// calls Start becomes the phone's main thread; call Send from it too. One host per process (the phone is one).
    /// </summary>
    public sealed class Host
    {
        #region Fields

        private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(500);
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan Step = TimeSpan.FromMilliseconds(20);

        private readonly HttpWatch _http = new HttpWatch();

        #endregion

        /// <summary>
        /// Where the screen goes after each action, with what the app and the phone print (also console output).
        /// </summary>
        public Host(TextWriter output)
        {
            Output = output;
        }

        #region Properties

        public TextWriter Output { get; }

        /// <summary>
        /// True once the user quit or the app crashed.
        /// </summary>
        public bool Stopped { get; private set; }

        public bool Crashed { get; private set; }

        /// <summary>
        /// The visible page as text; the phone's home screen once the app's last activity has finished.
        /// </summary>
        public string Screen
        {
            get { return Phone.TopActivity == null || Application.Current == null ? "page: (home screen)" + Environment.NewLine : Example.Screen.Show(Example.Screen.Visible(Application.Current)); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the app's environment (unless set), starts the process, taps the launcher icon and waits until the
        /// app is idle; returns the first screen.
        /// </summary>
        public string Start()
        {
            SetDefault("QUARARIA_APPDATA", WorldSettings.AppDataDirectory);
            SetDefault("XDG_DATA_HOME", Environment.GetEnvironmentVariable("QUARARIA_APPDATA"));
            var browser = WorldSettings.ResolvePath("browser");
            var path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            if (!path.Split(Path.PathSeparator).Contains(browser))
            {
                Environment.SetEnvironmentVariable("PATH", browser + Path.PathSeparator + path);
            }
            if (Output != Console.Out)
            {
                Console.SetOut(Output);
            }
            Phone.Output = Output;
            DiagnosticListener.AllListeners.Subscribe(_http);
            MainThreadQueue.Attach();
            Run(() =>
            {
                Phone.Start(typeof(Resource).Assembly);
                Phone.Launch();
            });
            return Print();
        }

        /// <summary>
        /// Carries out one line: tap, type, swipe, back, wait, show, network (off/on: the phone loses or gets its
        /// connection), bluetooth (on/off: the phone's quick setting), push (a push message arrives: key=value pairs
        /// separated by ';'), notification (the user taps the newest notification in the shade) or quit; waits until
        /// the app is idle and returns the screen.
        /// </summary>
        public string Send(string line)
        {
            var parts = (line ?? string.Empty).Trim().Split(new[] { ' ' }, 2);
            var argument = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            if (Stopped)
            {
                return Screen;
            }
            switch (parts[0])
            {
                case "":
                case "show":
                    break;
                case "quit":
                    Stopped = true;
                    return Screen;
                case "back":
                    Run(Phone.Back);
                    break;
                case "wait":
                    if (!double.TryParse(argument, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds))
                    {
                        Output.WriteLine("? wait takes seconds");
                        break;
                    }
                    Run(() => MainThreadQueue.Pump(TimeSpan.FromSeconds(seconds)));
                    break;
                case "network":
                    Run(() => Xamarin.Essentials.Connectivity.SimulateNetworkAccess(argument == "off" ? Xamarin.Essentials.NetworkAccess.None : Xamarin.Essentials.NetworkAccess.Internet));
                    break;
                case "push":
                    Run(() => Phone.Push("fcm", argument.Split(';').Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0].Trim(), p => p.Length > 1 ? p[1].Trim() : string.Empty)).Wait());
                    break;
                case "notification":
                    Act(() => Phone.TapNotification() ? null : "no notification in the shade");
                    break;
                case "bluetooth":
                    Run(() => Plugin.BLE.CrossBluetoothLE.SwitchRadio(argument == "on"));
                    break;
                case "tap":
                    Act(() => Example.Screen.Tap(Application.Current, argument));
                    break;
                case "type":
                    Act(() => Example.Screen.Type(Application.Current, argument));
                    break;
                case "swipe":
                    Act(() => Example.Screen.Swipe(Application.Current, argument));
                    break;
                default:
                    Output.WriteLine("? unknown command: " + parts[0]);
                    break;
            }
            return Print();
        }

        /// <summary>
        /// Runs a screen action on the main thread; when it finds nothing to act on, says so.
        /// </summary>
        private void Act(Func<string> action)
        {
            Run(() =>
            {
                var problem = action();
                if (problem != null)
                {
                    Output.WriteLine("? " + problem);
                }
            });
        }

        private string Print()
        {
            if (!Stopped)
            {
                Settle();
            }
            var screen = Screen;
            Output.WriteLine(screen);
            Output.Flush();
            return screen;
        }

        /// <summary>
        /// Pumps the main thread until the app is idle as its user sees it: nothing queued or running on the app's
        /// threads, no loading dialog, no request on the network and no other program (the browser) running for a
        /// short while of the phone's own time (time in which the host did not get to run, on a busy machine, does
        /// not count), at most for the bound.
        /// </summary>
        private void Settle()
        {
            var start = DateTime.UtcNow;
            var last = start;
            var quiet = TimeSpan.Zero;
            while (!Stopped && DateTime.UtcNow - start < Bound)
            {
                var ran = 0;
                Run(() => ran = MainThreadQueue.RunPending());
                var now = DateTime.UtcNow;
                if (ran > 0 || _http.InFlight > 0 || HasChildProcess() || Acr.UserDialogs.UserDialogs.LoadingShown > 0 || ThreadPoolBusy())
                {
                    quiet = TimeSpan.Zero;
                }
                else if ((quiet += now - last < Step ? now - last : Step) >= Quiet)
                {
                    return;
                }
                last = now;
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Runs app work on the main thread; an exception that escapes it crashes the app, as on Android.
        /// </summary>
        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                Output.WriteLine("[android] QuaraRia has stopped: " + ex.GetType().Name + ": " + ex.Message);
                Crashed = Stopped = true;
            }
        }

        private static void SetDefault(string name, string value)
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name)))
            {
                Environment.SetEnvironmentVariable(name, value);
            }
        }

        /// <summary>
        /// True while work waits for or runs on the thread pool.
        /// </summary>
        private static bool ThreadPoolBusy()
        {
            ThreadPool.GetMaxThreads(out var max, out _);
            ThreadPool.GetAvailableThreads(out var available, out _);
            return ThreadPool.PendingWorkItemCount > 0 || available < max;
        }

        private static bool HasChildProcess()
        {
            var tasks = "/proc/" + Environment.ProcessId + "/task";
            return Directory.Exists(tasks) && Directory.GetDirectories(tasks).Any(t =>
            {
                try
                {
                    return File.ReadAllText(Path.Combine(t, "children")).Trim().Length > 0;
                }
                catch (IOException)
                {
                    return false;
                }
            });
        }

        #endregion

        /// <summary>
        /// Counts the HTTP requests on their way (from .NET's HttpClient diagnostics events).
        /// </summary>
        private sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            private int _inFlight;

            public int InFlight => Volatile.Read(ref _inFlight);

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(this);
                }
            }

            public void OnNext(KeyValuePair<string, object> value)
            {
                if (value.Key == "System.Net.Http.HttpRequestOut.Start")
                {
                    Interlocked.Increment(ref _inFlight);
                }
                else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
                {
                    Interlocked.Decrement(ref _inFlight);
                }
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }
    }
}
