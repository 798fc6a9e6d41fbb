using UnityEngine;
using FairyGUI.Utils;

namespace FairyGUI
{
	/// <summary>
	/// Disposal choices: Destroy, Unload, or None.
	/// </summary>
	public enum DestroyMethod
	{
		Destroy,
		Unload,
		None
	}
}
