namespace PelriVel
{
    /// <summary>
    /// Результат выполнения команды
    /// </summary>
    public enum CoreCmdResult
    {
        Ok = 0,
        Error = 1,
        /// <summary>
        /// Команда не может быть выполнена в текущем плеере
        /// </summary>
        ErrorMode = 2,
        /// <summary>
        /// BootloaderStatus.CoreBusy is derived from this value, so renumbering it shifts that
        /// status too.
        /// </summary>
        Busy = 3,
        /// <summary>
        /// The argument was refused before the command reached the core.
        /// </summary>
        InvalidArgument = 4,
    }
}
