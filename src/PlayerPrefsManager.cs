/*
 * Gathers the PlayerPrefs key names in one place, so every stored setting is read and written
 * under a single shared string.
 */
using UnityEngine;

/// <summary>
/// Player prefs key name:
/// 1、使用到PlayerPrefs的部分需要统一写在这里
/// </summary>
public class PlayerPrefsManager
{
    /// <summary>
    /// Read by AppConfig.VersionChanged, which compares the value stored under this key with
    /// Application.version.
    /// </summary>
    public const string KEY_LAST_APP_VERSION = "app_version";

    public const string KEY_CONFIG_VERSION_VERSION = "config_version_version";

    /// <summary>
    /// Each data version key is a distinct string. Renaming one leaves the value saved under the
    /// old name behind, and the new key then reads as unset.
    /// </summary>
    public const string KEY_DATA_BOOKS_VERSION = "data_books_version";
    public const string KEY_DATA_MIXBOOKS_VERSION = "data_mixbooks_version";
    public const string KEY_DATA_STORE_VERSION = "data_store_version";
    public const string KEY_DATA_STORE_SEARCH_LIST_VERSION = "data_store_search_list_version"; //搜索书单
    public const string KEY_DATA_CLASSIFY_VERSION = "data_classify_version";
    public const string KEY_DATA_RECOMMEND_VERSION = "data_recommend_version";
    public const string KEY_DATA_BARCODE_VERSION = "data_barcode_version";
    public const string KEY_DATA_PART_OF_SET_VERSION = "data_part_of_set_version";      //扫描后套装图片列表
    public const string KEY_DATA_THEME_VERSION = "data_theme_version";                  //主题原数据 
    public const string KEY_CONFIG_RESOURCES_VERSION = "config_resources_version";
    public const string KEY_CONFIG_SHOP_VERSION = "config_shop_version";
    public const string KEY_CONFIG_VERSION_URL = "config_version_url";
    public const string KEY_USAGE_FIRST_INDEX = "usage_first_index";
    public const string KEY_USAGE_FIRST_DETAIL = "usage_first_detail";               //第一次点击详情
    public const string KEY_USAGE_FIRST_DETAIL_HOLDER = "usage_first_detail_holder"; //第一次进入资源包详情
    public const string KEY_USAGE_FIRST_READING = "usage_first_reading";             //第一次阅读
}
