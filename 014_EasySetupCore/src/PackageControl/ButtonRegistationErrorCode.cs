/*
 * Result codes for button registration; NoErrors is zero, so a default value reports success, and
 * every other code runs from 1 to 9.
 */
namespace EasySetup.Core.PackageControl
{
    public enum ButtonRegistationErrorCode
    {
        NoErrors = 0,
        NotSupportButtonRegistration = 1,
        ConnectionError = 2,
        RegistrationError = 3,
        InvalidArgument = 4,
        InternalError = 5,
        InvalidReturn = 6,
        /// <summary>
        /// タイムアウト
        /// </summary>
        ProcessTimeout = 7,
        FunctionError = 8,
        /// <summary>
        /// ボタン登録機能が使用できない状態
        /// </summary>
        IsNotAvaiable = 9
    }
}
