namespace Lorsalia.Utilities.Annotations
{
    /// <summary>
    /// Compilation symbols for [Conditional]: code marked with HasAssert is compiled in only in
    /// builds that keep their assertions (Debug builds).
    /// </summary>
    public static class ConditionAttribute
    {
        public const string HasAssert = "DEBUG";
    }
}
