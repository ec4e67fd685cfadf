using System.Diagnostics;
using System.IO;
using System.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using ClientDll;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using Mono.Data.Sqlite;

namespace CyvoLin
{
    internal partial class MainClass
    {
       private static void OnTimerSyncEvent(Object source, System.Timers.ElapsedEventArgs e)
        {           
            // Window in milliseconds within which the playback phase counts as being on a clip
            // boundary. Both the loop-start check and the per-clip boundary search below use it.
            int accurancy = 300;  //точности синхронизации в мсек
            int j = 1;
            string CMD;
            Analitic_Media.count++;
            DateTime TimeLocal = DateTime.Now.ToUniversalTime();
            // This re-aligns the timer to the next whole UTC second, but never waits less than 500
            // ms. At .200 the delay is 800, so the interval becomes 800. At .700 the delay is 300,
            // so the interval becomes 1300 and the tick lands one second later.
            int MillisecondsDelay1 = 1000 - TimeLocal.Millisecond;
            if (MillisecondsDelay1 > 500)
                TimerSync.Interval = MillisecondsDelay1;
            else
                TimerSync.Interval = 1000 + MillisecondsDelay1;

            // After a sync start, sync commands are held back for CountDelaySync ticks. While
            // FlagDellay stays set, the goto commands below are suppressed when the RS485 bus is
            // connected.
            if (countDellay < CountDelaySync && FlagDellay)
                countDellay++;                
            else            
                FlagDellay = false;

            if (!FlagSDCard)
            {         
            // Only modes 0 and 1 take part in synchronised playback. Other modes skip the whole
            // schedule block.
            if ((Mode == 1) || (Mode == 0))  //не синхронизируем кат. 3
            {              
                if (Display.FlagVLC && PlayList.All_Len != 0 && FlagGlobalSync)
                {
                    TimerPause++;
                    TimerPlay++;
                    // Seconds since UTC midnight, in the range 0..86399. TIME_SYNC and
                    // CMD_SYNC.Time are compared on this same scale.
                    long Time_Local_sec = TimeLocal.Hour * 3600 + TimeLocal.Minute * 60 + TimeLocal.Second;
                        
                    if (CMD_SYNC.code != 0)
                    {
                        bool CMD_START = false;

                        // A queued command runs only in the tick whose second equals its scheduled
                        // time. Until then it stays queued untouched.
                        if (((Time_Local_sec - CMD_SYNC.Time) == 0))
                        {                              
                            switch (CMD_SYNC.code)
                            {
                                //=================================================
                                case 2014: //SetPlayList - грузим плейлист
                                    // When this flag is set, the playlist load is skipped. The
                                    // sync time is still applied, and the flag is cleared for the
                                    // next command.
                                    if(!FlagSkipSetPlaylist)
                                    {                                      
                                        bool resultSetPlaylist = false;
                                        //если плейлист загружен с флешки то не меняем его
                                            if (Mode == 0 && CMD_SYNC.data == SettingLocal.PathPlaylistsCRM + "playlist.txt")
                                            {
                                                resultSetPlaylist = PlayList.SetPlayList(CMD_SYNC.data, SettingLocal.FilePathForPlaylist, SettingLocal.FilePathForMedia, VLC, false);
                                            }
                                            else
                                            {
                                                resultSetPlaylist = PlayList.SetPlayList(CMD_SYNC.data, SettingLocal.FilePathForPlaylist, SettingLocal.FilePathForMedia, VLC, true);
                                            }

                                        // If the load fails, the logo media is shown instead and
                                        // nothing is sent over UDP. Other units therefore only
                                        // follow a playlist that loaded here.
                                        if (!resultSetPlaylist)
                                        {
                                            Console.Write("Error VLC Playlist sync!\n");
                                            //грузим playlist default
                                            PlayList.SetPlayMedia(SettingLocal.FilePathForLogo, Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.Logo.Default, NotificationType.Default));
                                        }
                                        else
                                        {
                                            //отправим аппаратам синхронные плейлисты по udp full по сети
                                            Send_UDP_CMD("SetPlayList " + CMD_SYNC.data);
                                        }                                    

                                        //выполним загрузку Playlist для дисплея                                      

                                        Display.Display_OFF = false;
                                        Display.BlinkOn();

                                        // Memory cleanup runs off the timer thread, so the
                                        // one-second tick is not delayed.
                                        Task.Run(() => {
                                            ClearRAM_MEMORY(2000);
                                        });                                        
                                    }
                                    // The new playlist loop is anchored at the command's scheduled
                                    // second. Playback phase is measured from here.
                                    TIME_SYNC = CMD_SYNC.Time;
                                    FlagStop = false;
                                    FlagSkipSetPlaylist = false;
                                    Console.WriteLine("PLAYLIST_SET    TIME_SYNC = " + TIME_SYNC);

                                    // Auto-set moves from state 1 to 2 here. At the next loop
                                    // start, TIME_SYNC is reset to 0 and the state returns to 0.
                                    if(Flag_AutoSetPlaylist == 1)
                                        Flag_AutoSetPlaylist = 2;                                    

                                break;                                
                                //=================================================                      
                                //=========== VLC_SEND_CMD id=2102 ================

                                case 2102:
                                    
                                    //получаем параметры команды
                                    //реализуем серверную синхронизацию
                                    string[] CMD_name = CMD_SYNC.data.Split(' ').ToArray();
                                    switch (CMD_name[0])
                                    {
                                            case "addMedia":
                                            
                                                if(!FlagSkipSetPlaylist)
                                                {
                                                    //строка addMedia file:///var/sb2/medias/stock/776a1772f8981b8a0053b01f9819a22b4359e53f.mp4\n                                        
                                                    string currentfile1 = SettingLocal.FilePathForMedia + CMD_SYNC.data.Substring(CMD_name[0].Length + 1);
                                                    if (File.Exists(currentfile1))
                                                    {
                                                        // With Flag_Repeat_Play_Media false the media plays
                                                        // once. CMD_START then keeps CMD_SYNC.code non-zero
                                                        // after this tick.
                                                        PlayList.SetPlayMedia(SettingLocal.FilePathForMedia, CMD_SYNC.data.Substring(CMD_name[0].Length + 1), 0, Flag_Repeat_Play_Media);                                                    
                                                        if(Flag_Repeat_Play_Media == false)
                                                            CMD_START = true;
                                                    }                                            
                                                }

                                                TIME_SYNC = CMD_SYNC.Time;
                                                FlagStop = false;
                                                FlagSkipSetPlaylist = false;                                            
                                                // The one-shot choice applies to a single addMedia
                                                // only. Later ones repeat unless the flag is cleared
                                                // again.
                                                Flag_Repeat_Play_Media = true;

                                            break;
                                            //=================================================
                                            case "play":         
                                                VLC.Send(CMD_SYNC.data);

                                                //отправим аппаратам синхрокоманды по сети 
                                                //play\n
                                                Send_UDP_CMD(CMD_SYNC.data);
                                                //если были на показе
                                                FlagBlinkOn = true;

                                                // Play while paused sends "pause" again to resume.
                                                // The pause duration is then credited back into the
                                                // schedule.
                                                if (FlagPause)
                                                {
                                                    VLC.Send("pause");

                                                    Send_UDP_CMD("pause");

                                                    FlagPause = false;                                                
                                                    // Moving TIME_SYNC forward by the paused seconds
                                                    // keeps the loop phase where it was when paused. For
                                                    // example, a 7 s pause adds 7 to TIME_SYNC and
                                                    // subtracts 7 from TimerPlay, because TimerPlay kept
                                                    // counting during the pause.
                                                    TIME_SYNC += TimerPause;
                                                    TimerPlay -= TimerPause;                                                
                                                    

                                                    if (Display.Display_OFF)
                                                    {
                                                        Display.Display_OFF = false;
                                                        Display.BlinkOn();
                                                        FlagBlinkOn = false;
                                                    }
                                                }
                                                else
                                                {
                                                    // Play after stop restarts the loop from the first
                                                    // clip at the command's scheduled second.
                                                    if (FlagStop == true)
                                                    {
                                                        CountMediaPlay = 0;
                                                        TIME_SYNC = CMD_SYNC.Time;
                                                    }
                                                }

                                              FlagStop = false;                                        
                                            
                                              Task.Run(() =>
                                              {
                                                  ClearRAM_MEMORY(2000);
                                              });

                                              break;
                                            //=================================================
                                            case "stop":
                                                            
                                                PlayList.ActivMedia = "0";
                                                Display.Display_OFF = true;
                                                Display.BlinkOff();

                                                // Only a wall installation forwards stop to the
                                                // local player. Otherwise the display is just
                                                // blanked while VLC keeps running.
                                                if (FlagWall)
                                                {
                                                    CountMediaPlay = 0;
                                                    VLC.Send(CMD_SYNC.data); //stop
                                                }

                                                //отправим аппаратам синхрокоманды по сети stop
                                                Send_UDP_CMD(CMD_SYNC.data);

                                                // While FlagStop is set, the phase check below is
                                                // skipped entirely, so no goto is issued.
                                                FlagStop = true;

                                                Task.Run(() =>
                                                {
                                                    ClearRAM_MEMORY(2000);
                                                });
                                                break;
                                            //=================================================
                                            case "pause":
                                                // Pause is ignored while stopped. Each accepted
                                                // pause toggles FlagPause.
                                                if (!FlagStop)
                                                { 
                                                    //play -pause 
                                                    VLC.Send(CMD_SYNC.data);

                                                    //отправим аппаратам синхрокоманды по сети 
                                                    Send_UDP_CMD(CMD_SYNC.data);

                                                    if (!FlagPause)
                                                    {
                                                        FlagPause = true;                                                    
                                                        // TimerPause counts seconds from here. On resume
                                                        // that count is added to TIME_SYNC.
                                                        TimerPause = 0;
                                                    }
                                                    else
                                                    {
                                                        FlagPause = false;
                                                        TIME_SYNC += TimerPause;
                                                        TimerPlay -= TimerPause;                                                    
                                                    }

                                                    //если было на паузе - выводим из режима ожидания
                                                    if (Display.Display_OFF)
                                                        {
                                                            Display.Display_OFF = false;
                                                            Display.BlinkOn();
                                                        }
                                                }

                                                Task.Run(() =>
                                                {
                                                    ClearRAM_MEMORY(2000);
                                                });

                                                break;
                                            //=================================================
                                            case "next":
                                                if (!FlagPause)
                                                {
                                                    // Shifting TIME_SYNC back by the unplayed rest of
                                                    // the current clip makes the phase reach the next
                                                    // clip boundary right away. For example, with a 10 s
                                                    // clip and TimerPlay 4, TIME_SYNC drops by 6.
                                                    TIME_SYNC -= (PlayList.ListForPlay[PositionSync].len - TimerPlay);                                                
                                                    FlagStop = false;
                                                    FlagBlinkOn = true;
                                                }
                                                break;
                                            //=================================================
                                            case "prev":
                                                if (!FlagPause)
                                                {
                                                    // Wraps from the first clip to the last.
                                                    PositionSync--;
                                                    if (PositionSync < 0)
                                                    {
                                                        PositionSync = PlayList.ListForPlay.Length - 1;
                                                    }                                                
                                                    // Moving back by All_Len minus (played time plus
                                                    // previous clip length) is, modulo the loop length,
                                                    // the same as moving forward by that amount. The
                                                    // phase therefore lands on the start of the previous
                                                    // clip.
                                                    TIME_SYNC -= (PlayList.All_Len - TimerPlay - PlayList.ListForPlay[PositionSync].len);
                                                    FlagStop = false;
                                                    FlagBlinkOn = true;
                                                }
                                                break;
                                            //=================================================
                                            case "goto":
                                                if (!FlagPause)
                                                {
                                                    int PositionNew = 0;
                                                    try
                                                    {
                                                        // Goto takes a 1-based position. A missing or
                                                        // non-numeric argument becomes the first clip.
                                                        PositionNew = (Convert.ToInt32(CMD_name[1]) - 1);
                                                    }
                                                    catch
                                                    {
                                                        PositionNew = 0;
                                                    }

                                                    if (PositionNew < 0) PositionNew = 0; //limit
                                                    // The position is clamped to the range 0..Length.
                                                    if (PositionNew > PlayList.ListForPlay.Length) PositionNew = PlayList.ListForPlay.Length;


                                                    // Forward jump: skip the rest of the current clip,
                                                    // then each whole clip before the target. The next
                                                    // tick then finds the target's boundary.
                                                    if (PositionNew > PositionSync)
                                                    {
                                                        TIME_SYNC -= (PlayList.ListForPlay[PositionSync].len - TimerPlay);
                                                        for(int i = PositionSync + 1; i < PositionNew; i++)
                                                        {                                                            
                                                            TIME_SYNC -= (PlayList.ListForPlay[i].len);
                                                        }                                                        
                                                    }
                                                    else if (PositionNew < PositionSync)
                                                    {
                                                        // Backward jump: first step one clip back as prev
                                                        // does, then add back the lengths of the clips
                                                        // between the target and that clip.
                                                        PositionSync--;
                                                        if (PositionSync < 0)
                                                        {
                                                            PositionSync = PlayList.ListForPlay.Length - 1;
                                                            TIME_SYNC -= (PlayList.All_Len - TimerPlay - PlayList.ListForPlay[PositionSync].len);
                                                        }
                                                        else
                                                        {
                                                            TIME_SYNC -= (PlayList.All_Len - TimerPlay - PlayList.ListForPlay[PositionSync].len);
                                                            for (int i = PositionNew; i < PositionSync; i++)
                                                            {
                                                                TIME_SYNC += (PlayList.ListForPlay[i].len);
                                                            }
                                                        }                                                        
                                                    }
                                                    else
                                                    {                                                                                                               
                                                        // Same position: adding the played seconds moves the
                                                        // phase back to the start of the current clip.
                                                        TIME_SYNC += TimerPlay;
                                                    }

                                                    Console.WriteLine("PositionNew = " + PositionNew);
                                                    Console.WriteLine("PositionSync = " + PositionSync);
                                                    
                                                    FlagStop = false;
                                                    FlagBlinkOn = true;
                                                }
                                                break;
                                            //=================================================
                                    default:
                                            break;
                                    }                        

                                break;
                            }

                            // The command code is cleared after running unless a one-shot addMedia
                            // started. In that case it stays non-zero.
                            if (CMD_START == false)
                            {
                                CMD_SYNC.code = 0;
                            }

                            //РАЗБЛОКИРОВКА 485 КОМАНД ЧЕРЕЗ 1 сек
                            RS232.FlagBuzy485CMD = false;
                        }
                    }

                    if (FlagStop == false)
                    {
                        // Elapsed seconds since the loop anchor. A negative value means midnight
                        // has passed, so one day is added. For example, local 10 and TIME_SYNC
                        // 86390 give -86380, which becomes 20.
                        Time_Local_sec = Time_Local_sec - TIME_SYNC;

                        if (Time_Local_sec < 0)
                        {
                            Time_Local_sec = Time_Local_sec + 86400;
                        }

                        // Position inside the playlist loop. For example, elapsed 65 with All_Len
                        // 30 gives sync_ 5, and Synchron 5000 plus the current milliseconds.
                        int sync_ = Convert.ToInt32(Time_Local_sec % PlayList.All_Len);
                        int Synchron = sync_ * 1000 + TimeLocal.Millisecond;

                        //если все совпадает или проигрывание первый кадр в цикле
                        if (Math.Abs(Synchron) < accurancy)
                        {
                            if (Flag_AutoSetPlaylist == 2)
                            {
                                Flag_AutoSetPlaylist = 0;
                                TIME_SYNC = 0;
                                Console.WriteLine("Reset TIME_SYNC = " + TIME_SYNC);
                            }

                            CMD = "goto 1";

                            if (PlayList.ListForPlay != null)
                            {
                                CountMediaPlay = PlayList.ListForPlay.Length;
                            }

                            //если подключено 
                            if (RS232.Flag485Connect)
                            {
                                // With the RS485 bus connected, a goto is sent only when bus sync
                                // or NTP sync holds and the start delay has passed. Without the
                                // bus it is always sent.
                                if ((RS232.Flag485Sync || TimeSyncClient.FlagNTPSync) && !FlagDellay)
                                {
                                    //sync CRM
                                    SendCRM_Analitic(0);

                                    VLC.Send(CMD);
                                    //send UDP CMD                                 
                                    Send_UDP_CMD(CMD);
                                }
                            }
                            else
                            {                                
                                //sync CRM
                                SendCRM_Analitic(0);                                   
                                VLC.Send(CMD);
                                //send UDP CMD
                                Send_UDP_CMD(CMD);
                            }


                            TimerPlay = 0; //сбрасываем таймер воспроизведения
                            PositionSync = 0; //сбрасываем позицию воспроизведения

                            // A blanked display is switched on only at a clip boundary. The 0.8 s
                            // sleep is taken on the timer thread before blinking on.
                            if (FlagBlinkOn)
                            {
                                //задержим выход из ожидания, если первый кадр
                                if (Display.Display_OFF)
                                {
                                    //если подключено 
                                    if (RS232.Flag485Connect)
                                    {
                                        if ((RS232.Flag485Sync || TimeSyncClient.FlagNTPSync) && !FlagDellay)
                                        {
                                            //задержка 0.8 сек
                                            Thread.Sleep(800);
                                            Display.Display_OFF = false;
                                            FlagBlinkOn = false;
                                            Display.BlinkOn();
                                        }
                                    }
                                    else
                                    {
                                        //задержка 0.8 сек
                                        Thread.Sleep(800);
                                        Display.Display_OFF = false;
                                        FlagBlinkOn = false;
                                        Display.BlinkOn();
                                    }
                                }
                            }

                            //для команды goto buzy =false
                            RS232.FlagWaitCMD485 = false;
                        }
                        else
                        {
                            // Walks the loop clip by clip, subtracting each clip's length in ms
                            // from the phase. When the remainder falls inside the accuracy window,
                            // the phase sits on the start of the next clip. For example, with
                            // lengths 10 and 5 and Synchron 10100, the remainder after the first
                            // clip is 100, so "goto 2" is sent.
                            for (int i = 0; i < PlayList.ListForPlay.Length; i++)
                            {
                                // j advances once per Duration repetition. A clip with Duration n
                                // therefore takes n positions in the goto numbering, and the
                                // subtraction is repeated n times.
                                for (int z = 1; z <= PlayList.ListForPlay[i].Duration; z++)
                                {
                                    // каждый медиафайл в плейлисте длительностью уср 1сек
                                    //но механизм можно будет использовать уже при показе рекламы
                                    if (PlayList.ListForPlay[i].len != 0)
                                    {
                                        Synchron = Synchron - (PlayList.ListForPlay[i].len * 1000);

                                        if (Math.Abs(Synchron) < accurancy)
                                        {
                                            CMD = "goto " + (j + 1);

                                            CountMediaPlay = j;

                                            //если подключено 
                                            if (RS232.Flag485Connect)
                                            {
                                                if ((RS232.Flag485Sync || TimeSyncClient.FlagNTPSync) && !FlagDellay)
                                                {
                                                    //sync CRM
                                                    SendCRM_Analitic(j);

                                                    VLC.Send(CMD);
                                                    //send UDP CMD
                                                    Send_UDP_CMD(CMD);
                                                }
                                            }
                                            else
                                            {
                                                //sync CRM
                                                SendCRM_Analitic(j);

                                                VLC.Send(CMD);
                                                //send UDP CMD
                                                Send_UDP_CMD(CMD);
                                            }

                                            TimerPlay = 0; //сбрасываем таймер воспроизведения
                                            PositionSync = j; //сбрасываем позицию воспроизведения

                                            // Setting i past the end ends the outer loop after the
                                            // inner break.
                                            i = PlayList.ListForPlay.Length; //сбрасываем цикл слежки

                                            if (FlagBlinkOn)
                                            {
                                                //задержим выход из ожидания, если первый кадр
                                                if (Display.Display_OFF)
                                                {
                                                    //если подключено 
                                                    if (RS232.Flag485Connect)
                                                    {
                                                        if ((RS232.Flag485Sync || TimeSyncClient.FlagNTPSync) && !FlagDellay)
                                                        {
                                                            //задержка 0.8 сек
                                                            Thread.Sleep(800);
                                                            Display.Display_OFF = false;
                                                            FlagBlinkOn = false;
                                                            Display.BlinkOn();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        //задержка 0.8 сек
                                                        Thread.Sleep(800);
                                                        Display.Display_OFF = false;
                                                        FlagBlinkOn = false;
                                                        Display.BlinkOn();
                                                    }
                                                }
                                            }

                                            //для команды goto buzy =false
                                            RS232.FlagWaitCMD485 = false;
                                            break;
                                        }
                                        else
                                        {
                                            // A negative remainder means the phase is inside a
                                            // clip. The search stops and the player is left alone.
                                            if (Synchron < 0)//занимаем текущий клип
                                            {
                                                i = PlayList.ListForPlay.Length; //сбрасываем цикл слежки
                                                break;
                                            }
                                        }
                                    }

                                    j++;
                                }
                            }

                        }


                    }

                }
            }//конец проверки на SDCard
            }


            //ДЕБЛОКИРОВКА команд по RS485 по TimeOut
            if (RS232.FlagBuzy485CMD)
            {
                TimeOut485CMD++;
                // Unblocks RS485 commands after more than 5 ticks, which is about 6 s at one tick
                // per second.
                if (TimeOut485CMD > 5)
                {
                    TimeOut485CMD = 0;                                        
                        RS232.FlagBuzy485CMD = false;
                }
            }

            //вывод информации при изменении состояния 
            if (FlagSync != FlagGlobalSync)
            {
                // The state change is handled once per transition, not on every tick.
                FlagSync = FlagGlobalSync;

                Console.WriteLine("Sync = " + FlagGlobalSync + "; Time = " + TimeLocal + ";");

                //если вышли из синхронизации и нет флешки
                //перемешаем привоспроизведении рандомно, чтобы не показывать один и тот же сюжет
                if (!FlagSDCard && !FlagSync)
                {
                    Random random = new Random();

                    if (PlayList.ListForPlay != null)
                    {
                        // The upper bound is exclusive, so the random pick is in the range
                        // 1..Length-1. With a single clip it is always 1.
                        int numberMediaRand = random.Next(1, PlayList.ListForPlay.Length);
                        // A random delay of 0.1–1 s, so units that leave sync together do not jump
                        // at the same moment.
                        Thread.Sleep(random.Next(100, 1000));
                        CountMediaPlay = numberMediaRand - 1;
                        j = CountMediaPlay;
                        // A count of 0 is mapped to the playlist length.
                        if (CountMediaPlay == 0)
                            CountMediaPlay = PlayList.ListForPlay.Length;

                        CMD = "goto " + numberMediaRand;
                        //sync CRM
                        SendCRM_Analitic(j);
                        VLC.Send(CMD);

                        //не отправляем команду по СЕТИ - на это время отвалится второй монитор т.к. будет запущен плейлист от нового времени.
                        //а мы при выходе из синхронизации запускаем рандом.
                    }
                    
                }
            }
        }
        //--------проверка каждые 5 мин
        private static void OnTimerMonitorCRMEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            // Re-arms the timer for every 5 minutes after its first run.
            TimerMonitorCRM.Interval = 300000;

            if (Display.Display_OFF == true || flagLowSpeed == true)
            {
                //отправляем CRM ОК - испщльзуем Класс 1 и параметр >0; stop
                SendCRM_ErrorWarning("log", 1001, "MONITOR_IS_ON", "0;" + Mode);
            }
            else
            {
                //отправляем CRM ОК - испщльзуем Класс 1 и параметр >0; click
                SendCRM_ErrorWarning("log", 1001, "MONITOR_IS_ON", "1;" + Mode); //выводим информацию что подключен шлейф и были нажаттия на кнопку старт
            }                       
            

            try
            {
                //принудительно очищаем мусор
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
            catch
            {

            }
        }        
        //--------
        private static void OnTimerStatisticCRMEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            // The setting is in seconds and the timer takes milliseconds. The interval is restored
            // here after the 500 ms fast report set on an error.
            TimerStatisticCRM.Interval = SettingLocal.StatisticCRM_Interval * 1000;//интервал отправки Статистики

            //проверка температуры в PI
            if (Temperature >= 90)
            {
               //отправляем CRM ОШИБКУ - используем Класс 2 критическая ошибка
                SendCRM_ErrorWarning("warning", 2001, "CRITICAL_TEMP", Temperature.ToString());
            }
            else
            {
               //если температура 75-90 градусов выводим в лог
               if (Temperature >= 75)
                {
                    //отправляем CRM ОШИБКУ - используем Класс 1 не критическая ошибка
                    SendCRM_ErrorWarning("log", CODE_CRM.TEMP, "TEMP", Temperature.ToString());
                }
            }

            //оценим занятое место в памяти
            long DiskFreeSpace = 0;
            DiskFreeSpace = GetDiskFreeSpace();

            // The free space returned here is compared directly against the threshold setting, so
            // both must use the same unit.
            if (DiskFreeSpace < SettingLocal.DiskFreeSpaceThreshold)
            {
                //отправляем CRM ОШИБКУ - используем Класс 2 критическая ошибка
                SendCRM_ErrorWarning("warning", 2003, "CRITICAL_MEMORY_USAGE", DiskFreeSpace.ToString());
            }


            // Motor and power readings come over I2C and are only trusted while no I2C error is
            // flagged.
            if (!Display.ErrorI2C)
            {
                //проверка отклонения оборотов двигателя
                int deviation_RPM = Engine_1.RPM - (int)Display.rpmI2C;
                if (Math.Abs(deviation_RPM) > Engine_1.deviation)
                {
                    SendCRM_ErrorWarning("warning", 2002, "DEVIATION_ENGINE_SPEED", deviation_RPM.ToString());
                }
                               

                //для управляющей платы (KMULTIN v3)
                if (Display.VersionBoard > 2)
                {
                    if (Display.Error_3V > 0)
                    {
                        //отправляем CRM ОШИБКУ - используем Класс 3006
                        SendCRM_ErrorWarning("error", CODE_CRM.ERROR_3V_DROPPED, "ERROR_3V_DROPPED", Display.Error_3V.ToString()); //есть для платы где есть подключение 3.3
                    }

                    if (Display.Error_5V > 0)
                    {
                        //отправляем CRM ОШИБКУ - используем Класс 3007
                        SendCRM_ErrorWarning("error", CODE_CRM.ERROR_5V_DROPPED, "ERROR_5V_DROPPED", Display.Error_5V.ToString()); //есть для платы где есть подключение 5.0
                    }
                }
            }
            
            try
            {
                //принудительно очищаем мусор
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
            catch
            {

            }

        }

        
        private static void OnTimerWallSet_TimeEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                //синхронизируем время с аппаратами
                RS232Port.PI_SyncTime();
            }
            catch
            {      
                if(RS232.FlagLog)
                    Console.WriteLine("catch PI_SyncTime485  :  ");

            }
        }
        

        
        private static void OnTimerVLCSENDSet_TimeEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {                
                if (Display.FlagVLC)
                    VLC.Send("key"); //эмуляция отправки команды чтобы не было быстрого запоминания и освобождения памти VLC Deamon
            }
            catch
            {
            }


            try
            {
                //проверка WIFI_HOST для стены
                if(FlagWall)
                {
                    if(Display.WIFI_HOST_WALL())
                    {
                        // The CRM command is sent only on a state change. The state flips only
                        // when sending succeeds, so a failed send is retried on the next tick.
                        if (!WIFI_HOST_WALL)
                        {
                            if (SendCRM_ErrorWarning("cmd", CODE_CRM.WIFI_HOST,"WIFI_HOST", ""))
                            {
                                WIFI_HOST_WALL = true;
                                Console.WriteLine("WIFI_HOST ON");
                            }
                        }
                    }
                    else
                    {
                        if (WIFI_HOST_WALL)
                        {
                            //если ничего не наступило за это время - выключаем хост
                            if(SendCRM_ErrorWarning("cmd", CODE_CRM.DISABLE_WIFI_HOST, "DISABLE_WIFI_HOST", ""))
                            {
                                WIFI_HOST_WALL = false;
                                Console.WriteLine("WIFI_HOST OFF");
                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }


        //задача по отправке Playlist в CRM
        private static void OnTimerPlaylistCRMEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            CRMSetPlaylist();
        }


        //таймер сканирования плат
        private static void OnTimerErrorModeEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            //Проверим связь с платой - если нет ответа - обнулим счетчик ошибок
            if (Display.ErrorI2C == true)
            {
                //вычитаем ошибку
                Display.ErrorI2C = false;

                //читаем версию контроллера мотора
                VersionFPGA = Display.ReadVersionFPGA();
                Console.WriteLine("VersionFPGA = " + VersionFPGA);
                if (VersionFPGA != "error" && VersionFPGA != "0.0.0")
                {
                    rebootCTL();
                }
            }
        }

        //Taймер проaерки лицензии
        private static void OnTimerCheckLicenseEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            CheckTimeLicence();
        }
        private static void OnTimerTestModeEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            CountColor++;//для TestColor

            // Cycles through three test colours in the order 0, 1, 2.
            if (CountColor > 2)
            {
                CountColor = 0;
            }

            switch (CountColor)
            {
                case 0:
                    Display.InitBrightnessDisplay2(0, 0, 16);
                    break;

                case 1:
                    Display.InitBrightnessDisplay2(0, 8, 0);
                    break;

                case 2:
                    Display.InitBrightnessDisplay2(40, 0, 0);
                    break;

                default:
                    CountColor = 0;
                    Display.InitBrightnessDisplay2(0, 0, 16);
                    break;
            }
        }
        private static void OnTimedRCEvent(Object source, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                //фиксируем запрос от РС485
                //меняем Alarm_Status
                if (RS232.FlagAlarm == true)
                {
                    // An RS485 alarm request is held for exactly one tick and then cleared.
                    Alarm_Status = true;
                    RS232.FlagAlarm = false;
                }
                else
                {
                    Alarm_Status = false;
                }

            }
            catch
            {

            }


            Display.ReadRemoteController();

            //прямая связь с CRM по POST если первый раз вышли в online        
            if (!SettingLocal.ProductionTest)
            {
                try
                {
                    // Once activated, the production-test phase is marked finished and saved.
                    if (FlagActivationCRM)
                    {
                        SettingLocal.ProductionTest = true;
                        SettingLocal.SaveSettingLocal("ProductionTest", SettingLocal.ProductionTest.ToString());
                    }
                    else
                    {
                        if (Mode != 4)
                        {
                            // Adds the tick interval in seconds to the running test time. It is
                            // saved only every 21 ticks to limit writes.
                            SettingLocal.CountTimeTest = SettingLocal.CountTimeTest + Convert.ToInt32(TimerRC.Interval / 1000d);
                            CountCheckTest++;
                            if (CountCheckTest > 20)
                            {
                                CountCheckTest = 0;
                                SettingLocal.SaveSettingLocal("CountTimeTest", SettingLocal.CountTimeTest.ToString());
                            }

                            // TimeForTest is in minutes and CountTimeTest is in seconds. When the
                            // limit is reached, the not-activated notice is shown.
                            if (SettingLocal.CountTimeTest >= (SettingLocal.TimeForTest * 60))
                            {
                                SettingLocal.ProductionTest = true;
                                SettingLocal.SaveSettingLocal("ProductionTest", SettingLocal.ProductionTest.ToString()); //передача в конструкторе по умолчанию = "false";
                                SettingLocal.SaveSettingLocal("CountTimeTest", SettingLocal.CountTimeTest.ToString());

                                //после выхода в ProductionTest грузим информспот что аппарат не авторизован
                                Task.Run(() => { PlayList.SetPlayMedia(SettingLocal.FilePathForLogo, Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.NotActivate.ActivationBig, NotificationType.NotActivate)); });
                            }
                        }

                    }

                }
                catch { }
            }
            
            //считать температуру
            try
            {
                CountCheckBrigtness++;

                //моментальноя температура в C
                Temperature = Convert.ToInt32(File.ReadAllLines(SettingLocal.FilePathForTemp)[0]) / 1000;

                CheckTemp_Brightness.Calculate_Filtr(Temperature);
                // The filter is fed on every tick, but the brightness check runs only every
                // TimerCheckBrightness ticks.
                if (CountCheckBrigtness >= CheckTemp_Brightness.TimerCheckBrightness)
                {
                    CountCheckBrigtness = 0;                

                    CheckTemp_Brightness.checkTemperature();
                }
                
            }
            catch
            {
            }
            //задержка запуска при низкой покадровке
            try
            {
                if(!Display.ErrorI2C)
                {                
                //считываем состояние покадровика
                if (Display.ReadLowSpeed())
                {
                    // VLC "pause" toggles playback, so FlagPause tracks the state to avoid sending
                    // a second toggle.
                    flagLowSpeed = true;
                    if(FlagPause == false)
                    {
                        VLC.Send("pause");
                        Console.WriteLine("LowSpeed - YES Player send pause");
                        FlagPause = true;
                    }
                    
                }
                else
                {
                    // When low speed ends, playback resumes and the alarm is switched on after
                    // TimeOutMotorStart, off this thread.
                    if (flagLowSpeed == true)
                        {
                            flagLowSpeed = false;

                            if (FlagPause == true)
                            {
                                VLC.Send("pause");
                                Console.WriteLine("LowSpeed - NO Player send play");
                                FlagPause = false;
                            }
                        
                        //включим с задержкой
                        Task.Run(() => { Display.SetAlarm_ON(TimeOutMotorStart); });
                    }
                }
                }
                
            }
            catch
            {
            }

            //CRM report ERROR
            if (!Display.ErrorI2C)
            {

                try
                {
                    Display.ReadPowerRay();
                }
                catch
                { }


                //проверка отклонения оборотов двигателя
                if (Math.Abs(Engine_1.RPM - (int)Display.rpmI2C) > Engine_1.deviation)
                {
                    // Each error is raised once per occurrence. The flag stays set until the
                    // condition clears.
                    if (Flag_DEVIATION_ENGINE_SPEED == false)
                    {
                        //фиксируем одну ошибку
                        TimerStatisticCRM.Interval = 500;
                        Flag_DEVIATION_ENGINE_SPEED = true;
                        ErrorSetPlaylist();
                    }
                }
                else
                {
                    Flag_DEVIATION_ENGINE_SPEED = false;
                }

                if (Temperature >= 90)
                {
                    if (Flag_CRITICAL_TEMP == false)
                    {
                        //фиксируем одну ошибку
                        TimerStatisticCRM.Interval = 500;
                        Flag_CRITICAL_TEMP = true;
                        ErrorSetPlaylist();
                    }

                }
                else
                {
                    Flag_CRITICAL_TEMP = false;
                }
                                

                //для управляющей платы (KMULTIN v3)
                if (Display.VersionBoard > 2)
                {
                    if (Display.Error_3V > 0)
                    {
                        if (Flag_ERROR_3V_DROPPED == false)
                        {
                            //фиксируем одну ошибку
                            TimerStatisticCRM.Interval = 500;
                            Flag_ERROR_3V_DROPPED = true;
                            // A dropped supply rail also sets ModeRegistration to 2.
                            ModeRegistration = 2;
                            ErrorSetPlaylist();
                        }
                    }
                    else
                    {
                        Flag_ERROR_3V_DROPPED = false;
                    }
                }

                if (Display.VersionBoard > 2)
                {
                    if (Display.Error_5V > 0)
                    {

                        if (Flag_ERROR_5V_DROPPED == false)
                        {
                            //фиксируем одну ошибку
                            TimerStatisticCRM.Interval = 500;
                            Flag_ERROR_5V_DROPPED = true;
                            ModeRegistration = 2;                            
                            ErrorSetPlaylist();
                        }
                    }
                    else
                    {
                        Flag_ERROR_5V_DROPPED = false;
                    }
                }

                if (Display.VersionBoard > 2)
                {
                    if (Display.Error_ray_braked > 0)
                    {
                        if (Flag_ERROR_RAY_BREAKED == false)
                        {                            
                            TimerStatisticCRM.Interval = 500;
                            Flag_ERROR_RAY_BREAKED = true;
                            ErrorSetPlaylist();
                        }
                    }
                    else
                    {                        
                        Flag_ERROR_RAY_BREAKED = false;
                    }
                }
            }

            //реализуем задание RPM с учетом изменения среды (наличие продукта в зоне УСТ)
            //задаем RPM из расчета включения сенсора если: по 485 и нет CMD_CRM_SEND_RPM в очереди и Flag_SET_START_SPEED == false, 
            //необходимо учитывать что срабатывание Datчика начала Подсчета вернет таймер в 0
            try
            {
                // A pending RPM set is sent only when no start-speed set or speed wait is active.
                // Each send uses up one count.
                if (CountSetRPM > 0 && RS232.Flag_SET_START_SPEED == false && RS232.FlagWaitSpeed == false)
                { 
                    // Only algorithms 1, 3 and 4 send RPM here. For any other value, the count is
                    // not decremented.
                    switch (SettingLocal.RS485_Algoruthm)
            {
                            case 1:
                            case 3:
                            case 4:
                                Task.Run(() => { RS232Port.Eragon_SEND_RPM(SettingLocal.RPM_SET, false); });
                                
                                CountSetRPM--;
                                break;

                    }
                }
            }
            catch { }
        }        
        public static void Fsync()
        {
            // windows_OR_linux true means Windows. The shell helpers do nothing there.
            if(!(SettingLocal.windows_OR_linux))//linux only
            {
                Process FSyncproc = new Process();
                FSyncproc.StartInfo.FileName = "/bin/bash";
                // Flushes file system buffers without waiting for completion.
                FSyncproc.StartInfo.Arguments = "-c \" sync \"";
                FSyncproc.StartInfo.UseShellExecute = false;
                FSyncproc.StartInfo.RedirectStandardOutput = true;
                FSyncproc.Start();
            }
        }
        public static void BIN_BASH(string cmd)//linux only
        {
            if (!(SettingLocal.windows_OR_linux))
            {
                Process BINproc = new Process();
                BINproc.StartInfo.FileName = "/bin/bash";
                BINproc.StartInfo.Arguments = "-c \" " + cmd + " \"";
                BINproc.StartInfo.UseShellExecute = false;
                BINproc.StartInfo.RedirectStandardOutput = true;
                BINproc.Start();
            }
        }
        public static bool Check_NetworkNTPClien()
        {
            try
            {
                // Looks for either key name that timedatectl uses for the sync status. A "yes" on
                // either line means synced.
                string[] str_ntp_client = BIN_BASH_STDOUT("/usr/bin/timedatectl status").ToString().Split('\n').ToArray();
                foreach (string val in str_ntp_client)
                {
                    string[] sub_str = val.Split(':').ToArray();
                    sub_str[0] = sub_str[0].Replace(" ", string.Empty);
                    sub_str[1] = sub_str[1].Replace(" ", string.Empty);

                    //в ручном режиме sub_str[0] = NTPsynchronized
                    //в режиме timedatectl set-ntp true sub_str[0] = Systemclocksynchronized    
                    if (sub_str[0] == "NTPsynchronized" || sub_str[0] == "Systemclocksynchronized")
                    {
                        if (sub_str[1] == "yes")
                        {
                            return (true);
                        }
                    }
                }
                return (false);
            }
            catch
            {
                Console.WriteLine("ERROR Check NTP client");
                return (false);
            }
        }
        public static string Get_TimeSync()
        {
            string response = "";
            try
            {
                //выполним проверку работы Local NTP CLIENT
                if (RS232.FlagNTP_CRM)
                {
                    if (Check_NetworkNTPClien())
                    {
                        TimeSyncClient.TimeNTP = true;
                    }
                    else
                    {
                        TimeSyncClient.TimeNTP = false;
                    }
                }

                if (TimeSyncClient.TimeNTP || RS232.Flag485Sync)
                {
                    // Sync holds through NTP or through the RS485 bus, and the current UTC time is
                    // reported.
                    response = "OK;" + DateTime.UtcNow;
                }
                else
                {
                    response = "ERROR;" + SettingLocal.Local_NTP_Cient;
                    Console.WriteLine("ERROR : GET_SYNC_TIME");
                }
            }
            catch
            {
                response = "ERROR" + SettingLocal.Local_NTP_Cient;
                Console.WriteLine("ERROR : GET_SYNC_TIME");
            }
            return (response);
        }
        public static string Get_TimeZone()
        {
            try
            {
                //"System clock synchronized: yes\n              NTP service: active\n          RTC in local TZ: no\n" //status

                string[] str_time_zone = BIN_BASH_STDOUT("/usr/bin/timedatectl status").ToString().Split('\n').ToArray();
                // Expects the time zone on the fourth line of the timedatectl output. The name is
                // the part before the bracket.
                string[] str_time = str_time_zone[3].Split(':').ToArray();
                str_time[0] = str_time[0].Trim();
                if (str_time[0] == "Time zone")
                {

                    string[] str_zone = str_time[1].Split('(').ToArray();

                    str_zone[0] = str_zone[0].Trim();
                    return (str_zone[0]);
                }

            }
            catch
            {
                Console.WriteLine("Error Get_TimeZone");
                return ("");
            }
            return ("");
        }
        public static bool Set_TimeZone(string StrTimeZone)
        {
            try
            {
                StrTimeZone = StrTimeZone.Trim();

                //допускаем только имена часовых поясов
                if (!Regex.IsMatch(StrTimeZone, @"^[A-Za-z0-9_+\-/]+$"))
                {
                    return (false);
                }

                //выполним синхронизацию
                //timedatectl set-timezone Europe/Kiev
                //status.ToString().Trim() если есть ошибки - возвращаем 

                if (BIN_BASH_STDOUT("/usr/bin/timedatectl set-timezone " + StrTimeZone + " 2>&1").ToString().Trim() == "")
                {
                    return (true);
                }
            }
            catch
            {
                Console.WriteLine("Error Set_TimeZone");
                return (false);
            }
            return (false);
        }
        public static StringBuilder BIN_BASH_STDOUT(string cmd)//linux only
        {            
            StringBuilder outputBuilder = new StringBuilder();
            if (!(SettingLocal.windows_OR_linux))
            {
                Process BINproc = new Process();
                BINproc.StartInfo.FileName = "/bin/bash";
                BINproc.StartInfo.Arguments = "-c \" " + cmd + " \"";
                BINproc.StartInfo.UseShellExecute = false;
                BINproc.StartInfo.RedirectStandardOutput = true;

                // Output lines are collected as they arrive. The final null line at end of stream
                // still appends a newline.
                BINproc.OutputDataReceived += new DataReceivedEventHandler
                (
                    delegate (object sender, DataReceivedEventArgs e)
                    {
                        outputBuilder.Append(e.Data + "\n");
                    }
                );

                BINproc.Start();

                BINproc.BeginOutputReadLine();

                // Blocks until the command exits, so callers on timer threads wait for it.
                BINproc.WaitForExit();

                BINproc.CancelOutputRead();
            }
            return (outputBuilder);
        }
        private static void StartPlayer()
        {

            if (SettingLocal.windows_OR_linux)
            {
                // An already running player is killed and given 1 s before a new one starts.
                if (IsProcessOpen("vlc"))
                {
                    FindAndKillProcess("vlc");
                    Thread.Sleep(1000);
                }

                System.Diagnostics.Process process = new System.Diagnostics.Process();

                process.StartInfo = new System.Diagnostics.ProcessStartInfo("cmd.exe");
                // set up process properties

                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;

                process.StartInfo.WorkingDirectory = SettingLocal.cmdWorkingDirectory;

                //set StandardInput and start                        
                process.StartInfo.UseShellExecute = false;
                process.Start();
                // The configured commands are typed into cmd.exe and input is closed. The method
                // waits for the shell to exit.
                process.StandardInput.WriteLine(SettingLocal.cmdComands);
                process.StandardInput.Flush();
                process.StandardInput.Close();
                process.WaitForExit();

            }
            else
            {
                Process StartVLC = new Process();
                StartVLC.StartInfo.FileName = "/bin/bash";

                StartVLC.StartInfo.Arguments = "-c \" " + SettingLocal.cmdComands + " \"";
                StartVLC.StartInfo.UseShellExecute = false;
                StartVLC.StartInfo.RedirectStandardOutput = true;
                StartVLC.Start();
            }
        }

        private static void StartCRM()
        {
            if (!(SettingLocal.windows_OR_linux))
            {
                // The CRM is started at most once, and the method then waits for it.
                if (FlagStartCRM)
                {
                    FlagStartCRM = false;
                    Process StartCRM = new Process();
                    StartCRM.StartInfo.FileName = "/bin/bash";
                    StartCRM.StartInfo.Arguments = "-c \" " + SettingLocal.cmdCRM + " \"";
                    StartCRM.StartInfo.UseShellExecute = false;
                    StartCRM.StartInfo.RedirectStandardOutput = true;
                    StartCRM.Start();
                    WaitCRM();
                }
            }
        }

        private static void StartIR()
        {

            if (!(SettingLocal.windows_OR_linux))
            {
                Process StartIR = new Process();
                StartIR.StartInfo.FileName = "/bin/bash";

                StartIR.StartInfo.Arguments = "-c \" " + SettingLocal.cmdIR + " \"";
                StartIR.StartInfo.UseShellExecute = false;
                StartIR.StartInfo.RedirectStandardOutput = true;
                StartIR.Start();
            }
        }
        private static void IMMUTABLE(bool on, string pathFile)
        {
            if (!(SettingLocal.windows_OR_linux))
            {
                // Escapes single quotes for the inner single-quoted path, and double quotes for
                // the outer double-quoted bash argument.
                string safePath = (pathFile ?? "").Replace("'", "'\\''").Replace("\"", "\\\"");
                Process StartCRM = new Process();
                StartCRM.StartInfo.FileName = "/bin/bash";
                if (on)
                {
                    StartCRM.StartInfo.Arguments = "-c \" /usr/bin/chattr +i '" + safePath + "' \"";
                }
                else
                {
                    StartCRM.StartInfo.Arguments = "-c \" /usr/bin/chattr -i '" + safePath + "' \"";
                }
                StartCRM.StartInfo.UseShellExecute = false;
                StartCRM.StartInfo.RedirectStandardOutput = true;
                StartCRM.Start();
                // A short pause so the attribute change has a chance to finish before the caller
                // continues.
                Thread.Sleep(100);
            }
        }

        public static bool IsProcessOpen(string name)
        {
            // Matches any process whose name contains the text.
            return Process.GetProcesses().Any(clsProcess => clsProcess.ProcessName.Contains(name)); 
        }

        public static bool FindAndKillProcess(string name)
        {
            foreach (Process clsProcess in Process.GetProcesses())
            {
                // Kills only the first process whose name starts with the text, so a second match
                // stays running.
                if (clsProcess.ProcessName.StartsWith(name))
                {
                    clsProcess.Kill();
                    return true;
                }
            }
            return false;
        }
    }
}
