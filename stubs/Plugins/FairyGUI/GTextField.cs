/*
 * Stand-in for FairyGUI's leaf objects: text fields (plain, rich and input) measured by a simple
 * font model (a CJK or full-width character is fontSize wide, any other half of it; lines wrap at
 * the width unless single-line or sized to the text), the loader (package and external URLs,
 * NTexture), image, graph and group.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UnityEngine;

namespace FairyGUI
{
	public class GTextField : GObject
	{
		protected string _text = string.Empty;
		bool _singleLine;
		AutoSizeType _autoSize = AutoSizeType.Both;
		internal int fontSize = 24;
		internal const int LineSpacing = 3;
		internal override string kind { get { return "text"; } }

		public override string text
		{
			get { return _text; }
			set { _text = value ?? string.Empty; SetSize(width, height); }
		}
		public bool singleLine { get { return _singleLine; } set { _singleLine = value; SetSize(width, height); } }
		public AutoSizeType autoSize { get { return _autoSize; } set { _autoSize = value; SetSize(width, height); } }
		public float textWidth { get { return Measure(width).x; } }
		public float textHeight { get { return Measure(width).y; } }

		/// <summary>The text as laid out: without markup for rich text.</summary>
		protected virtual string Plain { get { return _text; } }

		/// <summary>Width of the widest line and height of all lines, wrapping at the width where the field wraps.</summary>
		Vector2 Measure(float w)
		{
			bool wrap = !_singleLine && _autoSize != AutoSizeType.Both && w > 0;
			float widest = 0;
			int lines = 0;
			foreach (string para in Plain.Split('\n'))
			{
				float line = 0;
				lines++;
				foreach (char c in para)
				{
					float cw = c >= 0x2E80 ? fontSize : fontSize / 2f;
					if (wrap && line > 0 && line + cw > w) { widest = Math.Max(widest, line); line = 0; lines++; }
					line += cw;
				}
				widest = Math.Max(widest, line);
			}
			return new Vector2(widest, lines * fontSize + (lines - 1) * LineSpacing);
		}
		/// <summary>Sized to the text (autoSize both), or as high as the text at the width given (height).</summary>
		internal override Vector2 Fit(float wv, float hv)
		{
			if (_autoSize == AutoSizeType.Both) return Measure(wv);
			if (_autoSize == AutoSizeType.Height) return new Vector2(wv, Measure(wv).y);
			return new Vector2(wv, hv);
		}

		internal override void Setup(XElement el, UIPackage pkg)
		{
			fontSize = (int)Num(el, "fontSize", fontSize);
			string a = Attr(el, "autoSize");
			if (a != null) _autoSize = (AutoSizeType)Enum.Parse(typeof(AutoSizeType), a, true);
			if (Attr(el, "singleLine") != null) _singleLine = Flag(el, "singleLine", false);
			base.Setup(el, pkg);
			SetSize(width, height);
		}
		internal override string Describe() { return Quote(_text); }
	}

	/// <summary>A text field whose text may hold markup (HTML or UBB tags), left out when measured.</summary>
	public class GRichTextField : GTextField
	{
		static readonly Regex Tags = new Regex(@"<[^>]*>|\[/?[a-zA-Z]+(=[^\]]*)?\]");
		internal override string kind { get { return "richtext"; } }
		protected override string Plain { get { return Tags.Replace(_text, string.Empty); } }
	}

	/// <summary>
	/// A text input. The user's typing reaches it through the Stage: from its IKeyboard when one is
	/// set, else directly; either way onChanged follows, and Enter without a keyboard gives onSubmit.
	/// </summary>
	public class GTextInput : GTextField
	{
		public string promptText;
		public int maxLength;
		public EventListener onChanged { get { return Listener("onChanged"); } }
		public EventListener onSubmit { get { return Listener("onSubmit"); } }
		internal override string kind { get { return "input"; } }
		public GTextInput() { autoSize = AutoSizeType.None; }

		public void RequestFocus() { Stage.inst.focus = this; }
		/// <summary>Text the user entered: cut to maxLength, then onChanged if it differs.</summary>
		internal void UserInput(string s)
		{
			s = s ?? string.Empty;
			if (maxLength > 0 && s.Length > maxLength) s = s.Substring(0, maxLength);
			if (s == _text) return;
			text = s;
			onChanged.Call();
		}
		internal override void Setup(XElement el, UIPackage pkg)
		{
			base.Setup(el, pkg);
			promptText = Attr(el, "prompt") ?? promptText;
			maxLength = (int)Num(el, "maxLength", maxLength);
		}
	}

	/// <summary>A texture as FairyGUI holds it, over a Unity texture.</summary>
	public class NTexture
	{
		public Texture nativeTexture { get; private set; }
		public NTexture(Texture texture) { nativeTexture = texture; }
		public int width { get { return nativeTexture == null ? 0 : nativeTexture.width; } }
		public int height { get { return nativeTexture == null ? 0 : nativeTexture.height; } }
		/// <summary>Releases the native texture.</summary>
		public void Dispose()
		{
			if (nativeTexture != null) UnityEngine.Object.Destroy(nativeTexture);
			nativeTexture = null;
		}
	}

	/// <summary>
	/// A loader: a "ui://" URL shows an item of a package; any other URL goes to LoadExternal, which
	/// reports back through onExternalLoadSuccess or onExternalLoadFailed (the loader extension set
	/// by UIObjectFactory.SetLoaderExtension overrides it). FreeExternal releases what it loaded.
	/// </summary>
	public class GLoader : GObject
	{
		string _url;
		NTexture _texture;
		bool _external, _failed, _autoSize;
		internal override string kind { get { return "loader"; } }

		public string url
		{
			get { return _url; }
			set
			{
				if (_url == value) return;
				ClearContent();
				_url = value;
				LoadContent();
			}
		}
		public override string icon { get { return _url; } set { url = value; } }
		/// <summary>A texture shown directly, in place of a URL's content.</summary>
		public NTexture texture
		{
			get { return _texture; }
			set { ClearContent(); _url = null; _texture = value; }
		}

		protected void LoadContent()
		{
			if (string.IsNullOrEmpty(_url)) return;
			if (_url.StartsWith("ui://")) return;
			LoadExternal();
		}
		/// <summary>Loads a texture from Resources by the URL as a path.</summary>
		protected virtual void LoadExternal()
		{
			var tex = Resources.Load<Texture2D>(_url);
			if (tex != null) onExternalLoadSuccess(new NTexture(tex));
			else onExternalLoadFailed();
		}
		protected virtual void FreeExternal(NTexture texture) { }
		protected void onExternalLoadSuccess(NTexture texture)
		{
			_texture = texture;
			_external = true;
			_failed = false;
			if (_autoSize && texture != null) SetSize(texture.width, texture.height);
		}
		protected void onExternalLoadFailed() { _failed = true; }
		void ClearContent()
		{
			if (_texture != null && _external) FreeExternal(_texture);
			_texture = null;
			_external = _failed = false;
		}
		public override void Dispose()
		{
			if (isDisposed) return;
			ClearContent();
			base.Dispose();
		}

		internal override void Setup(XElement el, UIPackage pkg)
		{
			_autoSize = Flag(el, "autoSize", _autoSize);
			base.Setup(el, pkg);
			if (Attr(el, "url") != null) url = Attr(el, "url");
		}
		internal override string Describe()
		{
			string s = string.IsNullOrEmpty(_url) ? string.Empty : " url=" + _url;
			if (_texture != null && _texture.nativeTexture != null) s += " [" + _texture.width + "x" + _texture.height + "]";
			else if (_failed) s += " (failed)";
			return s;
		}
	}

	public class GImage : GObject
	{
		internal override string kind { get { return "image"; } }
	}

	/// <summary>A shape; DrawRect sizes it (nothing is drawn).</summary>
	public class GGraph : GObject
	{
		internal override string kind { get { return "graph"; } }
		public void DrawRect(float aWidth, float aHeight, int lineSize, Color lineColor, Color fillColor) { SetSize(aWidth, aHeight); }
	}

	/// <summary>A group: its members (group="name") are hidden while it is.</summary>
	public class GGroup : GObject
	{
		internal override string kind { get { return "group"; } }
	}
}
