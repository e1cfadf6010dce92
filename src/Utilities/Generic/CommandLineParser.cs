namespace Lorsalia.Utilities.Generic
{
    public static class CommandLineParser
    {
        /// <summary>
        /// The arguments part of a Windows command line: what follows the executable, which is
        /// either quoted or ends at the first white space.
        /// </summary>
        public static string CommandLineArgs(string commandLine)
        {
            string line = commandLine.TrimStart();
            int end;
            if (line.StartsWith("\""))
            {
                end = line.IndexOf('"', 1);
                end = end < 0 ? line.Length : end + 1;
            }
            else
            {
                end = line.IndexOfAny(new char[] { ' ', '\t' });
                end = end < 0 ? line.Length : end;
            }
            return line.Substring(end).Trim();
        }
    }
}
