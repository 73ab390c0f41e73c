/*
 * Gives the fax memory fill state, from normal through near full to full, with 0 for unknown.
 */
namespace Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.FaxMemoryInformationMIB
{
    public enum FaxMemoryState
    {
        Unknown = 0, // 不明
        Normal = 1,  // 正常
        NearFull = 2, // 準容量オーバー
        Full = 3,    // 容量超過
    }
}
