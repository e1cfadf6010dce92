using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// The message texts of the log message descriptors, keyed by descriptor name, read from the
    /// translation file of a directory. The constructor throws when the file cannot be read.
    /// </summary>
    public class TranslationDatabase
    {
        public const string FileName = "Translations.json";

        public string Directory { get; private set; }
        public IDictionary<string, string> Translations { get; private set; }

        public TranslationDatabase(string directory)
        {
            Directory = directory;
            Translations = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(directory, FileName)))
                ?? new Dictionary<string, string>();
        }
    }
}
