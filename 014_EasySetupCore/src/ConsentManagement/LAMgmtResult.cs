/*
 * Wraps one LAMgmtResultCode as the outcome of TrySendAgreementAsync.
 */
namespace EasySetup.Core.ConsentManagement
{
    public class LAMgmtResult
    {
        public LAMgmtResultCode ResultCode { get; set; }

        public LAMgmtResult(LAMgmtResultCode code)
        {
            ResultCode = code;
        }
    }
}
