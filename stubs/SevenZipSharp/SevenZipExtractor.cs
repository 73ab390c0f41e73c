// Stand-in for SevenZipSharp's extractor (outside code, not served by any registry): the members that
// EasySetup.Core's SevenZipService calls. Zip archives are extracted with SharpCompress; a PE image
// (e.g. a self-extracting exe) is split into its sections and the data appended after them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using SharpCompress.Archives;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;

namespace SevenZip
{
    /// <summary>
    /// Only Zip and PE are defined in this stub, while SevenZipSharp's InArchiveFormat also names
    /// SevenZip, Rar, Tar, GZip and many other formats.
    /// </summary>
    public enum InArchiveFormat
    {
        Zip,
        PE,
    }

    public abstract class SevenZipBase
    {
        /// <summary>Path of the native 7z library; kept only, since the work is done in managed code.</summary>
        public static string LibraryPath { get; private set; }

        public static void SetLibraryPath(string libraryPath)
        {
            LibraryPath = libraryPath;
        }
    }

    /// <summary>
    /// This stub carries only PercentDone, while SevenZipSharp's ProgressEventArgs also reports
    /// PercentDelta.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(byte percentDone)
        {
            PercentDone = percentDone;
        }

        public byte PercentDone { get; }
    }

    /// <summary>
    /// Unlike SevenZipSharp's SevenZipExtractor, this class does not implement IDisposable. Each
    /// extraction opens and closes the archive itself, and any format other than PE is read as a
    /// zip, whatever the file holds.
    /// </summary>
    public class SevenZipExtractor : SevenZipBase
    {
        private readonly string archivePath;
        private readonly InArchiveFormat format;

        public event EventHandler<ProgressEventArgs> Extracting;
        public event EventHandler<EventArgs> ExtractionFinished;

        public SevenZipExtractor(string archiveFullName, InArchiveFormat format)
        {
            if (!File.Exists(archiveFullName))
            {
                throw new FileNotFoundException("The archive does not exist.", archiveFullName);
            }
            archivePath = archiveFullName;
            this.format = format;
        }

        public void ExtractArchive(string directory)
        {
            Directory.CreateDirectory(directory);
            if (format == InArchiveFormat.PE)
            {
                ExtractPE(directory);
            }
            else
            {
                ExtractZip(directory);
            }
            ExtractionFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Extracts on a worker thread; ExtractionFinished tells when it has succeeded.</summary>
        public void BeginExtractArchive(string directory)
        {
            Task.Run(() => ExtractArchive(directory));
        }

        private void ExtractZip(string directory)
        {
            using (var archive = ZipArchive.Open(archivePath))
            {
                var entries = new List<ZipArchiveEntry>(archive.Entries);
                var options = new ExtractionOptions { ExtractFullPath = true, Overwrite = true };
                for (int i = 0; i < entries.Count; i++)
                {
                    if (!entries[i].IsDirectory)
                    {
                        entries[i].WriteToDirectory(directory, options);
                    }
                    Extracting?.Invoke(this, new ProgressEventArgs((byte)((i + 1) * 100 / entries.Count)));
                }
            }
        }

        /// <summary>
        /// Writes each section's raw data to a file named after the section, and the data that
        /// follows the last section (where a self-extractor keeps its archive) to "[overlay]".
        /// </summary>
        private void ExtractPE(string directory)
        {
            byte[] image = File.ReadAllBytes(archivePath);
            if (image.Length < 0x40 || image[0] != 'M' || image[1] != 'Z')
            {
                throw new InvalidDataException("The file is not a PE image.");
            }
            int header = BitConverter.ToInt32(image, 0x3C);
            if (header < 0 || header + 24 > image.Length || BitConverter.ToUInt32(image, header) != 0x00004550)
            {
                throw new InvalidDataException("The file is not a PE image.");
            }
            int sectionCount = BitConverter.ToUInt16(image, header + 6);
            int sectionTable = header + 24 + BitConverter.ToUInt16(image, header + 20);
            long end = sectionTable + sectionCount * 40;
            for (int i = 0; i < sectionCount; i++)
            {
                int entry = sectionTable + i * 40;
                if (entry + 40 > image.Length)
                {
                    throw new InvalidDataException("The PE section table is truncated.");
                }
                string name = Encoding.ASCII.GetString(image, entry, 8).TrimEnd('\0');
                long size = BitConverter.ToUInt32(image, entry + 16);
                long offset = BitConverter.ToUInt32(image, entry + 20);
                if (size == 0)
                {
                    continue;
                }
                if (offset + size > image.Length)
                {
                    throw new InvalidDataException("The PE section " + name + " is truncated.");
                }
                WritePart(directory, name, image, offset, size);
                end = Math.Max(end, offset + size);
                Extracting?.Invoke(this, new ProgressEventArgs((byte)((i + 1) * 100 / (sectionCount + 1))));
            }
            if (end < image.Length)
            {
                WritePart(directory, "[overlay]", image, end, image.Length - end);
            }
            Extracting?.Invoke(this, new ProgressEventArgs(100));
        }

        private static void WritePart(string directory, string name, byte[] image, long offset, long size)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            using (var file = File.Create(Path.Combine(directory, name)))
            {
                file.Write(image, (int)offset, (int)size);
            }
        }
    }
}
