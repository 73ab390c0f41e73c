/*
 * Device kinds: paired PRT and FB values for each technology, plus Scanner (7).
 */
namespace EasySetup.Core
{
    public enum DeviceType
    {
        Undefined = 0,

        ColorLaser_PRT = 1,
        ColorLaser_FB = 2,

        MonoLaser_PRT = 3,
        MonoLaser_FB = 4,

        Inkjet_PRT = 5,
        Inkjet_FB = 6,

        Scanner = 7
    }
}
