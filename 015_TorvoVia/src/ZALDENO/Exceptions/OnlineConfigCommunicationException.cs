/*
 * HTTP communication failure that stores a combined error value and converts into an
 * initialization communication error carrying the same value and message.
 */
using System.Net;

namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// http通信の問題
    /// </summary>
    public class OnlineConfigCommunicationException : OnlineConfigException
    {
        public int Value;

        public OnlineConfigCommunicationException(int value, string message) : base(message)
        {
            this.Value = value;
        }

        /// <summary>
        ///  HTTPStatusCodeとValueを結合して通信エラー値を返す
        /// </summary>
        public static OnlineConfigCommunicationException CreateCommunicationException(HttpStatusCode code, int value, string message)
        {
            // The status code goes in the upper 16 bits: NotFound (404) with value 5 gives
            // 0x01940005. Values outside 0–65535 spill into the status bits.
            return new OnlineConfigCommunicationException(((int)code << 16) + value, message);
        }

        /// <summary>
        /// 初期化時の例外に変換して返す
        /// </summary>
        /// <returns></returns>
        public override InitializationException ToInitialization()
        {
            return new InitializationCommunicationException(this.Value,this.Message);
        }
    }
}
