/*
 * Fixed log module name strings. As const fields, their text is copied into every assembly that
 * uses them, so a changed value reaches callers only when those callers are rebuilt.
 */
namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    public static class LogModuleNames
    {
        public const string EndUserLogModule = "End User Mgmt";
        public const string SecurityLogModule = "Security Mgmt";
        public const string RemoteHostLogModule = "Remote Host Mgmt";
        public const string AdminLogModule = "Admininstration Mgmt";
        public const string RuntimeLogModule = "Runtime Mgmt";
        public const string HostGroupModule = "Host Group Mgmt";
        public const string AuthenticationLogModule = "Authentication Mgmt";
        public const string LoggingLogModule = "Logging Mgmt";
        /// <summary>
        /// The value does not echo the field name: EsgServerLogModule reads "Token Mgmt" and
        /// StandaloneServerLogModule reads "Service Mgmt".
        /// </summary>
        public const string EsgServerLogModule = "Token Mgmt";
        public const string StandaloneServerLogModule = "Service Mgmt";
        public const string EsgClientLogModule = "ESG Service";
        public const string EndUserWebServiceModule = "End User Web Service";
        public const string AdminWebServiceModule = "Admin Web Service";
        public const string RemoteAgentLogModule = "Remote Agent Service";
        public const string CloudConnectBLServiceModule = "Business Logic Service";
        public const string TestingLogModule = "Testing";
        public const string RemoteAgentWebServiceModule = "Remote Agent Web Service";
    }
}
