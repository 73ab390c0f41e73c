/*
 * Three states for a supply PJL response: DataCnt, DataEnd and Error.
 */
namespace Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.BrSupplyPJL
{
    public enum SupplyPJLResponseStatus
    {
        DataCnt,
        DataEnd,
        Error
    }
}
