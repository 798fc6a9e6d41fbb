/*
 * Filter attached to one display object, updated and disposed through this contract.
 */
using UnityEngine;

namespace FairyGUI
{
	/// <summary>
	/// IFilter defines the required methods for object filters.
	/// </summary>
	public interface IFilter
	{
		DisplayObject target { get; set; }
		void Update();
		void Dispose();
	}
}
