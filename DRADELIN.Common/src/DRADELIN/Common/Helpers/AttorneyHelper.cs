/*
 * Builds Russian text fragments about a power of attorney and its holder for contract documents.
 * GetAttorneyCreationDateString formats the letter's date and is reused by both notary phrases.
 * The three GetFullDogovorString methods each return a fragment starting with a comma, so the
 * results can be joined into one sentence: holder and passport, then passport code and address,
 * then the notary details.
 */
using OBBELOR.Libs;
using OBBELOR.Libs.Text;
using LANBEREX.Fields;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;

namespace DRADELIN.Common.Helpers
{
    public static class AttorneyHelper
    {
        public static string GetAttorneyContractString(this AttorneyLetter instance)
        {
            if (instance == null)
                return "";

            // Fields are concatenated as they are, so a null SeriesNumber, NotaryName or
            // RegistryNumber becomes an empty piece of text rather than an error.
            return "Доверенностью серия " + instance.SeriesNumber + " от " +
                   GetAttorneyCreationDateString(instance) + ", выданой нотариусом " +
                   instance.NotaryName + ", зарегистрирована в реестре за №" + instance.RegistryNumber;
        }
        
        public static string GetAttorneyCreationDateString(this AttorneyLetter instance)
        {
            if (instance == null)
                return "";
            // A missing date falls back to DateTime2.MinSystemDate, so the text still shows a date
            // instead of failing.
            var date = instance.Date ?? DateTime2.MinSystemDate;
            // For example, the 5th of a month gives «05», then the month title from GetMonthTitle
            // with its flag set to true, then the four-digit year and " г.".
            return "«" + date.ToString("dd") + "» " + DateTime2.GetMonthTitle(date, true) + " " + date.Year + " г.";
        }

        public static string GetFullDogovorString1(this AttorneyLetter instance, 
         ClientInfo client)
      {

         // Unlike the other methods, this one has no null check, so a null client or passport
         // throws. Each %...% placeholder in the template is replaced by a client or passport
         // value, and a null value passed to string.Replace removes its placeholder.
         return (", уполномоченный по доверенности от " + client.FIO.ResultGenitiveForce + ", "
            + client.Birthday.ToString("dd.MM.yyyy") + " г.р." 
            + ", паспорт серии %seriesPassport% № %numberPassport%, выдан %nameIssuedPassport% «%dayIssuedPassport%» "
            + "%monthIssuedPassport% %yearIssuedPassport% г.")
            .Replace("%numberPassport%", client.Passpost.Number)
            .Replace("%seriesPassport%", client.Passpost.Series)
            .Replace("%nameIssuedPassport%", client.Passpost.IssuedPlace)
            .Replace("%dayIssuedPassport%", client.Passpost.IssuedDate.ToString("dd"))
            .Replace("%monthIssuedPassport%", DateTime2.GetMonthTitle(client.Passpost.IssuedDate, true))
            .Replace("%yearIssuedPassport%", client.Passpost.IssuedDate.Year.ToString());
      }

        public static string GetFullDogovorString2(this AttorneyLetter instance, ClientInfo client)
      {
         return ", код подразделения %codeIssuedPassport%, %registertitle% по адресу: %address%"
            .Replace("%codeIssuedPassport%", client.Passpost.CodeIssuedPassport)
            .Replace("%registertitle%", Gender.Male == client.FIO.Gender ? "зарегистрированный" : "зарегистрированная")
            .Replace("%address%", client.AddressValue.ShortValue);
      }

        public static string GetFullDogovorString3(this AttorneyLetter instance, ClientInfo client)
      {
         if (instance == null)
            return "";

         // Uses the same letter data as GetAttorneyContractString but with the wording
         // "доверенность … выдал нотариус", and it starts with a comma so it can follow the holder
         // fragments.
         return ", доверенность " + instance.SeriesNumber + " от " +
            instance.GetAttorneyCreationDateString() + ", выдал нотариус " +
            instance.NotaryName + ", зарегистрирована в реестре за №" + instance.RegistryNumber;
      }
    }
}
