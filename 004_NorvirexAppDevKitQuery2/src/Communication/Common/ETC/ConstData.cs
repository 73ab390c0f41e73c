/*
 * Holds constants shared by the communication layer.
 */
namespace Norvirex.AppDevKit.Query2.Communication.Common.ETC;

public class ConstData
{
    /// <summary>
    /// receiveにPJLコマンドの開始コードが見つからない場合のNVRAM-PRINのレスポンスデータの想定最大長．
    /// </summary>
    public const int MaxPjlResponseSize_byte = 4096;
}
