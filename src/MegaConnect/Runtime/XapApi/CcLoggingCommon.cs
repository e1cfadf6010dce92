/*
 * Defines the common shape of client log events and a per-module priority filter. CcLogFilter maps
 * module names to a minimum PriorityLevel, falls back to DefaultLevel for other modules, and
 * answers whether an event passes. CcLoggingBase holds seven event properties. Its
 * level-and-module constructor stamps a new unique EventId and a UtcNow time from the static
 * TimeProvider. Its id-only constructor reuses a given id, and LogMessageUpdate passes its id
 * through to it. Both classes implement DeepCompare over their properties, guarded by a
 * property-count assertion, and two static classes hold log message descriptors keyed by class and
 * field name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Lorsalia.Utilities.Generic;
using SerializableAttribute = System.SerializableAttribute;

namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [Serializable, RequiresBackwardCompatibility(true), CppJsonQt]
    public class CcLogFilter : IDeepComparable
    {
        /// <summary>
        /// Per-module minimum levels; a module without an entry is judged against DefaultLevel.
        /// </summary>
        public Dictionary<string, PriorityLevel> MessageFilter { get; set; }
        public PriorityLevel DefaultLevel { get; set; }

        /// <summary>
        /// Without an argument the fallback threshold is Warning.
        /// </summary>
        public CcLogFilter() : this(PriorityLevel.Warning)
        {
        }

        public CcLogFilter(PriorityLevel defaultLevel)
        {
            MessageFilter = new Dictionary<string, PriorityLevel>();
            DefaultLevel = defaultLevel;
        }

        /// <summary>
        /// A null module changes the fallback threshold instead of adding a dictionary entry; a
        /// repeated module overwrites its earlier level.
        /// </summary>
        public void AddFilter(PriorityLevel priority, string module)
        {
            if (module == null)
            {
                DefaultLevel = priority;
            }
            else
            {
                MessageFilter[module] = priority;
            }
        }

        public override string ToString()
        {
            return $"MessageFilter {MessageFilter}";
        }

        /// <summary>
        /// An event passes when its level is at or above the threshold, compared by the enum's
        /// underlying values. For example, once module "Net" has an entry, that entry decides for
        /// "Net" events, while every other module is judged against DefaultLevel.
        /// </summary>
        public bool IsLogEventLogged(PriorityLevel level, string module)
        {
            PriorityLevel lvl;
            if (!MessageFilter.TryGetValue(module, out lvl))
            {
                lvl = DefaultLevel;
            }

            return (level >= lvl);
        }

        public bool DeepCompare(object compareTo)
        {
            // The property count is asserted to be 2, matching the two values compared below, so
            // adding a property trips the assertion until it is compared here too.
            DeepCompareUtils.AssertPropertyCount(this, 2);
            var other = compareTo as CcLogFilter;
            // Dictionary contents are compared with the DeepCompare extension, not by reference.
            return DeepCompareUtils.Result(
                ReferenceEquals(this, compareTo) ||
                (other != null && DefaultLevel == other.DefaultLevel
                 && MessageFilter.DeepCompare(other.MessageFilter)));
        }
    }

    [Serializable, RequiresBackwardCompatibility, CppJsonQt]
    public abstract class CcLoggingBase : IDeepComparable
    {
        // If any properties or members are ever added, please update DeepCompare
        // so that it checks the new items
        protected static readonly int CcLoggingBaseMembers;
        public virtual string EventId { get; set; }
        public virtual DateTime? ClientMessageCreationTime { get; set; }
        public virtual DateTime? DbCreationTime { get; set; }
        public virtual PriorityLevel? Priority { get; set; }
        public virtual string Module { get; set; }
        public virtual string Submodule { get; set; }
        public virtual string InstanceId { get; set; }
        /// <summary>
        /// Only EventId is checked; every other property may stay null.
        /// </summary>
        public virtual void AssertValid()
        {
            DebuggingNoTranslate.AlwaysAssert(!String.IsNullOrEmpty(EventId), "Event id must be set");
        }

        /// <summary>
        /// Shared by all instances; replacing it changes the ClientMessageCreationTime stamped by
        /// every later level-and-module construction.
        /// </summary>
        public static ITimeProvider TimeProvider { get; set; }

        /// <summary>
        /// Runs once before first use, so TimeProvider starts as the real clock and the member
        /// count is taken by reflection over CcLoggingBase itself.
        /// </summary>
        static CcLoggingBase()
        {
            CcLoggingBaseMembers = ReflectionUtilities2.GetNumberOfPropertiesAndMembers(typeof(CcLoggingBase));
            TimeProvider = new ActualTimeProvider();
        }

        /// <summary>
        /// Leaves every property null, EventId included, so AssertValid fails until EventId is
        /// assigned.
        /// </summary>
        public CcLoggingBase()
        {
        }

        /// <summary>
        /// Starts a new event with a fresh unique EventId and the current UTC time; DbCreationTime,
        /// Submodule and InstanceId stay null.
        /// </summary>
        public CcLoggingBase(PriorityLevel level, String module)
        {
            EventId = StringUtilities.UniqueId();
            ClientMessageCreationTime = TimeProvider.UtcNow;
            Priority = level;
            Module = module;
        }

        /// <summary>
        /// Takes an existing id as EventId without setting time, priority or module.
        /// </summary>
        public CcLoggingBase(string logRequestId)
        {
            EventId = logRequestId;
        }

        public override string ToString()
        {
            return $"<EventId {EventId}, LocalTime {ClientMessageCreationTime}, Level{Priority}, Module {Module}, Submodule {Submodule}, InstanceId {InstanceId}>";
        }

        public virtual bool DeepCompare(object compareTo)
        {
            // Counted on the CcLoggingBase type, so properties added by subclasses do not change
            // the expected 7.
            DeepCompareUtils.AssertPropertyCount(typeof(CcLoggingBase), 7);
            CcLoggingBase other = compareTo as CcLoggingBase;
            if (ReferenceEquals(this, compareTo))
            {
                return true;
            }
            else if (other == null)
            {
                return DeepCompareUtils.Result(false);
            }
            else
            {
                // Nullable properties compare equal when both are null or both hold equal values.
                return DeepCompareUtils.Result(
                    EventId == other.EventId &&
                    ClientMessageCreationTime == other.ClientMessageCreationTime &&
                    DbCreationTime == other.DbCreationTime &&
                    Priority == other.Priority &&
                    Module == other.Module &&
                    Submodule == other.Submodule &&
                    InstanceId == other.InstanceId);
            }
        }
    }

    [Serializable, RequiresBackwardCompatibility, CppJsonQt]
    public abstract class LogMessageInitial : CcLoggingBase
    {
        public LogMessageInitial()
        {
        }

        /// <summary>
        /// Passing level and module on makes the base generate the new EventId and timestamp.
        /// </summary>
        public LogMessageInitial(PriorityLevel level, String module) :
            base(level, module)
        {
        }
    }

    [Serializable, RequiresBackwardCompatibility, CppJsonQt]
    public abstract class LogMessageUpdate : CcLoggingBase
    {
        public LogMessageUpdate()
        {
        }

        /// <summary>
        /// The given id becomes EventId unchanged; all other properties stay null.
        /// </summary>
        public LogMessageUpdate(string logMessageId)
            : base(logMessageId)
        {
        }
    }


    [LogMessageDescriptors]
    public static class LanguageInfo
    {
        /// <summary>
        /// The key is the string "LanguageInfo.LanguageNameInEnglish"; renaming the class or the
        /// field changes it.
        /// </summary>
        public static LogMessageDescriptorNoArgs LanguageNameInEnglish =
            new LogMessageDescriptorNoArgs(nameof(LanguageInfo) + "." + nameof(LanguageNameInEnglish));
        public static LogMessageDescriptorNoArgs LanguageNameInLanguage =
            new LogMessageDescriptorNoArgs(nameof(LanguageInfo) + "." + nameof(LanguageNameInLanguage));
    }

    [LogMessageDescriptors]
    public static class AdminLogMessageDescriptors
    {
        /// <summary>
        /// The key is "AdminLogMessageDescriptors.LogRolesOfOperation", built by nameof so it
        /// follows renames.
        /// </summary>
        public static LogMessageDescriptor<string, string> LogRolesOfOperation =
            new LogMessageDescriptor<string, string>(nameof(AdminLogMessageDescriptors) + "." +
                nameof(LogRolesOfOperation));
        public static LogMessageDescriptor<string, string> LogTenantOfOperation =
            new LogMessageDescriptor<string, string>(nameof(AdminLogMessageDescriptors) + "." +
                nameof(LogTenantOfOperation));
    }
}
