using System;

namespace CyvoLin
{
    /// <summary>
    /// These enums carry no explicit values, so each member's number is its position starting at
    /// zero; inserting or reordering members shifts every later value, which matters if the numbers
    /// are stored or sent.
    /// </summary>
    enum NotificationType
    {
        Default,// по умолчанию
        Error,// ошибка
        Success,// успешное выполнение
        ConvertDiagnostic,// видео диагностики
        Wait,//Ожидание
        NotActivate//Не активировано
    }
    /// <summary>
    /// Default is 0 here as in the other notification enums, so an unset field reads as Default.
    /// </summary>
    enum NotificationSuccess
    {
        Default,// по умолчанию
        Activation, // Активация
        UpdateApp,  // обновление приложения
        SyncNetworkSettings,   //Синхронизация настроек интернета
        SetCRM,//изменен номер CRM
        SetPlayer,//Выбран плеер
        SetSpeed,//Выбрана скорость прокрутки
    }
    enum NotificationError
    {
        Default,// по умолчанию
        UpdateSD,// обновление SD карты
        Memory,// недостаточно памяти
        UpdateApp,  // обновление приложения
        Activation, // Ошибка активации
        ActivationLimit,     //Превышение количества активаций
    }

    enum NotificationWait
    {
        Default,
        Activation, //Идет активация
        Update, // обновление
        VideoConvert, //конвертация видео
    }


    /// <summary>
    /// Every constant is a compile time const, so its value is copied into each assembly that uses
    /// it; changing a number here needs every consumer rebuilt, and the remote service must be told
    /// the same number.
    /// </summary>
    public static class CODE_CRM
    {
        // CODE 4001 - 5000 ЗАПРОСЫ
        public const int REGISTRATION_SUCCESS = 4001; //Регистрация успешно произведена
        public const int ERROR_NETWORK_CONNECT = 4002; // Ошибка в сетевых настройках
        public const int ERROR_INTERNET_CONNECT = 4003; // Ошибка подключения к интернету
        public const int INCORRECT_DATA = 4004; // некорректные данные
        public const int WAITING = 4005;
        public const int WIFI_HOST = 4006; // статус установки Wi-fi точки доступа
        public const int DISABLE_WIFI_HOST = 4007; // статус отключения Wi-fi точки доступа
        public const int SET_PLAYLIST = 4008;
        public const int SHUTDOWN = 4009; // статус  выключения кабинки
        public const int SCREEN_ON = 4010;
        public const int SCREEN_OFF = 4011;
        public const int FIRMWARE_LOADED = 4012;
        public const int RESET_ACTIVATION = 4013;//сброс токена активации
        public const int REBOOT = 4014; // перезагрузка кабинки
        public const int FORCE_UPDATE = 4015; // принудительное обновление ПО
        public const int HARDWARE_CONFFIG = 4016; // проверка параметров устройства
        public const int END_LICENCE_TIME = 4017; // окончание лицензии "на время"
        public const int SET_CURRENT_DATE = 4018;// запрос обновления времени
        public const int GET_SCREEN_ANGLE = 4019; // запрос текущего положения угла экрана
        public const int SET_SCREEN_ANGLE = 4020; // запрос установки положения угла экрана
        public const int TOOGLE_DIAGNOSTIC_SCREEN = 4021; // запрос включения экрана диагностики
        /// <summary>
        /// Values here are not contiguous: 4022, 4025, 4044, 4045, 4048 and 4054 are never
        /// assigned, so a new code must be checked against the whole list before use rather than
        /// taken as the next number.
        /// </summary>
        public const int SET_MODE = 4023;
        public const int END_LICENCE_SYNC = 4024;
        public const int ERROR_LICENCE = 4026; 
        public const int END_LICENCE_DEMO = 4027;
        public const int SET_CLIENT_ID = 4028; // установлен уникальный ID клиента
        public const int SET_COLOR = 4029; // установка цветопередачи
        public const int GET_MODE = 4030; // запрос режима работы
        public const int GET_PLAYLIST = 4031; // запрос текущего плейлиста
        public const int GET_ACTIVATION = 4032;
        public const int GET_TEMP = 4033; // запрос температуры крейта
        public const int GET_ENGINE_SPEED = 4034; // запрос частоты двигателя
        public const int GET_LICENCE_TIME_END = 4035; // запрос даты окончания действия лицензии
        public const int GET_LICENCE_SYNC_END = 4036; // запрос даты окончания действия лицензии
        public const int GET_LICENCE_DEMO_END = 4037; // запрос даты окончания действия лицензии
        public const int UNKNOWN_ERROR = 4038;
        public const int GET_MEDIA_INFO = 4039; //Запрос информации по медиафайлам
        public const int SEND_PLAYER = 4040;
        public const int SET_PLAYLIST_APP = 4041;
        public const int TURN_DEVICE_ON = 4042;//Включение устройства
        public const int TURN_DEVICE_OFF = 4043;//Выключение устройства
        /// <summary>
        /// The engine codes 4049 and 4050 follow 4043 in the source but are not adjacent to it;
        /// ordering in this class carries no meaning, only the numeric value does.
        /// </summary>
        public const int TURN_ENGINE_ON = 4049;//Включение мотора
        public const int TURN_ENGINE_OFF = 4050;//Выключение мотора
        public const int SET_WALL_CONFIGURATION = 4047;
        public const int GET_WALL_STATUS  = 4046;
        public const int WRITE_BOOTLOADER = 4051;//Перепрошивка траков
        public const int GET_BOOTLOADER_STATUS = 4052;//Статус перепрошивки траков
        public const int LOGO = 4053;//Показать лого
        public const int SUCCESS = 4055;
        public const int GET_LOCAL_NTP_CLIENT = 4056;//Получить адрес локального сервера
        public const int SET_LOCAL_NTP_CLIENT = 4057;
        public const int GET_OPERATION_MODE = 4058;
        public const int SET_OPERATION_MODE = 4059;
        public const int WALL_ACTIVATE_BOX = 4060;
        public const int WALL_ACTIVATE_DEVICE = 4061;
        public const int SYNC_NETWORKS_BOX = 4062;
        public const int SYNC_NETWORKS_DEVICE = 4063;
        public const int SYNC_RESET_TIME = 4064;
        public const int GET_SETTING_SPEED = 4065;
        public const int SET_SETTING_SPEED = 4066;
        public const int SET_LICENCES = 4067;
        public const int GET_ALARM_STATUS = 4068;
        public const int ADD_MEDIA_TO_DATABASE = 4069;
        public const int GET_FIRMWARE_SETTINGS = 4070;
        public const int GET_BRIGHTNESS = 4071;
        public const int SET_BRIGHTNESS = 4072;
        public const int GET_COLOR = 4073;
        public const int CLEAR_CONTENT_BOX = 4074;
        public const int CLEAR_CONTENT_DEVICE = 4075;
        public const int SET_EMERGENCY_STOP = 4076;
        public const int GET_EMERGENCY_STOP = 4077;
        public const int PLAY_MEDIA = 4078;
        public const int GET_TIME_ZONE = 4079;
        public const int SET_TIME_ZONE = 4080;
        public const int GET_SYNC_TIME = 4081;
        public const int GET_ANALITICS = 4082;
        // CODE 1001 - 2000 ОТВЕТЫ С CRM
        public const int MONITOR_TURNED_ON = 1001; // МОНИТОР ВКЛЮЧЕН
        /// <summary>
        /// MONITOR_IS_ON shares the value 1001 with MONITOR_TURNED_ON, so a switch over these codes
        /// cannot have a case for both, and an incoming 1001 cannot tell them apart.
        /// </summary>
        public const int MONITOR_IS_ON = 1001; // МОНИТОР ВКЛЮЧЕН
        /// <summary>
        /// ENGINE_SPEED is 1004 and TEMP is 1003, and 1002 and 1005 are unused, so values in this
        /// block are not in declaration order.
        /// </summary>
        public const int ENGINE_SPEED = 1004; // ЧАСТОТА ОБОРОТОВ ДВИГАТЕЛЯ
        public const int TEMP = 1003;//Температура в крейте
        public const int FIRMWARE_UPDATED = 1006;//ПРОШИВКА ОБНОВЛЕНА
        public const int PLAYLIST_UPDATE = 1007;
        public const int END_LICENCE_TIME_LOG = 1008;//запись в лог текущей даты окончания лицензии 
        public const int END_LICENCE_SYNC_LOG = 1009;//запись в лог текущей даты окончания лицензии 
        public const int END_LICENCE_DEMO_LOG = 1010;//запись в лог текущей даты окончания лицензии 
        public const int SET_COLOR_LOG = 1011; //ЗАПИСЬ В ЛОГ НОМЕРА ЦВЕТОВОЙ ПАЛИТРЫ
        public const int SET_SCREEN_ANGLE_LOG = 1012; //ЗАПИСЬ В ЛОГ 
        public const int OPERATION_MODE_UPDATED = 1013; //ЗАПИСЬ В ЛОГ 
        public const int TEST = 1014;
        // CODE 2001 - 3000 КРИТИЧЕСКИЕ ОШИБКИ
        public const int DEVIATION_ENGINE_SPEED = 2002;//ОШИБКА ОТКЛОНЕНИЯ МОТОРА ОТ ЗАДАННЫХ ОБОРОТОВ
        public const int CRITICAL_TEMP = 2001;//ПРЕВЫШЕНИЕ КРИТИЧЕСКОЙ ТЕМПЕРАТУРЫ
        public const int CRITICAL_MEMORY_USAGE = 2003;//ПРЕВЫШЕНИЕ КРИТИЧЕСКОЙ ПАМЯТИ

        // CODE 3001 - 4000 ОТВЕТСТВЕННЫЕ  ОШИБКИ
        public const int ERROR_PLAYLIST_PAYBACK = 3002;//Ошибка воспроизведение файла
        public const int ERROR_JTAG = 3003;// Ошибка jtag
        public const int ERROR_UPDATE_FPGA = 3004;//Ошибка в обновлении проекта
        public const int ERROR_I2C = 3005; // ошибка i2C загрузки настроек
        public const int ERROR_3V_DROPPED = 3006;
        public const int ERROR_5V_DROPPED = 3007;
        public const int ERROR_RAY_BREAKED = 3008;
        public const int ERROR_FPGA_KEY = 3009;//Ошибка ключа FPGA
        public const int ERROR_PLAYER= 3010;//Ошибка запуска плеера

        // IMPLEMENTATION UPDATE
        public const int USD_START_UPDATE = 5000;
        public const int USD_STOP_UPDATE = 5001;
        public const int USD_PACKET_VERSION = 5002;
        public const int START_UPDATE = 5010;
        public const int STOP_UPDATE = 5011;
        public const int PACKET_VERSION = 5012;
        public const int BUSH_FINISH = 5014;
        public const int CHANGE_KEY = 5015;
        public const int BUSH_FINISH_FFMPEG = 5016;
        /// <summary>
        /// FAIL_LOG is 5013, between PACKET_VERSION 5012 and BUSH_FINISH 5014, although it is
        /// declared last.
        /// </summary>
        public const int FAIL_LOG = 5013;
    }


    /// <summary>
    /// With a single member, wall is 0 and is also the value of an uninitialised deviceType.
    /// </summary>
    public enum deviceType
    {
        /// <summary>
        /// Кабина
        /// </summary>
        wall
    }

    public enum TypeMedia
    {
        Player,
        CRM,
        Notification
    }

    /// <summary>
    /// Member names may be used as table names, so renaming one changes the name produced by
    /// ToString as well as its number.
    /// </summary>
    public enum sqTableName
    {
        media,
        version,
        backUP
    }


}
