/*
 * Serializable description of an access server's state: host, OS and service bitness, service
 * status and name, configured versus working ports, a list of error texts, and a sorted string
 * map. Nullable members let a value stay unknown instead of reading as false or zero. DummyInfo
 * builds fixed sample instances for either the available or the error case, and AddError appends
 * to Errors, creating the list on first use.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using Lorsalia.Utilities.Generic;
namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [Serializable, RequiresBackwardCompatibility(true)]
    [CppJsonQt]
    public class AccessServerInfo
    {
        public enum DefaultPorts { First = 8080, Second = 3399 }
        public static AccessServerInfo DummyInfo(bool isAvailable)
        {
            // The available sample reports a running service whose configured and working ports
            // are identical. The unavailable one sets only the Error state and an empty error
            // list.
            if (isAvailable)
            {
                return new AccessServerInfo
                {
                    IsLocal = true,
                    Is64bitOS = false,
                    AccessServerInfoState = AccessServerInfoState.OK,
                    ServiceControllerStatus = System.ServiceProcess.ServiceControllerStatus.Running,
                    ServiceName = "Kishkush Be Labush",
                    ConfiguredPorts = new ushort[] { 123, 456 },
                    WorkingPorts = new ushort[] { 123, 456 }

                };
            }
            else
            {
                return new AccessServerInfo
                {
                    AccessServerInfoState = AccessServerInfoState.Error,
                    Errors = new List<string>()
                };
            }
        }

        public string Hostname { get; set; }
        public bool? IsLocal { get; set; }
        public bool? Is64bitOS { set; get; }
        public AccessServerInfoState AccessServerInfoState { get; set; }
        public List<string> Errors { get; set; }
        public void AddError(string text)
        {
            // Null or empty text fails the assertion.
            DebuggingNoTranslate.AlwaysAssert(!string.IsNullOrEmpty(text));

            // Errors starts out null unless it is set, so the list is created here on first use.
            if (Errors == null)
            {
                Errors = new List<string>();
            }
            Errors.Add(text);

        }
        public ServiceControllerStatus? ServiceControllerStatus { get; set; }
        public bool? Is64bitService { set; get; }
        public string ServiceName { get; set; }
        public ushort[] ConfiguredPorts { get; set; }
        public ushort[] WorkingPorts { get; set; }
        public SortedList<string, string> Current { get; set; }

    }


}
