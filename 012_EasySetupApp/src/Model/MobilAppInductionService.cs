/*
 * Builds a small QR code image for a mobile app link, with the device name filled into a link
 * template taken from the application settings. If no template is configured, or if formatting or
 * encoding throws, the caller gets null instead of an image.
 */
using EasySetup.Core;
using System;
using ZXing;
using ZXing.Presentation;

namespace EasySetup.App.Model
{
    public class MobilAppInductionService
    {
        public static System.Windows.Media.ImageSource GetQRCodeImage(string deviceName)
        {
            // If either the web URL information or its link value is null or empty, the code skips
            // to the final return null.
            string mobileAppLinkURL = ApplicationService.Instance.Settings.WebUrlInformation?.MobileAppLinkURL;
            if (!string.IsNullOrEmpty(mobileAppLinkURL))
            {
                try
                {
                    // Escaping stops spaces and reserved characters from breaking the URL. For
                    // example, "Printer A" becomes "Printer%20A" and fills the template's {0}
                    // placeholder.
                    string encodedDeviceName = Uri.EscapeDataString(deviceName);
                    string mobileAppLink = string.Format(mobileAppLinkURL, encodedDeviceName);

                    var writer = new ZXing.Presentation.BarcodeWriter()
                    {
                        Format = BarcodeFormat.QR_CODE,
                        Options = new ZXing.QrCode.QrCodeEncodingOptions
                        {
                            ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.L,
                            Width = 104,
                            Height = 104
                        }
                    };

                    return writer.Write(mobileAppLink);
                }
                catch
                {
                }
            }
            return null;
        }

    }
}
