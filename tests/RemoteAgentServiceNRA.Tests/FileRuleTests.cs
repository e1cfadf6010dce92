/*
 * Checks path helpers in FileUtilities. One test turns paths under special folders into %Token%
 * form and back. The other reads a shortcut's target from .lnk files the test builds byte by byte,
 * one with a link-info block and one with only a relative path.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Lorsalia.Utilities.Generic;
using Xunit;

namespace RemoteAgentServiceNRA.Tests
{
    /// <summary>
    /// The path rules behind the resources to check and the start-menu walk (FileUtilities).
    /// </summary>
    public class FileRuleTests
    {
        [Fact]
        public void SpecialFolderPathsBecomeTokensAndBack()
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var file = Path.Combine(home, "apps", "tool");

            var portable = FileUtilities.FileToSpecialDirsPath(file);

            // The home folder is replaced by a %-delimited token, and the rest of the path uses
            // forward slashes.
            Assert.StartsWith("%", portable);
            Assert.EndsWith("apps/tool", portable);
            Assert.Equal(file, FileUtilities.SpecialDirsPathToFile(portable));
            // An unknown token is left as it is.
            Assert.Equal("%NoSuchFolder%/x", FileUtilities.SpecialDirsPathToFile("%NoSuchFolder%/x"));
        }

        [Fact]
        public void ShortcutTargetComesFromTheLinkInfoElseTheRelativePath()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var withLinkInfo = Path.Combine(dir, "a.lnk");
            var localPath = Encoding.ASCII.GetBytes("C:\\Tools\\app.exe\0\0");
            // The seven ints take 28 (0x1C) bytes, so the path begins right after them; the first
            // int is the block's whole length, 0x1C plus 18 path bytes.
            var linkInfo = new[] { 0x1C + localPath.Length, 0x1C, 1, 0, 0x1C, 0, 0x1C + localPath.Length - 1 }
                .SelectMany(BitConverter.GetBytes).Concat(localPath);
            File.WriteAllBytes(withLinkInfo, Header(0x2).Concat(linkInfo).ToArray());

            var withRelativePath = Path.Combine(dir, "b.lnk");
            var relative = "../bin/tool";
            // The relative path is written as a character count in two bytes, followed by its
            // UTF-16 text.
            File.WriteAllBytes(withRelativePath, Header(0x8 | 0x80).Concat(BitConverter.GetBytes((ushort)relative.Length))
                .Concat(Encoding.Unicode.GetBytes(relative)).ToArray());

            Assert.Equal("C:\\Tools\\app.exe", FileUtilities.GetShortcutTargetPath(withLinkInfo));
            // The relative path is resolved against the shortcut's own folder.
            Assert.Equal(Path.GetFullPath(Path.Combine(dir, relative)), FileUtilities.GetShortcutTargetPath(withRelativePath));
        }

        /// <summary>
        /// Builds a 0x4C-byte header with that size in its first four bytes and the given flags at
        /// offset 20.
        /// </summary>
        private static byte[] Header(int linkFlags)
        {
            var header = new byte[0x4C];
            BitConverter.GetBytes(0x4C).CopyTo(header, 0);
            BitConverter.GetBytes(linkFlags).CopyTo(header, 20);
            return header;
        }
    }
}
