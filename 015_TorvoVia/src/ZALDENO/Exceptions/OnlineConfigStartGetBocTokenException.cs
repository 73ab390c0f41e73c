/*
 * Start-job failure fixed at location 5. It converts to InitializationStartGetBocTokenException,
 * which also uses location 5 and the result's int value.
 */
namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    ///認可トークン取得開始時の問題
    /// </summary>
    public class OnlineConfigStartGetBocTokenException : OnlineConfigStartJobException
    {
        public OnlineConfigStartGetBocTokenException(StartJobResult result) : base(result, 5, "Registration failure")
        {
        }
        /// <summary>
        /// 初期化時の例外に変換して返す
        /// </summary>
        /// <returns></returns>
        public override InitializationException ToInitialization()
        {
            // NoPermission converts to value 1 there.
            return new InitializationStartGetBocTokenException(this.Result);
        }
    }
}
