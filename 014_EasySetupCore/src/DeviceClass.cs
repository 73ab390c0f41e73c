/*
 * Device class codes numbered 1 to 7, with 0 as Undefined.
 */
namespace EasySetup.Core
{
    public enum DeviceClass
    {
        Undefined = 0,

        M = 1,
        L = 2,
        LL = 3,
        SL = 4,

        SMB = 5,
        SOHO = 6,
        HT = 7
    }
}
