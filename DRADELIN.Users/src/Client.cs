/*
 * Models a client account and its contact details, and builds it from a database row. ClientInfo
 * carries the contact fields shared by both kinds of client; LegalInfo adds company requisites and
 * PersonInfo adds personal and passport data. Client keeps the kind in ClientType and the matching
 * details in ClientInfo, which the row constructor deserializes from JSON chosen by that kind.
 * Client also owns an in-memory dictionary of AuthToken objects, keyed by their Guid string and
 * capped by Settings.AuthTokenLimits.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;

namespace DRADELIN.Users
{
    public class ClientInfo
    {
        // email
        public string ContactMail = "";

        // телефон для контактов
        public string ContactPhone = "";
    }

    public class LegalInfo : ClientInfo
    {
        // сокращенное наименование
        public string ShortName = "";

        // полное наименование
        public string FullName = "";

        // юридический адрес
        public string LegalAddress = "";

        // фактический адрес
        public string FactAddress = "";

        // название банка плательщика
        public string BankName = "";

        // БИК банка плательщика
        public string BankBik = "";

        // расчетный счет плательщика
        public string RAccount = "";

        // корреспондентский счет плательщика
        public string KAccount = "";

        // ФИО подписанта
        public string SignFIO = "";

        // ИНН плательщика
        public string Inn = "";

        // КПП плательщика
        public string Kpp = "";

        // ОГРН плательщика
        public string Ogrn = "";

        // ОКПО плательщика
        public string Okpo = "";
    }

    public class PersonInfo : ClientInfo
    {
        public string FirstName = "";
        public string LastName = "";
        public string MiddleName = "";
        /// <summary>
        /// Birthday starts at a library minimum date while IssuedDate starts at 1 January 1900, so
        /// the two unset markers differ.
        /// </summary>
        public DateTime Birthday = OBBELOR.Libs.DateTime2.MinSystemDate;
        public string Address = "";
        public string PassNumber = "";
        public string PassSeries = "";
        public string IssuedPlace = "";
        public string IssuedPlaceNo = "";
        public DateTime IssuedDate = new DateTime(1900,1,1);
        public string Birthplace = "";

        /// <summary>
        /// Builds "LastName F. M." from initials, and the middle initial is added only when a first
        /// name exists. For example, LastName "Abc", FirstName "Def" and MiddleName "" give "Abc
        /// D.", while an empty FirstName gives just "Abc" even if MiddleName is set.
        /// </summary>
        public string ShortFio
        {
            get
            {
                string ret = "";
                ret = LastName;
                if ((String.IsNullOrEmpty(FirstName) == false) && (FirstName.Length >= 1))
                {
                    ret += " " + FirstName[0] + ".";
                    if ((String.IsNullOrEmpty(MiddleName) == false) && (MiddleName.Length >= 1))
                    {
                        ret += " " + MiddleName[0] + ".";
                    }
                }
                return ret;
            }
        }
    }

    public class Client
    {
        /// <summary>
        /// Becomes true only when the row constructor read every column without an exception; the
        /// factories treat false as a failed load and read LoadingError.
        /// </summary>
        protected bool _isLoading = false;

        protected ClientTypes _clientType = ClientTypes.Person;

        protected ClientInfo _clientInfo = null;

        protected string _loadingError = "";
        public string LoadingError
        {
            get { return _loadingError; }
        }

        protected long _id = -1;
        public long Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Picks the display name by ClientType: ShortName for Legal, ShortFio for Person; returns
        /// an empty string when ClientInfo is null or the type is neither.
        /// </summary>
        public string ClientName
        {
            get
            {
                string ret = "";
                if (ClientInfo != null)
                {
                    switch (_clientType)
                    {
                        case ClientTypes.Legal:
                            ret = (ClientInfo as LegalInfo).ShortName;
                            break;
                        case ClientTypes.Person:
                            ret = (ClientInfo as PersonInfo).ShortFio;
                            break;
                    }
                }
                return ret;
            }
        }

        protected Guid _apiKey = Guid.Empty;
        public Guid ApiKey
        {
            get { return _apiKey; }
            set { _apiKey = value; }
        }

        protected string _signKey = "";
        public string SignKey
        {
            get { return _signKey; }
            set { _signKey = value; }
        }

        protected string _tarifCode = "";
        public string TarifCode
        {
            get { return _tarifCode; }
            set { _tarifCode = value; }
        } 

        protected long _partnerId = -1;
        public long PartnerId
        {
            get { return _partnerId; }
            set { _partnerId = value; }
        }

        public bool IsLoading
        { 
            get
            { 
                return _isLoading;
            }
        }

        public ClientTypes ClientType
        {
            get { return _clientType; }
            set { _clientType = value; }
        }

        public ClientInfo ClientInfo
        {
            get { return _clientInfo; }
            set { _clientInfo = value; }
        }


        protected Dictionary<string, AuthToken> _tokens = new Dictionary<string, AuthToken>();
        public Dictionary<string, AuthToken> Tokens { get { return _tokens; } }

        /// <summary>
        /// Issues a new token tied to this client and files it under its Guid string; when the
        /// dictionary already holds Settings.AuthTokenLimits entries it returns null instead. With
        /// the limit of 1000, the 1000th call still succeeds and the 1001st returns null, since
        /// nothing here removes tokens.
        /// </summary>
        public AuthToken AppendToken(string userId, string userName, string ip)
        {
            AuthToken ret = null;
            if (_tokens.Count < Settings.AuthTokenLimits)
            {
                ret = new AuthToken(this, userId, userName, ip);
                _tokens.Add(ret.Token.ToString(), ret);
            }

            return ret;
        }

        public Client()
        {
        }

        /// <summary>
        /// Fills the client from the current row of reader, which the caller must already have
        /// advanced with Read. Any failure, such as a missing column, a DBNull id or an apiKey that
        /// is not a Guid, stops reading and stores the message in LoadingError; fields read before
        /// the failure keep their values.
        /// </summary>
        public Client(SqlDataReader reader)
        {
            try
            {
                _id = Convert.ToInt64(reader["id"]);
                _apiKey = new Guid(reader["apiKey"].ToString());
                _signKey = reader["signKey"].ToString();
                _tarifCode = reader["tarifCode"].ToString();
                _partnerId = Convert.ToInt64(reader["partnerId"]);
                _clientType = (ClientTypes)Convert.ToInt16(reader["clientType"]);
                // An empty clientInfo column leaves ClientInfo null; otherwise the JSON is read as
                // LegalInfo or PersonInfo according to the clientType just read, and any other
                // type leaves it null.
                string subjExt = reader["clientInfo"].ToString();
                if (String.IsNullOrEmpty(subjExt) == false)
                {
                    switch (_clientType)
                    {
                        case ClientTypes.Legal:
                            _clientInfo = (LegalInfo)(JsonConvert.DeserializeObject(subjExt, typeof(LegalInfo), Formats.GetJSONSettings()));
                            break;
                        case ClientTypes.Person:
                            _clientInfo = (PersonInfo)(JsonConvert.DeserializeObject(subjExt, typeof(PersonInfo), Formats.GetJSONSettings()));
                            break;
                    }
                }
                _isLoading = true;
            }
            catch (Exception ex)
            {
                _loadingError = ex.Message;
            }
        }
    }
}
