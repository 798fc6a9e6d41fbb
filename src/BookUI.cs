/*
 * Two handlers that log a letter and call the WindowTools singleton: a reads the volume and drops
 * the result, and b calls debug and lowers the volume by 0.1.
 */
using PoetryBookVideo.Assets.Scripts.Util;
using UnityEngine;

/// <summary>
/// Regular Unity MonoBehaviour
/// </summary>
public class BookUI : MonoBehaviour
{
    // Use this for initialization
    void Awake()
    {
    }

    void Start()
    {

    }
    // Update is called once per frame
    void Update()
    {

    }

    public void a(){
        Debug.Log("a");
	    WindowTools.GetInstance().GetVolume();
    }
    public void b(){
	Debug.Log("b");
       WindowTools.GetInstance().debug();
        WindowTools.GetInstance().DescreaseVolume(0.1f);
    }
}
