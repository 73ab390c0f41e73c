/*
 * Reads or writes an integer value at an OID on a destination through a native library, and turns
 * the raw return codes into typed results. GetRequest and SetRequest each run the blocking native
 * call on a thread-pool task via Task.Run. They capture the native return code and the out value
 * and hand both to MIBRequestResult, which maps the code to MibRequestErrorType. A managed
 * exception raised while calling into the library is caught and returned as an Undefined result
 * with the exception attached, so callers must inspect Error rather than rely on a throw.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace MIBCommunication.Lib
{
    public class MIBCommunicationService
    {
        static class NativeMethods
        {
            /// <summary>
            /// Strings are marshaled as ANSI with the cdecl convention; the return value is the
            /// status code that MIBRequestResult maps, and the value read is written to data.
            /// </summary>
            [DllImport("BrMIBCommunication.dll", EntryPoint = "GetRequestInt",
                CharSet = CharSet.Ansi, SetLastError = true, 
                CallingConvention = CallingConvention.Cdecl)]
            public static extern int GetRequestInt(
                string destination, 
                string oid, 
                out int data);

            [DllImport("BrMIBCommunication.dll", EntryPoint = "SetRequestInt", 
                CharSet = CharSet.Ansi, SetLastError = true,
                CallingConvention = CallingConvention.Cdecl)]
            public static extern int SetRequestInt(
                string destination, 
                string oid,
                int request, 
                out int data);
        }

        /// <summary>
        /// Unsupported is an alias of NoSuchName (both 2), so either name matches the same results.
        /// The integer constructor of MIBRequestResult only yields Success, NoSuchName or
        /// Undefined; Failed and RequestTimeoutPortUnreachable appear only when passed to the
        /// single-argument constructor.
        /// </summary>
        public enum MibRequestErrorType
        {
            Undefined = 0,
            Success = 1,
            NoSuchName = 2,
            Unsupported = NoSuchName,
            Failed = 3,
            RequestTimeoutPortUnreachable = 4
        }

        public class MIBRequestResult
        {
            private const int ERROR_SUCCESS = 0x0;
            private const int NO_SUCH_ERROR = 0x2;

            public MibRequestErrorType Error { get; }
            public int Response { get; }
            public int ErrorCode { get; }
            public Exception Ex { get; }

            /// <summary>
            /// Response and ErrorCode stay 0 here, which equals the success code, so callers should
            /// judge by Error rather than ErrorCode.
            /// </summary>
            public MIBRequestResult(MibRequestErrorType error)
            {
                Error = error;
            }
            public MIBRequestResult(int response, int err, Exception ex = null)
            {
                Response = response;
                ErrorCode = err;
                Ex = ex;

                // An exception overrides the code, because ret may still hold its initial 0 if the
                // call threw before returning.
                if (Ex != null)
                {
                    Error = MibRequestErrorType.Undefined;
                    return;
                }

                // Example: native return 0 gives Success, 2 gives NoSuchName, and any other value
                // such as 1 or 5 gives Undefined.
                switch (ErrorCode) 
                {
                    case ERROR_SUCCESS:
                        Error = MibRequestErrorType.Success;
                        return;
                    case NO_SUCH_ERROR:
                        Error = MibRequestErrorType.NoSuchName;
                        return;
                    default:
                        Error = MibRequestErrorType.Undefined;
                        return;
                }
            }
        }

        public static async Task<MIBRequestResult> GetRequest(string destination, string oid)
        {
            int response = 0;
            // Declared outside the lambda so the catch block can report whatever was set before
            // the exception; if the call throws, both stay 0.
            int ret = 0;
            return await Task.Run(() =>
            {
                try
                {
                    // NativeMethodsを使ってMIB GetRequestを実行する
                    ret = NativeMethods.GetRequestInt(destination, oid, out response);

                    return new MIBRequestResult(response, ret);
                }
                catch (Exception ex)
                {
                    return new MIBRequestResult(response, ret, ex); // 例外発生時のエラーハンドリング
                }
            });
        }

        /// <summary>
        /// request is the value written to the OID; the out value is the one the native call writes
        /// into response.
        /// </summary>
        public static async Task<MIBRequestResult> SetRequest(string destination, string oid, int request)
        {
            int response = 0;
            int ret = 0;
            return await Task.Run(() =>
            {
                try
                {
                    // NativeMethodsを使ってMIB Set Requestを実行する
                    ret = NativeMethods.SetRequestInt(destination, oid, request, out response);
                    return new MIBRequestResult(response, ret);
                }
                catch (Exception ex)
                {
                    return new MIBRequestResult(response, ret, ex);
                }
            });
        }
    }
}
