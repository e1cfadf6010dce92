/*
 * Defines the JSON request and response messages exchanged with remote hosts. The request classes
 * are plain property holders. Each response derives from Response, whose constructor fills STATUS
 * with a default OK Status, and each concrete response's constructor also creates its DATA
 * payload, so a new response serializes with both sections present. Response serializes through
 * one shared settings object built in the static constructor, and Serialize wraps that JSON as a
 * UTF-8 stream for the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using System.Globalization;
using Lorsalia.MegaConnect.Runtime.XapApi;
using Lorsalia.Utilities.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/*
					WARNING

This file is meant to be shared between C# projects and the C++ RemoteAgentContract
project. It contains attributes that translate it into equivalent C++ classes
See full documentation in Lorsalia.Utilities
*/

namespace Lorsalia.CloudConnect.RemoteAgentContract
{
    [CppJsonQt]
    public class Status
    {
        public ActionState UserActionStatus { get; set; }	// Contains enum used by admins and support engineers to know what failed. 
        public int MessageCode { get; set; }				// Contains Error code.
        public string MessageTitle { get; set; }			// info to be displayed to engineers if action required in the form of a popup.
        public string MessageBody { get; set; }		// information to be displayed to admin if actions needs to be taken in the form of a dialog.

        /// <summary>
        /// These defaults describe success: ActionState.OK, code 0 and an empty title and body. A
        /// response only needs to change STATUS when something fails.
        /// </summary>
        public Status()
        {
            this.UserActionStatus = ActionState.OK;
            this.MessageCode = 0;
            this.MessageTitle = String.Empty;
            this.MessageBody = String.Empty;
        }
    }

    [CppJsonQt]
    public abstract class Request
    {
        /// <summary>
        /// Uses Json.NET's default settings rather than the Response settings, so enums here
        /// serialize as numbers and the output is not indented.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    [CppJsonQt]
    public abstract class Response
    {
        /// <summary>
        /// A response with no DATA section, for calls that only report STATUS.
        /// </summary>
        public class EmptyResponse : Response
        {
            public EmptyResponse() { }
        }

        public Status STATUS { get; set; }

        /// <summary>
        /// Shared by every Response subclass and by the static ToJson; it is only written in the
        /// static constructor.
        /// </summary>
        static readonly JsonSerializerSettings sm_SerializerSettings;
        static Response()
        {
            sm_SerializerSettings = new JsonSerializerSettings();
            // Enums are written by name, so ActionState.OK appears as "OK" rather than as its
            // numeric value.
            sm_SerializerSettings.Converters.Add(new StringEnumConverter());
            // Dates are converted to UTC and written in ISO 8601 form, so every timestamp in a
            // response uses the same zone whatever the server's local time is.
            sm_SerializerSettings.Converters.Add(new IsoDateTimeConverter() { DateTimeStyles = DateTimeStyles.AdjustToUniversal });
            sm_SerializerSettings.Formatting = Formatting.Indented;
            // Null properties are written as explicit nulls. Unset optional fields, such as the
            // nullable members of SetRemoteHostStatusResponseResData, therefore still appear in
            // the JSON.
            sm_SerializerSettings.NullValueHandling = NullValueHandling.Include;
            // No $type metadata is emitted, so the JSON does not depend on .NET type names.
            sm_SerializerSettings.TypeNameHandling = TypeNameHandling.None;
            // Applies when deserializing with these settings: an unknown JSON property raises an
            // error instead of being ignored.
            sm_SerializerSettings.MissingMemberHandling = MissingMemberHandling.Error;
            sm_SerializerSettings.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
            sm_SerializerSettings.DateFormatHandling = DateFormatHandling.IsoDateFormat;
        }

        public Response()
        {
            STATUS = new Status();
        }

        /// <summary>
        /// Lets callers serialize any object, not only a Response, with the same enum, date and
        /// null handling.
        /// </summary>
        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj, sm_SerializerSettings);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, sm_SerializerSettings);
        }

        /// <summary>
        /// The returned stream belongs to the caller, who must dispose it.
        /// </summary>
        public Stream Serialize()
        {
            var json = ToJson();

            var buf = Encoding.UTF8.GetBytes(json);
            MemoryStream ms = null;
            try
            {
                ms = new MemoryStream();
                ms.Write(buf, 0, buf.Length);
                // Rewinds the stream so the caller reads the JSON from its first byte; left at the
                // end, a reader would see nothing.
                ms.Position = 0;
                return ms;
            }
            catch
            {
                // The stream is disposed only when writing fails, before the exception is
                // rethrown; on success it is returned open.
                if (ms != null)
                {
                    ms.Dispose();
                }
                throw;
            }
        }
    }

    [CppJsonQt]
    public class RegisterRemoteHostRequest
    {
        public string DisambiguationId { get; set; }
        public String PreviousRemoteHostId { get; set; }
        public SystemInformation SystemInformation { get; set; }
        public RemoteHostInfo RemoteHostInfo { get; set; }
        public AccessServerInfo AccessServerInfo { get; set; }
        public HostType HostType { get; set; }
    }

    [CppJsonQt]
    public class RegisterRemoteHostResponseResData
    {
        public string RemoteHostId { get; set; }
        public string TenantId { get; set; }
    }

    [CppJsonQt]
    public class RegisterRemoteHostResponse : Response
    {
        /// <summary>
        /// Created in the constructor so DATA is never null on a new response; the base constructor
        /// runs first and sets STATUS.
        /// </summary>
        public RegisterRemoteHostResponseResData DATA { get; set; }

        public RegisterRemoteHostResponse() : base()
        {
            DATA = new RegisterRemoteHostResponseResData();
        }
    }

    [CppJsonQt]
    public class GetRemoteHostStatusRequest
    {
        public string RemoteHostId { get; set; }
    }

    [CppJsonQt]
    public class GetRemoteHostStatusResponseResData
    {
        public RemoteHostState RemoteHostState { get; set; }
    }

    [CppJsonQt]
    public class GetRemoteHostStatusResponse : Response
    {
        public GetRemoteHostStatusResponseResData DATA { get; set; }

        public GetRemoteHostStatusResponse()
        {
            DATA = new GetRemoteHostStatusResponseResData();
        }
    }

	[CppJsonQt]
	public class GetServerVersionResponse : Response
	{
		public class ResData
		{
			public string Version { get; set; }
		}

		public ResData DATA { get; set; }

		public GetServerVersionResponse()
		{
			DATA = new ResData();
		}
	}

	[CppJsonQt]
    public class SetRemoteHostStatusRequest
    {
        public string RemoteHostId { get; set; }
        public RemoteHostState CurrentStatus { get; set; }
        public SystemInformation RemoteHostInformation { get; set; }
        public ResourcesToCheckReply AvailableResources { get; set; }
        public IList<BrowsingApplication> AllStartMenuApps { get; set; }
        public AccessServerInfo AccessServerInfo { get; set; }
    }

    [CppJsonQt]
    public class SetRemoteHostStatusResponseResData
    {
        public Boolean Succeed { get; set; }
        public string RequestId { get; set; }
        /// <summary>
        /// These nullable members serialize as null when unset, so the receiver can tell a missing
        /// value from false or a default enum value.
        /// </summary>
        public RemoteHostRequestType? RequestType { get; set; }
        public string RequestObjectString { get; set; }
        public BrowsingInfoParameters RequestObjectBrowsingInfoParameters { get; set; }
        public bool? ReplyExpected { get; set; }
        public bool? RegisterExpected { get; set; }
    }

    [CppJsonQt]
    public class SetRemoteHostStatusResponse : Response
    {
        public SetRemoteHostStatusResponseResData DATA { get; set; }

        public SetRemoteHostStatusResponse()
        {
            DATA = new SetRemoteHostStatusResponseResData();
        }
    }

    [CppJsonQt]
    public class KeepAliveResponseMessageRequest
    {
        public string MessageId { get; set; }
        public string RemoteHostId { get; set; }
        public ServerResponse ServerResponse { get; set; }
    }

    [CppJsonQt]
    public class FindEndUserForNewRdpSessionRequest
    {
        public string RemoteHostId { get; set; }
        public string UserId { get; set; }
        public string ClientName { get; set; }
    }

    [CppJsonQt]
    public class FindEndUserForNewRdpSessionResponseResData
    {
        public string UserId { get; set; }
    }

    [CppJsonQt]
    public class FindEndUserForNewRdpSessionResponse : Response
    {
        public FindEndUserForNewRdpSessionResponseResData DATA { get; set; }

        public FindEndUserForNewRdpSessionResponse()
        {
            DATA = new FindEndUserForNewRdpSessionResponseResData();
        }
    }

    [CppJsonQt]
    public class NewRdpSessionRequest
    {
        public string EndUserId { get; set; }
        public string RemoteHostId { get; set; }
        public RdpSessionInfo RdpSessionInfo { get; set; }
    }

    [CppJsonQt]
    public class NewRdpSessionResponseResData
    {
        public NewSessionInfo NewSessionInfo { get; set; }
    }

    [CppJsonQt]
    public class NewRdpSessionResponse : Response
    {
        public NewRdpSessionResponseResData DATA { get; set; }

        public NewRdpSessionResponse()
        {
            DATA = new NewRdpSessionResponseResData();
        }
    }

    [CppJsonQt]
    public class NewProcessRequest
    {
        public string EndUserId { get; set; }
        public string RemoteSessionId { get; set; }
        public int RdpSessionId { get; set; }
        public string RemoteHostId { get; set; }
        public String[] ResourceDefinitionId { get; set; }
    }

    [CppJsonQt]
    public class NewProcessResponseResData
    {
        public string RemoteSessionId { get; set; }
    }

    [CppJsonQt]
    public class NewProcessResponse : Response
    {
        public NewProcessResponseResData DATA { get; set; }

        public NewProcessResponse()
        {
            DATA = new NewProcessResponseResData();
        }
    }

    [CppJsonQt]
    public class RdpSessionStatusChangedRequest
    {
        public string EndUserId { get; set; }
        public string RemoteSessionId { get; set; }
        public WTS_CONNECTSTATE_CLASS RdpState { get; set; }
    }

    [CppJsonQt]
    public class RdpSessionStatusChangedResponseResData
    {
        public Boolean SessionKept { get; set; }
    }

    [CppJsonQt]
    public class RdpSessionStatusChangedResponse : Response
    {
        public RdpSessionStatusChangedResponseResData DATA { get; set; }

        public RdpSessionStatusChangedResponse()
        {
            DATA = new RdpSessionStatusChangedResponseResData();
        }
    }

    [CppJsonQt]
    public class GetConfigurationResponseResData
    {
        /// <summary>
        /// The constructor does not set this, so it is written as null until a caller assigns a
        /// dictionary.
        /// </summary>
        [DataMember]
        public IDictionary<string, object> PropertySet { get; set; }
    }

    [CppJsonQt]
    public class GetConfigurationResponse : Response
    {
        [DataMember]
        public GetConfigurationResponseResData DATA { get; set; }

        public GetConfigurationResponse()
        {
            DATA = new GetConfigurationResponseResData();
        }
    }

    [CppJsonQt]
    public class LogResponseResData
    {
        [DataMember]
        public Boolean Succeed { get; set; }
    }

    [CppJsonQt]
    public class LogResponse : Response
    {
        [DataMember]
        public LogResponseResData DATA { get; set; }

        public LogResponse()
        {
            DATA = new LogResponseResData();
        }
    }

    [CppJsonQt]
    public class LogMessageMessageLogEntryRequest
    {
        [DataMember]
        public MessageLogEntry Message { get; set; }
    }
}
