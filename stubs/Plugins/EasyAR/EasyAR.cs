/*
 * Stand-in for the EasyAR plug-in's Unity behaviours, as the app calls them: the licence check
 * (EasyARBehaviour), the camera device, the render camera, image trackers and the image targets
 * loaded into them from their picture files. EasyAR's licence stays in force: EasyARBehaviour
 * refuses every key, so the camera recognises nothing and no tracker finds a target by itself.
 * Tests stand in for a recognising tracker with a target's RaiseFound and RaiseLost.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EasyAR
{
    /// <summary>Where an image target's Path points: Absolute takes it as a file path.</summary>
    public enum StorageType { Absolute }

    /// <summary>The scene's AR behaviours; each registers itself while it lives (Awake to OnDestroy).</summary>
    public class ARBuilder
    {
        public static ARBuilder Instance { get; } = new ARBuilder();
        public List<CameraDeviceBaseBehaviour> CameraDeviceBehaviours { get; } = new List<CameraDeviceBaseBehaviour>();
        public List<ImageTrackerBaseBehaviour> ImageTrackerBehaviours { get; } = new List<ImageTrackerBaseBehaviour>();
    }

    /// <summary>The engine's start: checks the licence key that is set before its Start.</summary>
    public class EasyARBehaviour : MonoBehaviour
    {
        public string Key;

        /// <summary>
        /// No key is valid here: EasyAR's licence stays in force, so every key is refused and the
        /// camera recognises nothing from then on.
        /// </summary>
        void Start()
        {
            Debug.LogError(string.IsNullOrEmpty(Key)
                ? "EasyAR: no licence key; recognition disabled"
                : "EasyAR: invalid licence key (" + Key.Length + " characters); recognition disabled");
        }
    }

    /// <summary>The device camera: captures from its Start while enabled; disabling it stops the capture.</summary>
    public class CameraDeviceBaseBehaviour : MonoBehaviour
    {
        bool _started;
        public bool Capturing { get; private set; }

        void Awake() { ARBuilder.Instance.CameraDeviceBehaviours.Add(this); }
        void Start() { _started = true; StartCapture(); }
        void OnEnable() { if (_started) StartCapture(); }
        void OnDisable() { StopCapture(); }
        void OnDestroy() { ARBuilder.Instance.CameraDeviceBehaviours.Remove(this); }

        public void StartCapture()
        {
            if (Capturing) return;
            Capturing = true;
            Player.Host("EasyAR camera: capture started");
        }

        public void StopCapture()
        {
            if (!Capturing) return;
            Capturing = false;
            Player.Host("EasyAR camera: capture stopped");
        }
    }

    public class CameraDeviceBehaviour : CameraDeviceBaseBehaviour { }

    /// <summary>Draws the camera picture; the app reads its Camera.</summary>
    [RequireComponent(typeof(Camera))]
    public class RenderCameraBehaviour : MonoBehaviour { }

    /// <summary>
    /// Tracks the image targets loaded into it, at most SimultaneousNum at a time, while tracking
    /// is started. Stopping tracking, or unloading a target, loses what it tracked (TargetLost).
    /// </summary>
    public class ImageTrackerBaseBehaviour : MonoBehaviour
    {
        public enum ImageTrackerMode { localization }

        public ImageTrackerMode Mode = ImageTrackerMode.localization;
        public int SimultaneousNum = 1;
        public bool IsTracking { get; private set; }

        readonly List<ImageTargetBaseBehaviour> _loaded = new List<ImageTargetBaseBehaviour>();
        readonly List<ImageTargetBaseBehaviour> _tracked = new List<ImageTargetBaseBehaviour>();

        /// <summary>A copy of the targets loaded, in load order.</summary>
        public List<ImageTargetBaseBehaviour> LoadedTargetBehaviours { get { return new List<ImageTargetBaseBehaviour>(_loaded); } }

        void Awake() { ARBuilder.Instance.ImageTrackerBehaviours.Add(this); }

        void OnDestroy()
        {
            ARBuilder.Instance.ImageTrackerBehaviours.Remove(this);
            foreach (ImageTargetBaseBehaviour t in _loaded) t.Forget(this);
            _loaded.Clear();
            _tracked.Clear();
        }

        public void StartTrack() { IsTracking = true; }

        public void StopTrack()
        {
            IsTracking = false;
            foreach (ImageTargetBaseBehaviour t in _tracked.ToArray()) Lose(t);
        }

        /// <summary>Takes the target out (TargetLost first if it was tracked, then TargetUnload); one still loading is dropped.</summary>
        public void UnloadImageTargetBehaviour(ImageTargetBaseBehaviour target)
        {
            if (target == null || target.Tracker != this) return;
            Lose(target);
            bool was = _loaded.Remove(target);
            target.Forget(this);
            if (was) target.RaiseLoadEvent(this, true, false);
        }

        internal void Add(ImageTargetBaseBehaviour target) { if (!_loaded.Contains(target)) _loaded.Add(target); }

        internal void Remove(ImageTargetBaseBehaviour target)
        {
            _loaded.Remove(target);
            _tracked.Remove(target);
        }

        internal void Find(ImageTargetBaseBehaviour target)
        {
            while (_tracked.Count > 0 && _tracked.Count >= Math.Max(1, SimultaneousNum)) Lose(_tracked[0]);
            _tracked.Add(target);
        }

        internal void Lose(ImageTargetBaseBehaviour target)
        {
            if (_tracked.Remove(target)) target.LostNow();
        }
    }

    public class ImageTrackerBehaviour : ImageTrackerBaseBehaviour { }

    /// <summary>What a tracker knows of a loaded target: its id, name and size (the image's aspect, width 1, unless Size was set).</summary>
    public class ImageTarget
    {
        public int Id { get; internal set; }
        public string Name { get; internal set; }
        public Vector2 Size { get; internal set; }
    }

    /// <summary>A target's events: found and lost by a tracker, loaded into and unloaded from one (with success).</summary>
    public abstract class TargetAbstractBehaviour : MonoBehaviour
    {
        public event Action<TargetAbstractBehaviour> TargetFound;
        public event Action<TargetAbstractBehaviour> TargetLost;
        public event Action<TargetAbstractBehaviour, ImageTrackerBaseBehaviour, bool> TargetLoad;
        public event Action<TargetAbstractBehaviour, ImageTrackerBaseBehaviour, bool> TargetUnload;

        /// <summary>Whether a tracker tracks it now.</summary>
        public bool Tracked { get; internal set; }

        internal void RaiseTrackEvent(bool found)
        {
            Tracked = found;
            Action<TargetAbstractBehaviour> e = found ? TargetFound : TargetLost;
            if (e != null) Player.Guard(() => e(this));
        }

        internal void RaiseLoadEvent(ImageTrackerBaseBehaviour tracker, bool status, bool load)
        {
            Action<TargetAbstractBehaviour, ImageTrackerBaseBehaviour, bool> e = load ? TargetLoad : TargetUnload;
            if (e != null) Player.Guard(() => e(this, tracker, status));
        }
    }

    /// <summary>
    /// A picture to recognise. Bind hands it to a tracker, which loads it on the next frame from
    /// Path: the file must exist and decode as an image, else TargetLoad reports false.
    /// </summary>
    public class ImageTargetBaseBehaviour : TargetAbstractBehaviour
    {
        static int _lastId;

        public string Path;
        public string Name;
        public StorageType Storage = StorageType.Absolute;
        public Vector2 Size;

        public ImageTarget Target { get; private set; }
        /// <summary>The tracker it is bound to, loaded or still loading.</summary>
        public ImageTrackerBaseBehaviour Tracker { get; private set; }
        public bool Loaded { get; private set; }

        public void Bind(ImageTrackerBaseBehaviour tracker)
        {
            if (Tracker == tracker) return;
            if (Tracker != null) Tracker.UnloadImageTargetBehaviour(this);
            Tracker = tracker;
            Target = new ImageTarget { Id = ++_lastId, Name = Name, Size = Size };
            Player.Post(() => Load(tracker));
        }

        void Load(ImageTrackerBaseBehaviour tracker)
        {
            if (!this || !tracker || Tracker != tracker) return;
            string error = null;
            if (!File.Exists(Path)) error = "no image file";
            else
            {
                var picture = new Texture2D(2, 2);
                if (!picture.LoadImage(File.ReadAllBytes(Path))) error = "the file is not an image";
                else if (Size.x <= 0 || Size.y <= 0) Size = new Vector2(1, picture.height / (float)picture.width);
            }
            if (error != null)
            {
                Debug.LogWarning("EasyAR: target " + Name + " not loaded: " + error + " (" + Path + ")");
                RaiseLoadEvent(tracker, false, true);
                return;
            }
            Target.Name = Name;
            Target.Size = Size;
            Loaded = true;
            tracker.Add(this);
            RaiseLoadEvent(tracker, true, true);
        }

        internal void Forget(ImageTrackerBaseBehaviour tracker)
        {
            if (Tracker != tracker) return;
            Tracker = null;
            Loaded = false;
            Tracked = false;
        }

        internal void LostNow() { RaiseTrackEvent(false); }

        /// <summary>
        /// What a recognising tracker does when the camera sees the target: marks it tracked and
        /// raises TargetFound. Nothing in the stand-in calls it (the licence is refused, so nothing
        /// is recognised); tests call it in the camera's place. It changes nothing and answers
        /// false when no tracker could see the target: not loaded, its tracker not tracking, or no
        /// camera device capturing. A tracker at its SimultaneousNum first loses the target it
        /// found earliest.
        /// </summary>
        public bool RaiseFound()
        {
            string why = !Loaded ? "not loaded"
                : !Tracker.IsTracking ? "its tracker is not tracking"
                : !ARBuilder.Instance.CameraDeviceBehaviours.Exists(c => c && c.Capturing) ? "no camera device is capturing"
                : null;
            if (why != null)
            {
                Player.Host("EasyAR: target " + Name + " can't be seen: " + why);
                return false;
            }
            if (Tracked) return true;
            Tracker.Find(this);
            RaiseTrackEvent(true);
            return true;
        }

        /// <summary>What a recognising tracker does when the target leaves the camera's view: raises TargetLost if it was tracked.</summary>
        public void RaiseLost()
        {
            if (Tracker != null) Tracker.Lose(this);
        }

        void OnDestroy()
        {
            if (Tracker != null) Tracker.Remove(this);
            Forget(Tracker);
        }
    }

    public class ImageTargetBehaviour : ImageTargetBaseBehaviour { }
}
