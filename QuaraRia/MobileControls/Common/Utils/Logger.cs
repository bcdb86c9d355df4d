using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace MobileControls.Common.Utils
{
    /// <summary>
    /// Writes the app's events and exceptions to standard error (the screen is printed on standard output),
    /// tagged with the site and zone the user has selected.
    /// </summary>
    public static class Logger
    {
        #region Properties

        /// <summary>The site the user is looking at, added to every entry.</summary>
        public static string CurrentSelectedSiteId { get; set; }

        /// <summary>The zone the user is looking at, added to every entry.</summary>
        public static string CurrentSelectedZoneId { get; set; }

        #endregion

        #region Methods

        /// <summary>Logs an event; usable as <c>Logger.LogEvent(...)</c> or <c>"...".LogEvent()</c>.</summary>
        public static void LogEvent(this string message, string methodName = "", string className = "", string extra = "",
            [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            Write("EVENT", message, methodName, className, extra, filePath, lineNumber);
        }

        /// <summary>Logs an exception; usable as <c>Logger.LogException(ex, ...)</c> or <c>ex.LogException(...)</c>.</summary>
        public static void LogException(this Exception ex, string methodName = "", string className = "", string extra = "",
            [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            // A null exception logs an entry with an empty message instead of throwing.
            Write("EXCEPTION", ex?.ToString(), methodName, className, extra, filePath, lineNumber);
        }

        /// <summary>Logs an exception raised in <paramref name="source"/>, named by its type.</summary>
        public static void LogException(this Exception ex, object source, string extra = "", [CallerMemberName] string methodName = "",
            [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            // A string second argument binds to the methodName overload above, so this one is
            // chosen only for a source that is not a string.
            LogException(ex, methodName, source?.GetType().Name ?? "", extra, filePath, lineNumber);
        }

        private static void Write(string kind, string message, string methodName, string className, string extra, string filePath, int lineNumber)
        {
            // Example: "[EVENT] ZoneService.Save (ZoneService.cs:42) site=s1 zone=z1: Saved".
            // Path.GetFileName keeps only the name from the full path the compiler fills in.
            // TrimEnd drops the space left over when extra is empty.
            Console.Error.WriteLine($"[{kind}] {className}.{methodName} ({Path.GetFileName(filePath)}:{lineNumber}) site={CurrentSelectedSiteId} zone={CurrentSelectedZoneId}: {message} {extra}".TrimEnd());
        }

        #endregion
    }
}
