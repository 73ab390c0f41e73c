/*
 * Result codes with 0 Undefined, 1 Success and four distinct failure causes.
 */
namespace EasySetup.Core.ConsentManagement
{
    public enum LAMgmtResultCode
    {
        Undefined = 0,
        Success = 1,
        TransferPermissionError = 2,
        SendInfomationError = 3,
        ConnectionError = 4,
        NoDeviceParameterError = 5
    }
}
