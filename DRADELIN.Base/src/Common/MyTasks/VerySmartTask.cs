/*
 * Maps a task type to table columns by reflection: each public property marked with
 * TaskPropertyAttribute is read from a reader column of the same name, written into insert and
 * update field dictionaries, and copied by Clone and SetValuesFrom. Each such property can have a
 * boolean change flag whose member name the attribute supplies. Loading clears that flag, an
 * update sends only flagged properties, and Reset clears every flag. DefaultValue stands in for
 * nulls, and a DateTime property whose DefaultValue is true uses DateTime2.MinSystemDate instead.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using OBBELOR.Libs;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Reflection;

namespace DRADELIN.Base.Common.MyTasks
{
    [System.Serializable]
    public class VerySmartTask<TId> : MyTask<TId>, ICloneable, IBaseObject<TId>
    {
        /// <summary>
        /// The column must be named like the property, because SqlDataReader.GetOrdinal throws
        /// IndexOutOfRangeException for a missing name.
        /// </summary>
        protected virtual void LoadProperty(PropertyInfo property, SqlDataReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            if (null == property)
            {
                throw new ArgumentNullException(nameof(property));
            }

            if (!property.CanWrite)
            {
                throw new ArgumentException();
            }

            var attr = property.GetCustomAttribute<TaskPropertyAttribute>();
            object def = attr?.DefaultValue;
            if (property.PropertyType == typeof(DateTime))
            {
                if (true == def as bool?)
                {
                    def = DateTime2.MinSystemDate;
                }
            }

            var rChangedName = attr?.IsChangedName ?? "";
            // v starts as the default from ReflectionUtils.GetDefault for the type and attribute
            // default, so a DBNull column leaves that default; a non-null column value is
            // converted to the property type instead.
            object v = ReflectionUtils.GetDefault(property.PropertyType, def);
            if (!reader.IsDBNull(reader.GetOrdinal(property.Name)))
            {
                v = ReflectionUtils.GetValueOfType(reader[property.Name], property.PropertyType);
            }
            else
            {
                property.SetValue(this, null);
            }

            property.SetValue(this, v);

            // The flag named by IsChangedName is cleared after the value is set, so a freshly
            // loaded object reports no pending changes.
            ExceptionsEater.CallDefault(() => { ReflectionUtils.SetPrivateFieldOrProperty<bool>(this, rChangedName, false); });
        }

        /// <summary>
        /// Adds one property to a field dictionary keyed by property name, replacing a null value
        /// with the same default LoadProperty uses. Dictionary.Add throws if the base already put a
        /// field with that name in dict.
        /// </summary>
        protected virtual void AddProperty(PropertyInfo property, Dictionary<string, object> dict, bool ignoreChanged)
        {
            if (dict == null)
            {
                throw new ArgumentNullException(nameof(dict));
            }

            if (null == property)
            {
                throw new ArgumentNullException(nameof(property));
            }

            if (!property.CanRead)
            {
                throw new ArgumentException();
            }

            var attr = property.GetCustomAttribute<TaskPropertyAttribute>();
            object def = attr?.DefaultValue;
            if (property.PropertyType == typeof(DateTime))
            {
                if (true == def as bool?)
                {
                    def = DateTime2.MinSystemDate;
                }
            }

            var rChangedName = attr?.IsChangedName ?? "";

            object v = property.GetValue(this) ?? ReflectionUtils.GetDefault(property.PropertyType, def);

            // The flag is read through ExceptionsEater.CallDefault with true as the fallback
            // argument; the property is added when the flag is true or ignoreChanged is set.
            var isChanged = ExceptionsEater.CallDefault(() => { return ReflectionUtils.GetPrivateFieldOrProperty<bool>(this, rChangedName); }, true);

            if (isChanged || ignoreChanged)
            {
                dict.Add(property.Name, v);
            }
        }

        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);

            foreach (var property in GetType().GetProperties().Where(p => p.IsDefined(typeof(TaskPropertyAttribute), false)))
            {
                LoadProperty(property, reader);
            }
        }

        protected override Dictionary<string, object> GetAddAdditionalFields()
        {
            // Insert sends every attributed property regardless of its flag; the base dictionary,
            // or a new one when the base returns null, is extended in place.
            var dict = base.GetAddAdditionalFields() ?? new Dictionary<string, object>();
            foreach (var property in GetType().GetProperties().Where(p => p.IsDefined(typeof(TaskPropertyAttribute), false)))
            {
                AddProperty(property, dict, true);
            }

            return dict;
        }

        protected override Dictionary<string, object> GetUpdateAdditionalFields()
        {
            // Update sends only properties whose flag is set, so right after Reset an update
            // carries just the base fields.
            var dict = base.GetUpdateAdditionalFields() ?? new Dictionary<string, object>();
            foreach (var property in GetType().GetProperties().Where(p => p.IsDefined(typeof(TaskPropertyAttribute), false)))
            {
                AddProperty(property, dict, false);
            }

            return dict;
        }

        /// <summary>
        /// Needs a public parameterless constructor on the runtime type. Values are assigned as
        /// references, so reference-type values are shared with the original. The clone's flags are
        /// cleared, and its Id and loaded state are copied through IdField and LoadedField.
        /// </summary>
        public object Clone()
        {
            var item = (VerySmartTask<TId>)Activator.CreateInstance(GetType());
            foreach (var property in GetType().GetProperties().Where(p => p.IsDefined(typeof(TaskPropertyAttribute), false)))
            {
                if (property.CanRead && property.CanWrite)
                {
                    property.SetValue(item, property.GetValue(this));
                    var rChangedName = property.GetCustomAttribute<TaskPropertyAttribute>()?.IsChangedName ?? "";
                    var changedProperty = GetType().GetProperty(rChangedName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (true == changedProperty?.CanWrite)
                    {
                        changedProperty.SetValue(item, false);
                    }
                }
            }

            item.IdField = Id;
            item.LoadedField = Loaded;

            return item;
        }

        /// <summary>
        /// The base yields no groups, so SetAllValuesFrom passes an empty array and copies every
        /// group.
        /// </summary>
        public virtual IEnumerable<string> AllPropertyGroups()
        {
            yield break;
        }

        public bool SetAllValuesFrom(VerySmartTask<TId> copy, bool onlyChanged, bool forceSetDefaults, bool reset)
        {
            return SetValuesFrom(copy, onlyChanged, forceSetDefaults, reset, AllPropertyGroups()?.ToArray() ?? new string[0]);
        }

        /// <summary>
        /// Matches properties by name and returns true when at least one was assigned; a null copy
        /// returns false with nothing changed.
        /// </summary>
        public bool SetValuesFrom(VerySmartTask<TId> copy, bool onlyChanged, bool forceSetDefaults, bool reset, params string[] groups)
        {
            if (copy == null)
            {
                return false;
            }

            var changed = false;
            foreach (var prop in GetType().GetProperties().Where(p => p.IsDefined(typeof(TaskPropertyAttribute), false)))
            {
                if (prop.CanWrite)
                {
                    var copyProp = copy.GetType().GetProperty(prop.Name);
                    if (true == copyProp?.CanRead)
                    {
                        var attr = copyProp.GetCustomAttribute<TaskPropertyAttribute>();
                        if (attr != null)
                        {
                            var changedProp = copy.GetType().GetProperty(attr?.IsChangedName ?? "", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                            var group = attr.PropertyGroup;
                            object def = attr.DefaultValue;
                            if (copyProp.PropertyType == typeof(DateTime))
                            {
                                if (true == def as bool?)
                                {
                                    def = DateTime2.MinSystemDate;
                                }
                            }

                            // Skipped unless the copy has a readable flag member for this property
                            // and that flag is true.
                            if (onlyChanged)
                            {
                                if (true != changedProp?.CanRead || false == (bool)changedProp.GetValue(copy))
                                {
                                    continue;
                                }
                            }

                            // With groups {"A"}, a property in group "B" or with no group is
                            // skipped.
                            if (0 != (groups?.Length ?? 0))
                            {
                                if (true != groups?.Contains(group))
                                {
                                    continue;
                                }
                            }

                            var val = copyProp.GetValue(copy);
                            // && binds tighter than ||, so without forceSetDefaults only non-null
                            // values that differ from the default are copied: with DefaultValue 0,
                            // a copy value of 0 is skipped and 5 is assigned.
                            if (forceSetDefaults || val != null && !Equals(val, def))
                            {
                                prop.SetValue(this, val);
                                if (reset)
                                {
                                    // The flag member found on the copy's type is set on this
                                    // object, which clears the flag for the property just
                                    // assigned.
                                    if (true == changedProp?.CanWrite)
                                    {
                                        changedProp.SetValue(this, false);
                                    }
                                }

                                changed = true;
                            }
                        }
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// DefaultMyVerySmartTaskItemsFactory calls this after add, modify or delete, so later
        /// updates send only newer changes.
        /// </summary>
        public void Reset()
        {
            foreach (var property in GetType().GetProperties().Where(p => p.IsDefined(typeof(TaskPropertyAttribute), false)))
            {
                var rChangedName = property.GetCustomAttribute<TaskPropertyAttribute>()?.IsChangedName ?? "";
                var changedProperty = GetType().GetProperty(rChangedName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (true == changedProperty?.CanWrite)
                {
                    changedProperty.SetValue(this, false);
                }
            }
        }

        /// <summary>
        /// BaseObjectId is fixed to Id, while the other IBaseObject members are virtual and return
        /// neutral values.
        /// </summary>
        public TId BaseObjectId => Id;

        public virtual BaseObjectTypes BaseObjectType => BaseObjectTypes.None;

        public virtual string BaseObjectName => "";

        public virtual System.DateTime BaseObjectDate => DateTime2.MinSystemDate;
    }
}
