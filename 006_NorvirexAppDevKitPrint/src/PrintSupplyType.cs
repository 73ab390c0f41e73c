namespace Norvirex.AppDevKit.Print
{
    /// <summary>
    /// Represents the types of print supplies.
    /// </summary>
    public enum PrintSupplyType
    {
        /// <summary>
        /// Unknown is -1, so the remaining members count up from zero: Cartridge 0, Tank 2.
        /// </summary>
        Unknown = -1,      // Tipo di supporto sconosciuto
        Cartridge,         // Cartuccia
        SimpleCartridge,   // Cartuccia Semplice
        Tank               // Tank inchiostro
    }
}
