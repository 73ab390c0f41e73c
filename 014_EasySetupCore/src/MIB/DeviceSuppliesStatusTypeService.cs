/*
 * Decides whether a network-connected device reports its IC chips as not inserted. It fetches one
 * maintenance MIB value as raw bytes and splits it into ID, valid, size and value blocks.
 * CheckIsNoICChip requests the bytes, GetBrInfoMaintenanceBlocks parses them, and
 * GetValueDataFromByteArray turns each block's value bytes into a big-endian integer. Only blocks
 * whose ID matches a BrInfoStatusID member are inspected.
 */
using EasySetup.Core.DeviceSearching;
using Norvirex.Common.DeviceControl;
using System;
using System.Collections.Generic;
using System.Linq;
using MIBCommunication.Lib;

namespace EasySetup.Core.MIB
{
    public class DeviceSuppliesStatusTypeService
    {
        private static readonly string MIB_BrInfoManintenance = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.8.0";
        private FoundDeviceInfo deviceInfo;

        public DeviceSuppliesStatusTypeService(FoundDeviceInfo info)
        {
            deviceInfo = info;
        }


        /// <summary>
        /// IC Chip の状態が未挿入になっていないか確認する
        /// ・ネットワーク接続の場合は、Rendatix情報保守情報MIB ICチップの状態等のOID で確認
        /// 
        /// <returns>
        /// true : ICチップ未挿入状態
        /// false: ICチップ挿入状態
        /// </returns>
        /// </summary>
        public bool CheckIsNoICChip()
        {
            // Starts as true and is cleared only by an inspected block; a non-network connection,
            // a failed request, a null value or no matching blocks all leave it true.
            bool isICChipInserted = true;
            switch (deviceInfo.ConnectionType)
            {
                case ConnectionTypes.Network:
                    var resultFromNet = MIBConnectionService.GetRequestByteArrays(deviceInfo.IpAddress, MIB_BrInfoManintenance, 1000, 3);
                    if (resultFromNet.State == BrSnmpResult.SnmpState.Success
                        && resultFromNet.Value  != null)
                    {
                        var maintenanceDatas = GetBrInfoMaintenanceBlocks(resultFromNet.Value);
                        foreach (var id in Enum.GetValues(typeof(BrInfoStatusID)))
                        {
                            // Only the first block with each ID is used; later blocks with the
                            // same ID are ignored.
                            var targetBlock = maintenanceDatas.Where(s => s.ID == (int)id).FirstOrDefault();
                            if (targetBlock != null)
                            {
                                // Values outside SuppliesStatusType become -1, so an unknown value
                                // also clears the result, the same as any status other than
                                // ICChipNotInserted.
                                var suppliesStatusTypeValue = Enum.IsDefined(typeof(SuppliesStatusType), targetBlock.Value.Value)
                                                 ? targetBlock.Value.Value
                                                 : -1;
                                if (suppliesStatusTypeValue != (int)SuppliesStatusType.ICChipNotInserted)
                                {
                                    isICChipInserted = false;
                                }
                            }
                        }
                        break;
                    }
                    break;
            }

            return isICChipInserted;
        }

        /// <summary>
        /// バイト配列から Rendatix 情報保守情報の各要素を取り出す
        /// </summary>
        /// <param name="brInfoMaintenanceRawData">Rendatix 情報保守情報</param>
        /// <returns></returns>
        public static List<BrInfoMaintenanceBlockData> GetBrInfoMaintenanceBlocks(byte[] brInfoMaintenanceRawData)
        {
            // Any exception, such as a header cut off by the end of the data or a null array,
            // yields an empty list and discards blocks already parsed.
            try
            {
                var blockDataList = new List<BrInfoMaintenanceBlockData>();

                int readIndex = 0;
                // Each record is one ID byte, one valid byte (only 0x01 means true), one size byte
                // and then size value bytes. For example, 03 01 02 01 2C gives ID 3, valid, value
                // 0x012C = 300. An ID of 0xFF or the end of the data stops the scan.
                while (readIndex < brInfoMaintenanceRawData.Length)
                {
                    // 先頭はID
                    byte id = brInfoMaintenanceRawData[readIndex++];
                    if (id == 0xFF)
                    {
                        // ID=0xFFは存在しない情報
                        break;
                    }

                    // 次はValid
                    bool valid = brInfoMaintenanceRawData[readIndex++] == 0x01;

                    // 次はSize
                    byte size = brInfoMaintenanceRawData[readIndex++];

                    // 残りの size 分は値
                    var valueData = GetValueDataFromByteArray(brInfoMaintenanceRawData, readIndex, size);
                    readIndex += size;

                    // ブロック情報を追加
                    blockDataList.Add(new BrInfoMaintenanceBlockData(id, valid, valueData));
                }

                return blockDataList;
            }
            catch (Exception)
            {
                return new List<BrInfoMaintenanceBlockData>();
            }
        }

        /// <summary>
        /// バイト配列から指定範囲の情報を取り出して値型で返す
        /// </summary>
        /// <param name="dataArray">[入力] バイト配列</param>
        /// <param name="startIndex">[入力] 取り出し開始位置</param>
        /// <param name="size">[入力] 取り出し長さ</param>
        /// <returns></returns>
        private static BrInfoMaintenanceBlockDataValue GetValueDataFromByteArray(byte[] dataArray, int startIndex, int size)
        {
            // Skip and Take do not throw past the end of the array, so a value cut short by the
            // data simply has fewer bytes, and a size of 0 gives 0.
            var sourceData = dataArray.Skip(startIndex).Take(size).ToArray();
            int result = 0;
            foreach (byte byteData in sourceData)
            {
                // Shifts the total left by one byte for each byte read, in big-endian order; more
                // than four bytes exceed the range of int.
                result *= 0x100;
                result += byteData;
            }

            return new BrInfoMaintenanceBlockDataValue(result, sourceData);
        }
    }
}
