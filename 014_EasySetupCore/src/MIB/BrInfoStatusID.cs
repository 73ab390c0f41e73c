/*
 * Status IDs for four colour supplies, numbered 49 to 52; UNKOWN is -1.
 */
namespace EasySetup.Core.MIB
{
    public enum BrInfoStatusID : int
    {
        BLACK_STATUS = 49,
        CYAN_STATUS = 50,
        MAGENTA_STATUS = 51,
        YELLOW_STATUS = 52,
        UNKOWN = -1,
    }
}
