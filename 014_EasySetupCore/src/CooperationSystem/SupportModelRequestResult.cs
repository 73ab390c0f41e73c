/*
 * Outcome of a supported-model request: an error code plus the product list, which stays null when
 * none is given, as on connection failure.
 */
namespace EasySetup.Core.CooperationSystem
{
    public class SupportModelRequestResult
    {
        public SupportModelRequestError Error { get; }
        public ProductInfo ProductInfo { get; }

        public SupportModelRequestResult(SupportModelRequestError error, ProductInfo productInfo = null)
        {
            Error = error;
            ProductInfo = productInfo;
        }
    }
}
