/*
 * Stand-in for the management web service of the remote agent (see ManagementServerStub). Usage:
 *   ManagementServer [address] [port]      (default 127.0.0.1 8090)
 * It runs until Ctrl+C.
 */
using System;
using System.Threading;

namespace ManagementServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : "127.0.0.1";
            var port = args.Length > 1 ? int.Parse(args[1]) : 8090;
            var prefix = string.Format("http://{0}:{1}/", address, port);

            var server = new ManagementServerStub();
            server.Start(prefix);
            Console.WriteLine("Management server stand-in listening on " + prefix);

            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };
            stopped.WaitOne();
            server.Stop();
        }
    }
}
