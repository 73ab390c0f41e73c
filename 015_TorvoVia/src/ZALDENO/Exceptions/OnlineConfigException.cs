/*
 * Abstract base for online configuration errors; every subclass must supply ToInitialization to
 * turn itself into an InitializationException.
 */
using System;

namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// オンラインコンフィグで発生する例外
    /// </summary>
    public abstract class OnlineConfigException : Exception
    {
        /// <summary>
        /// 初期化時の例外に変換して返す
        /// </summary>
        /// <returns></returns>
        public abstract InitializationException ToInitialization();

        /// <summary>
        /// The message defaults to empty.
        /// </summary>
        protected OnlineConfigException(string message = "") : base(message)
        {
        }
    }
}
