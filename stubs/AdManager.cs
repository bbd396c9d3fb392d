// Stand-in for the ad service (not rebuilt): there is no ad network here, so no video is ever loaded.
// Its events exist; only a test's own call to ReportVideoLoaded may report a load.
using System;
using UnityEngine;

public class AdManager : MonoBehaviour
{
    public static event Action<bool> onVideoAdLoaded;
    public static event Action onVideoAdShowFinished;
    public static event Action onVideoAdShowSkipped;

    bool videoLoaded;

    public bool VideoIsLoaded()
    {
        return videoLoaded;
    }

    public void ReportVideoLoaded(bool loaded)
    {
        videoLoaded = loaded;
        onVideoAdLoaded?.Invoke(loaded);
    }
}
