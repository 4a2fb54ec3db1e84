/*
 * Builds the bonus card view of one client. It first creates four text fields with fixed IDs and
 * titles, then fills their values and the card type name from the client's bonus card when one
 * exists. The null-conditional read of BonusCard means a null item takes the same path as a client
 * without a card.
 */
namespace DRADELIN.Base.Modules.DtoFactory.Clients.CutomsViews
{
    using DRADELIN.Base.Clients;
    using DRADELIN.Base.Classes;
    using DRADELIN.Base.Modules.DtoFactory.Classes;
    using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
    using DRADELIN.Base.Users.Dto;

    /// <summary>
    /// Bonus card window. The four fields always exist, and without a card they keep no
    /// CurrentValue and CardTypeName stays "".
    /// </summary>
    public class BonusCardViewDto : BaseClientDto
    {
        public string CardTypeName { get; set; }=""; 
        /// <summary>
        /// Passes CustomView to the base constructor, which separates this window from the primary
        /// client view.
        /// </summary>
        public BonusCardViewDto(ClientInfo item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.CustomView, userProfile)
        {
            this.WindowTitle = "Бонусная карта";

            // When item is null, bonusCard is null too and the whole fill block below is skipped.
            BonusCard bonusCard = item?.BonusCard;

            // The fields are created before the card check so the client always gets all four
            // field objects, even with no values.
            this.NumberField = new FilterFieldDto
                                   {
                                       FieldId = "txtNumber",
                                       FieldTitle = "Номер карты",
                                       FieldType = FilterFieldTypes.Text
                                   };

            this.DiscountField = new FilterFieldDto
                                     {
                                         FieldId = "txtDiscount",
                                         FieldTitle = "Скидка",
                                         FieldType = FilterFieldTypes.Text
                                     };

            this.BonusField = new FilterFieldDto
                                  {
                                      FieldId = "txtBonus",
                                      FieldTitle = "Бонус",
                                      FieldType = FilterFieldTypes.Text
                                  };

            this.BeginBonusSumField = new FilterFieldDto
                                          {
                                              FieldId = "txtBeginBonusSum",
                                              FieldTitle = "Начальный баланс",
                                              FieldType = FilterFieldTypes.Text
                                          };

            if (bonusCard != null)
            {
                // The card number is copied as StringNumber with no extra formatting.
                this.NumberField.CurrentValue = bonusCard.StringNumber;
                // A percent of zero or below is shown blank rather than as 0. The bonus percent
                // follows the same rule.
                this.DiscountField.CurrentValue = bonusCard.ActualDiscountPercent > 0
                                                      ? bonusCard.ActualDiscountPercent.ToString()
                                                      : "";
                this.BonusField.CurrentValue = bonusCard.ActualBonusPercent > 0
                                                   ? bonusCard.ActualBonusPercent.ToString()
                                                   : "";


                // The starting balance is formatted as a sum. It is filled even when the value is
                // zero, unlike the percent fields.
                this.BeginBonusSumField.CurrentValue = Base.Utils.CommonTools.FormatSumm(bonusCard.BonusValue);
                // This overwrites the "" default, so a card whose CardTypeName is null leaves the
                // property null.
                this.CardTypeName = bonusCard.CardTypeName;
            }
        }

        /// <summary>
        /// The field IDs txtNumber, txtDiscount, txtBonus and txtBeginBonusSum are set in the
        /// constructor.
        /// </summary>
        public FilterFieldDto NumberField { get; set; }

        public FilterFieldDto DiscountField { get; set; }

        public FilterFieldDto BonusField { get; set; }

        public FilterFieldDto BeginBonusSumField { get; set; }
    }
}
