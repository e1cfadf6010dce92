/*
 * Describes an operation on a remote session and converts it to and from an XML string by hand.
 * ToRequestObjectString writes OperationType, RdpSessionId and an optional SendMessageInfo block,
 * and the XElement constructor reads the same layout back. SendMessageInfo carries a title, a
 * message and a timeout, and RemoteSessionOperationResult holds a result string.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Lorsalia.Utilities.Generic;
namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [Serializable, RequiresBackwardCompatibility]
    [CppJsonQt]
    public class RemoteSessionOperationInfo
    {
        public RemoteSessionOperationType OperationType { get; set; }

        public int RdpSessionId { get; set; }

        public SendMessageInfo SendMessageInfo { get; set; }

        public String ToRequestObjectString()
        {
            // A null SendMessageInfo yields null content, which XElement skips, so the block is
            // omitted. The enum is written by name, and session 2 becomes
            // <RdpSessionId>2</RdpSessionId>.
            var ret = new XElement("RemoteSessionOperationInfo",
                new XElement("OperationType", OperationType),
                new XElement("RdpSessionId", RdpSessionId),
                SendMessageInfo == null ? null :
                   new XElement("SendMessageInfo",
                   new XElement("Message", SendMessageInfo.Message),
                   new XElement("TimeoutSeconds", SendMessageInfo.TimeoutSeconds),
                   new XElement("Title", SendMessageInfo.Title)));
            return ret.ToString();
        }

        public RemoteSessionOperationInfo() { }

        public RemoteSessionOperationInfo(XElement root)
        {
            // OperationType and RdpSessionId are required, since a missing element makes .Value
            // throw. Enum.Parse expects the name written by ToRequestObjectString and is
            // case-sensitive.
            this.OperationType = (RemoteSessionOperationType)Enum.Parse(typeof(RemoteSessionOperationType), root.Element("OperationType").Value);
            this.RdpSessionId = int.Parse(root.Element("RdpSessionId").Value);

            var sendMessageInfoElem = root.Element("SendMessageInfo");
            // The message block is optional, but once it is present its Message, TimeoutSeconds
            // and Title elements are all required.
            if (sendMessageInfoElem != null)
            {
                this.SendMessageInfo = new SendMessageInfo();
                this.SendMessageInfo.Message = sendMessageInfoElem.Element("Message").Value;
                this.SendMessageInfo.TimeoutSeconds = int.Parse(sendMessageInfoElem.Element("TimeoutSeconds").Value);
                this.SendMessageInfo.Title = sendMessageInfoElem.Element("Title").Value;
            }

        }
    }


    [Serializable, RequiresBackwardCompatibility]
    [CppJsonQt]
    public class RemoteSessionOperationResult
    {
        public string Result { get; set; }
    }

    [Serializable, RequiresBackwardCompatibility]
    [CppJsonQt]
    public class SendMessageInfo
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public int TimeoutSeconds { get; set; }
        public SendMessageInfo() { }
    }
}
