/*
 * Declares a parameterless transition hook delegate and the kinds of action a transition step can
 * perform, with Unknown as the fallback.
 */
using FairyGUI.Utils;
using UnityEngine;

namespace FairyGUI
{
	/// <summary>
	/// TransitionHook。
	/// </summary>
	public delegate void TransitionHook();

	public enum TransitionActionType
	{
		XY,
		Size,
		Scale,
		Pivot,
		Alpha,
		Rotation,
		Color,
		Animation,
		Visible,
		Sound,
		Transition,
		Shake,
		ColorFilter,
		Skew,
		Text,
		Icon,
		Unknown
	}
}
