namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// Collection of extensions for enum types.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Returns the result code defined for online configuration.
        /// </summary>
        /// <param name="result">The result enumerator value.</param>
        /// <returns>The result code.</returns>
        public static int ToCode(this OnlineConfigApprovalException.ApprovalResult result)
        {
            // Results missing from the dictionary map to code 0 instead of throwing a key lookup
            // exception.
            return (OnlineConfigApprovalException.CodeDictionary.ContainsKey(result)) ? OnlineConfigApprovalException.CodeDictionary[result] : 0;
        }

        /// <summary>
        /// Returns the result code defined for online configuration.
        /// </summary>
        /// <param name="result">The result enumerator value.</param>
        /// <returns>The result code.</returns>
        public static int ToCode(this OnlineConfigStartJobException.StartJobResult result)
        {
            // Same rule as above: an unmapped start-job result yields 0.
            return (OnlineConfigStartJobException.CodeDictionary.ContainsKey(result)) ? OnlineConfigStartJobException.CodeDictionary[result] : 0;
        }

        /// <summary>
        /// Returns the result code defined for online configuration.
        /// </summary>
        /// <param name="result">The result enumerator value.</param>
        /// <returns>The result code.</returns>
        public static int ToCode(this OnlineConfigJobResultException.JobResult result)
        {
            // Same rule as above: an unmapped job result yields 0, so callers cannot tell it from
            // a result mapped to 0.
            return (OnlineConfigJobResultException.CodeDictionary.ContainsKey(result)) ? OnlineConfigJobResultException.CodeDictionary[result] : 0;
        }
    }
}
