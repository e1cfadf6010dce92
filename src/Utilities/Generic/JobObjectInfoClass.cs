/*
 * Information class numbers starting at 1, each later member taking the next value, so
 * JobObjectExtendedLimitInformation is 9.
 */
namespace Lorsalia.Utilities.Generic
{
  // JOBOBJECTINFOCLASS enumeration (winnt.h)
  public enum JobObjectInfoClass : int
    {
    JobObjectBasicAccountingInformation = 1,
    JobObjectBasicLimitInformation,
    JobObjectBasicProcessIdList,
    JobObjectBasicUIRestrictions,
    JobObjectSecurityLimitInformation,
    JobObjectEndOfJobTimeInformation,
    JobObjectAssociateCompletionPortInformation,
    JobObjectBasicAndIoAccountingInformation,
    JobObjectExtendedLimitInformation,
    }
}
