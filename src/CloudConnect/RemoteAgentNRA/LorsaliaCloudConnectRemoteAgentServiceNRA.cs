/*
 * Runs the remote agent inside a service or a console process. OnStart stores a copy of the
 * arguments and starts a background main thread. That thread creates a CCagentNRA and parses the
 * arguments; unless only configuration is asked for, it opens the shutdown pipe and runs the
 * agent. It always disposes the agent and clears RemoteAgent at the end. Stopping, whether from
 * OnStop, OnShutdown or Dispose, marks the stop as requested, signals the agent's
 * ShutdownComponentEvent and waits up to 10 seconds for that thread.
 */
using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Threading;
using Lorsalia.CloudConnect.Utilities;
using Lorsalia.MegaConnect.RemoteAgentServiceNRA;
using Lorsalia.Utilities.Generic;
using RemoteAgentCoreNRA;

namespace Lorsalia.CloudConnect.RemoteAgentNRA
{
    public class LorsaliaCloudConnectRemoteAgentServiceNRA : ServiceBaseWithPreShutdown
    {
        private IContainer components;

        public LorsaliaCloudConnectRemoteAgentServiceNRA()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Designer components are released only when disposing, but the main thread is stopped
        /// either way, and any exception from that is swallowed so base disposal still runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            try
            {
                StopBackgroundThreads();
            }
            catch { }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ServiceName = "LorsaliaConnectRemoteAgentT2Service";
        }

        /// <summary>
        /// Cleared by StopBackgroundThreads before the join, so a repeated stop request finds null
        /// and returns at once.
        /// </summary>
        Thread m_MainThread;
        /// <summary>
        /// Lets DoThreadMain tell a requested stop apart from the agent ending on its own.
        /// </summary>
        bool m_ServiceStopRequested;
        bool m_AsService = true;
        string[] m_Args;

        protected override void OnStart(string[] args)
        {
            AppContext.SetSwitch("System.Net.Http.UseSocketsHttpHandler", false);
            if (OperatingSystemVersionExtensions.IsLinux())
            {
                string sCatchSignals = ConfigurationCapabilities.GetConfigValueString("General", "CatchSignals");
                // Signals are caught unless CatchSignals is exactly "0"; an empty or missing
                // value, "1" or "false" all enable it.
                if (StringUtilities.IsNullOrEmpty(sCatchSignals) || !sCatchSignals.Equals("0", StringComparison.InvariantCulture))
                {
                    int iError = SignalHandling.ListenToSignal();
                    if (iError != 0)
                    {
                        DebuggingNoTranslate.OutputDebugString("ListenToSignal failed: {0}", iError);
                    }
                }
            }
            m_Args = new string[args.Length];
            args.CopyTo(m_Args, 0);

            m_MainThread = new Thread(ThreadMain)
            {
                Name = "LorsaliaCloudConnectRemoteAgentServiceNRA-MainThread",
                IsBackground = true
            };
            m_MainThread.Start();
        }

        /// <summary>
        /// Clears service mode, starts, then blocks until the main thread ends; any exception goes
        /// to the critical log instead of the caller.
        /// </summary>
        public void OnStartAsConsole(string[] args)
        {
            try
            {
                m_AsService = false;
                OnStart(args);
                m_MainThread.Join();
            }
            catch (Exception ex)
            {
                CriticalMessageLog.ProcessLog(CloudConnectDefaultSettings.CLOUD_CONNECT_LOG_DIR, ex.ToString());
            }

        }

        public void StartForInProcessTest(string[] args)
        {
            m_AsService = false;
            OnStart(args);
        }


        void StopBackgroundThreads()
        {
            if (m_MainThread != null)
            {
                m_ServiceStopRequested = true;
                Thread tempMainThread = m_MainThread;
                m_MainThread = null;

                LogMessage("Requesting main thread to stop");

                // Read once into a local because the main thread sets RemoteAgent to null as it
                // finishes.
                var agent = RemoteAgent;
                if (agent != null)
                {
                    agent.ShutdownComponentEvent.Set();
                }

                // On timeout the thread keeps running; only the false result is logged.
                bool joined = tempMainThread.Join(10000);
                LogMessage($"Main thread stopped = {joined}");
            }
        }

        protected override void OnStop()
        {
            StopBackgroundThreads();
        }

        protected override void OnShutdown()
        {
            OnStop();
        }

        /// <summary>
        /// Connects a client to the agent's shutdown pipe on the local machine with a 2000 ms
        /// timeout and closes it at once; connect failures are ignored.
        /// </summary>
        public static void StopNow()
        {
            using (System.IO.Pipes.NamedPipeClientStream pipeClient =
                new System.IO.Pipes.NamedPipeClientStream(
                ".", CCagentNRA.LorsaliaShutdownComponentPipeName, System.IO.Pipes.PipeDirection.InOut))
            {
                try
                {
                    pipeClient.Connect(2000);
                }
                catch { }
            }
        }

        internal static void LogMessage(string fmt, params object[] args)
        {
            DebuggingNoTranslate.OutputDebugString(fmt, args);
        }
        internal void DebugMessage(string fmt, params object[] args)
        { 
            RemoteAgent?.VerboseDebugMessage(fmt, args);
        }

        void Usage(string msg)
        {
            Console.WriteLine("RemoteAgent");
            Console.WriteLine(msg);
        }

        public CCagentNRA RemoteAgent { get; set; }

        void ThreadMain()
        {
            try
            {
                DoThreadMain();
            }
            catch (Exception ex)
            {
                CriticalMessageLog.ProcessLog(CloudConnectDefaultSettings.CLOUD_CONNECT_LOG_DIR, ex.ToString());
            }
        }

        void DoThreadMain()
        {
            try
            {
                RemoteAgent = new CCagentNRA();
                RemoteAgent.RegisterOnly = false;
                // In service mode a failed parse is ignored and the agent runs anyway; in console
                // or test mode usage is printed and the thread ends.
                bool parseResult = RemoteAgent.ParseCommandLine(m_Args);
                if (!m_AsService && !parseResult)
                {
                    Usage(RemoteAgent.Usage());
                    return;
                }
                if (!RemoteAgent.ConfigOnly)
                {
                    RemoteAgent.InitShutdownPipe();
                    RemoteAgent.RunAgent();

                    // If the agent ended with no stop requested, the service calls Stop on a
                    // separate background thread, so this thread can go on to the finally block
                    // and end.
                    if (m_AsService && !m_ServiceStopRequested)
                    {
                        new Thread(() => Stop()) { Name = "RemoteAgentService-ThreadMain", IsBackground = true }.Start();
                    }

                }
                else
                {
                    LogMessage("RemoteAgentNRA: Configured");
                }
            }
            finally
            {
                // Runs on every exit path, including the usage return and the ConfigOnly branch,
                // so RemoteAgent is null once the thread ends.
                RemoteAgent?.Dispose();
                RemoteAgent = null;
            }
        }
    }
}
