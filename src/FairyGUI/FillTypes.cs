/*
 * Fill settings. FillMethod picks horizontal, vertical or radial fill over 90, 180 or 360 degrees.
 * The Origin enums name where each kind of fill starts, and their explicit numbers fix the stored
 * values. FillType chooses how content scales to fit its frame.
 */
using UnityEngine;

namespace FairyGUI
{
	public enum Origin180
	{
		Top = 0,
		Bottom = 1,
		Left = 2,
		Right = 3
	}
}
namespace FairyGUI
{
	public enum Origin90
	{
		TopLeft = 0,
		TopRight = 1,
		BottomLeft = 2,
		BottomRight = 3
	}
}
namespace FairyGUI
{
	public enum Origin360
	{
		Top = 0,
		Bottom = 1,
		Left = 2,
		Right = 3
	}
}
namespace FairyGUI
{
	public enum OriginHorizontal
	{
		Left = 0,
		Right = 1
	}
}
namespace FairyGUI
{
	public enum OriginVertical
	{
		Top = 0,
		Bottom = 1
	}
}
namespace FairyGUI
{
	public enum FillMethod
	{
		None,
		Horizontal,
		Vertical,
		Radial90,
		Radial180,
		Radial360
	}
}
namespace FairyGUI
{
	public enum FillType
	{
		None = 0,
		Scale = 1,
		ScaleMatchHeight = 2,
		ScaleMatchWidth = 3,
		ScaleFree = 4,
		ScaleNoBorder = 5
	}
}
