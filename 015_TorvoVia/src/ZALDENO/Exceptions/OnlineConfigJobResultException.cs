/*
 * Abstract base for failures reported by a job's result step, holding the JobResult and a location
 * byte that each subclass fixes.
 */
using System.Collections.Generic;

namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// Result処理での失敗
    /// </summary>
    public abstract class OnlineConfigJobResultException : OnlineConfigException
    {
        /// <summary>
        /// Set by subclasses; OnlineConfigRegisterBocException uses 4, the same location its
        /// initialization counterpart passes.
        /// </summary>
        public byte Location;
        public JobResult Result;
        public enum JobResult
        {
            Connection,    // 通信確立不可
            Proxy,         // プロキシエラー
            Timeout,       // 通信タイムアウト
            Dns,           // DNS登録無し
            Clock,         // 日時異常
            Internal       // その他内部エラー
        }

        /// <summary>
        /// Gives every JobResult a distinct negative code, from -1 for Connection to -6 for
        /// Internal.
        /// </summary>
        public static Dictionary<JobResult, int> CodeDictionary = new Dictionary<JobResult, int>
        {
            //通信確立不可
            {JobResult.Connection, -1},
            //プロキシエラー
            {JobResult.Proxy, -2},
            //通信タイムアウト
            {JobResult.Timeout, -3},
            //DNS登録無し
            {JobResult.Dns, -4},
            //日時異常
            {JobResult.Clock, -5},
            //その他内部エラー
            {JobResult.Internal, -6},
        };

        protected OnlineConfigJobResultException(JobResult result, byte location, string message) : base(message)
        {
            this.Result = result;
            this.Location = location;
        }
    }
}
