/*
 * HTTP request progress states; the first, InProcessingWaitResponse, is 0 and the default.
 */
namespace EasySetup.Core
{
    public enum HttpServiceState
    {
        InProcessingWaitResponse,
        InProcessingReadStream,
        Complete,
        Error
    }
}
