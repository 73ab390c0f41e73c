/*
 * Item IDs for the first maintenance OID, grouped by kind. Most color groups hold four consecutive
 * values in the order black, cyan, magenta, yellow; for example, the black to yellow status IDs
 * are 49 to 52.
 */
namespace Norvirex.AppDevKit.Query2.Communication.Common.Parser.BrInfoMaintenance
{
    /// <summary>
    /// OID_BrInfoMaintenance1の値域
    /// </summary>
    public enum BrInfoMaitenaceID
    {
        BLACK_STATUS = 49,

        CYAN_STATUS = 50,

        MAGENTA_STATUS = 51,

        YELLOW_STATUS = 52,

        LIFE_BLACK = 129,

        LIFE_CYAN = 130,

        LIFE_MAGENTA = 131,

        LIFE_YELLOW = 132,

        INK_BLACK = 161,

        INK_CYAN = 162,

        INK_MAGENTA = 163,

        INK_YELLOW = 164,


        /// <summary>
        /// Roller and pad values come as count and maximum pairs, with each maximum one above its
        /// count.
        /// </summary>
        PICKUP_ROLLER_CNT = 193,

        PICKUP_ROLLER_MAX = 194,

        SEPARATION_PAD_CNT = 195,

        SEPARATION_PAD_MAX = 196,


        Cartridge_Life_Black = 165,

        Cartridge_Life_Cyan = 166,

        Cartridge_Life_Magenta = 167,

        Cartridge_Life_Yellow = 168,

        SubTank_Life_Black = 169,

        SubTank_Life_Cyan = 170,

        SubTank_Life_Magenta = 171,

        SubTank_Life_Yellow = 172,

        /// <summary>
        /// ISO and coverage counts run from 176 to 183, and their maximums from 184 to 191.
        /// </summary>
        ISO_Life_Page_Count_Black = 176,

        ISO_Life_Page_Count_Cyan = 177,

        ISO_Life_Page_Count_Magenta = 178,

        ISO_Life_Page_Count_Yellow = 179,


        Coverage_Life_Page_Count_Black = 180,

        Coverage_Life_Page_Count_Cyan = 181,

        Coverage_Life_Page_Count_Magenta = 182,

        Coverage_Life_Page_Count_Yellow = 183,

        ISO_Life_Page_Max_Count_Black = 184,

        ISO_Life_Page_Max_Count_Cyan = 185,

        ISO_Life_Page_Max_Count_Magenta = 186,

        ISO_Life_Page_Max_Count_Yellow = 187,

        Coverage_Life_Page_Max_Count_Black = 188,

        Coverage_Life_Page_Max_Count_Cyan = 189,

        Coverage_Life_Page_Max_Count_Magenta = 190,

        Coverage_Life_Page_Max_Count_Yellow = 191,

        /// <summary>
        /// Drum life breaks the color order: cyan, magenta and yellow are 121 to 123, while black
        /// is 128.
        /// </summary>
        Drum_Life_Cyan = 121,

        Drum_Life_Magenta = 122,

        Drum_Life_Yellow = 123,

        Drum_Life_Black = 128,

        Drum_Life = 65,

        UNKOWN = -1,
    }
}
