/*
 * Stand-in for Unity's TouchScreenKeyboard: the on-screen keyboard that Open shows. What the user
 * types on it comes from the player's commands (FairyGUI's type and enter hand it on through
 * HostType and HostEnter): the text changes, and Enter makes its status Done and closes it.
 */
namespace UnityEngine
{
    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress, Social = 9, Search = 10 }

    public class TouchScreenKeyboard
    {
        public enum Status { Visible, Done, Canceled, LostFocus }

        static TouchScreenKeyboard _open;
        Status _status = Status.Visible;
        bool _active = true;

        /// <summary>Unity has it on phones only.</summary>
        public static bool isSupported { get { return Application.isMobilePlatform; } }
        public static bool hideInput;
        public static bool visible { get { return _open != null && _open._active; } }

        public string text { get; set; }
        public TouchScreenKeyboardType type { get; private set; }
        public Status status { get { return _status; } }
        public bool done { get { return _status == Status.Done; } }
        public bool wasCanceled { get { return _status == Status.Canceled; } }
        /// <summary>Shown; setting it false hides it (its status becomes LostFocus).</summary>
        public bool active
        {
            get { return _active; }
            set
            {
                if (_active == value) return;
                _active = value;
                if (value) { _status = Status.Visible; _open = this; }
                else if (_status == Status.Visible) _status = Status.LostFocus;
                if (!value && _open == this) _open = null;
            }
        }

        public static TouchScreenKeyboard Open(string text) { return Open(text, TouchScreenKeyboardType.Default); }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType) { return Open(text, keyboardType, true, false, false, false, string.Empty); }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure) { return Open(text, keyboardType, autocorrection, multiline, secure, false, string.Empty); }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
        {
            if (_open != null) _open.active = false;
            _open = new TouchScreenKeyboard { text = text ?? string.Empty, type = keyboardType };
            Player.Host("keyboard open");
            return _open;
        }

        /// <summary>The player types on the shown keyboard: its text becomes this. False when none is shown.</summary>
        public static bool HostType(string value)
        {
            if (_open == null) return false;
            _open.text = value ?? string.Empty;
            return true;
        }
        /// <summary>The player presses Enter on the shown keyboard: it is done and closes. False when none is shown.</summary>
        public static bool HostEnter()
        {
            if (_open == null) return false;
            TouchScreenKeyboard k = _open;
            k._status = Status.Done;
            k._active = false;
            _open = null;
            Player.Host("keyboard done");
            return true;
        }
    }
}
