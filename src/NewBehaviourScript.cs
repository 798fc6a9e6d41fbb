/*
 * Test MonoBehaviour with four empty click handlers for start, play, pause and other, plus empty
 * Start and Update.
 */
using UnityEngine;

/// <summary>
/// Regular Unity MonoBehaviour
/// </summary>
public class NewBehaviourScript : MonoBehaviour
{
    public void onClickStart()
    {
    }

    public void onClickPlay()
    {
    }

    public void onClickPause()
    {
    }

    public void onClickOther()
    {
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
