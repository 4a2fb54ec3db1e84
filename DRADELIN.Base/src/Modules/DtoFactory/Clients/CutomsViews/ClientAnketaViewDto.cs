/*
 * Builds the client questionnaire view. The constructor reads the client's questionnaire record
 * and turns each answer into a FilterFieldDto that carries an id, the question title, an input
 * type and the current value as a string. Yes/no answers become checkbox fields holding the text
 * of a bool, and free-text and amount answers become text fields. When the client or its
 * questionnaire is absent, every field is still created with a default value, so the full form can
 * be shown for a client with no saved answers.
 */
namespace DRADELIN.Base.Modules.DtoFactory.Clients.CutomsViews
{
    using DRADELIN.Base.Clients;
    using DRADELIN.Base.Modules.DtoFactory.Classes;
    using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
    using DRADELIN.Base.Users.Dto;


    /// <summary>
    /// Custom client view that exposes the eleven questionnaire answers as separate field
    /// properties, all filled by the single constructor.
    /// </summary>
    public class ClientAnketaViewDto : BaseClientDto
    {
        /// <summary>
        /// The base receives the client with the custom view type. The questionnaire is then read
        /// through a null-conditional chain, so a null item or a missing questionnaire leads to the
        /// defaults below instead of a dereference.
        /// </summary>
        public ClientAnketaViewDto(ClientInfo item, UserProfileDto userProfile) : base(item, DtoObjectViewType.CustomView, userProfile)
        {
            this.WindowTitle = "Анкета клиента";

            var anketa = item?.Anketa;

            // Checkbox values are bool.ToString() results, so they read "True" or "False". With no
            // questionnaire, this field defaults to "True", as do IsFirstCompanyContact and
            // IsConsentSurvey. The other checkboxes default to "False".
            this.IsOwnWillField = new FilterFieldDto
            {
                FieldId = "IsOwnWill",
                FieldTitle = "Действуете ли Вы по своей воле и в своем интересе?",
                FieldType = FilterFieldTypes.CheckBox,
                CurrentValue = (anketa?.IsOwnWill ?? true).ToString()
            };
            this.IsCivilServiceField = new FilterFieldDto
            {
                FieldId = "IsCivilService",
                FieldTitle = "Состоите ли Вы на государственной службе?",
                FieldType = FilterFieldTypes.CheckBox,
                CurrentValue = (anketa?.IsCivilService ?? false).ToString()
            };
            this.IsPublicPeopleField = new FilterFieldDto
            {
                FieldId = "IsPublicPeople",
                FieldTitle = "Есть ли среди Ваших родственников иностранные, публичные или должностные лица?",
                FieldType = FilterFieldTypes.CheckBox,
                CurrentValue = (anketa?.IsPublicPeople ?? false).ToString()
            };
            // With no questionnaire, the null-conditional chain makes the whole expression null,
            // and the coalesce turns it into an empty string. The same holds for
            // SecondaryContactReason.
            this.SourceAboutCompanyField = new FilterFieldDto
            {
                FieldId = "SourceAboutCompany",
                FieldTitle = "Откуда узнали информацию о нас",
                FieldType = FilterFieldTypes.Text,
                CurrentValue = anketa?.SourceAboutCompany.ToString() ??  ""
            };
            this.IsFirstCompanyContactField = new FilterFieldDto
            {
                FieldId = "IsFirstCompanyContact",
                FieldTitle = "Первый раз обращаетесь в нашу компанию?",
                FieldType = FilterFieldTypes.CheckBox,
                CurrentValue = (anketa?.IsFirstCompanyContact ?? true).ToString()
            };
            this.SecondaryContactReasonField = new FilterFieldDto
            {
                FieldId = "SecondaryContactReason",
                FieldTitle = "Уточните причину повторного обращения",
                FieldType = FilterFieldTypes.Text,
                CurrentValue = anketa?.SecondaryContactReason.ToString() ?? ""
            };
            this.IsExistsAutoField = new FilterFieldDto
            {
                FieldId = "IsExistsAuto",
                FieldTitle = "Есть ли у Вас альтернативное движимое имущество (автомобили)?",
                FieldType = FilterFieldTypes.CheckBox,
                CurrentValue = (anketa?.IsExistsAuto ?? false).ToString()
            };
            this.IsExistsRealtyField = new FilterFieldDto
            {
                FieldId = "IsExistsRealty",
                FieldTitle = "Есть ли в Вашей собственности недвижимость?",
                FieldType = FilterFieldTypes.CheckBox,
                CurrentValue = (anketa?.IsExistsRealty ?? false).ToString()
            };
            this.IsConsentSurveyField = new FilterFieldDto
            {
                FieldId = "IsConsentSurvey",
                FieldTitle = "Согласны ли вы принять участие в опросе с целью контроля качества сервиса?",
                FieldType = FilterFieldTypes.CheckBox,
                CurrentValue = (anketa?.IsConsentSurvey ?? true).ToString()
            };
            // ToString is called only when a questionnaire exists; otherwise the explicit null
            // falls through the coalesce to an empty string. SummaryExpenses follows the same
            // rule.
            this.SummaryProfitField = new FilterFieldDto
            {
                FieldId = "SummaryProfit",
                FieldTitle = "Суммарный доход",
                FieldType = FilterFieldTypes.Text,
                CurrentValue = (anketa != null ? anketa.SummaryProfit.ToString() : null) ?? "",
            };
            this.SummaryExpensesField = new FilterFieldDto
            {
                FieldId = "SummaryExpenses",
                FieldTitle = "Суммарный расход",
                FieldType = FilterFieldTypes.Text,
                CurrentValue = (anketa != null ? anketa.SummaryExpenses.ToString() : null) ?? "",
            };
        }

        public FilterFieldDto IsOwnWillField { get; set; }
        public FilterFieldDto IsCivilServiceField { get; set; }
        public FilterFieldDto IsPublicPeopleField { get; set; }
        public FilterFieldDto SourceAboutCompanyField { get; set; }
        public FilterFieldDto IsFirstCompanyContactField { get; set; }
        public FilterFieldDto SecondaryContactReasonField { get; set; }
        public FilterFieldDto IsExistsAutoField { get; set; }
        public FilterFieldDto IsExistsRealtyField { get; set; }
        public FilterFieldDto IsConsentSurveyField { get; set; }
        public FilterFieldDto SummaryProfitField { get; set; }
        public FilterFieldDto SummaryExpensesField { get; set; }
    }
}
