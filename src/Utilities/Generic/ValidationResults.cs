/*
 * Collects validation problems as a list of messages, each tagged with a severity and optionally
 * with the property and source object it concerns. SourceInfo only bundles three source strings,
 * which ProblemMessage copies into its own properties when built. ValidationResult owns the
 * message list and answers every severity question by scanning it on each call, so answers always
 * reflect the list's current contents. Messages compare by value, which lets callers find
 * duplicate problems.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// A plain holder that is read only by the ProblemMessage constructor; it is not kept after the
    /// copy.
    /// </summary>
    public class SourceInfo
    {
        public SourceInfo(string typeName, string id, string subTypeName)
        {
            SourceType = typeName;
            SourceId = id;
            SubTypeName = subTypeName;
        }

        public string SourceType;
        public string SourceId;
        public string SubTypeName;
    }

    [Serializable]
    [RequiresBackwardCompatibility]
    public class ProblemMessage
    {
        public TranslatableMessage TranslatableMessage { get; private set; }
        public ProblemMessageErrorType ProblemMessageErrorType { get; private set; }
        public string PropertySetKeyName { get; set; }
        public string SourceType { get; private set; }
        public string SourceId { get; private set; }
        public string SourceSubType { get; private set; }

        public ProblemMessage(TranslatableMessage translatableMessage, ProblemMessageErrorType problemMessageErrorType,
            string propertySetKeyName, SourceInfo sourceInfo)
        {
            this.TranslatableMessage = translatableMessage;
            this.ProblemMessageErrorType = problemMessageErrorType;
            PropertySetKeyName = propertySetKeyName;
            // A null sourceInfo leaves all three source properties null instead of throwing.
            SourceType = sourceInfo != null ? sourceInfo.SourceType : null;
            SourceId = sourceInfo != null ? sourceInfo.SourceId : null;
            SourceSubType = sourceInfo != null ? sourceInfo.SubTypeName : null;
        }

        public override string ToString()
        {
            // Unlike Equals, neither text form includes SourceSubType, so two unequal messages can
            // print identically.
            return string.Format("<ProblemMessage {0}, {1}, {2}, {3}, {4}>",
                ProblemMessageErrorType, PropertySetKeyName, TranslatableMessage,
                SourceType, SourceId);
        }

        public string Report()
        {
            return string.Format("{0} {1} {2} {3} {4}",
                ProblemMessageErrorType, PropertySetKeyName, TranslatableMessage,
                SourceType, SourceId);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ProblemMessage;
            // This is value equality over every field. The other message's TranslatableMessage
            // must not be null, because its Equals is called on it.
            return other != null
                && other.ProblemMessageErrorType == ProblemMessageErrorType
                && other.PropertySetKeyName == PropertySetKeyName
                && other.SourceType == SourceType
                && other.SourceId == SourceId
                && other.SourceSubType == SourceSubType
                && other.TranslatableMessage.Equals(this.TranslatableMessage);
        }

        public override int GetHashCode()
        {
            // SourceSubType is left out of the hash, which still agrees with Equals because equal
            // messages share every hashed field. TranslatableMessage must not be null here, while
            // null string fields fall back to 0.
            return TranslatableMessage.GetHashCode() ^ (PropertySetKeyName?.GetHashCode() ?? 0)
                ^ ProblemMessageErrorType.GetHashCode() ^ (SourceType?.GetHashCode() ?? 0) ^ (SourceId?.GetHashCode() ?? 0);
        }

        /// <summary>
        /// This changes a field that Equals and GetHashCode use, so a message must not be changed
        /// while it serves as a key in a hash set or dictionary.
        /// </summary>
        internal void SetSourceIdToNull()
        {
            SourceId = null;
        }
    }

    [Serializable]
    [RequiresBackwardCompatibility]
    public class ValidationResult
    {
        /// <summary>
        /// Creates a copy of this result, including errors only
        /// </summary>
        /// <returns>A copy of this result which includes errors only</returns>
        public ValidationResult CopyErrorsOnly()
        {
            // The new list holds the same ProblemMessage objects. So calling SetAllSourceIdsToNull
            // on the copy also changes the messages in this result.
            return new ValidationResult()
            {
                Messages = Messages.Where(m => m.ProblemMessageErrorType == ProblemMessageErrorType.Error).ToList()
            };
        }

        /// <summary>
        /// This represents Ok as in the colored icon should be a Checkmark, and not a warning or error.
        /// </summary>
        public bool HasNoErrorsWarningsInfo
        {
            // A message of any type counts here, not only errors and warnings. So only an empty
            // list gives true.
            get { return Messages.Count == 0; }
        }
        /// <summary>
        /// This has been deprecated because its meaning was ambiguous. Use clearer "HasNoErrorsWarningsInfo" instead.
        /// 
        /// This represents Ok as in the colored icon should be a Checkmark, and not a warning or error.
        /// </summary>
        [Obsolete]
        public bool Ok
        {
            get { return HasNoErrorsWarningsInfo; }
        }

        public bool HasWarnings
        {
            get { return Messages.Any(m => m.ProblemMessageErrorType == ProblemMessageErrorType.Warning); }
        }

        public bool HasErrors
        {
            get { return Messages.Any(m => m.ProblemMessageErrorType == ProblemMessageErrorType.Error); }
        }

        public bool HasErrorsOrWarning
        {
            // For example, one Warning and no Error gives true here while HasErrors is false.
            get { return Messages.Any(m => m.ProblemMessageErrorType == ProblemMessageErrorType.Error || m.ProblemMessageErrorType == ProblemMessageErrorType.Warning); }
        }

        public int ErrorCount
        {
            // Scans the whole list on every read, because no count is stored.
            get { return Messages.Count(m => m.ProblemMessageErrorType == ProblemMessageErrorType.Error); }
        }

        /// <summary>
        /// The setter is private, but the list itself can be changed, so problems are added through
        /// Messages directly.
        /// </summary>
        public List<ProblemMessage> Messages { get; private set; }

        public ValidationResult()
        {
            // Starts empty, so a new result reports HasNoErrorsWarningsInfo as true and every
            // other check as false.
            Messages = new List<ProblemMessage>();
        }

        public override string ToString()
        {
            // Each message is joined on its own line after the total count.
            return string.Format("<ValidationResult Count={0}, {1}>", Messages.Count, Messages.ConcatenateToString("\n", Int32.MaxValue));
        }

        /// <summary>
        /// Clears SourceId on every message in place. SourceType and SourceSubType are kept, so
        /// messages that differed only by SourceId become equal afterwards.
        /// </summary>
        public void SetAllSourceIdsToNull()
        {
            foreach (var message in Messages)
            {
                message.SetSourceIdToNull();
            }
        }
    }

}
