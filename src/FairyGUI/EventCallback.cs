using UnityEngine;

namespace FairyGUI
{
	/// <summary>
	/// The delegate for an event handler that accepts no parameter.
	/// </summary>
	public delegate void EventCallback0();

	/// <summary>
	/// The delegate for an event handler that accepts one EventContext as the parameter.
	/// </summary>
	/// <param name="context"></param>
	public delegate void EventCallback1(EventContext context);
}
