/*
 * Holds a bank card's stored, JSON-serialized fields and derives display forms of its number.
 * FormattedNumber groups the number into blocks of four. MaskedNumber builds on it and shows only
 * the last four digits. ToDto picks between the masked and formatted display by the caller's
 * permission level. FromDto rebuilds a card from a DTO, reading only the stored fields and not the
 * derived display ones.
 */
using System;

namespace DRADELIN.Base.Classes
{
    using OBBELOR.Libs;
    using Newtonsoft.Json;
    using DRADELIN.Base.UserRoles.RoleModuleSettings;
    using DRADELIN.Base.Validation;

    public class BankCard
    {
        [JsonProperty("CardType")]
        public CardType CardType { get; set; }

        [JsonIgnore]
        public String FormattedNumber
        {
            get
            {
                // Values shorter than 14 characters, or empty, are returned as stored and are not
                // grouped.
                if (!String.IsNullOrEmpty(ClearingNumber) && ClearingNumber.Length >= 14)
                {
                    return BankCard.FormatNumber(ClearingNumber);
                }
                return ClearingNumber;
            }
        }

        public override string ToString()
        {
            return FormattedNumber;
        }

        [JsonIgnore]
        public string MaskedNumber
        {
            get
            {
                string result = "";
                string s = FormattedNumber;
                int counter = 0;

                // Walks from the end, so the first four non-space characters met are the last four
                // digits. For example "1234 5678 9012 3456" becomes "**** **** **** 3456", with
                // the spaces kept in place.
                for (int i = s.Length - 1; i >= 0; i--)
                {
                    if (s[i] != ' ')
                    {
                        if (counter > 3)
                            result = result.Insert(0, "*");
                        else
                            result = result.Insert(0, s[i].ToString());
                        // Only digits advance the counter, so the group separators never use up
                        // any of the four visible positions.
                        counter += 1;
                    }
                    else
                        result = result.Insert(0, s[i].ToString());
                }


                return result;
            }
        }

        [JsonProperty("ClearingNumber")]
        public String ClearingNumber { get; set; } = "";

        [JsonProperty("ClientName")]
        public String ClientName { get; set; } = "";

        [JsonProperty("IsNotUsing")]
        public bool IsNotUsing { get; set; }

        [JsonProperty("ValidDate")]
        public DateTime ValidDate { get; set; } = DateTime2.MinSystemDate;

        [JsonIgnore]
        public String ValidDateStr
        {
            get
            {
                // Gives the expiry in MM/yy form, built from two separately formatted parts.
                return ValidDate.ToString("MM") + "/" + ValidDate.ToString("yy");
            }
        }

        [JsonProperty("BankName")]
        public String BankName { get; set; } = "";

        [JsonProperty("IsMainCard")]
        public bool IsMainCard { get; set; }

        public static String FormatNumber(string number)
        {
            string formattedNumber = number;
            // Inserts at the rightmost position first, so earlier insertions do not shift the
            // later indexes; each index refers to the original characters. For example
            // "1234567890123456" becomes "1234 5678 9012 3456", while a 10-character "1234567890"
            // becomes "1234 5678 90".
            if (number.Length > 12)
            {
                formattedNumber = number.Insert(12, " ");
            }
            if (number.Length > 8)
            {
                formattedNumber = formattedNumber.Insert(8, " ");
            }
            if (number.Length > 4)
            {
                formattedNumber = formattedNumber.Insert(4, " ");
            }
            return formattedNumber;
        }

        /// <summary>
        /// Levels numerically below Full receive MaskedNumber as DisplayNumber, and Full or higher
        /// receive FormattedNumber. DisplayCardType is the enum name of CardType.
        /// </summary>
        public DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection.BankCardDto ToDto(CommonPermitionLevels level)
        {
            return new DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection.BankCardDto()
            {
                DisplayCardType = CardType.ToString(),
                CardType = CardType,
                ClearingNumber = ClearingNumber,
                DisplayNumber = (int)level < (int)UserRoles.RoleModuleSettings.CommonPermitionLevels.Full? MaskedNumber : FormattedNumber,
                ClientName = ClientName,
                IsNotUsing = IsNotUsing,
                ValidDate = ValidDate,
                BankName = BankName,
                IsMainCard = IsMainCard
            };
        }

        /// <summary>
        /// Returns null for a null DTO. DisplayNumber and DisplayCardType are not read, since the
        /// card derives them itself.
        /// </summary>
        public static BankCard FromDto(DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection.BankCardDto card)
        {
            BankCard result = null;

            if (card != null)
            {
                result = new BankCard()
                {
                    CardType = card.CardType,
                    ClearingNumber = card.ClearingNumber,
                    ClientName = card.ClientName,
                    IsNotUsing = card.IsNotUsing,
                    ValidDate = card.ValidDate,
                    BankName = card.BankName,
                    IsMainCard = card.IsMainCard
                };
            }

            return result;
        }
    }
}
