/*
 * Severity levels for a problem message, from Error down to Info.
 */
namespace Lorsalia.Utilities.Generic
{
    public enum ProblemMessageErrorType
    {
        Error,
        Warning,
        Info,
    }
}
