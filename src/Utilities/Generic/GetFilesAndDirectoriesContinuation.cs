namespace Lorsalia.Utilities.Generic
{
  public enum GetFilesAndDirectoriesContinuation
    {
    // Detect if user cancelled and set "Cancelled" to true (instead of in GetContent).
    Continue,

    // Other way to cancel.
    Stop,

    // For entering directory - do not proceed into this directory
    DontEnter
    }
}
