using FairyGUI.Utils;
using UnityEngine;

namespace FairyGUI
{
	/// <summary>
	/// How a progress title is shown: percent, value with max, value, or max.
	/// </summary>
	public enum ProgressTitleType
	{
		Percent,
		ValueAndMax,
		Value,
		Max
	}
}
