/*
 * Pairs a value with the exception that explains a failure; Exception is null on success. Disposal
 * passes to the value when it is IDisposable.
 */
using System;

namespace TorvoVia.ZALDENO.API
{
    public struct ApiResult<T> : IDisposable
    {
        public Exception Exception { get; private set; }

        public T Value { get; private set; }

        public ApiResult(T value, Exception exception)
        {
            Value = value;
            Exception = exception;
        }

        public void Dispose()
        {
            var disposable = Value as IDisposable;
            if (disposable != null) disposable.Dispose();
        }
    }
}
