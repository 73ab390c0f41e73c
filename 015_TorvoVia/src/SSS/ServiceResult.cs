/*
 * Immutable carrier pairing a service value with a ResultCode and an optional exception. Unlike
 * HttpResult it has no Dispose, so a caller must dispose any stream it holds.
 */
using System;

namespace TorvoVia.SSS
{
    /// <summary>
    /// サービス処理結果
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="T">サービス処理結果値</param>
    /// <param name="ResultCode">結果コード</param>
    /// <param name="Exception">例外</param>
    public struct ServiceResult<T>
    {
        public ResultCode ResultCode { get; private set; }

        public T Value { get; private set; }

        public Exception Exception { get; private set; }

        public ServiceResult(T v, ResultCode resultCode, Exception exception = null)
        {
        
            Value = v;
            ResultCode = resultCode;
            Exception = exception;
        }
    }
}
