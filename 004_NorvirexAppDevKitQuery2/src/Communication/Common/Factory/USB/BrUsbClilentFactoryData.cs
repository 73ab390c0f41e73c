/*
 * Carries the parameters for creating a USB client in one of two forms, chosen by constructor: a
 * Windows printer name, or a vendor name, product name and GUID for WinUSB. Type records which
 * form was used. Members of the other form stay null or Guid.Empty. Low priority defaults to true.
 */
using System;

namespace Norvirex.AppDevKit.Query2.Communication.Common.Factory.USB;

public class BrUsbClilentFactoryData
{
    public string PrinterName { get; }

    public string VenderName { get; }

    public string ProductName { get; }

    public Guid Guid { get; }

    public bool IsLowPriority { get; }

    public UsbClilentFactoryDataType Type { get; }

    /// <summary>
    /// Printer-name form: VenderName and ProductName stay null and Guid stays Guid.Empty.
    /// </summary>
    public BrUsbClilentFactoryData(string printerName, bool isLowPriority = true)
    {
        PrinterName = printerName;
        IsLowPriority = isLowPriority;
        Type = UsbClilentFactoryDataType.Windows_PrinterName;
    }

    /// <summary>
    /// WinUSB form: PrinterName stays null.
    /// </summary>
    public BrUsbClilentFactoryData(string venderName, string productName, Guid guid, bool isLowPriority = true)
    {
        VenderName = venderName;
        ProductName = productName;
        Guid = guid;
        IsLowPriority = isLowPriority;
        Type = UsbClilentFactoryDataType.Windows_WinUSB;
    }
}
