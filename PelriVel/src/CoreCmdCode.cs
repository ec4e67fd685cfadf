/*
 * Maps each numeric code exchanged with the core to a member whose Description attribute holds its
 * text name. Codes are grouped by thousands: the 1000s carry MONITOR, TEMP, FIRMWARE, PLAYLIST,
 * licence-end and mode-update names, the 2000s CRITICAL and DEVIATION names, the 3000s ERROR_
 * names, the 4000s most commands and screens including GET_ and SET_ pairs, the 5000s update
 * steps, and the 6000s further errors. Numbers inside a block are not contiguous. A number with no
 * member still casts to CoreCmdCode, but it has neither a name nor a Description.
 */
using System.ComponentModel;

namespace PelriVel
{
    public enum CoreCmdCode
    {
        /// <summary>
        /// A code the core does not define; such log messages are not sent to the platform.
        /// </summary>
        [Description(CoreUtils.UnknownCommandText)]
        Unknown = 0,
        /// <summary>
        /// This opens the 1000s block. MONITOR_TURNED_ON at 1001 is a separate code and text from
        /// MONITOR_IS_ON at 1002.
        /// </summary>
        [Description("MONITOR_TURNED_ON")]
        MonitorIsTurnedOn = 1001,
        /// <summary>
        /// Состояние монитора
        /// </summary>
        [Description("MONITOR_IS_ON")]
        MonitorIsOn = 1002,
        /// <summary>
        /// Ответ на запрос температуры
        /// </summary>
        [Description("TEMP")]
        Temperature = 1003,
        /// <summary>
        /// 1004 and 1005 have no member, so FIRMWARE_UPDATED at 1006 comes straight after TEMP at
        /// 1003.
        /// </summary>
        [Description("FIRMWARE_UPDATED")]
        FirmwareUpdated = 1006,
        /// <summary>
        /// Отправляется при любом обновлении плэйлиста
        /// </summary>
        [Description("PLAYLIST_UPDATE")]
        PlaylistUpdate = 1007,
        /// <summary>
        /// END_LICENCE_TIME, END_LICENCE_SYNC and END_LICENCE_DEMO are used here on 1008 to 1010
        /// and again on EndLicenseTime 4017, EndLicenseSync 4024 and EndLicenseDemo 4027. The text
        /// alone therefore matches two members; only the number picks one.
        /// </summary>
        [Description("END_LICENCE_TIME")]
        EndLicenseTimeLog = 1008,
        [Description("END_LICENCE_SYNC")]
        EndLicenseSyncLog = 1009,
        [Description("END_LICENCE_DEMO")]
        EndLicenseDemoLog = 1010,
        /// <summary>
        /// SET_SCREEN_ANGLE also labels RotateScreen at 4020. 1011 has no member.
        /// </summary>
        [Description("SET_SCREEN_ANGLE")]
        SetScreenAngle = 1012,
        [Description("OPERATION_MODE_UPDATED")]
        OperationModeUpdated = 1013,

        /// <summary>
        /// The 2000s block holds three members, 2001 to 2003.
        /// </summary>
        [Description("CRITICAL_TEMP")]
        CriticalTemperature = 2001,
        [Description("DEVIATION_ENGINE_SPEED")]
        DeviationEngineSpeed = 2002,
        [Description("CRITICAL_MEMORY_USAGE")]
        CriticalMemoryUsage = 2003,

        /// <summary>
        /// The codes 3003 to 3008 and 3010 equal the same-named members of CoreHardwareErrorCode,
        /// so a cast between the two enums keeps the name. That enum's 3001, 3002 and 3009 have no
        /// member here, and ErrorAlarmStop at 3011 has none there.
        /// </summary>
        [Description("ERROR_JTAG")]
        ErrorJtag = 3003,
        [Description("ERROR_FIRMWARE_UPDATE")]
        ErrorFirmwareUpdate = 3004,
        [Description("ERROR_I2C")]
        ErrorI2C = 3005,
        [Description("ERROR_3V_DROPPED")]
        Error3vDropped = 3006,
        [Description("ERROR_5V_DROPPED")]
        Error5vDropped = 3007,
        [Description("ERROR_RAY_BREAKED")]
        ErrorRayBreaked = 3008,
        /// <summary>
        /// 3009 is skipped, so ERROR_PLAYER at 3010 follows ERROR_RAY_BREAKED at 3008.
        /// </summary>
        [Description("ERROR_PLAYER")]
        ErrorPlayer = 3010,
        [Description("ERROR_ALARM_STOP")]
        ErrorAlarmStop = 3011,

        /// <summary>
        /// The 4000s block starts here and runs to 4082, making it the largest part of the enum.
        /// </summary>
        [Description("REGISTRATION_SUCCESS")]
        RegistrationSuccess = 4001,
        /// <summary>
        /// Ошибка сети
        /// </summary>
        [Description("ERROR_NETWORK_CONNECT")]
        ErrorNetworkConnect = 4002,
        /// <summary>
        /// Ошибка интернета
        /// </summary>
        [Description("ERROR_INTERNET_CONNECT")]
        ErrorInternetConnect = 4003,
        /// <summary>
        /// Ошибка кода авторизации
        /// </summary>
        [Description("INCORRECT_DATA")]
        IncorrectData = 4004,
        /// <summary>
        /// IncorrectData 4004, ErrorNetworkConnect 4002, ErrorInternetConnect 4003, Waiting 4005,
        /// WifiHost 4006, ToogleDiagnosticScreen 4021, ErrorLicense 4026, ShowUnkownErrorScreen
        /// 4038, Logo 4053 and Success 4055 share their numbers with CoreServiceMediaType members.
        /// </summary>
        [Description("WAITING")]
        Waiting = 4005,
        [Description("WIFI_HOST")]
        WifiHost = 4006,
        [Description("DISABLE_WIFI_HOST")]
        DisableWifiHost = 4007,
        /// <summary>
        /// SET_PLAYLIST at 4008 is a different code from GET_PLAYLIST at 4031 and SET_PLAYLIST_APP
        /// at 4041.
        /// </summary>
        [Description("SET_PLAYLIST")]
        SetPlaylist = 4008,
        [Description("SHUTDOWN")]
        Shutdown = 4009,
        /// <summary>
        /// SCREEN_ON and SCREEN_OFF are one apart, at 4010 and 4011.
        /// </summary>
        [Description("SCREEN_ON")]
        ScreenOn = 4010,
        [Description("SCREEN_OFF")]
        ScreenOff = 4011,
        /// <summary>
        /// FIRMWARE_LOADED at 4012 is distinct from FIRMWARE_UPDATED at 1006 and
        /// ERROR_FIRMWARE_UPDATE at 3004.
        /// </summary>
        [Description("FIRMWARE_LOADED")]
        FirmwareLoaded = 4012,
        [Description("RESET_ACTIVATION")]
        ResetActivation = 4013,
        /// <summary>
        /// Сообщение делает CRM после выключения монитора
        /// </summary>
        [Description("REBOOT")]
        Reboot = 4014,
        [Description("FORCE_UPDATE")]
        ForceUpdate = 4015,
        [Description("HARDWARE_CONFIG")]
        HardwareConfig = 4016,
        /// <summary>
        /// Оставшееся время
        /// </summary>
        [Description("END_LICENCE_TIME")]
        EndLicenseTime = 4017,
        /// <summary>
        /// 4018 has no member, so GET_SCREEN_ANGLE at 4019 follows END_LICENCE_TIME at 4017.
        /// </summary>
        [Description("GET_SCREEN_ANGLE")]
        GetScreenAngle = 4019,
        /// <summary>
        /// The same text is used by SetScreenAngle at 1012, so a lookup by text finds two members.
        /// </summary>
        [Description("SET_SCREEN_ANGLE")]
        RotateScreen = 4020,
        /// <summary>
        /// Диагностика
        /// </summary>
        [Description("TOOGLE_DIAGNOSTIC_SCREEN")]
        ToogleDiagnosticScreen = 4021,
        /// <summary>
        /// 4022 has no member. SET_MODE at 4023 and GET_MODE at 4030 are separate codes from
        /// GET_OPERATION_MODE at 4058 and SET_OPERATION_MODE at 4059.
        /// </summary>
        [Description("SET_MODE")]
        SetMode = 4023,
        /// <summary>
        /// This shares END_LICENCE_SYNC with EndLicenseSyncLog at 1009.
        /// </summary>
        [Description("END_LICENCE_SYNC")]
        EndLicenseSync = 4024,
        [Description("SOFTWARE_LOADED")]
        SoftwareLoaded = 4025,
        [Description("ERROR_LICENCE")]
        ErrorLicense = 4026,
        /// <summary>
        /// This shares END_LICENCE_DEMO with EndLicenseDemoLog at 1010.
        /// </summary>
        [Description("END_LICENCE_DEMO")]
        EndLicenseDemo = 4027,
        [Description("SET_CLIENT_ID")]
        SetClientId = 4028,
        [Description("SET_COLOR")]
        SetColor = 4029,
        [Description("GET_MODE")]
        GetMode = 4030,
        [Description("GET_PLAYLIST")]
        GetPlaylist = 4031,
        [Description("GET_ACTIVATION")]
        GetActivation = 4032,
        /// <summary>
        /// Получить температуру
        /// </summary>
        [Description("GET_TEMP")]
        GetTemperature = 4033,
        /// <summary>
        /// Получить скорость
        /// </summary>
        [Description("GET_ENGINE_SPEED")]
        GetEngineSpeed = 4034,
        /// <summary>
        /// The three GET_LICENCE_*_END codes run from 4035 to 4037, in the same time, sync and demo
        /// order as the END_LICENCE codes.
        /// </summary>
        [Description("GET_LICENCE_TIME_END")]
        GetLicenseTimeEnd = 4035,
        [Description("GET_LICENCE_SYNC_END")]
        GetLicenseSyncEnd = 4036,
        [Description("GET_LICENCE_DEMO_END")]
        GetLicenseDemoEnd = 4037,
        /// <summary>
        /// Экран неизвестной ошибки
        /// </summary>
        [Description("UNKNOWN_ERROR")]
        ShowUnkownErrorScreen = 4038,
        /// <summary>
        /// Получить или установить информацию о медиа файлах
        /// </summary>
        [Description("GET_MEDIA_INFO")]
        GetMediaInfo = 4039,
        /// <summary>
        /// Отправка команд mpv
        /// </summary>
        [Description("SEND_PLAYER")]
        SendPlayerCommand = 4040,
        /// <summary>
        /// SET_PLAYLIST_APP is its own code, separate from SET_PLAYLIST at 4008.
        /// </summary>
        [Description("SET_PLAYLIST_APP")]
        SetAppPlaylist = 4041,
        /// <summary>
        /// TURN_DEVICE_ON and TURN_DEVICE_OFF also label TurnEngineOn 4049 and TurnEngineOff 4050,
        /// so the two pairs share texts but not numbers.
        /// </summary>
        [Description("TURN_DEVICE_ON")]
        TurnDeviceOn = 4042,
        [Description("TURN_DEVICE_OFF")]
        TurnDeviceOff = 4043,
        /// <summary>
        /// 4044 has no member, so GET_END_LICENCE_WALL at 4045 follows TURN_DEVICE_OFF at 4043.
        /// </summary>
        [Description("GET_END_LICENCE_WALL")]
        GetLicenseWallEnd = 4045,
        [Description("GET_WALL_STATUS")]
        GetWallStatus = 4046,
        [Description("SET_WALL_CONFIGURATION")]
        SetWallConfiguration = 4047,
        [Description("GET_DEVICE_ERRORS")]
        GetDeviceErros = 4048,
        /// <summary>
        /// These use the same texts as TurnDeviceOn at 4042 and TurnDeviceOff at 4043.
        /// </summary>
        [Description("TURN_DEVICE_ON")]
        TurnEngineOn = 4049,
        [Description("TURN_DEVICE_OFF")]
        TurnEngineOff = 4050,
        [Description("WRITE_BOOTLOADER")]
        WriteBootloader = 4051,
        [Description("GET_BOOTLOADER_STATUS")]
        GetBootloaderStatus = 4052,
        /// <summary>
        /// Включить/выключить заставку "Демо/Лог"
        /// </summary>
        [Description("LOGO")]
        Logo = 4053,
        /// <summary>
        /// 4054 has no member, so SUCCESS at 4055 follows LOGO at 4053.
        /// </summary>
        [Description("SUCCESS")]
        Success = 4055,
        /// <summary>
        /// GET_ and SET_ pairs from here on use consecutive numbers, with the getter first:
        /// 4056/4057 and 4058/4059.
        /// </summary>
        [Description("GET_LOCAL_NTP_CLIENT")]
        GetLocalNtpClient = 4056,
        [Description("SET_LOCAL_NTP_CLIENT")]
        SetLocalNtpClient = 4057,
        [Description("GET_OPERATION_MODE")]
        GetOperationMode = 4058,
        [Description("SET_OPERATION_MODE")]
        SetOperationMode = 4059,
        /// <summary>
        /// WALL_ACTIVATE and SYNC_NETWORKS each come as a _BOX and _DEVICE pair on consecutive
        /// codes, 4060 to 4063.
        /// </summary>
        [Description("WALL_ACTIVATE_BOX")]
        WallActivateBox = 4060,
        [Description("WALL_ACTIVATE_DEVICE")]
        WallActivateDevice = 4061,
        [Description("SYNC_NETWORKS_BOX")]
        SyncNetworksBox = 4062,
        [Description("SYNC_NETWORKS_DEVICE")]
        SyncNetworksDevice = 4063,
        /// <summary>
        /// 4064 has no member. The texts say SETTING_SPEED while the member names say
        /// UserEngineSpeed.
        /// </summary>
        [Description("GET_SETTING_SPEED")]
        GetUserEngineSpeed = 4065,
        [Description("SET_SETTING_SPEED")]
        SetUserEngineSpeed = 4066,
        [Description("SET_LICENCES")]
        SetLicenses = 4067,
        [Description("GET_ALARM_STATUS")]
        GetAlarmStatus = 4068,
        [Description("ADD_MEDIA_TO_DATABASE")]
        AddMediaToCoreDatabase = 4069,
        [Description("GET_FIRMWARE_SETTINGS")]
        GetFirmwareSettings = 4070,
        /// <summary>
        /// Получить текущую яркость
        /// </summary>
        [Description("GET_BRIGHTNESS")]
        GetBrightness = 4071,
        /// <summary>
        /// SET_BRIGHTNESS at 4072 sits between GET_BRIGHTNESS at 4071 and GET_COLOR at 4073.
        /// </summary>
        [Description("SET_BRIGHTNESS")]
        SetBrightness = 4072,
        /// <summary>
        /// Получить USER и SAVED (ранее сохранённые) настройки цвета
        /// </summary>
        [Description("GET_COLOR")]
        GetColor = 4073,
        /// <summary>
        /// Синхронизировать содержимое у устройств 1-11 на позициях 2-12
        /// из файловой системы устройства 1
        /// </summary>
        [Description("CLEAR_CONTENT_BOX")]
        EraseWallDevicesContent = 4074,
        /// <summary>
        /// CLEAR_CONTENT_BOX at 4074 and CLEAR_CONTENT_DEVICE at 4075 follow the same _BOX and
        /// _DEVICE pattern as the wall and network codes.
        /// </summary>
        [Description("CLEAR_CONTENT_DEVICE")]
        EraseWallDevicesContentEvent = 4075,
        /// <summary>
        /// Отключить/включить экстренную остановку
        /// </summary>
        [Description("SET_EMERGENCY_STOP")]
        SetEmergencyStop = 4076,
        /// <summary>
        /// Here the setter comes first, SET_EMERGENCY_STOP at 4076 and then GET_EMERGENCY_STOP at
        /// 4077, whereas the time-zone pair at 4079 and 4080 puts the getter first.
        /// </summary>
        [Description("GET_EMERGENCY_STOP")]
        GetEmergencyStop = 4077,
        [Description("PLAY_MEDIA")]
        PlayMediaOnce = 4078,
        [Description("GET_TIME_ZONE")]
        GetTimeZone = 4079,
        [Description("SET_TIME_ZONE")]
        SetTimeZone = 4080,
        /// <summary>
        /// The text is GET_SYNC_TIME, while the member is named SyncTime.
        /// </summary>
        [Description("GET_SYNC_TIME")]
        SyncTime = 4081,
        /// <summary>
        /// GET_ANALYTICS at 4082 is the last code in the 4000s block.
        /// </summary>
        [Description("GET_ANALYTICS")]
        GetAnalytics = 4082,

        /// <summary>
        /// The 5000s hold two sets in the same start, stop and version order: USD_ codes 5000 to
        /// 5002 and unprefixed codes 5010 to 5012.
        /// </summary>
        [Description("USD_START_UPDATE")]
        UsdStartUpdate = 5000,
        [Description("USD_STOP_UPDATE")]
        UsdStopUpdate = 5001,
        [Description("USD_PACKET_VERSION")]
        UsdPacketVersion = 5002,

        [Description("START_UPDATE")]
        StartUpdate = 5010,
        [Description("STOP_UPDATE")]
        StopUpdate = 5011,
        [Description("PACKET_VERSION")]
        PackageVersion = 5012,
        /// <summary>
        /// FAIL_LOG at 5013 has no USD_ counterpart.
        /// </summary>
        [Description("FAIL_LOG")]
        FailLog = 5013,

        /// <summary>
        /// The 6000s block runs from 6001 to 6006, with no member for 6003.
        /// </summary>
        [Description("DOWNLOAD_FPGA_FIRMWARE_ERROR")]
        DownloadFpgaFirmwareError = 6001,
        [Description("UPDATE_FREE_SPACE_ERROR")]
        UpdateFreeSpaceError = 6002,
        [Description("MEDIA_FREE_SPACE_ERROR")]
        MediaFreeSpaceError = 6004,
        [Description("UNHANDLED_ERROR")]
        UnhandledError = 6005,
        /// <summary>
        /// NO_CORE_CONNECTION at 6006 is the highest code in the enum.
        /// </summary>
        [Description("NO_CORE_CONNECTION")]
        NoCoreConnection = 6006,
    }
}
