/*
 * Log severities, ordered from Verbose up to Critical.
 */
namespace Wizcorp.Utils.Logger {
	public enum LogLevel {
		Verbose,
		Debug,
		Info,
		Warning,
		Error,
		Critical
	}
}
