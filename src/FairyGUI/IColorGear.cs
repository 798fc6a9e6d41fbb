using UnityEngine;

namespace FairyGUI
{
	/// <summary>
	/// IColorGear defines the methods that a component must implement if you want it interact with
	/// a ColorGear controller.
	/// </summary>
	public interface IColorGear
	{
        /// <summary>
		/// Set the component's color.
		/// </summary>
		Color color { get; set; }
	}
}
