/*
 * Defines the state, error and status values for the account link and login flows, plus the result
 * object that ZaldenoSetupService passes to its LinkBocZaldeno callback.
 */
using System;

namespace EasySetup.Core.ZALDENO
{
    /// <summary>
    /// Members have no explicit values, so None is 0, the default;
    /// ZaldenoSetupService.FindErrorFromCode produces these from device error codes.
    /// </summary>
    public enum LinkBocZaldenoError
    {
        None,

        FailedPasswordAuthorization,

        AuthorizationError_DeviceBusy,
        AuthorizationError_Refuse,
        AuthorizationError_Others,

        BocRegistError_Proxy,
        BocRegistError_DNS,
        BocRegistError_Clock,
        BocRegistError_Others,

        LinkError_AlreadyLinked,

        GenericError_ServerConnection,
        GenericError_DeviceConnection,
        GenericError_Others,
        PC_NetoworkError
    }

    /// <summary>
    /// Failed states 6 to 9 pair with progress states 1 to 4, each failure value being its stage
    /// plus five; Finishing has no failed state.
    /// </summary>
    public enum LinkBocZaldenoState
    {
        Undefined = 0,
        PasswordConfirming = 1,
        UserConfirming = 2,
        RegisteringBoc = 3,
        LinkingAccount = 4,
        Finishing = 5,

        FailedPasswordConfirming = 6,
        FailedUserConfirming = 7,
        FailedRegisteringBoc = 8,
        FailedLinkingAccount = 9
    }
    /// <summary>
    /// Unlike most enums here, Undefined comes last and NoLinked is 0, the default.
    /// </summary>
    public enum LinkStatus
    {
        NoLinked,
        me,
        another,
        Undefined
    }

    /// <summary>
    /// ListeningResult fills this by matching enum names, not numbers.
    /// </summary>
    public enum ServiceListenState
    {
        Undefined = 0,
        Success = 1,
        Failed_PortAlreadyUsed = 2,
        Failed_UnexpectedError = 3
    }
    public enum OAuthResult
    {
        Success,
        Failed
    }

    public enum LoginResult
    {
        Failed,
        Login,
        Cancel
    }

    public enum ServiceType
    {
        AF, // Automatic fulfillment
        Bplus,
        B1,
        Ecopro,
        CloudMPS // MPS
    }

    public class LinkBocZaldenoResult
    {
        public LinkBocZaldenoState state;
        public LinkBocZaldenoError error;
        public Exception exception;
        public string errorCode;

        /// <summary>
        /// Only state is required; error defaults to None, and errorCode is stored only when
        /// non-empty, so an empty code leaves the field null.
        /// </summary>
        public LinkBocZaldenoResult(LinkBocZaldenoState state, LinkBocZaldenoError error = LinkBocZaldenoError.None, Exception ex = null, string errorCode = null)
        {
            this.state = state;
            this.error = error;
            this.exception = ex;

            if (!string.IsNullOrEmpty(errorCode))
            {
                this.errorCode = errorCode;
            }
        }
    }
}
