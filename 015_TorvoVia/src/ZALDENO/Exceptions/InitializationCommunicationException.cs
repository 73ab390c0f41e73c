namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// 初期化で通信に係る問題の例外
    /// </summary>
    public class InitializationCommunicationException :InitializationException
    {
        /// <summary>
        /// エラー値を入れる
        /// </summary>
        /// <param name="value"></param>
        public InitializationCommunicationException(int value,string message) : base(1, value, message)
        {
        }
    }
}
