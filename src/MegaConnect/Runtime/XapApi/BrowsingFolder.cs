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
        public FolderList SubFolders { get; set; }
        public SortedList<string, BrowsingApplication> Files { get; set; }

        public BrowsingFolder()
        {
            SubFolders = new FolderList();
            Files = new SortedList<string, BrowsingApplication>();
        }

        public BrowsingFolder(string name, string path) : this()
        {
            Name = name;
            Path = path;
        }

        /// <summary>
        /// Sub-folders by name; a name that is not there reads as null, as GetStartMenuApplications expects.
        /// </summary>
        public class FolderList : SortedList<string, BrowsingFolder>
        {
            public new BrowsingFolder this[string name]
            {
                get { BrowsingFolder folder; return TryGetValue(name, out folder) ? folder : null; }
                set { base[name] = value; }
            }
        }
    }
}
