/*
 * Pairs a command's parsed value with its HTTP status. Disposing it disposes the value when that
 * value is IDisposable, so callers can wrap it in using.
 */
using System;
using System.Net;

namespace TorvoVia.ZALDENO.API
{
    public struct ApiCommandResult<T> : IDisposable
    {
        public HttpStatusCode Code { get; private set; }

        public T Value { get; private set; }
        public ApiCommandResult(T value, HttpStatusCode code)
        {
            Value = value;
            Code = code;
        }
        public void Dispose()
        {
            var disposable = Value as IDisposable;
            if (disposable != null) disposable.Dispose();
        }
    }
}
