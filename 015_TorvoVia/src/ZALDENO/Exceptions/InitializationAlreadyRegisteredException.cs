/*
 * Initialization failure raised with location id 9, value 0 and the message "already registered".
 */
namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// 初期化で登録済みの場合の例外
    /// </summary>
    public class InitializationAlreadyRegisteredException : InitializationException
    {
        public InitializationAlreadyRegisteredException() : base(9, 0, "already registered")
        {
        }
    }
}
