namespace BelbeVo.Entities
{
    /// <summary>
    /// Holds receiver, body and reply-to text for a message.
    /// </summary>
    public class SMS
    {
        private string reciever;
        private string body;
        private string replyTo;
    }
}
