/*
 * Hosts the TCP endpoint the core connects to and turns its messages into events and request
 * replies. Each new connection replaces Client. Each received buffer is decoded as UTF-8 JSON.
 * Analytic reports are raised directly as an Analytic event. Every other message is parsed as a
 * CoreMessage, has the legacy fail-log form rewritten, and may be logged. It is then passed to the
 * first route whose predicate matches, which either raises one or more CoreEvent notifications or
 * hands the message to RequestHandler as a reply.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using TcpEx;
using PelriVel;

namespace CoreService
{
    public sealed class CoreServer : ICoreServer, IDisposable
    {
        readonly CoreServerConfig _config;
        readonly ITcpServer<byte[]> _server;
        /// <summary>
        /// Codes whose reads are never logged; an absent list in the config gives an empty set.
        /// </summary>
        readonly HashSet<CoreCmdCode> _skipLogCodes;
        /// <summary>
        /// OnReadMessage calls only the action of the first predicate that matches a message.
        /// </summary>
        readonly Dictionary<Predicate<CoreMessage>, Action<CoreMessage>> _routes;

        public event EventHandler<CoreEventArgs> CoreEvent;
        public ICoreClient Client { get; private set; }

        public IPAddress Address { get; }

        public int Port => _config.Port;

        public IRequestHandler<int, CoreMessage> RequestHandler { get; }

        public CoreServer(
            ITcpServer<byte[]> tcpServer,
            IRequestHandler<int, CoreMessage> requestHandler,
            CoreServerConfig config)
        {
            // IPAddress.Parse throws on a malformed string, so a bad address fails construction
            // rather than Start.
            Address = IPAddress.Parse(config.Address);
            RequestHandler = requestHandler;
            _config = config;
            _server = tcpServer;
            _routes = GetRoutes();

            _skipLogCodes = new HashSet<CoreCmdCode>(config.SkipLogCodes ?? new List<CoreCmdCode>());
            // Handlers are attached in the constructor, before Start can be called, so the first
            // connection and message already reach them.
            _server.ConnectEvent += OnClientConnected;
            _server.DisconnectEvent += OnClientDisconnected;
            _server.ClientMessageReadEvent += OnReadMessage;
            _server.UnhandledExceptionEvent += OnTcpServerUnhandledException;
        }

        void OnTcpServerUnhandledException(object sender, Exception e)
        {
            Logger.Error(e, "Core TCP server unhandled exception");
        }

        void OnClientDisconnected(object sender, ITcpClient<byte[]> e)
        {
            // The event carries no message, and Client is left unchanged.
            CoreEvent?.Invoke(this, GetEventArgs(CoreEventType.ClientDisconnected, null));
        }

        void OnClientConnected(object sender, ITcpClient<byte[]> tcpClient)
        {
            // Later connections overwrite this, so Client always refers to the most recently
            // connected core.
            Client = new CoreClient(tcpClient);
            CoreEvent?.Invoke(this, GetEventArgs(CoreEventType.ClientConnected, null));
        }

        void OnReadMessage(object sender, byte[] bytes)
        {
            // Analytic reports are detected by a raw substring, so the key must appear with no
            // whitespace around the colon to match.
            string analyticsKey = $"\"type\":\"{CmdType.mediaViewV2}\"";
            string jsonString = Encoding.UTF8.GetString(bytes);
            if (jsonString.Contains(analyticsKey))
            {
                var analyticReport = JsonConvert.DeserializeObject<CoreAnalyticReport>(jsonString);
                CoreEvent?.Invoke(this, GetEventArgs(CoreEventType.Analytic, null, analyticReport));
                // Analytic reports skip message logging and routing entirely.
                return;
            }
            if (_config.LogCoreMessages)
            {
                // The text is logged as a format string, so braces are doubled: {"a":1} is written
                // as {{"a":1}} and then printed back with single braces.
                string logMessage = jsonString.Replace("{", "{{").Replace("}", "}}");
                Logger.Debug("<< " + logMessage);
            }

            var message = JsonConvert.DeserializeObject<CoreMessage>(jsonString);
            var code = message.Code;
            // Passed by ref so the rewritten message replaces the local used for logging and
            // routing.
            UpdateLegacyLogUpdateMessage(ref message);
            if (!_skipLogCodes.Contains(code))
            {
                // An empty value, or one longer than 200 characters (for example a 300-character
                // payload), is left out, and only type and code are logged.
                if (string.IsNullOrEmpty(message.Value) || message.Value.Length > 200)
                {
                    Logger.Debug("Core read {0}: {1}", message.Type, code);
                }
                else if (code == CoreCmdCode.SendPlayerCommand)
                {
                    Logger.Debug("Core read {0}: {1} {2}, value: {3}", message.Type, code, message.Text, message.Value);
                }
                else
                {
                    Logger.Debug("Core read {0}: {1}, value: {2}", message.Type, code, message.Value);
                }
            }

            // The break stops at the first match, so each message is handled by exactly one route.
            foreach (var route in _routes)
            {
                var predicate = route.Key;
                var action = route.Value;

                if (predicate(message))
                {
                    action(message);
                    break;
                }
            }
        }

        /// <summary>
        /// A FailLog message whose Value is "0" is rebuilt. The copy keeps Type, Code and Date,
        /// takes its text from CoreUtils.GetCmdText for the code, and passes the old Text as the
        /// last argument. Any other message is returned untouched.
        /// </summary>
        static void UpdateLegacyLogUpdateMessage(ref CoreMessage message)
        {
            if (message.Code != CoreCmdCode.FailLog)
                return;
            if (message.Value != "0")
                return;

            var v = message.Text;
            message = new CoreMessage(message.Type, message.Code, CoreUtils.GetCmdText(message.Code), message.Date, v);
        }

        /// <summary>
        /// The FPGA, memory and mode routes sit before the error and log routes because those
        /// match every error and every log or warning. The core's own cmd notices come next; a
        /// player-command reply falls past them, and the catch-all reply route must stay last.
        /// </summary>
        Dictionary<Predicate<CoreMessage>, Action<CoreMessage>> GetRoutes()
        {
            // A firmware update error raises three events: FirmwareUpdateError, HardwareError and
            // Log.
            return new Dictionary<Predicate<CoreMessage>, Action<CoreMessage>>
            {
                {
                    m => m.Code == CoreCmdCode.ErrorFirmwareUpdate,
                    GetHandler(CoreEventType.FirmwareUpdateError, CoreEventType.HardwareError, CoreEventType.Log)
                },
                {
                    HardwareErrorMessage,
                    GetHandler(CoreEventType.HardwareError, CoreEventType.Log)
                },
                {
                    m => m.Code == CoreCmdCode.CriticalMemoryUsage,
                    GetHandler(CoreEventType.CriticalMemoryUsage, CoreEventType.Log)
                },
                {
                    m => m.Code == CoreCmdCode.OperationModeUpdated,
                    GetHandler(CoreEventType.SetDeviceMode, CoreEventType.Log)
                },
                {
                    LogMessage,
                    GetHandler(CoreEventType.Log)
                },
                {
                    m => m.Code == CoreCmdCode.WifiHost || m.Code == CoreCmdCode.DisableWifiHost,
                    GetHandler(CoreEventType.SetWifiMode)
                },
                {
                	m => m.Code == CoreCmdCode.WallActivateDevice,
                	GetHandler(CoreEventType.StartWallActivation)
                },
                {
                	m => m.Code == CoreCmdCode.SyncNetworksDevice,
                	GetHandler(CoreEventType.SyncNetworks)
                },
                {
                	m => m.Code == CoreCmdCode.EraseWallDevicesContentEvent,
                    GetHandler(CoreEventType.ClearUserContent)
                },
                {
                    m => m.Code == CoreCmdCode.SendPlayerCommand,
                    m =>
                    {
                        try
                        {
                            // The player-command response is keyed by the player command code parsed
                            // from Text, not by the core code; a name missing from NameCodeMap
                            // throws and is only logged.
                            var code = GetCommandCode(m);
                            // A failure inside HandleResponse is caught below as well, so it never
                            // reaches the TCP server's read event.
                            RequestHandler.HandleResponse(code, m);
                        }
                        catch (Exception e)
                        {
                            // The lookup is not repeated here, since it may be what threw; the
                            // message text is logged instead.
                            Logger.Warn($"Exception during handling response from Core, code: {m.Code}, text: {m.Text}, error: {e.Message}");
                        }
                    }
                },
                {
                    m => true,
                    m =>
                    {
                        try
                        {
                            // Every unmatched message is treated as a reply and keyed by its core
                            // code cast to int; exceptions are only logged as warnings.
                            RequestHandler.HandleResponse((int)m.Code, m);
                        }
                        catch (Exception e)
                        {
                            Logger.Warn($"Exception during handling response from Core, code: {m.Code}, error: {e.Message}");
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Only analytic events pass a report; every other call leaves it null.
        /// </summary>
        static CoreEventArgs GetEventArgs(CoreEventType eventType,
                                          CoreMessage message,
                                          CoreAnalyticReport report = null)
        {
            return new CoreEventArgs(eventType, message, report);
        }

        public void Start()
        {
            // The address is parsed again from the config; the port comes from the same config.
            _server.Start(IPAddress.Parse(_config.Address), _config.Port);
        }

        public void Stop()
        {
            // Stop ends listening; Dispose releases the underlying server.
            _server.Stop();
        }
        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>
        /// With a single argument, C# overload resolution picks this overload over the params one,
        /// so single-event routes raise just that event.
        /// </summary>
        Action<CoreMessage> GetHandler(CoreEventType eventType)
        {
            return message =>
            {
                CoreEvent?.Invoke(this, GetEventArgs(eventType, message));
            };
        }

        /// <summary>
        /// Each listed event is raised in order with the same message, for example HardwareError then
        /// Log.
        /// </summary>
        Action<CoreMessage> GetHandler(params CoreEventType[] eventTypes)
        {
            return message =>
            {
                foreach (var eventType in eventTypes)
                {
                    CoreEvent?.Invoke(this, GetEventArgs(eventType, message));
                }
            };
        }

        internal static int GetCommandCode(CoreMessage message)
        {
            string name = PlayerCommand.GetCommandName(message.Text);
            // Text is reduced to a command name by PlayerCommand, and the name is then looked up
            // to get the request key.
            return PlayerCommand.NameCodeMap[name];
        }

        internal static bool LogMessage(CoreMessage message)
        {
            // Both log and warning types feed the same Log event.
            return message.Type == CmdType.log || message.Type == CmdType.warning;
        }

        internal static bool HardwareErrorMessage(CoreMessage message)
        {
            // Any error-type message, whatever its code, counts as a hardware error.
            return message.Type == CmdType.error;
        }
    }
}
