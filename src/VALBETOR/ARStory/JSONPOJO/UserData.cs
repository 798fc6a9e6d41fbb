/*
 * Payload of the user-info response; GetUserInfo reads only user_name from it.
 */
using System;

namespace VALBETOR.ARStory.JSONPOJO
{
    [Serializable]
    public class UserData
    {
        public string avatar;

        public object email;

        public int gender;

        public object phone;

        public string user_id;

        public string user_name;
    }
}
