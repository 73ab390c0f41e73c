/*
 * Application language identifiers numbered 1 to 35 without gaps, with 0 as Undefined.
 */
namespace EasySetup.Core
{
    /// <summary>
    /// ZaldenoSetupService passes these to AppLangService.GetResourceID and uses the first two
    /// characters of the result as the URL language code.
    /// </summary>
    public enum AppLangID
    {
        Undefined = 0,

        English_UnitedStates = 1,
        English_UnitedKingdom = 2,

        French_Canada = 3,
        French_French = 4,

        Germany = 5,

        Italian = 6,

        Spanish = 7,

        Portuguese_Portuguese = 8,

        Dutch = 9,

        Norwegian = 10,

        Swedish = 11,

        Danish = 12,

        Russian = 13,

        Czech = 14,

        Hungarian = 15,

        Polish = 16,

        Finish = 17,

        Bulgarian = 18,

        Romanian = 19,

        Slovak = 20,

        Chinese_Traditional = 21,

        Chinese_Simplified = 22,

        English_China = 23,

        Portuguese_Brazil = 24,

        Turkish = 25,

        Thai = 26,

        Vietnam = 27,

        Ukrainian = 28,

        Indonesian = 29,

        Slovenian = 30,

        Serbian = 31,

        Croatian = 32,

        Korean = 33,

        Arabic = 34,

        Japanese = 35
    }
}
