namespace Allanor.RecoveryTool.Data.Udap
{
    /// <summary>
    /// Result of an IP change request. ErrorCode starts at NON_RECEIVED_ERROR_CODE, so a response
    /// object that is never filled reads as "no response".
    /// </summary>
    public class UdapIPAddressUpdateResponse
    {
        /// <summary>
        /// There is no response (timeout, etc...)
        /// </summary>
        public const int NON_RECEIVED_ERROR_CODE = -1;
        /// <summary>
        /// Operation succeeded
        /// </summary>
        public const int SUCCESS_CODE = 0;
        /// <summary>
        /// Ip address was not updated due to an invalid password passed to request
        /// </summary>
        public const int INVALID_PASSWORD_ERROR_CODE = 1;
        /// <summary>
        /// Returned when the request carried an empty password; distinct from an invalid one so the
        /// caller can prompt for a password instead of a retry.
        /// </summary>
        public const int EMPTY_PASSWORD_ERROR_CODE = 2;

        /// <summary>
        /// A response was received
        /// </summary>
        public bool IsResponseReceived => ErrorCode != NON_RECEIVED_ERROR_CODE;

        /// <summary>
        /// Convert the error code receive to Allanor.RecoveryTool.Data.Udap.UdapIPAddressUpdateResponse.ErrorCode
        /// </summary>
        public int ErrorCode { get; set; } = NON_RECEIVED_ERROR_CODE;

        /// <summary>
        /// We need the hash code recieve from product informations to retry the update
        /// </summary>
        public byte[] HashCode { get; internal set; }

    }

}
