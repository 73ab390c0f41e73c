namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// 初期化でよくわからない問題の例外
    /// </summary>
    public class InitializationUnknownException : InitializationException {
        /// <summary>
        /// エラー値を入れる
        /// </summary>
        /// <param name="value"></param>
        public InitializationUnknownException(int value, string message) : base(0, value, message)
        {
        }
    }
}
