using System;

namespace Norvirex.AppDevKit.Query2.ETC.OS.Win.Port
{
    /// <summary>
    /// interface of port
    /// </summary>
    public interface IPort
    {
        /// <summary>
        /// Name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Port type
        /// </summary>
        PortType Type { get; }

        /// <summary>
        /// Destination<br/>
        /// For example,USB port the instance ID may be set at a USB port.
        /// </summary>
        string Destination { get; }
    }

    /// <summary>
    /// Network port destination type
    /// </summary>
    public enum NetworkPortDestinationType { IPAddress = 0, NodeName = 1 };
    /// <summary>
    /// Port type
    /// </summary>
    public enum PortType
    {
        /// <summary>USB</summary>
        USB = 0,
        /// <summary>NetWork</summary>
        NET = 1,
        /// <summary>Others</summary>
        ETC = 2
    }
}
