using UnityEngine;

namespace FairyGUI
{
	/// <summary>
	/// The listItemProvider callback
	/// </summary>
	/// <param name="index"></param>
	/// <returns>The url of the list item.</returns>
	public delegate string ListItemProvider(int index);

	/// <summary>
	/// The list item renderer callback.
	/// </summary>
	public delegate void ListItemRenderer(int index, GObject item);
}
