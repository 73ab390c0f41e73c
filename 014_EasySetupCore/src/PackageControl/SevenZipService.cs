/*
 * Unpacks downloaded packages using the 7-Zip library and System.IO.Compression, running each
 * extraction on a worker task and reporting through ExtractResult. The static constructor points
 * the library at the 7z.dll under libs that matches the process bitness, before any extractor is
 * created. ExtractPEFile unpacks an executable as a PE archive and picks its largest file, and
 * ExtraZipFile can then unpack that file as a zip while polling a flag set by the library's finish
 * event. ExtractZipAfterLPE instead unzips directly and looks for the named executable, and
 * IsLPECorresponded reads a file's version info to choose between these paths.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Linq;
using System.IO.Compression;
using SevenZip;

namespace EasySetup.Core.PackageControl
{
    public class SevenZipService
    {
        public class ExtractResult
        {
            public string Path { get; set; }
            /// <summary>
            /// A result counts as success only when it has a path and no exception, so the empty
            /// ExtractResult returned for missing input or a timeout is a failure.
            /// </summary>
            public bool Succeed => Ex == null && !string.IsNullOrEmpty(Path);
            public Exception Ex { get; set; } = null;
        }

        /// <summary>
        /// Set by the ExtractionFinished handler and polled by ExtraZipFile; it belongs to the
        /// instance, so two ExtraZipFile calls on one instance must not overlap.
        /// </summary>
        private bool expandFinished;

        static SevenZipService()
        {
            SevenZipBase.SetLibraryPath(
                Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    Environment.Is64BitProcess ? X64_7Z_DLL_FILE_PATH : X86_7Z_DLL_FILE_PATH)
                );
        }

        public async Task<ExtractResult> ExtractPEFile(string filePath, string destinationDirectoryPath)
        {
            return await Task.Run(() =>
            {
                try
                {
                    SevenZipExtractor sevenZipExtractor = new SevenZipExtractor(filePath, InArchiveFormat.PE);
                    sevenZipExtractor.ExtractArchive(destinationDirectoryPath);
                }
                catch (Exception ex)
                {
                    return new ExtractResult
                    {
                        Ex = ex
                    };
                }

                var directory = new DirectoryInfo(destinationDirectoryPath);
                // Takes the largest non-empty file at the top level of the destination, which also
                // includes any files that were there before the extraction.
                var finded = directory.GetFiles("*", SearchOption.TopDirectoryOnly)
                    .Select((file) => new
                    {
                        file,
                        len = file.Length
                    })
                    .Where(a => a.len > 0)
                    .OrderByDescending(a => a.len)
                    .Select(a => a.file)
                    .FirstOrDefault();
                return new ExtractResult
                {
                    // 展開したファイルのサイズが0や、ファイルがなかった場合はnull
                    Path = finded != null ? finded.FullName : null
                };
            });
        }

        public async Task<ExtractResult> ExtraZipFile(string filePath, string destinationDirectoryPath)
        {
            // A missing archive returns a failed result without starting a task.
            if (File.Exists(filePath) == false)
            {
                return new ExtractResult();
            }

            return await Task.Run(async () =>
            {
                SevenZipExtractor sevenZipExtractor = new SevenZipExtractor(filePath, InArchiveFormat.Zip);
                sevenZipExtractor.Extracting += ExtraZipFile_Extracting;
                sevenZipExtractor.ExtractionFinished += ExtraZipFile_ExtractionFinished;
                // Cleared before BeginExtractArchive so that a finish from an earlier extraction
                // on this instance is not mistaken for this one.
                this.expandFinished = false;
                sevenZipExtractor.BeginExtractArchive(destinationDirectoryPath);

                // Polls once per second for at most EXTRACT_LOOP_COUNT rounds, so 600 × 1000 ms
                // gives up after about ten minutes and returns a failed result.
                for (int count = EXTRACT_LOOP_COUNT; count > 0; count--)
                {
                    if (this.expandFinished == true)
                    {
                        // ExtractionFinishedで伸張終了を記録
                        break;
                    }
                    await Task.Delay(EXTRACT_WAIT_TIME_MILLISEC);
                }

                if (this.expandFinished == true)
                {
                    return new ExtractResult
                    {
                        Path = destinationDirectoryPath
                    };
                }
                return new ExtractResult();
            });
        }

        public async Task<ExtractResult> ExtractZipAfterLPE(string filePath, string destinationDirectoryPath, string executionFileName)
        {
            return await Task.Run(() =>
            {
                try
                {
                    ZipFile.ExtractToDirectory(filePath, destinationDirectoryPath);
                }
                catch (Exception ex)
                {
                    return new ExtractResult
                    {
                        Ex = ex
                    };
                }
                // Searches all subdirectories for a file whose extension equals ".exe" by
                // case-sensitive comparison and whose full path contains executionFileName; the
                // first match wins.
                var finded = (new DirectoryInfo(destinationDirectoryPath)).GetFiles("*", SearchOption.AllDirectories)
                    .Where(x => x.Extension.Equals(".exe") && x.FullName.Contains(executionFileName))
                    .FirstOrDefault();
                return new ExtractResult
                {
                    // ファイルがなかった場合はnull
                    Path = finded != null ? finded.FullName : null
                };
            });
        }

        /// <summary>
        /// ダウンロードしたファイルの情報から、LPE対応がされているかチェックします
        /// </summary>
        /// <param name="DownloadedFile">ダウンロードしたファイルそのもの</param>
        /// <returns>
        /// true:  対応している
        /// false: 対応していない
        /// </returns>
        public bool IsLPECorresponded(string DownloadedFile)
        {
            // A file with no company name counts as corresponding; only a file whose company name
            // contains COMPANY_NAME_BEFORE_LPE returns false.
            FileVersionInfo ver = FileVersionInfo.GetVersionInfo(DownloadedFile);
            string companyName = ver.CompanyName ?? string.Empty;
            return !companyName.Contains(COMPANY_NAME_BEFORE_LPE);
        }

        private void ExtraZipFile_Extracting(object sender, ProgressEventArgs e)
        {
        }

        /// <summary>
        /// 展開が終了したときのイベントハンドラ
        /// </summary>
        private void ExtraZipFile_ExtractionFinished(object sender, EventArgs e)
        {
            this.expandFinished = true;
        }
        private const string X86_7Z_DLL_FILE_PATH = "libs\\x86\\7z.dll";
        private const string X64_7Z_DLL_FILE_PATH = "libs\\x64\\7z.dll";

        private const string COMPANY_NAME_BEFORE_LPE = "MELTEVAN CORPORATION";
        private const int EXTRACT_LOOP_COUNT = 600;
        private const int EXTRACT_WAIT_TIME_MILLISEC = 1000;
    }
}
