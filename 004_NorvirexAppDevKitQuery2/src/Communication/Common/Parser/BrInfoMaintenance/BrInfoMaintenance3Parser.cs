/*
 * Produces one genuine-status entry per color whose block is present and enabled and whose value
 * maps to a known genuine kind. Colors are enumerated from the color ID enum, and each member's
 * numeric value is also the block ID searched for. Two static tables translate color ID to color
 * type and block value to genuine type. A miss in either table drops that color from the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;

namespace Norvirex.AppDevKit.Query2.Communication.Common.Parser.BrInfoMaintenance
{
    public class BrInfoMaintenance3Parser
    {
        /// <summary>
        /// An enum member left out of this table yields no status even when its block exists.
        /// </summary>
        static readonly Dictionary<BrInfoMaintenance3ColorID, SupplyGenuineColorType> ColorDictionary
            = new Dictionary<BrInfoMaintenance3ColorID, SupplyGenuineColorType>
            {
                {BrInfoMaintenance3ColorID.Black, SupplyGenuineColorType.Black},
                {BrInfoMaintenance3ColorID.Cyan, SupplyGenuineColorType.Cyan},
                {BrInfoMaintenance3ColorID.Magenta, SupplyGenuineColorType.Magenta},
                {BrInfoMaintenance3ColorID.Yellow, SupplyGenuineColorType.Yellow}
            };

        /// <summary>
        /// Block values outside 0–4 drop the color rather than mapping to an unknown kind.
        /// </summary>
        static readonly Dictionary<int, SupplyGenuineType> GenuineDictionary
            = new Dictionary<int, SupplyGenuineType>
            {
                {0, SupplyGenuineType.NonSpecified},
                {1, SupplyGenuineType.Genuine},
                {2, SupplyGenuineType.NonGenuine},
                {3, SupplyGenuineType.RecycledGenuine},
                {4, SupplyGenuineType.RecycledThirdParty}
            };

        public static List<ISupplyStatus> Parse(IEnumerable<BrInfoMaintenaceBlockData> dataBlocks)
            => EnumrateBrInfoMaintenance3ColorID().Select((id) => GetSupplyGenuineStatus(dataBlocks, id))
                                                  .Where(supplyStatus => supplyStatus != null)
                                                  .ToList();

        static IEnumerable<BrInfoMaintenance3ColorID> EnumrateBrInfoMaintenance3ColorID()
        {
            // Enum.GetValues returns members sorted by their numeric value, so that sets the
            // output order.
            foreach (BrInfoMaintenance3ColorID id in Enum.GetValues(typeof(BrInfoMaintenance3ColorID)))
            {
                yield return id;
            }
        }

        static ISupplyStatus GetSupplyGenuineStatus(IEnumerable<BrInfoMaintenaceBlockData> dataList, BrInfoMaintenance3ColorID id)
        {
            var data = dataList.FindOrNull((int)id);
            if (data == null || data.Value == null)
            {
                return null;
            }

            // Both lookups must succeed; either failing returns null, which Parse filters out.
            if (!ColorDictionary.TryGetValue(id, out SupplyGenuineColorType colorType) ||
                !GenuineDictionary.TryGetValue(data.Value.Value, out SupplyGenuineType genuinType))
            {
                return null;
            }

            return new SupplyGenuineStatus(colorType, genuinType);
        }
    }
}
