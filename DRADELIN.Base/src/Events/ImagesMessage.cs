using System.Collections.Generic;
using DRADELIN.Images.Dom;

namespace DRADELIN.Base.Events
{
    /// <summary>
    /// Для сериализации комментария в одну строку
    /// </summary>
    public class ImagesMessage
    {
        public string MessageText { get; set; }

        /// <summary>
        /// Serialized together with the text into one JSON string kept as the event message.
        /// </summary>
        public List<XImage> Images { get; set; }
    }
}
