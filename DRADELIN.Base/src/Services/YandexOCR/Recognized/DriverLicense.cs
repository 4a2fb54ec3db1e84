/*
 * Holds the licence number and issue date taken from a driver-licence recognition response, and
 * reports which of the two are still unset. FillFromResponse copies the first entity named
 * "number" and the first named "issue_date" into the properties. It always ends by calling
 * CheckEmptyFields, so the caller gets the missing-field list even when the response had no
 * entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Services.YandexOCR.Enums;
using DRADELIN.Base.Services.YandexOCR.Models;


namespace DRADELIN.Base.Services.YandexOCR.Recognized
{
    /// <summary>
    /// Водительские права распознанные
    /// </summary>
    public class DriverLicense : IRecognized
    {
        #region Variables...

        /// <summary>
        /// Номер
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Дата выдачи
        /// </summary>
        public DateTime? Issued { get; set; }
        #endregion


        #region Methods...

        /// <summary>
        /// Заполним из ответа распознавания
        /// </summary>
        public void FillFromResponse(RecognizeResponse response, out List<string> missingFields)
        {
            // A null Entities list makes the lifted comparison false, so nothing is copied.
            // Neither branch resets the properties, so values from an earlier fill stay in place.
            if (response.Result.TextAnnotation.Entities?.Count > 0)
            {
                List<Entity> entities = response.Result.TextAnnotation.Entities;
                Number = entities.FirstOrDefault((x) => x.Name == "number")?.Text.AvoidDash();
                // If no "issue_date" entity exists, the null-conditional chain yields null,
                // TryParse returns false and Issued keeps its old value. Parsing follows the
                // current culture.
                if (DateTime.TryParse(entities.FirstOrDefault((x) => x.Name == "issue_date")?.Text.AvoidDash(), out DateTime d))
                {
                    Issued = d;
                }
            }

            missingFields = CheckEmptyFields();
        }

        /// <summary>
        /// Проверим пустые поля
        /// </summary>
        /// <returns>Отсутствующие поля</returns>
        public List<string> CheckEmptyFields()
        {
            // Names are added in a fixed order, number first, so with both fields unset the list
            // is "Номер", "Когда выдано".
            List<string> missingFields = new List<string>();

            if (String.IsNullOrEmpty(Number))
            {
                missingFields.Add("Номер");
            }

            if (Issued == null)
            {
                missingFields.Add("Когда выдано");
            }

            return missingFields;
        }

        #endregion
    }
}
