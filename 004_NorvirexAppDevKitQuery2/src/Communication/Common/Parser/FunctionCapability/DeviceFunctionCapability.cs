/*
 * Names the capability flags in the function capability reply, each tagged through StringValue
 * with its keyword.
 */
using Norvirex.AppDevKit.Query2.ETC.EnumExtension;

namespace Norvirex.AppDevKit.Query2.Communication.Common.Parser.FunctionCapability
{
    /// <summary>
    /// OID_FuncCapability.Extention.GetTimeSyncFlag
    /// OID_FuncCapability.Extention.GetLifePageCountFunctionFlagを参照。
    /// value定義は"FLAG=1"+ {StringValue}だが数値を使用して処理する。
    /// </summary>
    public enum DeviceFunctionCapability
    {
        [StringValue("TIMESYNC")]
        TimeSync = 0,

        /// <summary>
        /// The members after TimeSync take 1 and 2 implicitly, so reordering them changes their
        /// numbers.
        /// </summary>
        [StringValue("PAGECNTFUNC")]
        LifePageCountFunction,

        [StringValue("SUPPLYTYPE")]
        SupplyMethodType
    }
}
