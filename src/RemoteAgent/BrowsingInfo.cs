/*
 * Builds a tree of launchable applications from the Windows start menu folders and turns files
 * into icon strings. GetStartMenuApplications looks up the all-users and default-profile start
 * menu paths once per process. It walks each with GetTree into one shared BrowsingFolder tree and
 * may add an Internet Explorer entry found through the registry. GetTree drives a recursive
 * directory scan whose callbacks use FindAndCreateFolder to mirror the directory layout and
 * GetIconStringForPublishedApp to keep only files that yield an icon.
 * GetFlattenedStartMenuApplications flattens the tree into a sorted list, and GetApplicationInfo
 * resolves a single path; on Linux the tree is empty.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using Lorsalia.MegaConnect.Runtime.XapApi;
using Lorsalia.Utilities.Generic;
using System.Linq;

namespace Lorsalia.RemoteAgent
{
    public class BrowsingInfo
    {
        /// <summary>
        /// Shell special folder identifiers for SHGetSpecialFolderPath; only CSIDL_COMMON_STARTMENU
        /// is used in this class.
        /// </summary>
        public const int CSIDL_ADMINTOOLS = 48;
        public const int CSIDL_ALTSTARTUP = 29;
        public const int CSIDL_APPDATA = 26;
        public const int CSIDL_BITBUCKET = 10;
        public const int CSIDL_CDBURN_AREA = 59;
        public const int CSIDL_COMMON_ADMINTOOLS = 47;
        public const int CSIDL_COMMON_ALTSTARTUP = 30;
        public const int CSIDL_COMMON_APPDATA = 35;
        public const int CSIDL_COMMON_DESKTOPDIRECTORY = 25;
        public const int CSIDL_COMMON_DOCUMENTS = 46;
        public const int CSIDL_COMMON_FAVORITES = 31;
        public const int CSIDL_COMMON_MUSIC = 53;
        public const int CSIDL_COMMON_OEM_LINKS = 58;
        public const int CSIDL_COMMON_PICTURES = 54;
        public const int CSIDL_COMMON_PROGRAMS = 23;
        public const int CSIDL_COMMON_STARTMENU = 22;
        public const int CSIDL_COMMON_STARTUP = 24;
        public const int CSIDL_COMMON_TEMPLATES = 45;
        public const int CSIDL_COMMON_VIDEO = 55;
        public const int CSIDL_COMPUTERSNEARME = 61;
        public const int CSIDL_CONNECTIONS = 49;
        public const int CSIDL_CONTROLS = 3;
        public const int CSIDL_COOKIES = 33;
        public const int CSIDL_DESKTOP = 0;
        public const int CSIDL_DESKTOPDIRECTORY = 16;
        public const int CSIDL_DRIVES = 17;
        public const int CSIDL_FAVORITES = 6;
        public const int CSIDL_FONTS = 20;
        public const int CSIDL_HISTORY = 34;
        public const int CSIDL_INTERNET = 1;
        public const int CSIDL_INTERNET_CACHE = 32;
        public const int CSIDL_LOCAL_APPDATA = 28;
        public const int CSIDL_MYDOCUMENTS = 12;
        public const int CSIDL_MYMUSIC = 13;
        public const int CSIDL_MYPICTURES = 39;
        public const int CSIDL_MYVIDEO = 14;
        public const int CSIDL_NETHOOD = 19;
        public const int CSIDL_NETWORK = 18;
        public const int CSIDL_PERSONAL = 5;
        public const int CSIDL_PRINTERS = 4;
        public const int CSIDL_PRINTHOOD = 27;
        public const int CSIDL_PROFILE = 40;
        public const int CSIDL_PROGRAM_FILES = 38;
        public const int CSIDL_PROGRAM_FILESX86 = 42;
        public const int CSIDL_PROGRAM_FILES_COMMON = 43;
        public const int CSIDL_PROGRAM_FILES_COMMONX86 = 44;
        public const int CSIDL_PROGRAMS = 2;
        public const int CSIDL_RECENT = 8;
        public const int CSIDL_RESOURCES = 56;
        public const int CSIDL_RESOURCES_LOCALIZED = 57;
        public const int CSIDL_SENDTO = 9;
        public const int CSIDL_STARTMENU = 11;
        public const int CSIDL_STARTUP = 7;
        public const int CSIDL_SYSTEM = 37;
        public const int CSIDL_SYSTEMX86 = 41;
        public const int CSIDL_TEMPLATES = 21;
        public const int CSIDL_WINDOWS = 36;


        /// <summary>
        /// Writes the folder path into the caller's StringBuilder, which must have room for it;
        /// fCreate false means a missing folder is not created.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);

        /// <summary>
        /// All lowercase, which matters when this list reaches GetIconStringForPublishedApp, where
        /// a shortcut target's lowercased extension is matched exactly.
        /// </summary>
        public static string[] SUPPORTED_APPLICATION_EXTENSIONS = new string[] { ".exe", ".lnk", ".bat" };

        /// <summary>
        /// Kept for the life of the process after the first lookup; once set, a later call's
        /// osVersion argument has no effect on it.
        /// </summary>
        static string m_AllusersStartMenu = null;
        static string m_DefaultStartMenu = null;

        public static string[] GetAllUsersStartMenuLocations(OperatingSystemVersion osVersion)
        {
            if (m_AllusersStartMenu == null)
            {
                // 260 characters is the classic Windows path length limit used for this call.
                StringBuilder sb = new StringBuilder(260);
                SHGetSpecialFolderPath(IntPtr.Zero, sb, CSIDL_COMMON_STARTMENU, false);
                m_AllusersStartMenu = sb.ToString();
            }

            if (m_DefaultStartMenu == null)
            {
                if (OperatingSystemVersionExtensions.IsLinux())
                {
                    DebuggingNoTranslate.AlwaysAssert(false,
                        "TODO: default start home directory of user not implemented");
                }
                else
                {
                    string defaultProfilePath = null;
                    // Windows 2008 and later keep the default profile path in the ProfileList
                    // value Default; the roaming Start Menu folder lies beneath it.
                    if (osVersion.IsWindows2008orUP())
                    {
                        using (RegistryKey pk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList"))
                        {
                            defaultProfilePath = pk.GetValue("Default").ToString();
                        }
                        m_DefaultStartMenu = Path.Combine(defaultProfilePath, "AppData\\Roaming\\Microsoft\\Windows\\Start Menu");
                    }
                    else if (osVersion.IsWindowsXP() || osVersion.IsWindows2003())
                    {
                        // XP and 2003 store the profiles root and the default profile name
                        // separately, so the two are joined before Start Menu is appended.
                        using (RegistryKey pk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList"))
                        {
                            string prodDirectory = pk.GetValue("ProfilesDirectory").ToString();
                            string defaultName = pk.GetValue("DefaultUserProfile").ToString();
                            defaultProfilePath = Path.Combine(prodDirectory, defaultName);
                        }
                        m_DefaultStartMenu = Path.Combine(defaultProfilePath, "Start Menu");
                    }
                }
            }

            // Element 0 is the all-users start menu, element 1 the default profile's.
            return new string[] { m_AllusersStartMenu, m_DefaultStartMenu };
        }

        /// <summary>
        /// Keys are each application's Path followed by its Name, so the list is ordered by that
        /// string, not by position in the tree.
        /// </summary>
        public static SortedList<string, BrowsingApplication> GetFlattenedStartMenuApplications(OperatingSystemVersion osVer)
        {
            SortedList<string, BrowsingApplication> res = new SortedList<string, BrowsingApplication>();
            BrowsingFolder bf = GetStartMenuApplications(osVer, SUPPORTED_APPLICATION_EXTENSIONS);
            AddToList(res, bf);
            return res;
        }

        /// <summary>
        /// Recurses into subfolders before adding this folder's files, so every file anywhere below
        /// f ends up in res.
        /// </summary>
        internal static void AddToList(SortedList<string, BrowsingApplication> res, BrowsingFolder f)
        {
            foreach (var sf in f.SubFolders)
            {
                AddToList(res, sf.Value);
            }

            foreach (var f2 in f.Files)
            {
                // SortedList.Add rejects a key already present, so the combined Path and Name has
                // to be unique across the whole tree.
                res.Add(f2.Value.Path + f2.Value.Name, f2.Value);
            }
        }

        //Queries two folders for binaries (linux do nothing):
        //1. ALL USERS\Start Menu programs folder and it's sub folders. (menu.FolderApplications)
        //2. All users home folder. (menu.UserApplications)
        public static BrowsingFolder GetStartMenuApplications(OperatingSystemVersion osVer, string[] extensions)
        {
            BrowsingFolder bFolder = null;
            using (Timed.Block("BrowingInfo_GetStartMenuApplications"))
            {
                if (OperatingSystemVersionExtensions.IsLinux())
                {
                    bFolder = new BrowsingFolder();
                }
                else
                {
                    // Both locations feed the same tree because GetTree receives the previous
                    // result; depth -1 leaves recursion unlimited.
                    var profilesFolders = GetAllUsersStartMenuLocations(osVer);
                    using (Timed.Block("BrowingInfo_GetStartMenuApplications_GetTrees"))
                    {
                        foreach (var userFolder in profilesFolders)
                        {
                            bFolder = GetTree(bFolder, userFolder, -1, extensions);
                        }
                    }
                    //Look for IE
                    string strIePath = null;
                    // The default value of this App Paths key holds the executable's full path; a
                    // missing key or value leaves strIePath null.
                    using (RegistryKey pk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\IEXPLORE.EXE"))
                    {
                        strIePath = pk?.GetValue("")?.ToString();
                    }
                    if (!String.IsNullOrEmpty(strIePath))
                    {
                        var iconString = GetIconStringForPublishedApp(strIePath, null);
                        if (iconString != null)
                        {
                            // Prefers the Programs subfolder, else the first subfolder in the
                            // collection; with no subfolders the entry is not added.
                            var programFolder = bFolder.SubFolders["Programs"];
                            if (programFolder == null && bFolder.SubFolders.Values.Count > 0)
                            {
                                programFolder = bFolder.SubFolders.Values[0];
                            }

                            if (programFolder != null)
                            {
                                // Unlike scanned files, this entry carries the label Internet
                                // Explorer and is keyed by its bare file name.
                                BrowsingApplication bApp = new BrowsingApplication(Path.GetFileName(strIePath), FileUtilities.FileToSpecialDirsPath(Path.GetDirectoryName(strIePath)), iconString, "Internet Explorer");
                                programFolder.Files.Add(bApp.Name, bApp);
                            }
                        }
                    }
                }
            }
            return bFolder;
        }

        /// <summary>
        /// Maps a directory to a node below root, creating missing nodes on the way. rootPath and
        /// one leading backslash are cut off and the rest is split on backslashes. For rootPath
        /// C:\SM and folderName C:\SM\Programs\Tools the parts are Programs and Tools: Programs is
        /// created with path "", Tools with "Programs\", and Tools is returned. A folderName
        /// outside rootPath gives null; a null rootPath maps the whole path, drive included.
        /// </summary>
        private static BrowsingFolder FindAndCreateFolder(BrowsingFolder root, string folderName, string rootPath)
        {
            if (rootPath != null && !folderName.StartsWith(rootPath)) return null;
            BrowsingFolder current = root;
            var currPath = folderName;
            if (rootPath != null)
            {
                currPath = currPath.Substring(rootPath.Length);
                if (currPath.StartsWith("\\"))
                    currPath = currPath.Substring(1);
            }
            var dirs = currPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            string currSubFolder = "";
            foreach (string dir in dirs)
            {
                if (!current.SubFolders.ContainsKey(dir))
                    current.SubFolders.Add(dir, new BrowsingFolder(dir, currSubFolder));
                current = current.SubFolders[dir];
                currSubFolder += dir + "\\";
            }
            return current;
        }

        /// <summary>
        /// Returns an icon string for an existing file, or null when the file or a shortcut's
        /// target is missing, refused or yields no icon.
        /// </summary>
        public static string GetIconStringForPublishedApp(string filename, IList<string> allowableExtensionsLc)
        {
            try
            {
                var actualFinalFilename = filename;

                // Lowercased so the comparisons below and the allowable list match regardless of
                // the file name's case.
                var fileExt = Path.GetExtension(actualFinalFilename).ToLower();
                if (fileExt == ".lnk")
                {
                    actualFinalFilename = FileUtilities.GetShortcutTargetPath(filename);

                    // A shortcut with no resolvable target is dropped.
                    if (StringUtilities.IsNullOrEmpty(actualFinalFilename))
                    {
                        //e.g. for Search Everything's shortcut
                        return null;
                    }

                    fileExt = Path.GetExtension(actualFinalFilename).ToLower();

                    // The target's extension is matched exactly against the lowercase list minus
                    // .lnk, so a shortcut pointing at another shortcut is refused; a null list
                    // accepts any target extension.
                    if ((allowableExtensionsLc != null &&
                        !allowableExtensionsLc.Where(x => x != ".lnk").Contains(fileExt)) ||
                        !File.Exists(actualFinalFilename))
                    {
                        return null;
                    }
                }
                else
                {
                    if (!File.Exists(actualFinalFilename))
                    {
                        return null;
                    }
                }

                // Batch files get this fixed embedded string instead of an extracted icon.
                if (fileExt == ".bat")
                {
                    return "iVBORw0KGgoAAAANSUhEUgAAACAAAAAgCAYAAABzenr0AAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAF9SURBVFhH7dW7SsRAFMbx9QIi4gWtxE6wEARBrLSw09YXEFs7S0EEOzvRNxB8DsFH8BEECxVBvDVW6veHGRhnNpuT3eyQYj/4MWFmk3NCZpPWIIMEuZDbTKiVhIXfHh3Kltw5HDMXr1ErSR0NUID4OyXMFa39Sx0N+Lt7czhmLl5r28Cq0GUO1EqyL6eZUCtJHY/Aqu0jaEwDP058Up3MDXy7kedG/G9e3dgtUwM3siLXsixkU85kWliPL2xlbmBCRmVHjmVDyKT0vYFnoTh3HJ58IDT2EcxVVdoA723/sviS8ORHIaxfSbhmVdoAbysfvxG9d/Fhc4ZrVqUN4EXYbGzC8OQjGRceUThfhakBNtmYsA925cSNZF4eJL6wlamBS2GzsQkXhKzLucxJ3/8FHD+5MX4RfbqxW+YGvHthnW+5X4vHKjo2kEMzG9iWvUyolWRJ1jKhVhL+24uZUCsJX7jZAlPCO2EmmOsFtZIMy0iBISGdflMF12lCWq0/UVcN4EeC6QAAAAAASUVORK5CYII=";
                }

                // The icon is disposed after conversion; a null icon falls through to return null.
                using (var icon = FileUtilities.GetDefaultIcon(actualFinalFilename))
                {
                    if (icon != null)
                    {
                        return FileUtilities.IconToString(icon);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is logged with the file name and the method returns null.
                DebuggingNoTranslate.OutputDebugString("RemoteAgent cannot get icon for {0}", filename, e);
            }

            return null;
        }

        /// <summary>
        /// The method builds tree from the folders:
        /// 1. FolderApplication: binaries associated with .exe, .lnk, .bat or which have default binary icon.
        /// 2. All users folder: binaries associated with .exe, .lnk, .bat or which have default binary icon.
        /// </summary>
        public static BrowsingFolder GetTree(BrowsingFolder tree, string rootPath, int depth,
                                             IList<string> extensions, bool buildPathFromRoot = false)
        {
            // A passed-in tree is extended in place, which lets repeated calls merge several roots
            // into one tree.
            BrowsingFolder root = tree ?? new BrowsingFolder();
            BrowsingFolder lastFolder = null;
            // Adjust the index so the startmen root folder won't count in the comparison

            int prefixDepth = rootPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Length;

            using (Timed.Block("BrowingInfo_GetTree"))
            {
                // Two callbacks drive the recursive scan, one per file and one per directory
                // before it is entered; lastFolder carries the node of the most recent directory
                // between them.
                DirectoryUtils.GetFilesAndDirectories(rootPath, fname =>
                {
                    // Added the try catc because an exception throwen when the program is run without administrators rights
                    try
                    {
                        var extension = Path.GetExtension(fname).ToLower();

                        // Files whose extension is not listed are skipped before any folder or
                        // icon work.
                        if (!extensions.Any(e => e.Equals(extension, StringComparison.CurrentCultureIgnoreCase)))
                            return GetFilesAndDirectoriesContinuation.Continue;

                        // lastFolder is reused only when its Path equals the file's directory;
                        // otherwise the node is found or created, and a file outside rootPath is
                        // skipped.
                        if (lastFolder == null || lastFolder.Path != Path.GetDirectoryName(fname))
                        {
                            lastFolder = FindAndCreateFolder(root, Path.GetDirectoryName(fname), buildPathFromRoot ? null : rootPath);
                            if (lastFolder == null)
                            {
                                return GetFilesAndDirectoriesContinuation.Continue;
                            }
                        }

                        string tmpName = Path.GetFileName(fname);
                        string addName = tmpName;
                        // A repeated name gets the folder's current file count appended: if
                        // app.lnk is already among 3 files, the new key is app.lnk3.
                        if (lastFolder.Files.ContainsKey(tmpName))
                        {
                            addName = tmpName + lastFolder.Files.Count.ToString();
                        }

                        // Files that produce no icon are left out of the tree, though their folder
                        // nodes remain.
                        var iconString = GetIconStringForPublishedApp(fname, extensions);

                        if (iconString != null)
                        {
                            lastFolder.Files.Add(addName, new BrowsingApplication(Path.GetFileName(fname), FileUtilities.FileToSpecialDirsPath(Path.GetDirectoryName(fname)), iconString));
                        }

                        return GetFilesAndDirectoriesContinuation.Continue;
                    }
                    catch
                    {
                        return GetFilesAndDirectoriesContinuation.Continue;
                    }
                }, dirName =>
                {
                    // depth counts levels below rootPath by subtracting the root's own segment
                    // count. With rootPath C:\SM (2 segments) and depth 2, C:\SM\Programs gives 3
                    // - 2 + 1 = 2 and is entered, while C:\SM\Programs\Tools gives 3 and is not. A
                    // depth of 0 or less never limits.
                    if (depth > 0 &&
                        dirName.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Length - prefixDepth + 1 > depth)
                    {
                        return GetFilesAndDirectoriesContinuation.DontEnter;
                    }
                    if (lastFolder == null || lastFolder.Path != dirName)
                    {
                        var f = FindAndCreateFolder(root, dirName, buildPathFromRoot ? null : rootPath);
                        // A directory outside rootPath yields null, and the previous node is kept.
                        lastFolder = f ?? lastFolder;
                    }

                    return GetFilesAndDirectoriesContinuation.Continue;
                },
                                GetFilesAndDirectoriesOptions.Recursive | GetFilesAndDirectoriesOptions.IgnoreReadErrors);
            }

            return root;
        }
        
        /// <summary>
        /// Expands environment variables, then maps the result through
        /// FileUtilities.SpecialDirsPathToFile; a file that does not exist gives null.
        /// </summary>
        public static ApplicationInfo GetApplicationInfo(string application)
        {
            string expend = Environment.ExpandEnvironmentVariables(application);
            expend = FileUtilities.SpecialDirsPathToFile(expend);
            if (File.Exists(expend))
            {
                // A null extension list lets a shortcut's target have any extension;
                // AssociatedIconString may still be null.
                string str = GetIconStringForPublishedApp(expend, null);

                return new ApplicationInfo() { AbsolutPathName = expend, AssociatedIconString = str };
            }
            return null;
        }
    }
}
