/*
 * Marketing categories numbered 0 to 4, with Open as 0 and the default.
 */
namespace EasySetup.Core
{
    public enum MarketingType
    {
        Open = 0,
        Protected = 1,
        ProfessionalChannel = 2,
        Exclusive = 3,
        DerivativeClub = 4
    }
}
