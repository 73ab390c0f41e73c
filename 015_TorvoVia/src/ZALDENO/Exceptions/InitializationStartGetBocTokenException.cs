namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// 初期化で認可トークン取得開始時に起こる問題の例外
    /// </summary>
    public class InitializationStartGetBocTokenException : InitializationException
    {
        /// <summary>
        /// エラータイプを入れる
        /// </summary>
        /// <param name="result"></param>
        public InitializationStartGetBocTokenException(OnlineConfigStartJobException.StartJobResult result) : base(5, (int)result, "Registration  failure")
        {

        }
    }
}
