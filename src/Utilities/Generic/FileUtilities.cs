using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace Lorsalia.Utilities.Generic
{
    public static class FileUtilities
    {
        /// <summary>
        /// The file's text with surrounding white space removed, or null when it cannot be read;
        /// with logFailure the failure goes to the debug output.
        /// </summary>
        public static string ReadAllTextIfPossible(string path, bool logFailure)
        {
            try
            {
                return File.ReadAllText(path).Trim();
            }
            catch (Exception ex)
            {
                DebuggingNoTranslate.OutputDebugString(logFailure, "Cannot read {0}: {1}", path, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Looks for relativePath (a file or a directory; either kind of slash) under startDirectory
        /// and then under each of its parents, and returns the first full path that exists.
        /// </summary>
        public static string FindFileInParent(string startDirectory, string relativePath, bool throwIfNotFound)
        {
            relativePath = relativePath.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            for (var dir = new DirectoryInfo(startDirectory); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, relativePath);
                if (File.Exists(candidate) || Directory.Exists(candidate))
                {
                    return candidate;
                }
            }
            if (throwIfNotFound)
            {
                throw new FileNotFoundException(string.Format("{0} not found in {1} or its parents", relativePath, startDirectory), relativePath);
            }
            return null;
        }

        public static string CurrentAssemblyDirectory()
        {
            return Path.GetDirectoryName(typeof(FileUtilities).Assembly.Location);
        }

        /// <summary>
        /// The target of a shell link (.lnk) file read from its Shell Link binary format (MS-SHLLINK):
        /// the local or network path of its LinkInfo, else its environment-variable target, else its
        /// relative path. Null when the link has none of them (for example an advertised shortcut).
        /// </summary>
        public static string GetShortcutTargetPath(string shortcutFile)
        {
            byte[] b = File.ReadAllBytes(shortcutFile);
            const int HasLinkTargetIDList = 0x1, HasLinkInfo = 0x2, HasName = 0x4, HasRelativePath = 0x8, HasIconLocation = 0x40, IsUnicode = 0x80, HasExpString = 0x200;
            if (b.Length < 0x4C || BitConverter.ToInt32(b, 0) != 0x4C)
            {
                return null;
            }
            int flags = BitConverter.ToInt32(b, 20);
            int pos = 0x4C;
            if ((flags & HasLinkTargetIDList) != 0)
            {
                pos += 2 + BitConverter.ToUInt16(b, pos);
            }
            string target = null;
            if ((flags & HasLinkInfo) != 0)
            {
                int headerSize = BitConverter.ToInt32(b, pos + 4);
                int infoFlags = BitConverter.ToInt32(b, pos + 8);
                string suffix = headerSize >= 0x24 ? ReadUnicodeZ(b, pos + BitConverter.ToInt32(b, pos + 0x20))
                    : ReadAnsiZ(b, pos + BitConverter.ToInt32(b, pos + 0x18));
                if ((infoFlags & 1) != 0)
                {
                    target = (headerSize >= 0x24 ? ReadUnicodeZ(b, pos + BitConverter.ToInt32(b, pos + 0x1C))
                        : ReadAnsiZ(b, pos + BitConverter.ToInt32(b, pos + 0x10))) + suffix;
                }
                else if ((infoFlags & 2) != 0)
                {
                    int net = pos + BitConverter.ToInt32(b, pos + 0x14);
                    string netName = ReadAnsiZ(b, net + BitConverter.ToInt32(b, net + 8));
                    target = suffix.Length == 0 ? netName : netName.TrimEnd('\\') + "\\" + suffix;
                }
                pos += BitConverter.ToInt32(b, pos);
            }
            // StringData: NAME_STRING, RELATIVE_PATH, WORKING_DIR, COMMAND_LINE_ARGUMENTS, ICON_LOCATION,
            // each present by its flag as a character count and the characters.
            string relativePath = null;
            int charSize = (flags & IsUnicode) != 0 ? 2 : 1;
            for (int flag = HasName; flag <= HasIconLocation; flag <<= 1)
            {
                if ((flags & flag) != 0)
                {
                    int count = BitConverter.ToUInt16(b, pos) * charSize;
                    if (flag == HasRelativePath)
                    {
                        relativePath = charSize == 2 ? Encoding.Unicode.GetString(b, pos + 2, count) : Encoding.Default.GetString(b, pos + 2, count);
                    }
                    pos += 2 + count;
                }
            }
            // ExtraData blocks; an EnvironmentVariableDataBlock (0xA0000001) holds its Unicode target at offset 268.
            while (string.IsNullOrEmpty(target) && (flags & HasExpString) != 0 && pos + 8 <= b.Length && BitConverter.ToInt32(b, pos) >= 8)
            {
                if (BitConverter.ToUInt32(b, pos + 4) == 0xA0000001)
                {
                    target = Environment.ExpandEnvironmentVariables(ReadUnicodeZ(b, pos + 268));
                }
                pos += BitConverter.ToInt32(b, pos);
            }
            if (string.IsNullOrEmpty(target) && !string.IsNullOrEmpty(relativePath))
            {
                target = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(shortcutFile)), relativePath));
            }
            return target;
        }

        private static string ReadAnsiZ(byte[] b, int start)
        {
            int end = Array.IndexOf(b, (byte)0, start);
            return Encoding.Default.GetString(b, start, (end < 0 ? b.Length : end) - start);
        }

        private static string ReadUnicodeZ(byte[] b, int start)
        {
            int end = start;
            while (end + 1 < b.Length && (b[end] != 0 || b[end + 1] != 0))
            {
                end += 2;
            }
            return Encoding.Unicode.GetString(b, start, end - start);
        }

        /// <summary>
        /// The icon that the shell shows for the file (Windows only).
        /// </summary>
        public static Icon GetDefaultIcon(string file)
        {
            return Icon.ExtractAssociatedIcon(file);
        }

        /// <summary>
        /// The icon as a base64 PNG image.
        /// </summary>
        public static string IconToString(Icon icon)
        {
            using (Bitmap bitmap = icon.ToBitmap())
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Replaces the longest leading special folder of the path by its token "%FolderName%"
        /// (an Environment.SpecialFolder name, for example %CommonStartMenu%\Programs), so that the
        /// path holds on another machine or user. Other paths are returned unchanged.
        /// </summary>
        public static string FileToSpecialDirsPath(string path)
        {
            string bestFolder = null;
            string bestName = null;
            foreach (Environment.SpecialFolder folder in Enum.GetValues(typeof(Environment.SpecialFolder)))
            {
                string folderPath = Environment.GetFolderPath(folder, Environment.SpecialFolderOption.DoNotVerify).TrimEnd('\\', '/');
                if (folderPath.Length > 0 && (bestFolder == null || folderPath.Length > bestFolder.Length)
                    && path.StartsWith(folderPath, StringComparison.OrdinalIgnoreCase)
                    && (path.Length == folderPath.Length || path[folderPath.Length] == '\\' || path[folderPath.Length] == '/'))
                {
                    bestFolder = folderPath;
                    bestName = folder.ToString();
                }
            }
            return bestFolder == null ? path : "%" + bestName + "%" + path.Substring(bestFolder.Length);
        }

        /// <summary>
        /// The reverse of FileToSpecialDirsPath: a leading "%FolderName%" token becomes the folder's
        /// path on this machine.
        /// </summary>
        public static string SpecialDirsPathToFile(string path)
        {
            int end = path.StartsWith("%") ? path.IndexOf('%', 1) : -1;
            if (end > 1 && Array.IndexOf(Enum.GetNames(typeof(Environment.SpecialFolder)), path.Substring(1, end - 1)) >= 0)
            {
                var folder = (Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), path.Substring(1, end - 1));
                return Environment.GetFolderPath(folder, Environment.SpecialFolderOption.DoNotVerify) + path.Substring(end + 1);
            }
            return path;
        }
    }
}
