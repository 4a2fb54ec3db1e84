using Newtonsoft.Json;

namespace DRADELIN.Base.Clients
{
    /// <summary>
    /// Client questionnaire; its state is worked out from the fields and is not serialized.
    /// </summary>
    public class ClientAnketa
    {
        public bool IsOwnWill { get; set; } = true;

        public string SourceAboutCompany { get; set; } = "";

        public bool IsFirstCompanyContact { get; set; } = true;

        public string SecondaryContactReason { get; set; } = "";

        public bool IsConsentSurvey { get; set; } = true;

        public bool IsCivilService { get; set; }

        public bool IsPublicPeople { get; set; }

        public bool IsExistsAuto { get; set; }

        public bool IsExistsRealty { get; set; }

        public decimal SummaryProfit { get; set; }

        public decimal SummaryExpenses { get; set; }

        [JsonIgnore]
        public ClientAnketaStates State
        {
            get
            {
                //Не заполнена, если:
                //- не указан источник о компании
                //- является первым контактом компании или не указана вторичная причина обращения
                //- указаны нулевые доходы и расходы
                if (string.IsNullOrEmpty(SourceAboutCompany)
                    && (IsFirstCompanyContact || string.IsNullOrEmpty(SecondaryContactReason))
                    && SummaryProfit == decimal.Zero && SummaryExpenses == decimal.Zero)
                {
                    return ClientAnketaStates.NotFilled;
                }

                //Полностью заполнена, если:
                //- указан источник о компании
                //- является первым контактом компании или указана вторичная причина обращения
                //- указано не нулевые доходы и расходы
                if (!string.IsNullOrEmpty(SourceAboutCompany)
                    && (IsFirstCompanyContact || !string.IsNullOrEmpty(SecondaryContactReason))
                    && SummaryProfit != decimal.Zero && SummaryExpenses != decimal.Zero)
                {
                    return ClientAnketaStates.Filled;
                }

                return ClientAnketaStates.PartiallyFilled;
            }
        }
    }
}
