/*
 * HttpResult bundles an HTTP operation's outcome category, value, status code, caught exception
 * and final progress; disposing it disposes the value when that value is IDisposable. HttpProgress
 * captures byte counts and a state at one moment and computes a whole-number percentage.
 */
using System;
using System.Net;

namespace EasySetup.Core
{
    public struct HttpResult<T> : IDisposable
    {
        public HttpResult(HttpServiceResult result, T value, HttpStatusCode statusCode, Exception ex = null, HttpProgress httpProgress = null)
        {
            Result = result;
            Value = value;
            StatusCode = statusCode;
            Ex = ex;
            HttpProgress = httpProgress;
        }
        public HttpServiceResult Result { get; }
        public HttpStatusCode StatusCode { get; }
        public T Value { get; }
        public Exception Ex { get; }
        public HttpProgress HttpProgress { get; }

        public void Dispose()
        {
            (Value as IDisposable)?.Dispose();
        }
    }

    public class HttpProgress
    {
        public long TotalSize { get; }
        public long TotalRead { get; }
        /// <summary>
        /// Integer division truncates, so 500 of 2000 bytes gives 25. An unknown or zero total (-1
        /// or 0) gives 0 instead of dividing by zero.
        /// </summary>
        public int Progress => (int)(TotalSize <= 0 ? 0 : TotalRead * 100 / TotalSize);
        public HttpServiceState State { get; }
        public HttpProgress(long totalSize, long totalRead, HttpServiceState state)
        {
            TotalSize = totalSize;
            TotalRead = totalRead;
            State = state;
        }
    } 
}
