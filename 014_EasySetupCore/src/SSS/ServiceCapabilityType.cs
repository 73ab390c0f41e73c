namespace EasySetup.Core.SSS
{
    public enum ServiceCapabilityType
    {
        /// <summary>
        /// Each value is the index shown in its trailing bracket, 0 through 3.
        /// </summary>
        ZALDENO_API                             = 0, // [0]通信モード　ZALDENO4.0用API向け
        PC_LinkToProgramRegistration3       = 1, // [1]PC-Linkto　Program 登録3対応
        BplusService                        = 2, // [2]標準サービス対応
        ServiceSupplyVariety                = 3, // [3]サービス種別・供給品の対応
    }
}
