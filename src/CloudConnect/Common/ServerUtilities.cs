/*
 * Runs a caller-supplied body with retry. MainThreadProcessing writes start and exit markers to
 * the critical log around the run. DoMainThreadProcessing calls the body again and again, logging
 * and reporting each exception and pausing 30 seconds between attempts, until the body returns
 * normally or an abort event is signaled. CreateExceptionEntry turns an exception into a log
 * entry.
 */
using Lorsalia.CloudConnect.Utilities;
using Lorsalia.MegaConnect.Runtime.XapApi;
using Lorsalia.Utilities.Annotations;
using Lorsalia.Utilities.Generic;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Lorsalia.CloudConnect.Common
{
    public class ServerUtilities
    {
        /// <summary>
        /// Calls to this method are removed at compile time unless the symbol named by
        /// ConditionAttribute.HasAssert is defined.
        /// </summary>
        [Conditional(ConditionAttribute.HasAssert)]
        private static void CheckForDuplicates(List<LogMessageInitial> leftoverMessages)
        {
            Dictionary<string, bool> messageIds = new Dictionary<string, bool>();
            foreach (var msg in leftoverMessages)
            {
                // Only the second and later messages with the same EventId are reported; a null
                // EventId makes the dictionary lookup throw ArgumentNullException.
                if (messageIds.ContainsKey(msg.EventId))
                {
                    DebuggingNoTranslate.OutputDebugString("duplicate {0}", msg);
                }
                else
                {
                    messageIds[msg.EventId] = true;
                }
            }
        }

        private static void OnMainProcessingError(Exception ex)
		{
        }

        public delegate void MainProcessingFunction();
        public delegate void OnMainProcessingErrorFunction(Exception ex);

        public static void MainThreadProcessing(string defaultLogModule, MainProcessingFunction mainProcessing, OnMainProcessingErrorFunction onMainProcessingError, System.Threading.EventWaitHandle abortEvent = null)
		{
			// DoMainThreadProcessing already catches exceptions from the body, so this catch only
			// sees failures from the error callback or from logging.
			try
			{

				CriticalMessageLog.ProcessLog(CloudConnectDefaultSettings.CLOUD_CONNECT_LOG_DIR, "***** Starting MainThreadProcessing *****");
				DoMainThreadProcessing(defaultLogModule, mainProcessing, onMainProcessingError, abortEvent);
			}
			catch (Exception ex)
			{
				CriticalMessageLog.ProcessLog(CloudConnectDefaultSettings.CLOUD_CONNECT_LOG_DIR, "Exit MainThreadProcessing with Exception", ex);
			}
			finally
			{
				CriticalMessageLog.ProcessLog(CloudConnectDefaultSettings.CLOUD_CONNECT_LOG_DIR, "***** Exit MainThreadProcessing *****");
			}
		}

        private static void DoMainThreadProcessing(string defaultLogModule, MainProcessingFunction mainProcessing, OnMainProcessingErrorFunction onMainProcessingError, System.Threading.EventWaitHandle abortEvent = null)
        {
            DateTime logCriticalLogTime = DateTime.MinValue;
            while (true)
            {
                try
                {
                    DebuggingNoTranslate.OutputDebugString("NRA Start main processing");
                    mainProcessing();
                    break;
                }
                catch (Exception ex)
                {
                    // Limits critical-log writes to one per minute, and the first failure always
                    // logs because the start time is DateTime.MinValue. If the body fails every 30
                    // seconds, about every other failure reaches the critical log, while each one
                    // still goes to debug output and the callback.
                    if (DateTime.UtcNow > logCriticalLogTime + TimeSpan.FromMinutes(1))
                    {
                        CriticalMessageLog.ProcessLog(CloudConnectDefaultSettings.CLOUD_CONNECT_LOG_DIR, "DoMainThreadProcessing exception", ex);
                        logCriticalLogTime = DateTime.UtcNow;
                    }

                    DebuggingNoTranslate.OutputDebugString("NRA exception from main processing: {0}", ex.ToString());
                    if (onMainProcessingError != null)
                    {
                        onMainProcessingError(ex);
                    }
                }
                // Without an abort event the loop ends only when the body returns. With one, a
                // signal during the 30-second wait ends the loop instead of retrying.
                if (abortEvent == null)
                    ThreadUtilities.GuaranteedSleep(TimeSpan.FromSeconds(30));
                else if (abortEvent.WaitOne(TimeSpan.FromSeconds(30)))
                    break;
            }
        }

        public static MessageLogEntry CreateExceptionEntry(PriorityLevel level, Exception exception, string logModuleName, LogMessageContext ctx = null)
        {
            // The entry carries the exception's full type name, its message and its full ToString
            // text with the stack trace; a null exception throws here.
            return MessageLogEntry.Create(GenericMessageDescriptors.GenericException,
                exception.GetType().FullName, exception.Message, exception.ToString(), level,
                logModuleName, ctx);
        }
	}
}
