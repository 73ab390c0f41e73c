/*
 * Outcome enums for the benefit selection and enrollment steps; each reserves 0 for Undefined and
 * lists failure cases before the real outcomes.
 */
namespace EasySetup.Core.BPlus
{
    public enum BpssApiResult
    {
        Undefined = 0,
        Success = 1,
        Failed_Listening = 2,
        Failed_InvalidResponse_Success = 3,
        Failed_NotSuccess = 4
    }

    public enum BenefitSelectionResult
    {
        Undefined = 0,

        Failed_Listening = 1,
        Failed_InvalidResponse_Selection = 2,
        Failed_Selection_Null = 3,

        Buysupplies = 4,
        Autofulfill = 5,
        Subscription = 6,
        Skip = 7,
    }

    public enum SubscriptionBenefitResult
    {
        Undefined = 0,

        Failed_Listening = 1,
        Failed_InvalidResponse_Enroll = 2,
        Failed_Enroll_Null = 3,

        NotEnroll = 4,
        Enroll = 5,
        AlreadyEnrolled = 6,
    }

    /// <summary>
    /// Shares outcome names with BenefitSelectionResult, but each value is one lower (Buysupplies
    /// is 3 here and 4 there), so convert between the two by name, not by casting.
    /// </summary>
    public enum ServiceStatus
    {
        Undefined = 0,

        Failed_Listening = 1,
        Failed_InvalidResponse_Selection = 2,

        Buysupplies = 3,
        Autofulfill = 4,
        Subscription = 5,
        Skip = 6,
    }

    /// <summary>
    /// Combines selection, subscription and enrollment outcomes; its failure codes tell which
    /// response was invalid.
    /// </summary>
    public enum OneBenefitSelectionResult
    {
        Undefined = 0,

        Failed_Listening = 1,
        Failed_InvalidResponse_Selection = 2,
        Failed_InvalidResponse_Subscription = 3,
        Failed_InvalidResponse_RendatixPlus = 4,
        Failed_Enroll_Null = 5,

        NotEnroll = 6,
        EnrollSubscription = 7,
        EnrollBplus = 8,
        AlreadyEnrolled = 9,
    }

    /// <summary>
    /// NotEnroll, Enroll and AlreadyEnrolled are 3 to 5 here but 4 to 6 in
    /// SubscriptionBenefitResult.
    /// </summary>
    public enum BplusEnrollResult
    {
        Undefined = 0,

        Failed_Listening = 1,
        Failed_InvalidResponse_Enroll = 2,

        NotEnroll = 3,
        Enroll = 4,
        AlreadyEnrolled = 5,

        BOCBOLLinkOnly = 6
    }
}
