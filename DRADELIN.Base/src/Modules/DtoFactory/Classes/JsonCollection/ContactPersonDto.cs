/*
 * Holds one contact person entry: client code, with -1 meaning unset, plus name, type, first phone
 * and extra info.
 */
using System;

namespace DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection
{
    public class ContactPersonDto 
    {                                   
        public long ClientCode { get; set; } = -1;
        public string ClientName { get; set; } = "";
        public string Type { get; set; } = "";
        /// <summary>
        /// This has no initializer and stays null unless set.
        /// </summary>
        public PhoneDto FirstPhone { get; set; }
        public string AddInfo { get; set; } = "";
    }
}
