/*
 * Fits text and tag lists into fixed-size FairyGUI fields and keeps picture items at a fixed
 * aspect ratio. Text is shortened by growing a prefix with "..." until it overflows, then stepping
 * back one character. Tags are either joined into one text field and trimmed from the end, or laid
 * out as pooled list items, each of which opens the tag page when clicked.
 */
using FairyGUI;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// FairyGUI 功能工具
/// </summary>
public class GComUtil {
    /// <summary>
    /// 作品类型TopBar标题栏并过长截取
    /// </summary>
    public static void OnBookItemSizeChanged_Text(EventContext e) {
        // Size-change handler; shortening starts from an 11-character prefix.
        GTextField t = e.sender as GTextField;
        CutBookItemText(t, 11);
    }

    /// <summary>
    /// 作品类型item 文字过长截取
    /// </summary>
    public static void CutBookItemText(GTextField t, int optimize) {
        string s = t.text;

        // Only text taller than the field is touched; e.g. with optimize 11, if a 15-character
        // prefix first overflows, the field shows 14 characters plus "...". If no prefix
        // overflows, the last one tried has Length-1 characters.
        if (t.textHeight > t.height) {
            for (int i = optimize; i < s.Length; i++) {
                t.text = s.Substring(0, i) + "...";
                if (t.textHeight > t.height) {
                    t.text = s.Substring(0, i - 1) + "...";
                    break;
                }
            }
        }
    }

    /// <summary>
    /// 展示并截取标签
    /// 
    /// 最高优先级的词对应在数组第一个
    /// </summary>
    public static bool SetAndCutBookItemTag(GTextField t, string[] tags, string[] searchs = null) {
        // A single tag is shown as it is and gives false; an empty array leaves the text unchanged
        // and also gives false.
        if (tags.Length == 1) {
            t.text = tags[0];
            return false;
        }
        else {
            // remain holds the tags not shown, shownTags the tags shown.
            List<string> remain = new List<string>(tags);

            List<string> shownTags = new List<string>();
            string str = string.Empty;
            for (int i = 0; i < tags.Length; i++) {
                if (i > 0) {
                    str += "，";
                }
                str += tags[i];
                shownTags.Add(tags[i]);
                remain.Remove(tags[i]);
                t.text = str;
                // On overflow, tags are dropped from the end, including the one just added, until
                // the text plus "..." fits; e.g. "A，BB，CCC" becomes "A，BB...". The first tag has
                // no "，" before it, so dropping it leaves only "...".
                if (t.textHeight > t.height) {
                    for (int j = shownTags.Count - 1; j >= 0; j--) {
                        str = str.Substring(0, Mathf.Max(0, str.Length - shownTags[j].Length - "，".Length));
                        t.text = str + "...";
                        remain.Add(shownTags[j]);
                        shownTags.RemoveAt(j);
                        if (t.textHeight <= t.height) {
                            // Each hidden search word is inserted at the front of the shown tags,
                            // so later matches come before earlier ones. The list is then laid out
                            // again without search words.
                            if (searchs != null) {
                                bool hasSearch = false;
                                foreach (string s in searchs) {
                                    if (remain.Contains(s)) {
                                        shownTags.Insert(0, s);
                                        hasSearch = true;
                                    }
                                }
                                if (hasSearch) {
                                    return SetAndCutBookItemTag(t, shownTags.ToArray());
                                }
                            }
                            // true means the tags were cut.
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// 展示并截取标签
    /// </summary>
    public static bool SetAndCutBookItemTag(GList tag_list, List<DetailData.Tag> tags, FairyGUIPage page) {
        // Running width of the items placed so far, with a 24-pixel gap before each item after the
        // first.
        float usedWidth = 0f;
        for (int i = 0; i < tags.Count; i++) {
            GComponent Tag = tag_list.AddItemFromPool("ui://MainUI/Tag").asCom;
            DetailData.Tag tag = tags[i];

            GTextField txt = Tag.GetChild("text").asTextField;
            txt.text = tag.name;

            usedWidth += Tag.width;
            if (i > 0) {
                usedWidth += 48f / 2;
            }

            // 超界
            if (usedWidth >= tag_list.width) {
                // 删除当前元素
                tag_list.RemoveChildToPool(Tag);

                // 追加截断标示
                tag_list.AddItemFromPool("ui://MainUI/TagHasMore");

                return true;
            }

            // Set replaces any handler left from an earlier use of a pooled item, and each handler
            // captures its own tag.
            Tag.onClick.Set((EventContext e) => {
                if (!ClickFilter.Instance.check())
                    return;

                // Fills the sibling Page_Tag script with the tag before MainGUIScript opens that
                // page.
                PageTagScript tagScript = page.transform.parent.Find("Page_Tag")
                                    .GetComponent<PageTagScript>();
                tagScript.TagId = tag.id;
                tagScript.TagName = tag.name;

                page.GetComponentInParent<MainGUIScript>().OpenNewPage(page, "Page_Tag", true);
            });
        }

        return false;
    }

    /// <summary>
    /// TopBar标题栏并过长截取
    /// </summary>
    public static void CutTopBarTitle(GTextField t) {
        string s = t.text;
        // Same prefix search as CutBookItemText, but it tests width and starts at 10 characters.
        if (t.textWidth > t.width) {
            for (int i = 10; i < s.Length; i++) {
                t.text = s.Substring(0, i) + "...";
                if (t.textWidth > t.width) {
                    t.text = s.Substring(0, i - 1) + "...";
                    break;
                }
            }
        }
    }

    /// <summary>
    /// 作品类型item 高度按比例变化
    /// </summary>
    public static void OnBookItemSizeChaged_Pic(FairyGUI.EventContext e) {
        GComponent t = e.sender as GComponent;
        // Height follows width by a fixed factor, e.g. a width of 100 gives a height of about
        // 166.9.
        t.height = 1.6689655f * t.width;
    }
}
