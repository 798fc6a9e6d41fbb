/*
 * Enumerations that FairyGUI components use to choose layout, auto sizing, blending, button
 * behaviour, child render order, screen fitting, flipping and hit testing. Others cover list
 * layout and selection, overflow, popup direction, scroll bar display, scroll axes and vertical
 * alignment. Each one is a plain value that the component code reads to pick its behaviour.
 */
namespace FairyGUI
{
	public enum AutoSizeType
	{
		None,
		Both,
		Height,
		Shrink
	}

	public enum BlendMode
	{
		Normal,
		None,
		Add,
		Multiply,
		Screen,
		Erase,
		Mask,
		Below,
		Off,
		Custom1,
		Custom2,
		Custom3
	}

	public enum ButtonMode
	{
		Common,
		Check,
		Radio
	}

	public enum ChildrenRenderOrder
	{
		Ascent,
		Descent,
		Arch
	}

	public enum FitScreen
	{
		None,
		FitSize,
		FitWidthAndSetMiddle,
		FitHeightAndSetCenter
	}

	public enum FlipType
	{
		None,
		Horizontal,
		Vertical,
		Both
	}

	public enum GroupLayoutType
	{
		None,
		Horizontal,
		Vertical
	}

	public enum HitTestMode
	{
		Default,
		Raycast
	}

	public enum ListLayoutType
	{
		SingleColumn,
		SingleRow,
		FlowHorizontal,
		FlowVertical,
		Pagination
	}

	public enum ListSelectionMode
	{
		Single,
		Multiple,
		Multiple_SingleClick,
		None
	}

	public enum OverflowType
	{
		Visible,
		Hidden,
		Scroll
	}

	public enum PopupDirection
	{
		Auto,
		Up,
		Down
	}

	public enum ScrollBarDisplayType
	{
		Default,
		Visible,
		Auto,
		Hidden
	}

	public enum ScrollType
	{
		Horizontal,
		Vertical,
		Both
	}

	public enum VertAlignType
	{
		Top,
		Middle,
		Bottom
	}
}
