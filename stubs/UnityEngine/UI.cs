/*
 * Stand-in for Unity's uGUI (UnityEngine.UI) as the app uses it: Text, Image (its sprite),
 * RawImage, Button, Toggle, InputField, AspectRatioFitter, with UnityEvent; the player's click and
 * type commands reach a uGUI object by its path in the scene, and the screen print lists the
 * active ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { _calls.Add(call); }
        public void RemoveListener(UnityAction call) { _calls.Remove(call); }
        public void RemoveAllListeners() { _calls.Clear(); }
        public void Invoke() { foreach (UnityAction c in _calls.ToArray()) c(); }
    }
    /// <summary>
    /// Unity declares UnityEvent&lt;T0&gt; abstract and is only used through subclasses, but in
    /// this stub it is a concrete class that can be created directly.
    /// </summary>
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { _calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { _calls.Remove(call); }
        public void RemoveAllListeners() { _calls.Clear(); }
        public void Invoke(T0 arg) { foreach (UnityAction<T0> c in _calls.ToArray()) c(arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : EventSystems.UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }
        internal virtual string Describe() { return null; }
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
        public int fontSize = 14;
        internal override string Describe() { return "\"" + text + "\""; }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
        internal override string Describe() { return sprite == null ? "no sprite" : "sprite " + sprite.texture.width + "x" + sprite.texture.height; }
    }

    public class RawImage : Graphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
        internal override string Describe() { return texture == null ? "no texture" : texture.GetType().Name + " " + texture.width + "x" + texture.height; }
    }

    public class Selectable : EventSystems.UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged { get; } = new ToggleEvent();
        bool _isOn;
        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; } = new SubmitEvent();
        string _text = string.Empty;
        public string text
        {
            get { return _text; }
            set
            {
                value = value ?? string.Empty;
                if (_text == value) return;
                _text = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>
    /// In this stub the fitter only holds its mode and ratio. Unity's AspectRatioFitter resizes its
    /// RectTransform to match that ratio.
    /// </summary>
    public class AspectRatioFitter : EventSystems.UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        public AspectMode aspectMode;
        public float aspectRatio = 1;
    }

    /// <summary>
    /// In this stub the class is empty. Unity's CanvasScaler sets the canvas's scale factor
    /// according to its scale mode, which nothing here does.
    /// </summary>
    public class CanvasScaler : EventSystems.UIBehaviour { }

    /// <summary>The player's commands on uGUI objects: click a Button or Toggle, type into an InputField, and the print.</summary>
    static class UICommands
    {
        [RuntimeInitializeOnLoadMethod]
        static void Register()
        {
            Player.AddCommand("click", null, path =>
            {
                GameObject go = GameObject.Find(path);
                if (go == null) return false;
                var b = go.GetComponent<Button>();
                var t = go.GetComponent<Toggle>();
                if (b != null && b.interactable) b.onClick.Invoke();
                else if (t != null && t.interactable) t.isOn = !t.isOn;
                else return false;
                return true;
            });
            Player.AddCommand("type", null, arg =>
            {
                int sp = arg.IndexOf(' ');
                GameObject go = GameObject.Find(sp < 0 ? arg : arg.Substring(0, sp));
                var input = go == null ? null : go.GetComponent<InputField>();
                if (input == null) return false;
                input.text = sp < 0 ? string.Empty : arg.Substring(sp + 1);
                input.onEndEdit.Invoke(input.text);
                return true;
            });
            Player.OnPrint += output =>
            {
                foreach (GameObject root in Player.Roots().Where(r => r.activeSelf))
                    foreach (Transform t in root.GetComponentsInChildren<Transform>(false))
                    {
                        var parts = new List<string>();
                        foreach (Component c in t.gameObject.components)
                        {
                            if (c is Graphic g && g.Describe() != null) parts.Add(c.GetType().Name + " " + g.Describe());
                            else if (c is Toggle tg) parts.Add("Toggle " + (tg.isOn ? "on" : "off"));
                            else if (c is InputField f) parts.Add("InputField \"" + f.text + "\"");
                            else if (c is Button) parts.Add("Button");
                        }
                        if (parts.Count > 0) output.WriteLine("[ui] " + PathOf(t) + ": " + string.Join(", ", parts));
                    }
            };
        }
        static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }
    }
}
