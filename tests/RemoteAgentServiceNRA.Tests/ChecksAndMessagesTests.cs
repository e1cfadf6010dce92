/*
 * Checks the utility layer the agent uses, with no agent or server running. The tests cover
 * assertion helpers and the exception type each throws, boolean environment variables, and debug
 * output written to the critical log. They also check ValidationResult's error, warning and info
 * flags, CcLogFilter's per-module levels, and JSON round trips of the log and status contract
 * classes. Log checks search the shared critical log for a fresh id, and JSON reads use
 * MissingMemberHandling.Error so that an unknown property fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lorsalia.CloudConnect.Common;
using Lorsalia.CloudConnect.RemoteAgentContract;
using Lorsalia.CloudConnect.Utilities;
using Lorsalia.MegaConnect.Runtime.XapApi;
using Lorsalia.Utilities.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RemoteAgentServiceNRA.Tests
{
    /// <summary>Asserts and debug output, ValidationResult, CcLogFilter, MessageLogEntry and the contract's JSON.</summary>
    public class ChecksAndMessagesTests
    {
        /// <summary>
        /// Each row pairs the exception type expected with an assert that fails. Every message
        /// formats to "x 1", either from "x {0}" with 1 or given literally. AlwaysAssertArgNotNull
        /// fails on null, while AlwaysAssertArgNull fails on the non-null "set".
        /// </summary>
        public static IEnumerable<object[]> FailedAsserts => new[]
        {
            new object[] { typeof(DebuggingNoTranslateAssertionException), (Action)(() => DebuggingNoTranslate.AlwaysAssert(false, "x {0}", 1)) },
            new object[] { typeof(DebuggingNoTranslateAssertionException), (Action)(() => DebuggingNoTranslate.AlwaysAssert(new IOException(), false, "x 1")) },
            new object[] { typeof(ApplicationExceptionNoTranslateNoStack), (Action)(() => DebuggingNoTranslate.AlwaysAssertNoStack(false, "x {0}", 1)) },
            new object[] { typeof(ArgumentException), (Action)(() => DebuggingNoTranslate.AlwaysAssertArg(false, "x {0}", 1)) },
            new object[] { typeof(ArgumentNullException), (Action)(() => DebuggingNoTranslate.AlwaysAssertArgNotNull(null, "x {0}", 1)) },
            new object[] { typeof(ArgumentOutOfRangeException), (Action)(() => DebuggingNoTranslate.AlwaysAssertArgNull("set", "x {0}", 1)) },
            new object[] { typeof(ObjectDisposedException), (Action)(() => DebuggingNoTranslate.AlwaysAssertNotDisposed(false, "x {0}", 1)) },
            new object[] { typeof(DebuggingAssertionException), (Action)(() => Debugging.AlwaysAssert(UtilityError.DidNotCreateDirectory, false, "x 1")) },
            new object[] { typeof(ApplicationExceptionNoStack), (Action)(() => Debugging.AlwaysAssertNoStack(UtilityError.DidNotCreateDirectory, false, "x 1")) },
        };

        [Theory]
        [MemberData(nameof(FailedAsserts))]
        public void FailedAssert_ThrowsItsExceptionTypeWithTheMessage(Type expected, Action failedAssert)
        {
            // Assert.Throws with a Type requires that exact type, not a subclass.
            var ex = Assert.Throws(expected, failedAssert);
            Assert.Contains("x 1", ex.Message);
            // For exceptions that carry a translatable message, its text is the error code's name
            // followed by the message in parentheses.
            if (ex is ISupportsTranslatableMessage translatable)
                Assert.Equal("UtilityError.DidNotCreateDirectory(x 1)", translatable.TranslatableMessage.ToString());
        }

        [Theory]
        [InlineData("TRUE", false, true)]
        [InlineData("0", true, false)]
        [InlineData(null, true, true)]
        public void BooleanEnvironmentVariable_AcceptsTrueFalseOneZero(string value, bool defaultValue, bool expected)
        {
            // "TRUE" gives true despite a false default, "0" gives false, and an unset variable
            // gives the default.
            Environment.SetEnvironmentVariable("LIBTESTS_FLAG", value);
            Assert.Equal(expected, DebuggingNoTranslate.GetEnvironmentVariable("LIBTESTS_FLAG", defaultValue));
            Environment.SetEnvironmentVariable("LIBTESTS_FLAG", "yes");
            // Any other text, such as "yes", fails an assert instead of falling back to the
            // default.
            Assert.Throws<DebuggingNoTranslateAssertionException>(() => DebuggingNoTranslate.GetEnvironmentVariable("LIBTESTS_FLAG", defaultValue));
            // Clears the variable so later tests do not see it.
            Environment.SetEnvironmentVariable("LIBTESTS_FLAG", null);
        }

        [Fact]
        public void DebugOutput_GoesToTheCriticalLogWithItsPrefixOnEveryLine()
        {
            string id = Guid.NewGuid().ToString("N");
            var console = new StringWriter();
            // A false first argument means nothing is written.
            Debugging.DebugMessage(false, "skipped " + id);
            // The prefix is repeated on each line of the message; the inner \n stays as it is and
            // the message ends with Environment.NewLine in the log.
            Debugging.DebugMessagePrefix(true, "pfx: ", "{0}\nsecond\n", id);
            // The writer gets the text without the prefix, while the log line carries it.
            Debugging.DebugMessage(true, console, "to: ", "copy {0}", id);
            // Two placeholders with one argument produce an error line in the log instead of an
            // exception.
            Debugging.DebugMessage("bad {0} {1} " + id, "only one");
            string log = File.ReadAllText(Path.Combine(CloudConnectDefaultSettings.CLOUD_CONNECT_LOG_DIR, CriticalMessageLog.LogFileName));
            Assert.DoesNotContain("skipped " + id, log);
            Assert.Contains("] pfx: " + id + "\npfx: second" + Environment.NewLine, log);
            Assert.Contains("] to: copy " + id + Environment.NewLine, log);
            Assert.Equal("copy " + id + Environment.NewLine, console.ToString());
            Assert.Contains("] ****** ERROR FORMATTING DEBUG MESSAGE: bad {0} {1} " + id, log);
        }

        [Fact]
        public void ValidationResult_TellsErrorsFromWarningsAndInfo()
        {
            // Builds an equal problem on every call; the array comparison further down relies on
            // ProblemMessage comparing by value.
            ProblemMessage Problem(ProblemMessageErrorType type) => new ProblemMessage(
                TranslatableMessage.Create(UtilityError.DirectoryDoesNotExist, "/x"), type, "Path", new SourceInfo("Host", "h1", null));
            var result = new ValidationResult();
            Assert.True(result.HasNoErrorsWarningsInfo);
            result.Messages.Add(Problem(ProblemMessageErrorType.Info));
            // Info alone clears HasNoErrorsWarningsInfo but sets neither the error nor the warning
            // flag.
            Assert.Equal((false, false, false), (result.HasNoErrorsWarningsInfo, result.HasErrorsOrWarning, result.HasWarnings));
            result.Messages.Add(Problem(ProblemMessageErrorType.Warning));
            // A warning sets HasWarnings and HasErrorsOrWarning, while HasErrors stays false.
            Assert.Equal((true, true, false), (result.HasWarnings, result.HasErrorsOrWarning, result.HasErrors));
            result.Messages.Add(Problem(ProblemMessageErrorType.Error));
            Assert.Equal((true, 1), (result.HasErrors, result.ErrorCount));
            // CopyErrorsOnly returns a new result holding only the error and leaves all three
            // messages in the original.
            var errors = result.CopyErrorsOnly();
            Assert.Equal(new[] { Problem(ProblemMessageErrorType.Error) }, errors.Messages);
            Assert.Equal(3, result.Messages.Count);
        }

        /// <summary>
        /// XRDP has its own Error level, so Warning is dropped and Error kept; "Other" has no entry
        /// and uses DefaultLevel Warning, so Info is dropped and Warning kept.
        /// </summary>
        [Theory]
        [InlineData("XRDP", PriorityLevel.Warning, false)]
        [InlineData("XRDP", PriorityLevel.Error, true)]
        [InlineData("Other", PriorityLevel.Info, false)]
        [InlineData("Other", PriorityLevel.Warning, true)]
        public void LogFilter_ModuleLevelElseDefaultLevel(string module, PriorityLevel level, bool logged)
        {
            // As the service sends it and RemoteHostWebClient reads it.
            var filter = "{\"DefaultLevel\":\"Warning\",\"MessageFilter\":{\"XRDP\":\"Error\",\"Agent\":\"Verbose\"}}"
                .DeserializeJson<CcLogFilter>(MissingMemberHandling.Error);
            Assert.Equal(logged, filter.IsLogEventLogged(level, module));
            // A null module raises the default level to Critical and "Agent" becomes Critical too,
            // so afterwards Error is logged only for XRDP, whose level stays at Error.
            filter.AddFilter(PriorityLevel.Critical, null);
            filter.AddFilter(PriorityLevel.Critical, "Agent");
            Assert.Equal(module == "XRDP", filter.IsLogEventLogged(PriorityLevel.Error, module));
        }

        [Fact]
        public void MessageLogEntry_RoundTripsThroughTheLogRequestJson()
        {
            var entry = ServerUtilities.CreateExceptionEntry(PriorityLevel.Error, new InvalidOperationException("boom"), "Agent",
                new LogMessageContext { RemoteHostId = "host-1", TenantId = "tenant-1" });
            string json = new LogMessageMessageLogEntryRequest { Message = entry }.ObjectToJson();
            var back = json.DeserializeJson<LogMessageMessageLogEntryRequest>(MissingMemberHandling.Error).Message;
            // DeepCompare checks every field of the read-back entry against the original.
            Assert.True(entry.DeepCompare(back));
            Assert.Equal(GenericMessageDescriptors.GenericException.Name, back.DescriptorName);
            // The first two arguments are the exception's full type name and its message.
            Assert.Equal(new[] { typeof(InvalidOperationException).FullName, "boom" }, back.Arguments[..2]);
            Assert.Equal(("host-1", "tenant-1", PriorityLevel.Error, "Agent"), (back.RemoteHostId, back.TenantId, back.Priority.Value, back.Module));
            // Renaming TenantId to an unknown property must make deserialisation throw.
            Assert.Throws<JsonSerializationException>(() => json.Replace("\"TenantId\"", "\"Unknown\"").DeserializeJson<LogMessageMessageLogEntryRequest>(MissingMemberHandling.Error));
        }

        [Fact]
        public void ResponseJson_HasStatusAndEnumNamesAndReadsBack()
        {
            var response = new SetRemoteHostStatusResponse();
            response.STATUS.UserActionStatus = ActionState.WARN;
            response.STATUS.MessageTitle = "title";
            response.DATA.RequestType = RemoteHostRequestType.HostSessionOperation;
            response.DATA.RequestObjectString = "<x/>";
            string json;
            // Serialize returns a stream, and its text must equal ToJson.
            using (var reader = new StreamReader(response.Serialize()))
                json = reader.ReadToEnd();
            Assert.Equal(response.ToJson(), json);
            var obj = JObject.Parse(json);
            // Enums are written as names, not numbers.
            Assert.Equal("WARN", (string)obj["STATUS"]["UserActionStatus"]);
            Assert.Equal("HostSessionOperation", (string)obj["DATA"]["RequestType"]);
            // An unset RegisterExpected is written as an explicit null, not left out.
            Assert.Equal(JTokenType.Null, obj["DATA"]["RegisterExpected"].Type);
            var back = json.DeserializeJson<SetRemoteHostStatusResponse>(MissingMemberHandling.Error);
            Assert.Equal((ActionState.WARN, "title", RemoteHostRequestType.HostSessionOperation, "<x/>"),
                (back.STATUS.UserActionStatus, back.STATUS.MessageTitle, back.DATA.RequestType.Value, back.DATA.RequestObjectString));
        }
    }
}
