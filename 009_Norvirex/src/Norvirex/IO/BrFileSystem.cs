/*
 * BrFileSystem has an internal constructor and creates IBrFileInfo and IBrDirectoryInfo wrappers
 * from paths or from existing FileInfo and DirectoryInfo objects. The wrappers forward each call
 * to System.IO. BrDirectoryInfo builds child paths from its full name plus the platform separator,
 * and returns further wrappers for the files and folders it creates or finds, so callers stay on
 * the interfaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Permissions;
using System.Security;

namespace Norvirex.IO
{
    public class BrFileSystem
    {
        internal BrFileSystem()
        {
        }
        
        public IBrFileInfo CreateBrFileInfo(string path)
        {
            return new BrFileInfo(new FileInfo(path));
        }

        public IBrDirectoryInfo CreateBrDirectoryInfo(string path)
        {
            return new BrDirectoryInfo(new DirectoryInfo(path));
        }

        public IBrFileInfo CreateBrFileInfo(FileInfo info)
        {
            return new BrFileInfo(info);
        }

        public IBrDirectoryInfo CreateBrDirectoryInfo(DirectoryInfo info)
        {
            return new BrDirectoryInfo(info);
        }
    }

    internal class BrFileInfo : IBrFileInfo
    {
        private FileInfo _fileInfo = null;

        internal BrFileInfo(FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
        }

        /// <summary>
        /// Maps each BrFileMode one to one onto FileMode; any other value throws
        /// NotImplementedException.
        /// </summary>
        private static FileMode GetFileMode(BrFileMode mode)
        {
            switch (mode)
            {
                case BrFileMode.CreateNew:
                    return FileMode.CreateNew;
                case BrFileMode.Create:
                    return FileMode.Create;
                case BrFileMode.Open:
                    return FileMode.Open;
                case BrFileMode.OpenOrCreate:
                    return FileMode.OpenOrCreate;
                case BrFileMode.Truncate:
                    return FileMode.Truncate;
                case BrFileMode.Append:
                    return FileMode.Append;
                default:
                    throw new NotImplementedException("Unknown file mode");
            }
        }

        public Stream Open(BrFileMode mode)
        {
            // FileInfo.Open(mode) requests read-write access, which FileStream rejects together
            // with Append. File.Open picks write-only access for Append, so appending goes through
            // the path instead.
            if (mode == BrFileMode.Append)
            {
                return File.Open(_fileInfo.FullName, FileMode.Append);
            }
            return _fileInfo.Open(GetFileMode(mode));
        }

        public Stream OpenRead()
        {
            return _fileInfo.OpenRead();
        }

        public void Delete()
        {
            _fileInfo.Delete();
        }

        /// <summary>
        /// FileInfo caches its state after the first read, so this can miss changes made to the
        /// file afterwards.
        /// </summary>
        public bool Exists()
        {
            return _fileInfo.Exists;
        }

        /// <summary>
        /// Throws FileNotFoundException when the file does not exist.
        /// </summary>
        public long Length()
        {
            return _fileInfo.Length;
        }

        public string GetFileName()
        {
            return _fileInfo.Name;
        }

        public string GetAbsolutePath()
        {
            return _fileInfo.FullName;
        }
    }

    internal class BrDirectoryInfo : IBrDirectoryInfo
    {
        /// <summary>
        /// Paths are joined with the platform's directory separator.
        /// </summary>
        private static readonly string Separator = Path.DirectorySeparatorChar.ToString();
        private DirectoryInfo _directoryInfo = null;

        public BrDirectoryInfo(DirectoryInfo info)
        {
            _directoryInfo = info;
        }

        public void Create()
        {
            _directoryInfo.Create();
        }

        public bool Exists()
        {
            return _directoryInfo.Exists;
        }

        public void Delete()
        {
            _directoryInfo.Delete();
        }

        /// <summary>
        /// The file is created on disk before the wrapper is returned, not on first use of the
        /// wrapper.
        /// </summary>
        public IBrFileInfo CreateNewFile(string newFileName)
        {
            string root = _directoryInfo.FullName;

            string path;
            // A root that already ends in the separator, such as a drive root, would otherwise
            // get a doubled separator.
            if (root.EndsWith(Separator))
            {
                path = root + newFileName;
            }
            else
            {
                path = root + Separator + newFileName;
            }

            FileInfo newFileInfo = new FileInfo(path);
            // Create opens a stream and truncates any existing file of that name to zero length.
            // Disposing the stream at once releases the handle, so the returned wrapper can open
            // the file again.
            newFileInfo.Create().Dispose();

            return new BrFileInfo(newFileInfo);
        }

        public IBrDirectoryInfo CreateNewFolder(string newFolderName)
        {
            // The returned wrapper points at the new subfolder, not at this folder.
            return new BrDirectoryInfo(_directoryInfo.CreateSubdirectory(newFolderName));
        }

        public List<IBrFileInfo> GetFiles()
        {
            // Only files directly inside this folder are listed, not those in subfolders; an empty
            // folder gives an empty list.
            FileInfo[] FileInfos = _directoryInfo.GetFiles();

            List<IBrFileInfo> list = new List<IBrFileInfo>();
            foreach (FileInfo fileInfo in FileInfos)
            {
                list.Add(new BrFileInfo(fileInfo));
            }
            return list;
        }

        public IBrFileInfo GetFile(string fileName)
        {
            string root = _directoryInfo.FullName;

            string path;
            // Same separator rule as CreateNewFile: a root of "C:\" with "a.txt" gives "C:\a.txt",
            // while "C:\data" gives "C:\data\a.txt".
            if (root.EndsWith(Separator))
            {
                path = root + fileName;
            }
            else
            {
                path = root + Separator + fileName;
            }

            FileInfo file = new FileInfo(path);
            
            // A missing file gives null rather than a wrapper, unlike CreateBrFileInfo, which
            // wraps any path.
            if (file.Exists == false)
            {
                return null;
            }
            
            return new BrFileInfo(file);
        }
    }
}
