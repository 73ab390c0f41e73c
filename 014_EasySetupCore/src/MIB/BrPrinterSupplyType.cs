/*
 * Supply kinds; zero is Cartridge, so an unset value reads as Cartridge, not Unknown.
 */
namespace EasySetup.Core.MIB
{
    public enum BrPrinterSupplyType
    {
        Unknown = -1,
        Cartridge = 0,
        SimpleCartridge = 1,
        Tank = 2,
    }
}
