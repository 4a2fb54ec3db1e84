using System.Data.SqlClient;
using LANBEREX.Fields;
using Newtonsoft.Json;

namespace DRADELIN.Base.Classes
{
    /// <summary>
    /// Loyalty card state for one deal. Emptiness, validity and completeness all depend only on the
    /// card number.
    /// </summary>
    public class BonusCard : JsonObject
    {
        public override ObjectWarningState WarningState
        {
            get { return ObjectWarningState.Normal; }
        }

        /// <summary>
        /// Нужно ли активировать
        /// </summary>
        public bool NeedActivate { get; set; }

        /// <summary>
        /// Карта была активирована в этой сессии
        /// </summary>
        public bool IsActivated { get; set; }

        /// <summary>
        /// Доступно ли редактирование бонусной суммы для этой карты
        /// </summary>
        public bool AviableEditBeginBonusSum { get; set; }

        /// <summary>
        /// Номер карты (строкой)
        /// </summary>
        public string StringNumber { get; set; } = "";

        /// <summary>
        /// Процент начисляемой на карту скидки
        /// </summary>
        public double DefaultDiscountPercent { get; set; }

        /// <summary>
        /// Процент начисляемой на карту скидки в текущей сделке
        /// </summary>
        public double ActualDiscountPercent { get; set; }

        /// <summary>
        ///  Процент начисляемого на карту бонуса
        /// </summary>
        public double DefaultBonusPercent { get; set; }

        /// <summary>
        /// Процент начисляемого на карту бонуса в текущей сделке
        /// </summary>
        public double ActualBonusPercent { get; set; }

        /// <summary>
        /// Количество накопленного бонуса на карте
        /// </summary>
        public double BonusValue { get; set; }

        /// <summary>
        /// Название типа карты
        /// </summary>
        public string CardTypeName { get; set; } = "";

        /// <summary>
        /// Объект пустой
        /// </summary>
        public override bool IsEmpty
        {
            get { return string.IsNullOrEmpty(StringNumber); }
        }

        /// <summary>
        /// Объект заполнен и корректен
        /// </summary>
        public override bool IsValid
        {
            get { return !IsEmpty; }
        }

        /// <summary>
        /// Описание класса
        /// </summary>
        public override string ClassDescription
        {
            get { return "Карта лояльности"; }
        }

        /// <summary>
        /// Краткая запись значения (если есть)
        /// </summary>
        public override string ShortValue
        {
            // Lists discount, then bonus, then type and number, joining with ", " only between
            // non-empty parts. For example, 5% discount, no bonus, type "Gold" and number "123"
            // give "скидка: 5%, Gold-123".
            get
            {
                if (IsEmpty)
                {
                    return "нет карты";
                }
                else
                {
                    var result = "";
                    if (ActualDiscountPercent > 0)
                    {
                        result += "скидка: " + ActualDiscountPercent + "%";
                    }
                    if (ActualBonusPercent > 0)
                    {
                        if (!string.IsNullOrEmpty(result))
                        {
                            result += ", ";
                        }
                        result += "бонус: " + ActualBonusPercent + "%";
                    }
                    // Always true in this branch, since IsEmpty already excluded an empty number.
                    if (!string.IsNullOrEmpty(StringNumber))
                    {
                        if (!string.IsNullOrEmpty(result))
                        {
                            result += ", ";
                        }
                        result += (!string.IsNullOrEmpty(CardTypeName) ? CardTypeName + "-" : "") + StringNumber;
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Очистить значения объекта
        /// </summary> 
        public override void Clear()
        {
            StringNumber = "";
            BonusValue = 0;
            NeedActivate = false;
            IsActivated = false;
            CardTypeName = "";
            ActualBonusPercent = 0;
            ActualDiscountPercent = 0;
            DefaultBonusPercent = 0;
            DefaultDiscountPercent = 0;
        }

        /// <summary>
        /// Compares the exact doubles, so percentages computed differently can differ.
        /// AviableEditBeginBonusSum is left out of the comparison.
        /// </summary>
        public override bool CompareTo(JsonObject other)
        {
            if (other is BonusCard)
            {
                var o = other as BonusCard;

                return StringNumber == o.StringNumber &&
                       BonusValue == o.BonusValue &&
                       NeedActivate == o.NeedActivate &&
                       IsActivated == o.IsActivated &&
                       CardTypeName == o.CardTypeName &&
                       ActualBonusPercent == o.ActualBonusPercent &&
                       ActualDiscountPercent == o.ActualDiscountPercent &&
                       DefaultBonusPercent == o.DefaultBonusPercent &&
                       DefaultDiscountPercent == o.DefaultDiscountPercent;
            }

            return false;
        }

        /// <summary>
        /// Объект полностью заполнен
        /// </summary>
        public override bool IsFullyCompleted
        {
            get { return !IsEmpty; }
        }


        /// <summary>
        /// Стирание данных объекта
        /// </summary> 
        public override bool Remove(SqlTransaction tran = null)
        {
            Clear();
            return true;
        }

        /// <summary>
        /// Only the title is filled; the card has no form fields.
        /// </summary>
        public override FieldGroup GetFieldsValues()
        {
            return new FieldGroup {Title = ClassDescription};
        }

        public override void SetFieldsValues(FieldGroup group)
        {
        }
    }
}
