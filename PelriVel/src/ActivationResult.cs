namespace PelriVel
{
    /// <summary>
    /// Outcome of a device or wall activation.
    /// </summary>
    public enum ActivationResult
    {
        /// <summary>
        /// Values are implicit from 0, so inserting a member shifts every later number.
        /// </summary>
        Ok,
        Bad,
        InvalidEmail,
        DeviceLimitExceeded,
        InternalError,
        InternalServerError,
        PlatformUnavailable,
        PlatformNotConnected,
        InternetNotAvailable,
        NetworkNotConnected,
        NetworkNotFound,
        TargetServerCannotBeResolved,
        ProxyAuthenticationRequired,
        AuthenticationFailed,
        EapTlsAuthenticationFailed,
        CoreExceptionError,
        DbFailed
    }
}
