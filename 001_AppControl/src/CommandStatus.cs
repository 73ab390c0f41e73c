using System.Net.Sockets;

namespace AppControl
{
    /// <summary>
    /// Byte values used for status on the wire; the numbers match the CommandStatus enum member for
    /// member and must be kept in step with it.
    /// </summary>
    public static class CommonStatus
    {
        /// <summary>
        /// Successful processings
        /// </summary>
        public const byte SUCCESS = 0x00;

        /// <summary>
        /// Status specific to communication services
        /// </summary>
        public const byte STATUS__SERVICE_DEPENDENT = 0x40;

        /// <summary>
        /// Error occurrence
        /// </summary>
        public const byte ERROR = 0x80;
        /// <summary>
        /// Error-specific unique to communication services
        /// </summary>
        public const byte ERROR__SERVICE_INDEPENDENT = 0xbf;
        /// <summary>
        /// Procedure error
        /// </summary>
        public const byte ERROR_INVALID_PROTOCOL = 0xc0;
        /// <summary>
        /// Command not found
        /// </summary>
        public const byte ERROR_SERVICE_NOT_FOUND = 0xc1;
        /// <summary>
        /// Communication failure error
        /// </summary>
        public const byte ERROR_CONNECTION_FAILURE = 0xc2;

    }

    /// <summary>
    /// The status of executing an command.
    /// </summary>
    public enum CommandStatus : byte
    {
        /// <summary>
        /// Successful processings.
        /// </summary>
        Success = 0x00,
        /// <summary>
        /// Status specific to communication services.
        /// </summary>
        Status_ServiceDependent = 0x40,

        /// <summary>
        /// Error occurrence.
        /// </summary>
        Error = 0x80,
        /// <summary>
        /// Error-specific unique to communication services.
        /// </summary>
        Error_ServiceIndependent = 0xbf,
        /// <summary>
        /// Procedure error.
        /// </summary>
        ErrorInvalidProtocol = 0xc0,
        /// <summary>
        /// Command not found.
        /// </summary>
        ErrorServiceNotFound = 0xc1,
        /// <summary>
        /// Communication failure error.
        /// </summary>
        ErrorConnectionFailure = 0xc2,
    }
}
