/*
 * Defines a status-message source for one device type and culture, mapping a numeric status code
 * to its text and its StatusType.
 */
using System.Globalization;
using Norvirex.AppDevKit.Query2.BRDevKitQueryCommonDataLib.CommonData;

namespace Norvirex.AppDevKit.Query2.StatusMessageResourceLib.StatusMessage
{
    public interface ILocalStatusMessage
    {
        DeviceType DeviceType { get; }
        CultureInfo Culture { get; }
        string GetMessage(int statusCode);
        StatusType GetStatusType(int statusCode);
    }
}
