/*
 * A settable implementation of IContact with auto-properties and no logic. Every property keeps
 * its default value (null, false, or DateTime.MinValue for Birthday) until it is assigned.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Classes;

namespace DRADELIN.Base.Contacts
{
    public class ContactMock : IContact
    {
        /// <summary>
        /// Nullable, so "not specified" can be told apart from every real legal status.
        /// </summary>
        public ClientLegalStatusTypes? LegalClientType { get; set; }
        public string Comment { get; set; }
        public string Title { get; set; }
        public Fio FIO { get; set; }
        public string MessageDeliveryType { get; set; }
        public DateTime Birthday { get; set; }
        public string CompanyType { get; set; }
        public string CompanyName { get; set; }
        public string CeoPositionName { get; set; }
        public Fio CeoName { get; set; }
        public Address LeavingPlaceValue { get; set; }
        public Phones Phones { get; set; }
        public string Email { get; set; }
        public bool AgreeReklamaMessages { get; set; }
        public bool AgreeDogovorMessages { get; set; }
        public string ClientCategory { get; set; }
        public IEnumerable<string> ClientGroupCodes { get; set; }
        public ContactPersons ContactPersons { get; set; }
        public string CustomCode1 { get; set; }
        public string CustomCode2 { get; set; }
        public string TelegramAccount { get; set; }
        public string AvitoAccount { get; set; }
    }
}
