/*
 * Reads and writes string settings in an INI file next to the executable, and filters log messages
 * by per-area priorities taken from that file. Each get or set parses the whole file again, and
 * each set rewrites it. LogMessage reads the Debug/Logging setting once, on its first call, and
 * keeps the parsed priorities in static state for the rest of the process, so later edits to the
 * file do not change filtering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lorsalia.CloudConnect.Utilities;
using Lorsalia.Utilities.Generic;
using IniParser;
namespace Lorsalia.MegaConnect.RemoteAgentServiceNRA
{
    internal static class ConfigurationCapabilities
    {
        /// <summary>
        /// Order matters: LogMessage compares the numeric position of a level (Always 0 through
        /// Debug 5) with an area's configured priority.
        /// </summary>
        public enum LogLevels { Always, Error, Warning, Info, Verbose, Debug };
        public static readonly string XRDPDebug = "XRDPDebug";
        public static readonly string TerminalServerDebug = "TerminalServerDebug";
        /// <summary>
        /// Resolved against the application base directory, not the current working directory.
        /// </summary>
        static string configFile = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lorsalia-connect-remote-agent.ini"));
        /// <summary>
        /// Maps an area name to the highest LogLevels value written for it; filled once from the
        /// config.
        /// </summary>
        static Dictionary<string, int> loggingPriorities = new Dictionary<string, int>();
        static bool loggingInitialized = false;
        static public string GetConfigValueString(string section, string key)
        {
            // A missing file yields null rather than an error; otherwise the file is parsed fresh
            // on every call.
            if (File.Exists(configFile))
            {
                var parser = new FileIniDataParser();
                return parser.ReadFile(configFile)[section][key];
            }
            else
            {
                return null;
            }
        }

        static public void SetConfigValueString(string section, string key, string value)
        {
            var parser = new FileIniDataParser();
            var data = File.Exists(configFile) ? parser.ReadFile(configFile) : new IniParser.Model.IniData();
            // Ensures the section exists before the key is assigned; the whole data set is then
            // written back to the file.
            data.Sections.AddSection(section);
            data[section][key] = value;
            parser.WriteFile(configFile, data);
        }


        static public void LogMessage(string logArea, LogLevels level, string message)
        {

            if (!loggingInitialized)
            {
                var loggingLevel = GetConfigValueString("Debug", "Logging");
                CriticalMessageLog.ProcessLog(CloudConnectDefaultSettings.CLOUD_CONNECT_LOG_DIR, "Logging level set at:" + loggingLevel);
                if (!loggingLevel.IsNullOrEmpty())
                {
                    // The setting is space-separated area:priority pairs, e.g. "XRDPDebug:3
                    // TerminalServerDebug:5". A pair without a colon or with a non-integer
                    // priority is skipped, and a repeated area keeps the last value.
                    var parts = loggingLevel.Split(' ');
                    foreach (var part in parts)
                    {
                        var areaAndPriority = part.Split(':');
                        int priority;
                        if (areaAndPriority.Length > 1 && Int32.TryParse(areaAndPriority[1], out priority))
                        {
                            loggingPriorities[areaAndPriority[0]] = priority;
                        }
                    }
                }
                loggingInitialized = true;
            }

            int logPriority = 0;
            // Always skips the lookup, so logPriority stays 0 and 0 <= 0 logs it; any other level
            // needs a configured area. With XRDPDebug:3, Info (3) is written and Verbose (4) is
            // not.
            if (level == LogLevels.Always || loggingPriorities.TryGetValue(logArea, out logPriority))
            {
                if ((int)level <= logPriority)
                {
                    CriticalMessageLog.ProcessLog(CloudConnectDefaultSettings.CLOUD_CONNECT_LOG_DIR, message);
                }
            }
        }
    }
}
