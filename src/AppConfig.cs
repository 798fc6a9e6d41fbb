/*
 * Holds app-wide constants and two computed settings: the persistent data folder path, looked up
 * once and then cached, and whether the app version stored in PlayerPrefs differs from the running
 * build. The manifest's and the login API's addresses are settings: environment variables, with
 * the literals as their defaults.
 */
using UnityEngine;

public class AppConfig
{
    public const string API_BASE_URL = "https://api.reader.example/";
    public static readonly string CONFIT_VERSION_URL = Setting("READER_CONFIG_URL", "https://config.reader.example/b2/config/version.json");
    public static readonly string LOGIN_API_URL = Setting("READER_LOGIN_API_URL", "http://203.0.113.130:8080");
    public static readonly string TEST_LOGIN_API_URL = Setting("READER_TEST_LOGIN_API_URL", "http://203.0.113.10:8080");

    private static string Setting(string name, string defaultValue)
    {
        string value = System.Environment.GetEnvironmentVariable(name);
        return string.IsNullOrEmpty(value) ? defaultValue : value;
    }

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
