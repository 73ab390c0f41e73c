using TorvoVia.ZALDENO.WebCallback;
using System;

namespace EasySetup.Core.ZALDENO
{
    /// <summary>
    /// Converts the listener's start result into the public enum by name. If the name doesn't
    /// parse, the defaults stay: Undefined state, no error, and an empty Url.
    /// </summary>
    public class ListeningResult
    {
        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public ServiceListenState State { get; set; }
        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        public Exception Error { get; set; }
        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        public string Url { get; set; } = string.Empty;
        /// <summary>
        /// Initializes a new instance of the <see cref="ListeningResult"/> class.
        /// </summary>
        /// <param name="startListeningResult">The start listening result.</param>
        internal ListeningResult(BaseWebPageListenService.StartListeningResult startListeningResult)
        {
            var serviceListenState = ServiceListenState.Undefined;
            if (Enum.TryParse(startListeningResult.State.ToString(), out serviceListenState))
            {
                this.Url = startListeningResult.Url;
                this.State = serviceListenState;
                this.Error = startListeningResult.Error;
                return;
            }
            return;
        }
    }
}
