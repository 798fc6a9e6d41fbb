/*
 * Stand-in for FairyGUI's containers: GComponent (children, controllers, transitions, an optional
 * scroll pane), GRoot (the screen, sized from Screen), GButton (its own "button" controller, title,
 * icon, check and radio modes), GLabel, GProgressBar and GSlider.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace FairyGUI
{
	public class GComponent : GObject
	{
		internal readonly List<GObject> children = new List<GObject>();
		internal readonly List<Controller> controllerList = new List<Controller>();
		internal readonly List<Transition> transitionList = new List<Transition>();
		public ScrollPane scrollPane { get; internal set; }
		internal override string kind { get { return "component"; } }

		public int numChildren { get { return children.Count; } }
		public GObject[] GetChildren() { return children.ToArray(); }
		public GObject GetChildAt(int index)
		{
			if (index < 0 || index >= children.Count) throw new ArgumentOutOfRangeException("index", "child index " + index + " is out of range (" + children.Count + " children)");
			return children[index];
		}
		/// <summary>The first child of that name, or null.</summary>
		public GObject GetChild(string childName) { return children.FirstOrDefault(c => c.name == childName); }
		public int GetChildIndex(GObject child) { return children.IndexOf(child); }

		public GObject AddChild(GObject child) { return AddChildAt(child, child.parent == this ? children.Count - 1 : children.Count); }
		public virtual GObject AddChildAt(GObject child, int index)
		{
			if (child == null) throw new ArgumentNullException("child");
			if (child.parent == this) { SetChildIndex(child, index); return child; }
			child.RemoveFromParent();
			children.Insert(Mathf.Clamp(index, 0, children.Count), child);
			child.parent = this;
			return child;
		}
		void SetChildIndex(GObject child, int index)
		{
			if (!children.Remove(child)) return;
			children.Insert(Mathf.Clamp(index, 0, children.Count), child);
		}
		public GObject RemoveChild(GObject child) { return RemoveChild(child, false); }
		public GObject RemoveChild(GObject child, bool dispose)
		{
			int i = children.IndexOf(child);
			return i < 0 ? child : RemoveChildAt(i, dispose);
		}
		public virtual GObject RemoveChildAt(int index, bool dispose)
		{
			GObject child = GetChildAt(index);
			children.RemoveAt(index);
			child.parent = null;
			if (dispose) child.Dispose();
			return child;
		}
		public void RemoveChildren() { RemoveChildren(0, -1, false); }
		public void RemoveChildren(int beginIndex, int endIndex, bool dispose)
		{
			if (endIndex < 0 || endIndex >= children.Count) endIndex = children.Count - 1;
			for (int i = endIndex; i >= beginIndex; i--) RemoveChildAt(i, dispose);
		}

		public Controller GetController(string controllerName) { return controllerList.FirstOrDefault(c => c.name == controllerName); }
		public Controller GetControllerAt(int index) { return controllerList[index]; }
		internal void AddController(Controller controller)
		{
			controllerList.RemoveAll(c => c.name == controller.name);
			controllerList.Add(controller);
			controller.parent = this;
		}

		public Transition GetTransition(string transitionName) { return transitionList.FirstOrDefault(t => t.name == transitionName); }

		public override void Dispose()
		{
			if (isDisposed) return;
			foreach (Transition t in transitionList) t.Stop(false, false);
			// As FairyGUI does, the children are disposed but stay in the list, so GetChild still finds them.
			foreach (GObject c in children.ToArray()) { c.parent = null; c.Dispose(); }
			base.Dispose();
		}

		internal override void Setup(XElement el, UIPackage pkg)
		{
			foreach (XElement c in el.Elements())
			{
				switch (c.Name.LocalName)
				{
					case "controller":
						string pages = Attr(c, "pages") ?? "2";
						var ctrl = new Controller(Attr(c, "name"), int.TryParse(pages, out int n)
							? Enumerable.Range(0, n).Select(i => string.Empty) : pages.Split(','));
						ctrl.SetSelectedIndex((int)Num(c, "selected", 0));
						AddController(ctrl);
						break;
					case "transition":
						transitionList.RemoveAll(t => t.name == Attr(c, "name"));
						transitionList.Add(new Transition(this, c));
						break;
					default:
						AddChild(pkg.CreateChild(c));
						break;
				}
			}
			base.Setup(el, pkg);
			string scroll = Attr(el, "scroll");
			if (scroll != null || this is GList && scrollPane == null)
				scrollPane = new ScrollPane(this, scroll ?? (Attr(el, "layout") == "row" ? "horizontal" : "vertical"));
			if (Attr(el, "header") != null && scrollPane != null) scrollPane.headerUrl = Attr(el, "header");
			foreach (Transition t in transitionList.Where(t => t.autoPlay && !t.playing)) t.Play(t.autoPlayTimes, 0, null);
		}

		internal override string Describe() { return string.Concat(controllerList.Where(Listed).Select(c => c.Describe())); }
		internal virtual bool Listed(Controller c) { return true; }
		/// <summary>Children that the print shows on this object's own line instead of their own.</summary>
		internal virtual bool ShownOnLine(GObject child) { return false; }
	}

	/// <summary>The screen: Screen.width by Screen.height; popups and overlays are added to it.</summary>
	public class GRoot : GComponent
	{
		static GRoot _inst;
		public static GRoot inst
		{
			get
			{
				if (_inst == null) _inst = new GRoot { name = "GRoot" };
				_inst.SetSize(Screen.width, Screen.height);
				return _inst;
			}
		}
		internal override string kind { get { return "root"; } }
	}

	/// <summary>A label: a component with a title (its "title" child's text) and an icon (its "icon" child's).</summary>
	public class GLabel : GComponent
	{
		string _title, _icon;
		internal override string kind { get { return "label"; } }
		public string title
		{
			get { GObject t = GetChild("title"); return t != null ? t.text : _title; }
			set { _title = value; GObject t = GetChild("title"); if (t != null) t.text = value; }
		}
		public override string text { get { return title; } set { title = value; } }
		public override string icon
		{
			get { GObject i = GetChild("icon"); return i != null ? i.icon : _icon; }
			set { _icon = value; GObject i = GetChild("icon"); if (i != null) i.icon = value; }
		}
		internal override void Setup(XElement el, UIPackage pkg)
		{
			base.Setup(el, pkg);
			if (Attr(el, "title") != null) title = Attr(el, "title");
		}
		internal override string Describe()
		{
			return (string.IsNullOrEmpty(title) ? string.Empty : Quote(title)) + (string.IsNullOrEmpty(icon) ? string.Empty : " icon=" + icon) + base.Describe();
		}
		internal override bool ShownOnLine(GObject child) { return child.name == "title" && child is GTextField || child.name == "icon" && child is GLoader; }
	}

	/// <summary>A button: a label with its own "button" controller (up, down, over, selectedOver) and a mode.</summary>
	public class GButton : GLabel
	{
		bool _selected;
		public ButtonMode mode = ButtonMode.Common;
		public EventListener onChanged { get { return Listener("onChanged"); } }
		internal override string kind { get { return "button"; } }

		/// <summary>Selected: the "button" controller on page 1 (down).</summary>
		public bool selected
		{
			get { return _selected; }
			set
			{
				if (_selected == value) return;
				_selected = value;
				Controller c = GetController("button");
				if (c != null) c.selectedIndex = value ? 1 : 0;
			}
		}

		/// <summary>What a click does to the button itself: a check button toggles, a radio one turns on.</summary>
		internal void Clicked()
		{
			if (mode == ButtonMode.Check) { selected = !selected; onChanged.Call(); }
			else if (mode == ButtonMode.Radio && !selected) { selected = true; onChanged.Call(); }
		}
		internal override void Setup(XElement el, UIPackage pkg)
		{
			base.Setup(el, pkg);
			if (GetController("button") == null) AddController(new Controller("button", new[] { "up", "down", "over", "selectedOver" }));
			string m = Attr(el, "mode");
			if (m != null) mode = m == "check" ? ButtonMode.Check : m == "radio" ? ButtonMode.Radio : ButtonMode.Common;
			if (Attr(el, "selected") != null) selected = Flag(el, "selected", false);
		}
		/// <summary>Its own controller shows only when not up.</summary>
		internal override bool Listed(Controller c) { return c.name != "button" || c.selectedIndex != 0; }
	}

	/// <summary>A progress bar: value between 0 and max (100 by default).</summary>
	public class GProgressBar : GComponent
	{
		protected double _value;
		public double max = 100;
		internal override string kind { get { return "progress"; } }
		public double value { get { return _value; } set { _value = value; } }
		internal override void Setup(XElement el, UIPackage pkg)
		{
			base.Setup(el, pkg);
			max = Num(el, "max", (float)max);
			_value = Num(el, "value", (float)_value);
		}
		internal override string Describe() { return " value=" + Format(_value) + "/" + Format(max) + base.Describe(); }
		internal static string Format(double d) { return d.ToString("0.##", CultureInfo.InvariantCulture); }
	}

	/// <summary>A slider: a progress bar that the user drags; onChanged when it moved.</summary>
	public class GSlider : GProgressBar
	{
		public EventListener onChanged { get { return Listener("onChanged"); } }
		internal override string kind { get { return "slider"; } }
		/// <summary>The user drags the grip to a value: onChanged when it moved.</summary>
		internal void Drag(double to)
		{
			to = Math.Max(0, Math.Min(max, to));
			if (to != _value) { _value = to; onChanged.Call(); }
		}
	}
}
