/*
 * Maps a ClientInfo onto the TitlePart model of an Equifax credit report. CreateTitlePart copies
 * the client's identifiers, then hands off to separate builders for the commercial, person and
 * address sections. Each address goes through CreateAddressPart, which translates the region and
 * turns blank text into null or "". The person section includes a document part built from the
 * main passport. The history, incapacity, Ip and commercial builders return null, and the class
 * keeps no state between calls.
 */
using System;
using DRADELIN.Base.Clients;
using DRADELIN.Services.Equifax.DataModel.SimpleModel;
using DRADELIN.Services.Equifax.DataModel.SimpleModel.Client;
using DRADELIN.Services.Equifax.DataModel.SimpleModel.Client.Company;
using DRADELIN.Services.Equifax.DataModel.SimpleModel.Client.Person;
using ClientLegalStatusTypes = DRADELIN.Base.Contacts.ClientLegalStatusTypes;
using Address = DRADELIN.Base.Classes.Address;
using Passport = DRADELIN.Base.Classes.Passport;
using PassportFull = DRADELIN.Base.Classes.PassportFull;

namespace DRADELIN.Base.Services.Interaction.Equifax.Parsers
{
    public class CreditReportTitleModelParser
    {
        /// <summary>
        /// Builds the title section of a report; the client must not be null, and both address
        /// parts need a non-null address because CreateAddressPart throws on null.
        /// </summary>
        public TitlePart CreateTitlePart(ClientInfo client)
        {
            if (client == null)
                throw new ArgumentNullException("client");

            // The registry address is read once and also used as the actual address when
            // LivingPlaceExists is false, so both address parts are then built from the same
            // Address.
            var a = client.AddressValue;
            // Initializer members run in the order written, so an exception from the person or
            // document part is raised before any address is translated.
            var result = new TitlePart
            {
                IdCode = client.UniqueId,
                ChbCode = client.EquifaxCode,
                CommercialPart = CreateCommercialPart(client),
                PersonPart = CreatePersonPart(client),
                RegistryAddressPart = CreateAddressPart(a),
                ActualAddressPart = CreateAddressPart(client.LivingPlaceExists
                    ? client.LeavingPlaceValue
                    : a)
            };

            return result;
        }

        /// <summary>
        /// Postal code and city become "" when missing, while district, street, house and flat
        /// become null when blank or whitespace.
        /// </summary>
        public AddressPart CreateAddressPart(Address address)
        {
            if (address == null)
                throw new ArgumentNullException("address");

            // A new RegionTranslator is made on every call, and the region code comes from passing
            // address.RegionId to TranslateKladrToEquifaxRegion.
            var rt = new RegionTranslator();

            // The block value goes to at most one of BlockName and BuildingName. If
            // block_type_full equals the literal "корпус" it becomes BlockName. Any other
            // non-blank type sends it to BuildingName. A null or blank type drops the block from
            // both fields.
            var result = new AddressPart
            {
                RegionCode = rt.TranslateKladrToEquifaxRegion(address.RegionId),
                PostalCode = address.postal_code ?? "",
                CityName = address.City ?? "",
                DistrictName = String.IsNullOrWhiteSpace(address.city_district)
                    ? null
                    : address.city_district,
                StreetName = String.IsNullOrWhiteSpace(address.street)
                    ? null
                    : address.street,
                HouseName = String.IsNullOrWhiteSpace(address.house)
                    ? null
                    : address.house,
                BlockName = ("корпус" == address.block_type_full) ? address.block : null,
                BuildingName = (("корпус" != address.block_type_full) && !String.IsNullOrWhiteSpace(address.block_type_full))
                    ? address.block
                    : null,
                ApartmentName = String.IsNullOrWhiteSpace(address.flat)
                    ? null
                    : address.flat
            };

            return result;
        }

        /// <summary>
        /// Companies get no person part; for persons, FIO and MainPassport are read without null
        /// checks.
        /// </summary>
        private PersonPart CreatePersonPart(ClientInfo client)
        {
            if (client == null)
                throw new ArgumentNullException("client");
            
            // Returning here comes before INN, FIO or MainPassport are read, so company clients
            // need none of them.
            if (client.LegalClientType == ClientLegalStatusTypes.Company)
                return null;

            var inn = client.INN;
            var snils = client.Snils;
            var fio = client.FIO;
            var passport = client.MainPassport;

            // Middle name, INN and SNILS become null when blank, but last and first names are
            // copied as they are, even if empty.
            var result = new PersonPart
            {
                LastName = fio.LastName,
                FirstName = fio.FirstName,
                MiddleName = String.IsNullOrWhiteSpace(fio.MiddleName) ? null : fio.MiddleName,
                Birthday = client.Birthday,
                Birthplace = passport.Birthplace,
                TaxId = String.IsNullOrWhiteSpace(inn) ? null : inn,
                Pfno = String.IsNullOrWhiteSpace(snils) ? null : snils,
                HistoryPart = CreateHistoryPart(client),     // no need
                IncapacityPart = CreateIncapacityPart(client), // no need
                IpPart = CreateIpPart(client),            // no need
                DocumentPart = CreateDocumentPart(passport)
            };

            return result;
        }

        /// <summary>
        /// Only a PassportFull can be mapped; any other passport type throws NotSupportedException.
        /// </summary>
        private DocumentPart CreateDocumentPart(DRADELIN.Base.Classes.IPassport passport)
        {
            if (passport == null)
                throw new ArgumentNullException("passport");

            // The "as" cast yields null for every other IPassport implementation, such as a plain
            // Passport, and those fall through to the exception below.
            var pf = passport as PassportFull;
            if (pf != null)
            {
                string issuedNumber = null;

                // Number joins series and number without a separator, so Series "4510" and Number
                // "123456" give "4510123456". A missing IssuedPlace is sent as "".
                var result = new DocumentPart
                {
                    Number = pf.Series + pf.Number,
                    DocumentRegistrationDate = pf.IssuedDate,
                    IssuedPlace = pf.IssuedPlace ?? "",
                    IssuedNumber = issuedNumber
                };

                return result;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Always returns null, so the IpPart of every person part is null.
        /// </summary>
        private IpPart CreateIpPart(ClientInfo client)
        {
            return null;
        }

        /// <summary>
        /// Always returns null, so every person part gets a null IncapacityPart.
        /// </summary>
        private IpPart CreateIncapacityPart(ClientInfo client)
        {
            return null;
        }

        /// <summary>
        /// Always returns null, so HistoryPart is null in every person part.
        /// </summary>
        private PersonPart CreateHistoryPart(ClientInfo client)
        {
            return null;
        }

        /// <summary>
        /// Still throws on a null client even though the commercial part is always null.
        /// </summary>
        private CommercialPart CreateCommercialPart(ClientInfo client)
        {
            if (client == null)
                throw new ArgumentNullException("client");

            return null;
        }
    }
}
