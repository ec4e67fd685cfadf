/*
 * Keeps a text connection to a local service, either a Unix domain socket at a file path or TCP to
 * localhost on a fixed port, and passes everything read to OnRecive along with "CONNECTED" and
 * "DISCONNECTED" markers. Connect opens the stream and starts a background reader thread. Failures
 * set a reconnect flag, and a two-second timer polls that flag to call Connect again with the last
 * path and mode. Send writes one line. Send_Recive stops the reader so it can read the reply
 * itself, then starts a fresh reader. The stream, thread and flag fields are shared by the caller,
 * reader and timer threads.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using Mono.Unix;
using System.Dynamic;
using System.Linq.Expressions;
using System.Timers;

public delegate void OnReciveSocket(string Message);

public class Socket_LIB
{
    private TcpClient     client2;
    private Socket        client1;
    public  int           port;
    private NetworkStream stream;
    private Thread        ThreadRead;
    /// <summary>
    /// Checked by the reader loop only between reads, so setting it does not interrupt a Read that
    /// is already blocking.
    /// </summary>
    private bool          StopThread;
    private bool          FlagUnix;
    private System.Timers.Timer TimerReconnect;
    /// <summary>
    /// Set on every failure path and cleared at the start of Connect, so the timer retries until
    /// one attempt succeeds.
    /// </summary>
    private bool FlagReconnect;

    /// <summary>
    /// Attach a handler before calling Connect, because each raise calls Invoke directly and throws
    /// when no handler is attached.
    /// </summary>
    public event OnReciveSocket OnRecive;

    public string HelpStr=string.Empty;
    public string FileName="";

    public Socket_LIB (int PORT_VLC)
    {
        port=PORT_VLC;

        SetTimerReconnect();
    }

    private void SetTimerReconnect()
    {
        // Starts ticking from construction, before any Connect, but each tick does nothing unless
        // FlagReconnect is set.
        TimerReconnect = new System.Timers.Timer(2000);

        TimerReconnect.Elapsed+= new ElapsedEventHandler(OnTimedReconnectEvent);

        TimerReconnect.AutoReset=true;
        TimerReconnect.Enabled=true;
    }

    private void OnTimedReconnectEvent(object source, ElapsedEventArgs e)
    {
        if (FlagReconnect)
        {
            Connect(FileName,FlagUnix);
        }
    }

    public bool Connect (string _fileName, bool _flagUnix = false)
    {
        FileName=_fileName;
        FlagUnix=_flagUnix;
        FlagReconnect=false;

        try
        {
            if (_flagUnix)
            {
                // Uses the Unix socket at _fileName; the TCP branch ignores _fileName and uses the
                // port field instead.
                client1 = new Socket  (AddressFamily.Unix,SocketType.Stream,ProtocolType.IP);
                EndPoint point = new UnixEndPoint (_fileName);
                // The WaitOne result is ignored, and Connected is checked afterwards to decide
                // whether the attempt succeeded within 1000 ms.
                client1.BeginConnect (point,null,null).AsyncWaitHandle.WaitOne(1000,false);

                if(!client1.Connected)
                {
                    OnRecive.Invoke("DISCONNECTED");
                    FlagReconnect=true;
                    return false;
                }
                stream = new NetworkStream (client1);
            }
            else
            {
                client2 = new TcpClient("localhost",port);
                stream  =  client2.GetStream();
            }

            // The reader is started only after the stream is assigned, because ClientThread reads
            // it at once.
            ThreadRead = new Thread (new ThreadStart (ClientThread));
            ThreadRead.Start();

            OnRecive.Invoke("CONNECTED");
        }
        catch(Exception e)
        {
            OnRecive.Invoke("DISCONNECTED");
            FlagReconnect=true;
            return false;
        }

        return true;
    }

    public void ClientThread()
    {
        while(!StopThread)
        {
            try
            {
                byte[] data = new byte[4096];
                string responseData= string.Empty;

                // Blocks until data arrives, and one read of up to 4096 bytes may hold part of a
                // message or several messages.
                Int32 bytes = stream.Read(data, 0, data.Length);
                responseData = System.Text.Encoding.UTF8.GetString(data, 0, bytes);

                // Raised before the empty check, so a closed peer gives handlers "" and then
                // "DISCONNECTED".
                OnRecive.Invoke(responseData);

                // Zero bytes read means the peer closed the connection.
                if(responseData=="")
                {
                    OnRecive.Invoke("DISCONNECTED");
                    FlagReconnect=true;
                    break;
                }
            }
            catch(Exception e)
            {
                OnRecive.Invoke("DISCONNECTED");
                FlagReconnect=true;
                break;
            }
        }
    }

    public string Send_Recive(string Message)
    {//VLCのFocus迄回らない問題対策

        Send("key");//key（エンター）
        Thread.Sleep(5);
        Send("key");//key（エンター）
        Thread.Sleep(5);
        Send("key");//key（エンター）
        Thread.Sleep(5);
        Send("key");//key（エンター）
        Thread.Sleep(5);
        Send("key");//key（エンター）
        Thread.Sleep(5);
        Send("key");//key（エンター）
        Thread.Sleep(50);
        // Setting StopThread lets the reader loop exit after its current Read returns, so the
        // probe reply goes to listeners and the read below can take the reply to Message; the
        // reader is waited for so it no longer reads from the stream.
        StopThread=true;//ループ停止
        Send("is_playing");
        Thread.Sleep(50);
        // Join waits until the reader's pending Read returns. Skipping the join when on the reader
        // thread avoids a self-join if this is called from an OnRecive handler.
        if (ThreadRead!=null && ThreadRead!=Thread.CurrentThread)
        { ThreadRead.Join(); }
        StopThread=false;//ループ再開
        //ここまで

        try
        {
            // Ends with "\n" only and skips the Connected check that Send makes.
            Byte[] data =  System.Text.Encoding.UTF8.GetBytes(Message + "\n");
            stream.Write(data, 0, data.Length);

            Thread.Sleep(10);
        }
        catch(Exception e)
        {
            ThreadRead = new Thread (new ThreadStart (ClientThread));
            ThreadRead.Start();
            return "ERROR_SEND_VLC";
        }

        try
        {
            Byte[] data2 = new byte[4096];
            string responseData= string.Empty;

            // A single read is taken as the whole reply.
            Int32 bytes = stream.Read(data2, 0, data2.Length);
            responseData = System.Text.Encoding.UTF8.GetString(data2, 0, bytes);

            // Every exit path starts a new reader so that events resume after the exchange.
            ThreadRead = new Thread (new ThreadStart (ClientThread));
            ThreadRead.Start();
            return responseData;
        }
        catch(Exception e)
        {
            ThreadRead = new Thread (new ThreadStart (ClientThread));
            ThreadRead.Start();
            return "ERROR_READ_VLC";
        }
    }

    public bool Send(string Message)
    {
        try
        {
            Byte[] data =  System.Text.Encoding.UTF8.GetBytes(Message + " \n");

            if (FlagUnix)
            {
                // When not connected, nothing is written but true is still returned.
                if (client1.Connected)
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            else
            {
                if (client2.Connected)
                {
                    stream.Write(data, 0, data.Length);
                }
            }
        }
        catch(Exception e)
        {
            if (FlagUnix)
            {
                if (client1!=null)
                { client1.Close(); }
            }
            else
            {
                if (client2!=null)
                { client2.Close();  }
            }

            OnRecive.Invoke("DISCONNECTED");
            FlagReconnect=true;
            return false;
        }

        return true;
    }

    public void Disconnect()
    {
        // The timer is stopped first so that the failure raised by the reader after the stream
        // closes does not cause a reconnect.
        TimerReconnect.Enabled=false;

        if (stream!=null) stream.Close();

        if (FlagUnix)
        { if (client1!=null) client1.Close(); }
        else
        { if (client2!=null) client2.Close(); }
    }

    /// <summary>
    /// Only sets the flag, so the reader exits after its current Read returns.
    /// </summary>
    public void Thread_Stop()
    { StopThread=true; }


}
