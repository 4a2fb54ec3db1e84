/*
 * Builds credit-history requests with NbkiService.CreateCreditHistoryRequest and checks where each
 * input lands in the request. The inputs are a requester, a consent, a name, a birth date and a
 * passport, plus an optional living address and company data. Passport() gives both request tests
 * the same registration address. That address has an empty street and a typed block, so both tests
 * show how those two are mapped. The last test checks a company record's IsValid on its own.
 */
using System;
using DRADELIN.Base.Classes;
using DRADELIN.Services.Nbki.DataModel.SimpleModel;
using Xunit;
using Address = DRADELIN.Base.Classes.Address;
using Gender = DRADELIN.Base.Classes.Gender;
using NbkiService = DRADELIN.Base.Nbki.Service;

namespace Back.Tests.Base.Comms
{
    /// <summary>
    /// The credit-history request to the bureau is built from the client's card by the NBKI service of DRADELIN.Base
    /// (the reply is stored in the database first, so only the request is built here).
    /// </summary>
    public class BureauRequestTests
    {
        /// <summary>
        /// Builds a new passport on each call, so one test's request cannot change what another
        /// test sees. The empty street and the block typed "строение" are what the first test's
        /// Street and Corpus asserts rely on: the empty street goes out as "нет" and this block is
        /// not sent as a corpus.
        /// </summary>
        private static PassportFull Passport() => new PassportFull
        {
            Series = "4510", Number = "123456", IssuedDate = new DateTime(2010, 5, 6), IssuedPlace = "ОВД Тверского района", IssuedPlaceNo = "770-001",
            Birthplace = "г. Москва",
            RegisterAddress = new Address { postal_code = "125009", street = "", house = "5", house_type_full = "дом", block = "2", block_type_full = "строение", flat = "7" }
        };

        [Fact]
        public void APersonsRequestCarriesTheCardAndSendsTheRegistrationAsTheActualAddress()
        {
            var consent = new Consent { ConsentDate = new DateTime(2026, 12, 1), ConsentExpirationDate = new DateTime(2027, 6, 1) };
            var name = new Fio { LastName = "Иванов", FirstName = "Иван", MiddleName = "Петрович", Gender = Gender.Male };

            // Only the five required arguments are passed. With no living address, the
            // registration address object itself serves as the actual address, as Assert.Same
            // checks. The request is not a business one.
            var request = NbkiService.CreateCreditHistoryRequest(new NbkiUser { MemberCode = "M1" }, consent, name, new DateTime(1980, 1, 2), Passport());

            Assert.Equal(RequestType.CreditBureauHistory, request.RequestType);
            Assert.Equal("M1", request.Requestor.MemberCode);
            Assert.Same(consent, request.Consent);
            Assert.Equal("Петрович", request.Person.FatherName);
            Assert.Equal(DRADELIN.Services.Nbki.DataModel.SimpleModel.Gender.Male, request.Person.Gender);
            Assert.Equal("г. Москва", request.Person.PlaceOfBirth);
            Assert.Equal("770-001", request.Passport.WhoCode);
            Assert.Equal(new DateTime(2010, 5, 6), request.Passport.When);
            Assert.Equal("нет", request.RegistryAddress.Street);
            Assert.Equal("5", request.RegistryAddress.House);
            Assert.Null(request.RegistryAddress.Corpus);
            Assert.Equal("7", request.RegistryAddress.Appartment);
            Assert.Same(request.RegistryAddress, request.ActualAddress);
            Assert.Equal("22", request.Inquiry.Purpose);
            Assert.False(request.IsBusiness);
        }

        [Fact]
        public void ALivingAddressAndACompanyAreSentAndAMissingConsentIsRefused()
        {
            // This house is typed "владение" and its block "корпус". The request keeps the block
            // as Corpus but drops the house, while the registration's house typed "дом" still goes
            // out as "5".
            var living = new Address { street = "Тверская", house = "1", house_type_full = "владение", block = "3", block_type_full = "корпус" };
            var name = new Fio { LastName = "Иванов", FirstName = "Иван", Gender = Gender.Female };

            var request = NbkiService.CreateCreditHistoryRequest(new NbkiUser(), new Consent(), name, new DateTime(1980, 1, 2), Passport(), living,
                new Business { BusinessName = "ООО Ромашка" }, new BusinessTin(), new BusinessOgrn(), "45", "643");

            Assert.Equal("Тверская", request.ActualAddress.Street);
            Assert.Null(request.ActualAddress.House);
            Assert.Equal("3", request.ActualAddress.Corpus);
            Assert.Equal("5", request.RegistryAddress.House);
            Assert.Equal(DRADELIN.Services.Nbki.DataModel.SimpleModel.Gender.Female, request.Person.Gender);
            Assert.True(request.IsBusiness);
            Assert.Equal("45", request.CompanyOkato);
            // A null consent is rejected with ArgumentNullException rather than producing a
            // request without one.
            Assert.Throws<ArgumentNullException>(() => NbkiService.CreateCreditHistoryRequest(new NbkiUser(), null, name, DateTime.Today, Passport()));
        }

        [Fact]
        public void ACompanyWithNameInnOgrnAndOkatoIsValid()
        {
            // All four company fields are filled; this checks only that a fully filled company
            // passes IsValid.
            var company = new MinimalPersonData { CompanyName = "ООО Ромашка", CompanyINN = "7707083893", CompanyOgrn = "1027700132195", CompanyOkato = "45" };

            Assert.True(company.IsValid);
        }
    }
}
