using System;
using System.Collections.Generic;
using Lorsalia.Utilities.Generic;

namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    /// <summary>
    /// A folder of a host's application tree: its sub-folders and its applications, each keyed by
    /// name.
    /// </summary>
    [Serializable, RequiresBackwardCompatibility(true)]
    [CppJsonQt]
    public class BrowsingFolder : BrowsingItem
    {
        public SortedList<string, BrowsingFolder> SubFolders { get; set; }
        public SortedList<string, BrowsingApplication> Files { get; set; }

        public BrowsingFolder()
        {
            SubFolders = new SortedList<string, BrowsingFolder>();
            Files = new SortedList<string, BrowsingApplication>();
        }

        public BrowsingFolder(string name, string path) : this()
        {
            Name = name;
            Path = path;
        }
    }
}
