/*
 * The logger's entry point: each call hands the message with its level to the log service.
 */
using Wizcorp.Utils.Logger.Service;

namespace Wizcorp.Utils.Logger {
	public static class Log {
		public static ILogService Service = new UnityLogService();

		public static void Error(object message, object data = null) {
			Service.AddLog(LogLevel.Error, message, data);
		}
	}
}
