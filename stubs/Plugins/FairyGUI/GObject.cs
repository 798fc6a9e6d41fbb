/*
 * Stand-in for FairyGUI's object model: GObject (the base of every view object: name, position,
 * size, visibility, touchability, data, events), its events (EventListener, EventContext, clicks
 * bubbling to the parents), controllers with their pages, and the display gear that shows a child
 * only on some pages of its parent's controller. The tree is what the screen print and the
 * player's commands walk; nothing is drawn.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using UnityEngine;

namespace FairyGUI
{
	/// <summary>What a handler receives: the object it listens on, the one the event began at, the data.</summary>
	public class EventContext
	{
		public object sender { get; internal set; }
		public object initiator { get; internal set; }
		public string type { get; internal set; }
		public object data;
		internal bool stopped;
		bool _prevented;
		public void StopPropagation() { stopped = true; }
		public void PreventDefault() { _prevented = true; }
		public bool isDefaultPrevented { get { return _prevented; } }
	}

	/// <summary>
	/// One event of an object. A handler may take the EventContext or nothing; a parameterless
	/// anonymous method (<c>delegate { }</c>) fits both, and is taken as EventCallback0.
	/// </summary>
	public class EventListener
	{
		readonly List<Delegate> _callbacks = new List<Delegate>();
		public object owner { get; private set; }
		public string type { get; private set; }
		public EventListener(object owner, string type) { this.owner = owner; this.type = type; }

		[OverloadResolutionPriority(1)]
		public void Add(EventCallback0 callback) { if (callback != null) _callbacks.Add(callback); }
		public void Add(EventCallback1 callback) { if (callback != null) _callbacks.Add(callback); }
		[OverloadResolutionPriority(1)]
		public void Remove(EventCallback0 callback) { _callbacks.Remove(callback); }
		public void Remove(EventCallback1 callback) { _callbacks.Remove(callback); }
		[OverloadResolutionPriority(1)]
		public void Set(EventCallback0 callback) { _callbacks.Clear(); Add(callback); }
		public void Set(EventCallback1 callback) { _callbacks.Clear(); Add(callback); }
		public void Clear() { _callbacks.Clear(); }

		/// <summary>Calls the handlers; true when one of them prevented the default.</summary>
		public bool Call() { return Call(null); }
		public bool Call(object data)
		{
			var context = new EventContext { initiator = owner, type = type, data = data };
			Invoke(context);
			return context.isDefaultPrevented;
		}
		internal void Invoke(EventContext context)
		{
			foreach (Delegate d in _callbacks.ToArray())
			{
				context.sender = owner;
				if (d is EventCallback1 c1) c1(context);
				else ((EventCallback0)d)();
			}
		}
	}

	/// <summary>Stand-ins for the display layer's types that FairyGUI's interfaces name; nothing is drawn.</summary>
	public class DisplayObject { public GObject gOwner; }
	public class Container : DisplayObject { }
	public class UpdateContext { }

	public class GObject
	{
		public string name = string.Empty;
		public object data;
		/// <summary>The package item it was made from ("ui://MainUI/BookItem"), for pools and the print.</summary>
		public string resourceURL { get; internal set; }
		public GComponent parent { get; internal set; }
		public int sourceWidth, sourceHeight;

		float _x, _y, _width, _height;
		public float alpha = 1, rotation;
		public Vector2 scale = Vector2.one;
		public bool isDisposed { get; private set; }

		// the display gear: shown only while the parent's controller is on one of these pages
		internal string gearController;
		internal int[] gearPages;
		// the group it belongs to (a sibling GGroup): hidden while the group is
		internal string groupName;

		readonly Dictionary<string, EventListener> _listeners = new Dictionary<string, EventListener>();
		internal EventListener Listener(string type)
		{
			if (!_listeners.TryGetValue(type, out EventListener l)) _listeners[type] = l = new EventListener(this, type);
			return l;
		}
		internal EventListener Existing(string type) { _listeners.TryGetValue(type, out EventListener l); return l; }
		public EventListener onClick { get { return Listener("onClick"); } }
		public EventListener onTouchBegin { get { return Listener("onTouchBegin"); } }
		public EventListener onSizeChanged { get { return Listener("onSizeChanged"); } }

		/// <summary>Raises an event here and on each parent in turn until a handler stops it.</summary>
		internal EventContext Bubble(string type, object data)
		{
			var context = new EventContext { initiator = this, type = type, data = data };
			for (GObject o = this; o != null && !context.stopped; o = o.parent)
				o.Existing(type)?.Invoke(context);
			return context;
		}

		/// <summary>The kind's name in the view format and the print.</summary>
		internal virtual string kind { get { return "object"; } }

		public float x { get { return _x; } set { SetXY(value, _y); } }
		public float y { get { return _y; } set { SetXY(_x, value); } }
		public Vector2 xy { get { return new Vector2(_x, _y); } set { SetXY(value.x, value.y); } }
		public void SetXY(float xv, float yv) { _x = xv; _y = yv; }

		public float width { get { return _width; } set { SetSize(value, _height); } }
		public float height { get { return _height; } set { SetSize(_width, value); } }
		public Vector2 size { get { return new Vector2(_width, _height); } set { SetSize(value.x, value.y); } }
		public void SetSize(float wv, float hv)
		{
			Vector2 fit = Fit(Math.Max(0, wv), Math.Max(0, hv));
			if (_width == fit.x && _height == fit.y) return;
			_width = fit.x; _height = fit.y;
			Existing("onSizeChanged")?.Call();
		}
		/// <summary>The size it takes when given one (a text field sizing itself to its text).</summary>
		internal virtual Vector2 Fit(float wv, float hv) { return new Vector2(wv, hv); }

		/// <summary>Centres the object in its parent (or the screen).</summary>
		public void Center()
		{
			Vector2 area = parent != null ? parent.size : GRoot.inst.size;
			SetXY((int)((area.x - _width) / 2), (int)((area.y - _height) / 2));
		}

		public bool visible { get; set; } = true;
		public bool touchable { get; set; } = true;
		public bool enabled { get; set; } = true;

		/// <summary>Shown: visible, not parked right of its parent, and, with a display gear, its parent's controller on one of its pages.</summary>
		internal bool shown
		{
			get
			{
				if (!visible) return false;
				if (parent == null) return true;
				// placed at or past its parent's right edge: parked off screen
				if (!(parent is GList) && parent.width > 0 && _x >= parent.width) return false;
				if (groupName != null && parent.GetChild(groupName) is GGroup g && !g.visible) return false;
				if (gearController == null) return true;
				Controller c = parent.GetController(gearController);
				return c == null || gearPages.Contains(c.selectedIndex);
			}
		}
		/// <summary>On screen: shown, and so is every parent up to a screen root.</summary>
		internal bool onStage
		{
			get
			{
				for (GObject o = this; o != null; o = o.parent)
				{
					if (!o.shown) return false;
					if (o.parent == null) return Stage.IsRoot(o);
				}
				return false;
			}
		}

		public virtual string text { get { return null; } set { } }
		public virtual string icon { get { return null; } set { } }

		public void RemoveFromParent() { if (parent != null) parent.RemoveChild(this); }
		public virtual void Dispose()
		{
			if (isDisposed) return;
			isDisposed = true;
			RemoveFromParent();
			if (Stage.inst.focus == this) Stage.inst.focus = null;
		}

		public GComponent asCom { get { return this as GComponent; } }
		public GButton asButton { get { return this as GButton; } }
		public GProgressBar asProgress { get { return this as GProgressBar; } }
		public GSlider asSlider { get { return this as GSlider; } }
		public GTextField asTextField { get { return this as GTextField; } }
		public GTextInput asTextInput { get { return this as GTextInput; } }
		public GLoader asLoader { get { return this as GLoader; } }
		public GList asList { get { return this as GList; } }

		/// <summary>Called once the object is built from its element of the view file; extensions may override.</summary>
		public virtual void ConstructFromXML(XElement xml) { }

		/// <summary>Reads the element's attributes (see UIPackage's file for the format).</summary>
		internal virtual void Setup(XElement el, UIPackage pkg)
		{
			if (Attr(el, "name") != null) name = Attr(el, "name");
			SetXY(Num(el, "x", _x), Num(el, "y", _y));
			SetSize(Num(el, "width", _width), Num(el, "height", _height));
			alpha = Num(el, "alpha", alpha);
			if (Attr(el, "visible") != null) visible = Flag(el, "visible", true);
			if (Attr(el, "touchable") != null) touchable = Flag(el, "touchable", true);
			if (Attr(el, "enabled") != null) enabled = Flag(el, "enabled", true);
			groupName = Attr(el, "group") ?? groupName;
			string gear = Attr(el, "gear");
			if (gear != null)
			{
				string[] p = gear.Split(':');
				gearController = p[0];
				gearPages = p[1].Split(',').Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
			}
			if (Attr(el, "text") != null) text = Attr(el, "text");
			if (Attr(el, "icon") != null) icon = Attr(el, "icon");
		}
		internal static string Attr(XElement el, string n) { return (string)el.Attribute(n); }
		internal static float Num(XElement el, string n, float fallback)
		{
			string s = Attr(el, n);
			return s == null ? fallback : float.Parse(s, CultureInfo.InvariantCulture);
		}
		internal static bool Flag(XElement el, string n, bool fallback)
		{
			string s = Attr(el, n);
			return s == null ? fallback : s == "true" || s == "1";
		}

		/// <summary>The print's details after the kind: texts, URLs, values.</summary>
		internal virtual string Describe() { return string.Empty; }
		internal static string Quote(string s) { return " \"" + (s ?? string.Empty).Replace("\n", "\\n") + "\""; }
		public override string ToString() { return kind + " " + name; }
	}

	/// <summary>A controller of a component: a set of pages, one selected; children's gears follow it.</summary>
	public class Controller
	{
		public string name;
		public GComponent parent { get; internal set; }
		internal readonly List<string> pages = new List<string>();
		int _selected;
		public EventListener onChanged { get; private set; }

		internal Controller(string name, IEnumerable<string> pageNames)
		{
			this.name = name;
			pages.AddRange(pageNames);
			onChanged = new EventListener(this, "onChanged");
		}
		string GetPageName(int index) { return index >= 0 && index < pages.Count ? pages[index] : null; }

		/// <summary>The selected page's index; setting it raises onChanged when it changes.</summary>
		public int selectedIndex
		{
			get { return _selected; }
			set
			{
				if (_selected == value) return;
				if (value < -1 || value >= pages.Count) throw new IndexOutOfRangeException("Controller " + name + " has no page " + value);
				_selected = value;
				onChanged.Call();
			}
		}
		/// <summary>Selects a page without raising onChanged.</summary>
		public void SetSelectedIndex(int value)
		{
			if (value < -1 || value >= pages.Count) throw new IndexOutOfRangeException("Controller " + name + " has no page " + value);
			_selected = value;
		}
		public string selectedPage
		{
			get { return GetPageName(_selected); }
			set { int i = pages.IndexOf(value); if (i >= 0) selectedIndex = i; }
		}

		internal string Describe()
		{
			string page = GetPageName(_selected);
			return " " + name + "=" + _selected + (string.IsNullOrEmpty(page) || page == _selected.ToString() ? string.Empty : "(" + page + ")");
		}
	}
}
