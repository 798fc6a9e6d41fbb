using UnityEngine;

namespace FairyGUI
{
	/// <summary>
	/// ITextColorGear defines the methods that a component must implement if you want it interact with
	/// a color controller, especially for text effect.
	/// </summary>
    public interface ITextColorGear: IColorGear
    {
		/// <summary>
		/// Set the component's stroke(outline) color.
		/// </summary>
        Color strokeColor { get; set; }
    }
}
