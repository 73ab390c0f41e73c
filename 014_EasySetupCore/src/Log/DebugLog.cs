/*
 * Writes timestamped debug lines to one log file per process, filtered by a bit mask of levels,
 * and can dump ProductInfo or DownloadInfo objects as XML files beside that log. Every write goes
 * through the lazily created shared instance, whose file path is fixed from the current time when
 * it is constructed, unless SetForcedLogMode later moves it to another directory and turns on
 * every level. The public WriteLog overloads prefix each message with the time and the calling
 * class and method, found by walking the stack. A line reaches the file only when its level's bit
 * is set in OutputFlag.
 */
using EasySetup.Core.CooperationSystem;
using EasySetup.Core.SupportWebSite;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace EasySetup.Core.Log
{
    /// <summary>
    /// デバッグログ
    /// </summary>
    public class DebugLog
    {
        /// <summary>
        /// ログファイル名フォーマット
        /// </summary>
        private static readonly string LOG_FILE_NAME_FORMAT = "EasySetup_log_{0}.log";

        /// <summary>
        /// ログ出力レベル：トレース
        /// </summary>
        public static readonly uint LogTypeTrace = (uint)1;

        /// <summary>
        /// ログ出力レベル：デバッグ（トレ－ス含む）
        /// </summary>
        public static readonly uint LogTypeDebug = (uint)2;

        /// <summary>
        /// ログ出力レベル：クリティカル（トレ－ス、デバッグ含む）
        /// </summary>
        public static readonly uint LogTypeCritical = (uint)4;

        /// <summary>
        /// シングルトンインスタンス
        /// </summary>
        private static DebugLog instance;

        /// <summary>
        /// ログ出力ファイルパス
        /// </summary>
        private string outputFilePath;

        /// <summary>
        /// シングルトンインスタンス 取得
        /// </summary>
        public static DebugLog Instance
        {
            get
            {
                var temp = instance ?? new DebugLog();
                instance = temp;
                return temp;
            }
        }

        /// <summary>
        /// ログ出力フラグ 取得・設定
        /// </summary>
        public uint OutputFlag { get; set; } = LogTypeCritical;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private DebugLog()
        {
            // The file name carries the start time to the second, so it reads EasySetup_log_
            // followed by 14 digits (year through second) and .log.
            this.outputFilePath = Path.Combine(DirectoryManager.DebugLogDirectoryPath,
                string.Format(LOG_FILE_NAME_FORMAT, DateTime.Now.ToString("yyyyMMddHHmmss")));
        }

        /// <summary>
        /// ログ出力フラグ設定
        /// </summary>
        /// <param name="trace"></param>
        /// <param name="debug"></param>
        /// <param name="critical"></param>
        public static void SetLogFlag(bool trace, bool debug, bool critical)
        {
            // Levels are independent bits checked with a bitwise AND, so setting only debug (2)
            // does not let trace lines (1) through; trace plus debug gives 1|2 = 3, and all false
            // gives 0, which suppresses every write.
            uint flag = 0u;

            if(trace == true)
            {
                flag |= LogTypeTrace;
            }
            if (debug == true)
            {
                flag |= LogTypeDebug;
            }
            if (critical == true)
            {
                flag |= LogTypeCritical;
            }

            Instance.OutputFlag = flag;
        }

        /// <summary>
        /// フォースドログモード設定
        /// </summary>
        public static void SetForcedLogMode()
        {
            // All three levels are enabled before the path is replaced, so lines written earlier
            // stay in the old file and later lines go to a new file in the forced directory.
            SetLogFlag(true,true,true);
            Instance.outputFilePath = Path.Combine(DirectoryManager.ForcedDebugLogDirectoryPath,
                string.Format(LOG_FILE_NAME_FORMAT, DateTime.Now.ToString("yyyyMMddHHmmss")));
        }

        /// <summary>
        /// 呼び出し元の情報を取得します
        /// </summary>
        /// <param name="skipFrames">呼び出し元を特定できるメソッドより上のフレーム数</param>
        /// <returns>[クラス名.メソッド名] 形式の文字列</returns>
        private static string GetCallerInfo(int skipFrames = 2)
        {
            // Frame 0 is this method, 1 is WriteLogCore, 2 is a WriteLog overload and 3 is the
            // code that called WriteLog, which is why the overloads pass 3; if the frame or its
            // method is absent, both names become "Unknown".
            var frame = new StackTrace(true).GetFrame(skipFrames);
            var method = frame?.GetMethod();

            var className = method?.DeclaringType?.Name ?? "Unknown";
            var methodName = method?.Name ?? "Unknown";

            return $"[{className}.{methodName}]";
        }

        /// <summary>
        /// ログ出力処理共通（内部用）
        /// </summary>
        /// <param name="log">出力文字列</param>
        /// <param name="logType">ログ出力レベル</param>
        /// <param name="skipFrames">呼び出し元を特定できるメソッドより上のフレーム数</param>
        private static void WriteLogCore(string log, uint logType, int skipFrames)
        {
            string callerInfo = GetCallerInfo(skipFrames);
            // The prefix uses the current culture's default date and time format.
            log = $"[{DateTime.Now.ToString()}] {callerInfo} " + log;
            Instance.WriteLine(log, logType);
        }

        /// <summary>
        /// ログ出力処理
        /// </summary>
        /// <param name="log">出力文字列</param>
        /// <param name="logType">ログ出力レベル</param>
        /// <param name="o">出力オブジェクト</param>
        public static void WriteLog(string log, uint logType, object o = null)
        {
            // The object's ToString text is filtered by the same level and written as a separate
            // line without the time and caller prefix.
            WriteLogCore(log, logType, 3);
            if (o != null)
            {
                Instance.WriteLine(o.ToString(), logType);
            }
        }

        /// <summary>
        /// ログ出力処理
        /// </summary>
        /// <param name="log">出力文字列</param>
        /// <param name="logType">ログ出力レベル</param>
        /// <param name="productInfo">製品情報</param>
        public static void WriteLog(string log, uint logType, ProductInfo productInfo)
        {
            WriteLogCore(log, logType, 3);
            // The level is checked here because SerializeToXmlFile writes unconditionally; without
            // this test the XML file would be created even when the level is off.
            if ((Instance.OutputFlag & logType) != 0)
            {
                SerializeToXmlFile<ProductInfo>(productInfo);
            }
        }

        /// <summary>
        /// ログ出力処理
        /// </summary>
        /// <param name="log">出力文字列</param>
        /// <param name="logType">ログ出力レベル</param>
        /// <param name="downloadInfo">ダウンロードURL</param>
        public static void WriteLog(string log, uint logType, DownloadInfo downloadInfo)
        {
            WriteLogCore(log, logType, 3);
            if ((Instance.OutputFlag & logType) != 0)
            {
                SerializeToXmlFile<DownloadInfo>(downloadInfo);
            }
        }

        /// <summary>
        /// インストール開始情報を出力する
        /// </summary>
        public static void WriteInitialInformation()
        {
            //トレース、デバッグ、クリティカルすべて出力する。
            uint flag = 0u;
            // The mask 1|2|4 = 7 matches any enabled level, so the header is written unless
            // OutputFlag is 0.
            flag |= LogTypeTrace;
            flag |= LogTypeDebug;
            flag |= LogTypeCritical;

            Instance.WriteLine("**********************************************", flag);
            Instance.WriteLine("* Start Installation...", flag);
            Instance.WriteLine("* StartTime         : " + DateTime.Now.ToString(), flag);
            Instance.WriteLine("* OSVersion         : " + Environment.OSVersion.ToString(), flag);
            Instance.WriteLine("* Architecture      : " + (Environment.Is64BitOperatingSystem ? "x64" : "x86"), flag);
            Instance.WriteLine("* Assembly Version  : " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion, flag);
            Instance.WriteLine("**********************************************", flag);
        }

        /// <summary>
        /// 構造体からXMLに変換し、ログファイルに出力
        /// </summary>
        /// <param name="xml">変換元構造体</param>
        private static void SerializeToXmlFile<T>(T xml)
        {
            // XML files go into the same directory as the current log file and are named after the
            // object's runtime type plus a timestamp to the second.
            string directory = Path.GetDirectoryName(Instance.outputFilePath);
            string filePath = Path.Combine(directory,
                string.Format(xml.GetType().Name + "_{0}.xml", DateTime.Now.ToString("yyyyMMddHHmmss")));

            var count = 1;
            // A name clash within the same second adds a counter starting at (2), e.g.
            // ProductInfo_<timestamp>(2).xml, and the timestamp is read again on each pass.
            while (File.Exists(filePath))
            {
                count++;
                filePath = Path.Combine(directory,
                    string.Format(xml.GetType().Name + "_{0}(" + count.ToString() + ").xml", DateTime.Now.ToString("yyyyMMddHHmmss")));
            }

            XmlSerializer serializer = new XmlSerializer(xml.GetType());

            using (var sw = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                serializer.Serialize(sw, xml);
            }
        }

        /// <summary>
        /// ログファイルに出力
        /// </summary>
        private void WriteLine(string log, uint logType)
        {
            // The file is opened in append mode for each line (created if absent) and closed
            // again, so no handle is kept between writes.
            if ((OutputFlag & logType) != 0)
            {
                using (StreamWriter sw = new StreamWriter(outputFilePath, true, Encoding.UTF8))
                {
                    sw.WriteLine(log);
                }
            }
        }
    }
}
