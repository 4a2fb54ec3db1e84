/*
 * Stores how many days a loan payment is overdue, converts it to and from JSON with the shared
 * date settings from Base.Config, and sorts the count into an overdue band. The band is computed
 * on every read and, like the Json property, is left out of the serialized text.
 */
using Newtonsoft.Json;
using System;

namespace DRADELIN.Base.Money
{
    /// <summary>
    /// Информация о просрочке платежа по займу
    /// </summary>
    public class LatePaymentInfo
    {
        #region Public Properties

        /// <summary>
        /// Количество дней просрочки
        /// </summary>
        public Int64 OverdueDaysCount { get; set; }

        #endregion

        #region Json interface

        /// <summary>
        /// Marked JsonIgnore so serializing this object does not try to include its own JSON
        /// string.
        /// </summary>
        [JsonIgnore] public string Json => JsonConvert.SerializeObject(this, Base.Config.JsonDateFormatSettings);
        public static LatePaymentInfo RestoreFromJson(string json)
        {
            LatePaymentInfo obj = null;
            // Null or empty input skips deserialization and returns null.
            if (!string.IsNullOrEmpty(json))
            {
                // The as cast gives null rather than throwing if the result is not a
                // LatePaymentInfo.
                obj = JsonConvert.DeserializeObject(json, typeof(LatePaymentInfo), Base.Config.JsonDateFormatSettings) as LatePaymentInfo;
            }

            return obj;
        }

        #endregion

        #region Auxiliary Properties

        /// <summary>
        /// На основе количества дней просрочки определяет к какому классу просроченности
        /// согласно постановления правительства N 430 "О ПРИМЕНЕНИИ ТАКОГО ПОНЯТИЯ, 
        /// КАК КОЛИЧЕСТВО ДНЕЙ ПРОСРОЧКИ обязательств ЗАЕМЩИКА, ВРЕМЕННОЕ В МФО"
        /// относится данная просрочка
        /// </summary>
        [JsonIgnore]
        public LatePaymentIntervalTypes LatePaymentIntervalType
        {
            get
            {
                // Counts of zero or below match no branch and stay None.
                LatePaymentIntervalTypes type = LatePaymentIntervalTypes.None;

                // Bands are tested from highest down: 95 fails 120 and passes 90 to 119, giving
                // From90To119; 7 reaches the last branch, giving From1To7.
                if (OverdueDaysCount >= 120)
                {
                    type = LatePaymentIntervalTypes.From120;
                }
                else if (OverdueDaysCount >= 90 && OverdueDaysCount <= 119)
                {
                    type = LatePaymentIntervalTypes.From90To119;
                }
                else if (OverdueDaysCount >= 60 && OverdueDaysCount <= 89)
                {
                    type = LatePaymentIntervalTypes.From60To89;
                }
                else if (OverdueDaysCount >= 30 && OverdueDaysCount <= 59)
                {
                    type = LatePaymentIntervalTypes.From30To59;
                }
                else if (OverdueDaysCount >= 8 && OverdueDaysCount <= 29)
                {
                    type = LatePaymentIntervalTypes.From8To29;
                }
                else if (OverdueDaysCount >= 1 && OverdueDaysCount <= 7)
                {
                    type = LatePaymentIntervalTypes.From1To7;
                }

                return type;
            }
        }

        #endregion
    }
}
