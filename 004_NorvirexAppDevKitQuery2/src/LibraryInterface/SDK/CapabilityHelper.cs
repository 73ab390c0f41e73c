/*
 * Maps query parameters to SDK capabilities. Only GetStatus and GetFirmwareInfo have counterparts,
 * and every other parameter maps to null.
 */
namespace Norvirex.AppDevKit.Query2.LibraryInterface.SDK
{
    using System.Collections.Generic;
    using System.Linq;

    internal static class CapabilityHelper
    {
        public static Capability? ToCapability(this QueryParam queryParam)
        {
            switch (queryParam)
            {
                case QueryParam.GetStatus:
                    return Capability.QueryStatus;
                case QueryParam.GetFirmwareInfo:
                    return Capability.QueryFirmwareInfomation;
                default:
                    return null;
            }
        }

        public static IEnumerable<Capability> ToCapability(this IEnumerable<QueryParam> queryParams)
        {
            // Parameters without a capability are dropped, so GetStatus plus an unmapped parameter
            // gives just QueryStatus. The result is evaluated lazily each time it is enumerated.
            return queryParams.Select(q =>
                q.ToCapability()).Where(c =>
                c.HasValue).Select(c => c.Value);
        }
    }
}
