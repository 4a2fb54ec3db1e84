/*
 * Holds the message id Wazzup24 returns after a send, empty when absent.
 */
namespace DRADELIN.Base.Integration.Wazzup24.Classes
{
    public class SendMessageResult
    {
        //DRADELIN.Base.Integration.Wazzup24.Classes.SendMessageResult
        public string messageId { get; set; } = "";
    }
}
