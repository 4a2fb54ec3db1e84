/*
 * Turns the application's client, consent, passport and company data into credit bureau request
 * models, sends them through the wrapped bureau service and reports the result as an NbkiResponse.
 * ServiceFactory builds a Service from a company's settings: the endpoint URIs and the bureau user
 * credentials. Each Make* method calls a static Create* builder, sends the request and requires a
 * non-null byte result. It then stores the raw bytes in a blob inside a transaction, and only
 * after that parses them into an error text. The blob id is returned as Url, so the raw response
 * is already persisted if parsing throws.
 */
using DRADELIN.Base.Companies;
using DRADELIN.Base.Classes;
using System;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Threading;
using System.Data;
using System.Linq;
using System.Text;
using DRADELIN.Base.Common.Blobs;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Services.Nbki.DataModel;
using DRADELIN.Services.Nbki.DataModel.SimpleModel;
using DRADELIN.Base.UserLogs;
using ModelsQBCH = DRADELIN.Services.Nbki.DataModel.SimpleModel.ModelsQBCH;

namespace DRADELIN.Base.Nbki
{
    /// <summary>
    /// Three operations: one synchronous credit history request, and two asynchronous ones that
    /// also take a certificate serial and a cancellation token.
    /// </summary>
    public interface IService
    {
        /// <summary>
        /// Takes no business data, and livingAddress may be omitted, in which case the passport
        /// registration address is used as the actual address.
        /// </summary>
        NbkiResponse MakeCreditHistoryRequest(Consent consent, Fio name, DateTime birthDate, PassportFull passport, Base.Classes.Address livingAddress = null);

        /// <summary>
        /// ip must carry a non-empty InnIP, otherwise request building throws before anything is
        /// sent.
        /// </summary>
        Task<NbkiResponse> MakeQBCHRequestAsync(
            string certSerial,
            Company company,
            Consent consent, 
            Fio name,
            DateTime birthDate,
            PassportFull passport,
            Base.Classes.Address livingAddress,
            IndividualEnterpreteurData ip,
            Business business,
            BusinessTin tin,
            BusinessOgrn ogrn,
            string okato,
            string oksm,
            CancellationToken ct);

        /// <summary>
        /// Unlike the synchronous variant, this one forwards the business, tax and OGRN data, so
        /// the request can be marked as a business request.
        /// </summary>
        Task<NbkiResponse> MakeCreditHistoryRequestAsync(
            string certSerial, 
            Company company,
            Consent consent, 
            Fio name, 
            DateTime birthDate, 
            PassportFull passport, 
            Base.Classes.Address livingAddress,
            Business business,
            BusinessTin tin,
            BusinessOgrn ogrn,
            string okato,
            string oksm,
            CancellationToken ct);
    }
    /// <summary>
    /// Holds the bureau user credentials and the inner service that every Make* call uses. The
    /// constructor is private, so instances come only from ServiceFactory.
    /// </summary>
    public class Service : IService
    {
        #region Вспомогательные методы
        /// <summary>
        /// Returns null for a null address so callers can fall back with ??. An empty street
        /// becomes "нет". Corpus and House are filled only when the type text is exactly "корпус"
        /// or "дом"; for example, house_type_full "владение" leaves House null.
        /// </summary>
        private static DRADELIN.Services.Nbki.DataModel.SimpleModel.Address MapAddress(Base.Classes.Address address)
        {
            if (address == null)
                return null;
            return new DRADELIN.Services.Nbki.DataModel.SimpleModel.Address
            {
                District = address.city_district,
                City = address.City,
                StreetType = address.street_type_full,
                Street = string.IsNullOrEmpty(address.street) ? "нет" : address.street,
                Corpus = "корпус" == address.block_type_full ? address.block : null,
                House = "дом" == address.house_type_full ? address.house : null,
                Appartment = address.flat,
                PostalCode = address.postal_code,
                Prov = address.RegionId
            };
        }
        #endregion

        #region Свойства
        /// <summary>
        /// Credentials attached to every request built by this instance.
        /// </summary>
        public NbkiUser Requestor { get; }
        /// <summary>
        /// Exposed as the interface type, although the constructor accepts only the concrete
        /// service.
        /// </summary>
        public DRADELIN.Services.Nbki.IService NbkiService { get; }
        #endregion

        #region Конструктор
        /// <summary>
        /// Both arguments are required; a null in either throws ArgumentNullException.
        /// </summary>
        private Service(DRADELIN.Services.Nbki.Service service, NbkiUser requestor)
        {   
            NbkiService = service ?? throw new ArgumentNullException(nameof(service));
            Requestor = requestor ?? throw new ArgumentNullException(nameof(requestor));   
        }
        #endregion

        #region Статический фабричный метод
        /// <summary>
        /// Nested inside Service, which lets it call the private constructor.
        /// </summary>
        public static class ServiceFactory
        {
            /// <summary>
            /// Создает NbkiService со всеми данными из настроек юридического лица
            /// </summary>
            /// <exception cref="ArgumentNullException"></exception>
            public static IService CreateNbkiService(Company company)
            {
                // A missing company stops construction before any settings are read.
                if (company == null)
                    throw new ArgumentNullException(
                        "для работы с сервисом НБКИ необходимо обязательно задать юридическое лицо");

                // The inner service gets a new Core and the company's base and QBCH URIs. The user
                // fields are copied from the company's Nbki_* settings, with the login going into
                // UserID.
                return new Service(
                    new DRADELIN.Services.Nbki.Service(
                        new DRADELIN.Services.Nbki.Core(),
                        company.Nbki_BaseUri,
                        company.Nbki_QbchUri),
                    new NbkiUser
                    {
                        MemberCode = company.Nbki_MemberCode,
                        MemberName = company.Nbki_MemberName,
                        OrgUnit = company.Nbki_OrgUnit,
                        Password = company.Nbki_Password,
                        UserID = company.Nbki_Login
                    });
            }
        }
        #endregion

        /// <summary>
        /// Pure model building with no I/O. Consent, passport and name are required, and all
        /// business data is optional.
        /// </summary>
        public static Request CreateCreditHistoryRequest(
            NbkiUser requestor,            
            Consent consent,
            Fio name,
            DateTime birthDate,
            PassportFull passport,
            Base.Classes.Address livingAddress = null,
            Business business=null,
            BusinessTin businessTin=null,
            BusinessOgrn businessOgrn=null,
            string okato = null,
            string oksm = null)
        {
            // The checks run in the order consent, passport, name. birthDate and the addresses are
            // not checked here.
            if (consent == null)
                throw new ArgumentNullException(nameof(consent));
            if (passport == null)            
                throw new ArgumentNullException(nameof(passport));
            if (name == null)            
                throw new ArgumentNullException(nameof(name));          
			
            // The place of birth is taken from the passport, and the middle name goes into
            // FatherName.
            var person = new Person
            {
                BirthDate = birthDate,
                PlaceOfBirth = passport.Birthplace,
                LastName = name.LastName,
                FirstName = name.FirstName,
                FatherName = name.MiddleName
            };

            // Unknown leaves Person.Gender at its default. Male maps to Male, and every other
            // known value maps to Female.
            if (name.Gender != Base.Classes.Gender.Unknown)
            {
                person.Gender = Base.Classes.Gender.Male == name.Gender ? DRADELIN.Services.Nbki.DataModel.SimpleModel.Gender.Male : DRADELIN.Services.Nbki.DataModel.SimpleModel.Gender.Female;
            }
            
            // IssuedPlace fills both Where and Who, and IssuedPlaceNo becomes WhoCode.
            var nbkiPassport = new DRADELIN.Services.Nbki.DataModel.SimpleModel.Passport
            {
                Series = passport.Series,
                Number = passport.Number,
                Where = passport.IssuedPlace,
                When = passport.IssuedDate,
                Who = passport.IssuedPlace,
                WhoCode = passport.IssuedPlaceNo
            };

            // A fixed inquiry: RUB currency, purpose code "22" and a zero amount.
            var inquiry = new Inquiry
            {
                CurrencyCode = "RUB",
                Purpose = "22",
                Amount = 0
            };
            // Null when the passport has no registration address.
            var registryAddress = MapAddress(passport.RegisterAddress);
            // Falls back to the registration address when no living address is given. With
            // livingAddress null, both address fields hold the same object.
            var actualAddress = MapAddress(livingAddress) ?? registryAddress;
            // Business, Tin, Ogrn and the two codes are passed as given, including nulls.
            var request = new Request
            {
                RequestType = RequestType.CreditBureauHistory,
                Requestor = requestor,
                Consent = consent,
                Person = person,
                Passport = nbkiPassport,
                RegistryAddress = registryAddress,
                ActualAddress = actualAddress,
                Inquiry = inquiry,
                Business = business,
                Tin = businessTin,
                Ogrn = businessOgrn,
                CompanyOkato = okato,
                CompanyOksm = oksm
            };
            // IsBusiness is set only when a business with a non-empty name is supplied, and
            // otherwise keeps its default.
            if(business != null && !string.IsNullOrEmpty(business.BusinessName))
            {
                request.IsBusiness = true;
            }

            return request;
        }

        /// <summary>
        /// Builds the QBCH model. companyBase, consent, CompanyName and CompanyShortName are
        /// dereferenced without checks, so they must be non-null.
        /// </summary>
        public static ModelsQBCH.Request CreateQBCHRequest
        (
            NbkiUser requestor,
            Company companyBase,
            Consent consent,
            Fio name,
            DateTime birthDate,
            PassportFull passport,
            Base.Classes.Address livingAddress = null,
            IndividualEnterpreteurData ip = null,
            Business business = null,
            BusinessTin businessTin = null,
            BusinessOgrn businessOgrn = null,
            string okato = null,
            string oksm = null
        )
        {
            // A null ip or an empty InnIP throws a plain Exception rather than
            // ArgumentNullException.
            if (passport == null)
                throw new ArgumentNullException(nameof(passport));
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            if (string.IsNullOrEmpty(ip?.InnIP))
                throw new Exception("не указан ИНН клиента");
            #region Формирование данных для запроса

            #region Вспомогательные поля
            // Every date in the request, including the issue, birth and consent dates, uses this
            // format.
            string dateFormat = "yyyy-MM-dd";
            string pointOfCredit = "";
            string pointOfConsent = "";
            // Maps the company's activity type to a pair of codes. Bank and Broker share one pair,
            // Leasing has its own, and every other type gets "99" for both.
            switch (companyBase.ActivitiType)
            {
                case ActivitiesTypes.Bank:
                case ActivitiesTypes.Broker:
                    pointOfCredit = "3";
                    pointOfConsent = "2";
                    break;
                case ActivitiesTypes.Leasing:
                    pointOfCredit = "7";
                    pointOfConsent = "16";
                    break;
                default:
                    pointOfCredit = "99";
                    pointOfConsent = "99";
                    break;
            }
            // Only the exact string "РФ" gives 643; any other value, such as "Россия" or null,
            // gives 0.
            int citizenship = passport.Citizenship == "РФ" ? 643 : 0;
            #endregion

            // The top-level company block carries only INN and OGRN.
            var forAt = new ModelsQBCH.Company
            {
                CompanyInfo = new ModelsQBCH.CompanyInfo
                {
                    INN = companyBase.INN,
                    OGRN = companyBase.OGRN
                }
            };
            // The full name is upper-cased and has its double quotes removed; for example, ооо "х"
            // becomes ООО Х.
            var forConsent = new ModelsQBCH.Company
            {
                CompanyInfo = new ModelsQBCH.CompanyInfo
                {
                    INN = companyBase.INN,
                    OGRN = companyBase.OGRN,
                    FullName = companyBase.CompanyName.ToUpper().Replace("\"", "")
                }
            };

            // TypeCode comes from the activity-type switch, and RegistrationCode is fixed at "1".
            // The short name is normalised the same way as the full name.
            var forSource = new ModelsQBCH.Company
            {
                CompanyInfo = new ModelsQBCH.CompanyInfo
                {
                    TypeCode = pointOfCredit,
                    RegistrationCode = "1",
                    INN = companyBase.INN,
                    OGRN = companyBase.OGRN,
                    FullName = companyBase.CompanyName.ToUpper().Replace("\"", ""),
                    ShortName = companyBase.CompanyShortName.ToUpper().Replace("\"", "")
                }
            };

            // Document type 21 is fixed, so the passport data is always sent under this type.
            var document = new ModelsQBCH.Document
            {
                DocType = 21, // п.2.1.2.2.3.4 DocType
                Series = passport.Series,
                Number = passport.Number,
                DateIssued = passport.IssuedDate.ToString(dateFormat),
                Citizenship = citizenship
            };

            // The client INN comes from ip.InnIP, which was checked to be non-empty above.
            var client = new ModelsQBCH.Client
            {
                FIO = new ModelsQBCH.FIO
                {
                    LastName = name.LastName,
                    FirstName = name.FirstName,
                    MiddleName = name.MiddleName
                },
                BirthDate = birthDate.ToString(dateFormat),
                Document = document,
                Inn = new ModelsQBCH.INN
                {
                    Value = ip.InnIP
                }
            };
            #endregion

            // RequestDate is the local current date. The consent date fills both the consent date
            // and the contract date, and the same point code is set in two places.
            return new ModelsQBCH.Request
            {
                RequestType = RequestType.QBCH,
                RequestDate = DateTime.Now.ToString("yyyy-MM-dd"),
                Company = forAt,
                RequestBody = new ModelsQBCH.RequestInner
                {
                    Source = forSource,
                    Client = client,
                    Consent = new ModelsQBCH.Consent
                    {
                        Date = consent.ConsentDate.ToString(dateFormat),
                        Company = forConsent,
                        Point = new ModelsQBCH.PointOfConsent
                        {
                            PointCode = pointOfConsent
                        },
                        Contract = new ModelsQBCH.Dogovor
                        {
                            Date = consent.ConsentDate.ToString(dateFormat)
                        }
                    },
                    Point = new ModelsQBCH.PointOfConsent
                    {
                        PointCode = pointOfConsent
                    },
                    Sum = new ModelsQBCH.Sum
                    {
                        Value = 0
                    }
                }
            };
        }
        /// <summary>
        /// Passes no business data to the builder, so IsBusiness stays at its default.
        /// </summary>
        public NbkiResponse MakeCreditHistoryRequest(
            Consent consent,
            Fio name,
            DateTime birthDate,
            PassportFull passport,
            Base.Classes.Address livingAddress = null
            )
        {
            var request = CreateCreditHistoryRequest(          
               Requestor,               
               consent,
               name,
               birthDate,
               passport,
               livingAddress);
          
            // Blocking call; a null result is treated as a failure and throws.
            var result = NbkiService.MakeRequest(request);
            if (result == null)
                throw new NbkiResponseException("Unexpected behaviour: Result is null");

            // Stores the raw response in a blob in its own transaction before it is parsed.
            var blobService = new BlobFactory();
            var blob = blobService.Create();
            blob.UncompressedData = result;
            TransactionHelper.InTransaction(t => blobService.Add(blob));

            // Each error text is appended followed by a newline, with a null text giving an empty
            // line; for example, errors "A" and "B" give "A⏎B⏎". With no errors, Error stays null.
            var model = (ProductType)NbkiService.Deserialize(result);
            CodeText[] errors = model.preply.err;
            string errorMsg = null;
            if(errors != null && errors.Length > 0)
            { 
                errorMsg = errors.Aggregate(new StringBuilder(), (sb, err) => sb.Append(err?.Text ?? "").Append(Environment.NewLine)).ToString();
            }
            // Url holds the blob id, not a link. Succceded is then true only when Error is null
            // and the id string is non-empty.
            return new NbkiResponse
            {
                Url = blob.Id.ToString(),                
                Error = errorMsg
            };
        }
        /// <summary>
        /// Составит запрос для НБКИ 1-го типа 
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="NbkiResponseException"></exception>
        public async Task<NbkiResponse> MakeQBCHRequestAsync(
            string certSerial,
            Company company,
            Consent consent, 
            Fio name,
            DateTime birthDate,
            PassportFull passport,
            Base.Classes.Address livingAddress,
            IndividualEnterpreteurData ip,
            Business business,
            BusinessTin tin,
            BusinessOgrn ogrn,
            string okato,
            string oksm,
            CancellationToken ct
        )
        {
            // Argument errors from the builder surface here, before any network call.
            var request = CreateQBCHRequest(              
               Requestor,              
               company,               
               consent,
               name,
               birthDate,
               passport,
               livingAddress,
               ip,
               business,
               tin,
               ogrn,
               okato,
               oksm);
          
            // The certificate serial and the cancellation token are passed straight to the inner
            // service.
            var result = await NbkiService.MakeRequestAsync(request, certSerial, ct);

            if (result == null)
                throw new NbkiResponseException("Unexpected behaviour: Result is null");

            // The decoded text is used only for the log entry below.
            var responseText = Encoding.GetEncoding("utf-8").GetString(result);
            // The log label is the person's name when the name is valid and there is no business
            // name, and the business name when the name is invalid and a business name exists.
            // Both or neither fall through to a fixed placeholder.
            if (!string.IsNullOrEmpty(responseText))
            {
                var userFullName = "";
                if (name.IsValid && string.IsNullOrEmpty(business?.BusinessName))
                {
                    userFullName = name.Result;
                }
                else if (!name.IsValid && !string.IsNullOrEmpty(business?.BusinessName))
                {
                    userFullName = business?.BusinessName;
                }

                if (string.IsNullOrEmpty(userFullName))
                {
                    userFullName = "не удалось получить имя клиента";
                }
                
                // Writes the full response XML to the user log under a "НБКИ QCBH XML" title.
                UserLogManager.Instance.AddMessageLog(
                    $"НБКИ QCBH XML - {userFullName}",
                    UserActionType.Action, 
                    "", 
                    responseText, 
                    "", 
                    "");
            }
                

            // The blob is saved before deserialization, so the raw bytes survive a parse failure.
            var blobService = new BlobFactory();
            var blob = blobService.Create();
            blob.UncompressedData = result;
            TransactionHelper.InTransaction(t => blobService.Add(blob));
            
            
            // A null model or any null link down to Responsibilities yields "Данные не найдены",
            // which makes Succceded false even though the blob was stored.
            var model = (ModelsQBCH.Response)await NbkiService.DeserializeAsync< ModelsQBCH.Response>(result, ct);
            string errorMsg = null;
            if(model?.Info?.ResponseData?.Responsibilities == null)
            { 
                errorMsg = "Данные не найдены";
            }
            // The blob id is returned even when no data was found.
            return new NbkiResponse
            {
                Url = blob.Id.ToString(),                
                Error = errorMsg
            };
        }
        /// <summary>
        /// Forwards all business fields to the builder, so a non-empty business name marks the
        /// request as a business request.
        /// </summary>
        public async Task<NbkiResponse> MakeCreditHistoryRequestAsync(
            string certSerial, 
            Company company,
            Consent consent, 
            Fio name, 
            DateTime birthDate, 
            PassportFull passport, 
            Base.Classes.Address livingAddress,
            Business business,
            BusinessTin tin,
            BusinessOgrn ogrn,
            string okato,
            string oksm,
            CancellationToken ct
        )
        {
            var request = CreateCreditHistoryRequest(
               Requestor,               
               consent, 
               name,
               birthDate,
               passport,
               livingAddress, 
               business, 
               tin, 
               ogrn, 
               okato, 
               oksm);
          
            // Same transport call as the QBCH path, but with the credit history request model.
            var result = await NbkiService.MakeRequestAsync(request, certSerial, ct);
            if (result == null)
                throw new NbkiResponseException("Unexpected behaviour: Result is null");

            // UTF-8 decoding, used only for the log text.
            var responseText = System.Text.Encoding.UTF8.GetString(result);
            if (!string.IsNullOrEmpty(responseText))
            {
                var userFullName = "";
                // Same name selection as in the QBCH method: the person's name only when no
                // business name is present, and the business name only when the person's name is
                // invalid.
                if (name.IsValid && string.IsNullOrEmpty(business?.BusinessName))
                {
                    userFullName = name.Result;
                }
                else if (!name.IsValid && !string.IsNullOrEmpty(business?.BusinessName))
                {
                    userFullName = business?.BusinessName;
                }

                if (string.IsNullOrEmpty(userFullName))
                {
                    userFullName = "не удалось получить имя клиента";
                }
                
                // Logged under an "НБКИ XML" title, which tells it apart from the QBCH entries.
                UserLogManager.Instance.AddMessageLog(
                    $"НБКИ XML - {userFullName}",
                    UserActionType.Action, 
                    "", 
                    responseText, 
                    "", 
                    "");
            }
                

            // Persisted before parsing, so the Url is valid even if deserialization throws.
            var blobService = new BlobFactory();
            var blob = blobService.Create();
            blob.UncompressedData = result;
            TransactionHelper.InTransaction(t => blobService.Add(blob));
            
            
            // Unlike the QBCH path, the parsed model is used without a null check, and errors are
            // joined the same way as in the synchronous method.
            var model = (ProductType)await NbkiService.DeserializeAsync<ProductType>(result, ct);
            string errorMsg = null;
            CodeText[] errors = model.preply.err;
            if(errors != null && errors.Length > 0)
            { 
                errorMsg = errors.Aggregate(new StringBuilder(), (sb, err) => sb.Append(err?.Text ?? "").Append(Environment.NewLine)).ToString();
            }
            // Error is null when the response carries no err entries.
            return new NbkiResponse
            {
                Url = blob.Id.ToString(),                
                Error = errorMsg
            };
        }
    }
}
