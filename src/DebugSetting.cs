/*
 * Drives a debug panel that keeps its options in PlayerPrefs: a test-mode toggle, a cover re-track
 * timeout and the config server address. Start fills the controls from saved values and saves each
 * edit as it happens. SwitchSource moves to the next server in a fixed cycle and clears the stored
 * data versions. Close reloads the scene named in OriginScene.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Scripting;
using UniRx;

public class DebugSetting : MonoBehaviour {
    /// <summary>
    /// Must be set before Close is called, because Close loads the scene with this name.
    /// </summary>
    public static string OriginScene;

    public Toggle Test_Field;
    public GameObject Panel;
    public InputField CoverTime;
    public Text Channel;
    public Button changeSourceButton;
    public Text changeSourceText;

    static string t2_test_link = "https://reader.example/t2/config/version.json";
    static string b2_internal_link = "https://test.example/b2/config/version.json";

    /// <summary>
    /// Defaults to 1.6 until a value is saved.
    /// </summary>
    public static float CoverReTrackTimeout {
        get {
            return PlayerPrefs.GetFloat("DebugSetting.CoverReTrackTimeout", 1.6f);
        }
        set {
            PlayerPrefs.SetFloat("DebugSetting.CoverReTrackTimeout", value);
        }
    }

    /// <summary>
    /// Stored as 1 or 0; a missing key or any value other than 1 reads as false.
    /// </summary>
    public static bool Test_Mode {
        get {
            return PlayerPrefs.GetInt("DebugSetting.Test_Mode", 0) == 1 ? true : false;
        }
        set {
            PlayerPrefs.SetInt("DebugSetting.Test_Mode", value ? 1 : 0);
        }
    }
    // Use this for initialization
    void Start () {
        Test_Field.isOn = Test_Mode;
        Test_Field.onValueChanged.AddListener((v) => {
            Test_Mode = v;
        });
        CoverTime.text = "" + CoverReTrackTimeout;
        CoverTime.onValueChanged.AddListener((v) => {
            // Text that does not parse as a float, such as an empty field mid-edit, is ignored and
            // the previous timeout stays stored.
            float timeout;
            if (float.TryParse(CoverTime.text, out timeout)) {
                CoverReTrackTimeout = timeout;
            }
        });
        Channel.text = ":" + ChannelAnalysis.CHANNEL_TEXT + ":" + Application.version;

        // A missing key means the default server. The label names both the current server and the
        // one a press will switch to.
        string originUrl = PlayerPrefs.GetString("config_version_url", AppConfig.CONFIT_VERSION_URL);
        if (originUrl == b2_internal_link) {
            changeSourceText.text = "(内部测试源) 切换为T2测试源";
        } else if (originUrl == t2_test_link) {
            changeSourceText.text = "(T2测试源) 切换为T2正式源";
        } else {
            changeSourceText.text = "(T2正式源) 切换为内部测试源";
        }
    }

    public void SwitchSource() {
        string originUrl = PlayerPrefs.GetString("config_version_url", AppConfig.CONFIT_VERSION_URL);
        Debug.Log(originUrl);
        // The cycle runs internal test, then T2 test, then default (key deleted), then back to
        // internal test. Any unrecognised saved address is treated as default.
        if (originUrl == b2_internal_link) {
            Debug.Log("1");
            PlayerPrefs.SetString("config_version_url", t2_test_link);
            changeSourceText.text = "(T2测试源) 切换为T2正式源";

        } else if (originUrl == t2_test_link) {
            Debug.Log("2");
            PlayerPrefs.DeleteKey("config_version_url");
            changeSourceText.text = "(T2正式源) 切换为内部测试源";
        } else {
            Debug.Log("3");
            PlayerPrefs.SetString("config_version_url", b2_internal_link);
            changeSourceText.text = "(内部测试源) 切换为T2测试源";
        }

        // Cleared after every switch so that no version numbers recorded from the previous server
        // remain.
        PlayerPrefs.DeleteKey("config_version_version");
        PlayerPrefs.DeleteKey("config_resources_version");
        PlayerPrefs.DeleteKey("config_shop_version");
        PlayerPrefs.DeleteKey("data_books_version");
        PlayerPrefs.DeleteKey("data_mixbooks_version");
        PlayerPrefs.DeleteKey("data_store_search_list_version");
        PlayerPrefs.DeleteKey("data_store_version");
        PlayerPrefs.DeleteKey("data_classify_version");
        PlayerPrefs.DeleteKey("data_recommend_version");
        PlayerPrefs.DeleteKey("data_barcode_version");
    }
    public void Show() {
        Panel.SetActive(true);
    }

    public void Close() {
        Panel.SetActive(false);
        UnityEngine.SceneManagement.SceneManager.LoadScene(OriginScene);
    }
}
