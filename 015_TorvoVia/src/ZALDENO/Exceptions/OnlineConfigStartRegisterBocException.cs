/*
 * Start-job failure fixed at location 3 with the message "Registration failure". ToInitialization
 * rewraps it as InitializationStartRegisterBocException, also at location 3.
 */
namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    ///BOC登録開始時の問題
    /// </summary>
    public class OnlineConfigStartRegisterBocException : OnlineConfigStartJobException
    {
        public OnlineConfigStartRegisterBocException(StartJobResult result) : base(result, 3, "Registration failure")
        {
        }

        /// <summary>
        /// 初期化時の例外に変換して返す
        /// </summary>
        /// <returns></returns>
        public override InitializationException ToInitialization()
        {
            // Busy converts to value 0 and Internal to 2.
            return new InitializationStartRegisterBocException(this.Result);
        }
    }
}
