/*
 * Four integer edge insets (left, right, top and bottom) held as a value type.
 */
namespace FairyGUI
{
	/// <summary>
	/// Margin defines the blank area of a component.
	/// </summary>
    public struct Margin
    {
        public int left;
        public int right;
        public int top;
		public int bottom;
	}
}
