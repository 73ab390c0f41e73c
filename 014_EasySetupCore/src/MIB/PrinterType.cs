namespace EasySetup.Core.MIB
{
    /// <summary>
    /// Members are implicitly numbered from 0, so inserting one shifts every later value.
    /// </summary>
    public enum PrinterType
    {
        /// <summary>
        /// インクジェット
        /// </summary>
        Ink_Printer = 0,
        /// <summary>
        /// レーザー
        /// </summary>
        Laser_Printer,
        /// <summary>
        /// スキャナー
        /// </summary>
        Scanner,
        /// <summary>
        /// コブラ
        /// </summary>
        Cobra,
        /// <summary>
        /// インクジェットまたはコブラ
        /// </summary>
        Ink_or_Cobra,
        /// <summary>
        /// 不明
        /// </summary>
        Unknown,
    }
}
