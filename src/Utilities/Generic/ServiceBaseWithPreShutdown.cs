using System;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// Base class of the agent's service: the start, stop and shutdown hooks that the service overrides.
    /// It is not a System.ServiceProcess.ServiceBase, whose constructor refuses to run on Linux.
    /// </summary>
    public class ServiceBaseWithPreShutdown : IDisposable
    {
        public string ServiceName { get; set; }

        protected virtual void OnStart(string[] args)
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnShutdown()
        {
        }

        public void Stop()
        {
            OnStop();
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
