using System;

namespace NVIDIA.GridService
{
    /// <summary>
    /// Represents error authorization/token related error codes
    /// </summary>
    public enum NVbAuthErrorCode
    {
        /// <summary>
        /// Unknown authorization error
        /// </summary>
        NVB_AUTH_ERR_UNKNOWN = 0,

        /// <summary>
        /// The token is invalid or expired or revoked
        /// </summary>
        NVB_AUTH_ERR_DEFUNCT_TOKEN,

        /// <summary>
        /// The client not authorized for the token used in request. 
        /// Either the token was generated for different product OR token limit exceeded.
        /// Users can resolve this issue by using License Server Management Console to "reclaim" tokens.
        /// </summary>
        NVB_AUTH_ERR_UNAUTHORIZED_CLIENT = 2,

        /// <summary>
        /// The request has unsupported protocol version
        /// </summary>
        NVB_AUTH_ERR_UNSUPPORTED_PROTOCOL = 3,

        /// <summary>
        /// The license service is unreachable
        /// </summary>
        NVB_AUTH_ERR_UNREACHABLE_AUTH_SERVER = 4,

        /// <summary>
        /// The token format in the request is not supported by license service
        /// </summary>
        NVB_AUTH_ERR_UNSUPPORTED_TOKEN_FORMAT = 5,
    }
}
