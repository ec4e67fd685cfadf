/*
 * Logger that drops every message and never raises LogEvent; Logger uses it until a real
 * IMessageLogger is set.
 */
using System;

namespace PelriVel {
    public class NullLogger : IMessageLogger {
        public event EventHandler<CrmLogRecord> LogEvent;

        public void Debug(string message, params object[] args) { }

        public void Info(string message, params object[] args) { }

        public void Warn(string message, params object[] args) { }

        public void Error(string message, params object[] args) { }

        public void Success(string message, params object[] args) { }
    }
}
