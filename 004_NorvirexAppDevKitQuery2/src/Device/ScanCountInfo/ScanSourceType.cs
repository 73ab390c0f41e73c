namespace Norvirex.AppDevKit.Query2.Device.ScanCountInfo
{
    /// <summary>
    /// Scan source type
    /// </summary>
    public enum ScanSourceType
    {
        /// <summary>
        /// ADF_Simplex starts at 1; UnKnown uses -1, so no member has the value zero.
        /// </summary>
        UnKnown = -1,
        /// <summary>ADF</summary>
        /// <summary>Simple</summary>
        ADF_Simplex = 1,
        /// <summary>flat bed scanner</summary>
        FlatBed = 2,
        /// <summary>ADF duplex</summary>
        ADF_Duplex = 3,
        /// <summary>Total</summary>
        Total = 4
    }

}
