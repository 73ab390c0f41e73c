/*
 * Defines the operations every print back-end provides: reading capabilities, getting imaging info
 * for a ticket, creating previews directly or through a task with a callback, starting a print job
 * and aborting. CreateService chooses the concrete back-end for a device. RestoreService rebuilds
 * one from saved capabilities through DriverPrintService.
 */
using Norvirex.AppDevKit.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Norvirex.AppDevKit.Print
{
    public abstract class PrintService
    {
        /// <summary>
        /// The device this service was created for; CreateService compares its UniqueID to decide
        /// whether a restored service can be reused.
        /// </summary>
        internal DeviceInfo _deviceInfo;
        #region ABSTRACT_METHODS
        public abstract PrintServiceResult GetPrintCapabilities(out PrintCapabilities capabilities);

        public abstract PrintServiceResult GetImagingInfo(PrintTicket ticket, out ImagingInfo info);

        public abstract Task StartCreatePrintPreview(PrintJob job, int previewWidthMax, int previewHeightMax, PrintPreviewCallback callback);

        public abstract PrintServiceResult CreatePrintPreview(DirectoryInfo cacheDir, List<FileInfo> pages, PrintTicket ticket, int previewWidthMax, int previewHeightMax, out PrintPreviewImage image);

        public abstract Task StartPrint(PrintJob job, PrintResultCallback callback);

        public abstract void Abort(Boolean force = false);
        #endregion

        #region INSTANCE_MEMBERS

        /// <summary>
        /// Internal, so only types in this assembly can derive from PrintService.
        /// </summary>
        internal PrintService(DeviceInfo deviceInfo)
        {
            _deviceInfo = deviceInfo;
        }


        #endregion

        #region STATIC_METHODS

        /// <summary>
        /// Selection order: a virtual or remote device gets SynoVexPrintService and requires
        /// capabilities. Otherwise a service restored from the capabilities is used if its UniqueID
        /// matches. Failing both, a new DriverPrintService is created. A failed restore is ignored
        /// and falls through to the driver service.
        /// </summary>
        public static PrintService CreateService(DeviceInfo deviceInfo, PrintCapabilities complementCapabilities = null)
        {
            if(deviceInfo == null)
            {
                throw new ArgumentNullException();
            }

            if(SynoVexPrintUtils.IsVirtualDevice(deviceInfo) || SynoVexPrintUtils.IsRemoteDevice(deviceInfo))
            {
                if(complementCapabilities == null)
                {
                    throw new ArgumentNullException();
                }
                return new SynoVexPrintService(deviceInfo, complementCapabilities);
            }

            if(complementCapabilities != null)
            {
                PrintService restoredService = null;
                try
                {
                    restoredService = RestoreService(complementCapabilities);
                }
                catch (Exception)
                {
                }
                if(restoredService != null)
                {
                    // The static String.Equals handles nulls: two null UniqueIDs count as equal,
                    // while one null and one set value do not.
                    if (String.Equals(deviceInfo.UniqueID, restoredService._deviceInfo.UniqueID))
                    {
                        return restoredService;
                    }
                }
            }

            return new DriverPrintService(deviceInfo);
        }

        /// <summary>
        /// Null capabilities throw ArgumentNullException. Anything else goes to
        /// DriverPrintService.RestoreServiceImple, so the restored service is of whatever type that
        /// method returns.
        /// </summary>
        public static PrintService RestoreService(PrintCapabilities capabilities)
        {
            if (capabilities == null)
            {
                throw new ArgumentNullException();
            }

            return DriverPrintService.RestoreServiceImple(capabilities);
        }
        #endregion
    }
}
