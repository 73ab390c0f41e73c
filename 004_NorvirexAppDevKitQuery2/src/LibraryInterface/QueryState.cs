namespace Norvirex.AppDevKit.Query2.LibraryInterface
{
    /// <summary>
    /// Device status return value by using the update method for acquiring status information.
    /// </summary>
    public enum QueryState
    {
        /// <summary>Update successful </summary>
        Success = 0,
        /// <summary>Update failure other than the following causes</summary>
        ErrorOthers = 1,
        /// <summary>Update failed. Getting information not supported by the device.</summary>        
        ErrorUnavaliableFunction = 2,
        /// <summary>Update failed. Invalid arguments to the call to the Update method.</summary>
        ErrorInvalidParam = 3,
        /// <summary>Update failed. Acquiring information with another request in progress.</summary>
        OtherAppliConnection = 4,
        /// <summary>Update failed. Failed to communicate with the bridge.</summary>
        ErrorBridgeHasProblem = 5
    };
}
