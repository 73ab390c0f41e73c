namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// 初期化でBOC登録時に起こる問題の例外
    /// </summary>
    public class InitializationRegisterBocException : InitializationException
    {
        /// <summary>
        /// エラータイプを入れる
        /// </summary>
        /// <param name="result"></param>
        public InitializationRegisterBocException(OnlineConfigJobResultException.JobResult result) : base(4, (int)result, "Registration  failure")
        {
        }
    }
}
