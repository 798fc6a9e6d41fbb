/*
 * Mirrors the Weibo user-info JSON so JsonUtility can fill it by matching field names to keys.
 * Nested objects such as the latest status map onto the nested types declared below.
 * ThirdPartyUserInfoConverter reads only name, avatar_hd and gender; the other fields are filled
 * when present and left at their defaults otherwise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VALBETOR.ARStory.JSONPOJO
{
    /// <summary>
    /// Top-level target of JsonUtility.FromJson, so each field name must match its JSON key
    /// exactly, including case.
    /// </summary>
    public class WeiboLoginUserInfo
    {
        public int favourites_count;
        public string created_at;
        public string verified_trade;
        public int pagefriends_count;
        public string city;
        public bool like;
        public string lang;
        /// <summary>
        /// Filled from the nested "insecurity" object through the Serializable type of the same
        /// name.
        /// </summary>
        public Insecurity insecurity;
        public string remark;
        public int star;
        public bool allow_all_act_msg;
        public int credit_score;
        public string location;
        public bool like_me;
        public int online_status;
        public int urank;
        public bool following;
        public int bi_followers_count;
        public int verified_type;
        /// <summary>
        /// Used as the nickname when a ThirdPartyUserInfo is built.
        /// </summary>
        public string name;
        /// <summary>
        /// Used as the avatar URL when a ThirdPartyUserInfo is built.
        /// </summary>
        public string avatar_hd;
        public string profile_image_url;
        public string verified_source_url;
        public int story_read_state;
        public int mbtype;
        public int block_word;
        public string verified_reason;
        public string screen_name;
        public bool allow_all_comment;
        public string avatar_large;
        public string weihao;
        public bool geo_enabled;
        public string domain;
        /// <summary>
        /// Declared as long, giving it a 64-bit range.
        /// </summary>
        public long id;
        public string profile_url;
        public string idstr;
        public int statuses_count;
        public int ptype;
        public int friends_count;
        public int vclub_member;
        public int mbrank;
        public string province;
        public int block_app;
        public string verified_reason_url;
        public string cover_image_phone;
        public int followers_count;
        /// <summary>
        /// The "status" key holds a nested object, mapped onto the Status type below.
        /// </summary>
        public Status status;
        public bool follow_me;
        public bool verified;
        public string url;
        /// <summary>
        /// The @ prefix allows the keyword as a name, and the field is still matched to the JSON
        /// key "class".
        /// </summary>
        public int @class;
        /// <summary>
        /// Kept as a string; the converter compares it with "m" and "f".
        /// </summary>
        public string gender;
        public string verified_source;
        public int user_ability;
        public string description;

        /// <summary>
        /// Serializable, so JsonUtility can fill it as a nested object.
        /// </summary>
        [Serializable]
        public class Insecurity
        {
            public bool sexual_content;
        }

        [Serializable]
        public class Annotation
        {
            public bool mapi_request;
        }

        /// <summary>
        /// Element type of Status.pic_urls.
        /// </summary>
        public class PicUrl
        {
            public string thumbnail_pic;
        }

        [Serializable]
        public class CommentManageInfo
        {
            public int comment_permission_type;
            public int approval_comment_type;
        }

        [Serializable]
        public class Visible
        {
            public int list_id;
            public int type;
        }

        /// <summary>
        /// Describes one status object embedded in the user record, with its own nested annotation,
        /// picture, comment-management and visibility types.
        /// </summary>
        [Serializable]
        public class Status
        {
            public string in_reply_to_user_id;
            public List<Annotation> annotations;
            public int mlevel;
            public string mid;
            public int userType;
            public string thumbnail_pic;
            public int attitudes_count;
            public int hasActionTypeCard;
            public string in_reply_to_status_id;
            public List<PicUrl> pic_urls;
            public List<object> darwin_tags;
            public int mblog_vip_type;
            public bool truncated;
            public string gif_ids;
            public int positive_recom_flag;
            public string idstr;
            public List<object> hot_weibo_tags;
            public string original_pic;
            public int reposts_count;
            public string created_at;
            public CommentManageInfo comment_manage_info;
            public bool is_paid;
            public int content_auth;
            public long biz_feature;
            public bool isLongText;
            public Visible visible;
            public bool can_edit;
            public bool favorited;
            public int more_info_type;
            public string source;
            public string in_reply_to_screen_name;
            public double id;
            public int comments_count;
            public string text;
            public List<object> text_tag_tips;
            public string bmiddle_pic;
            public int textLength;
            public int is_show_bulletin;
            public int source_allowclick;
            public int pending_approval_count;
            public int source_type;
        }
    }
}
