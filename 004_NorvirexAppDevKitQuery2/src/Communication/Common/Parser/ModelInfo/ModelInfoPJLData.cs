using System.Collections.Generic;
using Norvirex.AppDevKit.Query2.BRDevKitQueryCommonDataLib.CommonData;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;

namespace Norvirex.AppDevKit.Query2.Communication.Common.Parser.ModelInfo
{
    /// <summary>
    /// The device kind and its supplies in the order the device reports them.
    /// </summary>
    public class ModelInfoPJLData
    {
        public DeviceType DeviceType { get; set; }
        public IEnumerable<SuppliesDetailedType> OrderOfSupply { get; set; }
    }
}
