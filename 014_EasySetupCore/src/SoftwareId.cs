/*
 * Software identifiers 1 to 7, where the tools come in standard and Odm variants; 0 is Undefined.
 */
namespace EasySetup.Core
{
    public enum SoftwareID
    {
        Undefined = 0,

        FullPackageV1 = 1,
        FullPackageV2 = 2,
        iPrintAndScan = 3,
        FirmwareUpdateTool = 4,
        FirmwareUpdateToolOdm = 5,
        WlanWizard = 6,
        WlanWizardOdm = 7
    }
}
