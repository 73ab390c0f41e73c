/*
 * Authorization pattern codes; zero is Undefined, so an unset value reads as Undefined.
 */
namespace EasySetup.Core.MIB
{
    public enum AuthorizationPatternType
    {
        Undefined = 0,
        TP = 1,
        Cursol_1_8 = 2,
        Line_1 = 3,
        Led_color_mono = 4,
        Led_color_only = 5,
        Led_wifi_only = 6,
        ELL_ELLe_OneLine = 100
    }
}
