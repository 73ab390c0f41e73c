namespace EasySetup.Core.Log
{
    /// <summary>
    /// Collects one online-service setup session as two fixed-length digit strings plus an event
    /// ID, written once through WriteServiceLog. Every field starts at its zero value (NoEvent,
    /// NoOpportunity, false, time 0), and a field that is never set is reported as '0'.
    /// </summary>
    public class ServiceSetupLogInformation
    {
        /// <summary>
        /// Shared per session. WriteServiceLog replaces it, so callers should re-read Instance
        /// rather than keep a reference across sessions.
        /// </summary>
        private static ServiceSetupLogInformation instance;
        private const char serviceLogVersion = '1';
        /// <summary>
        /// One GUID per instance. Service and error logs written from the same instance share it,
        /// so they can be matched to each other.
        /// </summary>
        private string eventID;

        public static ServiceSetupLogInformation Instance
        {
            get
            {
                // Created lazily on first access and again after each reset in WriteServiceLog.
                return instance ?? (instance = new ServiceSetupLogInformation());
            }
        }

        /// <summary>
        /// Benefit Page Display Classification
        /// </summary>
        public DisplayType BenefitPageDisplay { get; set; }
        /// <summary>
        /// Benefit Page Result Classification
        /// </summary>
        public ResultType BenefitPageResult { get; set; }
        /// <summary>
        /// Benefit Page Display Time Measurement
        /// </summary>
        public ServiceSetupLogWatch BenefitPageDisplayTime { get; set; }

        /// <summary>
        /// Firm Update Display Classification
        /// </summary>
        public DisplayType FirmUpdateDisplay { get; set; }
        /// <summary>
        /// Firm Update Result Classification
        /// </summary>
        public ResultType FirmUpdateResult { get; set; }
        /// <summary>
        /// Firm Update Time Measurement
        /// </summary>
        public ServiceSetupLogWatch FirmUpdateTime { get; set; }

        /// <summary>
        /// ZALDENO-ID Login Display Classification
        /// </summary>
        public DisplayType ZaldenoLoginDisplay { get; set; }
        /// <summary>
        /// ZALDENO-ID Login Result Classification
        /// </summary>
        public ResultType ZaldenoLoginResult { get; set; }
        /// <summary>
        ///  ZALDENO-ID Login Time Measurement
        /// </summary>
        public ServiceSetupLogWatch ZaldenoLoginTime { get; set; }

        /// <summary>
        /// BOC Approval Display Classification
        /// </summary>
        public DisplayType BocApprovalDisplay { get; set; }
        /// <summary>
        /// BOC Approval Result Classification
        /// </summary>
        public ResultType BocApprovalResult { get; set; }
        /// <summary>
        /// BOC Approval Time Measurement
        /// </summary>
        public ServiceSetupLogWatch BocApprovalTime { get; set; }

        /// <summary>
        /// BOC Registration Display Classification
        /// </summary>
        public DisplayType BocRegistrationDisplay { get; set; }
        /// <summary>
        /// BOC Registration Result Classification
        /// </summary>
        public ResultType BocRegistrationResult { get; set; }
        /// <summary>
        /// BOC Registration Time Measurement
        /// </summary>
        public ServiceSetupLogWatch BocRegistrationTime { get; set; }

        /// <summary>
        /// By default, set it to false. Set it to true only when the setup is complete.
        /// </summary>
        public bool SetupCompleted { get; set; }

        /// <summary>
        /// Learn More link opening execution status
        /// </summary>
        public EventPattern OpenLearnMoreLink { get; set; }
        /// <summary>
        /// Manually open the login page
        /// </summary>
        public EventPattern ManualOpenLoginPage { get; set; }
        /// <summary>
        /// Status of execution error in BOC approval process
        /// </summary>
        public EventPattern HasErrorBocApproval { get; set; }
        /// <summary>
        /// BOC registration through the BOC link On/Off
        /// </summary>
        public EventPattern HasErrorBocLink { get; set; }
        /// <summary>
        /// Redirect Page display time
        /// </summary>
        public ServiceSetupLogWatch RedirectPageDisplayTime { get; set; }
        /// <summary>
        /// Manual open redirection page
        /// </summary>
        public EventPattern ManualOpenRedirectPage { get; set; }
        /// <summary>
        /// Benefit Page load time measurement
        /// </summary>
        public ServiceSetupLogWatch BenefitPageLoadingTime { get; set; }
        /// <summary>
        /// Pass/Fail display (only in the case where "Skip" was displayed)
        /// </summary>
        public ResultType BocApprovalSkipResult { get; set; }

        #region enumerations

        /// <summary>
        /// Written as a single digit by ConvertIntToChar, so every member value must stay within
        /// 0–9.
        /// </summary>
        public enum DisplayType
        {
            NoEvent = 0,
            Display = 1,
            Skip = 2,
            Retry = 3,
            CancelClose = 4,
            Others = 5
        }

        /// <summary>
        /// Written as a single digit, so member values must stay within 0–9.
        /// </summary>
        public enum ResultType
        {
            NoEvent = 0,
            Passed = 1,
            Failed = 2,
            Restart = 3,
            DoSetup = 4
        }

        /// <summary>
        /// Each member's value is its character index in the operation string, and the member count
        /// (20) sets the string length. A new member lengthens the string, and the indices written
        /// in CreateServiceOperationLog must match these values.
        /// </summary>
        public enum ServiceOperationLogDataType
        {
            ServiceLogVersion = 0, // 1 Log version of BI to be sent to Cloud in Firm Update
            ReservedValue1 = 1, // 2.reserved value. When there is a batch process, designate "-".
            ReservedValue2 = 2, // 3.reserved value. When there is a batch process, designate "-".
            ReservedValue3 = 3, // 4.reserved value. When there is a batch process, designate "-".
            BenefitPageDisplay = 4, // 5.Benefit Page Display Classification
            BenefitPageResult = 5, // 6.Benefit Page Result Classification
            BenefitPageDisplayTime = 6, // 7.Benefit Page Display Time Measurement
            FirmUpdateDisplay = 7, // 8.Firm Update Display Classification
            FirmUpdateResult = 8, // 9.Firm Update Result Classification
            FirmUpdateTime = 9, // 10.Firm Update Time Measurement
            ZaldenoLoginDisplay = 10, // 11.ZALDENO-ID Login Display Classification
            ZaldenoLoginResult = 11, // 12.ZALDENO-ID Login Result Classification
            ZaldenoLoginTime = 12, // 13.ZALDENO-ID Login Time Measurement
            BocApprovalDisplay = 13, // 14.BOC Approval Display Classification
            BocApprovalResult = 14, // 15.BOC Approval Result Classification
            BocApprovalTime = 15, // 16.BOC Approval Time Measurement
            BocRegistrationDisplay = 16, // 17.BOC Registration Display Classification
            BocRegistrationResult = 17, // 18.BOC Registration Result Classification
            BocRegistrationTime = 18, // 19.BOC Registration Time Measurement
            SetupCompleted = 19 // 20.Setup Completed Classification
        }

        /// <summary>
        /// Member values are character indices in the condition string, and the member count (8) is
        /// its length.
        /// </summary>
        public enum ServiceConditionLogDataType
        {
            OpenLearnMoreLink = 0, // 1.Learn More link opening execution status
            ManualOpenLoginPage = 1, // 2.Manually open the login page
            HasErrorBocApproval = 2, // 3.Status of execution error in BOC approval process
            HasErrorBocLink = 3, // 4.BOC registration through the BOC link On/Off
            RedirectPageDisplayTime = 4, // 5.Redirect Page display time
            ManualOpenRedirectPage = 5, // 6.Manual open redirection page
            BenefitPageLoadingTime = 6, // 7.Benefit Page load time measurement
            BocApprovalSkipResult = 7, // 8.Pass/Fail display (only in the case where "Skip" was displayed)
        }

        /// <summary>
        /// Written as a single digit, so member values must stay within 0–9.
        /// </summary>
        public enum EventPattern
        {
            NoOpportunity = 0,
            Occurred = 1,
            NotOccurred = 2
        }

        #endregion
        #region constructor

        /// <summary>
        /// Private, so instances come only from Instance and the reset after writing. Every watch
        /// is created here so the time-log methods never read a null watch.
        /// </summary>
        private ServiceSetupLogInformation()
        {
            this.eventID = System.Guid.NewGuid().ToString();
            this.BenefitPageDisplayTime = new ServiceSetupLogWatch();
            this.FirmUpdateTime = new ServiceSetupLogWatch();
            this.ZaldenoLoginTime = new ServiceSetupLogWatch();
            this.BocApprovalTime = new ServiceSetupLogWatch();
            this.BocRegistrationTime = new ServiceSetupLogWatch();
            this.RedirectPageDisplayTime = new ServiceSetupLogWatch();
            this.BenefitPageLoadingTime = new ServiceSetupLogWatch();
        }

        #endregion

        /// <summary>
        /// Builds both strings from the current state, writes them, then discards this instance.
        /// The reset runs only if the write completes; if it throws, the state and event ID are
        /// kept.
        /// </summary>
        public async System.Threading.Tasks.Task WriteServiceLog(DeviceSearching.FoundDeviceInfo deviceInfo)
        {
            await UserLog.WriteServiceSetupLog(this.CreateServiceOperationLog(), this.CreateServiceConditionLog(), this.eventID, deviceInfo);
            this.Crear();
        }

        /// <summary>
        /// Does not reset, so an error logged before WriteServiceLog carries the same event ID as
        /// that session's service log.
        /// </summary>
        public async System.Threading.Tasks.Task WriteErrorLog(string errorCode, DeviceSearching.FoundDeviceInfo deviceInfo)
        {
            await UserLog.WriteErrorCodeLog(errorCode, deviceInfo, this.eventID);
        }

        private string CreateServiceOperationLog()
        {
            System.Text.StringBuilder log = new System.Text.StringBuilder();
            // Pre-fills every position with '-'. Positions 1–3 are reserved and never overwritten,
            // so they stay '-'.
            foreach (ServiceOperationLogDataType dataType in System.Enum.GetValues(typeof(ServiceOperationLogDataType)))
            {
                log.Append("-");
            }
            // 1.Log Version of BI to be sent to Cloud in firm update
            log[0] = ServiceSetupLogInformation.serviceLogVersion;
            // 2.Reserved value. When there is a batch process, designate "-".
            // 3.Reserved value. When there is a batch process, designate "-".
            // 4.Reserved value. When there is a batch process, designate "-".
            // 5.Benefit Page Display Classification
            log[4] = UserLog.ConvertIntToChar((int)this.BenefitPageDisplay);
            // 6.Benefit Page Result Classification
            log[5] = UserLog.ConvertIntToChar((int)this.BenefitPageResult);
            // 7.Benefit Page Display Time Measure
            log[6] = this.CreateBenefitDisplayTimeLog();
            // 8.Firm Update Display Classification
            log[7] = UserLog.ConvertIntToChar((int)this.FirmUpdateDisplay);
            // 9.Firm Update Result Classification				
            log[8] = UserLog.ConvertIntToChar((int)this.FirmUpdateResult);
            // 10.Firm Update Time Measurement				
            log[9] = this.CreateFirmUpdateTimeLog();
            // 11.ZALDENO-ID Login display Classification
            log[10] = UserLog.ConvertIntToChar((int)this.ZaldenoLoginDisplay);
            // 12.ZALDENO-ID Login Result Classification
            log[11] = UserLog.ConvertIntToChar((int)this.ZaldenoLoginResult);
            // 13.ZALDENO-ID Login Time Measurement
            log[12] = this.CreateZaldenoLoginTimeLog();
            // 14. BOC Approval Display Rating
            log[13] = UserLog.ConvertIntToChar((int)this.BocApprovalDisplay);
            // 15. BOC Approval Result Rating
            log[14] = UserLog.ConvertIntToChar((int)this.BocApprovalResult);
            // 16. BOC Approval Time Measurement
            log[15] = this.CreateBocApprovalTimeLog();
            // 17. BOC Registration Display Rating
            log[16] = UserLog.ConvertIntToChar((int)this.BocRegistrationDisplay);
            // 18. BOC Registration Result Rating
            log[17] = UserLog.ConvertIntToChar((int)this.BocRegistrationResult);
            // 19. BOC Registration Time Measurement
            log[18] = this.CreateBocRegistrationTimeLog();
            // 20. Setup Completed Rating
            log[19] = this.SetupCompleted ? '1' : '0';
            // With all defaults this returns "1---0000000000000000": the version '1', three '-',
            // then sixteen '0'.
            return log.ToString();
        }

        private string CreateServiceConditionLog()
        {
            System.Text.StringBuilder log = new System.Text.StringBuilder();
            foreach (ServiceConditionLogDataType dataType in System.Enum.GetValues(typeof(ServiceConditionLogDataType)))
            {
                log.Append("-");
            }
            // 1.Learn More Link Execution
            log[0] = UserLog.ConvertIntToChar((int)this.OpenLearnMoreLink);
            // 2.Manually open the login page
            log[1] = UserLog.ConvertIntToChar((int)this.ManualOpenLoginPage);
            // 3.Execution Error in BOC Approval Process
            log[2] = UserLog.ConvertIntToChar((int)this.HasErrorBocApproval);
            // 4.BOC registration through BOC link
            log[3] = UserLog.ConvertIntToChar((int)this.HasErrorBocLink);
            // 5.Rrdirect Dage Display Time
            log[4] = this.CreateRedirectDisplayTimeLog();
            // 6.Manual Open Redirect Page
            log[5] = UserLog.ConvertIntToChar((int)this.ManualOpenRedirectPage);
            // 7.Benefit Page load time measurement
            log[6] = this.CreateBenefitPageLoadingTimeLog();
            // 8.Pass/Fail in BOC 2-option screen (only when "Register" was displayed) 
            log[7] = UserLog.ConvertIntToChar((int)this.BocApprovalSkipResult);
            // With all defaults this returns "00000000". The redirect time reads '0' because
            // BocRegistrationResult is NoEvent.
            return log.ToString();
        }

        /// <summary>
        /// Replaces the shared instance with a new one that has a fresh event ID, zeroed fields and
        /// new watches. This object itself is left unchanged.
        /// </summary>
        private void Crear()
        {
            instance = new ServiceSetupLogInformation();
        }

        # region Create Time log

        /// <summary>
        ///  Benefit Page Time Measure
        /// </summary>
        /// <returns></returns>
        private char CreateBenefitDisplayTimeLog()
        {
            // NoEvent or Skip reports '0' whatever was measured. Any other display type is
            // bucketed even if the watch never ran; Time is then 0 and the result is '1'.
            if (this.BenefitPageDisplay == DisplayType.NoEvent || this.BenefitPageDisplay == DisplayType.Skip)
            {
                return '0';
            }
            int t = this.BenefitPageDisplayTime.Time;
            // Buckets in whole seconds: 0–3 gives '1', 4–10 '2', 11–60 '3', over 60 '4'. For
            // example, 3.5 s rounds to 4 and gives '2'.
            if (t <= 3)
            {
                return '1';
            }
            else if (4 <= t && t <= 10)
            {
                return '2';
            }
            else if (11 <= t && t <= 60)
            {
                return '3';
            }
            else
            {
                return '4';
            }
        }

        /// <summary>
        /// Firm Update Time Measure
        /// </summary>
        /// <returns></returns>
        private char CreateFirmUpdateTimeLog()
        {
            // Always '0'. FirmUpdateDisplay and FirmUpdateTime do not affect this position.
            return '0';
        }

        /// <summary>
        /// Zaldeno Login Time Measurement
        /// </summary>
        /// <returns></returns>
        private char CreateZaldenoLoginTimeLog()
        {
            if (this.ZaldenoLoginDisplay == DisplayType.NoEvent || this.ZaldenoLoginDisplay == DisplayType.Skip)
            {
                return '0';
            }
            int t = this.ZaldenoLoginTime.Time;
            // Buckets: 0–30 s gives '1', 31–180 '2', 181–300 '3', over 300 '4'. For example, 200 s
            // gives '3'.
            if (t <= 30)
            {
                return '1';
            }
            else if (31 <= t && t <= 180)
            {
                return '2';
            }
            else if (181 <= t && t <= 300)
            {
                return '3';
            }
            else
            {
                return '4';
            }
        }

        /// <summary>
        /// Boc Approval Time Measurement
        /// </summary>
        /// <returns></returns>
        private char CreateBocApprovalTimeLog()
        {
            if (this.BocApprovalDisplay == DisplayType.NoEvent || this.BocApprovalDisplay == DisplayType.Skip)
            {
                return '0';
            }
            int t = this.BocApprovalTime.Time;
            // Buckets: 0–10 s gives '1', 11–60 '2', 61–180 '3', over 180 '4'.
            if (t <= 10)
            {
                return '1';
            }
            else if (11 <= t && t <= 60)
            {
                return '2';
            }
            else if (61 <= t && t <= 180)
            {
                return '3';
            }
            else
            {
                return '4';
            }
        }

        /// <summary>
        /// Boc Registration Time Measurement
        /// </summary>
        /// <returns></returns>
        private char CreateBocRegistrationTimeLog()
        {
            if (this.BocRegistrationDisplay == DisplayType.NoEvent || this.BocRegistrationDisplay == DisplayType.Skip)
            {
                return '0';
            }
            int t = this.BocRegistrationTime.Time;
            // Buckets: 0–5 s gives '1', 6–60 '2', 61–120 '3', over 120 '4'.
            if (t <= 5)
            {
                return '1';
            }
            else if (6 <= t && t <= 60)
            {
                return '2';
            }
            else if (61 <= t && t <= 120)
            {
                return '3';
            }
            else
            {
                return '4';
            }
        }

        /// <summary>
        /// Display time Measurement of Redirect Page
        /// </summary>
        /// <returns></returns>
        private char CreateRedirectDisplayTimeLog()
        {
            // Gated on the registration result, not on a display type. BocRegistrationSkipped sets
            // that result to Passed, so a skipped registration with an unmeasured redirect watch
            // still reports '1'.
            if (this.BocRegistrationResult != ResultType.Passed)
            {
                return '0';
            }
            int t = this.RedirectPageDisplayTime.Time;
            // Same buckets as the registration time: 0–5 s gives '1', 6–60 '2', 61–120 '3', over
            // 120 '4'.
            if (t <= 5)
            {
                return '1';
            }
            else if (6 <= t && t <= 60)
            {
                return '2';
            }
            else if (61 <= t && t <= 120)
            {
                return '3';
            }
            else
            {
                return '4';
            }
        }

        /// <summary>
        ///  Benefit Page load Time Measurement
        /// </summary>
        /// <returns></returns>
        private char CreateBenefitPageLoadingTimeLog()
        {
            // Gated on the benefit page display type, like the display time, so a skipped benefit
            // page reports '0' even if its loading was timed.
            if (this.BenefitPageDisplay == DisplayType.NoEvent || this.BenefitPageDisplay == DisplayType.Skip)
            {
                return '0';
            }
            int t = this.BenefitPageLoadingTime.Time;
            // Buckets: 0–2 s gives '1', 3–5 '2', 6–10 '3', over 10 '4'.
            if (t <= 2)
            {
                return '1';
            }
            else if (3 <= t && t <= 5)
            {
                return '2';
            }
            else if (6 <= t && t <= 10)
            {
                return '3';
            }
            else
            {
                return '4';
            }
        }

        #endregion

        /// <summary>
        /// Marks the login as skipped but passed; the login time position then reports '0'.
        /// </summary>
        public void ZaldenoLoginSkipped()
        {
            this.ZaldenoLoginDisplay = DisplayType.Skip;
            this.ZaldenoLoginResult = ResultType.Passed;
        }

        /// <summary>
        /// Skipping registration also skips approval, and both count as passed. Their time
        /// positions report '0', but the redirect time is still bucketed because the registration
        /// result is Passed.
        /// </summary>
        public void BocRegistrationSkipped()
        {
            this.BocApprovalDisplay = DisplayType.Skip;
            this.BocApprovalResult = ResultType.Passed;
            this.BocRegistrationDisplay = DisplayType.Skip;
            this.BocRegistrationResult = ResultType.Passed;
        }
    }
}
