/*
 * Converts between the application's own person, vehicle, loan, licence and attorney types and the
 * parser's shared types, in both directions. ToTotalReportData builds a parser InputData by
 * calling one static converter per part, and the ConvertTotalReportDataTo... methods rebuild
 * single parts from parser data. Each converter returns null for null input and otherwise builds a
 * fresh object. Most outgoing converters replace null text with empty strings. The reverse
 * converters copy values as they arrive, so a round trip can turn null into empty text. The
 * converters share no state and can be called in any order.
 */
using DRADELIN.Base.Classes;
using DRADELIN.Parser.Shared;

namespace DRADELIN.Base.Classes
{
    /// <summary>
    /// Bundle of client, owner, vehicle, loan, licence and attorney data passed to the report
    /// parser.
    /// </summary>
    public class InputCheckData 
    {
        
        /// <summary>
        /// Client and Owner have the same type and pass through the same person converter. They end
        /// up as ClientInfo and OwnerInfo respectively. Any of these public fields may be null.
        /// </summary>
        public MinimalPersonData Client;
        public MinimalAutoData Auto;
        public MinimalLoanData Loan;
        public DriverLicence DriverLicence;
        public AttorneyLetter Attorney;
        public MinimalPersonData Owner;

        /// <summary>
        /// Each part is converted on its own; a null part stays null in the result.
        /// </summary>
        public DRADELIN.Parser.Shared.InputData ToTotalReportData()
        {
            // A new InputData is built on every call and nothing is cached, so later edits to the
            // fields above need another call.
            var result = new InputData();
            result.ClientInfo = ConvertPersonToTotalReportData(this.Client);
            // Owner goes through the same converter as Client, so both follow the same gender and
            // null-text rules.
            result.OwnerInfo = ConvertPersonToTotalReportData(this.Owner);
            result.Auto = ConvertAutoToTotalReportData(this.Auto);
            result.Loan = ConvertLoanToTotalReportData(this.Loan);
            result.DriverLicence = ConvertDriverLicenceToTotalReportData(this.DriverLicence);
            result.Attorney = ConvertAttorneyToTotalReportData(this.Attorney);
            return result;
        }

        /// <summary>
        /// Missing text becomes empty and a missing date becomes the system minimum date, so the
        /// parser never receives nulls inside the object.
        /// </summary>
        public static AttorneyData ConvertAttorneyToTotalReportData(AttorneyLetter attorney)
        {
            if (attorney == null)
                return null;

            var result = new AttorneyData()
                             {
                                 RegNumber = attorney.RegistryNumber ?? "",
                                 RegisterDate = (attorney.Date ?? OBBELOR.Libs.DateTime2.MinSystemDate),
                                 NotariusFIO = attorney.NotaryName ?? ""
                             };

            return result;
        }

        /// <summary>
        /// Number and date are copied as they are, without replacing nulls.
        /// </summary>
        public static DRADELIN.Parser.Shared.DriverLicence ConvertDriverLicenceToTotalReportData(DRADELIN.Base.Classes.DriverLicence driverLicence)
        {
            if (driverLicence == null)
                return null;

            var result = new DRADELIN.Parser.Shared.DriverLicence()
                             {
                                 DriverNumber = driverLicence.Number,
                                 DriverDate = driverLicence.Date
                             };
            return result;
        }

        public static AutoData ConvertAutoToTotalReportData(MinimalAutoData auto)
        {
            if (auto == null)
                return null;

            var result = new AutoData()
                             {
                                 GosNumber = auto.GosNumber ?? "",
                                 Vin = auto.Vin ?? "",
                                 Sts = auto.Sts ?? ""
                             };
            return result;
        }

        public static LoanData ConvertLoanToTotalReportData(MinimalLoanData loan)
        {
            if (loan == null)
                return null;

            // Loan values are copied straight across, with none of the empty-text substitution
            // applied to the other parts.
            var result = new LoanData()
                             {
                                 LoanSum = loan.LoanSum,
                                 LoanPeriod = loan.LoanPeriod,
                                 LoanPercentInPeriod = loan.LoanPercentInPeriod,
                             };

            return result;
        }

        /// <summary>
        /// Gender maps Male to 0 and everything else to 1; name and passport stay unset when their
        /// source objects are null.
        /// </summary>
        public static PersonData ConvertPersonToTotalReportData(MinimalPersonData person)
        {
            if (person == null)
                return null;

            // Properties not set below keep whatever defaults PersonData gives them.
            var result = new PersonData();
            // Birthday is copied even when it is still the system minimum date.
            result.Birthday = person.Birtday;
            // When ClientFio is null, the name parts and Gender are not assigned at all, so they
            // keep PersonData's defaults rather than becoming empty strings.
            if (person.ClientFio != null)
            {
                result.FirstName = person.ClientFio.FirstName ?? "";
                result.LastName = person.ClientFio.LastName ?? "";
                result.MiddleName = person.ClientFio.MiddleName ?? "";
                // For example, Gender.Male gives 0, and Female or any other value gives 1. The
                // reverse converter maps 0 back to Male and every other number to Female, so a
                // round trip keeps Male and turns every other value into Female.
                result.Gender = (person.ClientFio.Gender == Gender.Male ? 0 : 1);
            }

            if (person.Passport != null)
            {
                // A new parser passport is built for each person, so the result shares no passport
                // object with the source.
                result.Passport = new DRADELIN.Parser.Shared.Passport()
                                      {
                                          Series = person.Passport.Series ?? "",
                                          Number = person.Passport.Number ?? "",
                                          IssuedDate = person.Passport.IssuedDate,
                                          IssuedPlaceNo = person.Passport.IssuedPlaceNo ?? "",
                                          IssuedPlace = person.Passport.IssuedPlace ?? "",
                                          Birthplace = person.Passport.Birthplace ?? ""
                                      };
            }

            return result;
        }

        /// <summary>
        /// Like the forward conversion, this leaves Passport unset when it is null; the
        /// birthplace is not carried back.
        /// </summary>
        public static MinimalPersonData ConvertTotalReportDataToPerson(PersonData person)
        {
            if (person == null)
                return null;

            // A new Fio is always created here, even when the parser's name parts are all null, so
            // ClientFio is never null in the result.
            var result = new MinimalPersonData
                             {
                                 Birtday = person.Birthday,
                                 ClientFio = new Fio()
                                                 {
                                                     FirstName = person.FirstName,
                                                     LastName = person.LastName,
                                                     MiddleName = person.MiddleName,
                                                     Gender = (person.Gender == 0 ? Gender.Male : Gender.Female),
                                                     RecognitionResult = Base.DaData.RecognitionResult.None
                                                 }
                             };

            // Rebuilds the derived values of the name after setting its parts, since they are
            // assigned directly here.
            result.ClientFio.RebuildResult();
            result.ClientFio.RebuildSource();

            if (person.Passport != null)
            {
                // Passport fields not assigned here keep the defaults of a new PassportFull.
                result.Passport = new PassportFull()
                                      {
                                          Series = person.Passport.Series,
                                          Number = person.Passport.Number,
                                          IssuedDate = person.Passport.IssuedDate,
                                          IssuedPlaceNo = person.Passport.IssuedPlaceNo,
                                          IssuedPlace = person.Passport.IssuedPlace
                                      };
            }

            return result;
        }

        public static DRADELIN.Base.Classes.DriverLicence ConvertTotalReportDataToDriverLicence(DRADELIN.Parser.Shared.DriverLicence licence)
        {
            if (licence == null)
                return null;

            // This is the exact mirror of the outgoing licence converter: number and date are
            // copied both ways with no substitution.
            var result = new DRADELIN.Base.Classes.DriverLicence
                             {
                                 Number = licence.DriverNumber,
                                 Date = licence.DriverDate
                             };

            return result;
        }

        /// <summary>
        /// Null strings from the parser are kept as null, not replaced by empty text.
        /// </summary>
        public static MinimalAutoData ConvertTotalReportDataToAutoData(AutoData auto)
        {
            if (auto == null)
                return null;

            // Empty strings that the outgoing converter put in place of nulls come back as empty
            // strings, not as null.
            var result = new MinimalAutoData()
                             {
                                 GosNumber = auto.GosNumber,
                                 Vin = auto.Vin,
                                 Sts = auto.Sts
                             };

            return result;
        }

        public static AttorneyLetter ConvertTotalReportDataToAttorney(AttorneyData attorney)
        {
            if (attorney == null)
                return null;

            // The outgoing converter sends a missing attorney date as the system minimum date.
            // Here that date is assigned back as a real date, so an absent date does not survive a
            // round trip as null.
            var result = new AttorneyLetter
                             {
                                 RegistryNumber = attorney.RegNumber,
                                 Date = attorney.RegisterDate,
                                 NotaryName = attorney.NotariusFIO,
                             };

            return result;

        }
    }
}
