using UnityEngine;

namespace FairyGUI
{
	/// <summary>
	/// Callback for GTween.
	/// </summary>
	public delegate void GTweenCallback();

	/// <summary>
	/// Callback for GTween. With a param passed in.
	/// </summary>
	/// <param name="tweener"></param>
	public delegate void GTweenCallback1(GTweener tweener);
}
