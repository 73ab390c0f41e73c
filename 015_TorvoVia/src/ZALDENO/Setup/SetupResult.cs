using System;

namespace TorvoVia.ZALDENO.Setup
{
    /// <summary>
    /// Outcome of one setup step: the value, and the exception that stopped the step (null on
    /// success).
    /// </summary>
    public struct SetupResult<T>
    {
        public T Value { get; private set; }

        public Exception Exception { get; private set; }

        public SetupResult(T value, Exception exception)
        {
            Value = value;
            Exception = exception;
        }
    }
}
