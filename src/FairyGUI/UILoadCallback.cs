using UnityEngine;

namespace FairyGUI
{
	/// <summary>
	/// UILoadCallback callback.
	/// </summary>
	public delegate void UILoadCallback();
}
