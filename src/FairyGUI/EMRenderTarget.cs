/*
 * Contract for render targets that have a sorting order and per-frame update and reload hooks.
 */
using FairyGUI.Utils;
using UnityEngine;

namespace FairyGUI
{
	public interface EMRenderTarget
	{
		int EM_sortingOrder { get; }
		void EM_BeforeUpdate();
		void EM_Update(UpdateContext context);
		void EM_Reload();
	}
}
