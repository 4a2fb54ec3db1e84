using System.Collections.Generic;

namespace DRADELIN.Base.Documents
{
    /// <summary>
    /// A pack of printed documents of one contract type, found by its alias.
    /// </summary>
    public class DocumentsPack
    {
        public string Title { get; set; } = "";

        public string Alias { get; set; } = "";

        public List<long> DocumentsIds { get; set; } = new List<long>();
    }
}
