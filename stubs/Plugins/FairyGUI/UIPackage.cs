/*
 * Stand-in for FairyGUI's UIPackage and UIObjectFactory. A package is one plain XML file,
 * Assets/Resources/<path>.xml under the project (AddPackage("FairyGUI/MainUI")), in this format:
 *
 *   <package name="MainUI">
 *     <component name="Page_Index">                 a package item: one top-level element each;
 *       <controller name="c1" pages="a,b,c"/>       its element name is the kind that CreateObject
 *       <transition name="show" duration="0.3"/>    makes
 *       <component name="nav_bar" src="NavBar"/>
 *       <list name="list" item="ui://MainUI/BookItem" header="ui://MainUI/PullToRefreshHeader"/>
 *     </component>
 *     <button name="TabButton"><text name="title"/></button>
 *   </package>
 *
 * Kinds (element names): component, button, label, progress, slider, list (containers), text,
 * richtext, input, loader, image, graph, group. A container's child elements are its children
 * (a list's are its items), except:
 *   <controller name pages selected/>  pages: names separated by commas, or a count ("4");
 *   <transition name duration autoPlay times> with <item label delay duration target x/> children
 *       (the labelled parts that SetDuration reaches): it plays for the longest of them, in seconds;
 *       autoPlay="true" starts it when made, times="-1" (the default) repeats it until stopped; an
 *       item's target child moves to its x when the transition completes.
 * Attributes, all optional:
 *   name (the item's name for an item; a src instance keeps Comp's unless given); x (at or past
 *   the parent's width, outside a list: off screen, as hidden), y, width,
 *   height (0; text fields size themselves; a panel's view without a size takes the screen's);
 *   alpha; visible, touchable,
 *   enabled ("false" to turn off); src="Comp": an instance of the package's item Comp, with its
 *   children, controllers, transitions and attributes, this element's own added or overriding;
 *   gear="c1:0,2": shown only while the parent's controller c1 is on page 0 or 2;
 *   group="g": a member of the sibling group g, hidden while g is;
 *   text / title (texts, button and label titles), icon (button, label), url (loader);
 *   fontSize (24), autoSize (both, height, none or shrink; text fields size to their text by
 *   default), singleLine; prompt, maxLength (input); autoSize="true" (loader);
 *   mode (check or radio), selected (button); value, max (progress, slider);
 *   scroll (vertical, horizontal or both): a scroll pane (lists always have one), header: the
 *   URL of its pull-down header; list: item (the default item URL), items (that many default
 *   items made), layout (column, row or flow), lineGap.
 * Buttons get a "button" controller (up, down, over, selectedOver) unless they declare one. A name
 * that isn't there gives null, as in FairyGUI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

namespace FairyGUI
{
	public class UIPackage
	{
		static readonly Dictionary<string, UIPackage> _packages = new Dictionary<string, UIPackage>();
		readonly Dictionary<string, XElement> _items = new Dictionary<string, XElement>();
		public string name { get; private set; }
		public string assetPath { get; private set; }

		/// <summary>Reads a package from Assets/Resources/&lt;assetPath&gt;.xml; a package added before is returned again.</summary>
		public static UIPackage AddPackage(string assetPath)
		{
			foreach (UIPackage p in _packages.Values) if (p.assetPath == assetPath) return p;
			string file = Path.Combine(Player.ProjectPath, "Assets", "Resources", assetPath + ".xml");
			if (!File.Exists(file)) throw new FileNotFoundException("FairyGUI: package " + assetPath + " not found", file);
			XElement root = XDocument.Load(file).Root;
			var pkg = new UIPackage { name = (string)root.Attribute("name"), assetPath = assetPath };
			foreach (XElement el in root.Elements()) pkg._items[(string)el.Attribute("name")] = el;
			_packages[pkg.name] = pkg;
			return pkg;
		}
		public static UIPackage GetByName(string name)
		{
			_packages.TryGetValue(name ?? string.Empty, out UIPackage p);
			return p;
		}

		public static GObject CreateObject(string pkgName, string resName)
		{
			UIPackage pkg = GetByName(pkgName);
			if (pkg == null) { Debug.LogError("FairyGUI: package not added: " + pkgName); return null; }
			return pkg.CreateObject(resName);
		}
		/// <summary>Makes the object that a "ui://Package/Name" URL names, or null.</summary>
		public static GObject CreateObjectFromURL(string url)
		{
			if (url == null || !url.StartsWith("ui://")) return null;
			string[] p = url.Substring(5).Split('/');
			return p.Length == 2 ? CreateObject(p[0], p[1]) : null;
		}
		public GObject CreateObject(string resName)
		{
			if (resName == null || !_items.TryGetValue(resName, out XElement def))
			{
				Debug.LogWarning("FairyGUI: " + name + " has no item " + resName);
				return null;
			}
			return Build(def, def.Name.LocalName, resName);
		}

		/// <summary>A child element of a component: its kind is the element's name.</summary>
		internal GObject CreateChild(XElement el) { return Build(el, el.Name.LocalName, (string)el.Attribute("src")); }

		GObject Build(XElement el, string kind, string item)
		{
			string url = item == null ? null : "ui://" + name + "/" + item;
			GObject obj = UIObjectFactory.NewObject(kind, url);
			Fill(obj, el, 0);
			if (url != null) obj.resourceURL = url;
			obj.sourceWidth = (int)obj.width;
			obj.sourceHeight = (int)obj.height;
			obj.ConstructFromXML(el);
			return obj;
		}
		void Fill(GObject obj, XElement el, int depth)
		{
			string src = (string)el.Attribute("src");
			if (src != null && depth < 16)
			{
				if (_items.TryGetValue(src, out XElement def)) Fill(obj, def, depth + 1);
				else Debug.LogWarning("FairyGUI: " + name + " has no item " + src);
			}
			obj.Setup(el, this);
		}
	}

	/// <summary>Which classes the package's objects are made as: the loader extension, and extensions by item URL.</summary>
	public static class UIObjectFactory
	{
		static Type _loader;
		static readonly Dictionary<string, Type> _extensions = new Dictionary<string, Type>();

		/// <summary>Every loader of a package is made as this GLoader subclass.</summary>
		public static void SetLoaderExtension(Type type) { _loader = type; }
		/// <summary>The package item with this URL (and every instance of it) is made as this class.</summary>
		public static void SetPackageItemExtension(string url, Type type) { _extensions[url] = type; }

		public static GObject NewObject(string kind, string url)
		{
			if (url != null && _extensions.TryGetValue(url, out Type ext)) return (GObject)Activator.CreateInstance(ext, true);
			switch (kind)
			{
				case "component": return new GComponent();
				case "button": return new GButton();
				case "label": return new GLabel();
				case "progress": return new GProgressBar();
				case "slider": return new GSlider();
				case "list": return new GList();
				case "text": return new GTextField();
				case "richtext": return new GRichTextField();
				case "input": return new GTextInput();
				case "loader": return _loader != null ? (GObject)Activator.CreateInstance(_loader, true) : new GLoader();
				case "image": return new GImage();
				case "graph": return new GGraph();
				case "group": return new GGroup();
				default: throw new ArgumentException("FairyGUI: unknown kind <" + kind + ">");
			}
		}
	}
}
