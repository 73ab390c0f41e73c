namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// 初期化でBOC登録開始時に起こる問題の例外
    /// </summary>
    public class InitializationStartRegisterBocException : InitializationException
    {
        /// <summary>
        /// エラータイプを入れる
        /// </summary>
        /// <param name="result"></param>
        public InitializationStartRegisterBocException(OnlineConfigStartJobException.StartJobResult result) :base(3, (int)result,"Registration  failure")
        {
        }
    }
}
