/*
 * JSON shape of an auth record holding token, type, expiry and uid.
 */
namespace VALBETOR.ARStory.JSONPOJO
{
    public class AuthInfoIOS
    {
        public string token;
        public int type;
        public double expired;
        public string uid;
        public bool available;

    }
}
