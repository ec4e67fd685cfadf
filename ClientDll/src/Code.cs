using System;
using System.Runtime.Serialization;
using System.Collections;
using System.IO.Compression;
using System.Security.Cryptography;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

// Class for sending and receiving a server response
[DataContract]
public class RequestAnswer
{
    /// <summary>
    /// DataContract members go on the wire under their field names, so code, List, message and Data
    /// are the message keys. Renaming a field changes the format both ends read.
    /// </summary>
    [DataMember]
    public int code;
    /// <summary>
    /// List is an untyped ArrayList, so each element is serialized as object. Element types the
    /// serializer does not already know must be declared as known types, or serialization fails.
    /// </summary>
    [DataMember]
    public ArrayList List;
    [DataMember]
    public string message;
    /// <summary>
    /// DataContractJsonSerializer writes a byte array as a JSON array of numbers, one number per
    /// byte.
    /// </summary>
    [DataMember]
    public byte[] Data;

    /// <summary>
    /// The data-contract serializers do not run constructors when deserializing. Values set here
    /// exist only on objects built in code. A deserialized answer holds only what the message
    /// carries, and fields absent from the message stay null or 0.
    /// </summary>
    public RequestAnswer(int codeRequest, ArrayList ListRequest, string messageRequest, byte[] DataRequest)
    {
        code = codeRequest;
        message = messageRequest;
        List = ListRequest;
        Data = DataRequest;
    }
}

//Коды режимов регистрации модуля
public class ModeRegistrationClass
{
    //Регистрация не идет
    public const byte Waiting = 0x00;
    //Регистрация выполняется 
    public const byte Processing = 0x01;
    //Запись параметров в FPGA
    public const byte WriteFPGA = 0x04;
    //Ошибка регистрации
    public const byte Error = 0x02;
    //Регистрация выполнена успешно
    public const byte Finish = 0x03;
}

//Command codes sending in client
public class ComandSend
{
    // Получение списка привязанных устройств
    public const int GET_DEVICE_LIST = 0;
    // Сброс подключения к устройству
    public const int RESET_CONNECTION = 1;
    // Указание пути к месту хранения сохраняемых файлов у сервера
    public const int SET_SAVE_PATH = 2;
    // Получение IP адреса привязанного устройства
    public const int GET_DEVICE_IP = 3;
    // Авторизация устройства
    public const int AUTHENTICATION = 4;
    // Подключение CRM к устройству
    public const int CONNECTION_CRM = 5;
    // Регистрация модуля (запрос)
    public const int REGISTRATION_REQUEST_CRM = 6;
    // Сброс регистрации модуля
    public const int RESET_REGISTRATION_CRM = 7;
    // Синхронизация времени CRM с устройством
    public const int SET_SYNC_TIME = 8;
    // Активация лицензии на устройства
    public const int SET_LIC = 9;
    // Получение статуса устройств 485
    public const int GET_WALL_STATUS = 12;
    // Указать конфигурации экранов на устройстве
    public const int SET_WALL_CONFIGURATION = 13;

    // Запрос названия файлов с устройства
    public const int FILE_GET_NAMES = 2004;
    // Команда начала передачи файла на устройство
    public const int FILE_SEND_START = 2001;
    // Команда начала чтения файла с устройства
    public const int FILE_GET_START = 2006;
    // Отмена передачи данных конкретного файла
    public const int FILE_SEND_CANCEL = 2003;
    // Удаление файла с устройства
    public const int FILE_DELETE = 2005;
    // Команда плеера
    public const int PLAYER_CMD = 2102;
    // Команда начала передачи плейлиста на устройство
    public const int PLAYLIST_SEND_START = 2008;
    // Команда начала чтения плейлиста с устройства
    public const int PLAYLIST_GET_START = 2012;
    // Удаление плейлиста с устройства
    public const int PLAYLIST_DELETE = 2010;
    // Запрос названия плейлистов с устройства
    public const int PLAYLIST_GET_NAMES = 2011;
    // Команда плейера для устройства
    public const int PLAYLIST_SET = 2014;
    // Команда управления шиной i2c
    public const int I2C_CMD = 2200;
    // Запрос режима программирования модуля
    public const int GET_MODE_REGISTRATION = 2201;
    // Команда регистрации модуля
    public const int REGISTRATION_DEVICE = 2202;
    // Запрос ошибки во время регистрации
    public const int GET_ERROR_DEVICE = 2203;
    // Команда сброса регистрации
    // (отправитель - контроллер, получатель - модуль)
    public const int RESET_REGISTRATION_DEVICE = 2204;
    // Команда синхронизации времени
    // (отправитель - контроллер, получатель - модуль)
    public const int SYNC_TIME = 2205;
    // Вывод диагностической информации
    public const int SET_DIAGNOSTIC_SCREEN = 2206;
    // Команда 485
    public const int CMD_485 = 2207;
    // Команда запроса свободного пространства на диске
    public const int GET_DISK_FREE_SPACE = 2015;
    // Команда очищения диска до поднятия до порога
    public const int CLEAN_DISK_SPACE_TO_THRESHOLD = 2016;
    // Команда запроса режима работы устройства
    public const int GET_MODE_DEVICE = 2017;
    // Команда смены режима работы устройства
    public const int SET_MODE_DEVICE = 2018;
    // Команда запроса версии ядра устройства
    public const int GET_VERSION_KM = 2019;
    // Команда изменения настроек устройства
    public const int SET_SETTINGS_KM = 2020;
    // Команда перезагрузки устройства
    public const int REBOOT = 2021;
    // Команда обновления файла прошивки плис устройства
    public const int UPDATE_XSVF = 2022;
    // Получить информацию о плейлисте
    public const int PLAYLIST_GET = 2023;
    // Отправить плейлист
    public const int PLAYLIST_SEND = 2024;
    // Управление режимом синхронизации между модулями в wall
    public const int SET_PLAYLIST_SYNC = 2025;
    // Команда цикличного пуска файла для режима синхронизации в wall (трансляция)
    public const int PLAY_MEDIA_SYNC = 2026;

    // Отправка команд состояния файла при закачке
    public const int FILE_GET_STOP = 2007;
    /// <summary>
    /// This shares the value 2002 with ComandReceive.FILE_SEND, so both names point to one
    /// ListsCode slot, and that slot's message is "FILE_SEND_STOP".
    /// </summary>
    public const int FILE_SEND_STOP = 2002;
    // Отправка команд состояния плейлиста при закачке
    public const int PLAYLIST_SEND_STOP = 2009;
}
//Command codes receive in client
public class ComandReceive
{
    // Список привязанных устройств
    public const int DEVICE_LIST_SEND = 1000;
    // IP адрес привязанного устройства
    public const int DEVICE_IP = 1004;
    // Процент выполненной передачи файла
    public const int FILE_SEND_PERSEND = 3001;
    /// <summary>
    /// Alias of FILE_SEND_PERSEND with the same value 3001. The ListsCode entry stores the
    /// "FILE_SEND_PERSEND" spelling, so a lookup by text has to use that spelling.
    /// </summary>
    public const int FILE_SEND_PERCENT = 3001;
    // Процент выполненного чтения файла
    public const int FILE_RECIEVED_PERSEND = 3007;
    /// <summary>
    /// Alias of FILE_RECIEVED_PERSEND with the same value 3007. The ListsCode entry stores the
    /// "FILE_RECIEVED_PERSEND" spelling.
    /// </summary>
    public const int FILE_RECIEVED_PERCENT = 3007;
    // Передача файла с устройства успешно выполнена
    public const int DEVICE_OK = 3002;
    // Ошибка при передачи файла с устройства
    public const int DEVICE_ERROR = 3003;
    // Отправка файла была прервана
    public const int FILE_SEND_STOP = 3008;
    // Отправка команд состояния файла при закачке
    public const int FILE_SEND = 2002;
    // Подключение CRM к серверу
    public const int CLIENT_CONNECTED = 4000;
    // Список файлов
    public const int FILE_NAMES_SEND = 3004;
    // Список плейлистов
    public const int PLAYLIST_NAMES_SEND = 3011;
    // Ошибка
    public const int CORE_ERROR = 1003;
    // Не ошибка
    public const int CORE_OK = 1002;
    // Команда начала передачи файла
    public const int FILE_SEND_START = 3006;
    // Команда начала передачи плейлиста
    public const int PLAYLIST_SEND_START = 3009;
    // Команда конца передачи плейлиста
    public const int PLAYLIST_SEND_STOP = 3010;
    // Команда запроса свободного пространства на диске
    public const int DISK_FREE_SPACE = 3012;
    // Команда запроса режима работы устройства
    public const int SEND_MODE_DEVICE = 3013;
    // Получить информацию о плейлисте
    public const int PLAYLIST_SEND = 3014;
}

/// <summary>
/// Holds the code-to-name table and the AES helpers that turn text into bytes and back.
/// </summary>
public class Code
{
    /// <summary>
    /// This is a value type. ListsCode[i].field = ... writes straight into the array element.
    /// Copying an element into a local and changing the copy would leave the table unchanged.
    /// </summary>
    public struct ListsCodetruct
    {
        public int code;
        public string message;
        public byte[] Data;
    }
    /// <summary>
    /// The table is indexed directly by command code, so every code must stay below 5000. A larger
    /// code throws IndexOutOfRangeException here or at lookup. Slots never set keep the defaults:
    /// code 0, message null, Data null. Code 0 alone cannot tell an unused slot from
    /// GET_DEVICE_LIST, but a null message can.
    /// </summary>
    public ListsCodetruct[] ListsCode = new ListsCodetruct[5000];

    //* Создания класса с кодами для сереализации сообщений в одном месте,
    //* что бы не дублировать код в сервере и в клиенте на С#
    public Code()
    {
        //// События которые приходят от сервера
        // Подключился клиент
        ListsCode[ComandReceive.CLIENT_CONNECTED].code = ComandReceive.CLIENT_CONNECTED;
        // Each entry stores its own index in code, so a slot reached by number also reports that
        // number. Data is null in every entry set here.
        ListsCode[ComandReceive.CLIENT_CONNECTED].message = "CLIENT_CONNECTED";
        ListsCode[ComandReceive.CLIENT_CONNECTED].Data = null;
        // Отказано в подключении - клиент не авторизован
        ListsCode[4001].code = 4001;
        // The codes 4001 to 4004 have no constant in ComandReceive. These literals are the only
        // place their numbers appear, so a change must be made here and wherever else the same
        // table is used.
        ListsCode[4001].message = "CLIENT_REJECTED";
        ListsCode[4001].Data = null;
        // Отлкючился клиент
        ListsCode[4002].code = 4002;
        ListsCode[4002].message = "CLIENT_DISCONNECTED";
        ListsCode[4002].Data = null;
        // Предупреждение сервера о том что устройство поменяло ip адрес
        ListsCode[4003].code = 4003;
        ListsCode[4003].message = "SET_IP";
        ListsCode[4003].Data = null;
        // Команда проверки состояния радиомодуля
        ListsCode[4004].code = 4004;
        ListsCode[4004].message = "PING_DEVICE";
        ListsCode[4004].Data = null;
        // Получение списка привязанных устройств
        ListsCode[ComandSend.GET_DEVICE_LIST].code = ComandSend.GET_DEVICE_LIST;
        ListsCode[ComandSend.GET_DEVICE_LIST].message = "GET_DEVICE_LIST";
        ListsCode[ComandSend.GET_DEVICE_LIST].Data = null;
        // Сброс подключения к устройству
        ListsCode[ComandSend.RESET_CONNECTION].code = ComandSend.RESET_CONNECTION;
        ListsCode[ComandSend.RESET_CONNECTION].message = "RESET_CONNECTION";
        ListsCode[ComandSend.RESET_CONNECTION].Data = null;
        //Указание пути к месту хранения сохраняемых файлов у сервера
        ListsCode[ComandSend.SET_SAVE_PATH].code = ComandSend.SET_SAVE_PATH;
        ListsCode[ComandSend.SET_SAVE_PATH].message = "SET_SAVE_PATH";
        ListsCode[ComandSend.SET_SAVE_PATH].Data = null;
        // Получение IP адреса привязанного устройства
        ListsCode[ComandSend.GET_DEVICE_IP].code = ComandSend.GET_DEVICE_IP;
        ListsCode[ComandSend.GET_DEVICE_IP].message = "GET_DEVICE_IP";
        ListsCode[ComandSend.GET_DEVICE_IP].Data = null;
        // Авторизация устройства
        ListsCode[ComandSend.AUTHENTICATION].code = ComandSend.AUTHENTICATION;
        ListsCode[ComandSend.AUTHENTICATION].message = "AUTHENTICATION";
        ListsCode[ComandSend.AUTHENTICATION].Data = null;
        // Подключение CRM к устройству
        ListsCode[ComandSend.CONNECTION_CRM].code = ComandSend.CONNECTION_CRM;
        ListsCode[ComandSend.CONNECTION_CRM].message = "CONNECTION_CRM";
        ListsCode[ComandSend.CONNECTION_CRM].Data = null;
        // Регистрация модуля (запрос)
        ListsCode[ComandSend.REGISTRATION_REQUEST_CRM].code = ComandSend.REGISTRATION_REQUEST_CRM;
        ListsCode[ComandSend.REGISTRATION_REQUEST_CRM].message = "REGISTRATION_REQUEST_CRM";
        ListsCode[ComandSend.REGISTRATION_REQUEST_CRM].Data = null;
        // Сброс регистрации модуля
        ListsCode[ComandSend.RESET_REGISTRATION_CRM].code = ComandSend.RESET_REGISTRATION_CRM;
        ListsCode[ComandSend.RESET_REGISTRATION_CRM].message = "RESET_REGISTRATION_CRM";
        ListsCode[ComandSend.RESET_REGISTRATION_CRM].Data = null;
        // Синхронизация времени CRM с устройством
        ListsCode[ComandSend.SET_SYNC_TIME].code = ComandSend.SET_SYNC_TIME;
        ListsCode[ComandSend.SET_SYNC_TIME].message = "SET_SYNC_TIME";
        ListsCode[ComandSend.SET_SYNC_TIME].Data = null;
        // Активация лицензии на устройства
        ListsCode[ComandSend.SET_LIC].code = ComandSend.SET_LIC;
        ListsCode[ComandSend.SET_LIC].message = "SET_LIC";
        ListsCode[ComandSend.SET_LIC].Data = null;
        // Получение информации о состоянии устройства 485
        ListsCode[10].code = 10;
        // The codes 10 and 11 sit between SET_LIC (9) and GET_WALL_STATUS (12) without a
        // ComandSend name, so callers use them by number.
        ListsCode[10].message = "GET_STATUS_DEVICE_485";
        ListsCode[10].Data = null;
        // Задание состоянии устройства 485
        ListsCode[11].code = 11;
        ListsCode[11].message = "SET_STATUS_DEVICE_485";
        ListsCode[11].Data = null;
        // Получить статусы устройств 485 WALL
        ListsCode[ComandSend.GET_WALL_STATUS].code = ComandSend.GET_WALL_STATUS;
        ListsCode[ComandSend.GET_WALL_STATUS].message = "GET_WALL_STATUS";
        ListsCode[ComandSend.GET_WALL_STATUS].Data = null;
        // Указать конфигурации экранов на устройстве
        ListsCode[ComandSend.SET_WALL_CONFIGURATION].code = ComandSend.SET_WALL_CONFIGURATION;
        ListsCode[ComandSend.SET_WALL_CONFIGURATION].message = "SET_WALL_CONFIGURATION";
        ListsCode[ComandSend.SET_WALL_CONFIGURATION].Data = null;
        // Команда начала передачи файла
        ListsCode[ComandSend.FILE_SEND_START].code = ComandSend.FILE_SEND_START;
        // The text "FILE_SEND_START" is also stored at ComandReceive.FILE_SEND_START (3006). The
        // same holds for PLAYLIST_SEND_START (2008/3009), PLAYLIST_SEND_STOP (2009/3010),
        // PLAYLIST_SEND (2024/3014) and FILE_SEND_STOP (2002/3008). A lookup from message text to
        // code therefore has two candidate slots for each of these.
        ListsCode[ComandSend.FILE_SEND_START].message = "FILE_SEND_START";
        ListsCode[ComandSend.FILE_SEND_START].Data = null;
        // Команда окончания передачи файла
        ListsCode[ComandSend.FILE_SEND_STOP].code = ComandSend.FILE_SEND_STOP;
        // ComandReceive.FILE_SEND has the same value 2002, so this entry also serves that name.
        ListsCode[ComandSend.FILE_SEND_STOP].message = "FILE_SEND_STOP";
        ListsCode[ComandSend.FILE_SEND_STOP].Data = null;
        // Отмена передачи файла
        ListsCode[ComandSend.FILE_SEND_CANCEL].code = ComandSend.FILE_SEND_CANCEL;
        ListsCode[ComandSend.FILE_SEND_CANCEL].message = "FILE_SEND_CANCEL";
        ListsCode[ComandSend.FILE_SEND_CANCEL].Data = null;
        // Запрос названия файлов с устройства
        ListsCode[ComandSend.FILE_GET_NAMES].code = ComandSend.FILE_GET_NAMES;
        ListsCode[ComandSend.FILE_GET_NAMES].message = "FILE_GET_NAMES";
        ListsCode[ComandSend.FILE_GET_NAMES].Data = null;
        // Удаление файла с устройства
        ListsCode[ComandSend.FILE_DELETE].code = ComandSend.FILE_DELETE;
        ListsCode[ComandSend.FILE_DELETE].message = "FILE_DELETE";
        ListsCode[ComandSend.FILE_DELETE].Data = null;
        // Команда начала чтения файла с устройства
        ListsCode[ComandSend.FILE_GET_START].code = ComandSend.FILE_GET_START;
        ListsCode[ComandSend.FILE_GET_START].message = "FILE_GET_START";
        ListsCode[ComandSend.FILE_GET_START].Data = null;
        // Команда окончания чтения файла с устройства
        ListsCode[ComandSend.FILE_GET_STOP].code = ComandSend.FILE_GET_STOP;
        ListsCode[ComandSend.FILE_GET_STOP].message = "FILE_GET_STOP";
        ListsCode[ComandSend.FILE_GET_STOP].Data = null;
        // Команда начала передачи плейлиста
        ListsCode[ComandSend.PLAYLIST_SEND_START].code = ComandSend.PLAYLIST_SEND_START;
        ListsCode[ComandSend.PLAYLIST_SEND_START].message = "PLAYLIST_SEND_START";
        ListsCode[ComandSend.PLAYLIST_SEND_START].Data = null;
        // Команда окончания передачи плейлиста
        ListsCode[ComandSend.PLAYLIST_SEND_STOP].code = ComandSend.PLAYLIST_SEND_STOP;
        ListsCode[ComandSend.PLAYLIST_SEND_STOP].message = "PLAYLIST_SEND_STOP";
        ListsCode[ComandSend.PLAYLIST_SEND_STOP].Data = null;
        // Удаление плейлиста с устройства
        ListsCode[ComandSend.PLAYLIST_DELETE].code = ComandSend.PLAYLIST_DELETE;
        ListsCode[ComandSend.PLAYLIST_DELETE].message = "PLAYLIST_DELETE";
        ListsCode[ComandSend.PLAYLIST_DELETE].Data = null;
        // Запрос названия плейлистов с устройства
        ListsCode[ComandSend.PLAYLIST_GET_NAMES].code = ComandSend.PLAYLIST_GET_NAMES;
        ListsCode[ComandSend.PLAYLIST_GET_NAMES].message = "PLAYLIST_GET_NAMES";
        ListsCode[ComandSend.PLAYLIST_GET_NAMES].Data = null;
        // Команда начала чтения плейлиста с устройства
        ListsCode[ComandSend.PLAYLIST_GET_START].code = ComandSend.PLAYLIST_GET_START;
        ListsCode[ComandSend.PLAYLIST_GET_START].message = "PLAYLIST_GET_START";
        ListsCode[ComandSend.PLAYLIST_GET_START].Data = null;
        // Команда окончания чтения плейлиста с устройства
        ListsCode[2013].code = 2013;
        // 2013 has no ComandSend constant. It fills the gap between PLAYLIST_GET_NAMES (2011) and
        // PLAYLIST_SET (2014).
        ListsCode[2013].message = "PLAYLIST_GET_STOP";
        ListsCode[2013].Data = null;
        //Команда плейера
        ListsCode[ComandSend.PLAYLIST_SET].code = ComandSend.PLAYLIST_SET;
        ListsCode[ComandSend.PLAYLIST_SET].message = "PLAYLIST_SET";
        ListsCode[ComandSend.PLAYLIST_SET].Data = null;
        //Запрос свободного  пространства на диске
        ListsCode[ComandSend.GET_DISK_FREE_SPACE].code = ComandSend.GET_DISK_FREE_SPACE;
        ListsCode[ComandSend.GET_DISK_FREE_SPACE].message = "GET_DISK_FREE_SPACE";
        ListsCode[ComandSend.GET_DISK_FREE_SPACE].Data = null;
        //Очищение диска до поднятия до порога
        ListsCode[ComandSend.CLEAN_DISK_SPACE_TO_THRESHOLD].code = ComandSend.CLEAN_DISK_SPACE_TO_THRESHOLD;
        ListsCode[ComandSend.CLEAN_DISK_SPACE_TO_THRESHOLD].message = "CLEAN_DISK_SPACE_TO_THRESHOLD";
        ListsCode[ComandSend.CLEAN_DISK_SPACE_TO_THRESHOLD].Data = null;
        //Запрос режима работы устройства
        ListsCode[ComandSend.GET_MODE_DEVICE].code = ComandSend.GET_MODE_DEVICE;
        ListsCode[ComandSend.GET_MODE_DEVICE].message = "GET_MODE_DEVICE";
        ListsCode[ComandSend.GET_MODE_DEVICE].Data = null;
        //Смена режима работы устройства
        ListsCode[ComandSend.SET_MODE_DEVICE].code = ComandSend.SET_MODE_DEVICE;
        ListsCode[ComandSend.SET_MODE_DEVICE].message = "SET_MODE_DEVICE";
        ListsCode[ComandSend.SET_MODE_DEVICE].Data = null;
        //Запрос версии ядра устройства
        ListsCode[ComandSend.GET_VERSION_KM].code = ComandSend.GET_VERSION_KM;
        ListsCode[ComandSend.GET_VERSION_KM].message = "GET_VERSION_KM";
        ListsCode[ComandSend.GET_VERSION_KM].Data = null;
        //Изменение настроек устройства
        ListsCode[ComandSend.SET_SETTINGS_KM].code = ComandSend.SET_SETTINGS_KM;
        ListsCode[ComandSend.SET_SETTINGS_KM].message = "SET_SETTINGS_KM";
        ListsCode[ComandSend.SET_SETTINGS_KM].Data = null;
        //Перезагрузка устройства
        ListsCode[ComandSend.REBOOT].code = ComandSend.REBOOT;
        ListsCode[ComandSend.REBOOT].message = "REBOOT";
        ListsCode[ComandSend.REBOOT].Data = null;
        //Команда обновления файла прошивки плис устройства
        ListsCode[ComandSend.UPDATE_XSVF].code = ComandSend.UPDATE_XSVF;
        ListsCode[ComandSend.UPDATE_XSVF].message = "UPDATE_XSVF";
        ListsCode[ComandSend.UPDATE_XSVF].Data = null;
        // Запросить информацию о плейлисте
        ListsCode[ComandSend.PLAYLIST_GET].code = ComandSend.PLAYLIST_GET;
        ListsCode[ComandSend.PLAYLIST_GET].message = "PLAYLIST_GET";
        ListsCode[ComandSend.PLAYLIST_GET].Data = null;
        // Отправить плейлист
        ListsCode[ComandSend.PLAYLIST_SEND].code = ComandSend.PLAYLIST_SEND;
        ListsCode[ComandSend.PLAYLIST_SEND].message = "PLAYLIST_SEND";
        ListsCode[ComandSend.PLAYLIST_SEND].Data = null;
        // Управление режимом синхронизации между модулями в wall
        ListsCode[ComandSend.SET_PLAYLIST_SYNC].code = ComandSend.SET_PLAYLIST_SYNC;
        ListsCode[ComandSend.SET_PLAYLIST_SYNC].message = "SET_PLAYLIST_SYNC";
        ListsCode[ComandSend.SET_PLAYLIST_SYNC].Data = null;
        // Команда цикличного пуска файла для режима синхронизации в wall (трансляция)
        ListsCode[ComandSend.PLAY_MEDIA_SYNC].code = ComandSend.PLAY_MEDIA_SYNC;
        ListsCode[ComandSend.PLAY_MEDIA_SYNC].message = "PLAY_MEDIA_SYNC";
        ListsCode[ComandSend.PLAY_MEDIA_SYNC].Data = null;
        //Команда плеера для сервера
        // Команда плеера
        ListsCode[2100].code = 2100;
        // 2100 and 2101 have no constants. PLAYER_CMD is the named neighbour at 2102.
        ListsCode[2100].message = "PLAYER_PLAY";
        ListsCode[2100].Data = null;
        // Команда плеера
        ListsCode[2101].code = 2101;
        ListsCode[2101].message = "PLAYER_STOP";
        ListsCode[2101].Data = null;
        // Команда плеера
        ListsCode[ComandSend.PLAYER_CMD].code = ComandSend.PLAYER_CMD;
        ListsCode[ComandSend.PLAYER_CMD].message = "PLAYER_CMD";
        ListsCode[ComandSend.PLAYER_CMD].Data = null;
        // Команда управления шиной i2c
        ListsCode[ComandSend.I2C_CMD].code = ComandSend.I2C_CMD;
        ListsCode[ComandSend.I2C_CMD].message = "I2C_CMD";
        ListsCode[ComandSend.I2C_CMD].Data = null;
        // Запрос режима программирования модуля
        ListsCode[ComandSend.GET_MODE_REGISTRATION].code = ComandSend.GET_MODE_REGISTRATION;
        ListsCode[ComandSend.GET_MODE_REGISTRATION].message = "GET_MODE_REGISTRATION";
        ListsCode[ComandSend.GET_MODE_REGISTRATION].Data = null;
        // Команда регистрации модуля
        ListsCode[ComandSend.REGISTRATION_DEVICE].code = ComandSend.REGISTRATION_DEVICE;
        ListsCode[ComandSend.REGISTRATION_DEVICE].message = "REGISTRATION_DEVICE";
        ListsCode[ComandSend.REGISTRATION_DEVICE].Data = null;
        // Запрос ошибки во время регистрации
        ListsCode[ComandSend.GET_ERROR_DEVICE].code = ComandSend.GET_ERROR_DEVICE;
        ListsCode[ComandSend.GET_ERROR_DEVICE].message = "GET_ERROR_DEVICE";
        ListsCode[ComandSend.GET_ERROR_DEVICE].Data = null;
        // Команда сброса регистрации
        ListsCode[ComandSend.RESET_REGISTRATION_DEVICE].code = ComandSend.RESET_REGISTRATION_DEVICE;
        ListsCode[ComandSend.RESET_REGISTRATION_DEVICE].message = "RESET_REGISTRATION_DEVICE";
        ListsCode[ComandSend.RESET_REGISTRATION_DEVICE].Data = null;
        // Команда синхронизации времени
        ListsCode[ComandSend.SYNC_TIME].code = ComandSend.SYNC_TIME;
        ListsCode[ComandSend.SYNC_TIME].message = "SYNC_TIME";
        ListsCode[ComandSend.SYNC_TIME].Data = null;
        // Вывод диагностической информации
        ListsCode[ComandSend.SET_DIAGNOSTIC_SCREEN].code = ComandSend.SET_DIAGNOSTIC_SCREEN;
        ListsCode[ComandSend.SET_DIAGNOSTIC_SCREEN].message = "SET_DIAGNOSTIC_SCREEN";
        ListsCode[ComandSend.SET_DIAGNOSTIC_SCREEN].Data = null;
        // Команда 485
        ListsCode[ComandSend.CMD_485].code = ComandSend.CMD_485;
        ListsCode[ComandSend.CMD_485].message = "CMD_485";
        ListsCode[ComandSend.CMD_485].Data = null;

        // Список привязанных устройств
        ListsCode[ComandReceive.DEVICE_LIST_SEND].code = ComandReceive.DEVICE_LIST_SEND;
        ListsCode[ComandReceive.DEVICE_LIST_SEND].message = "DEVICE_LIST_SEND";
        ListsCode[ComandReceive.DEVICE_LIST_SEND].Data = null;
        // Не ошибка
        ListsCode[ComandReceive.CORE_OK].code = ComandReceive.CORE_OK;
        ListsCode[ComandReceive.CORE_OK].message = "CORE_OK";
        ListsCode[ComandReceive.CORE_OK].Data = null;
        // Ошибка
        ListsCode[ComandReceive.CORE_ERROR].code = ComandReceive.CORE_ERROR;
        ListsCode[ComandReceive.CORE_ERROR].message = "CORE_ERROR";
        ListsCode[ComandReceive.CORE_ERROR].Data = null;
        // IP адрес привязанного устройства
        ListsCode[ComandReceive.DEVICE_IP].code = ComandReceive.DEVICE_IP;
        ListsCode[ComandReceive.DEVICE_IP].message = "DEVICE_IP";
        ListsCode[ComandReceive.DEVICE_IP].Data = null;
        // Процент выполненной передачи файла
        ListsCode[ComandReceive.FILE_SEND_PERCENT].code = ComandReceive.FILE_SEND_PERCENT;
        // The name is FILE_SEND_PERCENT, but the stored text keeps the "PERSEND" spelling of the
        // older alias.
        ListsCode[ComandReceive.FILE_SEND_PERCENT].message = "FILE_SEND_PERSEND";
        ListsCode[ComandReceive.FILE_SEND_PERCENT].Data = null;
        // Передача файла с устройства успешно выполнена
        ListsCode[ComandReceive.DEVICE_OK].code = ComandReceive.DEVICE_OK;
        ListsCode[ComandReceive.DEVICE_OK].message = "DEVICE_OK";
        ListsCode[ComandReceive.DEVICE_OK].Data = null;
        // Ошибка при передачи файла с устройства
        ListsCode[ComandReceive.DEVICE_ERROR].code = ComandReceive.DEVICE_ERROR;
        ListsCode[ComandReceive.DEVICE_ERROR].message = "DEVICE_ERROR";
        ListsCode[ComandReceive.DEVICE_ERROR].Data = null;
        // Список файлов
        ListsCode[ComandReceive.FILE_NAMES_SEND].code = ComandReceive.FILE_NAMES_SEND;
        ListsCode[ComandReceive.FILE_NAMES_SEND].message = "FILE_NAMES_SEND";
        ListsCode[ComandReceive.FILE_NAMES_SEND].Data = null;
        // Команда начала передачи файла
        ListsCode[ComandReceive.FILE_SEND_START].code = ComandReceive.FILE_SEND_START;
        ListsCode[ComandReceive.FILE_SEND_START].message = "FILE_SEND_START";
        ListsCode[ComandReceive.FILE_SEND_START].Data = null;
        // Процент выполненного чтения файла
        ListsCode[ComandReceive.FILE_RECIEVED_PERCENT].code = ComandReceive.FILE_RECIEVED_PERCENT;
        // The name is FILE_RECIEVED_PERCENT, but the stored text keeps the "PERSEND" spelling.
        ListsCode[ComandReceive.FILE_RECIEVED_PERCENT].message = "FILE_RECIEVED_PERSEND";
        ListsCode[ComandReceive.FILE_RECIEVED_PERCENT].Data = null;
        // Отправка файла была прервана
        ListsCode[ComandReceive.FILE_SEND_STOP].code = ComandReceive.FILE_SEND_STOP;
        ListsCode[ComandReceive.FILE_SEND_STOP].message = "FILE_SEND_STOP";
        ListsCode[ComandReceive.FILE_SEND_STOP].Data = null;
        // Команда начала передачи плейлиста
        ListsCode[ComandReceive.PLAYLIST_SEND_START].code = ComandReceive.PLAYLIST_SEND_START;
        ListsCode[ComandReceive.PLAYLIST_SEND_START].message = "PLAYLIST_SEND_START";
        ListsCode[ComandReceive.PLAYLIST_SEND_START].Data = null;
        // Команда окончания передачи плейлиста
        ListsCode[ComandReceive.PLAYLIST_SEND_STOP].code = ComandReceive.PLAYLIST_SEND_STOP;
        ListsCode[ComandReceive.PLAYLIST_SEND_STOP].message = "PLAYLIST_SEND_STOP";
        ListsCode[ComandReceive.PLAYLIST_SEND_STOP].Data = null;
        // Список плейлистов
        ListsCode[ComandReceive.PLAYLIST_NAMES_SEND].code = ComandReceive.PLAYLIST_NAMES_SEND;
        ListsCode[ComandReceive.PLAYLIST_NAMES_SEND].message = "PLAYLIST_NAMES_SEND";
        ListsCode[ComandReceive.PLAYLIST_NAMES_SEND].Data = null;
        // Свободное пространство на диске
        ListsCode[ComandReceive.DISK_FREE_SPACE].code = ComandReceive.DISK_FREE_SPACE;
        ListsCode[ComandReceive.DISK_FREE_SPACE].message = "DISK_FREE_SPACE";
        ListsCode[ComandReceive.DISK_FREE_SPACE].Data = null;
        // Режим работы устройства
        ListsCode[ComandReceive.SEND_MODE_DEVICE].code = ComandReceive.SEND_MODE_DEVICE;
        ListsCode[ComandReceive.SEND_MODE_DEVICE].message = "SEND_MODE_DEVICE";
        ListsCode[ComandReceive.SEND_MODE_DEVICE].Data = null;
        // Информация о плейлисте
        ListsCode[ComandReceive.PLAYLIST_SEND].code = ComandReceive.PLAYLIST_SEND;
        ListsCode[ComandReceive.PLAYLIST_SEND].message = "PLAYLIST_SEND";
        ListsCode[ComandReceive.PLAYLIST_SEND].Data = null;
    }

    /// <summary>
    /// Turns UTF-8 text into AES ciphertext. The Key and IV both come from EncryptionKey through
    /// PBKDF2 with a fixed salt, so the same key string always yields the same Key and IV. That is
    /// what lets Decrypt rebuild them. The output carries no IV or salt of its own. A null
    /// clearText throws from GetBytes.
    /// </summary>
    public byte[] Encrypt(string clearText, string EncryptionKey)
    {
        byte[] clearBytes = Encoding.UTF8.GetBytes(clearText);
        byte[] encryptedBytes;
        using (Aes encryptor = Aes.Create())
        {
            // The salt must stay byte-for-byte identical to the one in Decrypt. Changing it here
            // alone makes existing ciphertext unreadable. This constructor uses the default
            // iteration count and HMAC-SHA1.
            Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d });
            // Order matters: the first 32 derived bytes become the 256-bit key and the next 16
            // become the IV. Swapping the two calls changes both values. Decrypt reads them in the
            // same order.
            encryptor.Key = pdb.GetBytes(32);
            encryptor.IV = pdb.GetBytes(16);
            using (MemoryStream ms = new MemoryStream())
            {
                // Padding is left at the default PKCS7, so the output is always whole 16-byte
                // blocks with at least one padding byte. For example, 20 bytes of UTF-8 give 32,
                // exactly 16 give 32, and empty text gives 16.
                using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(clearBytes, 0, clearBytes.Length);
                    // Close flushes the final padded block into ms. ToArray must come after this
                    // or the last block is missing. ToArray still works after the CryptoStream has
                    // closed ms.
                    cs.Close();
                }
                encryptedBytes = ms.ToArray();
            }
        }
        return encryptedBytes;
    }

    /// <summary>
    /// Turns AES ciphertext back into text and returns only the part before the first '\n'. A null
    /// cipherBytes throws at cipherBytes.Length.
    /// </summary>
    public string Decrypt(byte[] cipherBytes, string EncryptionKey)
    {
        string cipherText = "";
        using (Aes encryptor = Aes.Create())
        {
            // With no padding mode, the input length must be a multiple of 16 or the final block
            // throws CryptographicException. Any padding bytes the sender appended stay in the
            // decrypted output. The cut at the first '\n' below is what drops them, so text meant
            // to come back intact must end with '\n' and must not contain one earlier.
            encryptor.Padding = PaddingMode.None;
            // The salt and the call order for Key and IV must match Encrypt exactly, or the
            // derived values differ and the output is garbage.
            Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d });
            encryptor.Key = pdb.GetBytes(32);
            encryptor.IV = pdb.GetBytes(16);
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(cipherBytes, 0, cipherBytes.Length);
                    cs.Close();
                }
                // The decrypted bytes include the sender's padding. For example, 14 bytes of text
                // ending in '\n' arrive as 16 bytes, the last two being 0x02. Those decode as
                // control characters until the cut below.
                cipherText = Encoding.UTF8.GetString(ms.ToArray());
                char symbol = '\n';
                int Index_term_tag = cipherText.IndexOf(symbol);
                if (Index_term_tag != -1)
                {
                    // Everything from the first '\n' on, the newline included, is dropped. A text
                    // with no '\n' is returned whole, trailing padding characters and all.
                    cipherText = cipherText.Substring(0, Index_term_tag);
                }
            }
        }
        return cipherText;
    }
}
