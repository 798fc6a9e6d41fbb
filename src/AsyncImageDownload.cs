/*
 * Downloads pictures for uGUI Images: SetAsyncImage fetches the picture at the URL and shows it as
 * the image's sprite. One shared instance, on a hidden object that outlives scene changes, runs
 * the downloads.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AsyncImageDownload : MonoBehaviour
{
    private static AsyncImageDownload _instance;

    public static AsyncImageDownload GetInstance()
    {
        if (_instance == null)
        {
            GameObject go = new GameObject("AsyncImageDownload");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<AsyncImageDownload>();
        }
        return _instance;
    }

    public void SetAsyncImage(string url, Image image)
    {
        if (string.IsNullOrEmpty(url) || image == null)
        {
            return;
        }
        StartCoroutine(DownloadImage(url, image));
    }

    private IEnumerator DownloadImage(string url, Image image)
    {
        WWW www = new WWW(url);
        yield return www;
        if (www.error != null)
        {
            Debug.LogWarning("图片下载失败：" + url + " " + www.error);
            yield break;
        }
        Texture2D texture = www.texture;
        if (image != null)
        {
            image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
