/*
 * Turns the program's request models into bureau requests and the bureau's replies into output
 * models. CreateRequest checks a SimpleModel request and builds a ProductType, or
 * CreateQbchRequest tags a QBCH request. GetRelativeUri maps the request type to a path, which is
 * resolved against BaseUrl or QbchUrl. Core then sends the request and unwraps the signed reply.
 * The Deserialize and Make*Result methods read the returned bytes through Core and hand them to
 * ResultTranslator. Core and both URLs are set once in the constructor and only read afterwards,
 * so an instance keeps no state between calls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Services.Nbki.DataModel;
using DRADELIN.Services.Nbki.DataModel.SimpleModel;
using DRADELIN.Services.Nbki.DataModel.Translators;

namespace DRADELIN.Services.Nbki
{
    public sealed class Service : IService
    {
        private string BaseUrl { get; }

        /// <summary>
        /// Read only by the QBCH overload of MakeRequestAsync.
        /// </summary>
        private string QbchUrl { get; }

        /// <summary>
        /// Null URLs become "". new Uri("") then throws UriFormatException when the first request
        /// is built, not here.
        /// </summary>
        public Service(Core core, string baseUrl, string qbchUrl)
        {
            // Every send and every decode goes through Core, so a missing one is rejected here
            // rather than on first use.
            if (core == null)
                throw new ArgumentNullException(nameof(core));

            Core = core;
            BaseUrl = baseUrl ?? "";
            QbchUrl = qbchUrl ?? "";
        }

        /// <summary>
        /// Business requests need Business, Tin, Ogrn, CompanyOkato and CompanyOksm. Person
        /// requests need Person and Passport. The common parts are required for both.
        /// </summary>
        private ProductType CreateRequest(Request request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // nameof keeps only the last member name, so ParamName is "Consent", not
            // "request.Consent". The checks run in order, and the first missing part is the one
            // reported.
            if (request.Consent == null)
                throw new ArgumentNullException(nameof(request.Consent));

            if (request.Inquiry == null)
                throw new ArgumentNullException(nameof(request.Inquiry));

            if (request.Requestor == null)
                throw new ArgumentNullException(nameof(request.Requestor));

            if (request.RegistryAddress == null)
                throw new ArgumentNullException(nameof(request.RegistryAddress));

            if (request.ActualAddress == null)
                throw new ArgumentNullException(nameof(request.ActualAddress));

            // Tin and Ogrn are required only on this branch. The person branch reads them through
            // ?. and leaves their fields null when they are absent.
            if (request.IsBusiness)
            {
                if (request.Business == null)
                    throw new ArgumentNullException(nameof(request.Business));

                if (request.Tin == null)
                    throw new ArgumentNullException(nameof(request.Tin));

                if (request.Ogrn == null)
                    throw new ArgumentNullException(nameof(request.Ogrn));

                // Without this check, the PadRight call on CompanyOkato below would throw
                // NullReferenceException instead of ArgumentNullException.
                if (request.CompanyOkato == null)
                    throw new ArgumentNullException(nameof(request.CompanyOkato));

                if (request.CompanyOksm == null)
                    throw new ArgumentNullException(nameof(request.CompanyOksm));

            }
            else
            {
                if (request.Person == null)
                    throw new ArgumentNullException(nameof(request.Person));

                if (request.Passport == null)
                    throw new ArgumentNullException(nameof(request.Passport));

            }

            // Copies the credentials only. MemberName is used later as reportUser inside the
            // consent.
            var requestorReq = new Requestor()
            {
                MemberCode = request.Requestor.MemberCode,
                UserID = request.Requestor.UserID,
                Password = request.Requestor.Password,
                OrgUnit = request.Requestor.OrgUnit
            };

            // Header shared by both branches: Russian language, version 20 with mapped format 7,
            // XML output and B2B exchange.
            var creditReportRequest = new CreditReportRequest()
            {
                lang = "ru",
                version = new VersionRequest() { Value = "20", MappedFormat = "7" },
                OutputFormat = "XML",
                IOType = "B2B",
                RequestorReq = requestorReq
            };

            if (request.IsBusiness)
            {
                // The same instance is set on both the consent and the top-level request, so a
                // change to one shows in both. regnumReq is shared the same way.
                var businessReq = new Business()
                {
                    businessName = request.Business.BusinessName,
                    OKSM = request.CompanyOksm,
                };

                var regnumReq = new RegnumReq
                {
                    regNumCode = "1", // ОГРН
                    regNum = request.Ogrn.Number,
                    taxpayerCode = "1", // ИНН
                    taxpayerNum = request.Tin.Number
                };

                // Built from ActualAddress. PadRight fills the OKATO code to 11 characters, so
                // "45286" becomes "45286000000". A longer code is left as it is, because PadRight
                // never truncates.
                var addressReq = new Address
                {
                    district = request.ActualAddress.District,
                    city = request.ActualAddress.City,
                    street = request.ActualAddress.Street,
                    streetType = request.ActualAddress.StreetType,
                    houseNumber = request.ActualAddress.House,
                    apartment = request.ActualAddress.Appartment,
                    postal = request.ActualAddress.PostalCode,
                    prov = request.ActualAddress.Prov,
                    OKATO = request.CompanyOkato.PadRight(11, '0'),
                    OKSM = request.CompanyOksm,
                };

                // The consent purpose text for a company comes from Business.MainActivity.
                var consentReq = new Consent
                {
                    consentDateSpecified = true,
                    consentDate = request.Consent.ConsentDate,
                    consentPeriod = "1", // consent period 1 year
                    consentPurpose = "22", // other purpose
                    otherConsentPurpose = request.Business.MainActivity,
                    reportUser = request.Requestor.MemberName,
                    liability = "1", // юр лицо
                    BusinessReq = businessReq,
                    AddressReq = addressReq,
                    RegnumReq = regnumReq,
                    reportUserRegNum = request.Ogrn.CompanyOgrn,
                    reportUserTaxID = request.Tin.CompanyTin
                };

                // The consent is nested inside the inquiry, not placed directly on the
                // credit-report request.
                var inquiryReq = new Inquiry
                {
                    inqPurpose = request.Inquiry.Purpose,
                    otherInqPurpose = "99", // оценка платежеспособности клиента
                    currencyCode = request.Inquiry.CurrencyCode,
                    ConsentReq = consentReq,
                };

                creditReportRequest.BusinessReq = businessReq;
                creditReportRequest.RegnumReq = regnumReq;
                // The product code selects the report kind: BHIP for a company, CHIP for a person.
                creditReportRequest.RefReq = new Reference() { product = "BHIP" };
                creditReportRequest.InquiryReq = inquiryReq;
                // requestDateTime is set only for business requests. The person branch leaves it
                // at its default.
                creditReportRequest.requestDateTime = DateTime.Now;
            }
            else
            {
                // LastName maps to name1 and FatherName to paternal. birthDtSpecified set to true
                // makes XmlSerializer write birthDt even when it holds a default value.
                var personReq = new Person
                {
                    name1 = request.Person.LastName,
                    first = request.Person.FirstName,
                    paternal = request.Person.FatherName,
                    birthDtSpecified = true,
                    birthDt = request.Person.BirthDate,
                    placeOfBirth = request.Person.PlaceOfBirth,
                };

                var regnumReq = new RegnumReq
                {
                    taxpayerCode = "1", // ИНН
                    taxpayerNum = request.Tin?.Number
                };

                var idReq = new Id
                {
                    idType = "21", // паспорт
                    seriesNumber = request.Passport.Series,
                    idNum = request.Passport.Number,
                    issueAuthority = request.Passport.Who,
                    issueDateSpecified = true,
                    issueDate = request.Passport.When,
                    divCode = request.Passport.WhoCode,
                    OKSM = "643"
                };

                // With no Ogrn or Tin, reportUserRegNum and reportUserTaxID stay null.
                var consentReq = new Consent
                {
                    consentDateSpecified = true,
                    consentDate = request.Consent.ConsentDate,
                    consentPeriod = "1", // consent period 1 year
                    consentPurpose = "1", // кредит
                    reportUser = request.Requestor.MemberName,
                    liability = "1", // юр лицо
                    PersonReq = personReq,
                    IdReq = new[]
                    {
                        idReq
                    },
                    reportUserRegNum = request.Ogrn?.CompanyOgrn,
                    reportUserTaxID = request.Tin?.CompanyTin
                };
                // This overwrites Purpose on the caller's own Inquiry object, so the caller sees
                // "1" after the call.
                request.Inquiry.Purpose = "1";
                // inqPurpose reads the value just overwritten, so a person inquiry always carries
                // "1", whatever the caller passed.
                var inquiryReq = new Inquiry
                {
                    inqPurpose = request.Inquiry.Purpose,
                    currencyCode = request.Inquiry.CurrencyCode,
                    ConsentReq = consentReq,
                };

                creditReportRequest.PersonReq = personReq;
                // A new array holding the same idReq instance that the consent holds.
                creditReportRequest.IdReq = new[]
                    {
                        idReq
                    };
                creditReportRequest.RefReq = new Reference() { product = "CHIP" };
                creditReportRequest.InquiryReq = inquiryReq;
            }

            // ProductType is the root that Core serializes as windows-1251 and sends.
            var productRequest = new ProductRequest
            {
                req = creditReportRequest
            };

            var prodType = new ProductType
            {
                prequest = productRequest
            };

            return prodType;
        }

        /// <summary>
        /// Mutates and returns the same instance. The RequestType it sets is what picks the qbch
        /// relative path.
        /// </summary>
        private DataModel.SimpleModel.ModelsQBCH.Request CreateQbchRequest(DataModel.SimpleModel.ModelsQBCH.Request request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // RequestType is marked XmlIgnore, so it only steers GetRelativeUri and never reaches
            // the XML.
            request.RequestType = RequestType.Qbch;

            return request;
        }

        public byte[] MakeRequest(Request request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            var data = CreateRequest(request);
            var relativeUri = GetRelativeUri(request?.RequestType);
            var absoluteUri = new Uri(new Uri(BaseUrl), relativeUri);
            return Core.MakeRequest(absoluteUri, data);
        }

        private string GetRelativeUri(RequestType? requestType)
        {
            switch (requestType)
            {
                case RequestType.CreditHistory:
                    return "products/B2BRUTDF";

                case RequestType.Score2:
                    return "score2";

                case RequestType.Qbch:
                    return "qbch/v2_0/dlrequest";
            }

            // A null or unmapped request type resolves to the base URL itself.
            return "";
        }

        /// <summary>
        /// CreateRequest runs on a pool thread, so its ArgumentNullException reaches the caller
        /// when the task is awaited. certSerial is passed to Core, which signs and sends only when
        /// it is non-empty.
        /// </summary>
        public async Task<byte[]> MakeRequestAsync(Request request, string certSerial, CancellationToken ct)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            var data = await Task.Run(() => CreateRequest(request), ct);
            var relativeUri = GetRelativeUri(request?.RequestType);
            var absoluteUri = new Uri(new Uri(BaseUrl), relativeUri);
            return await Core.MakeRequestAsync(absoluteUri, data, certSerial, ct);
        }
        /// <summary>
        /// Core encodes this object as UTF-8 because its runtime type is exactly the QBCH Request.
        /// </summary>
        public async Task<byte[]> MakeRequestAsync(DataModel.SimpleModel.ModelsQBCH.Request request, string certSerial, CancellationToken ct)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            var data = await Task.Run(() => CreateQbchRequest(request), ct);
            var relativeUri = GetRelativeUri(request?.RequestType);
            // QBCH requests resolve against QbchUrl rather than BaseUrl.
            var absoluteUri = new Uri(new Uri(QbchUrl), relativeUri);
            return await Core.MakeRequestAsync(absoluteUri, data, certSerial, ct);
        }

        /// <summary>
        /// Reads the bytes as windows-1251 through Core's shared ProductType serializer. The result
        /// is returned as object, so callers must cast it.
        /// </summary>
        public object Deserialize(byte[] product) => Core.Deserialize<DataModel.ProductType>(product);

        /// <summary>
        /// Wraps the typed result in object. The QBCH response types are read as UTF-8 and every
        /// other T as windows-1251.
        /// </summary>
        public async Task<object> DeserializeAsync<T>(byte[] product, CancellationToken ct) => await Core.DeserializeAsync<T>(product, ct);

        public byte[] Serialize(ProductType product) => Core.Serialize(product);

        /// <summary>
        /// Core writes a ProductType as windows-1251, the same encoding Deserialize reads.
        /// </summary>
        public async Task<byte[]> SerializeAsync(ProductType product, CancellationToken ct) => await Core.SerializeAsync(product, ct);

        private Core Core { get; }

        public DataModel.SimpleModel.Out.CreditHistory MakeCreditHistoryResult(byte[] data) => ResultTranslator.MakeCreditHistoryResult((ProductType)Deserialize(data));

        /// <summary>
        /// Unlike the async version, this reads only the current QBCH layout. A reply in the old
        /// layout throws here.
        /// </summary>
        public DataModel.SimpleModel.Out.QBCHData MakeQBCHResult(byte[] data) => ResultTranslator.MakeQBCHResult(Core.Deserialize<DataModel.SimpleModel.ModelsQBCH.Response>(data));

        public async Task<DataModel.SimpleModel.Out.CreditHistory> MakeCreditHistoryResultAsync(byte[] data, CancellationToken ct)
        {
            var product = await DeserializeAsync<ProductType>(data, ct);
            return await Task.Run(() => ResultTranslator.MakeCreditHistoryResult((ProductType)product), ct);
        }
        /// <summary>
        /// The current QBCH layout is tried first. Any failure there falls back to the old layout,
        /// and if that also fails its exception propagates.
        /// </summary>
        public async Task<DataModel.SimpleModel.Out.QBCHData> MakeQBCHResultAsync(byte[] data, CancellationToken ct)
        {
            DataModel.SimpleModel.ModelsQBCH.Old.Response prodOld = null;
            DataModel.SimpleModel.ModelsQBCH.Response prodNew = null;
            try
            {
                // The catch also traps a cancellation from this step. The fallback then runs with
                // the same cancelled token, so Task.Run throws TaskCanceledException from there.
                prodNew = (DataModel.SimpleModel.ModelsQBCH.Response)await DeserializeAsync<DataModel.SimpleModel.ModelsQBCH.Response>(data, ct);
            }
            catch (Exception ex)
            {
                prodOld = (DataModel.SimpleModel.ModelsQBCH.Old.Response)await DeserializeAsync<DataModel.SimpleModel.ModelsQBCH.Old.Response>(data, ct);
            }

            // prodOld is non-null only when the fallback ran and succeeded, so it shows which
            // layout matched. Each layout has its own MakeQBCHResult overload.
            if (prodOld != null)
                return await Task.Run(() => ResultTranslator.MakeQBCHResult(prodOld), ct);
            else
                return await Task.Run(() => ResultTranslator.MakeQBCHResult(prodNew), ct);
        }
    }
}
