/*
 * Login response payload whose user_id and token build a UserInfo.
 */
using System;

namespace VALBETOR.ARStory.JSONPOJO
{
    [Serializable]
    public class UserToken
    {

        public string user_id;

        public string token;

    }
}
