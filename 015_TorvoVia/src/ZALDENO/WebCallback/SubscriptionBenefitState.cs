/*
 * Lists subscription enrollment results, matching BplusEnrollState but without its OnlyBOCBOLLink
 * value.
 */
namespace TorvoVia.ZALDENO.WebCallback
{
	public enum SubscriptionBenefitState
	{
		Undefined,
		Failed_Listening,
		Failed_InvalidResponse_Enroll,
		Failed_Enroll_Null,
		NotEnroll,
		Enroll,
		AlreadyEnrolled,
	}
}
