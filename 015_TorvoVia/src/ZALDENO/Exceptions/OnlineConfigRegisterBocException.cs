/*
 * Job-result failure for registration, fixed at location 4 with the message "Registration
 * failure". It converts to InitializationRegisterBocException with the same JobResult.
 */
namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// BOC登録時の問題
    /// </summary>
    public class OnlineConfigRegisterBocException : OnlineConfigJobResultException
    {
        public OnlineConfigRegisterBocException(JobResult result) : base(result, 4, "Registration failure")
        {
        }

        /// <summary>
        /// 初期化時の例外に変換して返す
        /// </summary>
        /// <returns></returns>
        public override InitializationException ToInitialization()
        {
            // The enum is cast to int there, so Proxy becomes value 1.
            return new InitializationRegisterBocException(this.Result);
        }
    }
}
