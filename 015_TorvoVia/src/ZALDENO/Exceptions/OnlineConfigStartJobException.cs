/*
 * Abstract base for failures when starting a job, holding a StartJobResult and the location byte
 * chosen by each subclass.
 */
using System.Collections.Generic;

namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// Start処理での失敗
    /// </summary>
    public abstract class OnlineConfigStartJobException : OnlineConfigException
    {
        public byte Location;
        public StartJobResult Result;
        public enum StartJobResult
        {
            Busy,
            NoPermission,
            Internal
        }

        /// <summary>
        /// Covers all three results with codes -1 to -3; these differ from the enum ordinals 0 to 2
        /// that the conversions pass on.
        /// </summary>
        public static Dictionary<StartJobResult, int> CodeDictionary = new Dictionary<StartJobResult, int>
        {
            { StartJobResult.Busy, -1 },
            { StartJobResult.NoPermission, -2 },
            { StartJobResult.Internal, -3 }
        };

        protected OnlineConfigStartJobException(StartJobResult result, byte location, string message) : base(message)
        {
            this.Result = result;
            this.Location = location;
        }
    }
}
