/*
 * Supplies the connection settings for sending consent and for the transfer-permit check, from one
 * shared instance that is created on first use. Each getter chooses a test constant or a
 * production constant by reading IsTestSetting at the moment it is called, so a caller that
 * captured a value earlier keeps the old choice. LAMgmtService turns on test mode, and both it and
 * TransferPermitCheckerService read these values when they build requests.
 */
using EasySetup.Core.SettingInformation;
using System;

namespace EasySetup.Core.ConsentManagement
{
    public class ConsentManagementSettingService
    {
        private const string TEST_TRANSFER_PERMIT_CHECK_SERVER_URL = "https://dev-check-transfer.vendor.example/api/StagingCheckTransfer";
        private const string TEST_TRANSFER_PERMIT_CHECK_CODE = "YOUR_TEST_TRANSFER_PERMIT_CHECK_CODE";

        private const string TRANSFER_PERMIT_CHECK_SERVER_URL = "https://check-transfer.vendor.example/api/ActCheckTransfer";
        private const string TRANSFER_PERMIT_CHECK_SERVER_CODE = "YOUR_TRANSFER_PERMIT_CHECK_CODE";

        private const string TEST_GLOBALDEVICE_ENDPOINT = "global.azure-devices-provisioning.net";
        private const string TEST_ID = "test-pc-1";
        private const string TEST_IDSCOPE = "YOUR_TEST_ID_SCOPE";
        private const string TEST_PRIMARYKEY = "YOUR_TEST_PRIMARY_KEY";

        private const string GLOBALDEVICE_ENDPOINT = "global.azure-devices-provisioning.net";
        private const string IDSCOPE = "YOUR_ID_SCOPE";
        private const string PRIMARYKEY = "YOUR_PRIMARY_KEY";

        private const string APPLICATION_ID = "YOUR_APPLICATION_ID";

        /// <summary>
        /// Composite format strings with one {0} slot, which LAMgmtService fills with the consent
        /// resource ID for the language.
        /// </summary>
        private const string TEST_CONSENT_DOCUMENT_ID = "BILPE0001-001-00{0}";
        private const string CONSENT_DOCUMENT_ID = "BILPE0001-001-00{0}";

        static ConsentManagementSettingService instance;
        public static ConsentManagementSettingService Instance
        {
            get
            {
                // The instance is created on first access and reused after that, so a test-mode
                // switch made through one caller applies to every later reader in the process.
                instance = instance ?? new ConsentManagementSettingService();
                return instance;
            }
        }

        /// <summary>
        /// Only ever turns test mode on and always returns true; only the public IsTestSetting
        /// setter can turn it off again.
        /// </summary>
        public bool OverwriteTestSettings()
        {
            IsTestSetting = true;
            return true;
        }

        public bool IsTestSetting { get; set; }

        public string TransferPermitCheckerServerURL => IsTestSetting ? TEST_TRANSFER_PERMIT_CHECK_SERVER_URL : TRANSFER_PERMIT_CHECK_SERVER_URL;

        public string TransferPermitCheckerCode => IsTestSetting ? TEST_TRANSFER_PERMIT_CHECK_CODE : TRANSFER_PERMIT_CHECK_SERVER_CODE;

        public string ConsentDocumentID => IsTestSetting ? TEST_CONSENT_DOCUMENT_ID : CONSENT_DOCUMENT_ID;

        public string GlobalDeviceEndPoint => IsTestSetting ? TEST_GLOBALDEVICE_ENDPOINT : GLOBALDEVICE_ENDPOINT;

        /// <summary>
        /// Outside test mode the device ID is the local computer name, so it differs from machine
        /// to machine.
        /// </summary>
        public string ClientDeviceID => IsTestSetting ? TEST_ID : Environment.MachineName;

        public string IDScope => IsTestSetting ? TEST_IDSCOPE : IDSCOPE;

        public string PrimaryKey => IsTestSetting ? TEST_PRIMARYKEY : PRIMARYKEY;

        /// <summary>
        /// Unlike the other values, this one is not switched by IsTestSetting, and callers can
        /// replace it.
        /// </summary>
        public string ApplicationID { get; set; } = APPLICATION_ID;
    }
}
