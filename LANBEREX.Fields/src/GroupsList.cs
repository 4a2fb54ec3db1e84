/*
 * Holds an ordered list of FieldGroup steps and a list of SummaryView directives, and reads,
 * writes and navigates field values across those steps. Several readers walk steps from the
 * highest Order down and stop at the first usable value, so a later step's value wins over an
 * earlier one. GetField and GetStepsValue instead take the first match in list order.
 * GetNonEmptyValue decides what counts as usable and restores complex_ values to objects.
 * SummaryFields builds summary output lazily from SummaryInfo through the GetStepsValue directive
 * parser and caches it in _summaryFields until SetStepsCurrentState, ResetSummaryInfo or the
 * setter replaces it. Json leaves out the JsonIgnore members, and RestoreObject reads that form
 * back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace LANBEREX.Fields
{
    public class GroupsList
    {
        /// <summary>
        /// Cache behind SummaryFields; null means it is rebuilt on the next read.
        /// </summary>
        [JsonIgnore]
        protected List<Field> _summaryFields;

        /// <summary>
        /// Empties every field and resets each step to New. The summary cache is left as it is, so
        /// ResetSummaryInfo is needed before SummaryFields shows the cleared values.
        /// </summary>
        public void ClearAll()
        {
            if (null == Steps || 0 >= Steps.Count)
            {
                return;
            }

            foreach (FieldGroup step in Steps)
            {
                foreach (Field field in step.Fields)
                {
                    // Set to "" rather than null; GetNonEmptyValue and the other
                    // string.IsNullOrEmpty checks treat both as empty.
                    field.Value = "";
                }
                step.FieldGroupState = FieldGroupStates.New;
            }
        }

        /// <summary>
        /// Метод для построения полей, у которых есть источник данных и он является объектом JsonObject
        /// </summary>
        /// <param name="tran"></param>
        public void LoadFieldsData(IDbTransaction tran)
        {
            if (null == Steps || 0 >= Steps.Count)
            {
                return;
            }

            foreach (FieldGroup step in Steps)
            {
                // Only complex fields whose ComplexValue is a JsonObject get LoadData with the
                // caller's transaction; other values are skipped.
                foreach (Field field in step.Fields.Where(f => f.IsComplex))
                {
                    if (field.ComplexValue != null)
                    {
                        var jsonObject = field.ComplexValue as JsonObject;
                        if (jsonObject != null)
                            jsonObject.LoadData(tran);
                    }
                }
            }
        }

        /// <summary>
        /// Устанавливает значение поля с кодом fieldCode
        /// </summary>
        /// <param name="fieldCode">Код поля</param>
        /// <param name="fieldValue">Значение</param>
        public void SetStepValue(string fieldCode, string fieldValue)
        {
            if (null == Steps)
                return;

            // Steps are scanned in list order, and only the first field found with fieldCode is
            // set before the method returns; an unknown code changes nothing.
            foreach (FieldGroup step in Steps)
            {
                Field field = step.GetField(fieldCode);

                if (null != field)
                {
                    // A complex field's string must first restore into ComplexType, or an
                    // exception is thrown and Value stays unchanged. The restored object serves
                    // only as a check; the raw string is what gets stored.
                    if (field.IsComplex)
                    {
                        if (field.ComplexType != null)
                        {
                            if (ClonnableJsonObject.RestoreObject(fieldValue, field.ComplexType, true) == null)
                                throw new Exception("Некорректный JSON объекта. Код поля: " + fieldCode);
                        }
                        else
                        {
                            throw new Exception("Не задан тип комплексного поля. Код поля: " + fieldCode);
                        }
                    }
                    field.Value = fieldValue;
                    return;
                }
            }
        }

        /// <summary>
        /// Упорядочивает элементы по свойству Order
        /// </summary>
        public void ReorderSteps()
        {
            // OrderBy is stable, so steps with equal Order keep their list order before being
            // renumbered 0..n-1. Example: Orders 5, 2, 2 sort to 2, 2, 5 and become 0, 1, 2.
            // SetStepsCurrentState and GetPriviousStep rely on this dense numbering.
            Steps = Steps.OrderBy(x => x.Order).ToList();
            for (int i = 0; i < Steps.Count; i++)
            {
                Steps[i].Order = i;
            }
        }

        /// <summary>
        /// Returns the first usable value in list order, or null. A plain field is usable when its
        /// Value is non-empty, and that string is returned. A complex_ field counts only when its
        /// JSON restores to a JsonObject whose IsEmpty is false. Null fields and empty values are
        /// skipped.
        /// </summary>
        protected object GetNonEmptyValue(List<Field> fields)
        {
            object res = null;
            foreach (Field field in fields)
            {
                if (!string.IsNullOrEmpty(field?.Value))
                {
                    if (field.FieldType.StartsWith("complex_"))
                    {
                        // Replace drops every occurrence of complex_, not just the leading one; an
                        // unresolved type leaves res null and the loop moves on to the next field.
                        Type[] types = Reflection.GetTypesFromTypesString(field.FieldType.Replace("complex_", ""));

                        if (types != null && types.Length > 0 && null != types[0])
                        {
                            res = ClonnableJsonObject.RestoreObject(field.Value, types[0], false);
                            // Example: JSON that restores to a JsonObject with IsEmpty true, or to
                            // an object that is not a JsonObject, yields null here, and the search
                            // continues with the next field.
                            if (!((res as JsonObject)?.IsEmpty == false))
                            {
                                res = null;
                            }
                        }
                    }
                    else
                    {
                        res = field.Value;
                    }

                    if (res != null)
                    {
                        break;
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Возвращает первое не пустое значение с конца по полю с конкретным типом
        /// </summary>
        /// <param name="fieldType">Тип поля</param>
        /// <returns></returns>
        public object GetValueByFieldType(string fieldType, bool returnEmptyString = false)
        {
            object res = null;
            // Highest Order first, so the newest step holding a usable value of this type wins;
            // lower steps are not consulted once one does.
            foreach (FieldGroup step in Steps.OrderByDescending(x => x.Order))
            {
                List<Field> fields = step.GetFieldsByFieldType(fieldType);
                if (null != fields && 0 < fields.Count)
                {
                    res = GetNonEmptyValue(fields);
                }
                if (res != null)
                {
                    break;
                }
            }
            // A miss becomes "" only when asked; otherwise null is returned.
            if (res == null & returnEmptyString)
            {
                res = "";
            }

            return res;
        }

        /// <summary>
        /// Возвращает значения обычного поля с конкретным типом
        /// </summary>
        /// <param name="fieldType">Тип поля</param>
        /// <param name="fieldCode">Код поля</param>
        /// <returns></returns>
        public Tuple<string, Field, FieldGroup> GetUsualFieldDatasByType(string fieldType, string fieldCode = null)
        {
            // Returns the raw Value without restoring complex content. An empty string counts as
            // found, because only null moves the search to the next lower step. The field and
            // group come back as clones made by CloneField and CloneGroup(false), not the stored
            // instances.
            string val = null;
            Field fld = null;
            FieldGroup grp = null;
            foreach (FieldGroup step in Steps.OrderByDescending(x => x.Order))
            {
                List<Field> fields = step.GetFieldsByFieldType(fieldType);
                if (fields != null && fields.Count > 0)
                {
                    // The code filter is exact and case-sensitive, unlike GetField, which compares
                    // lowercased codes.
                    if (!string.IsNullOrEmpty(fieldCode))
                    {
                        //Ищем по коду
                        fields = fields.Where(x => x.Code == fieldCode).ToList();
                    }
                    if (fields.Count > 0)
                    {
                        val = fields.FirstOrDefault()?.Value;
                    }

                    if (val != null)
                    {
                        fld = fields.FirstOrDefault()?.CloneField();
                        grp = step.CloneGroup(false);
                        break;
                    }
                }
            }

            // A miss returns null rather than a tuple of nulls.
            if (null == val)
                return null;

            return new Tuple<string, Field, FieldGroup>(val, fld, grp);
        }
        /// <summary>
        /// Устанавливает значения обычного поля с конкретным типом
        /// </summary>
        /// <param name="fieldType">Тип поля</param>
        /// <param name="value">Значение</param>
        /// <param name="fieldCode">Код поля</param>
        public void SetUsualFieldDatasByType(string fieldType, string value, string fieldCode = null)
        {
            // There is no break here: the first matching field in every step that has one is
            // overwritten, not just the one in the newest step that the getter reads.
            foreach (FieldGroup step in Steps.OrderByDescending(x => x.Order))
            {
                List<Field> fields = step.GetFieldsByFieldType(fieldType);
                if (fields != null && fields.Count > 0)
                {
                    if (!string.IsNullOrEmpty(fieldCode))
                    {
                        //Ищем по коду
                        fields = fields.Where(x => x.Code == fieldCode).ToList();
                    }
                    if (fields.Count > 0)
                    {
                        Field field = fields.FirstOrDefault();
                        if (field != null)
                        {
                            field.Value = value;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Возвращает поля с комплексным типом
        /// </summary>
        /// <param name="type">Тип значения</param>
        /// <returns></returns>
        public List<Field> GetValuesByComplexFieldType(Type type)
        {
            // Collects every matching field from every step, highest Order first;
            // GetFieldsByComplexFieldType below returns the same list.
            List<Field> fields = new List<Field>();
            
            foreach (FieldGroup step in Steps.OrderByDescending(x => x.Order))
            {
                fields.AddRange(step.GetFieldsByComplexFieldType(type));
            }
            
            return fields;
        }
        /// <summary>
        /// Взвращает поле по его коду
        /// </summary>
        /// <param name="code">Код поля</param>
        /// <returns></returns>
        public Field GetField(string code)
        {
            Field res = null;
            foreach (FieldGroup step in Steps)
            {
                res = step.Fields?.FirstOrDefault(x => x.Code.ToLower() == code.ToLower());
                if (null != res)
                {
                    break;
                }
            }
            return res;
        }

        public List<Field> GetFieldsByComplexFieldType(Type type)
        {
            List<Field> fields = new List<Field>();
            
            foreach (FieldGroup step in Steps.OrderByDescending(x => x.Order))
            {
                fields.AddRange(step.GetFieldsByComplexFieldType(type));
            }
            
            return fields;
        }
        /// <summary>
        /// Возвращает значения полей (кроме complex_list) с конкретным типом
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public object GetValueByComplexFieldType(Type type)
        {
            // All matching fields across steps are pooled, newest step first, and GetNonEmptyValue
            // picks the first usable one. Only fields whose FieldType starts with complex_ are
            // restored to objects; the others yield their raw string.
            object res = null;
            List<Field> fields = new List<Field>();

            foreach (FieldGroup step in Steps.OrderByDescending(x => x.Order))
            {
                fields.AddRange(step.GetFieldsByComplexFieldType(type));
            }

            if (fields.Count > 0)
            {
                res = GetNonEmptyValue(fields);
            }
            
            return res;
        }
        /// <summary>
        /// Возвращает значения полей complex_list, тип которых содержит указанный
        /// </summary>
        /// <param name="fieldCode">Код поля</param>
        /// <returns></returns>
        public Tuple<T, Field, FieldGroup> GetFieldDatasByComplexType<T>(string fieldCode = null)
        {
            // Reads ComplexValue, not the raw Value string, from the first field of type T
            // (optionally with the exact code) in the newest step where it is non-null.
            object val = null;
            Field fld = null;
            FieldGroup grp = null;
            foreach (FieldGroup step in Steps.OrderByDescending(x => x.Order))
            {
                List<Field> fields = step.GetFieldsByComplexFieldType(typeof(T));
                if (fields != null && fields.Count > 0)
                {
                    if (!string.IsNullOrEmpty(fieldCode))
                    {
                        //Ищем по коду
                        fields = fields.Where(x => x.Code == fieldCode).ToList();
                    }
                    if (fields.Count > 0)
                    {
                        val = fields.FirstOrDefault()?.ComplexValue;
                    }

                    if (val != null)
                    {
                        fld = fields.FirstOrDefault()?.CloneField();
                        grp = step.CloneGroup(false);
                        break;
                    }
                }
            }

            if (null == val)
                return null;

            // The cast throws InvalidCastException if ComplexValue is not a T.
            return new Tuple<T, Field, FieldGroup>((T)val, fld, grp);
        }
        /// <summary>
        /// Устанавливает значения полей complex_list, тип которых содержит указанный
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="fieldCode">Код поля</param>
        public void SetFieldDatasByComplexType<T>(T value, string fieldCode = null) where T : JsonObject
        {
            // Writes value.Json into the first matching field of every step that has one, not only
            // the newest.
            foreach (FieldGroup step in Steps.OrderByDescending(x => x.Order))
            {
                List<Field> fields = step.GetFieldsByComplexFieldType(typeof(T));
                if (fields != null && fields.Count > 0)
                {
                    if (!string.IsNullOrEmpty(fieldCode))
                    {
                        //Ищем по коду
                        fields = fields.Where(x => x.Code == fieldCode).ToList();
                    }
                    if (fields.Count > 0)
                    {
                        Field field = fields.FirstOrDefault();
                        if (field != null)
                        {
                            field.Value = value.Json;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Возвращает первое не пустое комплексное значение указанного типа
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetValueByComplexFieldType<T>() where T : class
        {
            // Yields null when the value found is not a T, for example a raw string from a field
            // whose FieldType lacks the complex_ prefix.
            return GetValueByComplexFieldType(typeof(T)) as T;
        }

        /// <summary>
        /// Возвращает первое не пустое значение с конца по полю с конкретным кодом
        /// </summary>
        /// <param name="fieldCode">Код поля</param>
        /// <returns></returns>
        public object GetValueByFieldCode(string fieldCode, bool returnEmptyString = false)
        {
            object res = null;
            // Same search as GetValueByFieldType, but fields are picked by code through
            // GetFiledsByFieldCode.
            foreach (FieldGroup step in Steps.OrderByDescending(x => x.Order))
            {
                List<Field> fields = step.GetFiledsByFieldCode(fieldCode);
                if (null != fields && 0 < fields.Count)
                {
                    res = GetNonEmptyValue(fields);
                }
                if (res != null)
                {
                    break;
                }
            }

            if (res == null & returnEmptyString)
            {
                res = "";
            }

            return res;
        }
        /// <summary>
        /// Возвращает первое не пустое значение по полю с конкретным кодом в шаге с указанным кодом
        /// </summary>
        /// <param name="fieldCode">Код поля</param>
        /// <param name="stepCode">Код шага</param>
        /// <returns></returns>
        public object GetValueFromStepByFieldCode(string fieldCode, string stepCode, bool returnEmptyString = false)
        {
            object res = null;
            // Only the first step whose Code equals stepCode exactly is read; no other step is
            // consulted.
            FieldGroup step = Steps.FirstOrDefault(x => x.Code == stepCode);
            if (step != null)
            {
                List<Field> fields = step.GetFiledsByFieldCode(fieldCode);
                if (null != fields && 0 < fields.Count)
                {
                    res = GetNonEmptyValue(fields);
                }
            }

            if (res == null & returnEmptyString)
            {
                res = "";
            }

            return res;
        }
        /// <summary>
        /// Устанавливает состояние установки шагов анкеты при добавлении новых шагов и редактировании старых
        /// </summary>
        /// <param name="step">Добавляемый шаг</param>
        public void SetStepsCurrentState(FieldGroup step)
        {
            FieldGroup curStep;
            if (null != step)
            {
                // Steps are matched by Code. An existing step takes over the listed properties,
                // including the incoming Fields list reference itself. A step with an unknown code
                // is appended instead.
                curStep = Steps.Where(x => x.Code == step.Code).FirstOrDefault();
                if (null != curStep) //ПРоверяем - добавление нового шага или установка состояния старого
                {
                    curStep.Title = step.Title;
                    curStep.FieldGroupState = step.FieldGroupState;
                    curStep.Order = step.Order;
                    curStep.LastChangedDate = step.LastChangedDate;
                    curStep.LastUserCode = step.LastUserCode;
                    curStep.LastUserName = step.LastUserName;
                    curStep.Fields = step.Fields;
                    curStep.CustomUserRoles = step.CustomUserRoles;
                    curStep.ColorCode = step.ColorCode;
                }
                else
                {
                    // Appending with Order = Count puts the step last only while Orders are
                    // 0..n-1. Example: with Orders 0, 1, 2 the new step gets 3.
                    step.Order = Steps.Count;
                    Steps.Add(step);
                }
                // Either change can alter summary values, so the cache is dropped; a null step
                // leaves everything, cache included, untouched.
                _summaryFields = null;
            }
        }
        /// <summary>
        /// Удаляет шаг из списка
        /// </summary>
        /// <param name="step">Шаг для удаления</param>
        public void DeleteStep (FieldGroup step)
        {
            if (null != step)
            {
                // The first step with the same Code is removed. The remaining Orders keep their
                // gap until ReorderSteps renumbers them, and the summary cache is not dropped.
                FieldGroup curStep = Steps.Where(x => x.Code == step.Code).FirstOrDefault();
                if (null != curStep)
                {
                    Steps.Remove(curStep);
                }
            }
        }

        /// <summary>
        /// Call after changing field values directly so that SummaryFields is rebuilt on its next
        /// read.
        /// </summary>
        public void ResetSummaryInfo()
        {
            _summaryFields = null;
        }
        /// <summary>
        /// Поля суммарной инфы
        /// </summary>
        [JsonIgnore]
        public List<Field> SummaryFields
        {
            get
            {
                // Built once and cached; rebuilt only after ResetSummaryInfo, SetStepsCurrentState
                // or the setter sets the cache to null.
                if (null == _summaryFields)
                {
                    _summaryFields = new List<Field>();

                    if (null != SummaryInfo)
                    {
                        foreach (SummaryView info in SummaryInfo)
                        {
                            // A single directive set gives one field titled info.Title that holds
                            // the joined values. Complex values are shown as SummaryValue because
                            // returnComplexValue is true.
                            if (info.CodesList == null && info.Codes != null)
                            {
                                List<Field> foundFields = null;
                                string resVal = GetStepsValue(info.Codes, out foundFields, true);
                                Field fld = new Field(info.Title, resVal);
                                // The summary field is marked required when any source field it
                                // was built from is required.
                                if (foundFields != null && foundFields.Count(f => f.IsRequired) > 0)
                                {
                                    fld.IsRequired = true;
                                }
                                _summaryFields.Add(fld);
                            }
                            else
                            {
                                //Если нашли заполненное, то выводим, если последнее вариант и не нашли, то выводим первый вариант.
                                foreach (string[] codes in info.CodesList)
                                {
                                    List<Field> foundFields = null;
                                    string resVal = GetStepsValue(codes, out foundFields, true);
                                    Field fld = new Field(info.Title, resVal);
                                    if (foundFields != null && foundFields.Count(f => f.IsRequired) > 0)
                                    {
                                        fld.IsRequired = true;
                                    }

                                    // Example: CodesList [[a], [b]], where a resolves to "" and b
                                    // to "X", adds the b field with "X". If both are empty, the
                                    // field for the last variant is added with "".
                                    if (!string.IsNullOrEmpty(resVal) || codes == info.CodesList.Last())
                                    {
                                        _summaryFields.Add(fld);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                return _summaryFields;
            }
            // Assigning null forces a rebuild on the next read; any other list is returned as is
            // until the cache is cleared.
            set { _summaryFields = value; }
        }

        /// <summary>
        /// Получение значения полей анкеты, соответствующих диретивам
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public string GetStepsValue(string code)
        {
            // Overload that discards the field found.
            Field field;
            return GetStepsValue(code, out field);
        }

        private static object GetPropValue(object src, string propName)
        {
            // Reads a public property by name through reflection; a null source or a missing
            // property gives null.
            return src?.GetType().GetProperty(propName)?.GetValue(src, null);
        }

        /// <summary>
        /// Получение значения полей анкеты, соответствующих диретивам
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public string GetStepsValue(string code, out Field field)
        {
            // A directive is a field code, optionally followed by .Property to read from the
            // field's ComplexValue, and optionally ending in a (format) suffix where # stands for
            // a colon. Returns "" when Steps is null or no step has the code.
            string val = "";
            field = null;
            if (Steps != null)
            {
                string format = "";
                if (code.Contains("("))
                {
                    // Example: "Visit.Start(HH#mm)" gives format "HH:mm" and code "Visit.Start".
                    // The suffix is assumed to end with ), and that last character is dropped
                    // without a check.
                    format = code.Substring(code.IndexOf("(") + 1);
                    format = format.Remove(format.Length - 1);
                    format = format.Replace("#", ":");
                    code = code.Remove(code.IndexOf("("));
                }

                // Only the first two dot-separated parts are used; anything after the second is
                // ignored.
                string[] code_prop = code.Split('.');
                if (code_prop.Length > 1)
                {
                    // The first step in list order that has the field supplies it.
                    field = Steps.Select(x => x.GetField(code_prop[0])).FirstOrDefault(x=> x!=null);
                    if (field != null)
                    {
                        string pName = code_prop[1];
                        object pVal = GetPropValue(field.ComplexValue, pName);
                        if (pVal != null)
                        {
                            // JsonObject properties show ShortValue, DateTime properties use the
                            // format or else the date format of Config.JsonDateFormatSettings, and
                            // anything else uses ToString.
                            if (pVal is JsonObject)
                            {
                                val = (pVal as JsonObject).ShortValue;
                            }
                            else if (pVal is DateTime)
                            {
                                val = ((DateTime)pVal).ToString(string.IsNullOrEmpty(format) ? Config.JsonDateFormatSettings.DateFormatString : format);
                            }
                            else
                            {
                                val = pVal.ToString();
                            }
                        }
                    }
                }
                else
                {
                    // A plain code returns the field's raw Value; any format suffix is ignored
                    // here.
                    field = Steps.Select(x => x.GetField(code)).FirstOrDefault(x => x != null);
                    if (field != null)
                    {
                        val = field.Value;
                    }
                }

            }
            return val;
        }

        /// <summary>
        /// Склеивает значения из основного хранилища по директивам
        /// </summary>
        /// <param name="codes"></param>
        /// <returns></returns>
        public string GetStepsValue(string[] codes)
        {
            // Joins values without replacing complex values by their SummaryValue.
            List<Field> foundFields;
            return GetStepsValue(codes, out foundFields, false);
        }

        /// <summary>
        /// Склеивает значения из основного хранилища по директивам
        /// </summary>
        /// <param name="codes"></param>
        /// <returns></returns>
        public string GetStepsValue(string[] codes, out List<Field> findedFields, bool returnComplexValue = false)
        {
            // Each directive is resolved on its own, and every field found goes into findedFields
            // even when its value is empty. Empty values are then dropped and the rest joined with
            // ", ". Example: values "A", "", "B" give "A, B"; no codes or no values give "".
            string stepsVal = "";
            findedFields = new List<Field>();
            if (null != codes && 0 < codes.Length)
            {
                List<string> resultVals = new List<string>();
                foreach (string code in codes) //Проходим по всем возможным вариантам
                {
                    //По актуальным значениям полей
                    if (code.Contains("."))
                    {
                        // The parameter itself is cleared, so once a dotted directive is seen,
                        // complex substitution stays off for it and for every later directive in
                        // the array.
                        returnComplexValue = false; //Если сложное значение содержит всё необходимое
                    }

                    Field fld = null;
                    string val = GetStepsValue(code, out fld);

                    if (null != fld)
                    {
                        if (returnComplexValue && fld.IsComplex && fld.ComplexValue != null)
                        {
                            var jsonObject = fld.ComplexValue as JsonObject;
                            if (jsonObject != null)
                            {
                                // A complex field's value is replaced by its SummaryValue, or by
                                // "" when the JsonObject is empty.
                                val = jsonObject.IsEmpty ? "" : jsonObject.SummaryValue;
                            }
                        }

                        resultVals.Add(val);
                        findedFields.Add(fld);
                    }

                }

                resultVals = resultVals.Where(x => !string.IsNullOrEmpty(x)).ToList();
                if (resultVals.Count > 0)
                {
                    stepsVal = string.Join(", ", resultVals.ToArray());
                }
            }

            return stepsVal;
        }

        /// <summary>
        /// Возвращает информацию о предыдущем шаге
        /// </summary>
        /// <param name="currentStep">Текущий шаг</param>
        /// <returns>Информация о предыдущем шаге</returns>
        public FieldGroup GetPriviousStep(FieldGroup currentStep)
        {
            FieldGroup step = null;
            // Expects consecutive Orders: the step with exactly Order - 1 is returned, so a null
            // or first step, or a gap in numbering, gives null.
            if (null != currentStep && currentStep.Order > 0)
            {
                step = Steps.Where(x => x.Order == currentStep.Order - 1).FirstOrDefault();
            }
            return step;
        }


        /// <summary>
        /// Возвращает полную информацию о конретных анкетных шагах
        /// </summary>
        /// <param name="stepCodes"></param>
        /// <returns></returns>
        public List<FieldGroup> GetSteps(List<string> stepCodes)
        {
            List<FieldGroup> result = new List<FieldGroup>();
            if (null != Steps)
            {
                // Keeps the order of stepCodes, skips codes with no step, repeats a step for a
                // repeated code, and returns the stored instances rather than clones.
                result.AddRange(stepCodes.Select(stepCode => Steps.FirstOrDefault(s => s.Code == stepCode)).Where(step => step != null));
            }
            return result;
        }

        /// <summary>
        /// Возвращает полную информацию о конретном анкетном шаге
        /// </summary>
        /// <param name="stepCode"></param>
        /// <returns></returns>
        public FieldGroup GetStep(string stepCode)
        {
            FieldGroup step = null;
            if (null != Steps)
            {
                // First step with exactly this Code, or null.
                step = Steps.Where(x => x.Code == stepCode).FirstOrDefault();
            }
            return step;
        }

        /// <summary>
        /// The editable range is bounded by the IsSecurity steps around currentStep. A null
        /// currentStep means Steps[0]. The right bound is the first matching security step in list
        /// order, and the left bound is the nearest security step before currentStep.
        /// For example, with orders 0..5 and security steps 1 and 4, current 2 gives left
        /// limit 2 and right limit 3, so steps 2 and 3 are returned; current 4 also gives steps 2
        /// and 3. Without security steps, all steps are returned.
        /// </summary>
        public List<FieldGroup> GetStepsForEdit(FieldGroup currentStep)
        {
            // Returns clones made by CloneGroup(false), ordered as in Steps; a null or empty Steps
            // gives an empty list.
            List<FieldGroup> res = new List<FieldGroup>();
            if (null != Steps && Steps.Count > 0)
            {
                if (currentStep == null)
                {
                    // Null stands for the first step in list order, not necessarily the one with
                    // Order 0.
                    currentStep = Steps[0];
                }

                // The current step itself passes this test, so a security current step is the
                // right bound of its own range.
                var rightLimitGroup = Steps.FirstOrDefault(x => x.IsSecurity && !(x.Order < currentStep.Order));
                int rightLimit = int.MaxValue;
                if (rightLimitGroup != null)
                {
                    rightLimit = rightLimitGroup.Order - 1;
                }

                // When no security step lies before currentStep, the fallback can only be a
                // security step sharing currentStep's Order. Example: with orders 0..5 and
                // security steps 1 and 4, current 1 gives right limit 0 and left limit 2, so the
                // result is empty.
                var leftLimitGroup = Steps.Where(x => x.IsSecurity && x.Order < currentStep.Order).OrderBy(x => x.Order).LastOrDefault()
                    ?? Steps.FirstOrDefault(x => x.IsSecurity && !(x.Order > currentStep.Order));
                int leftLimit = int.MinValue;
                if (leftLimitGroup != null)
                {
                    leftLimit = leftLimitGroup.Order + 1;
                }


                // добавлять только группы между ними
                res =  Steps.Where(x => x.Order >= leftLimit && x.Order <= rightLimit)
                    .Select(x => x.CloneGroup(false)).ToList();
               
            }
            return res;
        }

        /// <summary>
        /// Текущий шаг анкеты
        /// </summary>
        [JsonIgnore]
        public FieldGroup CurrentStep
        {
            // Picks the step to continue from. First choice is the first NeedAddInfo step. Next is
            // the last EditFail step, or the first New step after it. Next come the last
            // EditValues and EditSuccess steps, as below. Last come the first EditSuccess step,
            // then Steps[0]. "First" and "last" follow list order, while "after" means a higher
            // Order. Returns null when there are no steps.
            get
            {
                // Example: states EditSuccess, EditSuccess, New with Orders 0, 1, 2 have no
                // NeedAddInfo, EditFail or EditValues step. The last EditSuccess (Order 1) is
                // taken and then moved on to the New step at Order 2.
                FieldGroup res = null;
                if (null != Steps && 0 < Steps.Count)
                {
                    //Ищем первый незаполненный
                    var step = Steps.Where(s => s.FieldGroupState == FieldGroupStates.NeedAddInfo).FirstOrDefault();
                    if (null == step)
                    {
                        //Ищем последний отредактированный некорректно
                        step = Steps.Where(s => s.FieldGroupState == FieldGroupStates.EditFail).LastOrDefault();
                        if (null != step)
                        {
                            // The jump past a failed step happens only when some later step is not
                            // New; with no New step after it, the failed step itself is kept.
                            if (Steps.Where(x => x.Order > step.Order && x.FieldGroupState != FieldGroupStates.New).Count() > 0)
                            {
                                //Попробуем найти новый шаг после элемента, котоырй является ошибочным и за которым есть редактированные
                                step = Steps.Where(x => x.Order > step.Order && x.FieldGroupState == FieldGroupStates.New).FirstOrDefault() ?? step;
                            }
                        }
                        else
                        {
                            step = Steps.Where(x => x.FieldGroupState == FieldGroupStates.EditValues).LastOrDefault();
                            if (null != step)
                            {
                                // If later non-New steps exist, the search switches to the last
                                // EditSuccess step, then to the first New step after it. With no
                                // EditSuccess step, step becomes null and the fallback below
                                // applies. Otherwise the last EditValues step is kept.
                                if (Steps.Where(x => x.Order > step.Order && x.FieldGroupState != FieldGroupStates.New).Count() > 0)
                                {
                                    step = Steps.Where(x => x.FieldGroupState == FieldGroupStates.EditSuccess).LastOrDefault();
                                    if (null != step && Steps.Where(x => x.Order > step.Order && x.FieldGroupState == FieldGroupStates.New).Count() > 0) 
                                    {
                                        //Попробуем найти новый шаг после элемента, котоырй не является ошибочным, но за которым есть редактированные
                                        step = Steps.Where(x => x.Order > step.Order && x.FieldGroupState == FieldGroupStates.New).FirstOrDefault();
                                    }
                                }
                            }
                            else
                            {
                                step = Steps.Where(x => x.FieldGroupState == FieldGroupStates.EditSuccess).LastOrDefault();
                                if (null != step && Steps.Where(x => x.Order > step.Order && x.FieldGroupState == FieldGroupStates.New).Count() > 0)
                                {
                                    //Попробуем найти новый шаг после элемента, котоырй не является ошибочным, но за которым есть редактированные
                                    step = Steps.Where(x => x.Order > step.Order && x.FieldGroupState == FieldGroupStates.New).FirstOrDefault();
                                }
                            }

                        }
                    }

                    // Reached when every rule above found nothing.
                    if (null == step)
                    {
                        //Первый удачно отредактированный
                        step = Steps.Where(x => x.FieldGroupState == FieldGroupStates.EditSuccess).FirstOrDefault();

                        if (null == step)
                        {
                            //Первый шаг
                            step = Steps[0];
                        }
                    }
                    res = step;
                }
                return res;
            }
        }

        public GroupsList CloneInfo()
        {
            // Steps and SummaryInfo are rebuilt from CloneGroup(false) and SummaryView.CloneInfo
            // results, and null lists become empty. The summary cache is not carried over, so the
            // copy rebuilds it on first read.
            GroupsList newGroupsList = new GroupsList();

            newGroupsList.Steps = new List<FieldGroup>();
            if (null != Steps)
            {
                foreach (var st in Steps)
                {
                    newGroupsList.Steps.Add(st.CloneGroup(false));
                }
            }

            newGroupsList.SummaryInfo = new List<SummaryView>();
            if (null != SummaryInfo)
            {
                foreach (var si in SummaryInfo)
                {
                    newGroupsList.SummaryInfo.Add(si.CloneInfo());
                }
            }

            return newGroupsList;
        }

        [JsonIgnore]
        public string Json
        {
            get
            {
                // Uses the shared date settings from Config; members marked JsonIgnore are left
                // out.
                var jsonString = JsonConvert.SerializeObject(this, Config.JsonDateFormatSettings);

                return jsonString;
            }
        }

        public static GroupsList RestoreObject(string json)
        {
            // Returns null when the JSON cannot be restored or does not yield a GroupsList.
            object obj = ClonnableJsonObject.RestoreObject(json, typeof (GroupsList), false);
            if (null != obj && obj is GroupsList)
            {
                return obj as GroupsList;
            }
            return null;
        }

        /// <summary>
        /// Several methods enumerate this without a null check, so it must stay non-null.
        /// GetPriviousStep and SetStepsCurrentState expect Orders 0..n-1, as ReorderSteps leaves
        /// them.
        /// </summary>
        public List<FieldGroup> Steps = new List<FieldGroup>();

        /// <summary>
        /// Directives read by SummaryFields; each entry is used through either Codes or CodesList.
        /// </summary>
        public List<SummaryView> SummaryInfo = new List<SummaryView>();

        [JsonIgnore]
        public List<string> ChangedControlValues { get; private set; }
    }
}
