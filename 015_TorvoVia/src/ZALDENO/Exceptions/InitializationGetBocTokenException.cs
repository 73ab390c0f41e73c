namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// 初期化で認可トークン取得時に起こる問題の例外
    /// </summary>
    public class InitializationGetBocTokenException : InitializationException
    {
        /// <summary>
        /// エラータイプを入れる
        /// </summary>
        /// <param name="result"></param>
        public InitializationGetBocTokenException(OnlineConfigJobResultException.JobResult result) : base(6, (int)result, "Registration  failure")
        {

        }
    }
}
