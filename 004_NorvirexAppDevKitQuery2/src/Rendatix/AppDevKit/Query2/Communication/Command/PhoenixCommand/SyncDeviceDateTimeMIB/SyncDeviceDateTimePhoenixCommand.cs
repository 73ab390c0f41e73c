/*
 * Sets a networked device's clock by posting two SNMP-style MIB entries through an MIBviaPhoenix
 * client. One entry is the local UTC offset in minutes, sent as an integer; the other is the local
 * wall-clock time packed into eight bytes and sent as a hex string. The device returns a status
 * for each key, and these are matched back by key. Success needs both statuses to be "0", and any
 * exception yields false.
 */
using Norvirex.AppDevKit.Query2.Communication.Network.Snmp.MIB.BrOIDSetter;
using Norvirex.Phoenix;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rendatix.AppDevKit.Query2.Communication.Command.PhoenixCommand.Utility;

namespace Rendatix.AppDevKit.Query2.Communication.Command.PhoenixCommand.SyncDeviceDateTimeMIB
{
    public class SyncDeviceDateTimePhoenixCommand
    {
        /// <summary>
        /// sync date by Phenoix
        /// </summary>
        public async Task<bool> SyncDateAsyncViaPhoenixAsync(string ipAddress, CancellationToken? token = null)
        {
            try
            {
                using (var client = new MIBviaPhoenix("Public", "0000"))
                {
                    var requestData = new Request
                    {
                        Items = new System.Collections.Generic.List<Mib>()
                    };

                    var dateTimeNow = DateTimeOffset.Now;
                    // Offset in minutes from UTC, e.g. +09:00 gives 540 and −05:00 gives −300;
                    // Convert.ToInt32 turns the double into the int that the IntMib carries.
                    var myTimeZone = dateTimeNow.Offset.TotalMinutes;
                    var myTimeZoneKey = new OID_BrClockFuncTimeZone(1).Mib.Original;

                    var databuff = DateTime.Now;
                    var data = ConvertToDateTime(databuff);
                    var systemDateKey = new OID_BrSyncStstemDate(data).Mib.Original;

                    requestData.Items.Add(new IntMib
                    {
                        Key = myTimeZoneKey,
                        value = Convert.ToInt32(myTimeZone)
                    });

                    requestData.Items.Add(new HexMib
                    {
                        Key = systemDateKey,
                        value = PhoenixCommandUtils.ConvertByteToString(data)
                    });

                    var result = await client.PostMibAsync(ipAddress, requestData);

                    // A missing key makes the ?. chain null, which is not equal to "0", so an
                    // absent reply counts as a failure.
                    var reultMyTimeZone = result.Items
                        .FirstOrDefault(i => i.Key == myTimeZoneKey)?.Status == "0";

                    var reultDate = result.Items
                        .FirstOrDefault(i => i.Key == systemDateKey)?.Status == "0";

                    return reultMyTimeZone && reultDate;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// convert date format
        /// </summary>
        private byte[] ConvertToDateTime(DateTime date)
        {
            // Eight bytes: the year as its high byte then its low byte, then month, day, hour,
            // minute and second, each truncated to one byte, and a final zero byte.
            var dateBytes = new byte[]
            {
                (byte)(date.Year >> 8),
                (byte)(date.Year),
                (byte)(date.Month),
                (byte)(date.Day),
                (byte)(date.Hour),
                (byte)(date.Minute),
                (byte)(date.Second),
                0x00
            };

            return dateBytes;
        }

    }
}
