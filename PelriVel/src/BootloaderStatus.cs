/*
 * Lists the outcomes of a board bootloader update, from Ok at 0 up to several error codes.
 */
namespace PelriVel
{
    /// <summary>
    /// Статус обновления загрузчика платы
    /// </summary>
    public enum BootloaderStatus
    {
        Ok = 0,
        Running = 1,
        FileNotFound = 2,
        BootloaderVersionNotFound = 3,
        IncorrectFormat = 4,
        EraseBootloaderError = 5,
        WriteFlashMemoryError = 6,
        CheckSumError = 7,
        ResetError = 8,
        UnknownError = 100,
        /// <summary>
        /// 100 plus CoreCmdResult.Busy gives 103, so OkAfterFirmwareUpdate becomes 104 and
        /// Cancelled 105.
        /// </summary>
        CoreBusy = 100 + (int)CoreCmdResult.Busy,
        OkAfterFirmwareUpdate,
        Cancelled
    }
}
