/*
 * Gives the reading scene its narration player: the native one on iOS, Unity's AudioSource
 * elsewhere. Others reach it as the AudioPlayerController beside this component.
 */
using UnityEngine;

public class AudioPlayerControllerCreator : MonoBehaviour
{
    void Awake()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (GetComponent<iOSAudioPlayerController>() == null)
            {
                gameObject.AddComponent<iOSAudioPlayerController>();
            }
        }
        else if (GetComponent<UnityAudioPlayerController>() == null)
        {
            // UnityAudioPlayerController takes the AudioSource in its own Awake.
            if (GetComponent<AudioSource>() == null)
            {
                gameObject.AddComponent<AudioSource>();
            }
            gameObject.AddComponent<UnityAudioPlayerController>();
        }
    }
}
