/*
 * Resolves a Windows printer port name into an IPort that records the kind of port and where it
 * leads. PortGetter tries the WSD, TCP/IP and USB getters in that order and keeps the first
 * non-null result, with an ETCPort as the fallback. The WSD and TCP/IP getters read the registry
 * and turn any failure into null, so a lookup problem only passes resolution on to the next
 * getter. CommomPort holds the shared name, type and destination, and each subclass only fixes the
 * PortType.
 */
using Norvirex.AppDevKit.Query2.ETC.OS.Win.Port.WSD;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Norvirex.AppDevKit.Query2.ETC.OS.Win.Port
{

    public abstract class CommomPort : IPort
    {
        public CommomPort(string portName, PortType portType)
        {
            this.Name = portName;
            this.Type = portType;
            // With no separate destination given, the port name also serves as the destination.
            this.Destination = portName;
        }
        public CommomPort(string portName, string destination, PortType portType)
        {
            this.Name = portName;
            this.Type = portType;
            Destination = destination;
        }

        public virtual string Destination { get; }
        public string Name { get; }
        public PortType Type { get; }

        /// <summary>
        /// Only the name is returned, so the type and destination don't show when a port is printed
        /// as text.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    public class ETCPort : CommomPort, IPort
    {
        public ETCPort(string portName)
            : base(portName, PortType.ETC)
        {

        }
    }
    public class NetworkPort : CommomPort, IPort
    {
        public NetworkPort(string portName, string destination, NetworkPortDestinationType type)
            : base(portName, destination, PortType.NET)
        {
            this.NetworkPortDestinationType = type;
        }

        public NetworkPortDestinationType NetworkPortDestinationType { get; }
    }

    public class PortGetter
    {
        public static IPort Get(string portName)
        {
            // WSD is checked before TCP/IP, so a port known to both resolves to the WSD address
            // with an IPAddress destination type. The final ETCPort means this method never
            // returns null.
            return WSDPortGetter.Get(portName) ?? NetworkPortGetter.Get(portName) ?? USBPortGetter.Get(portName) ?? new ETCPort(portName);
        }
    }

    public class NetworkPortGetter
    {
        private const string RegistryBaseKey = @"HKEY_LOCAL_MACHINE\System\CurrentControlSet\control\Print\Monitors\Standard TCP/IP Port\Ports\";
        private const string RegistryValueNameIPaddress = "IPAddress";
        private const string RegistryValueNameHostName = "HostName";

        /// <summary>
        /// HostName is preferred over IPAddress. Either one, when it is non-empty, gives a
        /// NetworkPort whose destination type is NodeName.
        /// </summary>
        static public IPort Get(string portName)
        {
            return GetFromRegistry(portName, RegistryValueNameHostName)
               ?? GetFromRegistry(portName, RegistryValueNameIPaddress)
                ?? null;
        }

 

        static IPort GetFromRegistry(string portName, string entryName)
        {
            try
            {
                if (portName == null)
                {
                    return null;
                }
                // The "as string" cast turns a registry value of any other type into null, which
                // is then treated like a missing value.
                var ipAddress = Microsoft.Win32.Registry.GetValue(RegistryBaseKey + portName, entryName, null) as string;
                return !string.IsNullOrEmpty(ipAddress) ? new NetworkPort(portName, ipAddress, NetworkPortDestinationType.NodeName) : null;
            }
            catch
            {
                return null;
            }
        }
    }

    public class WSDPortGetter
    {
        private const string RegistryBaseKey = @"HKEY_LOCAL_MACHINE\System\ControlSet001\Enum\SWD\PRINTENUM\";
        private const string RegistryValueNameContainerID = "ContainerID";

        /// <summary>
        /// Finds the ContainerID stored under the PRINTENUM key named after the port, then looks
        /// for a WSD provider entry with the same ContainerID and the Service "WSDPrintDevice". The
        /// first such entry supplies the address.
        /// </summary>
        static public IPort Get(string portName)
        {
            try
            {
                var containerID = GetContaierID(portName);
                if (containerID == null)
                {
                    return null;
                }

                var wsdEntry = WSDPortResigtryInformationEnumrator.Enum()
                     .Where(info => info.ContainerID == containerID).Where(info => info.Service == "WSDPrintDevice")
                     .FirstOrDefault();

                // If no entry matches, or the matching entry has no address string, the result is
                // null and the next getter is tried. Any exception along the way, including one
                // raised while filtering a null enumeration, is also caught and ends in null.
                return !string.IsNullOrEmpty(wsdEntry?.IPAddressString) ? new NetworkPort(portName, wsdEntry.IPAddressString, NetworkPortDestinationType.IPAddress) : null;
            }
            catch
            {
                return null;
            }
        }

        static string GetContaierID(string portName)
        {
            return Microsoft.Win32.Registry.GetValue(RegistryBaseKey + portName, RegistryValueNameContainerID, null) as string;
        }
    }

    public class USBPortGetter
    {
        static public IPort Get(string portName)
        {
            if (portName == null)
            {
                return null;
            }

            // The pattern may match anywhere in the name, but the length check forces the whole
            // name to be USB followed by three digits. For example, "USB001" passes, while
            // "USB0012" matches the pattern, has 7 characters and is rejected. The match is
            // case-sensitive, so "usb001" fails.
            return Regex.IsMatch(portName, "USB\\d{3}") && portName.Count() == 6 ? new USBPort(portName) : null;
        }
    }

    public class USBPort : CommomPort, IPort
    {
        public USBPort(string portName)
            : base(portName, PortType.USB)
        {

        }
    }

}
