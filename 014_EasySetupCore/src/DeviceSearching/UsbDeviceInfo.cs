/*
 * Builds the model name, vendor ID, product ID and serial number of a USB-connected device from
 * Windows device instance ID strings. The abstract base parses a root ID of the form
 * USB\VID_xxxx&PID_yyyy\serial. PrinterUsbDeviceInfo then takes the model from a USBPRINT instance
 * ID, and ScannerUsbDeviceInfo takes it from a device description, both after running the base
 * parser. AvaiableDevice is true only when the model name, vendor ID and product ID were all
 * filled in.
 */
using System;
using System.Linq;

namespace EasySetup.Core.DeviceSearching
{
    /// <summary>
    /// USBデバイス情報（USB機器として接続された情報）の基本クラス
    /// </summary>
    public abstract class UsbDeviceInfo
    {
        /// <summary>
        /// 有効なデバイスの場合はtrue
        /// </summary>
        public bool AvaiableDevice
        {
            get
            {
                // The serial number takes no part in this check.
                return !string.IsNullOrEmpty(ModelName) && VendorID != 0 && ProductID != 0;
            }
        }

        /// <summary>
        /// モデル名
        /// </summary>
        public string ModelName { get; protected set; } = null;

        /// <summary>
        /// ベンダID
        /// </summary>
        public int VendorID { get; protected set; } = 0;

        /// <summary>
        /// プロダクトID
        /// </summary>
        public int ProductID { get; protected set; } = 0;

        /// <summary>
        /// シリアルナンバー
        /// </summary>
        public string SerialNumber { get; protected set; }

        /// <summary>
        /// USB機器情報を作成
        /// </summary>
        /// <param name="devInstIDStr">デバイスインスタンスID</param>
        protected void ParseRootDeviceInstanceIDString(string devInstIDStr)
        {
            try
            {
                // Example: "USB\VID_1234&PID_5678\SN1" splits into "USB", "VID_1234&PID_5678" and
                // "SN1". A string with fewer than three parts, or with another first part, leaves
                // every field at its default.
                var dataItemList = devInstIDStr.Split('\\');
                if (dataItemList.Count() < 3)
                    return;
                if (!string.Equals(dataItemList[0], USB_PREFIX, StringComparison.OrdinalIgnoreCase))
                    return;

                // シリアル番号
                SerialNumber = dataItemList[2];

                // The middle part splits on '&'. The hex digits after each prefix are read in base
                // 16, so "VID_1234" gives 0x1234 = 4660 and "PID_5678" gives 0x5678 = 22136.
                dataItemList = dataItemList[1].Split('&');
                // ベンダID
                var vendorIDStr = dataItemList.FirstOrDefault(e => e.StartsWith(VENDOR_ID_PREFIX, StringComparison.OrdinalIgnoreCase));
                // With no VID_ item, vendorIDStr is null and Substring throws. The catch then
                // resets the fields, so the device reads as unavailable. Non-hex digits throw the
                // same way.
                VendorID = Convert.ToInt32(vendorIDStr.Substring(VENDOR_ID_PREFIX.Length), 16);
                // プロダクトID
                var productIDStr = dataItemList.FirstOrDefault(e => e.StartsWith(PRODUCT_ID_PREFIX, StringComparison.OrdinalIgnoreCase));
                ProductID = Convert.ToInt32(productIDStr.Substring(PRODUCT_ID_PREFIX.Length), 16);
            }
            catch
            {
                // A parse failure clears the vendor ID, product ID and serial together, even if
                // some were already set; ModelName is not touched here.
                VendorID = 0;
                ProductID = 0;
                SerialNumber = null;
            }
        }

        /// <summary>
        /// 会社名
        /// </summary>
        public static readonly string COMPANY_NAME = "Rendatix";
        /// <summary>
        /// USBプレフィックス
        /// </summary>
        private const string USB_PREFIX = "USB";
        /// <summary>
        /// ベンダーID プレフィックス
        /// </summary>
        private const string VENDOR_ID_PREFIX = "VID_";
        /// <summary>
        /// プロダクトID プレフィックス
        /// </summary>
        private const string PRODUCT_ID_PREFIX = "PID_";
    }

    /// <summary>
    /// USBプリンタデバイスの情報を取得するクラス
    /// </summary>
    public class PrinterUsbDeviceInfo : UsbDeviceInfo
    {
        /// <summary>
        /// プリンタデバイス情報を生成
        /// </summary>
        /// <param name="rootDevInstIDStr">親デバイスのインスタンスID</param>
        /// <param name="printerDevInstIDStr">プリンタデバイスのインスタンスID</param>
        public PrinterUsbDeviceInfo(string rootDevInstIDStr, string printerDevInstIDStr)
        {
            // 親デバイスのインスタンスからシリアル番号、ベンダーID、プロダクトIDを取得
            ParseRootDeviceInstanceIDString(rootDevInstIDStr);

            // プリンタデバイスのインスタンスからモデル名を取得
            ParsePrinterDeviceInstanceIDString(printerDevInstIDStr);
        }

        /// <summary>
        /// プリンタデバイス情報を作成
        /// </summary>
        /// <param name="devInstIDStr">デバイスインスタンスID</param>
        private void ParsePrinterDeviceInstanceIDString(string devInstIDStr)
        {
            try
            {
                // Example: a second part made of COMPANY_NAME followed by "AB-10_series" is cut to
                // "AB-10_series", its suffix becomes " series", and ModelName ends as COMPANY_NAME
                // + " AB-10 series". A null ID throws on Split and lands in the catch.
                var dataItemList = devInstIDStr.Split('\\');
                if (dataItemList.Count() < 2)
                    return;
                if (!string.Equals(dataItemList[0], USBPRINT_PREFIX, StringComparison.OrdinalIgnoreCase))
                    return;

                // 自社製品の場合は型番を取得
                if (dataItemList[1].StartsWith(COMPANY_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    // 会社名を除く型番文字列を取得
                    var modelName = dataItemList[1].Substring(COMPANY_NAME.Length).Trim();

                    // 複合機の場合は複合機であることを明示する
                    if (modelName.EndsWith(SERIES_POSTFIX_UNDERBAR, StringComparison.OrdinalIgnoreCase))
                    {
                        modelName = modelName.Substring(0, modelName.Length - SERIES_POSTFIX_UNDERBAR.Length) + SERIES_POSTFIX_SPACE;
                    }

                    // An ID holding only the company name leaves an empty model, and ModelName
                    // stays null.
                    if (!string.IsNullOrEmpty(modelName))
                    {
                        // 会社名を付与
                        ModelName = COMPANY_NAME + " " + modelName;
                    }
                }
            }
            catch
            {
                ModelName = null;
            }
        }
        private const string USBPRINT_PREFIX = "USBPRINT";
        private const string SERIES_POSTFIX_UNDERBAR = "_series";
        private const string SERIES_POSTFIX_SPACE = " series";
    }

    /// <summary>
    /// USBスキャナデバイスの情報を取得するクラス
    /// </summary>
    public class ScannerUsbDeviceInfo : UsbDeviceInfo
    {
        /// <summary>
        /// スキャナデバイス情報を生成
        /// </summary>
        /// <param name="rootDevInstIDStr">親デバイスのインスタンスID</param>
        /// <param name="scannerDevDeviceDesc">スキャナデバイスのデバイス記述</param>
        public ScannerUsbDeviceInfo(string rootDevInstIDStr, string scannerDevDeviceDesc)
        {
            // 親デバイスのインスタンスからシリアル番号、ベンダーID、プロダクトIDを取得
            ParseRootDeviceInstanceIDString(rootDevInstIDStr);

            // スキャナデバイス記述からモデル名を取得
            if (scannerDevDeviceDesc.StartsWith(COMPANY_NAME, StringComparison.OrdinalIgnoreCase))
            {
                // A description that already starts with COMPANY_NAME is kept as is, so the name
                // is not doubled; any other description gets the prefix. StartsWith is called
                // directly on scannerDevDeviceDesc, so it must not be null.
                ModelName = scannerDevDeviceDesc;
            }
            else
            {
                ModelName = COMPANY_NAME + " " + scannerDevDeviceDesc;
            }
        }
    }
}
