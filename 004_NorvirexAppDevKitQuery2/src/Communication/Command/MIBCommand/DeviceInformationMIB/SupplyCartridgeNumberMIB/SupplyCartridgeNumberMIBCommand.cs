/*
 * Collects the cartridge model number and color for each supply slot of a networked device over
 * SNMP. For each slot index it asks SingleMibCommand first for the number OID and then for the
 * color OID of that index, and builds one SupplyCartridgeNumberInformation per slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.Communication.Common.Factory.Network;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.Utility;
using Norvirex.AppDevKit.Query2.Communication.Network.Connection.IF;
using Norvirex.AppDevKit.Query2.Communication.Network.Snmp.MIB.BrOIDs;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;

namespace Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.DeviceInformationMIB.SupplyCartridgeNumberMIB
{
    /// <summary>
    /// OID_SupplyCartridgeNumberに対するSNMPクエリーを提供する。
    /// </summary>
    public class SupplyCartridgeNumberMibCommand
    {
        public async Task<IEnumerable<SupplyCartridgeNumberInformation>> QueryAsync(IBrNetworkClientFactory factory, IBrIPAddress ipAddress, CancellationToken? token = null)
        {
            var results = new List<SupplyCartridgeNumberInformation>();

            // Reads at most 32 slots, with two SNMP requests for each one, sent one after another.
            foreach (var index in Enumerable.Range(1, 32))
            {
                var number = await QuerySupplyModelNumberAsync(index, factory, ipAddress, token).ConfigureAwait(false);
                // The first slot with no number or no color ends the walk, so slots after a gap
                // are not read. For example, if slots 1 to 4 answer and slot 5 has no number, four
                // entries come back.
                if (number == null) break;

                var color = await QuerySupplyModelColorAsync(index, factory, ipAddress, token).ConfigureAwait(false);
                if (color == null) break;

                results.Add(new SupplyCartridgeNumberInformation((SuppliesDetailedType)color, number));
            }

            return results;
        }

        private async Task<string> QuerySupplyModelNumberAsync(int index, IBrNetworkClientFactory factory, IBrIPAddress ipAddress, CancellationToken? token = null)
        {
            // Trims NUL characters from both ends. A reply made only of NULs becomes an empty
            // string, which is not null and so does not stop the walk.
            return (await new SingleMibCommand().SendAsync(factory, ipAddress, new OID_SupplyCartridgeNumber(index), token).ConfigureAwait(false))?.Trim('\0');
        }

        private async Task<SuppliesDetailedType?> QuerySupplyModelColorAsync(int index, IBrNetworkClientFactory factory, IBrIPAddress ipAddress, CancellationToken? token = null)
        {
            // Color codes 1 to 4 map to black, yellow, cyan and magenta, any other code maps to
            // Unknown, and a missing reply maps to null.
            return (await new SingleMibCommand().SendAsync(factory, ipAddress, new OID_SupplyCartridgeColor(index), token).ConfigureAwait(false)) switch
            {
                null => (SuppliesDetailedType?)null,
                1 => SuppliesDetailedType.BK_Black,
                2 => SuppliesDetailedType.Y_Yellow,
                3 => SuppliesDetailedType.C_Cyan,
                4 => SuppliesDetailedType.M_Magenta,
                _ => SuppliesDetailedType.Unknown,
            };
        }
    }
}
