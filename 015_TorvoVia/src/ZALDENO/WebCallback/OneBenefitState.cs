/*
 * Lists benefit callback results, with a separate invalid-response failure for each of selection,
 * subscription and RendatixPlus.
 */
namespace TorvoVia.ZALDENO.WebCallback
{
	public enum OneBenefitState
	{
		Undefined,
		Failed_Listening,
		Failed_InvalidResponse_Selection,
		Failed_InvalidResponse_Subscription,
		Failed_InvalidResponse_RendatixPlus,
		Failed_Enroll_Null,
		NotEnroll,
		EnrollSubscription,
		EnrollBplus,
		AlreadyEnrolled,
	}
}
