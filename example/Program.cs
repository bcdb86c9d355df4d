using System;

namespace QuaraRia.Example
{
    /// <summary>
    /// Starts the app as the phone's launcher would and reads the user's actions from standard input, one a line,
    /// until quit or the end of input.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            var host = new Host(Console.Out);
            host.Start();
            string line;
            while (!host.Stopped && (line = Console.ReadLine()) != null)
            {
                host.Send(line);
            }
            return host.Crashed ? 1 : 0;
        }
    }
}
