/*
 * Holds a snapshot of a device's status: a code, message, status type, supplies method, supply
 * list, extra message and solution flag, all in get-only properties. CreateOfflineStatus builds
 * the offline variant from the shared OFFLINE_StatusCode, so a change to that static field affects
 * every offline status created afterwards.
 */
using System.Collections.Generic;
using Norvirex.AppDevKit.Query2.BRDevKitQueryCommonDataLib.CommonData;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;

namespace Norvirex.AppDevKit.Query2.Device.StatusInfo
{
    public class StatusInformation
    {

        /// <summary>
        /// Reads OFFLINE_StatusCode at call time, so the result carries the field's current value;
        /// passing null supplies leaves the offline status with an empty list.
        /// </summary>
        public static StatusInformation CreateOfflineStatus(string statusMessage)
        {
            var offlineStatus = new StatusInformation(OFFLINE_StatusCode, statusMessage, StatusType.Offline, methodType : SuppliesMethodType.Unknown, supplies: null, pAdditionalMessage: "", pSolutionStatusFlag: false);
            return offlineStatus;
        }

        /// <summary>
        /// Public and mutable. The code of the "Offline" message in the status message resources (011).
        /// </summary>
        public static int OFFLINE_StatusCode = 30010;

        public int StatusCode { get; }
        public string StatusMessage { get; }
        public StatusType StatusType { get; }
        public SuppliesMethodType MethodType { get; }
        public List<ISupplyStatus> Supplies { get; }
        public string AdditionalMessage { get; }
        public bool SolutionStatusFlag { get; }

        public StatusInformation(int statusCode, string statusMessage, StatusType statusType, SuppliesMethodType methodType = SuppliesMethodType.Unknown, List<ISupplyStatus> supplies = null, string pAdditionalMessage = "" , bool pSolutionStatusFlag = false)
        {
            this.StatusCode = statusCode;
            this.StatusMessage = statusMessage;
            this.StatusType = statusType;
            this.MethodType = methodType;
            // A null supplies argument becomes an empty list, so Supplies is never null after
            // construction and callers can enumerate it without a null check.
            this.Supplies = supplies ?? new List<ISupplyStatus>();
            this.AdditionalMessage = pAdditionalMessage;
            this.SolutionStatusFlag = pSolutionStatusFlag;
        }
    }
}
