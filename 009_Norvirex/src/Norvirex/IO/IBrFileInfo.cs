/*
 * Declares the file-system abstraction: a file that opens streams in one of six modes and reports
 * its name, path, size and existence, and a directory that creates, lists and looks up files and
 * subfolders as these same interfaces, so callers never touch System.IO types directly.
 */
using System.Collections.Generic;
using System.IO;

namespace Norvirex.IO
{
    public enum BrFileMode
    {
        CreateNew,
        Create,
        Open,
        OpenOrCreate,
        Truncate,
        Append,
    }

    public interface IBrFileInfo
    {
        Stream Open(BrFileMode mode);
        Stream OpenRead();
        void Delete();
        bool Exists();
        long Length();
        string GetFileName();
        string GetAbsolutePath();
    }

    public interface IBrDirectoryInfo
    {
        void Create();
        bool Exists();
        void Delete();
        /// <summary>
        /// Returns the new file as an IBrFileInfo.
        /// </summary>
        IBrFileInfo CreateNewFile(string newFileName);
        IBrDirectoryInfo CreateNewFolder(string newFolderName);
        List<IBrFileInfo> GetFiles();
        IBrFileInfo GetFile(string fileName);
    }
}
