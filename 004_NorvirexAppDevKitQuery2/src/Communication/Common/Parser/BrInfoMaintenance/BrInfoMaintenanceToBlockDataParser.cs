/*
 * Decodes a maintenance buffer into consecutive blocks. Each block is an ID byte, an enable byte
 * (only 0x01 counts as enabled), a size byte, and then that many value bytes read as a big-endian
 * integer. An ID of 0xFF stops decoding. The lookup extensions return the first block with a
 * matching ID, and by default they skip disabled blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norvirex.AppDevKit.Query2.Communication.Common.Parser.BrInfoMaintenance
{
    public class BrInfoMaintenanceToBlockDataParser
    {
        public static List<BrInfoMaintenaceBlockData> Parse(byte[] brInfoMaintenanceRawData)
        {
            // If a header byte falls past the end, an exception is thrown. All blocks decoded so
            // far are then discarded and an empty list is returned.
            try
            {
                var ret = new List<BrInfoMaintenaceBlockData>();

                int index = 0;
                while(index < brInfoMaintenanceRawData.Length)
                {
                    // For example, {0x10, 0x01, 0x02, 0x01, 0x2C, 0xFF} gives one enabled block
                    // with ID 0x10 and value 0x012C, which is 300.
                    byte id = brInfoMaintenanceRawData[index++];

                    // 0xFFなら解析終了
                    if(id == 0xff)
                    {
                        break;
                    }

                    bool isEnable = brInfoMaintenanceRawData[index++] == 0x01;
                    byte size = brInfoMaintenanceRawData[index++];

                    // A value cut short by the buffer end is taken with fewer bytes, not rejected.
                    // The loop then ends because index passes Length.
                    var data = GetValueDataFromByteArray(brInfoMaintenanceRawData, index, size);
                    index += size;

                    ret.Add(new BrInfoMaintenaceBlockData(id, isEnable, data));
                }
                return ret;
            }
            catch (Exception)
            {
                return new List<BrInfoMaintenaceBlockData>();
            }
        }

        private static BrInfoMaintenaceBlockDataValue GetValueDataFromByteArray(byte[] dataArray, int startIndex, int size)
        {
            var valueData = dataArray.Skip(startIndex).Take(size).ToArray();

            // Each byte shifts the total left by eight bits, so the first byte is the most
            // significant. An empty value gives 0.
            int parsedValue = 0x00;
            foreach(var b in valueData)
            {
                parsedValue *= 256;
                parsedValue += b;
            }

            return new BrInfoMaintenaceBlockDataValue(parsedValue, valueData);
        }
    }

    public class BrInfoMaintenaceBlockData
    {
        public int ID { get; }
        public bool IsEnable { get; }
        public BrInfoMaintenaceBlockDataValue Value { get; }

        public BrInfoMaintenaceBlockData(int id, bool isEnable, BrInfoMaintenaceBlockDataValue value)
        {
            this.ID = id;
            this.IsEnable = isEnable;
            this.Value = value;
        }
    }

    public class BrInfoMaintenaceBlockDataValue
    {
        public int Value { get; }
        public byte[] RawData { get; }

        public BrInfoMaintenaceBlockDataValue(int value, byte[] rawData)
        {
            this.Value = value;
            this.RawData = rawData;
        }
    }

    public static class BrInfoMaintenaceBlockDataExtensions
    {
        public static BrInfoMaintenaceBlockData FindOrNull(this IEnumerable<BrInfoMaintenaceBlockData> self, int id, bool isCheckEnableFlag = true)
            => FindOrNull(self, new[]{id}, isCheckEnableFlag);

        public static BrInfoMaintenaceBlockData FindOrNull(this IEnumerable<BrInfoMaintenaceBlockData> self, int[] IDs, bool isCheckEnableFlag = true)
            => self.Where(s => IDs.Contains(s.ID)).Where(s => isCheckEnableFlag ? s.IsEnable : true).FirstOrDefault();
    }
}
