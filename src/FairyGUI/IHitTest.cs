using UnityEngine;

namespace FairyGUI
{
	/// <summary>
	/// IHitTest is used for object (transparent part) hit test.
	/// </summary>
	public interface IHitTest
	{
		/// <summary>
		/// Cancel the hit test.
		/// </summary>
		void SetEnabled(bool value);

		/// <summary>
		/// Do hit test. It only works if enabled is true.
		/// </summary>
		bool HitTest(Container container, ref Vector2 localPoint);
	}
}
