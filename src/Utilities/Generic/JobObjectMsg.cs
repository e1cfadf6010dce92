/*
 * Job message codes; 5 is skipped, so NEW_PROCESS restarts at 6 and JOB_MEMORY_LIMIT ends at 10.
 */
namespace Lorsalia.Utilities.Generic
{
 // JOB_OBJECT_MSG_ defines (winbase.h)
 public enum JobObjectMsg : int
    {
    END_OF_JOB_TIME = 1,
    END_OF_PROCESS_TIME,
    ACTIVE_PROCESS_LIMIT,
    ACTIVE_PROCESS_ZERO,
    NEW_PROCESS = 6,
    EXIT_PROCESS,
    ABNORMAL_EXIT_PROCESS,
    PROCESS_MEMORY_LIMIT,
    JOB_MEMORY_LIMIT,
    }
}
