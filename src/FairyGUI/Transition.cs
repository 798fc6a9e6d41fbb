using UnityEngine;

namespace FairyGUI
{
	/// <summary>
	/// Callback for when a transition has finished playing.
	/// </summary>
	public delegate void PlayCompleteCallback();
}
