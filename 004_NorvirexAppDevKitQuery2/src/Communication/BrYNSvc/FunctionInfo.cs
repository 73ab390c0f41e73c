/*
 * Turns a key/value reply into subscription settings: FunctionInfo passes its object to the
 * KeyValues lookup and builds a SubscInformation from five Subscription_ flags read through
 * GetBoolean.
 */
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.SubscInfo;

namespace Norvirex.AppDevKit.Query2.Communication.BrYNSvc
{
    internal class FunctionInfo : KeyValues
    {
        internal FunctionInfo(object obj)
            : base(obj)
        {
        }
        internal SubscInformation CreateSubscInformation()
        {
            // Each flag is read as a uint, where any nonzero value is true and a missing key reads
            // as 0, so false; the sixth argument is fixed at false.
            return new SubscInformation(
                GetBoolean("Subscription_IsSubscriptionMode"),
                GetBoolean("Subscription_InkLowVisible"),
                GetBoolean("Subscription_KmoLinkVisible"),
                GetBoolean("Subscription_LifePageCountVisible"),
                GetBoolean("Subscription_LifePageCountAddGuideVisible"),
                false
                );
        }
    }
}
