using UnityEngine;

/// <summary>
/// Download lifecycle states; the values skip 3 and 4, and Unknown is -1.
/// </summary>
public enum DownloadState {
        Waiting = 0,
        Downloading = 1,
        Paused = 2,
        Finished = 5,
        Failed = 6,
        Unknown = -1,
}
