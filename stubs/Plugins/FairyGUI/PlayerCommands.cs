/*
 * The player's commands on FairyGUI objects (click, hold, type, enter, slide, scroll, pull) and
 * FairyGUI's part of the screen print: what a person's finger and eyes do in the real app. An
 * object is named by a path of names from a screen root: a panel's view is named after its
 * component (Page_Index/nav_bar/btn2), a popup added to GRoot by its component's name
 * (DialogPage/dialog/btn_sure), and a list's items by index (Page_Store/list/3/btn_more).
 * The print: one object a line, two spaces deeper a level: its name (- when it has none), its
 * kind, then its text or title quoted, a loader's url with [WxH] once loaded or (failed),
 * value=v/max, each controller as name=index(page) (a button's own "button" controller only when
 * not up), a list's selected=i, and "untouchable"; a list's items are shown with [index] and its
 * pull-down header, while open, as [header]. Hidden objects (and those parked off screen, see
 * GObject.shown) and what they hold are left out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace FairyGUI
{
	static class PlayerCommands
	{
		[RuntimeInitializeOnLoadMethod]
		static void Register()
		{
			Stage.Hook();
			Player.AddCommand("click", "<path> - taps a FairyGUI object (Page_Index/nav_bar/btn2, a list item by index: Page_Store/list/3)", arg =>
				Target("click", arg, o => { Press(o); Release(o); }));
			Player.AddCommand("hold", "<path> - holds a FairyGUI object for a long press, then lets go", arg =>
				Target("hold", arg, Hold));
			Player.AddCommand("type", "<path> <text> - types into a FairyGUI text input (through the keyboard when the stage has one)", arg =>
			{
				int sp = arg.IndexOf(' ');
				string text = sp < 0 ? string.Empty : arg.Substring(sp + 1);
				return Target("type", sp < 0 ? arg : arg.Substring(0, sp), o =>
				{
					var input = o as GTextInput;
					if (input == null) { Player.Host("type: " + o.name + " is a " + o.kind + ", not an input"); return; }
					Press(input);
					Release(input);
					if (Stage.inst.KeyboardOpen && TouchScreenKeyboard.HostType(text)) Stage.inst.PollKeyboard();
					else input.UserInput(text);
				});
			});
			Player.AddCommand("enter", "- presses Enter: confirms the on-screen keyboard, or submits the focused FairyGUI input", arg =>
			{
				if (TouchScreenKeyboard.HostEnter()) { Stage.inst.PollKeyboard(); return true; }
				if (!(Stage.inst.focus is GTextInput input)) return false;
				input.onSubmit.Call();
				return true;
			});
			Player.AddCommand("slide", "<path> <value> - drags a FairyGUI slider to a value", arg =>
				WithNumber("slide", arg, (o, v) =>
				{
					if (o is GSlider s) s.Drag(v);
					else Player.Host("slide: " + o.name + " is a " + o.kind + ", not a slider");
				}));
			Player.AddCommand("scroll", "<path> <index> - scrolls a FairyGUI list to an item (another scrolling component to that many pixels)", arg =>
				WithNumber("scroll", arg, (o, v) =>
				{
					var pane = (o as GComponent)?.scrollPane;
					if (pane == null) Player.Host("scroll: " + o.name + " doesn't scroll");
					else if (o is GList list) list.ScrollToView((int)v);
					else if (pane.scrollType == ScrollType.Horizontal) pane.posX = (float)v;
					else pane.posY = (float)v;
				}));
			Player.AddCommand("pull", "<path> - pulls a FairyGUI list down past its header and lets go (pull to refresh)", arg =>
				Target("pull", arg, o =>
				{
					var pane = (o as GComponent)?.scrollPane;
					if (pane == null) Player.Host("pull: " + o.name + " doesn't scroll");
					else pane.PullDown();
				}));
			Player.OnPrint += writer => { foreach (GObject root in Stage.Roots(false)) Print(writer, root, 0, string.Empty); };
		}

		/// <summary>
		/// Finds the object and acts on it. False when no screen root has the path's first name (not a
		/// FairyGUI object); a host message when it isn't there, isn't visible or can't be touched.
		/// </summary>
		static bool Target(string command, string path, Action<GObject> act)
		{
			string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0) return false;
			GObject hidden = null;
			string missing = null;
			bool any = false;
			List<GObject> roots = Stage.Roots(true);
			for (int r = roots.Count - 1; r >= 0; r--)
			{
				if (roots[r].name != parts[0]) continue;
				any = true;
				GObject o = roots[r];
				for (int i = 1; i < parts.Length && o != null; i++)
				{
					GObject next = o is GList list && int.TryParse(parts[i], out int index)
						? (index >= 0 && index < list.numChildren ? list.GetChildAt(index) : null)
						: (o as GComponent)?.GetChild(parts[i]);
					if (next == null && missing == null) missing = "no " + parts[i] + " in " + string.Join("/", parts.Take(i));
					o = next;
				}
				if (o == null) continue;
				if (!o.onStage) { hidden = hidden ?? o; continue; }
				for (GObject p = o; p != null; p = p.parent)
					if (!p.touchable || !p.enabled)
					{
						Player.Host(command + ": " + path + " can't be touched (" + (p == o ? "itself" : p.name) + ")");
						return true;
					}
				Player.Guard(() => act(o));
				return true;
			}
			if (!any) return false;
			Player.Host(command + ": " + path + (hidden != null ? " isn't visible" : ": " + missing));
			return true;
		}

		static bool WithNumber(string command, string arg, Action<GObject, double> act)
		{
			int sp = arg.LastIndexOf(' ');
			if (sp < 0 || !double.TryParse(arg.Substring(sp + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out double v)) return false;
			return Target(command, arg.Substring(0, sp), o => act(o, v));
		}

		/// <summary>A finger comes down on the object: focus moves to it (or away), onTouchBegin bubbles.</summary>
		static void Press(GObject o)
		{
			Stage.inst.focus = o is GTextInput ? o : null;
			o.Bubble("onTouchBegin", null);
		}
		/// <summary>
		/// The finger lifts: onTouchEnd, the nearest button changes state (check and radio), then
		/// onClick bubbles up the parents; passing a list's item it selects it and raises onClickItem.
		/// </summary>
		static void Release(GObject o)
		{
			o.Bubble("onTouchEnd", null);
			GObject b = o;
			while (b != null && !(b is GButton)) b = b.parent;
			(b as GButton)?.Clicked();
			var chain = new List<GObject>();
			for (GObject p = o; p != null; p = p.parent) chain.Add(p);
			var context = new EventContext { initiator = o, type = "onClick" };
			foreach (GObject p in chain)
			{
				p.Existing("onClick")?.Invoke(context);
				if (context.stopped) break;
				if (p.parent is GList list && list.GetChildIndex(p) >= 0)
				{
					if (list.selectionMode != ListSelectionMode.None) list.selectedIndex = list.GetChildIndex(p);
					list.onClickItem.Call(p);
				}
			}
		}
		/// <summary>A long press: onAction of the gesture it reaches once held its trigger time, then the release's click.</summary>
		static void Hold(GObject o)
		{
			LongPressGesture g = LongPressGesture.For(o);
			float seconds = g != null ? g.trigger : LongPressGesture.TRIGGER;
			bool done = false;
			Press(o);
			Player.After(seconds, () =>
			{
				try
				{
					if (g != null && g.host != null) g.onAction.Call();
					if (!o.isDisposed) Release(o);
				}
				finally { done = true; }
			});
			Player.WaitUntil(() => done, seconds + 1);
		}

		static void Print(TextWriter w, GObject o, int depth, string prefix)
		{
			if (!o.shown) return;
			w.WriteLine(new string(' ', depth * 2) + prefix + (o.name.Length == 0 ? "-" : o.name) + " " + o.kind + o.Describe()
				+ (o.touchable && o.enabled ? string.Empty : " untouchable"));
			if (!(o is GComponent c)) return;
			GComponent header = c.scrollPane?.CreatedHeader;
			if (header != null && header.height > 0) Print(w, header, depth + 1, "[header] ");
			for (int i = 0; i < c.numChildren; i++)
			{
				GObject child = c.GetChildAt(i);
				if (!c.ShownOnLine(child)) Print(w, child, depth + 1, c is GList ? "[" + i + "] " : string.Empty);
			}
		}
	}
}
