/*
 * Wraps the outcome of a download-list request and picks single packages out of its list by
 * SoftwareID. Each getter walks Type1List in document order and takes the first match, so a later
 * entry with the same ID is never returned. A null Type1List gives null just as a null
 * DownloadInfo does.
 */
using System.Linq;

namespace EasySetup.Core.SupportWebSite
{
    /// <summary>
    /// DownloadInfo is null on connection failure; then every package getter returns null.
    /// </summary>
    public class DownloadListRequestResult
    {
        public DownloadListRequestError Error { get; }
        public DownloadInfo DownloadInfo { get; }
        public bool RunningAsMacTest { get; }

        public DownloadListRequestResult(DownloadListRequestError error, DownloadInfo downloadInfo, bool runningAsMacTest = false)
        {
            Error = error;
            DownloadInfo = downloadInfo;
            RunningAsMacTest = runningAsMacTest;
        }

        /// <summary>
        /// The first full package of either generation in the list.
        /// </summary>
        public Type1Info GetFullPackageInfo()
        {
            // FullPackageV1 and FullPackageV2 rank equally, so whichever comes first in the list
            // wins. An entry whose SoftwareID text does not parse reads as Undefined in Type1Info
            // and never matches here or in GetPackageInfo.
            return DownloadInfo?.Type1List?.FirstOrDefault(e => e.SoftwareID == SoftwareID.FullPackageV1 || e.SoftwareID == SoftwareID.FullPackageV2);
        }

        public Type1Info GetIPrintAndScanPackageInfo() => GetPackageInfo(SoftwareID.iPrintAndScan);
        public Type1Info GetFirmwareUpdateToolPackageInfo() => GetPackageInfo(SoftwareID.FirmwareUpdateTool);
        public Type1Info GetFirmwareUpdateToolOdmPackageInfo() => GetPackageInfo(SoftwareID.FirmwareUpdateToolOdm);
        public Type1Info GetWlanWizPackageInfo() => GetPackageInfo(SoftwareID.WlanWizard);
        public Type1Info GetWlanWizOdmPackageInfo() => GetPackageInfo(SoftwareID.WlanWizardOdm);

        private Type1Info GetPackageInfo(SoftwareID softwareID)
        {
            return DownloadInfo?.Type1List?.FirstOrDefault(e => e.SoftwareID == softwareID);
        }
    }
}
