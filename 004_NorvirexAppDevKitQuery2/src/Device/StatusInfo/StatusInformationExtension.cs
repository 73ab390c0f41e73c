using Norvirex.AppDevKit.Query2.BRDevKitQueryCommonDataLib.CommonData;
using Norvirex.AppDevKit.Query2.StatusMessageResourceLib.StatusMessage;
using System.Globalization;
using System.Threading.Tasks;

namespace Norvirex.AppDevKit.Query2.Device.StatusInfo
{
    /// <summary>
    /// <see cref="StatusInformation"/> extension class.
    /// </summary>
    public static class StatusInformationExtension
    {
        /// <summary>
        /// Update statusMessage.
        /// </summary>
        /// <param name="statusInfo"><see cref="StatusInformation"/></param>
        /// <param name="deviceType"><see cref="DeviceType"/></param>
        /// <returns><see cref="StatusInformation"/></returns>
        public static StatusInformation UpdateStatusInformationMessageByDeviceType(this StatusInformation statusInfo, DeviceType deviceType)
        {
            // The message table is chosen by device type and the current UI culture. This call
            // always builds a message, even though UpdateStatusMessage may then discard it.
            var localStatus = new LocalStatusMessage(deviceType, CultureInfo.CurrentUICulture);
            return statusInfo.UpdateStatusMessage( localStatus.GetMessage(statusInfo.StatusCode));
        }


        /// <summary>
        /// Update statusMessage.
        /// </summary>
        /// <param name="statusInfoTask">Task&lt;<see cref="StatusInformation"/>&gt;</param>
        /// <param name="deviceType"><see cref="DeviceType"/></param>
        /// <returns>Task&lt;<see cref="StatusInformation"/>&gt;</returns>
        public static Task<StatusInformation> UpdateStatusInformationMessageByDeviceType(this Task<StatusInformation> statusInfoTask, DeviceType deviceType)
        {
            // The continuation runs whatever state the task ends in. If the query faulted or was
            // cancelled, t.Result rethrows inside it, so the returned task faults with an
            // AggregateException wrapping the original error.
            return statusInfoTask.ContinueWith(t => t.Result.UpdateStatusInformationMessageByDeviceType(deviceType));
        }

        /* ---Private--- */
        /// <summary>
        /// Update status message.
        /// </summary>
        /// <param name="statusInfo"><see cref="StatusInformation"/></param>
        /// <param name="localStatusMessage">New localized message</param>
        /// <returns>Status information which updated message.</returns>
        private static StatusInformation UpdateStatusMessage(this StatusInformation statusInfo, string localStatusMessage)
        {
            // The current UI culture is read again here, so it should match the culture the
            // message was built with in the caller.
            var language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // The localized text replaces the device's own message only for Serbian, Thai and
            // Vietnamese UI languages. For every other language the message reported by the device
            // is kept unchanged.
            if ((language == "sr") || (language == "th") || (language == "vi"))
            {
                // A new instance is built, not a mutated one. Every other field is copied across,
                // so a field added to StatusInformation must also be passed here or it will be
                // lost.
                return new StatusInformation(statusInfo.StatusCode, localStatusMessage, statusInfo.StatusType, statusInfo.MethodType, statusInfo.Supplies, statusInfo.AdditionalMessage, statusInfo.SolutionStatusFlag);
            }

            return statusInfo;
        }
    }
}
