/*
 * Receives a GTweener's start, per-update and completion callbacks, each passed the tweener
 * itself.
 */
using UnityEngine;

namespace FairyGUI
{
    /// <summary>
    /// GTween callback interface
    /// </summary>
    public interface ITweenListener
    {
        void OnTweenStart(GTweener tweener);
        void OnTweenUpdate(GTweener tweener);
        void OnTweenComplete(GTweener tweener);
    }
}
