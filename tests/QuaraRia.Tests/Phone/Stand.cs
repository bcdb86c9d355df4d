using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace QuaraRia.Tests.Phone
{
    /// <summary>
    /// The server stand-in (cloud API and sign-in), started fresh for one test with its own in-memory state;
    /// settings may be overridden as environment variables (e.g. B2C__RefreshTokenLifetimeSeconds=0).
    /// </summary>
    public sealed class ApiServer : IDisposable
    {
        private readonly Process _process;

        public ApiServer(params (string Name, string Value)[] settings)
        {
            // This path expects the server already built as Debug for net10.0.
            var start = new ProcessStartInfo("dotnet", Quote(Path.Combine(Root.Path, "stubs/ApiServer/bin/Debug/net10.0/ApiServer.dll")))
            {
                WorkingDirectory = Path.Combine(Root.Path, "stubs/ApiServer"),
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var (name, value) in settings)
            {
                // These values override the server's own settings through its environment.
                start.Environment[name] = value;
            }
            _process = Process.Start(start);
            // Both redirected streams are read and dropped, so the server never blocks on a full
            // pipe.
            _process.OutputDataReceived += (s, e) => { };
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            using (var client = new HttpClient())
            {
                // The loop polls up to 200 times, 50 ms apart (about 10 s). It stops early if the
                // server has exited, and then the exception escapes.
                for (var tries = 0; ; tries++)
                {
                    try
                    {
                        // Any HTTP answer, error statuses included, means the server is listening.
                        // Only failing to connect throws.
                        client.GetAsync("http://127.0.0.1:5080/").Wait();
                        return;
                    }
                    catch (AggregateException) when (tries < 200 && !_process.HasExited)
                    {
                        Thread.Sleep(50);
                    }
                }
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
            }
            _process.WaitForExit();
            _process.Dispose();
        }

        /// <summary>
        /// The quotes keep a path containing spaces as one argument.
        /// </summary>
        internal static string Quote(string path) => "\"" + path + "\"";
    }

    /// <summary>
    /// The phone with the app, as the README's start runs it: the example host in a process of its own, fed with
    /// screen lines (tap, type, back, wait, show); each answer is what the phone printed for that line, ending with the
    /// screen. The app-data folder stays with the session, so Restart keeps what the app stored.
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
        private readonly StringBuilder _log = new StringBuilder();
        private readonly string _signInEmail;
        private Process _process;

        /// <summary>
        /// A phone whose user signs in as the world's user, or as the world's other user with the given email.
        /// </summary>
        public PhoneSession(string signInEmail = null)
        {
            _signInEmail = signInEmail;
            // Each session gets its own app-data folder. It outlives Restart and is deleted on
            // Dispose.
            AppData = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "quararia-" + Guid.NewGuid().ToString("N"))).FullName;
            Start();
        }

        public string AppData { get; }

        /// <summary>
        /// What the phone printed for the last line, ending with the screen.
        /// </summary>
        public string Screen { get; private set; }

        /// <summary>
        /// Everything printed so far, for a failing test's message.
        /// </summary>
        public string Log => _log.ToString();

        public string Send(string line)
        {
            // Each line sent produces exactly one screen, and ReadScreen blocks until that screen
            // has been printed.
            _process.StandardInput.WriteLine(line);
            return Screen = ReadScreen();
        }

        /// <summary>
        /// Signs the world's user in from the sign-in page: the country the picker offers, the terms accepted; returns
        /// the screen after it (the Sites tab).
        /// </summary>
        public string SignIn()
        {
            Send("tap Sign in");
            Send("tap OK");
            return Send("tap I agree");
        }

        /// <summary>
        /// Closes the app (end of input) and starts it again on the same phone.
        /// </summary>
        public string Restart()
        {
            Stop();
            Start();
            return Screen;
        }

        public void Dispose()
        {
            Stop();
            try
            {
                Directory.Delete(AppData, true);
            }
            catch (IOException)
            {
            }
        }

        private void Start()
        {
            var start = new ProcessStartInfo("dotnet", ApiServer.Quote(Path.Combine(Root.Path, "example/bin/Debug/net10.0/QuaraRia.Example.dll")))
            {
                WorkingDirectory = Root.Path,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Environment["QUARARIA_APPDATA"] = AppData;
            // XDG_DATA_HOME points at the same folder, so data stored under the platform's data
            // folder also stays with the session.
            start.Environment["XDG_DATA_HOME"] = AppData;
            if (_signInEmail != null)
            {
                start.Environment["QUARARIA_SIGNIN_EMAIL"] = _signInEmail;
            }
            // stubs/browser comes first on PATH, so the app's browser launches run the stub.
            start.Environment["PATH"] = Path.Combine(Root.Path, "stubs/browser") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            _process = Process.Start(start);
            // When output ends, Data is null. ReadScreen takes that to mean the phone has stopped.
            _process.OutputDataReceived += (s, e) => _lines.Add(e.Data);
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // The session is ready only once the first screen has been printed.
            Screen = ReadScreen();
        }

        private void Stop()
        {
            if (_process == null)
            {
                return;
            }
            // Closing input tells the app to end. It gets 20 s before it is killed.
            _process.StandardInput.Close();
            if (!_process.WaitForExit(20000))
            {
                _process.Kill();
            }
            _process.WaitForExit();
            _process.Dispose();
            _process = null;
            // Leftover lines are drained, so the next start's first screen is not mixed with the
            // old process's output.
            while (_lines.TryTake(out _))
            {
            }
        }

        /// <summary>
        /// Reads up to the end of the next screen: its first line is "page: ..." or "popup: ...", an empty line ends it.
        /// </summary>
        private string ReadScreen()
        {
            var answer = new List<string>();
            var inScreen = false;
            while (true)
            {
                // After 90 s without a line, or at the end of output, the call fails with
                // everything printed so far.
                if (!_lines.TryTake(out var line, TimeSpan.FromSeconds(90)) || line == null)
                {
                    throw new InvalidOperationException("The phone stopped answering:\n" + Log + string.Join("\n", answer));
                }
                _log.AppendLine(line);
                // An empty line ends the answer only after the screen has begun. Lines printed
                // earlier, such as notifications or toasts, stay in the answer.
                if (inScreen && line.Length == 0)
                {
                    return string.Join("\n", answer);
                }
                answer.Add(line);
                inScreen |= line.StartsWith("page: ") || line.StartsWith("popup: ");
            }
        }
    }

    /// <summary>
    /// The project's root folder (the one holding QuaraRia.sln).
    /// </summary>
    internal static class Root
    {
        /// <summary>
        /// The root is searched once, on first use of Root.
        /// </summary>
        public static readonly string Path = Find();

        private static string Find()
        {
            // The search walks up from the test binaries' folder until it finds QuaraRia.sln.
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(System.IO.Path.Combine(dir.FullName, "QuaraRia.sln")))
                {
                    return dir.FullName;
                }
            }
            throw new DirectoryNotFoundException("QuaraRia.sln");
        }
    }
}
