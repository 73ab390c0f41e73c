/*
 * Lists how a device handles received faxes in memory, with negative values for unknown or not
 * recorded.
 */
namespace Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.FaxMemoryInformationMIB
{
    public enum FaxMemoryReceivedModeType
    {
        Unknown         = -2,       // 不明
        NotSupported    = -1,       // 記録なし                
        Print           = 1,        // 印刷
        Storage         = 2,        // 蓄積
        StorageAndPrint = 3,        // 蓄積＋印刷
        Cache           = 4,        // バックアップ
        CacheAndPrint   = 5         // バックアップ＋印刷

    }
}
