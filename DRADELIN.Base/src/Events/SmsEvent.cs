/*
 * Holds the name and text of an SMS feed entry. Its hash code mixes both fields, and unchecked
 * lets the multiplication wrap.
 */
namespace DRADELIN.Base.Events
{
    public class SmsEvent
    {
        public string Fio { get; set; }
        public string Text { get; set; }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((Fio != null ? Fio.GetHashCode() : 0) * 397) ^ (Text != null ? Text.GetHashCode() : 0);
            }
        }
    }
}
