/*
 * Console entry point for the remote agent. It optionally pauses for a keypress when
 * General/DebugAtStart is "1", installs unhandled-exception logging and logs the entry assembly
 * version, then dispatches on the first command-line argument. /run hands all arguments to the
 * shared service instance's console start, and /stop calls the service's static StopNow. /version
 * and /systeminfo print to the console, while /?, /help or any unknown option run the console
 * start with just "/?". With no arguments, Main returns after logging.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.ServiceProcess;
using Lorsalia.CloudConnect.Utilities;
using Lorsalia.Utilities.Generic;
namespace Lorsalia.MegaConnect.RemoteAgentServiceNRA
{
    static class Program
    {
        /// <summary>
        /// Shared by RunAsConsole and StartService; created by the static field initializer.
        /// </summary>
        public readonly static Lorsalia.CloudConnect.RemoteAgentNRA.LorsaliaCloudConnectRemoteAgentServiceNRA sm_ServiceInstance = new Lorsalia.CloudConnect.RemoteAgentNRA.LorsaliaCloudConnectRemoteAgentServiceNRA();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // The ?? "" covers a missing config file, for which GetConfigValueString returns null.
            // The pause happens before any logging.
            if ((ConfigurationCapabilities.GetConfigValueString("General", "DebugAtStart") ?? "").Equals("1"))
            {
                Console.WriteLine("Waiting for keypress");
                Console.ReadKey();
                Console.WriteLine("Continuing");
            }
            CriticalMessageLog.LogUnhandledException(CloudConnectDefaultSettings.CLOUD_CONNECT_LOG_DIR);

            CriticalMessageLog.ProcessLog(CloudConnectDefaultSettings.CLOUD_CONNECT_LOG_DIR,
                $"Starting Remote Agent Version: {Assembly.GetEntryAssembly().GetName().Version} ");

            DebuggingNoTranslate.OutputDebugString("With args:" + string.Join(" ", args));

            // Only args[0] is examined, and a null or empty array skips all dispatch. Option
            // matching ignores case.
            if (args?.Length > 0)
            {

                if (args[0].Equals("/run", StringComparison.OrdinalIgnoreCase))
                {

                    RunAsConsole(args);
                    return;
                }

                if (args[0].Equals("/stop", StringComparison.OrdinalIgnoreCase))
                {

                    StopService();
                    return;
                }

                if (args[0].Equals("/version", StringComparison.OrdinalIgnoreCase))
                {

                    Console.WriteLine("Remote Agent Version: " + (Assembly.GetEntryAssembly().GetName().Version?.ToString()));
                    return;
                }
                // "/?" is compared case-sensitively with the invariant culture, which makes no
                // difference for these characters; "/help" ignores case.
                if (String.Compare(args[0], "/?", false, CultureInfo.InvariantCulture) == 0 ||
                        String.Compare(args[0], "/help", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    RunAsConsole(new string[] { "/?" });
                    return;
                }
                if (String.Compare(args[0], "/systeminfo", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Builds the system information and prints its XML form as text.
                    Console.WriteLine(SystemInformationClassFactory.GetSystemInformation(null, null, null, null
                         , SystemInfoItem.Default, SystemInfoItem.None, SystemInfoOption.None, true).ToXml().ToString());
                    return;
                }

                // An unrecognized option prints a message and then falls through to the same help
                // output as /?.
                Console.WriteLine("Unknown option: " + args[0]);
                RunAsConsole(new string[] { "/?" });
            }
        }

        static private void RunAsConsole(string[] args)
        {
            sm_ServiceInstance.OnStartAsConsole(args);
        }

        private static void RunAsService()
        {
        }



        private static void StartService()
        {
            // The controller is looked up by the shared instance's ServiceName and disposed when
            // the block ends.
            using (ServiceController sc = new ServiceController(sm_ServiceInstance.ServiceName))
            {
                try
                {
                    sc.Start();
                    // Waits at most 5000 ms for Running. A start failure or a timeout lands in the
                    // catch below.
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(5000));
                    return;
                }
                catch (Exception ex)
                {

                    // Errors are only logged; the caller gets no indication that the start failed.
                    Lorsalia.CloudConnect.RemoteAgentNRA.LorsaliaCloudConnectRemoteAgentServiceNRA.LogMessage(ex.Message);

                    return;
                }
            }
        }

        private static void StopService()
        {
            Lorsalia.CloudConnect.RemoteAgentNRA.LorsaliaCloudConnectRemoteAgentServiceNRA.StopNow();
        }

        private static void RestartService()
        {
            // Stops first, then starts; no wait for the stopped state is made between the two
            // calls.
            StopService();
            StartService();
        }

        private static void InstallService()
        {
            throw new NotImplementedException("InstallService");
        }

        private static void UninstallService()
        {
            throw new NotImplementedException("UnInstallService");
        }
    }
}
