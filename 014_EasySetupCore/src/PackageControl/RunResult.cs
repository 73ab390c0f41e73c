/*
 * Holds the outcome of running a package: an error type, an optional sub-code and an optional
 * exception, with ErrorCode adding the sub-code to a base value per error type.
 */
using System;

namespace EasySetup.Core.PackageControl
{
    public class RunResult
    {
        public RunErrorType ErrorType { get; }
        public int SubErrorCode { get; }
        public Exception Ex { get; }
        /// <summary>
        /// For example, FailedToRun with sub-code 5 gives 2000 + 5 = 2005; Success with no sub-code
        /// gives 0.
        /// </summary>
        public int ErrorCode => ErrorType.GetErrorCode() + SubErrorCode;

        public RunResult(RunErrorType errorType)
        {
            ErrorType = errorType;
        }

        public RunResult(RunErrorType errorType, int subErrorCode) : this(errorType)
        {
            SubErrorCode = subErrorCode;
        }

        public RunResult(RunErrorType errorType, Exception ex) : this(errorType)
        {
            Ex = ex;
        }
    }

    public static class RunErrorTypeExtend
    {
        public static int GetErrorCode(this RunErrorType param)
        {
            switch (param)
            {
                case RunErrorType.Success:
                    return 0;
                case RunErrorType.FailedToExtract:
                    return 1000;
                case RunErrorType.FailedToRun:
                    return 2000;
                case RunErrorType.UnexpectedPackage:
                    return 3000;
                // Undefined and every value not listed share the base 9000.
                case RunErrorType.Undefined:
                default:
                    return 9000;
            }
        }
    }
}
