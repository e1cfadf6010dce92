/*
 * Probes a host's access server in stages and returns whatever it learned. The result starts as
 * NotInstalled with every default port configured and none working; each stage that passes moves
 * the state on: service found, service running, then at least one port that accepts a TCP
 * connection. Every early return hands back the info as far as it got.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.ServiceProcess;
using Lorsalia.MegaConnect.Runtime.XapApi;
using Lorsalia.Utilities.Generic;

namespace Lorsalia.RemoteAgent
{
    /// <summary>
    /// Reads the state of the access server on a host: its Windows service and which of its ports answer.
    /// </summary>
    public static class AccessServerUtils
    {
        public const string AccessServerServiceName = "LorsaliaConnectAccessServer";

        public static AccessServerInfo GetAccessServerInfo(string host)
        {
            var info = new AccessServerInfo
            {
                Hostname = host,
                IsLocal = NetworkUtilities2.IsLocalHost(host),
                Is64bitOS = Environment.Is64BitOperatingSystem,
                ServiceName = AccessServerServiceName,
                AccessServerInfoState = AccessServerInfoState.NotInstalled,
                ConfiguredPorts = Enum.GetValues(typeof(AccessServerInfo.DefaultPorts)).Cast<int>().Select(p => (ushort)p).ToArray(),
                WorkingPorts = new ushort[0]
            };
            // Off Windows no service is queried, so the state stays NotInstalled.
            if (!OperatingSystemVersionExtensions.IsWindows())
            {
                return info;
            }
            try
            {
                // "." names the local machine to ServiceController; any other host is asked
                // through its own service control manager.
                using (var sc = new ServiceController(AccessServerServiceName, NetworkUtilities2.IsLocalHost(host) ? "." : host))
                {
                    info.ServiceControllerStatus = sc.Status;
                }
            }
            catch (InvalidOperationException)
            {
                // Reading Status fails this way when the service does not exist or cannot be
                // reached, which is reported as NotInstalled.
                return info;
            }
            if (info.ServiceControllerStatus != ServiceControllerStatus.Running)
            {
                info.AccessServerInfoState = AccessServerInfoState.NotRunning;
                return info;
            }
            // Ports are probed one after another, each for up to two seconds, so n silent ports
            // can take about 2n seconds.
            info.WorkingPorts = info.ConfiguredPorts.Where(port => PortAnswers(host, port)).ToArray();
            info.AccessServerInfoState = info.WorkingPorts.Length > 0 ? AccessServerInfoState.OK : AccessServerInfoState.NotResponding;
            return info;
        }

        private static bool PortAnswers(string host, ushort port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    // Wait returns false on a timeout; disposing the client then abandons the
                    // pending connect.
                    return client.ConnectAsync(host, port).Wait(TimeSpan.FromSeconds(2)) && client.Connected;
                }
            }
            catch (Exception ex)
            {
                // A refused, faulted or unresolved connection is written to debug output and
                // counts as a port that does not answer.
                DebuggingNoTranslate.OutputDebugString("Access server port {0}:{1}: {2}", host, port, ex.Message);
                return false;
            }
        }
    }
}
