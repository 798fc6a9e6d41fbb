/*
 * Stand-in for FairyGUI's stage and what runs on its clock: Stage (the input focus and the
 * IKeyboard that it polls each frame), StageCamera, UIPanel (a scene object showing a package
 * component while it is active), Timers, Transition (played for its duration in real time),
 * GTweener and LongPressGesture. Player.OnUpdate drives them once a frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace FairyGUI
{
	/// <summary>
	/// A keyboard for text inputs (the app implements it over Unity's TouchScreenKeyboard). When an
	/// input gets the focus the Stage opens it; each frame it takes GetInput() as the input's text
	/// (when not null) and, once done is true, closes it and drops the focus.
	/// </summary>
	public interface IKeyboard
	{
		bool done { get; }
		string GetInput();
		void Open(string text, bool multiline, string textPlaceholder);
		void Close();
	}

	public class Stage
	{
		static Stage _inst;
		static bool _hooked;
		internal static readonly List<Transition> playing = new List<Transition>();
		public static Stage inst { get { Hook(); return _inst ?? (_inst = new Stage()); } }

		public IKeyboard keyboard { get; set; }
		GObject _focus;
		bool _keyboardOpen;

		/// <summary>The focused object; a focused text input has the keyboard open when the stage has one.</summary>
		public GObject focus
		{
			get { return _focus; }
			set
			{
				if (_focus != value)
				{
					_focus = value;
					if (_keyboardOpen) { _keyboardOpen = false; keyboard?.Close(); }
				}
				if (value is GTextInput input && keyboard != null && !_keyboardOpen)
				{
					keyboard.Open(input.text, !input.singleLine, input.promptText);
					_keyboardOpen = true;
				}
			}
		}
		internal bool KeyboardOpen { get { return _keyboardOpen; } }

		/// <summary>Takes the keyboard's text into the focused input; a done keyboard closes and drops the focus.</summary>
		internal void PollKeyboard()
		{
			if (!_keyboardOpen || !(_focus is GTextInput input)) return;
			string s = keyboard.GetInput();
			if (s != null) input.UserInput(s);
			if (keyboard.done) focus = null;
		}

		internal static void Hook()
		{
			if (_hooked) return;
			_hooked = true;
			Player.OnUpdate += Update;
		}
		static void Update()
		{
			Player.Guard(() => Timers.inst.Update());
			double now = Player.Now;
			foreach (Transition t in playing.ToArray()) Player.Guard(() => t.Tick(now));
			if (_inst != null) Player.Guard(_inst.PollKeyboard);
		}

		/// <summary>What is on the screen, bottom first: the panels' views by sorting order (hidden ones too if made), then GRoot's children.</summary>
		internal static List<GObject> Roots(bool withHidden)
		{
			var roots = UIPanel.Panels().Select(p => p.Shown ? p.ui : withHidden ? p.View : null).Where(u => u != null).Cast<GObject>().ToList();
			roots.AddRange(GRoot.inst.GetChildren());
			return roots;
		}
		internal static bool IsRoot(GObject o) { return o == GRoot.inst || UIPanel.Panels().Any(p => p.Shown && p.View == o); }
	}

	/// <summary>The camera that renders the UI; plain here.</summary>
	public class StageCamera : MonoBehaviour { }

	/// <summary>
	/// Shows a package component in a scene: its view (ui) is made on first use, is on the screen
	/// while the panel's GameObject is active, and is disposed with the panel.
	/// </summary>
	public class UIPanel : MonoBehaviour
	{
		public string packageName;
		public string componentName;
		public int sortingOrder { get; set; }
		GComponent _ui;
		UIPanel _builtFor;
		long _seq;
		static long _count;
		static readonly List<UIPanel> _all = new List<UIPanel>();

		public UIPanel() { Register(); }
		void Register() { _seq = ++_count; _builtFor = this; _ui = null; _all.Add(this); }
		internal static IEnumerable<UIPanel> Panels()
		{
			_all.RemoveAll(p => p == null);
			return _all.OrderBy(p => p.sortingOrder).ThenBy(p => p._seq).ToArray();
		}
		internal bool Shown { get { return this != null && isActiveAndEnabled; } }
		internal GComponent View { get { return _builtFor == this ? _ui : null; } }

		public GComponent ui
		{
			get
			{
				if (_builtFor != this) Register();
				if (_ui == null) CreateUI();
				return _ui;
			}
		}
		void CreateUI()
		{
			_ui = UIPackage.CreateObject(packageName, componentName) as GComponent;
			if (_ui == null) { Debug.LogError("UIPanel " + name + ": no component " + packageName + "/" + componentName); return; }
			if (_ui.width == 0 && _ui.height == 0) _ui.size = GRoot.inst.size;
		}
		void OnDestroy()
		{
			_all.Remove(this);
			if (View != null) View.Dispose();
			_ui = null;
		}
	}

	/// <summary>Calls back after an interval, a number of times (0: until removed), on the frame loop.</summary>
	public class Timers
	{
		sealed class Item { public float interval; public int repeat; public TimerCallback callback; public object param; public double next; }
		static Timers _inst;
		readonly List<Item> _items = new List<Item>();
		public static Timers inst { get { Stage.Hook(); return _inst ?? (_inst = new Timers()); } }

		public void Add(float interval, int repeat, TimerCallback callback) { Add(interval, repeat, callback, null); }
		public void Add(float interval, int repeat, TimerCallback callback, object callbackParam)
		{
			if (callback == null) return;
			Item it = _items.FirstOrDefault(i => i.callback == callback);
			if (it == null) _items.Add(it = new Item { callback = callback });
			it.interval = interval; it.repeat = repeat; it.param = callbackParam;
			it.next = Player.Now + interval;
		}
		public bool Exists(TimerCallback callback) { return _items.Any(i => i.callback == callback); }
		public void Remove(TimerCallback callback) { _items.RemoveAll(i => i.callback == callback); }

		internal void Update()
		{
			double now = Player.Now;
			foreach (Item it in _items.ToArray())
			{
				if (now < it.next || !_items.Contains(it)) continue;
				if (it.repeat > 0 && --it.repeat == 0) _items.Remove(it);
				else it.next = now + it.interval;
				Player.Guard(() => it.callback(it.param));
			}
		}
	}

	/// <summary>
	/// A transition of a component: it plays for its duration (the longest of its own and its labelled
	/// items' delay plus duration) in real time, scaled by timeScale, then calls back. An item with a
	/// target child and an x (&lt;item target="part" x="0"/&gt;) moves that child there when it completes.
	/// </summary>
	public class Transition
	{
		sealed class Item { public string label, target; public float delay, duration; public float? x; }
		readonly List<Item> _items = new List<Item>();
		readonly float _duration;
		double _elapsed, _last;
		int _times;
		PlayCompleteCallback _onComplete;
		internal bool autoPlay;
		internal int autoPlayTimes;
		readonly GComponent _owner;
		public string name { get; private set; }
		public float timeScale = 1;
		public bool playing { get; private set; }

		internal Transition(GComponent owner, XElement el)
		{
			_owner = owner;
			name = GObject.Attr(el, "name");
			_duration = GObject.Num(el, "duration", 0);
			autoPlay = GObject.Flag(el, "autoPlay", false);
			autoPlayTimes = (int)GObject.Num(el, "times", -1);
			foreach (XElement i in el.Elements("item"))
				_items.Add(new Item { label = GObject.Attr(i, "label"), delay = GObject.Num(i, "delay", 0), duration = GObject.Num(i, "duration", 0),
					target = GObject.Attr(i, "target"), x = GObject.Attr(i, "x") == null ? (float?)null : GObject.Num(i, "x", 0) });
		}
		float Total { get { return Math.Max(_duration, _items.Select(i => i.delay + i.duration).DefaultIfEmpty(0).Max()); } }

		public void Play() { Play(1, 0, null); }
		public void Play(PlayCompleteCallback onComplete) { Play(1, 0, onComplete); }
		/// <summary>Plays it that many times (a negative number: until stopped) after a delay.</summary>
		public void Play(int times, float delay, PlayCompleteCallback onComplete)
		{
			Stop(true, false);
			_times = times == 0 ? 1 : times;
			_elapsed = -delay;
			_last = Player.Now;
			_onComplete = onComplete;
			playing = true;
			Stage.Hook();
			Stage.playing.Add(this);
		}
		public void Stop() { Stop(true, false); }
		public void Stop(bool setToComplete, bool processCallback)
		{
			if (!playing) return;
			playing = false;
			Stage.playing.Remove(this);
			PlayCompleteCallback cb = _onComplete;
			_onComplete = null;
			if (setToComplete)
				foreach (Item i in _items.Where(i => i.target != null && i.x != null))
					if (_owner.GetChild(i.target) is GObject o) o.x = i.x.Value;
			if (processCallback) cb?.Invoke();
		}
		public void SetDuration(string label, float value) { foreach (Item i in _items.Where(i => i.label == label)) i.duration = value; }

		internal void Tick(double now)
		{
			if (_owner.isDisposed) { Stop(false, false); return; }
			_elapsed += (now - _last) * timeScale;
			_last = now;
			if (_elapsed < Total) return;
			if (_times < 0 || --_times > 0) _elapsed = 0;
			else Stop(true, true);
		}
	}

	/// <summary>A running tween, as FairyGUI's tween callbacks name it; the app starts none.</summary>
	public class GTweener
	{
		public object target { get; internal set; }
	}

	/// <summary>A long press on an object: onAction once the touch has been held for trigger seconds.</summary>
	public class LongPressGesture
	{
		/// <summary>Seconds a press is held before onAction, for gestures made from now on.</summary>
		public static float TRIGGER = 1.5f;
		static readonly List<LongPressGesture> _all = new List<LongPressGesture>();
		internal GObject host { get; private set; }
		internal readonly float trigger;
		public EventListener onAction { get; private set; }

		public LongPressGesture(GObject host)
		{
			this.host = host;
			trigger = TRIGGER;
			onAction = new EventListener(this, "onAction");
			_all.Add(this);
		}
		public void Dispose() { _all.Remove(this); host = null; }
		/// <summary>The gesture that a press on the object reaches: its own or its nearest parent's.</summary>
		internal static LongPressGesture For(GObject target)
		{
			for (GObject o = target; o != null; o = o.parent)
			{
				LongPressGesture g = _all.LastOrDefault(x => x.host == o);
				if (g != null) return g;
			}
			return null;
		}
	}
}
