/*
 * Reads a supply replacement-count record from a networked device over SNMP and turns it into
 * counts per toner color. GetSupplyReplaceCountInfo fetches one byte array, GetInfoItems splits it
 * into id/size/data items, and the switch keeps the items whose ids match the four colors. Results
 * are held in a dictionary field, so an instance keeps values from earlier calls and returns that
 * same dictionary object each time.
 */
using System.Collections.Generic;
using System.Linq;
using EasySetup.Core.DeviceSearching;
using MIBCommunication.Lib;

namespace EasySetup.Core.MIB
{
    public class DeviceReplaceCountInfoService
    {
        private static readonly string MIB_Replace_Count = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.20.0";
        private FoundDeviceInfo deviceInfo;
        /// <summary>
        /// Filled only by GetSupplyReplaceCountInfo and never cleared, so a color that is missing
        /// from a later reply keeps its earlier count.
        /// </summary>
        private Dictionary<SuppliesDetailedType, int> colorWithReplaceCountrDic = new Dictionary<SuppliesDetailedType, int>();

        public DeviceReplaceCountInfoService(FoundDeviceInfo info)
        {
            this.deviceInfo = info;
        }

        public Dictionary<SuppliesDetailedType, int> GetSupplyReplaceCountInfo()
        {
            // When execute replace count for WIFI Only, other connection is not operation work.
            if (deviceInfo.ConnectionType == ConnectionTypes.Network)
            {
                // For any other connection type the query is skipped and the dictionary is
                // returned as it stands, which is empty on a first call.
                MibResult<byte[]> getResult = MIBConnectionService.GetRequestByteArrays
                    (deviceInfo.IpAddress, MIB_Replace_Count, 1000, 3);

                // Any state other than Success, or a null value, leaves the dictionary unchanged.
                if (getResult.State == Norvirex.Common.DeviceControl.BrSnmpResult.SnmpState.Success
                    && getResult.Value != null)
                {
                    byte[] data = getResult.Value;
                    List<InfoItem> itemList = GetInfoItems(data);
                    for (int i = 0; i < itemList.Count; i++)
                    {
                        uint nID = itemList[i].nID;
                        ulong value = itemList[i].data;
                        // Ids 0xa0 to 0xa3 map to black, cyan, magenta and yellow, and any other
                        // id is ignored.
                        switch (nID)
                        {
                            // Black 
                            case 0xa0:
                                if (!colorWithReplaceCountrDic.ContainsKey(SuppliesDetailedType.BlackInkToner))
                                {
                                    // The -1 entry is replaced on the next line, so a stored count
                                    // is always the parsed value.
                                    colorWithReplaceCountrDic.Add(SuppliesDetailedType.BlackInkToner, -1);
                                }
                                // The ulong is cast to int in an unchecked context, so only the
                                // low 32 bits are kept and a value above int.MaxValue comes out
                                // negative.
                                colorWithReplaceCountrDic[SuppliesDetailedType.BlackInkToner] = (int)value;
                                break;
                            // Cyan
                            case 0xa1:
                                if (!colorWithReplaceCountrDic.ContainsKey(SuppliesDetailedType.CyanInkToner))
                                {
                                    colorWithReplaceCountrDic.Add(SuppliesDetailedType.CyanInkToner, -1);
                                }
                                colorWithReplaceCountrDic[SuppliesDetailedType.CyanInkToner] = (int)value;
                                break;
                            // Magenta
                            case 0xa2:
                                if (!colorWithReplaceCountrDic.ContainsKey(SuppliesDetailedType.MagentaInkToner))
                                {
                                    colorWithReplaceCountrDic.Add(SuppliesDetailedType.MagentaInkToner, -1);
                                }
                                colorWithReplaceCountrDic[SuppliesDetailedType.MagentaInkToner] = (int)value;
                                break;
                            // Yellow
                            case 0xa3:
                                if (!colorWithReplaceCountrDic.ContainsKey(SuppliesDetailedType.YellowInkToner))
                                {
                                    colorWithReplaceCountrDic.Add(SuppliesDetailedType.YellowInkToner, -1);
                                }
                                colorWithReplaceCountrDic[SuppliesDetailedType.YellowInkToner] = (int)value;
                                break;
                        }
                    }
                }
            }
            return colorWithReplaceCountrDic;
        }

        /// <summary>
        /// Reads the reply as a sequence of items, each an id byte, a size byte, then that many
        /// data bytes with the most significant first. Example: a0 02 01 2C a1 gives one item with
        /// id 0xa0 and data 0x012C (300), and the trailing a1 has no size byte, so it is dropped.
        /// </summary>
        private List<InfoItem> GetInfoItems(byte[] bytes)
        {
            List<byte> listData = bytes.ToList();
            List<InfoItem> result = new List<InfoItem>();
            for (int i = 0; i < listData.Count; i++)
            {
                InfoItem item = new InfoItem();
                item.nID = listData[i];
                // A final id byte with nothing after it is skipped.
                if (i < listData.Count - 1)
                {
                    item.dwDataSize = listData[++i];
                    int currentI = i;
                    // Moves i to the last data byte so that the loop's i++ lands on the next id.
                    i += (int)item.dwDataSize;
                    // The item is added only when currentI, the index of the size byte, is
                    // strictly less than Count - 1 - size. Otherwise it is dropped and parsing
                    // goes on from the advanced index.
                    if (currentI < listData.Count - 1 - (int)item.dwDataSize)
                    {
                        // Reversing puts the least significant byte first, which BitConverter
                        // reads as little-endian on a little-endian machine. Zero padding up to
                        // eight bytes keeps the value unchanged, and with more than eight data
                        // bytes only the eight lowest-order bytes are kept.
                        List<byte> data =
                            listData.GetRange(currentI + 1, (int)item.dwDataSize).Reverse<byte>().ToList();
                        while (data.Count() < 8)
                        {
                            data.Add(0);
                        }
                        item.data = System.BitConverter.ToUInt64(data.GetRange(0, 8).ToArray(), 0);
                        result.Add(item);
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Holds one parsed item: nID is the id byte, dwDataSize the declared data length and data the
    /// decoded value.
    /// </summary>
    class InfoItem
    {
        public uint nID;
        public ulong dwDataSize;
        public ulong data;
    }
}
