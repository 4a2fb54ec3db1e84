/*
 * Holds one field prepared for display and builds composite fields whose value is a nested field
 * description. CreateComplexField wraps any value in a field of type ComplexObject and stores a
 * BaseFieldDTO as its Value. When T is a JsonObject type, a missing title is taken from the class
 * description, ignored attributes are marked for serialization and the object's sub-fields are
 * listed.
 */
using LANBEREX.Fields;
using System.Linq;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Controls;

namespace DRADELIN.Base.Modules.DtoFactory.Classes
{
    public class FieldViewDto
    {
        public object Value { get; set; }
        public string Title { get; set; } = "";
        public string Code { get; set; } = "";
        public ViewFieldTypes FieldType { get; set; }
        public string CustomColor { get; set; } = "";
        public DataValueTypes SystemColor { get; set; } = DataValueTypes.Unknown;
        public string Detailing { get; set; } = "";
        public Command.FieldViewCommand Command { get; set; }
        /// <summary>
        /// Defaults to 1 unless a caller sets a wider span.
        /// </summary>
        public int ColSpan { get; set; } = 1;

        /// <summary>
        /// Создает составное поле
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="code"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        public static FieldViewDto CreateComplexField<T>(T value, string code, string title = "")
        {
            var ret = new FieldViewDto()
            {
                Code = code,
                Title = title,
                FieldType = ViewFieldTypes.ComplexObject
            };

            // value.GetType() reads the runtime type, so value must not be null. For a subclass
            // passed as its base type, this records the subclass.
            var fld = new BaseFieldDTO()
            {
                Code = code,
                Title = title,
                ComplexType = value.GetType()
            };

            // The check is on the static type T, not the runtime value, so a JsonObject passed as
            // object takes the else branch and gets no sub-fields.
            if (typeof(JsonObject).IsAssignableFrom(typeof(T)))
            {
                var jsonObj = value as JsonObject;
                if (string.IsNullOrEmpty(title))
                {
                    ret.Title = jsonObj.ClassDescription;
                    fld.Title = jsonObj.ClassDescription;
                }
                // The flag is set on the caller's own instance, not on a copy, so it stays set
                // after this method returns.
                jsonObj.NeedSerializeIgnoredAttributes = true;
                fld.ComplexValue = jsonObj;

                //Добавляем список подполей
                var fieldsValues = jsonObj.GetFieldsValues();

                // SubFields stays null when GetFieldsValues returns null or its Fields list is
                // null.
                if (fieldsValues != null)
                {
                    fld.SubFields = fieldsValues.Fields?.Select(x => x.ToDto()).ToList();
                }
            }
            else
            {
                fld.ComplexValue = value;
            }

            ret.Value = fld;

            return ret;
        }
    }
}
