/*
 * Third-party social platforms, with UnKnown for anything not listed.
 */
using UnityEngine;

namespace VALBETOR.ARStory.User{
    public enum ThirdPartyPlatform
    {
        Weibo,
        Wechat,
        QQ,
        UnKnown
    }
}
