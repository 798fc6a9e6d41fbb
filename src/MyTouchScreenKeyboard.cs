/*
 * The FairyGUI keyboard over Unity's on-screen keyboard: the stage opens it when a text input gets
 * focus and reads what is typed; OnKeyboardDone runs when the user confirms.
 */
using System;
using FairyGUI;
using UnityEngine;

public class MyTouchScreenKeyboard : IKeyboard
{
    private TouchScreenKeyboard _keyboard;

    public Action OnKeyboardDone;

    public bool done
    {
        get
        {
            if (_keyboard == null)
            {
                return false;
            }
            if (_keyboard.done)
            {
                if (OnKeyboardDone != null)
                {
                    OnKeyboardDone();
                }
                return true;
            }
            return _keyboard.status != TouchScreenKeyboard.Status.Visible;
        }
    }

    public string GetInput()
    {
        return _keyboard == null ? null : _keyboard.text;
    }

    public void Open(string text, bool multiline, string textPlaceholder)
    {
        _keyboard = TouchScreenKeyboard.Open(text, TouchScreenKeyboardType.Search, false, multiline, false, false, textPlaceholder);
    }

    public void Close()
    {
        if (_keyboard != null)
        {
            _keyboard.active = false;
            _keyboard = null;
        }
    }
}
