/*
 * Subscription service codes 1 to 3, with 0 as Undefined.
 */
namespace EasySetup.Core
{
    public enum SubscriptionServiceID
    {
        Undefined = 0,
        AF = 1,
        B1 = 2,
        AFB1 = 3
    }
}
