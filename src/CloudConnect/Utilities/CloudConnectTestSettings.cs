/*
 * Supplies locations and settings for tests. Service URLs and a database name are computed once,
 * when the class is first used. Properties locate built executables by searching from the running
 * assembly's directory, and a translation database is cached. FindFileInDeployment is the shared
 * lookup behind the executable properties. GetTranslationDatabase uses it to fall back to the
 * configuration tool directory when the assembly directory gives no translations.
 */
using Lorsalia.MegaConnect.RemoteAgentServiceNRA;
using Lorsalia.Utilities.Generic;
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;

namespace Lorsalia.CloudConnect.Utilities
{
    public static class CloudConnectTestSettings
    {
        /// <summary>
        /// Comes from the EC_DATABASE_NAME environment variable when it is set, otherwise
        /// "ConnectionBroker". It is read once when the type is initialized, so later changes to
        /// the variable are not seen.
        /// </summary>
        public static readonly String DEFAULT_DATABASE_NAME = EnvironmentVariableUtils.GetEnvDefault("EC_DATABASE_NAME", "ConnectionBroker");
        public static readonly string DEFAULT_URL_FOLDER = "LorsaliaXml";
        public static readonly string CLIENT_WEB_SERVICE_URL = String.Format("https://{0}:8011/{1}", NetworkUtilities.LocalhostDomainQualifiedName(), DEFAULT_URL_FOLDER);
        public static readonly string ADMIN_WEB_SERVICE_URL = String.Format("https://{0}:8022/Admin", NetworkUtilities.LocalhostDomainQualifiedName());
        public static readonly string REMOTE_AGENT_WEB_SERVICE_URL = String.Format("https://{0}:8044/LorsaliaRAWS", NetworkUtilities.LocalhostDomainQualifiedName());
        public static readonly string AdComputerNameAttribute = "ccComputerName";

        private static TranslationDatabase s_Translations;

        public static void VerifyTestSettings()
        {
            // Reading each public static field through reflection requires the static initializers
            // to have run, so a failure while computing a URL or setting shows up in this call.
            foreach (var field in typeof(CloudConnectTestSettings).GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                var value = field.GetValue(null);
            }
        }

        public static String HibernateConfigDeploymentFileLocation
        {
            get
            {
                // Puts the Hibernate configuration file in the same directory as the runtime
                // processing unit deployment XML.
                return Path.Combine(Path.GetDirectoryName(CloudConnectDefaultSettings.RuntimeProcessingUnitDeploymentXml), CloudConnectDefaultSettings.HIBERNATE_CONFIG_FILENAME);
            }
        }

        public static string FindFileInDeployment(string relPath)
        {
            // The configuration is fixed to Release, so ${Config} always becomes "Release". For
            // example, the EsgExe path becomes
            // SecureGateway\Server\bin\x64\Release\LorsaliaSecureGateway.exe before the search.
            string configName = "Release";
            relPath = relPath.Replace("${Config}", configName);
            // Every property getter repeats this search on each access; no result is cached.
            return FileUtilities.FindFileInParent(FileUtilities.CurrentAssemblyDirectory(), relPath, true);
        }

        public static string EsgExe
        {
            get
            {
                return FindFileInDeployment(@"SecureGateway\Server\bin\x64\${Config}\LorsaliaSecureGateway.exe");
            }
        }

        public static string EndUserWebServiceExe
        {
            get
            {
                return FindFileInDeployment(@"MegaConnectWebServiceComponent\ClientWebServiceWindowService\bin\x64\${Config}\ClientWebServiceWindowService.exe");
            }
        }

        public static string BlServiceExe
        {
            get
            {
                return FindFileInDeployment(@"MegaConnectUtilityComponent\CloudConnectService\bin\x64\${Config}\CloudConnectBLService.exe");
            }
        }

        public static string ConfigToolDir
        {
            get
            {
                return FindFileInDeployment(@"InstallationSupport\LorsaliaConnectConfigurationTool\bin\${Config}");
            }
        }

        public static string CcagentExe
        {
            get
            {
                return FindFileInDeployment(@"CCagent\RemoteAgentService_Net4_5\bin\x64\${Config}\RemoteAgentService.exe");
            }
        }

        public static string CcagentExeNRA
        {
            get
            {
                return FindFileInDeployment(@"CCagentNRA\RemoteAgentService_Net4_5\bin\${Config}\RemoteAgentServiceNRA.exe");
            }
        }

        public static string AdminWebServiceExe
        {
            get
            {
                return FindFileInDeployment(@"AdminUiComponent\AdminWebService\bin\x64\${Config}\AdminWebService.exe");
            }
        }

        public static string RemoteAgentWebServiceExe
        {
            get
            {
                return FindFileInDeployment(@"CcAgentNRA\RemoteAgentWebService\bin\x64\${Config}\RemoteAgentWebService.exe");
            }
        }

        public static string HostSimulator
        {
            get
            {
                return FindFileInDeployment(@"MegaConnectSimulationComponent\HostSimulator\bin\x64\${Config}\HostSimulator.exe");
            }
        }
        public static string ClientSimulator
        {
            get
            {
                return FindFileInDeployment(@"MegaConnectSimulationComponent\ClientSimulator\bin\x64\${Config}\ClientSimulator.exe");
            }
        }

        public static string ConnectCli
        {
            get
            {
                return FindFileInDeployment(@"MegaConnectUtilityComponent\ConnectCLI\bin\x64\${Config}\ConnectCli.exe");
            }
        }

        public static string ConnectionBrokerTool
        {
            get
            {
                return FindFileInDeployment(@"MegaConnectUtilityComponent\ConnectionBrokerTool\bin\x64\${Config}\ConnectionBrokerTool.exe");
            }
        }

        public static TranslationDatabase GetTranslationDatabase(TranslationDatabase tdb = null)
        {
            Exception assemblyDirectoryError = null;
            // A supplied database always replaces the cached one; otherwise a database is loaded
            // only when none is cached yet.
            if (tdb != null)
            {
                s_Translations = tdb;
            }
            else if (s_Translations == null)
            {
                try
                {
                    // A failure here is kept rather than thrown, so that the configuration tool
                    // directory can be tried next.
                    s_Translations = new TranslationDatabase(FileUtilities.CurrentAssemblyDirectory());
                }
                catch (Exception ex)
                {
                    assemblyDirectoryError = ex;
                }
            }

            if (s_Translations == null)
            {
                try
                {
                    // ConfigToolDir is resolved inside this try, so a failed directory lookup is
                    // caught and reported as well.
                    s_Translations = new TranslationDatabase(CloudConnectTestSettings.ConfigToolDir);
                }
                catch (Exception ex)
                {
                    // Carries both failures, with the assembly-directory error first.
                    throw new AggregateException("No translations in the assembly or the configuration tool directory", assemblyDirectoryError, ex);
                }
            }
            return s_Translations;
        }
    }
}
