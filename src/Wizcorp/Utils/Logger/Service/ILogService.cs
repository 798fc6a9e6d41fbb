/*
 * Sink that records one log entry with a level, a message and optional data.
 */
namespace Wizcorp.Utils.Logger.Service {
	public interface ILogService {
		void AddLog(LogLevel level, object message, object data = null);
	}
}
