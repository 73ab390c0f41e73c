/*
 * Turns maintenance blocks into paper supply statuses. For each tray ID in the table it looks up
 * the matching block. When a block is found, it reports that tray with 100 and the block's value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;

namespace Norvirex.AppDevKit.Query2.Communication.Common.Parser.BrInfoMaintenance
{
    /// <summary>
    /// OID_BrInfoMaintenance2: one enabled block per paper tray (IDs of BrInfoMaitenace2ID), its
    /// value the remaining paper in percent.
    /// </summary>
    public class BrInfoMaintenance2Parser
    {
        /// <summary>
        /// Only the six trays listed here can be reported. A block whose ID is not a key in this
        /// table is ignored.
        /// </summary>
        static readonly Dictionary<BrInfoMaitenace2ID, PaperTrayType> TrayDictionary
            = new Dictionary<BrInfoMaitenace2ID, PaperTrayType>
            {
                {BrInfoMaitenace2ID.Tray1_Paper, PaperTrayType.PaperTray1},
                {BrInfoMaitenace2ID.Tray2_Paper, PaperTrayType.PaperTray2},
                {BrInfoMaitenace2ID.Tray3_Paper, PaperTrayType.PaperTray3},
                {BrInfoMaitenace2ID.Tray4_Paper, PaperTrayType.PaperTray4},
                {BrInfoMaitenace2ID.Tray5_Paper, PaperTrayType.PaperTray5},
                {BrInfoMaitenace2ID.Tray6_Paper, PaperTrayType.PaperTray6},
            };

        /// <summary>
        /// A null dataBlocks gives an empty list, because the null-conditional makes every lookup
        /// null and the Where drops it. A tray with no block is left out rather than reported as
        /// empty.
        /// </summary>
        public static List<ISupplyStatus> Parse(IEnumerable<BrInfoMaintenaceBlockData> dataBlocks)
            => TrayDictionary.Select((tray) => (tray.Value, data: dataBlocks?.FindOrNull((int)tray.Key)))
                             .Where((tray) => tray.data != null)
                             .Select((tray) => (ISupplyStatus)new PaperSupplyStatus(tray.Value, 100, tray.data.Value.Value))
                             .ToList();
    }
}
