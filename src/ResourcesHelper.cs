/*
 * Reads the saved ResInfo for a book and resource pack from res.info, in the same folder layout
 * RecognitionResources uses, and returns null when the file is missing or can't be read or parsed;
 * the cover pack is book "Covers", resource "0".
 */
using System.IO;
using UnityEngine;

/// <summary>
/// 资源路径帮助类
/// </summary>
public class ResourcesHelper
{
    public ResourcesHelper()
    {

    }

    /*读取单本识别资源信息
     * 
     * @param bookID 指定书的ID
     * @param resID 指定要加载的识别包的Id
         */
    public static ResInfo GetLocalResInfo(string bookID, string resID)
    {
        var infoPath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(AppConfig.DATA_PATH, "Recogition"), bookID), resID), "res.info");
        if (!File.Exists(infoPath))
        {
            return null;
        }
        try
        {
            string json = File.ReadAllText(infoPath);
            return JsonUtility.FromJson<ResInfo>(json);
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
            return null;
        }
    }

    public static ResInfo GetLocalCoverResInfo()
    {
        return GetLocalResInfo("Covers", "0");
    }

}
