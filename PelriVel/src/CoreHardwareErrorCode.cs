namespace PelriVel
{
    public enum CoreHardwareErrorCode
    {
        /// <summary>
        /// Shares values with the 3xxx hardware error codes in CoreCmdCode; keep the two in step.
        /// </summary>
        ErrorMediaPlayback = 3001,
        ErrorPlaylistPlayback = 3002,
        ErrorJtag = 3003,
        ErrorFirmwareUpdate = 3004,
        ErrorI2C = 3005,
        Error3vDropped = 3006,
        Error5vDropped = 3007,
        ErrorRayBreaked = 3008,
        /// <summary>
        /// Если PIC не передал ЦПУ код 3010 за определённый промежуток времени
        /// (скорее всего из-за неправильно установленного ленточного кабеля)
        /// </summary>
        ErrorFpgaKey = 3009,
        ErrorPlayer = 3010
    }
}
