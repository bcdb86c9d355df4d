// Stand-in for Xamarin.Essentials.Browser and Email (package not served here): the address the phone would
// open, written to the program's output (Console.Out).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Thrown when the device lacks a feature.
    /// </summary>
    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    /// <summary>
    /// Opens web pages.
    /// </summary>
    public static class Browser
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.Out.WriteLine($"[Browser] {uri}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// A mail to compose.
    /// </summary>
    public class EmailMessage
    {
        public List<string> To { get; set; }
    }

    /// <summary>
    /// Opens the mail app.
    /// </summary>
    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.Out.WriteLine($"[Email] mailto:{string.Join(",", message.To ?? new List<string>())}");
            return Task.CompletedTask;
        }
    }
}
