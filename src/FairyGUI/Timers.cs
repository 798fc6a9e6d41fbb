namespace FairyGUI
{
	/// <summary>
	/// Callback for a timer, with the param passed in when it was added.
	/// </summary>
	public delegate void TimerCallback(object param);
}
