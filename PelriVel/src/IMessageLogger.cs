/*
 * Logs a message with params arguments at debug, info, warn, error and success levels, and raises
 * LogEvent with a CrmLogRecord.
 */
using System;

namespace PelriVel
{
    public interface IMessageLogger
    {
        void Debug(string message, params object[] args);

        void Info(string message, params object[] args);

        void Warn(string message, params object[] args);

        void Error(string message, params object[] args);

        void Success(string message, params object[] args);

        event EventHandler<CrmLogRecord> LogEvent;
    }
}
