/*
 * Holds app-wide constants and two computed settings: the persistent data folder path, looked up
 * once and then cached, and whether the app version stored in PlayerPrefs differs from the running
 * build. The manifest's address is read from the READER_CONFIG_URL setting, the literal being its
 * default.
 */
using UnityEngine;

public class AppConfig
{
    public const string API_BASE_URL = "https://api.reader.example/";
    public static readonly string CONFIT_VERSION_URL = System.Environment.GetEnvironmentVariable("READER_CONFIG_URL") ?? "https://config.reader.example/b2/config/version.json";

    static string _datapath;
    public static string DATA_PATH
    {
        get
        {
            if (_datapath == null)
            {
                _datapath = Application.persistentDataPath;
            }

            return _datapath;
        }
    }

    public static bool VersionChanged
    {
        get
        {
            // An absent key yields the empty string, which differs from any non-empty version, so
            // a first launch also counts as changed.
            return PlayerPrefs.GetString(PlayerPrefsManager.KEY_LAST_APP_VERSION,string.Empty) != Application.version;
        }
    }

}
