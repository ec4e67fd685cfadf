using System;

public class license
{
    //Для конкретного сокета
    private const String UI_Name_Prodaction = "UI_PRODUCTION";
    private const String UI_Name_Brarolia = "UI_BRAROLIA";

    public String UserName = "";
    public String TypeLicence = "";

    public license(String Password)
    {

    }

    public String GetOpenKey()
    {
        return "openkey.example";
    }

    public bool CheckComandLicense(String NameSocket, int CodeComand)
    {
        switch(NameSocket)
        {
            case "UI_BRAROLIA":
                switch (CodeComand)
                {
                    case 0: return true;
                    case 1: return true;
                    case 2: return true;
                    case 3: return true;
                    case 4: return true;
                    case 5: return true; //Запустить приложение
                    case 2004: return true; //Добавили плагин
                    case 2001: return true; //Запустить плагин
                    case 2006: return true; //Выключить плагин
                    case 2003: return true; //Удалить плагин
                    case 2005: return true; //Компановка плагина
                    case 2008: return true; //Дисконект плагина
                    case 2012: return true; //Инфа по плагину
                    case 2010: return true; //Изменить базовые настройки плагина
                    case 2011: return true; //Изменить настройки  плагина
                    case 2013: return false;
                    case 2014: return true; //Ассоциация с плагином
                    case 2015: return true; //Открыть сокет плагина
                    case 2016: return true; //Закрыть сокет плагина
                    case 2017: return true; //Получить лист контактов
                    case 2018: return true; //Добавить контакт
                    case 2019: return true; //Изменить контакт
                    case 2020: return false;
                    case 2021: return true; //Установить полный экран для плагина
                    case 2007: return true; //перезагрузить плагин
                    case 2002: return true; //Проверка обновления плагина
                    case 2009: return true; //Обновить плагин
                    case 2023: return true;
                    case 2024: return true;
                    case 2022: return true; //Установить событие на смену размера окна
                    case 8: return true; //перезапустить приложение
                    case 9: return true;
                    case 2025: return true; //открыть доступ к сокету
                    case 2026: return true; //закрыть доступ к серверу
                    case 10: return false;
                    case 11: return false;
                    case 12: return true; //Запись в лог
                    case 13: return true; //Полная очистка лога
                    case 1000: return true; //Конфигурации приложения
                    case 1004: return true; //Конфигурации приложения
                    case 1003: return true; //Конфигурации приложения 
                    case 1002: return true; //Конфигурации приложения 
                    case 1001: return false; //Конфигурации приложения                 
                    case 2102: return true;
                    case 2200: return true;
                    case 2207: return true;
                    case 2203: return true;
                    case 2205: return true;
                    case 2206: return true;
                    case 3001: return true;
                    case 3007: return true;
                    case 3002: return true;
                    case 3003: return true;
                    case 3008: return true;
                    case 4000: return true;
                    case 3004: return true;
                    case 3011: return true;
                    case 3006: return true;
                    case 3009: return true;
                    case 3010: return true;
                    case 3012: return true;
                    case 3013: return true;
                    case 3014: return true;
                    default: return false;
                }
            case "UI_PRODUCTION":
                switch (CodeComand)
                {
                    case 1: return true;
                    case 2: return false;
                    case 3: return false;
                    case 4: return true; //Самоуничтожение
                    case 5: return true; //Запуск 
                    case 6: return true; //Дисконект
                    case 7: return true; //Перезапуск
                    case 8: return false;
                    case 9: return false;
                    case 10: return false;
                    case 11: return false;
                    case 12: return true; //Запись в лог
                    case 13: return true; //Полная очистка лога
                    case 1000: return true; //Конфигурации приложения
                    case 1002: return true; //Конфигурации приложения
                    case 1003: return true; //Конфигурации приложения       
                    case 2021: return true;
                    case 2201: return true;
                    case 2202: return true;
                    case 2204: return true;
                    case 2203: return true;
                    case 2200: return true;
                    case 2207: return true;
                    case 2022: return true;
                    case 4000: return true;
                    case 3002: return true;
                    
                    default:
                        return false;
                }
                //Если нет в конфигурациях
            default:
                return true;
        }
    }

    public bool CheckComandLicenseDevice(int CodeComand)
    {
        return true;
    }

    public bool CheckComandLicensePlayer(String Comand)
    {
        return true;
    }
}
