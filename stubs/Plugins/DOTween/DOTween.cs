/*
 * Stand-in for DOTween: DOTween.To moves a float from its current value (read when the tween
 * starts, on the next frame) to the end value over the duration in real time on the player's frame
 * loop, with DOTween's default ease (OutQuad), then calls OnComplete. SetUpdate and SetTarget are
 * kept; the stand-in always runs in real time, independent of Time.timeScale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal bool isIndependentUpdate;
        internal object target;
        internal TweenCallback onComplete;
        /// <summary>Advances the tween to the given real time; true once it has ended.</summary>
        internal abstract bool Advance(double now);
    }

    public sealed class Tweener : Tween
    {
        readonly DOGetter<float> _getter;
        readonly DOSetter<float> _setter;
        readonly float _end, _duration;
        float _start;
        double _startTime = -1;

        internal Tweener(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            _getter = getter;
            _setter = setter;
            _end = endValue;
            _duration = duration;
        }

        internal override bool Advance(double now)
        {
            if (_startTime < 0) { _startTime = now; _start = _getter(); }
            float t = _duration <= 0 ? 1 : (float)Math.Min(1, (now - _startTime) / _duration);
            float eased = t * (2 - t);
            _setter(t >= 1 ? _end : _start + (_end - _start) * eased);
            return t >= 1;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> _running = new List<Tween>();

        /// <summary>Tweens a float through its getter and setter to endValue in duration seconds.</summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            var t = new Tweener(getter, setter, endValue, duration);
            lock (_running)
            {
                if (_running.Count == 0) Player.OnUpdate += Update;
                _running.Add(t);
            }
            return t;
        }

        static void Update()
        {
            Tween[] now;
            lock (_running) now = _running.ToArray();
            foreach (Tween t in now)
            {
                // A tween whose getter or setter throws is logged and dropped without OnComplete.
                bool? ended = null;
                Player.Guard(() => ended = t.Advance(Player.Now));
                if (ended == false) continue;
                lock (_running)
                {
                    _running.Remove(t);
                    if (_running.Count == 0) Player.OnUpdate -= Update;
                }
                if (ended == true && t.onComplete != null) Player.Guard(() => t.onComplete());
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>isIndependentUpdate: ignore Time.timeScale (the stand-in always does).</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.isIndependentUpdate = isIndependentUpdate; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>The options of a float tween; nothing reads them, the namespace is imported by PageSearchScript.</summary>
    public struct FloatOptions { }
}
