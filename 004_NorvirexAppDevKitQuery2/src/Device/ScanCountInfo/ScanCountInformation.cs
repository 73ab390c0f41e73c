namespace Norvirex.AppDevKit.Query2.Device.ScanCountInfo
{
    using System;


    /// <summary>
    /// Information about scan count.
    /// </summary>
    public class ScanCountInformation
    {
        /// <summary>Get scan count.</summary>
        public int ScanCount { get; }

        /// <summary>Get source type.</summary>
        public ScanSourceType SourceType { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sourceType">Source type<see cref="ScanSourceType"/></param>
        /// <param name="scanCount">Scan count.</param>
        public ScanCountInformation(ScanSourceType sourceType, int scanCount)
        {
            // This overload trusts the enum value as given. Only the int? overload maps unknown
            // values to UnKnown.
            ScanCount = scanCount;
            SourceType = sourceType;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sourceType">Source type<see cref="ScanSourceType"/></param>
        /// <param name="scanCount">Scan count.</param>
        public ScanCountInformation(int? sourceType, int scanCount)
        {
            ScanCount = scanCount;
            // A raw value that is null or not a defined member becomes UnKnown rather than
            // throwing.
            SourceType = RawDataToScanSourceType.Change(sourceType);
        }
    }

    /// <summary>
    /// Raw data to <see cref="ScanSourceType"/>.
    /// </summary>
    public static class RawDataToScanSourceType
    {
        /// <summary>
        /// Change raw data to <see cref="ScanSourceType"/>.
        /// </summary>
        /// <param name="sourceType">Source type.</param>
        /// <returns><see cref="ScanSourceType"/></returns>
        public static ScanSourceType Change(int? sourceType)
        {
            if (sourceType.HasValue)
            {
                // Enum.IsDefined checks for an exact declared member, so a combined or
                // out-of-range number such as 99 also maps to UnKnown.
                if (!Enum.IsDefined(typeof(ScanSourceType), sourceType.Value))
                {
                    return ScanSourceType.UnKnown;
                }

                return (ScanSourceType)sourceType.Value;
            }
            // A missing value (null) is treated the same as an undefined one.
            return ScanSourceType.UnKnown;
        }
    }
}
