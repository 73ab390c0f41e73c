namespace EasySetup.Core.Log
{
    /// <summary>
    /// Collects the setup flow as a 12-character digit string. Nothing in this class replaces the
    /// instance, so values persist across WriteSetupLog calls.
    /// </summary>
    public class SetupLogInformation
    {
        private static SetupLogInformation instance;
        private const char setupLogVersion = '1';

        /// <summary>
        /// Default Language Change
        /// </summary>
        public char IsChangedDefaultLang { get; set; } = '0';
        /// <summary>
        /// Select Model Time Measurement
        /// </summary>
        public int SelectModelTime { get; set; }
        /// <summary>
        /// V 1.0 Models
        /// </summary>
        public char IsV1Model { get; set; } = '0';
        /// <summary>
        /// WLAN Wizard Download condition
        /// </summary>
        public char IsDownloadedWlanWizard { get; set; } = '0';
        /// <summary>
        /// Device Detection Class
        /// </summary>
        public char IsSuccessDeviceDetect { get; set; } = '0';
        /// <summary>
        /// Device recognition interface
        /// </summary>
        public DeviceInterface SelectedInterface { get; set; }
        /// <summary>
        /// Support for Operationally Target Models
        /// </summary>
        public char IsServiceTargetModel { get; set; } = '0';
        /// <summary>
        /// Targeted support devices for operational use
        /// </summary>
        public char IsServiceTargetDevice { get; set; } = '0';

        public static SetupLogInformation Instance
        {
            get
            {
                return instance ?? (instance = new SetupLogInformation());
            }
        }

        /// <summary>
        /// Member values are character indices in the setup string, and the member count (12) is
        /// its length. Positions 1–3 stay '-'.
        /// </summary>
        public enum SetupLogDataType
        {
            ServiceLogVersion = 0, // 1.Version of Log sent to BI
            ReservedValue1 = 1, // 2.Reserved value. When there is no batch process, use "-".
            ReservedValue2 = 2, // 3.Reserved value. When there is no batch process, use "-".
            ReservedValue3 = 3, // 4.Reserved value. When there is no batch process, use "-".
            IsChangedDefaultLang = 4, // 5.Default Language Change
            SelectModelTime = 5, // 6.Select Model Time Measurement
            IsV1Model = 6, // 7.V 1.0 Models
            IsDownloadedWlanWizard = 7, // 8.Downloaded WLAN Wozard
            IsSuccessDeviceDetect = 8, // 9.Device Detection
            SelectedInterface = 9, // 10.Selected Interface
            IsServiceTargetModel = 10, // 11.Support for Operationally Target Models
            IsServiceTargetDevice = 11, // 12.Targeted support devices for operational use
        }

        /// <summary>
        /// Setup interface type
        /// </summary>
        public enum DeviceInterface
        {
            /// <summary>
            /// Written as its numeric value, so Undefined gives '0' when no interface was chosen.
            /// </summary>
            Undefined = 0,
            USB = 1,
            WiredLan = 2,
            WirelessLan = 3
        }

        private SetupLogInformation()
        {
        }

        public async System.Threading.Tasks.Task WriteSetupLog(string exitView, string modelName = null, string deviceName = null)
        {
            await UserLog.WriteSetupLog(this.CreateSetupLog(), exitView, modelName, deviceName);
        }

        private string CreateSetupLog()
        {
            System.Text.StringBuilder log = new System.Text.StringBuilder();
            foreach (SetupLogDataType dataType in System.Enum.GetValues(typeof(SetupLogDataType)))
            {
                log.Append("-");
            }
            // 1.Log Version of BI to be sent to Cloud in firm update
            log[0] = '1';
            // 2.Reserved value. When there is a batch process, designate "-".
            // 3.Reserved value. When there is a batch process, designate "-".
            // 4.Reserved value. When there is a batch process, designate "-".
            // 5.Default Language Change
            log[4] = this.IsChangedDefaultLang;
            // 6.Select Model Time Measurement
            log[5] = this.CreateSelectModelTimeLog(this.SelectModelTime);
            // 7.V 1.0 Models
            log[6] = this.IsV1Model;
            // 8.WLAN Wizard Download condition
            log[7] = this.IsDownloadedWlanWizard;
            // 9.Device Detection Class
            log[8] = this.IsSuccessDeviceDetect;
            // 10.Device Recognition Interface
            log[9] = UserLog.ConvertIntToChar((int)this.SelectedInterface);
            // 11.Support for Operationally Target Models
            log[10] = this.IsServiceTargetModel;
            // 12.Targeted support devices for operational use
            log[11] = this.IsServiceTargetDevice;
            // With all defaults this returns "1---00000000".
            return log.ToString();
        }

        public void SetIsChangeDefaultLangLog(bool isChanged)
        {
            // Writes '2' rather than '0' so an explicit false can be told apart from a value that
            // was never set.
            this.IsChangedDefaultLang = isChanged == true ? '1' : '2';
        }

        public void SetIsV1ModelLog(bool isV1Model)
        {
            this.IsV1Model = isV1Model == true ? '1' : '2';
        }

        public void SetIsDownloadedWlanWizardLog(bool isDownloaded)
        {
            this.IsDownloadedWlanWizard = isDownloaded == true ? '1' : '2';
        }

        public void SetIsSuccessDeviceDetectLog(bool isSuccess)
        {
            this.IsSuccessDeviceDetect = isSuccess == true ? '1' : '2';
        }

        public void SetIsServiceTargetModelLog(bool isTarget)
        {
            this.IsServiceTargetModel = isTarget == true ? '1' : '2';
        }

        public void SetIsServiceTargetDeviceLog(bool isTarget)
        {
            this.IsServiceTargetDevice = isTarget == true ? '1' : '2';
        }

        /// <summary>
        /// No.5Create Select Model Time Measurement
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private char CreateSelectModelTimeLog(int time)
        {
            // Zero or a negative value means not measured and reports '0'. Buckets: 1–30 gives
            // '1', 31–60 '2', 61–180 '3', over 180 '4'. The unit is whatever the caller stores in
            // SelectModelTime.
            if (time <= 0)
            {
                return '0';
            }
            if (0 <= time && time <= 30)
            {
                return '1';
            }
            else if (31 <= time && time <= 60)
            {
                return '2';
            }
            else if (61 <= time && time <= 180)
            {
                return '3';
            }
            else
            {
                return '4';
            }
        }
    }
}
