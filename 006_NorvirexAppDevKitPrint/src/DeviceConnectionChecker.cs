/*
 * Checks whether the printer described by a DeviceInfo can be reached right now, over IPv4 or USB,
 * and reports the outcome as a DeviceValidationStatus together with an address or connection
 * string. The static Is...Connected methods are the entry points. Each gets a checker from
 * CreateDeviceConnectionChecker and calls its virtual Validate method, so a subclass passed to
 * InitializeDeviceConnectionChecker replaces the real checks until
 * TerminateDeviceConnectionChecker clears it. IsDeviceConnected chooses the network or USB path
 * from the connection interface.
 */
using Norvirex.AppDevKit.Common;
using Norvirex.Common.DeviceControl;
using Norvirex.Connection.Network;
using Norvirex.Platform.Win32;
using System;
using System.Net.NetworkInformation;

namespace Norvirex.AppDevKit.Print
{
    class DeviceConnectionChecker
    {
        // request ValidationStatus through IsDeviceConnected().

        #region Singleton
        private static DeviceConnectionChecker _checker;
        /// <summary>
        /// Protected rather than private, so a derived checker can be built and injected through
        /// InitializeDeviceConnectionChecker.
        /// </summary>
        protected DeviceConnectionChecker() { }
        #endregion

        #region Device Validation Status
        public enum DeviceValidationStatus
        {
            Validated = 0,
            DeviceNotFound = 1,
            UnexpectedFailure = 2,
        }

        #endregion

        /// <summary>
        /// Returns Validated when the enumerator confirms the node by stored IP, node name and MAC
        /// addresses, and DeviceNotFound when it does not. On success currentIPforNode receives the
        /// address the enumerator reports for the node.
        /// </summary>
        public virtual DeviceValidationStatus ValidateNetworkDeviceConnection(DeviceInfo info, out string currentIPforNode)
        {
            // Assigned first so the out value is null on the paths that never reach the
            // enumerator.
            currentIPforNode = null;

            try
            {
                if (info.ConnectionInfo.Interface == ConnectionType.IPv4Network)
                {
                    if (NetworkInterface.GetIsNetworkAvailable())
                    {
                        if (BrNetworkDeviceEnumerator.ValidateUniqueDeviceConnection(info.ConnectionInfo.IPAddress,
                            info.ConnectionInfo.NodeName, info.ConnectionInfo.AllNICMACAddresses, out currentIPforNode))
                        {
                            return DeviceValidationStatus.Validated;
                        }
                        else
                        {
                            return DeviceValidationStatus.DeviceNotFound;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                String ErrorMess = exc.Message;
            }

            // Reached when the interface is not IPv4, when no network is available, or after any
            // exception.
            return DeviceValidationStatus.UnexpectedFailure;
        }

        /// <summary>
        /// A non-USB interface returns UnexpectedFailure at once. Otherwise the result comes from
        /// the USB check of vendor ID, product ID and serial number, and any exception gives
        /// UnexpectedFailure with a null connection string.
        /// </summary>
        public virtual DeviceValidationStatus ValidateUsbDeviceConnection(DeviceInfo info, out string connectionString)
        {
            if (info.ConnectionInfo.Interface != ConnectionType.USB)
            {
                connectionString = null;
                return DeviceValidationStatus.UnexpectedFailure;
            }

            try
            {
                // Built before the check, so DeviceNotFound still returns the string; for example
                // vendor 1234, product 5678 and serial ABC give "1234;5678;ABC".
                connectionString = String.Format("{0};{1};{2}",
                    info.ConnectionInfo.VendorID,
                    info.ConnectionInfo.ProductID,
                    info.SerialNumber);
                if (BrUsb.ValidateDeviceConnection(info.ConnectionInfo.VendorID,
                    info.ConnectionInfo.ProductID,
                    info.SerialNumber))
                {
                    return DeviceValidationStatus.Validated;
                }
                else
                {
                    return DeviceValidationStatus.DeviceNotFound;
                }

            }
            catch (Exception exc)
            {
                connectionString = null;
                String ErrorMess = exc.Message;

            }

            return DeviceValidationStatus.UnexpectedFailure;
        }

        #region Singleton for proxy
        /// <summary>
        /// Returns the injected checker when one is set; otherwise a new default instance is
        /// created on every call and not stored.
        /// </summary>
        private static DeviceConnectionChecker CreateDeviceConnectionChecker()
        {
            if (_checker != null)
            {
                return _checker;
            }
            return new DeviceConnectionChecker();
        }

        // call this method when checker need to be change like testing or profiling and so on.
        public static void InitializeDeviceConnectionChecker(DeviceConnectionChecker checker)
        {
            _checker = checker;
        }

        // call this method when checker dose not used any more.
        public static void TerminateDeviceConnectionChecker()
        {
            _checker = null;
        }
        #endregion

        #region Static method for request
        public static DeviceValidationStatus IsUsbDeviceConnected(DeviceInfo info, out string connectionString)
        {
            DeviceConnectionChecker checker = CreateDeviceConnectionChecker();
            return checker.ValidateUsbDeviceConnection(info, out connectionString);
        }

        public static DeviceValidationStatus IsNetworkDeviceConnected(DeviceInfo info, out string ipAddress)
        {
            DeviceConnectionChecker checker = CreateDeviceConnectionChecker();
            return checker.ValidateNetworkDeviceConnection(info, out ipAddress);
        }

        /// <summary>
        /// hostName carries the network address for IPv4 devices and the semicolon-separated USB
        /// string for USB devices; any other interface yields null and UnexpectedFailure.
        /// </summary>
        public static DeviceValidationStatus IsDeviceConnected(DeviceInfo info, out string hostName)
        {
            if (info.ConnectionInfo.Interface == ConnectionType.IPv4Network)
            {
                return IsNetworkDeviceConnected(info, out hostName);
            }
            else if (info.ConnectionInfo.Interface == ConnectionType.USB)
            {
                return IsUsbDeviceConnected(info, out hostName);
            }

            hostName = null;
            return DeviceValidationStatus.UnexpectedFailure;
        }
        #endregion

    }
}
