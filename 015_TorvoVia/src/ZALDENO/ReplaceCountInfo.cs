/*
 * Classifies a consumable's replacement state as "new", "old" or "unknown" from a device category,
 * a color type and four per-color replacement counts. The constructor stores these, and
 * GetReplaceCountStatus checks them through early returns: missing data first, then Tank and
 * NoICChip, then separate color and mono rules where Laser is new at count 1 and Ink or ELL at 0.
 */
using System.Linq;
namespace TorvoVia.ZALDENO
{
    public class ReplaceCountInfo : IReplaceCountInfo
    {
        public enum ColorType
        {
            Unknown,
            Color,
            Mono
        }

        public enum DeviceCategory
        {
            Unknown,
            Laser,
            Ink,
            Tank,
            ELL,
            NoICChip
        }

        public ReplaceCountInfo.DeviceCategory Category { get; set; }
        public ReplaceCountInfo.ColorType Color { get; set; }

        public int ReplaceCountBlack { get; set; }
        public int ReplaceCountCyan { get; set; }
        public int ReplaceCountMagenta { get; set; }
        public int ReplaceCountYellow { get; set; }

        /// <summary>
        /// Counts default to -1, which GetReplaceCountStatus treats as missing, so a mono device
        /// can omit every count but black.
        /// </summary>
        public ReplaceCountInfo(ReplaceCountInfo.DeviceCategory deviceCategory, ReplaceCountInfo.ColorType colorType, int replaceCountBlack = -1, int replaceCountCyan = -1, int replaceCountMagenta = -1, int replaceCountYellow = -1)
        {
            Category = deviceCategory;
            Color = colorType;
            ReplaceCountBlack=replaceCountBlack;
            ReplaceCountCyan = replaceCountCyan;
            ReplaceCountMagenta = replaceCountMagenta;
            ReplaceCountYellow = replaceCountYellow;
        }

        public string GetReplaceCountStatus()
        {
            int[] internalData = { ReplaceCountBlack, ReplaceCountCyan, ReplaceCountMagenta, ReplaceCountYellow };

            // A color device is unknown only when all four counts are -1; one present count lets
            // it continue, e.g. counts -1,-1,-1,2 on a color laser end as "old".
            if(Category==DeviceCategory.Unknown||Color==ColorType.Unknown||
                (Color==ColorType.Color&&internalData.All(c=>c==-1))||
                (Color==ColorType.Mono&&ReplaceCountBlack==-1))
                return "unknown";

            if (Category == DeviceCategory.Tank || Category == DeviceCategory.NoICChip)
                return "unknown";                
            
            if(Color==ColorType.Color)
            {
                if(Category==DeviceCategory.Laser)
                {
                    // Every count must equal exactly 1; counts 1,1,2,1 give "old".
                    if (internalData.All(c => c == 1))
                        return "new";
                }

                if(Category==DeviceCategory.Ink||Category==DeviceCategory.ELL)
                {
                    if (internalData.All(c => c == 0))
                        return "new";                    
                }
                return "old";
            }

            if(Color==ColorType.Mono)
            {
                // Mono devices ignore cyan, magenta and yellow, so black alone decides.
                if (Category == DeviceCategory.Laser && ReplaceCountBlack == 1)
                    return "new";

                if(Category==DeviceCategory.Ink||Category==DeviceCategory.ELL)
                {
                    if (ReplaceCountBlack == 0)
                        return "new";
                }
                return "old";
            }

            return "unknown";
        }
    }    
}
