/*
 * Stand-in for Unity's object model: Object (with Unity's "destroyed equals null"), GameObject,
 * Component, Behaviour, MonoBehaviour, Transform and the inspector attributes. The player loop in
 * Player.cs sends the messages (Awake, OnEnable, Start, Update, OnDestroy ...) to the behaviours.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId;
        readonly int _id = ++_nextId;
        internal bool destroyed;
        string _name;
        public virtual string name { get { return _name; } set { _name = value; } }
        public HideFlags hideFlags;

        public int GetInstanceID() { return _id; }
        public override int GetHashCode() { return _id; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static void Destroy(Object obj) { Player.Destroy(obj, 0); }
        public static void Destroy(Object obj, float t) { Player.Destroy(obj, t); }
        public static void DestroyImmediate(Object obj) { Player.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.SetScene(Player.DontDestroyScene);
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        /// <summary>
        /// Only components are searched, so asking for GameObject finds none, whereas Unity returns
        /// the active GameObjects.
        /// </summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject root in Player.Roots())
                if (root.activeSelf)
                    foreach (Component c in root.GetComponentsInChildren(type, false)) found.Add(c);
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            T copy = Instantiate(original);
            GameObject go = copy as GameObject ?? (copy as Component).gameObject;
            go.transform.SetParent(parent);
            return copy;
        }
        public static Object Instantiate(Object original)
        {
            if (original is GameObject go)
            {
                // Named as Unity names a copy; a prefab (kept inactive while loaded) gives an active copy.
                GameObject copy = go.Clone(null);
                copy.name = go.name + "(Clone)";
                if (Resources.IsPrefab(go)) copy.SetActive(true);
                return copy;
            }
            // Unlike the GameObject path above and unlike Unity, this copy keeps the original's
            // name without (Clone), and a prefab's copy is not set active.
            if (original is Component c) return c.gameObject.Clone(null).GetComponent(c.GetType());
            throw new ArgumentException("Instantiate takes a GameObject or a Component");
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene _scene;
        bool _activeSelf = true;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _scene = Player.BuildingScene ?? SceneManager.GetActiveScene();
            // A RectTransform asked for becomes the object's transform, as uGUI objects have.
            var t = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            t.Attach(this);
            Player.AddRoot(this);
            foreach (Type c in components) if (c != typeof(RectTransform)) AddComponent(c);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public Scene scene { get { return _scene; } }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy { get { return _activeSelf && (transform.parent == null ? !destroyed : transform.parent.gameObject.activeInHierarchy); } }
        public bool isStatic;

        internal void SetScene(Scene s)
        {
            _scene = s;
            foreach (Transform child in transform) child.gameObject.SetScene(s);
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            // Deactivating disables the subtree's components while they are still active, as Unity does.
            if (was && !value) Player.ActivationChanged(this, false);
            _activeSelf = value;
            if (!was && activeInHierarchy) Player.ActivationChanged(this, true);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            // DisallowMultipleComponent is not checked here, so a second instance is added where
            // Unity refuses it and logs an error.
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type need in new[] { r.m_Type0, r.m_Type1 })
                    if (need != null && GetComponent(need) == null) AddComponent(need);
            Player.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
        public Component GetComponent(string type) { return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type); }
        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            if (!includeInactive && !activeInHierarchy) return list.ToArray();
            list.AddRange(GetComponents(type));
            foreach (Transform child in transform) list.AddRange(child.gameObject.GetComponentsInChildren(type, includeInactive));
            return list.ToArray();
        }
        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        public Component GetComponentInParent(Type type)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                Component c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        /// <summary>Calls every method of that name on this object's behaviours, as Unity's SendMessage.</summary>
        public void SendMessage(string methodName) { SendMessage(methodName, null); }
        public void SendMessage(string methodName, object value)
        {
            bool found = false;
            foreach (Component c in components.ToArray())
            {
                MethodInfo m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(x => x.Name == methodName && x.GetParameters().Length <= 1)
                    .OrderByDescending(x => x.GetParameters().Length == (value == null ? 0 : 1)).FirstOrDefault();
                if (m == null) continue;
                found = true;
                Player.Guard(() => m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value }));
            }
            if (!found) Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
        }

        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            foreach (GameObject root in Player.Roots())
            {
                if (!root.activeSelf || root.name != parts[0]) continue;
                Transform t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            if (parts.Length == 1)
                foreach (GameObject root in Player.Roots())
                    foreach (Transform t in root.GetComponentsInChildren<Transform>(false))
                        if (t.name == name) return t.gameObject;
            return null;
        }

        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(name, transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]) { _activeSelf = _activeSelf, tag = tag, layer = layer };
            copy._activeSelf = false;
            copy.transform.CopyFrom(transform);
            if (parent != null) copy.transform.SetParent(parent, false);
            foreach (Component c in components.Skip(1))
            {
                var cc = (Component)c.CloneMembers();
                cc.destroyed = false;
                cc.Attach(copy);
            }
            foreach (Transform child in transform) child.gameObject.Clone(copy.transform);
            if (parent == null) copy.SetActive(_activeSelf);
            else copy._activeSelf = _activeSelf;
            return copy;
        }
    }

    public class Component : Object
    {
        GameObject _gameObject;
        internal bool m_Awoken, m_Started, m_EnabledCalled;
        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject.transform; } }
        public override string name { get { return _gameObject.name; } set { _gameObject.name = value; } }
        public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }

        internal void Attach(GameObject go)
        {
            _gameObject = go;
            m_Awoken = m_Started = m_EnabledCalled = false;
            go.components.Add(this);
        }
        internal object CloneMembers() { return MemberwiseClone(); }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return _gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }
        public void SendMessage(string methodName, object value) { _gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName) { _gameObject.SendMessage(methodName); }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && m_Awoken) Player.EnabledChanged(this, value);
            }
        }
        public bool isActiveAndEnabled { get { return _enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be m_Started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in coroutines.ToArray()) if (c.Routine == routine) c.Stop(); }
        public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToArray()) c.Stop(); }

        public void Invoke(string methodName, float time)
        {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Player.After(time, () => { if (this && gameObject.activeInHierarchy) m.Invoke(this, null); });
        }
        public static void print(object message) { Debug.Log(message); }
    }

    public class Transform : Component, IEnumerable
    {
        Transform _parent;
        readonly List<Transform> _children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        /// <summary>
        /// localEulerAngles and localRotation are separate fields here, so setting one leaves the
        /// other unchanged, while Unity keeps them as two views of one rotation.
        /// </summary>
        public Vector3 localEulerAngles;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent { get { return _parent; } set { SetParent(value); } }
        public Transform root { get { return _parent == null ? this : _parent.root; } }
        public int childCount { get { return _children.Count; } }
        public Transform GetChild(int index) { return _children[index]; }
        public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }
        /// <summary>
        /// World position is only the sum of the local positions up the chain and ignores parent
        /// scale and rotation, which Unity applies. Example: parent at (1,0,0) with scale 2 and
        /// child local (1,0,0) give (2,0,0) here but (3,0,0) in Unity.
        /// </summary>
        public Vector3 position { get { return _parent == null ? localPosition : _parent.position + localPosition; } set { localPosition = _parent == null ? value : value - _parent.position; } }
        public Vector3 eulerAngles { get { return localEulerAngles; } set { localEulerAngles = value; } }
        /// <summary>
        /// This returns the local rotation without the parents' rotations, unlike Unity's world
        /// rotation.
        /// </summary>
        public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }
        public Vector3 lossyScale { get { return _parent == null ? localScale : Scale(_parent.lossyScale, localScale); } }
        static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        /// <summary>A local point in world space (rotations are not modelled: positions and scales only).</summary>
        public Vector3 TransformPoint(Vector3 p) { return position + Scale(lossyScale, p); }

        internal void CopyFrom(Transform t)
        {
            localPosition = t.localPosition; localScale = t.localScale;
            localEulerAngles = t.localEulerAngles; localRotation = t.localRotation;
        }

        public void SetParent(Transform p) { SetParent(p, true); }
        /// <summary>
        /// worldPositionStays is ignored and the local values are always kept, so the world
        /// position moves with the new parent. Unity does that only when the flag is false;
        /// otherwise it adjusts the local values to keep the world position.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            bool was = gameObject.activeInHierarchy;
            if (_parent != null) _parent._children.Remove(this);
            else Player.RemoveRoot(gameObject);
            _parent = p;
            if (p != null)
            {
                p._children.Add(this);
                gameObject.SetScene(p.gameObject.scene);
            }
            else Player.AddRoot(gameObject);
            bool now = gameObject.activeInHierarchy;
            if (was != now) Player.ActivationChanged(gameObject, now);
        }
        internal void Detach() { if (_parent != null) _parent._children.Remove(this); else Player.RemoveRoot(gameObject); }

        /// <summary>Finds a child by name or by a path of names ("a/b"), active or not.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t._children.FirstOrDefault(c => c.name == part && !c.destroyed);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string n) { return Find(n); }
        public int GetSiblingIndex() { return _parent == null ? 0 : _parent._children.IndexOf(this); }
        public void SetAsLastSibling() { if (_parent != null) { _parent._children.Remove(this); _parent._children.Add(this); } }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
        public Vector2 anchorMin, anchorMax, pivot;
    }

    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    /// <summary>
    /// Tooltip, Header and Range discard their arguments here, while Unity keeps them in the
    /// tooltip, header, min and max fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }
    [AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    /// <summary>Marks a static method that the player calls once before the first scene loads.</summary>
    [AttributeUsage(AttributeTargets.Method)] public class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
}
