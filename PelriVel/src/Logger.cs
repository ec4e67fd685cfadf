/*
 * Static front for logging that forwards every call to one replaceable IMessageLogger, which
 * starts as a NullLogger that discards everything. The type's static constructor also routes
 * unhandled exceptions in the app domain to Error. The exception overloads first write the given
 * text, the top-level message and the stack trace, then one extra entry per inner exception at the
 * same level.
 */
using System;

namespace PelriVel {
	/*
	 * Service class which handles all work with logger. Prefer to use it instead of accessing MessageLogger directly.
	 */
	public static class Logger {
		private static IMessageLogger _messageLogger;

		public static IMessageLogger MessageLogger {
			get => _messageLogger;
			// Rejecting null keeps every forwarding call below free of null checks on the logger.
			set => _messageLogger = value ?? throw new ArgumentException("logger can't be null!");
		}

		static Logger() {
			_messageLogger = new NullLogger();
			// Subscribing here means unhandled exceptions are only captured once something has
			// touched Logger and run this static constructor.
			AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
		}

		private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e) {
			// ExceptionObject is typed object and need not be an Exception, so a placeholder is
			// logged instead.
			var exception = e.ExceptionObject as Exception ?? new Exception("Can't parse exception");
			Error(exception);
		}

		public static void Debug(Exception e, string message) {
			// A null exception still logs, with empty message and trace parts.
			MessageLogger.Debug($"{message}: {e?.Message}\n{e?.StackTrace}");
			// Walks the inner chain writing only messages: an exception wrapping one inner
			// exception gives two Debug calls, the second without a stack trace.
			while (e?.InnerException != null) {
				e = e.InnerException;
				MessageLogger.Debug(e.Message);
			}
		}

		public static void Debug(string message, params object[] args) { MessageLogger.Debug(message, args); }

		public static void Debug(Exception e) {
			MessageLogger.Debug($"{e?.Message}:\n{e?.StackTrace}");
			while (e?.InnerException != null) {
				e = e.InnerException;
				MessageLogger.Debug(e.Message);
			}
		}

		public static void Info(string message, params object[] args) { MessageLogger.Info(message, args); }

        public static void Success(string message, params object[] args) { MessageLogger.Success(message, args); }

        public static void Info(Exception e, string message) {
            MessageLogger.Info($"{message}: {e?.Message}\n{e?.StackTrace}");
			while (e?.InnerException != null) {
				e = e.InnerException;
				MessageLogger.Info(e.Message);
			}
		}

		public static void Warn(string message, params object[] args) { MessageLogger.Warn(message, args); }


		public static void Warn(Exception e, string message) {
			MessageLogger.Warn($"{message}: {e?.Message}\n{e?.StackTrace}");
			while (e?.InnerException != null) {
				e = e.InnerException;
				MessageLogger.Warn(e.Message);
			}
		}

		public static void Warn(Exception e) {
			MessageLogger.Warn($"{e?.Message}:\n{e?.StackTrace}");
			while (e?.InnerException != null) {
				e = e.InnerException;
				MessageLogger.Warn(e.Message);
			}
		}
		
		public static void Error(string message, params object[] args) { MessageLogger.Error(message, args); }

		public static void Error(Exception e, string message) {
			MessageLogger.Error($"{message}: {e?.Message}\n{e?.StackTrace}");
			while (e?.InnerException != null) {
				e = e.InnerException;
				MessageLogger.Error(e.Message);
			}
		}

		public static void Error(Exception e) {
			MessageLogger.Error($"{e?.Message}:\n{e?.StackTrace}");
			while (e?.InnerException != null) {
				e = e.InnerException;
				MessageLogger.Error(e.Message);
			}
		}
	}
}
