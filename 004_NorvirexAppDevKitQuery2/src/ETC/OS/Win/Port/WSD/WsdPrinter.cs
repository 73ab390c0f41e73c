/*
 * Reads printer device entries from the registry key named in RegistryBaseKey and turns each into
 * a WSDPortResigtryInformation. Enum lists the subkeys under that key and calls Get for each one;
 * Get reads four string values by full registry path. Entries that fail to read, or that have no
 * ContainerID, are dropped. WSDPortGetter searches the result to match a printer's ContainerID to
 * a network address.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;

namespace Norvirex.AppDevKit.Query2.ETC.OS.Win.Port.WSD
{
    public class WSDPortResigtryInformation
    {
        public string FriendlyName { get; }
        public string LocationInformation { get; }
        public string Service { get; }
        public string ContainerID { get; }
        /// <summary>
        /// Computed again on every read from LocationInformation rather than stored, so it always
        /// follows the current LocationInformation value.
        /// </summary>
        public string IPAddressString { get { return WSDLocationInformationToIPAddressString.ToIPAddressString(LocationInformation); } }

        public WSDPortResigtryInformation(string friendlyName, string locationInformation, string service, string containerID)
        {
            this.FriendlyName = friendlyName;
            this.LocationInformation = locationInformation;
            this.Service = service;
            this.ContainerID = containerID;
        }
    }

    public class WSDPortResigtryInformationEnumrator
    {
        private const string RegistryBaseKey = @"System\CurrentControlSet\Enum\SWD\DAFWSDProvider\";

        static public IEnumerable<WSDPortResigtryInformation> Enum()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryBaseKey, false))
                {
                    // ToList runs every Get call now, while still inside the try. A missing base
                    // key makes OpenSubKey return null, and then GetSubKeyNames throws. The catch
                    // turns that into a null result rather than an empty list, so callers must be
                    // ready for null.
                    return key.GetSubKeyNames().Select(subKeyName => Get(subKeyName)).Where(info => info != null).Where(info => info.ContainerID != null).ToList();
                }

            }
            catch (System.Exception)
            {
                return null;
            }
        }

        static public WSDPortResigtryInformation Get(string subKeyName)
        {
            try
            {
                var policyPath = @"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Enum\SWD\DAFWSDProvider\" + subKeyName;
                // GetValue gives null for a value name that isn't present. A value that isn't a
                // string makes the cast throw, and the catch then turns the whole entry into null.
                var containerID = (string)Microsoft.Win32.Registry.GetValue(policyPath, "ContainerID", null);
                var friendlyName = (string)Microsoft.Win32.Registry.GetValue(policyPath, "FriendlyName", null);
                var locationInformation = (string)Microsoft.Win32.Registry.GetValue(policyPath, "LocationInformation", null);
                var service = (string)Microsoft.Win32.Registry.GetValue(policyPath, "Service", null);
                return new WSDPortResigtryInformation(friendlyName, locationInformation, service, containerID);
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
