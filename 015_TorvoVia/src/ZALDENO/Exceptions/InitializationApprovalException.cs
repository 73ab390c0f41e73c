namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// 初期化で承認時に起こる問題の例外
    /// </summary>
    public class InitializationApprovalException : InitializationException
    {
        /// <summary>
        /// エラータイプを入れる
        /// </summary>
        /// <param name="result"></param>
        public InitializationApprovalException(OnlineConfigApprovalException.ApprovalResult result) :base(2, (int)result,"Approval failure")
        {
        }
    }
}
