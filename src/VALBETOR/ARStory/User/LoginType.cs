/*
 * Social accounts a user can log in with.
 */
using UnityEngine;

namespace VALBETOR.ARStory.User {
    public enum LoginType {
        Weibo,  // 微博 
        Wechat, // 微信
        QQ      // qq
    }
}
