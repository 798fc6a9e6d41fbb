/*
 * Response envelope: a numeric status code, a message, and an optional typed data payload.
 */
namespace VALBETOR.ARStory.JSONPOJO
{
    public class APIResult
    {
        public int code;

        public string msg;
    }

    public class APIResult<T>
    {
        public int code;

        public string msg;

        public T data;
    }
}
