/*
 * Holds a named group of fields along with its workflow state, last-editor details and role list.
 * It answers questions about the whole set: whether it is ready for the next step, whether
 * anything changed, whether it is empty, and which Russian status label applies. Structure edits
 * go through GetField, UpdateField, DeleteField and ReorderFields, which find fields by code
 * ignoring case, and UpdateField also falls back to title. CloneGroup copies every field with
 * Field.CloneField. ToDto and FromDto convert to and from FieldGroupDTO, and ToDto captures the
 * computed flags as plain values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace LANBEREX.Fields
{
	/// <summary>
	/// Json.NET serializes the group as a whole (see Json); the [JsonIgnore] members are computed
	/// views and are not written.
	/// </summary>
	public class FieldGroup
    {
        #region Обычные поля в группе

        public string Title = "";
        public string Code = "";
        public int Order = 0;
        public string ColorCode = "";
        /// <summary>
        /// Switches FieldGroupsStateTitle to the approval wording for New, EditSuccess and
        /// EditFail.
        /// </summary>
        public bool IsSecurity = false;
        public bool CNAF = false;

        /// <summary>
        /// Kept private under the JSON name CustomUserRoles so the list round-trips while the
        /// public property of that name is ignored; it has no initializer, so it stays null when
        /// the JSON lacks it, which the getter hides.
        /// </summary>
        [JsonProperty("CustomUserRoles")]
        private List<string> _customUserRoles;

        /// <summary>
        /// Without an assignment this is the first enum member, NeedAddInfo; CloneGroup(true) sets
        /// New instead.
        /// </summary>
        public FieldGroupStates FieldGroupState;

        public string LastUserCode = "";
        public string LastUserName = "";
        /// <summary>
        /// Keeps this fixed initial value until assigned, and is written in Config's date format
        /// when serialized.
        /// </summary>
        public DateTime LastChangedDate = new DateTime(1900, 1, 1);

        /// <summary>
        /// Starts as an empty list but can become null through deserializing an explicit null or
        /// cloning a group whose list is null, so most members check for null.
        /// </summary>
        public List<Field> Fields = new List<Field>();

        #endregion

        #region Служебные свойства

        /// <summary>
        /// Gets the json presentation of the object.
        /// </summary>
        /// <value>
        /// The json presentation of the object.
        /// </value>
        [JsonIgnore]
        public string Json {
            // Serializes the group with its fields and private role list; IsReadyToNextStep has no
            // [JsonIgnore], so it is evaluated and written too, which touches each checked field's
            // ComplexValue.
            get { return Newtonsoft.Json.JsonConvert.SerializeObject(this, Config.JsonDateFormatSettings); }
        }

        #endregion


        /// <summary>
        /// Gets a value indicating whether all (not all need fields) values are ready.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is ready to next step; otherwise, <c>false</c>.
        /// </value>
        public bool IsReadyToNextStep
        {
            get
            {
                bool IsReady = true;
                // Only fields flagged IsNextProcess are checked; a null list or no flagged fields
                // yields true.
                foreach (Field field in Fields?.Where(x => x.IsNextProcess) ?? new List<Field>())
                {
                    if (!field.IsComplex)
                    {
                        // A plain field passes only with a non-empty Value; a single empty one
                        // stops the loop with false.
                        if (string.IsNullOrEmpty(field.Value))
                        {
                            IsReady = false;
                            break;
                        }
                    }
                    else
                    {
                        // Null when no type resolves from FieldType or deserialization fails; an
                        // empty Value still gives an object restored from {}, so readiness then
                        // rests on IsValid.
                        object complexValueObj = field.ComplexValue;
                        if (complexValueObj == null)
                        {
                            IsReady = false;
                            break;
                        }
                        // A non-null object that does not derive from JsonObject passes without
                        // further checks.
                        if (complexValueObj is JsonObject)
                        {
                            JsonObject complexJsonObject = (complexValueObj as JsonObject);
                            if (!complexJsonObject.IsValid )
                            {
                                IsReady = false;
                                break;
                            }
                        }
                    }
                }
                return IsReady;
            }
        }

        /// <summary>
        /// Gets or sets the custom user roles.
        /// </summary>
        /// <value>
        /// The custom user roles.
        /// </value>
        [JsonIgnore]
        public IEnumerable<string> CustomUserRoles
        {
            get
            {
                // Never returns null; a missing list reads as empty.
                return _customUserRoles ?? new List<string>();
            }
            set
            {
                // The setter reuses the private list and clears it first, so an assignment
                // replaces the roles rather than appending, and null leaves an empty list.
                _customUserRoles = _customUserRoles ?? new List<string>();
                _customUserRoles.Clear();
                if (value != null)
                {
                    _customUserRoles.AddRange(value);
                }
            }
        }


        /// <summary>
        /// Resets the changed flag.
        /// </summary>
        public void ResetChangedFlag()
        {
            if (Fields != null)
            {
                foreach (Field field in Fields)
                {
                    // Makes each field's current Value, and complex object, its new baseline, so
                    // the group's IsChanged becomes false.
                    field.ResetChangedFlags();
                }
            }
        }


        /// <summary>
        /// Gets the fields by complex filed type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>List of fileds</returns>
        public List<Field> GetFieldsByComplexFieldType(Type type)
        {
            List<Field> rtrn = new List<Field>();
            if (Fields != null)
            {
                // Highest Order first; only complex_ fields are considered.
                foreach (Field f in Fields.OrderByDescending(x => x.Order).Where(x => x.FieldType.StartsWith("complex_")))
                {
                    // For example, "complex_MyLib|Models.Card" yields the type string
                    // "MyLib|Models.Card", which resolves as Type.GetType("MyLib.Models.Card,
                    // MyLib"); only the first type in a comma list is compared, by FullName.
                    Type[] types = Reflection.GetTypesFromTypesString(f.FieldType.Replace("complex_", ""));
                    if (types != null && types[0] != null && types[0].FullName == type.FullName)
                    {
                        rtrn.Add(f);
                    }
                }
            }
            return rtrn;
        }


        public List<Field> GetFieldsByFieldType(string fieldType)
        {
            List<Field> rtrn = new List<Field>();
            if (Fields != null)
            {
                // Exact, case-sensitive match on FieldType, highest Order first.
                rtrn = Fields.Where(x => x.FieldType == fieldType).OrderByDescending(x => x.Order).ToList();
            }
            return rtrn;
        }
        public List<Field> GetFiledsByFieldCode(string fieldCode)
        {
            List<Field> rtrn = new List<Field>();
            if (Fields != null)
            {
                // Exact, case-sensitive match on Code, unlike GetField, which ignores case;
                // highest Order first.
                rtrn = Fields.OrderByDescending(x => x.Order).Where(x => x.Code == fieldCode).ToList();
            }
            return rtrn;
        }

        /// <summary>
        /// Gets a value indicating whether something is changed in group.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is changed; otherwise, <c>false</c>.
        /// </value>
        [JsonIgnore]
        public bool IsChanged
        {
            get {
                if (Fields != null)
                {
                    // True once any field's Value differs from the baseline set by its last
                    // ResetChangedFlags; a null list counts as unchanged.
                    if (Fields.Count(x => x.IsChanged) <= 0)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }


        /// <summary>
        /// Gets a value indicating whether this instance is empty (no field contains data).
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </value>
        [JsonIgnore]
        public bool IsEmpty
        {
            get
            {
                var rtrn = true;
                if (Fields != null)
                {
                    // Not empty when at least one field has a Value; with 3 fields of which 2 are
                    // empty, 3 > 2 gives false. A null or empty list counts as empty.
                    if (Fields.Count > Fields.Count(x => string.IsNullOrEmpty(x.Value)))
                    {
                        rtrn = false;
                    }
                }
                return rtrn;
            }
        }


        /// <summary>
        /// Gets the field groups data state title.
        /// </summary>
        /// <value>
        /// The field groups data state title.
        /// </value>
        [JsonIgnore]
        public string FieldGroupsStateTitle
        {
            get
            {
                var rtrn = "";
                // NeedAddInfo and EditValues ignore IsSecurity; a value outside the five members
                // leaves an empty string.
                switch (FieldGroupState)
                {
                    case FieldGroupStates.New:
                        if (IsSecurity)
                        {
                            rtrn = "проверка не проводилась";
                        }
                        else
                        {
                            rtrn = "данные не заполнялись";
                        }
                        break;
                    case FieldGroupStates.EditSuccess:
                        if (IsSecurity)
                        {
                            rtrn = "утверждено";
                        }
                        else
                        {
                            rtrn = "завершено успешно";
                        }
                        break;
                    case FieldGroupStates.EditFail:
                        if (IsSecurity)
                        {
                            rtrn = "отклонено";
                        }
                        else
                        {
                            rtrn = "не успешно";
                        }
                        break;
                    case FieldGroupStates.EditValues:
                        rtrn = "в процессе заполнения";
                        break;
                    case FieldGroupStates.NeedAddInfo:
                        rtrn = "запрос данных";
                        break;
                }
                return rtrn;
            }
        }


        #region GetField, UpdateField, DeleteField, ReorderFields

        /// <summary>
        /// Gets the field by code.
        /// </summary>
        /// <param name="code">The fields unique code in structure.</param>
        /// <returns>Finded field or null</returns>
        public Field GetField(string code)
        {
            // Compares lower-cased codes, so "ABC" and "abc" match; the first match in list order
            // wins, and a null list yields null.
            return Fields?.FirstOrDefault(x => x.Code.ToLower() == code.ToLower());
        }
        /// <summary>
        /// Updates the field in structure if it exists (without values).
        /// </summary>
        /// <param name="field">The field.</param>
        public void UpdateField(Field field)
        {
            if (field != null)
            {
                var storedField = GetField(field.Code);
                if (storedField == null && Fields != null)
                {
                    // When no code matches, an exact Title match is used, which lets an update
                    // change a stored field's code.
                    storedField = Fields.Where(x => x.Title == field.Title).FirstOrDefault();
                }
                if (storedField != null)
                {
                    // Copies structure only: the stored field keeps its Value, Validator, Up, LFOV
                    // and change baseline.
                    storedField.Title = field.Title;
                    storedField.Code = field.Code;
                    storedField.Lng = field.Lng;
                    storedField.FieldType = field.FieldType;
                    storedField.AviableValues = field.AviableValues;
                    storedField.DefaultValue = field.DefaultValue;
                    storedField.DamagesValue = field.DamagesValue;
                    storedField.IsRequired = field.IsRequired;
                    storedField.IsControl = field.IsControl;
                    storedField.IsNextProcess = field.IsNextProcess;
                    storedField.Disabled = field.Disabled;
                    storedField.IsFill = field.IsFill;
                    storedField.Order = field.Order;
                    storedField.Size = field.Size;
                }
                else
                {
                    if (Fields == null)
                    {
                        Fields = new List<Field>();
                    }
                    // The caller's field is cloned rather than stored, and appended last; with 4
                    // existing fields the new one gets Order 4, whatever Order it carried.
                    Field newField = field.CloneField();
                    newField.Order = Fields.Count;
                    Fields.Add(newField);
                }
            }
        }
        /// <summary>
        /// Deletes the field in structure.
        /// </summary>
        /// <param name="field">The field.</param>
        public void DeleteField(Field field)
        {
            // Finds the field by code, ignoring case, and removes only the first match; a field
            // that is not found is ignored.
            var storedField = GetField(field.Code);
            if (storedField != null)
            {
                Fields.Remove(storedField);
            }
        }

        /// <summary>
        /// Reorders the fields.
        /// </summary>
        public void ReorderFields()
        {
            if (Fields != null)
            {
                // OrderBy is stable, so fields with equal Order keep their list order; a new list
                // is assigned, then Orders are renumbered from zero, so Orders 5, 2, 7 become 1,
                // 0, 2.
                Fields = Fields.OrderBy(x => x.Order).ToList();
                for (int i = 0; i < Fields.Count; i++)
                {
                    Fields[i].Order = i;
                }
            }
        }

        #endregion


        /// <summary>
        /// Clones the group.
        /// </summary>
        /// <param name="cloneWithotState">if set to <c>true</c> [clone withot state].</param>
        /// <returns>cloned object</returns>
        public FieldGroup CloneGroup(bool cloneWithotState = false)
        {
            FieldGroup f = new FieldGroup();
            // Only the state is reset; last-user data and the change date are still copied.
            if (cloneWithotState)
            {
                f.FieldGroupState = FieldGroupStates.New;
            }
            else
            {
                f.FieldGroupState = FieldGroupState;
            }
            f.Title = Title;
            f.Code = Code;
            f.Order = Order;
            f.ColorCode = ColorCode;
            f.LastUserName = LastUserName;
            f.LastUserCode = LastUserCode;
            f.LastChangedDate = LastChangedDate;
            f.IsSecurity = IsSecurity;
            f.CNAF = CNAF;
            // The setter copies the elements into the clone's own list, so the two groups do not
            // share roles.
            f.CustomUserRoles = CustomUserRoles;
            if (Fields != null)
            {
                foreach (Field field in Fields)
                {
                    // CloneField keeps each field's change baseline, so IsChanged answers carry
                    // over to the clone.
                    f.Fields.Add(field.CloneField());
                }
            }
            else
            {
                // A null list stays null instead of the empty default.
                f.Fields = null;
            }
            return f;
        }

        public FieldGroupDTO ToDto()
        {
            // Computed flags are evaluated now and stored as values, so the DTO does not follow
            // later changes. CustomUserRoles passes the group's live list or a fresh empty one,
            // and a null Fields stays null.
            var newGroupDto = new FieldGroupDTO()
            {
                Title = Title,
                Code = Code,
                Order = Order,
                ColorCode = ColorCode,
                IsSecurity = IsSecurity,
                CNAF = CNAF,
                LastUserCode = LastUserCode,
                LastUserName = LastUserName,
                LastChangedDate = LastChangedDate,
                IsReadyToNextStep = IsReadyToNextStep,
                CustomUserRoles = CustomUserRoles,
                IsChanged = IsChanged,
                IsEmpty = IsEmpty,
                Fields = Fields?.Select(x => x.ToDto()).ToList()
            };
            newGroupDto.FieldGroupState = FieldGroupState;
            // The label is captured from the state and IsSecurity at this moment.
            newGroupDto.FieldGroupsStateTitle = FieldGroupsStateTitle;
            return newGroupDto;
        }

        /// <summary>
        /// A null Fields list throws.
        /// </summary>
        public static FieldGroup FromDto(FieldGroupDTO groupDto)
        {
            // Computed DTO members are not read back. Field.FromDto builds each field with an
            // empty baseline before setting its Value, so any field with a value reports IsChanged
            // until ResetChangedFlag is called.
            FieldGroup group = new FieldGroup()
            {
                Title = groupDto.Title,
                Code = groupDto.Code,
                Order = groupDto.Order,
                ColorCode = groupDto.ColorCode,
                IsSecurity = groupDto.IsSecurity,
                CNAF = groupDto.CNAF,
                FieldGroupState = groupDto.FieldGroupState,
                LastUserCode = groupDto.LastUserCode,
                LastUserName = groupDto.LastUserName,
                LastChangedDate = groupDto.LastChangedDate,
                CustomUserRoles = groupDto.CustomUserRoles,
                Fields = groupDto.Fields.Select(x => Field.FromDto(x)).ToList()
            };
            return group;
        }
    }
    /// <summary>
    /// Flat transfer copy of a group; its computed members hold values captured by
    /// FieldGroup.ToDto.
    /// </summary>
    public class FieldGroupDTO
    {
        public string Title = "";
        public string Code = "";
        public int Order = 0;
        public string ColorCode = "";
        public bool IsSecurity = false;
        public bool CNAF = false;
        public FieldGroupStates FieldGroupState;
        public bool IsReadyToNextStep { get; set; }
        /// <summary>
        /// FieldGroup.ToDto fills this with the group's own list instance, not a copy.
        /// </summary>
        public IEnumerable<string> CustomUserRoles { get; set; }
        public bool IsChanged { get; set; }
        public bool IsEmpty { get; set; }
        public string FieldGroupsStateTitle { get; set; } = "";

        public string LastUserCode = "";
        public string LastUserName = "";
        public DateTime LastChangedDate = new DateTime(1900, 1, 1);

        public List<FieldDTO> Fields = new List<FieldDTO>();
    }
}
