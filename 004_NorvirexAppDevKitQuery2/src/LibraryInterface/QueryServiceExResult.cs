/*
 * Result carriers for query services. QueryServiceExResult<T> pairs a QueryState with either a
 * value or error information, and QueryServiceErrorInformation holds a detail text and an error
 * location. QueryServiceResult is a non-generic form that stores the state and both strings
 * directly.
 */
namespace Norvirex.AppDevKit.Query2.LibraryInterface {
    public class QueryServiceExResult<T> {
        public QueryState Result { get; }

        public T Value { get; }

        /// <summary>
        /// The default instance with empty strings keeps ErrorInformation set for the constructors
        /// that do not assign it.
        /// </summary>
        public QueryServiceErrorInformation ErrorInformation { get; } = new QueryServiceErrorInformation("","");

        public QueryServiceExResult(QueryState result, T value) {
            this.Result = result;
            this.Value = value;
        }

        public QueryServiceExResult(QueryState result, QueryServiceErrorInformation errorInfo) {
            this.Result = result;
            this.ErrorInformation = errorInfo;
        }

        /// <summary>
        /// The exception is reduced to its message and type name.
        /// </summary>
        public QueryServiceExResult(QueryState result, System.Exception e) {
            this.Result = result;
            this.ErrorInformation = new QueryServiceErrorInformation(e);
        }

        public QueryServiceExResult(QueryState result) {
            this.Result = result;
        }

        /// <summary>
        /// Passing a bare value always means Success. The error constructors leave Value at
        /// default(T).
        /// </summary>
        public QueryServiceExResult(T value) {
            this.Result = QueryState.Success;
            this.Value = value;
        }
    }

    public class QueryServiceErrorInformation {
        public QueryServiceErrorInformation(string detail = "", string errorLocation = "") {
            this.Detail = detail;
            this.ErrorLocation = errorLocation;
        }

        public QueryServiceErrorInformation(System.Exception e) {
            this.Detail = e.Message;
            // ErrorLocation holds the exception's full type name, such as System.TimeoutException,
            // rather than a code position.
            this.ErrorLocation = e.GetType().ToString();
        }

        public string Detail { get; private set; }

        public string ErrorLocation { get; private set; }

    }
    /// <summary>
    /// 汎用的結果を取得するためのクラス
    /// </summary>
    public class QueryServiceResult {
        public QueryState Result { get; private set; }

        public string Detail { get; private set; }

        public string ErrorLocation { get; private set; }

        /// <summary>
        /// errorLocation defaults to null here, whereas QueryServiceErrorInformation defaults it to
        /// an empty string.
        /// </summary>
        public QueryServiceResult(QueryState result, string detail = "", string errorLocation = null) {
            Result = result;
            Detail = detail;
            ErrorLocation = errorLocation;
        }
    }

}
