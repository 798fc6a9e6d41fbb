/*
 * Writes log entries to Unity's console, choosing the console's level from the entry's level.
 */
using UnityEngine;

namespace Wizcorp.Utils.Logger.Service {
	public class UnityLogService : ILogService {
		public void AddLog(LogLevel level, object message, object data = null) {
			string text = data == null ? message + string.Empty : message + " " + data;
			if (level >= LogLevel.Error) {
				Debug.LogError(text);
			}
			else if (level == LogLevel.Warning) {
				Debug.LogWarning(text);
			}
			else {
				Debug.Log(text);
			}
		}
	}
}
