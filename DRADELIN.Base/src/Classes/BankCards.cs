/*
 * Wraps a list of BankCard objects as a JsonObject and converts it to and from lists of
 * BankCardDto for a given permission level. The cards live in one private list that the List
 * property exposes and refills, so the object keeps the same list instance for its whole life.
 * This type has no field-form representation: SetFieldsValues ignores its input and
 * GetFieldsValues returns null, so callers must handle a null group.
 */
using System.Collections.Generic;
using System.Linq;
using LANBEREX.Fields;
using Newtonsoft.Json;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.UserRoles.RoleModuleSettings;

namespace DRADELIN.Base.Classes
{
    /// <summary>
    /// Банковские карты
    /// </summary>
    public class BankCards : JsonObject
    {
        /// <summary>
        /// Класс поля
        /// </summary>
        public const string ClassDescriptionConst = "Банковские карты";

        /// <summary>
        /// Разделитель
        /// </summary>
        private const string Delimiter = "_";

        /// <summary>
        /// ИД
        /// </summary>
        public const string ListFC = "BankCards_List";

        /// <summary>
        /// Serialized content comes from the public List property, not from this field.
        /// </summary>
        [JsonIgnore]
        private readonly List<BankCard> _list = new List<BankCard>();

        /// <summary>
        /// Состояние предупреждения объекта
        /// </summary>
        public override ObjectWarningState WarningState => ObjectWarningState.Normal;

        public List<BankCard> List
        {
            get { return _list; }
            // The setter copies the given items into the existing list rather than replacing it,
            // so a reference to List taken earlier sees the new contents. Assigning null just
            // empties the list.
            set
            {
                _list.Clear();
                if (value != null)
                {
                    _list.AddRange(value);
                }
            }
        }

        /// <summary>
        /// Очистить значения объекта
        /// </summary>
        public override void Clear()
        {
            List = new List<BankCard>();
        }

        /// <summary>
        /// Описание класса
        /// </summary>
        public override string ClassDescription
        {
            get { return ClassDescriptionConst; }
        }

        /// <summary>
        /// Краткая запись значения (если есть)
        /// </summary>
        public override string ShortValue
        {
            // Shows only the number of cards, e.g. "3" for three cards.
            get { return string.Format("{0}", List.Count); }
        }

        /// <summary>
        /// Объект пустой
        /// </summary>
        public override bool IsEmpty
        {
            get { return 0 >= List.Count; }
        }

        /// <summary>
        /// Стирание данных объекта
        /// </summary> 
        public override bool Remove(System.Data.SqlClient.SqlTransaction tran = null)
        {
            Clear();
            return true;
        }

        /// <summary>
        /// Объект заполнен и корректен
        /// </summary>
        public override bool IsValid
        {
            get { return true; }
        }

        /// <summary>
        /// Объект полностью заполнен
        /// </summary>
        public override bool IsFullyCompleted
        {
            get { return false; }
        }

        public override void SetFieldsValues(FieldGroup group)
        {
        }

        public override FieldGroup GetFieldsValues()
        {
            return null;
        }

        /// <summary>
        /// Maps each card using the same permission level. A null or empty list gives a new empty
        /// list, never null.
        /// </summary>
        public List<BankCardDto> ToDto(CommonPermitionLevels level)
        {
            var cards = new List<BankCardDto>();
            if (List != null && List.Count > 0)
            {
                cards = List.Select(x => x.ToDto(level)).ToList();
            }
            return cards;
        }

        /// <summary>
        /// Null or empty input gives an empty BankCards; otherwise each DTO goes through
        /// BankCard.FromDto, keeping the input order.
        /// </summary>
        public static BankCards FromDto(List<BankCardDto> cards)
        {
            var result = new BankCards();
            if (cards != null && cards.Count > 0)
            {
                result.List = cards.Select(x => BankCard.FromDto(x)).ToList();
            }
            return result;
        }
    }
}
