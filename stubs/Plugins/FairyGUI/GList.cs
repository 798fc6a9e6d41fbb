/*
 * Stand-in for FairyGUI's lists and scrolling: GList (items from a pool by URL, a default item,
 * virtual lists whose numItems makes the items and hands each to the itemRenderer, selection and
 * onClickItem), GObjectPool, and ScrollPane (positions with onScroll/onScrollEnd, and the
 * pull-down header: while pulled, the pane sets the header's height to the distance pulled, so the
 * header's onSizeChanged sees it pass its sourceHeight; on release onPullDownRelease, after which
 * the header keeps the height given to LockHeader, or goes back to 0).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace FairyGUI
{
	/// <summary>Objects kept for reuse, by their package URL.</summary>
	public class GObjectPool
	{
		readonly Dictionary<string, Queue<GObject>> _pool = new Dictionary<string, Queue<GObject>>();
		public GObject GetObject(string url)
		{
			if (url != null && _pool.TryGetValue(url, out Queue<GObject> q) && q.Count > 0) return q.Dequeue();
			return UIPackage.CreateObjectFromURL(url);
		}
		public void ReturnObject(GObject obj)
		{
			if (obj == null || obj.resourceURL == null) return;
			if (!_pool.TryGetValue(obj.resourceURL, out Queue<GObject> q)) _pool[obj.resourceURL] = q = new Queue<GObject>();
			q.Enqueue(obj);
		}
		/// <summary>Disposes every pooled object.</summary>
		public void Clear()
		{
			foreach (Queue<GObject> q in _pool.Values) foreach (GObject o in q) o.Dispose();
			_pool.Clear();
		}
	}

	public class GList : GComponent
	{
		public string defaultItem;
		public ListItemProvider itemProvider;
		public ListItemRenderer itemRenderer;
		public ListSelectionMode selectionMode = ListSelectionMode.Single;
		internal ListLayoutType layout;
		internal int lineGap;
		public GObjectPool itemPool { get; private set; } = new GObjectPool();
		public EventListener onClickItem { get { return Listener("onClickItem"); } }
		bool _virtual, _loop;
		int _numItems, _selected = -1;
		internal override string kind { get { return "list"; } }

		public void SetVirtual() { _virtual = true; }
		public void SetVirtualAndLoop() { _virtual = _loop = true; }

		GObject GetFromPool(string url) { return itemPool.GetObject(url ?? defaultItem); }
		public GObject AddItemFromPool() { return AddItemFromPool(null); }
		public GObject AddItemFromPool(string url)
		{
			GObject obj = GetFromPool(url);
			if (obj == null) throw new ArgumentException("FairyGUI: no list item " + (url ?? defaultItem));
			return AddChild(obj);
		}
		public void RemoveChildToPool(GObject child) { RemoveChild(child); itemPool.ReturnObject(child); }
		void RemoveChildToPoolAt(int index) { itemPool.ReturnObject(RemoveChildAt(index, false)); }
		public void RemoveChildrenToPool() { RemoveChildrenToPool(0, -1); }
		public void RemoveChildrenToPool(int beginIndex, int endIndex)
		{
			if (endIndex < 0 || endIndex >= numChildren) endIndex = numChildren - 1;
			for (int i = endIndex; i >= beginIndex; i--) RemoveChildToPoolAt(i);
		}
		public override GObject RemoveChildAt(int index, bool dispose)
		{
			if (index == _selected) _selected = -1;
			else if (index < _selected) _selected--;
			return base.RemoveChildAt(index, dispose);
		}

		/// <summary>
		/// The number of items. Setting it makes that many items (each from the itemProvider's URL, or
		/// the default item), reusing those already there, and hands each to the itemRenderer. A
		/// virtual list here keeps all its items made, so child index and item index are the same.
		/// </summary>
		public int numItems
		{
			get { return _virtual ? _numItems : numChildren; }
			set
			{
				_numItems = Math.Max(0, value);
				for (int i = 0; i < _numItems; i++)
				{
					string url = (itemProvider != null ? itemProvider(i) : null) ?? defaultItem;
					if (i < numChildren && children[i].resourceURL != url)
					{
						RemoveChildToPoolAt(i);
						AddChildAt(GetFromPool(url), i);
					}
					else if (i >= numChildren) AddItemFromPool(url);
				}
				while (numChildren > _numItems) RemoveChildToPoolAt(numChildren - 1);
				if (itemRenderer != null) for (int i = 0; i < _numItems; i++) itemRenderer(i, children[i]);
			}
		}

		public int selectedIndex
		{
			get { return _selected; }
			set
			{
				_selected = value >= 0 && value < numChildren ? value : -1;
				for (int i = 0; i < numChildren; i++)
					if (children[i] is GButton b) b.selected = i == _selected;
			}
		}

		bool Horizontal { get { return layout == ListLayoutType.SingleRow || layout == ListLayoutType.FlowVertical; } }
		/// <summary>Where an item starts along the list's axis: the items before it and their gaps.</summary>
		float Offset(int index)
		{
			float pos = 0;
			foreach (GObject c in children.Take(index)) pos += (Horizontal ? c.width : c.height) + lineGap;
			return pos;
		}
		public void ScrollToView(int index) { ScrollToView(index, false, false); }
		public void ScrollToView(int index, bool ani) { ScrollToView(index, ani, false); }
		public void ScrollToView(int index, bool ani, bool setFirst)
		{
			if (scrollPane == null || index < 0) return;
			if (_loop && _numItems > 0) index %= _numItems;
			float pos = Offset(Math.Min(index, numChildren));
			if (Horizontal) scrollPane.SetPosX(pos, ani);
			else scrollPane.SetPosY(pos, ani);
		}
		/// <summary>Sizes the list along its axis to hold that many items.</summary>
		public void ResizeToFit(int itemCount) { ResizeToFit(itemCount, 0); }
		public void ResizeToFit(int itemCount, int minSize)
		{
			int n = Math.Min(itemCount, numChildren);
			float s = Math.Max(minSize, n == 0 ? 0 : Offset(n) - lineGap);
			if (Horizontal) width = s; else height = s;
		}

		internal override void Setup(XElement el, UIPackage pkg)
		{
			defaultItem = Attr(el, "item") ?? defaultItem;
			string l = Attr(el, "layout");
			if (l != null) layout = l == "row" ? ListLayoutType.SingleRow : l == "flow" ? ListLayoutType.FlowHorizontal : ListLayoutType.SingleColumn;
			lineGap = (int)Num(el, "lineGap", lineGap);
			base.Setup(el, pkg);
			for (int i = (int)Num(el, "items", 0); i > 0; i--) AddItemFromPool();
		}
		internal override string Describe() { return (_selected >= 0 ? " selected=" + _selected : string.Empty) + base.Describe(); }
	}

	public class ScrollPane
	{
		readonly GComponent owner;
		internal readonly ScrollType scrollType;
		float _posX, _posY;
		int _headerLock;
		internal string headerUrl;
		GComponent _header;
		public EventListener onScroll { get; private set; }
		public EventListener onScrollEnd { get; private set; }
		public EventListener onPullDownRelease { get; private set; }

		internal ScrollPane(GComponent owner, string type)
		{
			this.owner = owner;
			scrollType = type == "horizontal" ? ScrollType.Horizontal : type == "both" ? ScrollType.Both : ScrollType.Vertical;
			onScroll = new EventListener(this, "onScroll");
			onScrollEnd = new EventListener(this, "onScrollEnd");
			onPullDownRelease = new EventListener(this, "onPullDownRelease");
		}

		/// <summary>The pull-down header, made from the list's header URL (its package-item extension applies).</summary>
		public GComponent header
		{
			get
			{
				if (_header == null && headerUrl != null)
				{
					_header = UIPackage.CreateObjectFromURL(headerUrl) as GComponent;
					if (_header != null) { _header.SetSize(owner.width, 0); _header.parent = owner; }
				}
				return _header;
			}
		}
		internal GComponent CreatedHeader { get { return _header; } }

		public float posX { get { return _posX; } set { SetPosX(value, false); } }
		public float posY { get { return _posY; } set { SetPosY(value, false); } }
		public void SetPosX(float value, bool ani) { SetPos(value, _posY, ani); }
		public void SetPosY(float value, bool ani) { SetPos(_posX, value, ani); }
		/// <summary>Moves the view: onScroll at once, onScrollEnd when it stops (after 0.3 s when animated).</summary>
		void SetPos(float xv, float yv, bool ani)
		{
			if (xv == _posX && yv == _posY) return;
			_posX = xv; _posY = yv;
			onScroll.Call();
			if (ani) Player.After(0.3, () => { if (!owner.isDisposed) onScrollEnd.Call(); });
			else onScrollEnd.Call();
		}

		/// <summary>Holds the header open at that height (0 lets it close).</summary>
		public void LockHeader(int size)
		{
			_headerLock = size;
			if (header != null) header.SetSize(header.width, size);
		}

		/// <summary>The user pulls the view down past the header's height and lets go.</summary>
		internal void PullDown()
		{
			GComponent h = header;
			float full = h != null && h.sourceHeight > 0 ? h.sourceHeight : 100;
			foreach (float part in new[] { 0.5f, 1f, 1.5f })
			{
				_posY = -full * part;
				if (h != null) h.SetSize(owner.width, full * part);
				onScroll.Call();
			}
			onPullDownRelease.Call();
			_posY = 0;
			if (h != null) h.SetSize(owner.width, _headerLock);
			onScrollEnd.Call();
		}
	}
}
