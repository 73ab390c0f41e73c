/*
 * Lists results of a benefit selection callback; Failed_ values mark errors.
 */
namespace TorvoVia.ZALDENO.WebCallback
{
	public enum BenefitSelectionState
	{
		Undefined,
		Failed_Listening,
		Failed_InvalidResponse_Selection,
		Failed_Selection_Null,
		Buysupplies,
		Autofulfill,
		Subscription,
		Skip,
	}
}
