/*
 * Holds one client read during import: personal or company details, contacts, bank and document
 * data, starting balances and per-row warning and error lists. Most string and object properties
 * start as empty strings or new instances, so readers can use them without null checks, while FIO,
 * OrinalName, MainPassport and ClientCompany start null. DisplayName is the only computed member,
 * and it reads ClientLegalStatus, not LegalClientType.
 */
using OBBELOR.Libs;
using System;
using System.Collections.Generic;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Model.Clients;

namespace DRADELIN.Base.Import
{
    public class ClientInfoDto
    {
        public long ClientId { get; set; }

        public bool IsOnlyCompanyRow { get; set; }

        public bool ExistsInDb { get; set; }

        public ClientLegalStatusTypes ClientLegalStatus { get; set; }

        public Fio FIO { get; set; }

        public string MigrationInfo { get; set; } = "";

        public string OrinalName { get; set; }

        public string Source { get; set; } = "";

        public ClientObjectTypes ClientObjectType { get; set; }

        public string ExternalCode { get; set; } = "";

        /// <summary>
        /// Скидка клиента
        /// </summary>
        public double Discount { get; set; }

        /// <summary>
        /// Юр. статус клиента (Физическое лицо, ИП, Ю.Лицо)
        /// </summary>
        public ClientLegalStatusTypes? LegalClientType { get; set; } = ClientLegalStatusTypes.Person;

        /// <summary>
        /// Starts at DateTime2.MinSystemDate instead of DateTime's default value.
        /// </summary>
        public DateTime Birthday { get; set; } = DateTime2.MinSystemDate;

        public string ClientCategory { get; set; } = "";

        public Address LeavingPlaceValue { get; set; } = new Address();

        public string Comment { get; set; } = "";

        /// <summary>
        /// Legal gives CompanyName, prefixed by CompanyType with the name quoted when both are set,
        /// e.g. type ООО and name Ромашка give ООО "Ромашка". Person gives FIO.Result or an empty
        /// string, Individual gives "ИП " plus FIO.Result, and any other status gives an empty
        /// string.
        /// </summary>
        public string DisplayName
        {
            get
            {
                string displayName = "";
                switch (ClientLegalStatus)
                {
                    case ClientLegalStatusTypes.Legal:
                        displayName = CompanyName;
                        // If either part is empty, the bare CompanyName is returned unchanged,
                        // e.g. name Ромашка with no type gives Ромашка.
                        if (!string.IsNullOrEmpty(CompanyType) 
                            && !string.IsNullOrEmpty(CompanyName))
                        {
                            // A name that already contains any double quote is not wrapped again,
                            // so "Ромашка" with its quotes and type ООО gives ООО "Ромашка".
                            if (!displayName.Contains("\""))
                            {
                                displayName = "\"" + displayName + "\"";
                            }

                            displayName = CompanyType + " " + displayName;
                        }
                        break;
                    case ClientLegalStatusTypes.Person:
                        displayName = FIO?.Result ?? "";
                        break;
                    case ClientLegalStatusTypes.Individual:
                        // A missing or empty FIO leaves the result empty rather than a bare ИП
                        // prefix.
                        if (FIO != null && !string.IsNullOrEmpty(FIO.Result))
                        {
                            displayName = "ИП " + FIO?.Result;
                        }
                        break;
                }
                return displayName;
            }
        }

        public decimal InitialClientAccountBalance { get; set; }

        public decimal InitialClientProfit { get; set; }
        public decimal InitialClientBonuses { get; set; }

        public string CompanyName { get; set; } = "";

        public string CompanyType { get; set; } = "";

        public IPassport MainPassport { get; set; }

        public BankCards BankCards { get; set; } = new BankCards();

        public DriverLicence DriverLicenceInfo { get; set; } = new DriverLicence();

        public Phones Phones { get; set; } = new Phones();

        public string Email { get; set; } = "";

        /// <summary>
        /// Фактический адрес
        /// </summary>
        public Address AddressValue { get; set; } = new Address();

        /// <summary>
        /// Юридический адрес
        /// </summary>
        public Address CompanyRegisterAddress { get; set; } = new Address();

        public string INN { get; set; } = "";
        /// <summary>
        /// Кпп
        /// </summary>
        public string CompanyKpp { get; set; } = "";
        public string CompanyOgrn { get; set; } = "";
        public string CompanyOkpo { get; set; } = "";
        public string CeoPositionName { get; set; } = "";
        public Fio CeoName { get; set; } = new Fio();
        public BankInfo Bank { get; set; } = new BankInfo();
        public ContactPersons ContactPersons { get; set; } = new ContactPersons();
        public string ReclamaSource { get; set; } = "";

        public ClientInfoDto ClientCompany { get; set; }

        /// <summary>
        /// Private setters keep the same list instances, so callers add messages to them rather
        /// than replacing them.
        /// </summary>
        public List<string> WarningMessages { get; private set; } = new List<string>();

        public List<string> ErrorMessages { get; private set; } = new List<string>();

        public bool IsBanned { get; set; }
    }
}
