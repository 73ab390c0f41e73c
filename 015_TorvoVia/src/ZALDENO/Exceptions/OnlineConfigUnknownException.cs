/*
 * Catch-all online configuration failure carrying an int value, converted to an initialization
 * error at location 0.
 */
namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// よくわからない問題
    /// </summary>
    public class OnlineConfigUnknownException : OnlineConfigException
    {
        public int Value;

        public OnlineConfigUnknownException(int value, string message) : base(message)
        {
            this.Value = value;
        }

        /// <summary>
        /// 初期化時の例外に変換して返す
        /// </summary>
        /// <returns></returns>
        public override InitializationException ToInitialization()
        {
            // The original message is dropped and replaced with "unknown error"; only Value
            // survives.
            return new InitializationUnknownException(this.Value, "unknown error");
        }
    }
}
