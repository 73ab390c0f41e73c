/*
 * Per-colour supply kinds: Undefined at zero, then black, cyan, magenta and yellow as 1 to 4.
 */
namespace EasySetup.Core.MIB
{
    public enum SuppliesDetailedType
    {
        Undefined = 0,
        BlackInkToner,
        CyanInkToner,
        MagentaInkToner,
        YellowInkToner
    }
}
