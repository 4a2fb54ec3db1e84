/*
 * Carries one flag's display data, its template ID and code, and who added it, when, and with what
 * comment; ToString shows only the title.
 */
using System;
using OBBELOR.Libs;

namespace DRADELIN.Base.Flags
{
    public class FlagDto
    {
        public string Title { get; set; } = "";
        public override string ToString()
        {
            return Title;
        }
        public string Color { get; set; } = "";
        /// <summary>
        /// IDs start at -1 and AddingTime at DateTime2.MinSystemDate until they are set.
        /// </summary>
        public long TemplateId { get; set; } = -1;
        public string Code { get; set; } = "";
        public long UserId { get; set; } = -1;
        public string UserName { get; set; } = "";
        public DateTime AddingTime{ get; set; } = DateTime2.MinSystemDate;
        public string Comment { get; set; } = "";
    }
}
