/*
 * Approval failure from the online configuration flow that records which ApprovalResult occurred
 * and converts it into an initialization error.
 */
using System.Collections.Generic;

namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// 承諾時の問題
    /// </summary>
    public class OnlineConfigApprovalException : OnlineConfigException
    {
        public ApprovalResult Result;

        /// <summary>
        /// Passes an empty message, so this exception's Message is empty.
        /// </summary>
        public OnlineConfigApprovalException(ApprovalResult result) : base("")
        {
            this.Result = result;
        }

        /// <summary>
        /// 初期化時の例外に変換して返す
        /// </summary>
        /// <returns></returns>
        public override InitializationException ToInitialization()
        {
            // The converted error receives the enum's ordinal, not the CodeDictionary value:
            // Limitation becomes 0, while its dictionary code is -1.
            return new InitializationApprovalException(this.Result);
        }

        public enum ApprovalResult
        {
            Limitation,
            Busy,
            NoPermission,
            Denied,
            Timeout
        }

        /// <summary>
        /// Has one entry per enum member, so indexing with any ApprovalResult succeeds.
        /// </summary>
        public static Dictionary<ApprovalResult, int> CodeDictionary = new Dictionary<ApprovalResult, int>
        {
            // 制限により申請中断
            { ApprovalResult.Limitation, -1 },
            // 申請多数により本体で受理不可
            { ApprovalResult.Busy, -2 },
            // 本体利用権無し
            { ApprovalResult.NoPermission, -3},
            // 本体で拒否
            { ApprovalResult.Denied, 3},
            // 本体で承諾しなかった
            { ApprovalResult.Timeout, 4},
        };
    }
}
