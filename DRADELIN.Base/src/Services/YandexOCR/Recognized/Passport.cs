/*
 * Fills a passport record from the entities of a recognition response and reports which required
 * fields are still empty. FillFromResponse finds each entity by Name and passes its text through
 * AvoidDash, so a lone dash becomes null. It then splits the number into series and number, maps
 * the gender text and parses the dates. Finally it calls CheckEmptyFields and returns that list
 * through the out parameter. The object is filled in place, so a field whose entity is missing
 * keeps the value it had before the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Services.YandexOCR.Models;
using DRADELIN.Base.Classes;

namespace DRADELIN.Base.Services.YandexOCR.Recognized
{
    public class Passport : IRecognized
    {
        /// <summary>
        /// Серия
        /// </summary>
        public string Series { get; set; }
        /// <summary>
        /// Номер
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// Фамилия
        /// </summary>
        public string LastName { get; set; }
        /// <summary>
        /// Имя
        /// </summary>
        public string FirstName { get; set; }
        /// <summary>
        /// Отчество
        /// </summary>
        public string MiddleName { get; set; }
        /// <summary>
        /// Пол
        /// </summary>
        public Gender Gender { get; set; }
        /// <summary>
        /// Дата рождения
        /// </summary>
        public DateTime? BirthDate { get; set; }
        /// <summary>
        /// Место рождения
        /// </summary>
        public string BirthPlace { get; set; }
        /// <summary>
        /// Когда выдан
        /// </summary>
        public DateTime? Issued { get; set; }
        /// <summary>
        /// Кем выдан
        /// </summary>
        public string Issuer { get; set; }
        /// <summary>
        /// Код подразделения
        /// </summary>
        public string IssuerCode { get; set; }
        /// <summary>
        /// Заполняет поля паспорта из ответа распознавания
        /// </summary>
        /// <param name="response">Ответ от API Yandex <seealso cref="RecognizeResponse"/></param>
        /// <param name="missingFields">Список незаполненных полей</param>
        public void FillFromResponse(RecognizeResponse response, out List<string> missingFields)
        {
            Passport result = new Passport();
            // Count > 0 is false for both a null list and an empty one; in that case no field is
            // set, and CheckEmptyFields reports whatever is still empty.
            if (response.Result.TextAnnotation.Entities?.Count > 0)
            {
                var entities = response.Result.TextAnnotation.Entities;
                // Series and number come run together in one entity: for "1234567890", the first
                // four characters "1234" become Series and the rest, "567890", becomes Number. A
                // missing or dash-only entity leaves both null.
                Series = entities.FirstOrDefault(x => x.Name == "number")?.Text.AvoidDash()?.Substring(0, 4);
                Number = entities.FirstOrDefault(x => x.Name == "number")?.Text.AvoidDash()?.Substring(4);
                LastName = entities.FirstOrDefault(x => x.Name == "surname")?.Text.AvoidDash();
                FirstName = entities.FirstOrDefault(x => x.Name == "name")?.Text.AvoidDash();
                MiddleName = entities.FirstOrDefault(x => x.Name == "middle_name")?.Text.AvoidDash();
                // Only the exact texts "муж" and "жен" map to Male and Female. Any other non-empty
                // text gives Unknown, while a missing or dash-only value leaves Gender unchanged.
                var gender = entities.FirstOrDefault(x => x.Name == "gender")?.Text.AvoidDash();
                if(!string.IsNullOrEmpty(gender))
                    switch (gender)
                    {
                        case "муж": Gender = Gender.Male;
                            break;
                        case "жен": Gender = Gender.Female;
                            break;
                        default:
                            Gender = Gender.Unknown;
                            break;
                    }
                // The text is upper-cased before the dash check; a dash has no case, so this order
                // does not change which values become null.
                BirthPlace = entities.FirstOrDefault(x => x.Name == "birth_place")?.Text.ToUpper().AvoidDash();
                // TryParse uses the current culture, so the accepted date formats depend on it.
                // When parsing fails or the input is null, BirthDate keeps its earlier value.
                if (DateTime.TryParse(entities.FirstOrDefault(x => x.Name == "birth_date")?.Text.AvoidDash(), out DateTime birthDate))
                    BirthDate = birthDate;
                IssuerCode = entities.FirstOrDefault(x => x.Name == "subdivision")?.Text.AvoidDash();
                Issuer = entities.FirstOrDefault(x => x.Name == "issued_by")?.Text.ToUpper().AvoidDash();
                if (DateTime.TryParse(entities.FirstOrDefault(x => x.Name == "issue_date")?.Text.AvoidDash(), out DateTime issued))
                    Issued = issued;
            }
            // This runs even when no entities were found, so the out list always matches the
            // object's current state.
            missingFields = CheckEmptyFields();            
        }
        /// <summary>
        /// Проверяет наличие пустых полей
        /// </summary>
        /// <returns>Наименования пустых полей</returns>
        public List<string> CheckEmptyFields()
        {
            // The checks add names in display order, with surname first. Gender is not checked, so
            // Unknown never counts as missing.
            List<string> result = new List<string>();
            if (string.IsNullOrEmpty(LastName))
                result.Add("Фамилия");
            if (string.IsNullOrEmpty(FirstName))
                result.Add("Имя");
            if (string.IsNullOrEmpty(MiddleName))
                result.Add("Отчество");
            if (string.IsNullOrEmpty(Series))
                result.Add("Серия");
            if (string.IsNullOrEmpty(Number))
                result.Add("Номер");
            if (!BirthDate.HasValue)
                result.Add("Дата рождения");
            if (string.IsNullOrEmpty(BirthPlace))
                result.Add("Место рождения");
            if (!Issued.HasValue)
                result.Add("Когда выдан");
            if (string.IsNullOrEmpty(Issuer))
                result.Add("Кем выдан");
            if (string.IsNullOrEmpty(IssuerCode))
                result.Add("Код подразделения");
            return result;
        }
    }
    public static class RecognizedUtils
    {
        /// <summary>
        /// Trims only for the comparison: " - " becomes null, but " 12 " comes back with its spaces
        /// kept. Callers reach it through ?., so a missing entity skips the call.
        /// </summary>
        public static string AvoidDash(this string data) => data.Trim() == "-" ? null : data;
    }
}
