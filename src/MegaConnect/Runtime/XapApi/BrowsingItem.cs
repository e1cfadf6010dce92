using System;
using Lorsalia.Utilities.Generic;

namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    /// <summary>
    /// An entry of a host's application tree: its name, the path of the folder that holds it, a
    /// label to show and the full path.
    /// </summary>
    [Serializable, RequiresBackwardCompatibility(true)]
    [CppJsonQt]
    public class BrowsingItem
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Label { get; set; }
        public string FullPath { get; set; }

        public BrowsingItem()
        {
        }

        public BrowsingItem(string name, string path, string label, string fullPath)
        {
            Name = name;
            Path = path;
            Label = label;
            FullPath = fullPath;
        }
    }
}
