// Stand-in for the product's other programs that the Web API reaches over HTTP (the Logging Service,
// the Monitoring Service, the Log API, monitor agents and other instances), which can't be had here.
// One HttpListener on 127.0.0.1 serves them under /<Program>/ (e.g. /LoggingService/IsAlive,
// /MonitorAgent/<name>/Configuration) and answers from what it is sent.
using System;
using System.Threading;

namespace Gallerel.Stubs.ProductServices
{
    public static class Program
    {
        /// <summary>
        /// Serves on the port of the first argument (8095 when none) until stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8095;

            using (ProductServicesHost.Start(port))
            {
                Console.WriteLine($"Product services stand-in on http://127.0.0.1:{port}/");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
