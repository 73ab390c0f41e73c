/*
 * Pairs a software ID with its run result and formats a one-line error entry in the form "-
 * <display name> (<error code>)".
 */
using EasySetup.Core;
using EasySetup.Core.PackageControl;

namespace EasySetup.App.ViewModel.DispObj
{
    public class InstallErrorDispObj
    {
        public InstallErrorDispObj(SoftwareID id, RunResult runResult)
        {
            this.ID = id;
            this.RunResult = runResult;
        }

        /// <summary>
        /// ソフトウェアIDを取得する
        /// </summary>
        public SoftwareID ID { get; }

        /// <summary>
        /// ソフトウェアの実行結果を取得する
        /// </summary>
        public RunResult RunResult { get; }

        /// <summary>
        /// 表示文字列を取得する
        /// </summary>
        public string DisplayName
        {
            get
            {
                // The string is rebuilt on every read. It dereferences RunResult without a check,
                // so the constructor needs a non-null result.
                return "- " + this.ID.GetDisplayName() + " (" + this.RunResult.ErrorCode.ToString() + ")";
            }
        }
    }
}
