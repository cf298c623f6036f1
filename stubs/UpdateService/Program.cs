// A stand-in for the real update service, which can't be had here. It serves the update pipe
// with state kept in memory: it reads each product's update file, copies module files to
// download and install them, and prints the update view on its console.
using System;
using System.Threading;

namespace StandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var settings = Settings.Parse(args);
            new UpdateService(settings, Console.Out).Start();
            Console.WriteLine("Update service stand-in listening on pipe " + settings.PipeName);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
