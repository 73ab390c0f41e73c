/*
 * Immutable carrier for the outcome of one HTTP call: the payload, the status code, and any
 * exception caught during the call. Disposing it disposes the payload only when that payload
 * implements IDisposable. A stream result can therefore be released with one using block.
 */
using System.Net;
using System;

namespace TorvoVia.Data
{
    /// <summary>
    /// HTTP結果
    /// </summary>
    /// <typeparam name="T">結果値</typeparam>
    /// <param name="T">結果値</param>
    /// <param name="StatusCode">HTTPステータスコード</param>
    /// <param name="Exception">通信中に発生した例外</param>
    /// <remark>T がIDisposbleを継承している場合はDisposeする</remark>
    public struct HttpResult<T> : IDisposable
    {
        public HttpStatusCode StatusCode { get; private set; }

        public T Value { get; private set; }

        public Exception Exception { get; private set; }

        public HttpResult(T value, HttpStatusCode statusCode, Exception exception = null)
        {
            Value = value;
            StatusCode = statusCode;
            Exception = exception;
        }

        /// <summary>
        /// Value がIDisposableを継承している場合はDisposeする
        /// </summary>
        public void Dispose()
        {
            (Value as IDisposable)?.Dispose();
        }
    }
}
