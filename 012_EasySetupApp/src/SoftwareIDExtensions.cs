/*
 * Adds extension methods giving each SoftwareID a localized caption and description from the app's
 * resources. Variant IDs such as V1 and V2 or a tool and its Odm version share one text, and an
 * unlisted ID gives an empty string. The resource properties are read on each call, so results
 * follow the resource culture at call time.
 */
using EasySetup.Core;

namespace EasySetup.App
{
    /// <summary>
    /// The caption and description of each software, from the resources.
    /// </summary>
    public static class SoftwareIDExtensions
    {
        public static string GetDisplayName(this SoftwareID id)
        {
            // FullPackageV1 and V2, each tool and its Odm variant share one caption.
            switch (id)
            {
                case SoftwareID.FullPackageV1:
                case SoftwareID.FullPackageV2:
                    return Properties.Resources.FULL_PACKAGE_FUNCTION;
                case SoftwareID.iPrintAndScan:
                    return Properties.Resources.IPRINT_AND_SCAN_FUNCTION;
                case SoftwareID.FirmwareUpdateTool:
                case SoftwareID.FirmwareUpdateToolOdm:
                    return Properties.Resources.FIRM_UPDATE_TOOL_FUNCTION;
                case SoftwareID.WlanWizard:
                case SoftwareID.WlanWizardOdm:
                    return Properties.Resources.WIRELESS_WIZARD_FUNCTION;
                // Unlisted IDs return empty text rather than throwing, so callers can show
                // nothing.
                default:
                    return string.Empty;
            }
        }

        public static string GetDescription(this SoftwareID id)
        {
            switch (id)
            {
                case SoftwareID.FullPackageV1:
                case SoftwareID.FullPackageV2:
                    return Properties.Resources.FULL_PACKAGE_DESCRIPTION_MESSAGE;
                case SoftwareID.iPrintAndScan:
                    return Properties.Resources.IPRINT_AND_SCAN_DESCRIPTION_MESSAGE;
                case SoftwareID.FirmwareUpdateTool:
                case SoftwareID.FirmwareUpdateToolOdm:
                    return Properties.Resources.FIRM_UPDATE_TOOL_DESCRIPTION_MESSAGE;
                case SoftwareID.WlanWizard:
                case SoftwareID.WlanWizardOdm:
                    // The wireless wizard's description uses a guidance message rather than a
                    // description key.
                    return Properties.Resources.WIRELESS_WIZARD_GUIDANCE_MESSAGE;
                default:
                    return string.Empty;
            }
        }
    }
}
