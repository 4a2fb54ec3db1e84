/*
 * Maps the value of a security field to the state of its field group. For security-result fields
 * it reads fixed texts; for security-statement-result fields it uses the dictionary LeftBorder.
 */
using LANBEREX.Fields;

using DRADELIN.Base.Dictionaries;

namespace DRADELIN.Base.Security
{
    public class Utils
    {
        /// <summary>
        /// Returns null for a null or empty value; otherwise it returns the dictionary lookup
        /// result, which may also be null.
        /// </summary>
        public static DictValue GetStatusValue(string val)
        {
            if (!string.IsNullOrEmpty(val))
            {
                return Dictionaries.Config.GetValue(Security.Config.SecurityStatementDictCode, val, false);
            }
            else
            {
                return null;
            }
        }

        public static FieldGroupStates GetFieldGroupStateBySecurityStateString(Field field)
        {
            if (field != null)
            {
                if(field.FieldType == Config.SecurityFieldType)
                {
                    // The fixed texts match SecurityAviableResultString. Empty, null or
                    // "Неизвестно" give New, and any other unlisted non-empty text gives
                    // EditSuccess.
                    switch (field.Value)
                    {
                        case "В процессе проверки":
                            return FieldGroupStates.EditValues;
                        case "Одобрено":
                            return FieldGroupStates.EditSuccess;
                        case "Отклонено":
                            return FieldGroupStates.EditFail;
                        case "Запрос дополнительных данных":
                            return FieldGroupStates.NeedAddInfo;
                        case "Неизвестно":
                            return FieldGroupStates.New;
                        case "":
                            return FieldGroupStates.New;
                        case null:
                            return FieldGroupStates.New;
                        default:
                            return FieldGroupStates.EditSuccess;
                    }
                }

                if (field.FieldType == Config.SecurityStatementFieldType)
                {
                    // LeftBorder follows InitSecurityStatementDictionary: 1 in progress, 2 cancel,
                    // 3 need info, 4 success. 0 gives New, and any other number gives EditSuccess.
                    // A value missing from the dictionary falls through to New.
                    var oldVal = GetStatusValue(field.Value);
                    if(oldVal != null)
                    {
                        switch (oldVal.LeftBorder)
                        {
                            case 0:
                                return FieldGroupStates.New;
                            case 1:
                                return FieldGroupStates.EditValues;
                            case 2:
                                return FieldGroupStates.EditFail;
                            case 3:
                                return FieldGroupStates.NeedAddInfo;
                            case 4:
                                return FieldGroupStates.EditSuccess;
                            default:
                                return FieldGroupStates.EditSuccess;
                        }
                    }
                }
            }
            // Reached for a null field, another field type, or a statement value not found in the
            // dictionary.
            return FieldGroupStates.New;
        }
    }
}
