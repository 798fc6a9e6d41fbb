/*
 * Holds a signed-in account as the server returned it. The user id is fixed by the constructor,
 * while the token and profile fields can be replaced later. Login builds one from the user_id and
 * token in its response; other fields start null until set.
 */
namespace VALBETOR.ARStory.User
{
    public class UserInfo
    {

        string userId;

        string token;

        string nickName;

        string avatar;

        /// <summary>
        /// -1 marks a gender not yet known, kept apart from the 0, 1 and 2 codes sent at register.
        /// </summary>
        int gender = -1;

        string phone;

        string email;

        public UserInfo(string userId, string token)
        {
            this.userId = userId;
            this.token = token;
        }

        public string UserId
        {
            get { return userId; }
        }

        public string Token
        {
            get { return token; }
            set { token = value; }
        }

        public string NickName
        {
            get { return nickName; }
            set { nickName = value; }
        }

        public string Avatar
        {
            get { return avatar; }
            set { avatar = value; }
        }

        public int Gender
        {
            get { return gender; }
            set { gender = value; }
        }

        public string Phone
        {
            get { return phone; }
            set { phone = value; }
        }

        public string Email
        {
            get { return email; }
            set { email = value; }
        }
    }
}
