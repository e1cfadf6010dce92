/*
 * Creates folders and walks their contents on Windows. EnsureDirectory creates a folder, or with
 * deleteFirst removes and recreates an existing one. It then polls until the file system shows the
 * expected state or five seconds pass, and asserts on the result. GetFilesAndDirectories walks a
 * folder with the native FindFirstFile and FindNextFile calls and hands each entry to a callback;
 * the callback's return value can stop the walk or keep it out of a subfolder.
 * CreateFolderWithUserRights builds an access list and creates the folder with it: full control
 * for creator owner, local system and administrators, plus optional rights for built-in users.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ComponentModel;

namespace Lorsalia.Utilities.Generic
{
  public static class DirectoryUtils
  {
    // Creates the directory and waits (up to 5 seconds) for the OS to actually
    // create the directory.  This is needed because on Windows 2003 and NTFS,
    // the process can return from Close() but not actually have the listing
    // from Directory.GetFiles() updated.
    public static string EnsureDirectory(string name)
    {
      return EnsureDirectory(name, false);
    }

    /// <summary>
    /// deleteFirst only matters for a folder that already exists, which is then removed together
    /// with all its contents.
    /// </summary>
    public static string EnsureDirectory(string name, bool deleteFirst)
    {
      if (!Directory.Exists(name))
        Directory.CreateDirectory(name);
      else if (deleteFirst)
      {
        Directory.Delete(name, true);
        var sw = Stopwatch.StartNew();
        // Delete can return before the folder is gone, so this polls every 250 ms for up to 5
        // seconds; if the folder still exists, the assertion below reports DirectoryDoesNotExist
        // instead of recreating it.
        while (Directory.Exists(name) && sw.ElapsedMilliseconds < 5000)
        {
          System.Threading.Thread.Sleep(250);
        }
        Debugging.AlwaysAssert(UtilityError.DirectoryDoesNotExist,
                     !Directory.Exists(name), name);
        Directory.CreateDirectory(name);
      }

      // Both the create path and the recreate path end here, waiting up to 5 seconds for the
      // folder to appear before asserting DidNotCreateDirectory; on success the name is returned
      // unchanged.
      var sw2 = Stopwatch.StartNew();
      while (!Directory.Exists(name) && sw2.ElapsedMilliseconds < 5000)
      {
        System.Threading.Thread.Sleep(250);
      }
      Debugging.AlwaysAssert(UtilityError.DidNotCreateDirectory,
                   Directory.Exists(name), name);
      return name;
    }

    public static GetFilesAndDirectoriesContinuation GetFilesAndDirectories(
      string directory, Func<string, WIN32_FIND_DATA, GetFilesAndDirectoriesContinuation> handler,
      GetFilesAndDirectoriesOptions opts)
    {
      // A missing folder fails the assertion before any native call, and the full path makes every
      // directory passed to the handler absolute.
      DebuggingNoTranslate.AlwaysAssert(Directory.Exists(directory));
      return DoGetFilesAndDirectories(Path.GetFullPath(directory),
          handler, opts);
    }

    public static void GetFilesAndDirectories(string directory, Func<string, GetFilesAndDirectoriesContinuation> fileHandler, Func<string, GetFilesAndDirectoriesContinuation> directoryHandler,
      GetFilesAndDirectoriesOptions opts)
    {
      // Entries without the Directory attribute go to fileHandler and all others go to
      // directoryHandler, each with its full path. A null handler counts as Continue, and the
      // overall result is discarded.
      GetFilesAndDirectories(directory, (dir, info) => ((info.dwFileAttributes & FileAttributes.Directory) == 0) ?
        ((fileHandler == null) ? GetFilesAndDirectoriesContinuation.Continue : fileHandler(Path.Combine(dir, info.cFileName))) :
        ((directoryHandler == null) ? GetFilesAndDirectoriesContinuation.Continue : directoryHandler(Path.Combine(dir, info.cFileName))), opts);
    }

    private static GetFilesAndDirectoriesContinuation DoGetFilesAndDirectories(
      string directory, Func<string, WIN32_FIND_DATA, GetFilesAndDirectoriesContinuation> handler,
      GetFilesAndDirectoriesOptions opts)
    {
      WIN32_FIND_DATA info;
      // The trailing \* lists every entry, including the . and .. entries skipped below.
      IntPtr hFind = NativeMethods.FindFirstFile(directory + @"\*", out info);
      // A handle of -1 means the call failed. Access denied is swallowed only when
      // IgnoreReadErrors is set, so a protected subfolder in a recursive walk is skipped and the
      // walk goes on; any other error throws Win32Exception.
      if (hFind == Handle.INVALID_HANDLE_VALUE)
      {
        int err = Marshal.GetLastWin32Error();
        if (err == NativeMethods.ERROR_ACCESS_DENIED && 
            ((opts & GetFilesAndDirectoriesOptions.IgnoreReadErrors) != 0))
          return GetFilesAndDirectoriesContinuation.Continue;
        throw new Win32Exception(err);
      }
      try
      {
        do
        {
          if (info.cFileName != "." && info.cFileName != "..")
          {
            GetFilesAndDirectoriesContinuation continueStatus = handler(directory, info);
            if (continueStatus == GetFilesAndDirectoriesContinuation.Stop)
              return GetFilesAndDirectoriesContinuation.Stop;

            // Recursion happens only when the handler did not return DontEnter, Recursive is set
            // and the entry is a folder. A Stop from any depth unwinds all the way to the top.
            if (continueStatus != GetFilesAndDirectoriesContinuation.DontEnter &&
                ((opts & GetFilesAndDirectoriesOptions.Recursive) != 0) &&
                ((info.dwFileAttributes & FileAttributes.Directory) != 0))
            {
              continueStatus = DoGetFilesAndDirectories(
                  Path.Combine(directory, info.cFileName), handler, opts);
              if (continueStatus == GetFilesAndDirectoriesContinuation.Stop)
                return GetFilesAndDirectoriesContinuation.Stop;
            }
          }
        } while(NativeMethods.FindNextFile(hFind, out info));
        return GetFilesAndDirectoriesContinuation.Continue;
      }
      finally
      {
        // Closes the find handle on every exit, including early Stop returns and a handler that
        // throws.
        NativeMethods.FindClose(hFind);
      }
    }

    /// <summary>
    /// Parses userRights as an integer of FileSystemRights flags. When the text does not parse, no
    /// folder is created and true is returned. An exception from creation gives false instead of
    /// propagating.
    /// </summary>
    public static bool CreateFolderWithUserRightsInstallerWrapper(string folder, string userRights)
    {
      try
      {
        int userRightsIntVal;
        if (int.TryParse(userRights, out userRightsIntVal))
        {
          FileSystemRights actualUserRights = (FileSystemRights)userRightsIntVal;
          DirectoryUtils.CreateFolderWithUserRights(folder, actualUserRights);
        }
        return true;
      }
      catch
      {
        return false;
      }
    }
    
    //user rights could be the total sum of multiple flags from FileSystemRights enum
    public static void CreateFolderWithUserRights(string folder, FileSystemRights userRights)
    {
      var dSecurity = new DirectorySecurity();
      // Each rule is inherited by files and subfolders, but NoPropagateInherit limits it to the
      // folder's direct children.
      dSecurity.AddAccessRule( new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.CreatorOwnerSid, null),
              FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
              PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
      dSecurity.AddAccessRule( new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
              FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
              PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
      dSecurity.AddAccessRule( new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
              FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
              PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
      // A zero value adds no entry for built-in users, which leaves only the three full-control
      // entries.
      if(userRights != 0)
      {
          dSecurity.AddAccessRule( new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                  userRights, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                  PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
      }
      // CreateDirectory also succeeds on an existing folder, and the access list is applied in
      // both cases.
      var dirInfo = Directory.CreateDirectory(folder);
      dirInfo.SetAccessControl(dSecurity);
    }
  }
}
