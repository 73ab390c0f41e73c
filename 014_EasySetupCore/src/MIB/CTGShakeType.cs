/*
 * Shake targets; ALL is 3, numerically equal to BK 1 combined with CL 2.
 */
namespace EasySetup.Core.MIB
{
    public enum CTGShakeType
    {
        NO = 0,
        BK = 1,
        CL = 2,
        ALL = 3,
    }
}
