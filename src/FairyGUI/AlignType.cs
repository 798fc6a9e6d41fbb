using UnityEngine;
using FairyGUI.Utils;

namespace FairyGUI
{
	/// <summary>
	/// Horizontal text alignment: left, center or right.
	/// </summary>
	public enum AlignType
	{
		Left,
		Center,
		Right
	}
}
