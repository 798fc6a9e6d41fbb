/*
 * UI source that loads the file named by fileName and signals when it is done through a
 * UILoadCallback.
 */
namespace FairyGUI
{
	/// <summary>
	/// IUISource defines the required methods for a UI source, which can be used with UIPackage by providing
	/// custom UI content(byte buffer).
	/// </summary>
	public interface IUISource
	{
		string fileName { get; set; }
		bool loaded { get; }
		void Load(UILoadCallback callback);
	}
}
