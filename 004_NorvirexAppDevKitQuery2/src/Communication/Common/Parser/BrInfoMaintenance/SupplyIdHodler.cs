/*
 * Maps one supply detailed type to the maintenance-information IDs used to read that supply's
 * values. These cover remaining level (new and old IDs), status, simple-cartridge and sub-tank
 * levels, ISO and coverage page counts with their maximums, and per-color and single drum life.
 * The constructor fills every ID through one switch over the four ink/toner colors. Any other type
 * leaves all IDs UNKOWN, so a parser reading an ID for such a supply gets UNKOWN instead of
 * another color's ID.
 */
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;

namespace Norvirex.AppDevKit.Query2.Communication.Common.Parser.BrInfoMaintenance;

public class SupplyIdHodler
{
    /// <summary>
    /// The UNKOWN initializers matter for types outside the switch: the default branch assigns only
    /// three IDs, and the rest keep these values.
    /// </summary>
    public BrInfoMaitenaceID OldRemainningID { get; } = BrInfoMaitenaceID.UNKOWN;

    public BrInfoMaitenaceID MaxRemainningID { get; } = BrInfoMaitenaceID.UNKOWN;

    public BrInfoMaitenaceID StatusID { get; } = BrInfoMaitenaceID.UNKOWN;

    public BrInfoMaitenaceID SimpleCartridgeRemainningID { get; } = BrInfoMaitenaceID.UNKOWN;

    public BrInfoMaitenaceID SimpleCartridgeSubTankRemainningID { get; } = BrInfoMaitenaceID.UNKOWN;

    /// <summary>
    /// The page-count IDs come in ISO and coverage variants, each paired with a matching
    /// maximum-count ID further below.
    /// </summary>
    public BrInfoMaitenaceID LifePageCount_ISO { get; } = BrInfoMaitenaceID.UNKOWN;

    public BrInfoMaitenaceID LifePageCount_Coverage { get; } = BrInfoMaitenaceID.UNKOWN;

    public BrInfoMaitenaceID LifePageMaxCount_ISO { get; } = BrInfoMaitenaceID.UNKOWN;

    public BrInfoMaitenaceID LifePageMaxCount_Coverage { get; } = BrInfoMaitenaceID.UNKOWN;

    /// <summary>
    /// Color-specific drum ID, for example Drum_Life_Cyan for CyanInkToner.
    /// </summary>
    public BrInfoMaitenaceID DrumLife { get; } = BrInfoMaitenaceID.UNKOWN;

    /// <summary>
    /// Every color case sets this to the same color-independent Drum_Life ID.
    /// </summary>
    public BrInfoMaitenaceID SingleDrumLife { get; } = BrInfoMaitenaceID.UNKOWN;

    /// <summary>
    /// The read-only properties can be assigned only here. Adding a new supply type means adding a
    /// case, or every ID except those the default branch sets stays at its UNKOWN initializer.
    /// </summary>
    public SupplyIdHodler(SuppliesDetailedType detailedType)
    {
        DetailedType = detailedType;
        switch(detailedType)
        {
            // Example: BlackInkToner gives LIFE_BLACK as the remaining ID, INK_BLACK as the old
            // one and BLACK_STATUS as status. The other IDs follow the same pattern with a Black
            // suffix, except SingleDrumLife.
            case SuppliesDetailedType.BlackInkToner:
                RemainningID = BrInfoMaitenaceID.LIFE_BLACK;
                OldRemainningID = BrInfoMaitenaceID.INK_BLACK;
                StatusID = BrInfoMaitenaceID.BLACK_STATUS;
                SimpleCartridgeRemainningID = BrInfoMaitenaceID.Cartridge_Life_Black;
                SimpleCartridgeSubTankRemainningID = BrInfoMaitenaceID.SubTank_Life_Black;
                LifePageCount_ISO = BrInfoMaitenaceID.ISO_Life_Page_Count_Black;
                LifePageCount_Coverage = BrInfoMaitenaceID.Coverage_Life_Page_Count_Black;
                LifePageMaxCount_ISO = BrInfoMaitenaceID.ISO_Life_Page_Max_Count_Black;
                LifePageMaxCount_Coverage = BrInfoMaitenaceID.Coverage_Life_Page_Max_Count_Black;
                DrumLife = BrInfoMaitenaceID.Drum_Life_Black;
                SingleDrumLife = BrInfoMaitenaceID.Drum_Life;
                break;
            case SuppliesDetailedType.CyanInkToner:
                RemainningID = BrInfoMaitenaceID.LIFE_CYAN;
                OldRemainningID = BrInfoMaitenaceID.INK_CYAN;
                StatusID = BrInfoMaitenaceID.CYAN_STATUS;
                SimpleCartridgeRemainningID = BrInfoMaitenaceID.Cartridge_Life_Cyan;
                SimpleCartridgeSubTankRemainningID = BrInfoMaitenaceID.SubTank_Life_Cyan;
                LifePageCount_ISO = BrInfoMaitenaceID.ISO_Life_Page_Count_Cyan;
                LifePageCount_Coverage = BrInfoMaitenaceID.Coverage_Life_Page_Count_Cyan;
                LifePageMaxCount_ISO = BrInfoMaitenaceID.ISO_Life_Page_Max_Count_Cyan;
                LifePageMaxCount_Coverage = BrInfoMaitenaceID.Coverage_Life_Page_Max_Count_Cyan;
                DrumLife = BrInfoMaitenaceID.Drum_Life_Cyan;
                SingleDrumLife = BrInfoMaitenaceID.Drum_Life;
                break;
            case SuppliesDetailedType.MagentaInkToner:
                RemainningID = BrInfoMaitenaceID.LIFE_MAGENTA;
                OldRemainningID = BrInfoMaitenaceID.INK_MAGENTA;
                StatusID = BrInfoMaitenaceID.MAGENTA_STATUS;
                SimpleCartridgeRemainningID = BrInfoMaitenaceID.Cartridge_Life_Magenta;
                SimpleCartridgeSubTankRemainningID = BrInfoMaitenaceID.SubTank_Life_Magenta;
                LifePageCount_ISO = BrInfoMaitenaceID.ISO_Life_Page_Count_Magenta;
                LifePageCount_Coverage = BrInfoMaitenaceID.Coverage_Life_Page_Count_Magenta;
                LifePageMaxCount_ISO = BrInfoMaitenaceID.ISO_Life_Page_Max_Count_Magenta;
                LifePageMaxCount_Coverage = BrInfoMaitenaceID.Coverage_Life_Page_Max_Count_Magenta;
                DrumLife = BrInfoMaitenaceID.Drum_Life_Magenta;
                SingleDrumLife = BrInfoMaitenaceID.Drum_Life;
                break;
            case SuppliesDetailedType.YellowInkToner:
                RemainningID = BrInfoMaitenaceID.LIFE_YELLOW;
                OldRemainningID = BrInfoMaitenaceID.INK_YELLOW;
                StatusID = BrInfoMaitenaceID.YELLOW_STATUS;
                SimpleCartridgeRemainningID = BrInfoMaitenaceID.Cartridge_Life_Yellow;
                SimpleCartridgeSubTankRemainningID = BrInfoMaitenaceID.SubTank_Life_Yellow;
                LifePageCount_ISO = BrInfoMaitenaceID.ISO_Life_Page_Count_Yellow;
                LifePageCount_Coverage = BrInfoMaitenaceID.Coverage_Life_Page_Count_Yellow;
                LifePageMaxCount_ISO = BrInfoMaitenaceID.ISO_Life_Page_Max_Count_Yellow;
                LifePageMaxCount_Coverage = BrInfoMaitenaceID.Coverage_Life_Page_Max_Count_Yellow;
                DrumLife = BrInfoMaitenaceID.Drum_Life_Yellow;
                SingleDrumLife = BrInfoMaitenaceID.Drum_Life;
                break;
            // Covers every non-color type. The three IDs set here would already be UNKOWN except
            // RemainningID, which has no initializer and must be set on each path.
            default:
                RemainningID = BrInfoMaitenaceID.UNKOWN;
                OldRemainningID = BrInfoMaitenaceID.UNKOWN;
                StatusID = BrInfoMaitenaceID.UNKOWN;
                break;
        }
    }

    /// <summary>
    /// Kept so a holder can report which supply its IDs belong to.
    /// </summary>
    public SuppliesDetailedType DetailedType { get; }

    /// <summary>
    /// Has no initializer; its value always comes from the constructor switch, either a LIFE_ color
    /// ID or UNKOWN.
    /// </summary>
    public BrInfoMaitenaceID RemainningID { get; }
}
