/*
 * Test MonoBehaviour with empty Start and Update and a private method LogAudioSource that checks a local
 * AudioSource before logging it.
 */
using UniRx.Diagnostics;
using UnityEngine;
using UnityEngine.Video;
using UniRx;

/// <summary>
/// Regular Unity MonoBehaviour
/// </summary>
public class NewBehaviourScript1 : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }

    private void LogAudioSource()
    {
        AudioSource source = null;

        if (source != null)
        {
            Debug.Log(source);
        }
    }

}
