/*
 * Merges the output of three parsers over one shared block list, which can be built from one or
 * more raw buffers. Ordered supply statuses come first, then BrInfoMaintenance2Parser results,
 * then BrInfoMaintenance3Parser results. The string overload pulls hex byte lists out of a
 * key/value response and decodes them into a single buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;
using Norvirex.AppDevKit.Query2.Communication.Common.Parser.Common;

namespace Norvirex.AppDevKit.Query2.Communication.Common.Parser.BrInfoMaintenance
{
    public class BrInfoMaintenanceParser
    {
        public List<ISupplyStatus> Parse(List<SuppliesBaseInformation> orderList, bool isEnableDisplyaLifePageCount, string responcePJL)
        {
            try
            {
                // Only keys equal to DATA, case-insensitively, are used, and their comma-separated
                // hex values are joined in order. For example, "01,01,02,00,64" gives bytes 0x01,
                // 0x01, 0x02, 0x00, 0x64.
                var parsedsDataArray = new KeyAndValueParser().Parse(responcePJL)
                                                              .Where((kv) => kv.Key?.ToUpper() == "DATA")
                                                              .SelectMany((kv) => kv.Value?.Split(','))
                                                              .Select((v) => (byte)Convert.ToInt32(v, 16))
                                                              .ToArray();

                return Parse(orderList, isEnableDisplyaLifePageCount, parsedsDataArray);
            }
            catch (Exception)
            {
                // Any failure, such as a null value or a non-hex item, is rethrown as a parse
                // exception naming this type.
                throw new CommandResponceParseException(GetType());
            }
        }

        public List<ISupplyStatus> Parse(List<SuppliesBaseInformation> orderList, bool isEnableDisplyaLifePageCount, byte[] rawData)
            => Parse(orderList, isEnableDisplyaLifePageCount, new List<byte[]>{rawData});

        public List<ISupplyStatus> Parse(List<SuppliesBaseInformation> orderList, bool isEnableDisplyaLifePageCount, IEnumerable<byte[]> rawDatas)
        {
            // Blocks from all buffers are concatenated. Lookups take the first match, so a block
            // in an earlier buffer wins over the same ID later.
            var dataList = rawDatas?.Select((rawData)=> BrInfoMaintenanceToBlockDataParser.Parse(rawData))
                                    .SelectMany((blocks) => blocks)
                                    .ToList();

            return BrInfoMaintenance1Parser.Parse(orderList, isEnableDisplyaLifePageCount, dataList)
                                           .Concat(BrInfoMaintenance2Parser.Parse(dataList))
                                           .Concat(BrInfoMaintenance3Parser.Parse(dataList))
                                           .ToList();
        }
    }
}
