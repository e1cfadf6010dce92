/*
 * Serializable types for browsing applications on a host. BrowsingApplication adds an application
 * string to the inherited item fields, and BrowsingInfoParameters carries the roots, depth and
 * extensions of a browse request. The last two types hold an application's icon string and path,
 * and a sharing success flag.
 */
using System;
using System.Xml.Linq;
using Lorsalia.Utilities.Generic;
namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [Serializable, RequiresBackwardCompatibility(true)]
    [CppJsonQt]
    public class BrowsingApplication : BrowsingItem
    {
        public string ApplicationString;
        public BrowsingApplication() { }
        public BrowsingApplication(string name, string path, string iconString, string label = null, string fullPath = null) : base(name, path, label, fullPath)
        {

            // The iconString argument is stored as ApplicationString.
            ApplicationString = iconString;
        }

        public BrowsingApplication Clone()
        {
            // Copies only Name, Path, ApplicationString, Label and FullPath; any other member
            // keeps its default.
            return new BrowsingApplication
            {
                Name = Name,
                Path = Path,
                ApplicationString = ApplicationString,
                Label = Label,
                FullPath = FullPath
            };
        }

        public string Signature()
        {
            // Lowercases with the current culture, and a null part becomes empty. For example,
            // Path "C:\Apps" and Name "Edit" give "c:\apps;edit".
            return Path?.ToLower() + ";" + Name?.ToLower();
        }

    }



    [Serializable, RequiresBackwardCompatibility]
    [CppJsonQt]

    public class BrowsingInfoParameters
    {
        public string[] Roots { get; set; }
        public int Depth { get; set; }
        public string Extensions { get; set; }
        public BrowsingInfoParameters() { }
    }

    [Serializable, RequiresBackwardCompatibility]
    [CppJsonQt]

    public class ApplicationInfo
    {
        public string AssociatedIconString { get; set; }
        public string AbsolutPathName;
        public ApplicationInfo() { }
    }

    [Serializable, RequiresBackwardCompatibility]
    [CppJsonQt]
    public class ApplicationSharingOnHostInfo
    {
        public bool Succeeded { get; set; }
        public ApplicationSharingOnHostInfo() { }
    }
}
