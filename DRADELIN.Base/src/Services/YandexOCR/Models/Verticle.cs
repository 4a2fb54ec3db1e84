/*
 * Holds one corner point; an absent coordinate deserializes as null, not zero.
 */
namespace DRADELIN.Base.Services.YandexOCR.Models
{
    public class Verticle
    {
        public long? x { get; set; }
        public long? y { get; set; }
    }
}
