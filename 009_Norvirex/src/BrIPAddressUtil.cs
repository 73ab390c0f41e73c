/*
 * Finds the IPv4 directed-broadcast address for an address held by one of this machine's
 * interfaces, by OR-ing it with the inverted subnet mask of the matching unicast entry. Loopback
 * and tunnel interfaces are skipped. The first entry whose address text equals the target decides
 * the result. The method returns null when no entry matches or when anything throws, and writes a
 * trace line on entry, on each exit and on exception.
 */
using System;
using System.Net.NetworkInformation;
using System.Linq;
using Norvirex.Common.Util;
using Norvirex.IO;

static public class BrIPAddressUtil
{
    public static BrIPAddress GetDirectedBroadcast(this BrIPAddress targetIPAddress)
    {
        RENTANIXLogger.Write(RENTANIXLogger.LogLevel.MethodTrace, RENTANIXLogger.LogEvent.None,
            $"In BrIPAddress.DirectBroadcast {targetIPAddress} ");

        try
        {
            foreach (NetworkInterface device in NetworkInterface.GetAllNetworkInterfaces().Where(i =>
                         i.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                         i.NetworkInterfaceType != NetworkInterfaceType.Tunnel))
            {
                foreach (UnicastIPAddressInformation ipForInterface in device.GetIPProperties().UnicastAddresses)

                {
                    // Matching compares string forms exactly, so the target must be written the
                    // way the interface reports it.
                    if (targetIPAddress.ToString() != ipForInterface.Address.ToString())
                    {
                        continue;
                    }

                    // Splitting on dots and indexing four parts assumes a dotted IPv4 address and
                    // mask.
                    string[] addressAsString = targetIPAddress.ToString().Split('.');
                    byte[] result = new byte[4];

                    string[] maskAsString = ipForInterface.IPv4Mask.ToString().Split('.');
                    for (int i = 0; i < 4; i++)
                    {
                        result[i] = (byte)(byte.Parse(addressAsString[i]) | ~byte.Parse(maskAsString[i]));
                    }

                    var resultAddress = result[0].ToString() + "." + result[1].ToString() + "." +
                                        result[2].ToString() + "." + result[3].ToString();
                    RENTANIXLogger.Write(RENTANIXLogger.LogLevel.MethodTrace, RENTANIXLogger.LogEvent.None,
                        $"Out BrIPAddress.DirectBroadcast {ipForInterface.ToString()} - {resultAddress}");
                    // The octets are rebuilt as dotted text and parsed back, so the caller gets a
                    // normal BrIPAddress instance.
                    return BrIPAddress.Parse(resultAddress);
                }
            }
        }
        catch (Exception ex)
        {
            RENTANIXLogger.Write(RENTANIXLogger.LogLevel.MethodTrace, RENTANIXLogger.LogEvent.None,
                $"Exception In BrIPAddress.DirectBroadcast {ex.ToString()} - {targetIPAddress}");
            return null;
        }

        RENTANIXLogger.Write(RENTANIXLogger.LogLevel.MethodTrace, RENTANIXLogger.LogEvent.None,
            $"Out BrIPAddress.DirectBroadcast with null");
        return null;
    }
}
