/*
 * Holds one phone number for display: a title, the number as stored and as shown, a comment, and
 * flags for international, notification and main numbers.
 */
namespace DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection
{
    public class PhoneDto
    {
        public bool IsInternational { get; set; } = false;          
        public string Title { get; set; } = "";
        public string OriginalPhone { get; set; } = "";
        public string DisplayPhone { get; set; } = "";
        public string Comment { get; set; } = "";
        public bool IsNotification { get; set; }
        public bool IsMain { get; set; }


    }
}
