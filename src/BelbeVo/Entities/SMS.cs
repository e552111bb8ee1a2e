/*
 * A plain data holder: each property reads and writes its own field directly, and nothing links
 * the three values or validates them against each other.
 */
namespace BelbeVo.Entities
{
    /// <summary>
    /// Holds receiver, body and reply-to text for a message.
    /// </summary>
    public class SMS
    {
        /// <summary>
        /// No setter checks its value, so null or empty text is stored and returned as given.
        /// </summary>
        private string reciever;
        private string body;
        private string replyTo;

        public string Reciever
        {
            get { return reciever; }
            set { reciever = value; }
        }

        public string Body
        {
            get { return body; }
            set { body = value; }
        }

        public string ReplyTo
        {
            get { return replyTo; }
            set { replyTo = value; }
        }
    }
}
