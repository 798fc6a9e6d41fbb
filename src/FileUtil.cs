/*
 * Copies files shipped in the streaming assets folder to another path and unpacks zip data from a
 * byte array, a file or a stream into a folder. The copy goes through a UniRx web request on the
 * streaming path, which is built once and cached. Every unzip overload feeds the stream-based one,
 * which skips entries that resolve outside the target folder and reports any failure as false.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using UniRx;

public class FileUtil {
    /// <summary>
    /// Cached streaming path; it stays null until the first GetStreamingPathForWWW call fills it.
    /// </summary>
    static string StreamingPathForWWW;

    /// <summary>
    /// Reads the source through ObservableWWW from the streaming path plus srcFilePath, then writes
    /// all the bytes to desFilePath and emits true once they are written.
    /// </summary>
    public static System.IObservable<bool> CopyAssetsFileToPersistentData(string srcFilePath,string desFilePath){
        string assetPath = GetStreamingPathForWWW() + srcFilePath;

        return ObservableWWW.GetAndGetBytes(assetPath)
            .Select(
                bytes => {

                    // Any earlier file at the destination is removed first, so afterwards it holds
                    // only the bytes just read.
                    if(File.Exists(desFilePath)){
                        File.Delete(desFilePath);
                    }

                    using var fileStream = File.Create(desFilePath);

                    fileStream.Write(bytes, 0, bytes.Length);
                    fileStream.Flush();
                    fileStream.Close();
                    return true;
                }
            );
    }

    public static string GetLocalFileScheme(){
        return "file:///";
    }

    /// <summary>
    /// The trailing slash lets callers append a relative name directly, e.g. "books/a.zip" becomes
    /// streamingAssetsPath + "/books/a.zip". Off Android, whose path is already a URL, the file
    /// scheme goes in front, as the web request needs it.
    /// </summary>
    public static string GetStreamingPathForWWW() {
        if (StreamingPathForWWW != null) {
            return StreamingPathForWWW;
        }
        string path = string.Empty;
        if (Application.platform != RuntimePlatform.Android)
            path = GetLocalFileScheme();

        StreamingPathForWWW = path + Application.streamingAssetsPath + "/";
        return StreamingPathForWWW;
    }

    public static bool UnZip(string path, byte[] zipByte, string password = null)
    {
        // Null bytes are logged and give false without touching the target folder.
        if (zipByte == null)
        {
            Debug.Log("bytes null");
            return false;
        }

        return UnZip(path, new MemoryStream(zipByte), password);
    }

    public static bool UnZip(string path, string zipFilePath, string password = null)
    {
        // A missing archive is logged and gives false before the target folder is created.
        if (!File.Exists(zipFilePath))
        {
            Debug.Log("zip file not exists");
            return false;
        }

        return UnZip(path, File.OpenRead(zipFilePath), password);
    }

    /// <summary>
    /// Extracts entries one by one; an exception stops the loop and gives false, but files written
    /// before it stay on disk.
    /// </summary>
    public static bool UnZip(string path, Stream stream, string password = null)
    {
        bool result = true;
        FileStream fileStream = null;
        ZipInputStream zipInputStream = null;
        ZipEntry zipEntry = null;

        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        try
        {
            // The root is made absolute and given a trailing separator, so the prefix test for a
            // root "data" does not also accept a sibling "data2".
            string rootPath = Path.GetFullPath(path);
            if (!rootPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                rootPath += Path.DirectorySeparatorChar;
            }

            zipInputStream = new ZipInputStream(stream);
            // A password is applied only when it is non-empty.
            if (!string.IsNullOrEmpty(password))
            {
                zipInputStream.Password = password;
            }

            while ((zipEntry = zipInputStream.GetNextEntry()) != null)
            {
                // Entries with empty names are skipped.
                if (!string.IsNullOrEmpty(zipEntry.Name))
                {
                    string filePath = Path.Combine(path, zipEntry.Name);
                    filePath = filePath.Replace('\\', '/');

                    // An entry such as "../x" resolves outside the root; it is logged and skipped
                    // while extraction goes on.
                    if (!IsInsideFolder(rootPath, filePath))
                    {
                        Debug.Log("zip entry outside target folder: " + zipEntry.Name);
                        continue;
                    }

                    // Names ending in a slash are folder entries, so only the folder is created.
                    if (filePath.EndsWith("/"))
                    {
                        Directory.CreateDirectory(filePath);
                        continue;
                    }

                    // A file's folder is made too, as an archive need not hold folder entries.
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    fileStream = File.Create(filePath);
                    // Copies the entry in 2048-byte chunks until Read returns 0, which marks the
                    // end of the current entry.
                    int size = 2048;
                    byte[] data = new byte[size];
                    while (true)
                    {
                        size = zipInputStream.Read(data, 0, data.Length);
                        if (size > 0)
                        {
                            fileStream.Write(data, 0, size);
                        }
                        else
                        {
                            break;
                        }
                    }
                    fileStream.Close();
                    // Cleared after closing so the finally block does not close it again.
                    fileStream = null;
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.ToString());
            result = false;
        }
        finally
        {
            // Closes a file left open when an exception stopped a copy, then the zip stream.
            if (fileStream != null)
            {
                fileStream.Close();
                fileStream.Dispose();
            }
            if (zipInputStream != null)
            {
                zipInputStream.Close();
                zipInputStream.Dispose();
            }
            if (zipEntry != null)
            {
                zipEntry = null;
            }
            // Forces a full collection and then a generation-1 collection after every extraction,
            // whether it succeeded or not.
            System.GC.Collect();
            System.GC.Collect(1);
        }

        return result;
    }

    /// <summary>
    /// Resolves the entry path to an absolute path and checks, by ordinal comparison, that it
    /// starts with the prepared root.
    /// </summary>
    private static bool IsInsideFolder(string rootPath, string filePath)
    {
        string fullPath = Path.GetFullPath(filePath);
        return fullPath.StartsWith(rootPath, System.StringComparison.Ordinal);
    }
}
