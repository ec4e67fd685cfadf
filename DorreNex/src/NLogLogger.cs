/*
 * Implements the application's message logger on top of NLog. Every message goes both to an NLog
 * logger with an empty name and to LogEvent subscribers, as a formatted CRM log record. Success
 * messages have no NLog level of their own and are written at Info.
 */
using System;
using PelriVel;
using NLog;
using ILogger = PelriVel.IMessageLogger;

namespace DorreNex
{
    public class NLogLogger : ILogger
    {
        public event EventHandler<CrmLogRecord> LogEvent;

        private global::NLog.Logger NLog { get; }

        public NLogLogger()
        {
            NLog = global::NLog.LogManager.GetLogger(string.Empty);
        }

        public void Debug(string message, params object[] args)
        {
            FireLogEvent(CrmLogType.Debug, message, args);
            NLog.Debug(message, args);
        }

        public void Info(string message, params object[] args)
        {
            FireLogEvent(CrmLogType.Info, message, args);
            NLog.Info(message, args);
        }

        public void Warn(string message, params object[] args)
        {
            FireLogEvent(CrmLogType.Warn, message, args);
            NLog.Warn(message, args);
        }

        public void Error(string message, params object[] args)
        {
            FireLogEvent(CrmLogType.Error, message, args);
            NLog.Error(message, args);
        }

        public void Success(string message, params object[] args)
        {
            FireLogEvent(CrmLogType.Success, message, args);
            NLog.Info(message, args);
        }

        private void FireLogEvent(CrmLogType logType, string message, params object[] args)
        {
            // When nobody is subscribed, no record is built and no formatting happens.
            if (LogEvent == null)
            {
                return;
            }

            // Placeholders are filled only when arguments are given, e.g. "Got {0}" with 5 becomes
            // "Got 5"; without arguments the message passes unchanged, so literal braces in it are
            // harmless.
            var formattedMessage = args == null || args.Length == 0 ? message : string.Format(message, args);
            var record = CrmLogRecord.Create(formattedMessage, logType);
            LogEvent?.Invoke(this, record);
        }
    }
}
