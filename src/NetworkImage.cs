using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class NetworkImage : MonoBehaviour
{
    public string imageUrl;

    Image image;

    public void SetImage(string imageUrl)
    {
        this.imageUrl = imageUrl;
        AsyncImageDownload.GetInstance().SetAsyncImage(this.imageUrl, image);
    }

    // Use this for initialization
    void Start()
    {
        image = GetComponent<Image>();
        SetImage(imageUrl);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
