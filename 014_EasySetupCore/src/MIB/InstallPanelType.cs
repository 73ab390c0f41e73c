namespace EasySetup.Core.MIB
{
    public enum InstallPanelType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// LED panel
        /// </summary>
        Led = 1,
        /// <summary>
        /// Line 1
        /// </summary>
        Line_1 = 2,
        /// <summary>
        /// Cursol 1-8
        /// </summary>
        Cursol_1_8 = 3,
        /// <summary>
        /// TouchPanel 2 7inch
        /// </summary>
        TP_2_7 = 4,
        /// <summary>
        /// TouchPanel 3 5inch
        /// </summary>
        TP_3_5 = 5,
        /// <summary>
        /// TouchPanel 4 3inch
        /// </summary>
        TP_4_3 = 6,
    }
}
