/*
 * Keeps a TCP session from a device to a server on port 1285 and exchanges newline-terminated JSON
 * messages, each encrypted by Code with a key string. Connect opens the socket, arms the receive
 * callback and sends the device name and signature encrypted with OpenKey. OnRecievedData treats
 * the first reply as the session key CryptKey, then decrypts, license-checks and dispatches each
 * request, handing off to OnRecievedFile when a 2001 or 2008 request announces an incoming file.
 * Failures raise OnConnectErrorMessage and set FLAG_RECONNECT, which a one-second timer polls to
 * reconnect. When constructed with flagReciveIP, a UDP listener on port 4001 can change HostOrIP,
 * and a two-second ping timer drops the connection after repeated failed pings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.IO;   //работа с файлами
using System.Threading;
using System.Collections;



namespace ClientDll
{
    /// <summary>
    /// Receives the request that OnRecievedData decoded, or the answer it built in its place.
    /// </summary>
    public delegate void OnReceive(RequestAnswer request);
    /// <summary>
    /// The reason is one of the fixed uppercase strings raised by the methods below, such as
    /// "SERVER_DISCONNECTED" or "DEVICE_BUZY".
    /// </summary>
    public delegate void OnConnectError(string reason);

    public class ClassSock
    {
        /// <summary>
        /// Raised from OnRecievedData when a file transfer starts and after each dispatched
        /// request; only the final dispatch guards against handler exceptions.
        /// </summary>
        public event OnReceive OnReceiveMessage;
        /// <summary>
        /// Invoked directly at every failure site with no null check, so a handler must be attached
        /// before Connect, any send or any receive.
        /// </summary>
        public event OnConnectError OnConnectErrorMessage;
        /// <summary>
        /// Session key decoded from the server's first reply and used to encrypt and decrypt all
        /// later TCP traffic; it is static, so every instance shares the last key received.
        /// </summary>
        private static string CryptKey = "";
        /// <summary>
        /// Static busy marker set when an outgoing file send starts and cleared only by Connect or
        /// by a 2007 request; while it is true every file send answers with a 3003 "DEVICE_BUZY"
        /// message instead.
        /// </summary>
        public static bool FlagSendSocketFile = false;
        /// <summary>
        /// Directory prefix joined to file names by plain string concatenation, so it needs its own
        /// trailing separator; used for sending and for 2001 downloads.
        /// </summary>
        public string FilePathForMedia = "";
        /// <summary>
        /// Same rule as FilePathForMedia, but used by SendSocketFile2 and by 2008 downloads.
        /// </summary>
        public string FilePathForPlaylist = "";
        private SerializationJson SerializationAnswer = new SerializationJson();
        private Socket m_sock;
        /// <summary>
        /// Target of every normal TCP read; each read can fill up to 131072 bytes.
        /// </summary>
        private byte[] m_byBuff = new byte[131072];
        /// <summary>
        /// Accumulates consecutive reads until they decrypt and deserialize to one message;
        /// workBuffLen is the number of valid bytes in it.
        /// </summary>
        private byte[] workBuff = new byte[131072];
        /// <summary>
        /// Set to 1 through 5 by the failure site that fired last, so a caller can tell which step
        /// failed.
        /// </summary>
        public byte ErrorConnect = 0;
        private int workBuffLen = 0;
        /// <summary>
        /// False until the first reply after Connect arrives; that reply is handled as the key
        /// exchange rather than as a request.
        /// </summary>
        private bool FlagConnection = false;
        /// <summary>
        /// File data is read in chunks of at most 1024 bytes into this buffer.
        /// </summary>
        private byte[] m_byBuff_File = new byte[1024];
        /// <summary>
        /// Key from the license object, used to encrypt the login line and to decrypt UDP
        /// announcements.
        /// </summary>
        public string  OpenKey = "";
        public string  DeviceName = "";       
        public string  DeviceSignatute = "";
        /// <summary>
        /// Both timers are static, so constructing another instance replaces them for all
        /// instances.
        /// </summary>
        private static System.Timers.Timer TimerPing;
        private static System.Timers.Timer TimerReconnect;

        /// <summary>
        /// Set by SendCallback when the asynchronous send fails, and reset by SendSocketFile and
        /// SendSocketFile2 before each send.
        /// </summary>
        private bool FlagErrorSendAsync = false;

        public string HostOrIP = "";
        /// <summary>
        /// Remembered so that a reconnect either parses HostOrIP directly or resolves it through
        /// DNS.
        /// </summary>
        private bool flagIPAddress = false;
        /// <summary>
        /// Reconnect request polled by OnTimerReconnect every second; any failure path sets it.
        /// </summary>
        private bool FLAG_RECONNECT = false;
        /// <summary>
        /// Marks a Connect in progress so the reconnect timer does not start a second one.
        /// </summary>
        bool FlagConnect = false;
        /// <summary>
        /// Count of consecutive failed pings; any UDP datagram also resets it to zero.
        /// </summary>
        private int ErrorPing = 0;
        private UdpClient clientUDP = null;
        bool flagIP = false;
        /// <summary>
        /// Signalled by both send callbacks when a send completes.
        /// </summary>
        static ManualResetEvent sendDone = new ManualResetEvent(false);
        private static Code CodeAnswer = new Code();
        private license License = new license("");
        /// <summary>
        /// True while SendSocketFile or SendSocketFile2 waits for its send callback; it raises the
        /// ping failure limit from 3 to 8.
        /// </summary>
        private bool FlagSendFile = false;
        /// <summary>
        /// When set and the session is established, every receive callback first pauses 2 seconds.
        /// </summary>
        public bool FlagSleep = false;
        /// <summary>
        /// Integer taken from the message field of a 4003 UDP announcement; it is clamped to zero
        /// or more.
        /// </summary>
        public int TimeSync = 0;
        
        /// <summary>
        /// Loads OpenKey and creates the reconnect timer, which stays disabled until the first
        /// Connect. With flagReciveIP it also creates the ping timer and binds a UDP socket to port
        /// 4001 with ReuseAddress, which lets other sockets bind the same port. Any failure while
        /// binding is swallowed, so clientUDP can stay null or unbound without any error being
        /// reported.
        /// </summary>
        public ClassSock(string DevName, string Signatute, bool flagReciveIP)
        {            
            // Any address and port 0 act as wildcards in DataReceived, so datagrams from every
            // sender are accepted.
            IPEndPoint epRemote = new IPEndPoint(IPAddress.Any, 0);
            OpenKey = License.GetOpenKey();
            DeviceName = DevName;
            DeviceSignatute = Signatute;
            SetTimerReconnect();          
            if (flagReciveIP)
            {                                
                SetTimerPing();

                flagIP = flagReciveIP;
                try
                {
                    IPEndPoint epLocal = new IPEndPoint(IPAddress.Any, 4001);
                    clientUDP = new UdpClient();
                    clientUDP.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    clientUDP.Client.Bind(epLocal);
                    UdpState state = new UdpState(clientUDP, epRemote);
                    clientUDP.BeginReceive(DataReceived, state);
                }
                catch
                {
                }                
            }
        }

        /// <summary>
        /// Listens on its own UDP socket on port 4001 for one datagram, for up to 3 seconds. It
        /// returns "NO" when nothing arrives or the datagram decodes to a code other than 4003. It
        /// returns the host string carried in a 4003 message, and "YES" when decryption or
        /// deserialization throws. Creating the socket on 4001 is not inside the try, so a bind
        /// failure leaves this method as an exception.
        /// </summary>
        public string CheckAnotherCore()
        {
            string sAns = "NO";

            // Какое-то время ответа от сервера - таймаут(количество секунд):
            TimeSpan timeout = TimeSpan.FromSeconds(3);
            using (UdpClient client = new UdpClient(4001))
            {
                IAsyncResult task = client.BeginReceive(null, null);
                // WaitOne returns after the timeout even when nothing arrived; IsCompleted then
                // chooses between reading the datagram and answering "NO".
                task.AsyncWaitHandle.WaitOne(timeout);
                if (task.IsCompleted)
                {
                    try
                    {
                        IPEndPoint epRemote = null;
                        byte[] receivedData = client.EndReceive(task, ref epRemote);
                        // UDP announcements are encrypted with OpenKey, not the session key,
                        // because they arrive outside any TCP session.
                        string ss = CodeAnswer.Decrypt(receivedData, OpenKey);
                        RequestAnswer RequestClientAnswer = (RequestAnswer)SerializationAnswer.DeSerialization(ss);

                        if (RequestClientAnswer.code == CodeAnswer.ListsCode[4003].code)
                        {
                            string HostOrIP = System.Text.Encoding.UTF8.GetString(RequestClientAnswer.Data);
                            sAns = HostOrIP;
                        }
                    }
                    catch
                    {
                        sAns = "YES";
                    }
                }
                else
                {
                    sAns = "NO";
                }
            }
            return sAns;
        }
        
        
        //============= работа с сервером
        private bool REConnect()
        {            
            if (!Connect(HostOrIP, flagIPAddress))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// A readable socket with no bytes available means the peer has closed the connection. For
        /// example, Poll true with Available 0 gives false, while Poll false gives true. Any
        /// exception also gives false.
        /// </summary>
        public static bool IsConnected(Socket socket)
        {
            try
            {
                return !(socket.Poll(1, SelectMode.SelectRead) && socket.Available == 0);
            }
            catch { return false; }
        }

        /// <summary>
        /// Same closed-peer test as IsConnected, waiting up to 1000 microseconds, but exceptions
        /// from Poll or Available are not caught here.
        /// </summary>
        public static bool SocketConnected(Socket s)
        {
            bool part1 = s.Poll(1000, SelectMode.SelectRead);
            bool part2 = (s.Available == 0);
            if (part1 && part2)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Closes any previous socket, opens a new non-blocking one to port 1285, waits up to 5
        /// seconds for the connection, then arms the receive callback and sends the login line. It
        /// returns true on success, and false after raising an error and setting FLAG_RECONNECT. If
        /// FlagConnect is already set, the else branch clears FlagConnect and FLAG_RECONNECT and
        /// returns true without touching the socket.
        /// </summary>
        public bool Connect(string ServerHostOrIP, bool flagIPAddr)
        {
            FlagSendFile = false;

            FLAG_RECONNECT = false;
            // Every call re-enables the reconnect timer, so even a failed first attempt is retried
            // once per second.
            TimerReconnect.Enabled = true;

            if (!FlagConnect)
            {
                FlagConnect = true;

                // An empty argument keeps the previous HostOrIP, which is how REConnect can reuse
                // it.
                if (ServerHostOrIP != "")
                {
                    HostOrIP = ServerHostOrIP;
                }

                flagIPAddress = flagIPAddr;

                FlagConnection = false;
                // A new session starts with the key exchange again, and with no outgoing file
                // marked busy.
                FlagSendSocketFile = false;

                try
                {
                    if ((m_sock != null) && (m_sock.Connected))
                    {
                        m_sock.Shutdown(SocketShutdown.Both);
                        m_sock.Close();
                        Thread.Sleep(100); 
                    }
                    if (m_sock != null)
                    {
                        m_sock.Dispose();
                    }
                    Thread.Sleep(100);

                    m_sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp); //1. create socket

                    IPEndPoint ipLocalEnd;
                    if (flagIPAddr)
                    {
                        ipLocalEnd = new IPEndPoint(IPAddress.Parse(ServerHostOrIP), 1285);
                    }
                    else
                    {
                        // GetIPAddress returns an empty string when the name has no IPv4 address;
                        // IPAddress.Parse then throws, and the error path with ERROR_CONNECTED is
                        // taken.
                        ipLocalEnd = new IPEndPoint(IPAddress.Parse(GetIPAddress(ServerHostOrIP)), 1285);
                    }
                    
                    m_sock.Blocking = false;
                    // The wait result is ignored; m_sock.Connected afterwards decides success, so
                    // a connect still pending after 5 seconds counts as a failure.
                    m_sock.BeginConnect(ipLocalEnd, null, null).AsyncWaitHandle.WaitOne(5000, false);
                    if (m_sock.Connected)
                    {
                        try
                        {
                            Thread.Sleep(100);
                            // The receive is armed before the login is sent, so the server's key
                            // reply is caught by OnRecievedData.
                            SetupRecieveCallback(m_sock);
                            // The login line is "name signature" plus a newline, encrypted with
                            // OpenKey because CryptKey is not known yet.
                            byte[] loginBytes = CodeAnswer.Encrypt(DeviceName + " " + DeviceSignatute + "\n", OpenKey);
                            m_sock.Send(loginBytes, loginBytes.Length, SocketFlags.None);
                        }
                        catch
                        {
                            OnConnectErrorMessage("UNABLE_TO_CONNECT");
                            FLAG_RECONNECT = true;

                            FlagConnect = false;
                            return false;
                        }

                        // The ping watchdog runs only in UDP mode, where the constructor created
                        // TimerPing.
                        if (flagIP)
                        {
                            TimerPing.Enabled = true;
                        }                        

                        FLAG_RECONNECT = false;
                        FlagConnect = false;
                    }
                    else
                    {
                        OnConnectErrorMessage("UNABLE_TO_CONNECT");
                        FLAG_RECONNECT = true;

                        FlagConnect = false;
                        return false;
                    }
                }
                catch
                {
                    OnConnectErrorMessage("ERROR_CONNECTED");
                    ErrorConnect = 1;
                    FLAG_RECONNECT = true;

                    FlagConnect = false;
                    return false;
                }
            }
            else
            {
                FLAG_RECONNECT = false;
                FlagConnect = false;
            }

            return true;
        }

        /// <summary>
        /// Fires every 2 seconds and is enabled only after a successful Connect.
        /// </summary>
        private void SetTimerPing()
        {
            TimerPing = new System.Timers.Timer(2000);
            TimerPing.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedPingEvent);
            TimerPing.AutoReset = true;
            TimerPing.Enabled = false;           
        }

        /// <summary>
        /// Fires every second; OnTimerReconnect acts only when FLAG_RECONNECT is set.
        /// </summary>
        private void SetTimerReconnect()
        {
            TimerReconnect = new System.Timers.Timer(1000);
            TimerReconnect.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerReconnect);
            TimerReconnect.AutoReset = true;
            TimerReconnect.Enabled = false;           
        }

        private static void TimerPing_Stop()
        {
        }
        private static void TimerPing_Start()
        {
            TimerPing.Enabled = true;
        }

        /// <summary>
        /// Runs on a timer thread. The flag is cleared before REConnect, so a failed attempt sets
        /// it again and the next tick retries. Ticks that arrive while a Connect is in progress are
        /// skipped.
        /// </summary>
        private void OnTimerReconnect(object source, System.Timers.ElapsedEventArgs e)
        {
            if (FLAG_RECONNECT)
            {                             
                if (!FlagConnect)
                {
                    FLAG_RECONNECT = false;
                    REConnect();
                }             
            }
        }

        /// <summary>
        /// Pings HostOrIP with a 1500 ms timeout and counts consecutive failures. While a file is
        /// being sent (FlagSendFile) or received (bWrite not null), 8 failures, about 16 seconds,
        /// are tolerated. Otherwise 3 failures, about 6 seconds, trigger Disconnect1. Only the idle
        /// branch catches an exception from Ping.Send, and there it disconnects at once.
        /// </summary>
        private void OnTimedPingEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            if (FlagSendFile)
            {
                Ping pinger = new Ping();
                PingReply reply = pinger.Send(HostOrIP, 1500);

                if (reply.Status != IPStatus.Success)
                {                
                    ErrorPing++;
                    if (ErrorPing >= 8)
                    {
                        ErrorPing = 0;

                        StopTimerPing();

                        // Disconnect1 sets FLAG_RECONNECT, so the reconnect timer takes over from
                        // here.
                        Disconnect1();
                    }
                }
                else
                {
                    ErrorPing = 0;
                }
            }
            else if (bWrite != null)
            {
                Ping pinger = new Ping();
                PingReply reply = pinger.Send(HostOrIP, 1500);

                if (reply.Status != IPStatus.Success)
                {
                    ErrorPing++;
                    if (ErrorPing >= 8)
                    {
                        ErrorPing = 0;

                        StopTimerPing();

                        Disconnect1();
                    }
                }
                else
                {
                    ErrorPing = 0;
                }               
            }
            else
            {
                Ping pinger = new Ping();
                PingReply reply;
                try
                {
                    reply = pinger.Send(HostOrIP, 1500);
                }
                catch
                {
                    ErrorPing = 0;

                    StopTimerPing();

                    Disconnect1();

                    return;
                }
                
                if (reply.Status != IPStatus.Success)
                {
                    ErrorPing++;
                    if (ErrorPing >= 3)
                    {
                        ErrorPing = 0;

                        StopTimerPing();
                        Disconnect1();
                    }
                }
                else
                {
                    ErrorPing = 0;                    
                }
            }            
        }

        private void StopTimerPing()
        {          
        }

        /// <summary>
        /// Returns the first IPv4 address that DNS gives for the name, or an empty string if there
        /// is none; DNS lookup errors propagate to the caller.
        /// </summary>
        public static string GetIPAddress(string hostname)
        {
            foreach (IPAddress ipa in Dns.GetHostEntry(hostname).AddressList)
                if (ipa.AddressFamily == AddressFamily.InterNetwork)
                    return ipa.ToString();
            return string.Empty;
        }

        /// <summary>
        /// BeginConnect-style callback with the socket as its state. It arms the receive, waits 1
        /// second, then sends the same login line as Connect. A socket that did not connect sets
        /// ErrorConnect to 2, and an exception sets it to 3; both set FLAG_RECONNECT.
        /// </summary>
        private void OnConnect(IAsyncResult ar)
        {
            Socket sock = (Socket)ar.AsyncState;            

            try
            {
                if (sock.Connected)
                {                    
                    SetupRecieveCallback(sock);
                }
                else
                {
                    ErrorConnect = 2;
                    OnConnectErrorMessage("UNABLE_TO_CONNECT");
                    FLAG_RECONNECT = true;
                    return;
                }

                Thread.Sleep(1000);

                byte[] byData = CodeAnswer.Encrypt(this.DeviceName + " " +
                                        this.DeviceSignatute + "\n", OpenKey);

                m_sock.Send(byData, byData.Length, SocketFlags.None);
            }
            catch
            {
                ErrorConnect = 3;
                OnConnectErrorMessage("UNUSUAL_ERROR!");
                FLAG_RECONNECT = true;
            }
        }

        /// <summary>
        /// Posts the single outstanding receive into m_byBuff, handled by OnRecievedData. Each path
        /// in OnRecievedData that keeps the session alive calls this again, because nothing else
        /// re-arms it. On failure it sets ErrorConnect to 4 and requests a reconnect.
        /// </summary>
        private bool SetupRecieveCallback(Socket sock)
        {
            try
            {
                AsyncCallback recieveData = new AsyncCallback(OnRecievedData);
                sock.BeginReceive(m_byBuff, 0, m_byBuff.Length, SocketFlags.None, recieveData, sock);
                return true;

            }
            catch
            {
                ErrorConnect = 4;
                OnConnectErrorMessage("SETUP_RECIEVE_DATA_FAILD");
                FLAG_RECONNECT = true;
                return false;
            }
        }

        /// <summary>
        /// Asks for at most the bytes still expected, capped at 1024, so a read never takes bytes
        /// that follow the file on the stream. For example, with 2500 bytes remaining the reads are
        /// 1024, 1024 and 452. On failure it sets ErrorConnect to 5 but does not request a
        /// reconnect.
        /// </summary>
        private bool SetupRecieveFile(Socket sock)
        {
            try
            {
                AsyncCallback recieveData = new AsyncCallback(OnRecievedFile);
                int size = lenght_File > 0 ? Math.Min(m_byBuff_File.Length, lenght_File) : m_byBuff_File.Length;
                sock.BeginReceive(m_byBuff_File, 0, size, SocketFlags.None, recieveData, sock);
                return true;
            }

            catch
            {
                ErrorConnect = 5;
                OnConnectErrorMessage("SETUP_RECIEVE_FILE_FAILD");
                return false;
            }           
        }

        /// <summary>
        /// Rejects rooted paths and any segment that is exactly ".." after trimming, splitting on
        /// both slash kinds. For example, "a\b.mp4" passes, while "x/../y" and "C:\y" fail. An
        /// empty name passes.
        /// </summary>
        private static bool IsRelativeFileName(string name)
        {
            if (name.Length > 0 && Path.IsPathRooted(name))
            {
                return false;
            }
            foreach (string part in name.Split('\\', '/'))
            {
                if (part.Trim() == "..")
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Creates the parent folder of the target file if it is missing, and ignores errors. For a
        /// path without a directory part the name is empty, and the swallowed exception from
        /// CreateDirectory leaves nothing created.
        /// </summary>
        private void CreateDirectoryFromPath(string path)
        {
            string DirectoryPath = System.IO.Path.GetDirectoryName(path);
            if (!Directory.Exists(DirectoryPath))
            {
                try { Directory.CreateDirectory(DirectoryPath); }
                catch { }              
            }
        }
        
        /// <summary>
        /// Callback for each file chunk. It appends the bytes to bWrite, lowers lenght_File and
        /// adds to P. When the percentage P/L*100 has grown by at least one point since the last
        /// report, it sends a 3001 progress message encrypted with CryptKey. It re-arms itself
        /// until lenght_File reaches zero; that zero releases the waiting loop in OnRecievedData,
        /// which finishes the transfer and resumes normal receiving.
        /// </summary>
        public void OnRecievedFile(IAsyncResult ar) //ПРИЕМ ФАЙЛОВ
        {
            Socket sock = (Socket)ar.AsyncState;
            ArrayList DevList = new ArrayList();
            DevList.Add(DeviceName);
            try
            {
                string szAnsw = "";
                int bytesRead = sock.EndReceive(ar);
                              
                if (bytesRead > 0)
                {
                    if (lenght_File > 0)
                    {
                        bWrite.Write(m_byBuff_File, 0, bytesRead);

                        lenght_File -= bytesRead;
                        P += bytesRead;
                        countResive++;
                        // For example, with L = 200000 the reads of 1024 bytes reach 1.024 percent
                        // after 2048 bytes, and "1.0" is reported.
                        float Persent = ((float)P / (float)L) * 100;                        
                        if (Persent - PersentPrev >= 1)
                        {                                
                            PersentPrev = Persent;
                            countResive = 0;

                            RequestAnswer Res = new RequestAnswer(CodeAnswer.ListsCode[3001].code, DevList,
                                       CodeAnswer.ListsCode[3001].message, System.Text.Encoding.UTF8.GetBytes(Persent.ToString("0.0")));
                            szAnsw = SerializationAnswer.Serialization(Res) + "\n";
                            sock.Send(CodeAnswer.Encrypt(szAnsw, CryptKey));

                            // Closing flushes what was written so far to disk; reopening in Append
                            // mode continues at the end, and this happens only while bytes are
                            // still expected.
                            if (bWrite != null) { bWrite.Close(); }
                            if (lenght_File > 0)
                            {
                                bWrite = new BinaryWriter(File.Open(NameFile, FileMode.Append));
                            }
                        }

                        if (lenght_File > 0)
                        {
                            // If the next read cannot be armed, the transfer is abandoned: the
                            // zeroed count releases OnRecievedData's loop and the partial file is
                            // deleted.
                            if (!SetupRecieveFile(sock))
                            {
                                lenght_File = 0;
                                if (bWrite != null) { bWrite.Close(); }
                                if (File.Exists(NameFile))
                                {
                                    File.Delete(NameFile);
                                }

                                Array.Copy(m_byBuff_File, 0, m_byBuff, 0, m_byBuff_File.Length);
                                OnRecievedData(ar); 
                            }
                        }
                    }
                    else
                    {
                        // Data arriving with no bytes expected is copied into m_byBuff and handed
                        // to the normal receive handler with the same async result.
                        lenght_File = 0;
                        if (bWrite != null) { bWrite.Close(); }

                        Array.Copy(m_byBuff_File, 0, m_byBuff, 0, m_byBuff_File.Length);
                        OnRecievedData(ar); 
                    }
                }
                else
                {
                    // Zero bytes read means the server closed the stream. The partial file is
                    // removed, and lenght_File = 0 lets the waiting loop in OnRecievedData exit.
                    lenght_File = 0;

                    StopTimerPing();

                    if (bWrite != null) { bWrite.Close(); }
                    if (File.Exists(NameFile))
                    {
                        File.Delete(NameFile);
                    }                   
                    OnConnectErrorMessage("SERVER_DISCONNECTED");
                    FLAG_RECONNECT = true;
                }
            }
            catch
            {
                // A failed read also drops the partial file, but unlike the zero-byte case it does
                // not set FLAG_RECONNECT.
                lenght_File = 0;

                StopTimerPing();

                if (bWrite != null) { bWrite.Close(); }
                if (File.Exists(NameFile))
                {
                    File.Delete(NameFile);
                }

                OnConnectErrorMessage("FILE_RECIVE_CANSEL");
            }
        }           

        /// <summary>
        /// Completes BeginSendFile and signals sendDone; any exception, including one from a closed
        /// socket, is ignored.
        /// </summary>
        private static void AsynchronousFileSendCallback(IAsyncResult ar)
        {
            try
            {
                ((Socket)ar.AsyncState).EndSendFile(ar);
                sendDone.Set();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Announces the file with a 3006 message carrying "name/length", then streams it with
        /// BeginSendFile without loading it into memory. It sets FlagSendSocketFile but not
        /// FlagSendFile, so the ping watchdog keeps its idle limit of 3. If a send is already
        /// marked busy, it replies with a 3003 "DEVICE_BUZY" message and returns false.
        /// </summary>
        private bool SendSocketFile3(string FileName)
        {
            string Filepath = FilePathForMedia; 
            ArrayList DevList = new ArrayList();
            DevList.Add(DeviceName);
            try
            {
                if (FlagSendSocketFile)
                {
                    RequestAnswer Req = new RequestAnswer(CodeAnswer.ListsCode[3003].code, DevList,
                                                       CodeAnswer.ListsCode[3003].message, System.Text.Encoding.UTF8.GetBytes("DEVICE_BUZY"));
                    string szz = SerializationAnswer.Serialization(Req) + "\n";
                    m_sock.Send(CodeAnswer.Encrypt(szz, CryptKey));
                    OnConnectErrorMessage("DEVICE_BUZY");
                    return false;
                }
                if (FileName == "")
                {
                    OnConnectErrorMessage("FILE_NAME_ERROR");
                    return false;
                }
                
                // FileInfo.Length throws for a missing file, which ends in the catch with
                // "SEND_FILE_ERROR".
                FileInfo TheFileInfo = new FileInfo(Filepath + FileName); //размер файла
                String FiLen = TheFileInfo.Name + "/" + TheFileInfo.Length;
                RequestAnswer Request = new RequestAnswer(CodeAnswer.ListsCode[3006].code, DevList,
                                       CodeAnswer.ListsCode[3006].message, System.Text.Encoding.UTF8.GetBytes(FiLen));
                String szRequest = SerializationAnswer.Serialization(Request) + "\n";

                if (m_sock != null)
                {
                    FlagSendSocketFile = true;

                    // The short pauses separate the announcement from the file bytes on the
                    // stream; both go through the same socket.
                    Thread.Sleep(10);
                    m_sock.Send(CodeAnswer.Encrypt(szRequest, CryptKey));
                    Thread.Sleep(50);
                    m_sock.BeginSendFile(Filepath + FileName, null, null, TransmitFileOptions.UseDefaultWorkerThread, new AsyncCallback(AsynchronousFileSendCallback), m_sock);
                } 
            }
            catch 
            {
                StopTimerPing();
                OnConnectErrorMessage("SEND_FILE_ERROR");
                FLAG_RECONNECT = true;

                return false;
            }
            return true;
        }

        /// <summary>
        /// Like SendSocketFile3, but reads the whole media file into one array sized to its length
        /// and sends it with a single BeginSend. FlagSendFile stays true until SendCallback runs,
        /// which keeps the ping watchdog at 8 tolerated failures during the send. It returns true
        /// once the send is started, not once it finishes.
        /// </summary>
        public bool SendSocketFile(string FileName)
        {
            string Filepath = FilePathForMedia;
            ArrayList DevList = new ArrayList();
            DevList.Add(DeviceName);            
            try
            {
                if (FlagSendSocketFile)
                {
                    RequestAnswer Req = new RequestAnswer(CodeAnswer.ListsCode[3003].code, DevList,
                                                       CodeAnswer.ListsCode[3003].message, System.Text.Encoding.UTF8.GetBytes("DEVICE_BUZY"));
                    string szz = SerializationAnswer.Serialization(Req) + "\n";
                    m_sock.Send(CodeAnswer.Encrypt(szz, CryptKey));
                    OnConnectErrorMessage("DEVICE_BUZY");
                    return false;
                }
                if (FileName == "")
                {
                    OnConnectErrorMessage("FILE_NAME_ERROR");
                    return false;
                }

                FileInfo TheFileInfo = new FileInfo(Filepath + FileName); //размер файла
                String FiLen = TheFileInfo.Name + "/" + TheFileInfo.Length;
                RequestAnswer Request = new RequestAnswer(CodeAnswer.ListsCode[3006].code, DevList,
                                       CodeAnswer.ListsCode[3006].message, System.Text.Encoding.UTF8.GetBytes(FiLen));
                String szRequest = SerializationAnswer.Serialization(Request) + "\n";

                long fileLen = TheFileInfo.Length;
                int bytesRead = 0;
                // The buffer holds the entire file, so memory use grows with file size.
                byte[] downBuffer = new byte[fileLen];

                if (m_sock != null)
                {
                    FlagSendFile = true;
                    FlagSendSocketFile = true;

                    Thread.Sleep(10);
                    m_sock.Send(CodeAnswer.Encrypt(szRequest, CryptKey));
                    Thread.Sleep(50);
                    FlagErrorSendAsync = false;
                    if (File.Exists(Filepath + FileName))
                    {
                        using (BinaryReader fStream = new BinaryReader(File.Open(Filepath + FileName, FileMode.Open)))
                        {
                            fStream.BaseStream.Position = 0;
                            bytesRead = fStream.Read(downBuffer, 0, downBuffer.Length);
                            SendAsync(m_sock, downBuffer, bytesRead);

                            // This reflects only a callback that has already completed by now; a
                            // later failure only clears FlagSendFile and sets the flag, which the
                            // next send resets.
                            if (FlagErrorSendAsync)
                            {
                                StopTimerPing();
                                OnConnectErrorMessage("SERVER_DISCONNECTED");
                                FLAG_RECONNECT = true;
                                return false;
                            }
                        }
                    }
                }                
            }
            catch 
            {
                StopTimerPing();
                OnConnectErrorMessage("SEND_FILE_CANSEL");
                FLAG_RECONNECT = true;

                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a request from the code and message that ListsCode holds for CMD_CORE, with Data
        /// encoded as UTF-8 or left null. It returns true only when Send returns 0.
        /// </summary>
        public bool SendSocketCommand(int CMD_CORE, ArrayList DevList, string Data)
        {
            RequestAnswer Request;
            if (Data == null)
            {
                Request = new RequestAnswer(CodeAnswer.ListsCode[CMD_CORE].code, DevList,
                   CodeAnswer.ListsCode[CMD_CORE].message, null);
            }
            else
            {
                Request = new RequestAnswer(CodeAnswer.ListsCode[CMD_CORE].code, DevList,
                   CodeAnswer.ListsCode[CMD_CORE].message, System.Text.Encoding.UTF8.GetBytes(Data));
            }

            if (Send(Request) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same flow as SendSocketFile, but reads from FilePathForPlaylist and announces the file
        /// with code 3009.
        /// </summary>
        public bool SendSocketFile2(string FileName)
        {
            string Filepath = FilePathForPlaylist;

            ArrayList DevList = new ArrayList();
            DevList.Add(DeviceName);

            try
            {
                if (FlagSendSocketFile)
                {
                    RequestAnswer Req = new RequestAnswer(CodeAnswer.ListsCode[3003].code, DevList,
                                                       CodeAnswer.ListsCode[3003].message, System.Text.Encoding.UTF8.GetBytes("DEVICE_BUZY"));
                    string szz = SerializationAnswer.Serialization(Req) + "\n";
                    m_sock.Send(CodeAnswer.Encrypt(szz, CryptKey));
                    OnConnectErrorMessage("DEVICE_BUZY");
                    return false;
                }
                if (FileName == "")
                {
                    OnConnectErrorMessage("FILE_NAME_ERROR");
                    return false;
                }
                FileInfo TheFileInfo = new FileInfo(Filepath + FileName); //размер файла
                String FiLen = TheFileInfo.Name + "/" + TheFileInfo.Length;
                RequestAnswer Request = new RequestAnswer(CodeAnswer.ListsCode[3009].code, DevList,
                                       CodeAnswer.ListsCode[3009].message, System.Text.Encoding.UTF8.GetBytes(FiLen));
                String szRequest = SerializationAnswer.Serialization(Request) + "\n";

                long fileLen = TheFileInfo.Length;
                int bytesRead = 0;
                byte[] downBuffer = new byte[fileLen];

                if (m_sock != null)
                {
                    FlagSendFile = true;
                    FlagSendSocketFile = true;

                    Thread.Sleep(10);
                    m_sock.Send(CodeAnswer.Encrypt(szRequest, CryptKey));
                    Thread.Sleep(50);
                    FlagErrorSendAsync = false;
                    if (File.Exists(Filepath + FileName))
                    {
                        using (BinaryReader fStream = new BinaryReader(File.Open(Filepath + FileName, FileMode.Open)))
                        {
                            fStream.BaseStream.Position = 0;
                            bytesRead = fStream.Read(downBuffer, 0, downBuffer.Length);
                            SendAsync(m_sock, downBuffer, bytesRead);

                            if (FlagErrorSendAsync)
                            {
                                StopTimerPing();
                                OnConnectErrorMessage("SERVER_DISCONNECTED");
                                FLAG_RECONNECT = true;
                                return false;
                            }
                        }
                    }
                }
            }
            catch
            {
                StopTimerPing();
                OnConnectErrorMessage("SEND_FILE_CANSEL");
                FLAG_RECONNECT = true;

                return false;
            }
            return true;
        }

        /// <summary>
        /// The socket is passed as the async state so SendCallback can complete the send.
        /// </summary>
        private void SendAsync(Socket client, byte[] downBuffer, int bytesSize)
        {
            client.BeginSend(downBuffer, 0, bytesSize, 0, new AsyncCallback(SendCallback), client);
        }

        /// <summary>
        /// Once a failure is flagged, later callbacks return at once. Success signals sendDone.
        /// Both outcomes clear FlagSendFile, so the ping limit returns to 3.
        /// </summary>
        private void SendCallback(IAsyncResult ar)
        {
            if (FlagErrorSendAsync)
            {
                return;
            }
            try
            {
                Socket client = (Socket)ar.AsyncState;
                int bytesSent = client.EndSend(ar);
                sendDone.Set();

                FlagSendFile = false;
            }
            catch
            {
                FlagSendFile = false;
                FlagErrorSendAsync = true;
            }
        }

        /// <summary>
        /// Bytes of the incoming file still expected. OnRecievedFile lowers it, and
        /// OnRecievedData's loop waits for it to reach zero, so it is shared across callback
        /// threads.
        /// </summary>
        int lenght_File = 0;
        /// <summary>
        /// Reads since the last progress report; it is reset on each report.
        /// </summary>
        int countResive = 0;
        /// <summary>
        /// Full target path of the incoming file: the folder prefix plus the name from the request.
        /// </summary>
        string NameFile = "";
        /// <summary>
        /// L is the total announced size and P the bytes written so far; together they give the
        /// progress percentage.
        /// </summary>
        int L = 0;
        int P = 0;
        /// <summary>
        /// Open only during a download; OnRecievedData sets it back to null after a completed
        /// transfer.
        /// </summary>
        BinaryWriter bWrite = null;
        /// <summary>
        /// Last reported percentage, reset to 0 at the start of each download.
        /// </summary>
        float PersentPrev = 0;

        /// <summary>
        /// Handles each normal TCP read. It appends to workBuff, decrypts and deserializes one
        /// message, checks its code against the license, handles file and busy-flag codes itself,
        /// raises OnReceiveMessage and re-arms the receive. Incomplete data is kept and another
        /// read is armed. A zero-byte read or any exception ends the loop and requests a reconnect.
        /// </summary>
        public void OnRecievedData(IAsyncResult ar)//прием данных 
        {
            // A writer still open here means a download did not finish normally, so its partial
            // file is removed.
            if (bWrite != null)
            { 
                if (File.Exists(NameFile))
                {
                    File.Delete(NameFile);
                }                    
                bWrite.Close(); 
            }

            Socket sock = (Socket)ar.AsyncState;
            SerializationJson SerializationRequestClientAnswer = new SerializationJson();
            RequestAnswer RequestClientAnswer, Res;
            ArrayList DevList = new ArrayList();
            DevList.Add(DeviceName);
            try
            {              
                if (FlagSleep)
                {
                    if (FlagConnection)
                    {
                        Thread.Sleep(2000);
                    }                   
                }                

                string szLogin = "";

                int bytesRead = sock.EndReceive(ar);
                                
                // The read is appended after bytes kept from earlier reads, so a message split
                // across reads is decrypted as a whole.
                Array.Copy(m_byBuff, 0, workBuff, workBuffLen, bytesRead);
                workBuffLen += bytesRead;
                if (bytesRead > 0)
                {
                    if (!FlagConnection)//login
                    {
                        FlagConnection = true;                       
                        // The whole first reply, decrypted with the device signature, becomes
                        // CryptKey for all later traffic. If it has more than 20 characters the
                        // same text is also parsed as a request; otherwise a 4000 answer is built
                        // and dispatched instead.
                        CryptKey = CodeAnswer.Decrypt(workBuff, DeviceSignatute);
                        if (CryptKey.Length > 20)//because KEY
                        {
                            szLogin = CryptKey;
                        }
                        else
                        {
                            Res = new RequestAnswer(CodeAnswer.ListsCode[4000].code, null, CodeAnswer.ListsCode[4000].message, null);
                            szLogin = SerializationRequestClientAnswer.Serialization(Res);
                        }                       
                    }
                    else
                    {
                        try
                        {
                            // A decryption failure is treated as an incomplete message. The bytes
                            // are kept, and dropped only once more than 65536 bytes have piled up.
                            szLogin = CodeAnswer.Decrypt(workBuff, CryptKey);
                        }
                        catch
                        {
                            if (workBuffLen > 65536)
                            {
                                workBuffLen = 0;
                                Array.Clear(workBuff, 0, workBuff.Length);
                            }
                            
                            SetupRecieveCallback(sock);
                            return;
                        }
                    }

                    RequestClientAnswer = new RequestAnswer(CodeAnswer.ListsCode[4000].code, null, CodeAnswer.ListsCode[4000].message, null);
                    try
                    {
                        RequestClientAnswer = (RequestAnswer)SerializationRequestClientAnswer.DeSerialization(szLogin);
                        // A result with code 0 and every field null also counts as incomplete and
                        // waits for more bytes.
                        if ((RequestClientAnswer.Data == null) && (RequestClientAnswer.code == 0) &&
                           (RequestClientAnswer.List == null) && (RequestClientAnswer.message == null))
                        {
                            if (workBuffLen > 65536)
                            {
                                workBuffLen = 0;
                                Array.Clear(workBuff, 0, workBuff.Length);
                            }                              
                                                       
                            SetupRecieveCallback(sock);
                            return;
                        }

                        // After one message parses, the whole buffer is cleared, so bytes that
                        // followed it in the same reads are dropped.
                        workBuffLen = 0;
                        Array.Clear(workBuff, 0, workBuff.Length);
                    }
                    catch
                    {
                        if (workBuffLen > 65536)
                        {
                            workBuffLen = 0;
                            Array.Clear(workBuff, 0, workBuff.Length);
                        }                           
                                                
                        SetupRecieveCallback(sock);
                        return;                        
                    }                                       

                    // Codes the license does not allow are replaced by a 3003 answer before
                    // dispatch.
                    if (License.CheckComandLicenseDevice(RequestClientAnswer.code))
                    {
                        #region запись векторов
                        switch (RequestClientAnswer.code)
                        {
                            // Download request. Data is "name/length": for example
                            // "clip.mp4/52428" gives the name "clip.mp4" and 52428 bytes. The name
                            // is cut at the first "/", so it cannot contain one, and backslash
                            // paths are checked by IsRelativeFileName. Data without a "/" makes
                            // Substring throw, which ends in the outer catch with
                            // "SERVER_DISCONNECTED".
                            case 2001://send player files
                            case 2008:
                                {
                                    string FilePath;

                                    if (RequestClientAnswer.code == 2001)//send player files
                                    {
                                        FilePath = FilePathForMedia;
                                    }
                                    else
                                    {
                                        FilePath = FilePathForPlaylist;
                                    }
                                    int slashIndex;
                                    NameFile = Encoding.UTF8.GetString(RequestClientAnswer.Data);
                                    string delimStr = "/";//delim

                                    slashIndex = NameFile.IndexOf(delimStr);
                                    NameFile = NameFile.Substring(0, slashIndex);
                                    if (!IsRelativeFileName(NameFile))
                                    {
                                        throw new InvalidDataException("FILE_NAME_ERROR");
                                    }
                                    NameFile = FilePath + NameFile;

                                    lenght_File = Convert.ToInt32(Encoding.UTF8.GetString(RequestClientAnswer.Data).Substring(slashIndex + 1,
                                               Encoding.UTF8.GetString(RequestClientAnswer.Data).Length - slashIndex - 1));
                                    
                                    CreateDirectoryFromPath(NameFile);//создаем директорию

                                    L = lenght_File;
                                    PersentPrev = 0; P = 0;

                                    // FileMode.Create truncates any existing file with the same
                                    // name.
                                    bWrite = new BinaryWriter(File.Open(NameFile, FileMode.Create));
                                    // Subscribers get the original request before any file bytes
                                    // arrive.
                                    OnReceiveMessage(RequestClientAnswer);
                                    if (!SetupRecieveFile(sock))
                                    {
                                        lenght_File = 0;
                                        bWrite.Close();
                                        throw new IOException("SETUP_RECIEVE_FILE_FAILD");
                                    }

                                    // This callback thread polls every millisecond until
                                    // OnRecievedFile brings the count to zero; no normal receive
                                    // is armed meanwhile, so all stream bytes go to the file
                                    // reads.
                                    while (lenght_File > 0)
                                    {
                                        Thread.Sleep(1);
                                    }
                                    bWrite.Close();
                                    bWrite = null;

                                    // A final 100 percent report is always sent, whatever step the
                                    // 1 percent reports last reached.
                                    float p = 100;
                                    Res = new RequestAnswer(CodeAnswer.ListsCode[3001].code, DevList,
                                                CodeAnswer.ListsCode[3001].message, System.Text.Encoding.UTF8.GetBytes(p.ToString("0.0")));

                                    String szDev = SerializationAnswer.Serialization(Res) + "\n";
                                    sock.Send(CodeAnswer.Encrypt(szDev, CryptKey));//send server
                                    Thread.Sleep(100);

                                    if (RequestClientAnswer.code == 2001)
                                    {
                                        Res = new RequestAnswer(CodeAnswer.ListsCode[2002].code, DevList,
                                                       CodeAnswer.ListsCode[2002].message, System.Text.Encoding.UTF8.GetBytes(NameFile));
                                    }
                                    else
                                    {
                                        Res = new RequestAnswer(CodeAnswer.ListsCode[2009].code, DevList,
                                                   CodeAnswer.ListsCode[2009].message, System.Text.Encoding.UTF8.GetBytes(NameFile));
                                    }
                                    szDev = SerializationAnswer.Serialization(Res) + "\n";
                                    // The completion message, 2002 for media or 2009 for playlist
                                    // with the full path, is sent twice, 100 ms apart.
                                    sock.Send(CodeAnswer.Encrypt(szDev, CryptKey));
                                    Thread.Sleep(100);
                                    sock.Send(CodeAnswer.Encrypt(szDev, CryptKey));

                                    if (RequestClientAnswer.code == 2001)
                                    {
                                        // Subscribers then receive the completion message in place
                                        // of the original download request.
                                        RequestClientAnswer = new RequestAnswer(CodeAnswer.ListsCode[2002].code, DevList,
                                                       CodeAnswer.ListsCode[2002].message, System.Text.Encoding.UTF8.GetBytes(NameFile));
                                    }
                                    else
                                    {
                                        RequestClientAnswer = new RequestAnswer(CodeAnswer.ListsCode[2009].code, DevList,
                                                   CodeAnswer.ListsCode[2009].message, System.Text.Encoding.UTF8.GetBytes(NameFile));
                                    }
                                    break;
                                }
                            case 2007:
                                {
                                    // Clears the busy marker so that SendSocketFile and the other
                                    // file senders accept the next file.
                                    FlagSendSocketFile = false;
                                    break;
                                }
                            case 2102:
                                {                                   
                                    // Data names a player; if the license rejects it, the request
                                    // is replaced by a 3003 answer.
                                    string player = Encoding.UTF8.GetString(RequestClientAnswer.Data); //player                                   
                                    if (!License.CheckComandLicensePlayer(player)) 
                                    {
                                        RequestClientAnswer = new RequestAnswer(CodeAnswer.ListsCode[3003].code, null,
                                                                CodeAnswer.ListsCode[3003].message, null);
                                    }
                                    break;
                                }
                        }    
                        #endregion                      
                    }
                    else
                    {
                        #region Нет лицензионных векторов
                        RequestClientAnswer = new RequestAnswer(CodeAnswer.ListsCode[3003].code, null,
                                                                CodeAnswer.ListsCode[3003].message, null);
                        #endregion                      
                    }                   

                    // Messages with code 4004 are not forwarded. Handler exceptions are swallowed
                    // so the receive is still re-armed below.
                    if (RequestClientAnswer.code != CodeAnswer.ListsCode[4004].code)
                    {
                        try
                        {
                            OnReceiveMessage(RequestClientAnswer);
                        }
                        catch
                        {
                        }
                    }                          

                    SetupRecieveCallback(sock);                    
                } 
                else
                {
                    // Zero bytes means the server closed the connection; the buffer is reset and
                    // the reconnect timer takes over.
                    workBuffLen = 0;
                    Array.Clear(workBuff, 0, workBuff.Length);
                    
                    StopTimerPing();
                    OnConnectErrorMessage("SERVER_DISCONNECTED");
                    FLAG_RECONNECT = true;
                }
            }
            catch
            {
                // No receive is re-armed after an exception; only the reconnect timer restarts the
                // session.
                workBuffLen = 0;
                Array.Clear(workBuff, 0, workBuff.Length);
                
                StopTimerPing();
                OnConnectErrorMessage("SERVER_DISCONNECTED");
                FLAG_RECONNECT = true;                
            }            
        }

        
        /// <summary>
        /// Serializes the request, appends a newline, encrypts it with CryptKey and sends it
        /// synchronously. It returns 0 on success, 1 when there is no connected socket, and 2 when
        /// serialization, encryption or sending throws. After a 2 the socket is set to null, so
        /// later calls return 1 until a reconnect creates a new one.
        /// </summary>
        public Byte Send(RequestAnswer Reqwest)
        {
            string szSend = "";
            SerializationJson SerializationRequest = new SerializationJson();
            if ((m_sock == null) || (!m_sock.Connected))
            {
                StopTimerPing();

                OnConnectErrorMessage("SERVER_DISCONNECTED");
                FLAG_RECONNECT = true;

                return 1;
            }
            try
            {
                szSend = SerializationRequest.Serialization(Reqwest);                
                byte[] byData = CodeAnswer.Encrypt(szSend + "\n", CryptKey);
                // If the socket disconnects between the two checks, nothing is sent and the result
                // is still 0.
                if (m_sock.Connected)
                {
                    m_sock.Send(byData, byData.Length, SocketFlags.None);
                }
            }
            catch
            {
                StopTimerPing();
                m_sock = null;

                OnConnectErrorMessage("SERVER_DISCONNECTED");
                FLAG_RECONNECT = true;

                return 2;
            }

            return 0;
        }

        /// <summary>
        /// Handles each UDP datagram. Any datagram resets ErrorPing, so announcements also count as
        /// signs that the server is alive. It accepts only senders that match the endpoint in the
        /// state, with Any and port 0 acting as wildcards. It decrypts with OpenKey and re-arms the
        /// receive with the same state.
        /// </summary>
        private void DataReceived(IAsyncResult ar)
        {
            ErrorPing = 0;

            UdpClient c = ((UdpState)(ar.AsyncState)).client;
            IPEndPoint wantedIpEndPoint = ((UdpState)(ar.AsyncState)).endPoint;
            IPEndPoint remoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);

            Byte[] receivedData;
            receivedData = c.EndReceive(ar, ref remoteIpEndPoint);

            bool addr = wantedIpEndPoint.Address.Equals(remoteIpEndPoint.Address) ||
                        wantedIpEndPoint.Address.Equals(IPAddress.Any);

            bool port = wantedIpEndPoint.Port == remoteIpEndPoint.Port ||
                        wantedIpEndPoint.Port == 0;

            if (addr && port)
            {                
                RequestAnswer RequestClientAnswer;
                try
                {
                    string ss = CodeAnswer.Decrypt(receivedData, OpenKey);
                    RequestClientAnswer = (RequestAnswer)SerializationAnswer.DeSerialization(ss);
                }
                catch
                {
                    // An undecodable datagram becomes an empty request with code 0, which matches
                    // none of the handled codes.
                    RequestClientAnswer = new RequestAnswer(0, null, null, null);
                }

                #region Необходимость смены HostOrIP
                if (RequestClientAnswer.code == CodeAnswer.ListsCode[4003].code)
                {
                    try
                    {
                        // A message that is not an integer leaves the previous TimeSync unchanged;
                        // a negative value is clamped to zero.
                        TimeSync = Convert.ToInt32(RequestClientAnswer.message);
                    }
                    catch { }
                    if (TimeSync < 0) { TimeSync = 0; }
                    string sTmp = System.Text.Encoding.UTF8.GetString(RequestClientAnswer.Data);
                    // A new host from a 4003 announcement replaces HostOrIP and requests a
                    // reconnect. REConnect then uses it with the stored flagIPAddress, so it must
                    // be in the same form, literal IP or host name, as the original.
                    if (HostOrIP != sTmp)
                    {
                        HostOrIP = sTmp;

                        FLAG_RECONNECT = true;
                        Console.WriteLine("ServerIP = " + HostOrIP);
                    }
                }
                #endregion
            }

            c.BeginReceive(DataReceived, ar.AsyncState);
        }
        
        /// <summary>
        /// Used by the ping watchdog: it closes the socket and leaves FLAG_RECONNECT set so the
        /// reconnect timer opens a new session.
        /// </summary>
        private void Disconnect1()
        {
            FLAG_RECONNECT = true;
            StopTimerPing();
            if ((m_sock != null) && (m_sock.Connected))
            {
                m_sock.Shutdown(SocketShutdown.Both);
                m_sock.Close();
            }
            if (m_sock != null)
            {
                m_sock = null;
            }
            Thread.Sleep(100);
        }

        /// <summary>
        /// Closes the socket like Disconnect1, but clears FLAG_RECONNECT last so the reconnect
        /// timer does not reopen the session.
        /// </summary>
        public void Disconnect()
        {
            if ((m_sock != null) && (m_sock.Connected))
            {
                m_sock.Shutdown(SocketShutdown.Both);
                m_sock.Close();
            }
            if (m_sock != null)
            {
                m_sock = null;
            }
            Thread.Sleep(100);
            FLAG_RECONNECT = false;
        }

        /// <summary>
        /// Finalizer that closes the TCP socket if it is still connected and the UDP listener if
        /// one was created.
        /// </summary>
        ~ClassSock()
        {
            if ((m_sock != null) && (m_sock.Connected))
            {
                m_sock.Shutdown(SocketShutdown.Both);
                m_sock.Close();
            }
            if (clientUDP != null)
            {
                clientUDP.Close();
            }
        }
    }
}
