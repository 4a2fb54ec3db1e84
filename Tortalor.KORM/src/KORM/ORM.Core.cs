using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Tortalor.KORM.Exceptions;
using System.Reflection;
using System.Reflection.Emit;

namespace Tortalor.KORM
{
    public static partial class ORM
    {
        public static partial class Core
        {
            #region Class Variables

            /// <summary>
            /// Iternal mapping cache container by class attributes
            /// </summary>
            private static Dictionary<Type, Dictionary<string, PropertyInfo>>
                _attributeMappingCache = new Dictionary<Type, Dictionary<string, PropertyInfo>>();
            
            /// <summary>
            /// Iternal class cache container, for dynamic mapping by class attributes
            /// </summary>
            private static List<Type>
                _dynamicClassCache = new List<Type>();
            
            /// <summary>
            /// Iniernal mapping cache container by sets
            /// </summary>
            private static Dictionary<string, Dictionary<string, PropertyInfo>>
                _setMappingCache = new Dictionary<string, Dictionary<string, PropertyInfo>>();

            /// <summary>
            /// Default connection string for class Core
            /// </summary>
            private static string
                _connectionString = "";

            #endregion

            #region Delegates


            /// <value>
            /// Get values of object (Object code implementation)
            /// </value>
            private delegate void GetProperties(object obj, object[] inArray);

            /// <value>
            /// Set values of object (Object code implementation)
            /// </value>
            private delegate void SetProperties(object obj, object[] array);

            #endregion

            #region Methods

            #region Mapping Methods

            /// <summary>
            /// Clear all caches for attributes mapping
            /// </summary>
            public static void ClearAttributeMappingCache()
            {
                // Locks on the cache dictionary itself, the same monitor GetMappingByAttributes
                // holds, so a clear cannot interleave with a mapping being built and added.
                lock (_attributeMappingCache)
                {
                    _attributeMappingCache.Clear();
                }
            }

            /// <summary>
            /// Delete one entery from cache containig mapping.
            /// For example remove cachle class TORTALOR to not use it from cache in some future.
            /// </summary>
            /// <param name="cachedType"> Type of class for deleting. </param>
            public static void DeleteAttributeMappingCacheEntery(Type cachedType)
            {
                // Same lock as GetMappingByAttributes; a type removed here is rebuilt from its
                // attributes on its next lookup.
                lock (_attributeMappingCache)
                {
                    // A type that was never cached is a no-op rather than an error.
                    if (_attributeMappingCache.ContainsKey(cachedType))
                    {
                        _attributeMappingCache.Remove(cachedType);
                    }
                }
            }

            /// <summary>
            /// Delete all caches for dynamical mapping
            /// </summary>
            public static void ClearDynamicMappingCache()
            {
                // Clearing only forgets which types carry brace renames; the attribute and set
                // mappings stay cached and are not re-scanned, so a type is re-added only after
                // its mapping cache entry is also dropped.
                lock (_dynamicClassCache)
                {
                    _dynamicClassCache.Clear();
                }
            }

            /// <summary>
            /// Delete one entery from cache containig mapping.
            /// For example remove cachle class TORTALOR to not use it from cache in some future.
            /// </summary>
            /// <param name="cachedType"> Type of class for deleting. </param>
            public static void DeleteDynamicMappingCacheEntery(Type cachedType)
            {
                // Guarded by the list itself, the same monitor the mapping builders take when they
                // add a type.
                lock (_dynamicClassCache)
                {
                    if (_dynamicClassCache.Contains(cachedType))
                    {
                        _dynamicClassCache.Remove(cachedType);
                    }
                }
            }

            /// <summary>
            /// Clear all caches for set mapping
            /// </summary>
            public static void ClearSetMappingCache()
            {
                lock (_setMappingCache)
                {
                    _setMappingCache.Clear();
                }
            }

            /// <summary>
            /// Delete one entery from cache containig mapping.
            /// For example remove cachle class TORTALOR to not use it from cache in some future.
            /// </summary>
            /// <param name="cachedType"> Type of class for deleting. </param>
            /// <param name="setName"> Name of set used by class for deleting. </param>
            public static void DeleteSetMappingCacheEntery(Type cachedType, string setName)
            {
                // The key is the full type name joined directly to the set name, so it must be
                // built exactly as GetMappingBySet builds it or the entry is not found.
                lock (_setMappingCache)
                {
                    if (_setMappingCache.ContainsKey(cachedType.FullName + setName))
                    {
                        _setMappingCache.Remove(cachedType.FullName + setName);
                    }
                }
            }

            /// <summary>
            /// Get mapping based on class attributes
            /// </summary>
            /// <param name="classType"> The class type with attributes </param>
            /// <returns> Mapping </returns>
            public static Dictionary<string, PropertyInfo> GetMappingByAttributes(Type classType)
            {
                // Built outside the lock but filled and published only inside it; a cache hit
                // returns the shared cached instance, so callers must not mutate the result.
                var resultMapping = new Dictionary<string, PropertyInfo>();

                lock (_attributeMappingCache)
                {
                    // Checked under the lock, so two threads asking for the same type cannot both
                    // build it and fail on the duplicate Add at the end.
                    if (_attributeMappingCache.ContainsKey(classType))
                    {
                        return _attributeMappingCache[classType];
                    }

                    // Only public properties are mapped, including write-only ones; the getter is
                    // demanded later, when an accessor is emitted.
                    foreach (var propertyType in classType.GetProperties())
                    {
                        var attributePropertyTypes =
                            (PropertyMap[])propertyType.GetCustomAttributes(typeof(PropertyMap), false);

                        // Properties without any PropertyMap attribute are mapped under their own
                        // name, so plain classes map every public property.
                        if (attributePropertyTypes.Length == 0)
                        {
                            resultMapping.Add(propertyType.Name, propertyType);
                            continue;
                        }

                        bool isIgnored = false;
                        foreach (var attributeProperty in attributePropertyTypes)
                        {
                            if (attributeProperty.Ignore)
                            {
                                // Ignore applies here only when it names no set; an ignore tied to
                                // a set hides the property from that set only, not from the
                                // attribute mapping.
                                if (attributeProperty.Set == null || attributeProperty.Set.Length == 0)
                                {
                                    isIgnored = true;
                                    break;
                                }
                            }
                        }

                        if (isIgnored)
                        {
                            continue;
                        }

                        string mappedName = null;
                        foreach (var attributeProperty in attributePropertyTypes)
                        {
                            // Only a set-less rename counts here, and the first one wins. Set is
                            // read without a null check, so a null Set on a non-ignoring attribute
                            // throws here.
                            if (attributeProperty.Set.Length == 0 && attributeProperty.Rename.Length > 0)
                            {
                                mappedName = attributeProperty.Rename;
                                break;
                            }
                        }

                        if (mappedName == null)
                        {
                            mappedName = propertyType.Name;
                        }
                        else if (mappedName.Contains("{") || mappedName.Contains("}"))
                        {
                            lock (_dynamicClassCache)
                            {
                                if (!_dynamicClassCache.Contains(classType))
                                {
                                    _dynamicClassCache.Add(classType);
                                }
                            }
                        }

                        // Two properties mapped to the same name make this Add throw, and the type
                        // is then never cached; the next call fails the same way.
                        resultMapping.Add(mappedName, propertyType);

                    }

                    _attributeMappingCache.Add(classType, resultMapping);
                }

                return resultMapping;
            }

            /// <summary>
            /// Get mapping based on class attributes set of properties
            /// </summary>
            /// <param name="classType"> The class type with attributes </param>
            /// <param name="setName"> Set name of properties </param>
            /// <returns> Mapping </returns>
            public static Dictionary<string, PropertyInfo> GetMappingBySet(Type classType, string setName)
            {
                // This lookup is under the same lock as the Add below; two callers can both miss
                // and build, and the later one then returns the entry already cached.
                lock (_setMappingCache)
                {
                    if (_setMappingCache.ContainsKey(classType.FullName + setName))
                    {
                        return _setMappingCache[classType.FullName + setName];
                    }
                }

                var mapping = new Dictionary<string, PropertyInfo>();

                // Properties with no attribute or outside the requested set are skipped, the
                // reverse of the attribute mapping, which includes them by default.
                foreach (var propertyType in classType.GetProperties())
                {
                    var attributePropertyTypes =
                        (PropertyMap[])propertyType.GetCustomAttributes(typeof(PropertyMap), false);

                    if (attributePropertyTypes.Length == 0)
                    {
                        continue;
                    }

                    foreach (var attributeProperty in attributePropertyTypes)
                    {

                        // A property is taken only from a non-ignoring attribute whose set equals
                        // setName exactly, in ordinal string comparison.
                        if (attributeProperty.Ignore || attributeProperty.Set == null || attributeProperty.Set.Length == 0 || !(attributeProperty.Set == setName))
                        {
                            continue;
                        }
                        else
                        {
                            // Set members must be readable because the generated get accessor
                            // calls their getter; a write-only one fails here, before any IL is
                            // emitted.
                            if (!propertyType.CanRead)
                            {
                                throw new ArgumentException("Property " + propertyType.Name + " of class " + classType.Name + " is marked by attribute PropertyMap, but it cant be mapped becouse it is writeonly property.");
                            }

                            if (attributeProperty.Rename.Length > 0)
                            {
                                // A property with two attributes for the same set, or two
                                // properties with the same rename, make this Add throw.
                                mapping.Add(attributeProperty.Rename, propertyType);
                            }
                            else
                            {
                                mapping.Add(propertyType.Name, propertyType);
                            }

                            // Rename is read without a null check here too, so the attribute is
                            // expected to default it to an empty string.
                            if (attributeProperty.Rename.Contains("{") || attributeProperty.Rename.Contains("}"))
                            {
                                lock (_dynamicClassCache)
                                {
                                    if (!_dynamicClassCache.Contains(classType))
                                    {
                                        _dynamicClassCache.Add(classType);
                                    }
                                }
                            }
                        }
                    }
                }

                lock (_setMappingCache)
                {
                    if (_setMappingCache.ContainsKey(classType.FullName + setName))
                    {
                        return _setMappingCache[classType.FullName + setName];
                    }
                    _setMappingCache.Add(classType.FullName + setName, mapping);
                }

                return mapping;
            }

            /// <summary>
            /// Fill parameters of command based on mapping
            /// </summary>
            /// <param name="command"> Command to filling parameters. </param>
            /// <param name="sourceObject"> Source object instance. </param>
            /// <param name="mapping"> Mapping structure <PropertyName, Reflection.PropertyInfo>. </param>
            /// <returns> Comman with filled parameters. </returns>
            public static IDbCommand FillParametersByObject(IDbCommand command, object sourceObject, Dictionary<string, PropertyInfo> mapping)
            {
                // The message text is passed as the parameter name argument of
                // ArgumentNullException.
                if (command == null)
                {
                    throw new ArgumentNullException("Expected not null value for argument 'sqlCommand'.");
                }

                if (sourceObject == null)
                {
                    throw new ArgumentNullException("Expected not null value for argument 'sourceObject'.");
                }

                if (mapping == null)
                {
                    throw new ArgumentNullException("Expected not null value for argument 'mapping'.");
                }

                /*Check only emptines for the reason thet maybe was setted just only mapper variables and nothing else*/
                if (command.CommandText.Length == 0)
                    throw new ArgumentException("Argument 'sqlCommand' not well initialized.");

                // An empty mapping leaves the command untouched and skips emitting an accessor.
                if (mapping.Count == 0)
                {
                    return command;
                }

                // Runs before the values are read so that placeholder keys are already resolved
                // for this object when they are matched against the command text.
                mapping = ModifyDynamicalBindings(mapping, sourceObject);
                
                PropertyInfo[] propertyInfoArray = new PropertyInfo[mapping.Values.Count];
                // Values and Keys of the same unchanged dictionary enumerate in the same order,
                // which is what lets the loop below index values by key position.
                mapping.Values.CopyTo(propertyInfoArray, 0);

                var sourceType = sourceObject.GetType();
                // A new DynamicMethod is emitted on every call; nothing here caches the accessor
                // per type.
                var getObjectProperties = GenerateGetAccessor(sourceType, propertyInfoArray);

                object[] valuePropertyInfoArray = new object[propertyInfoArray.Length];
                getObjectProperties(sourceObject, valuePropertyInfoArray);

                var mappedCommandParam = 0;
                // The counter advances for every key, matched or not, so values stay aligned with
                // key positions. Example: keys Id, Name, Age with only @Name in the text use value
                // index 1.
                foreach (string key in mapping.Keys)
                {
                    // A plain substring test, so @Id also matches inside @IdOwner and adds a
                    // parameter for it.
                    if (!command.CommandText.Contains("@" + key))
                    {
                        mappedCommandParam++;
                        continue;
                    }

                    // An existing parameter, for example one added from an explicit parameter
                    // array, is overwritten with the object's value instead of being duplicated.
                    if (command.Parameters.Contains("@" + key))
                    {
                        ((IDataParameter)command.Parameters["@" + key]).Value = valuePropertyInfoArray[mappedCommandParam];
                    }
                    else
                    {
                        var parameterAdd = command.CreateParameter();
                        parameterAdd.ParameterName = "@" + key;
                        // A null property value is passed as null, not DBNull.Value.
                        parameterAdd.Value = valuePropertyInfoArray[mappedCommandParam];

                        command.Parameters.Add(parameterAdd);
                    }

                    mappedCommandParam++;
                }

                return command;
            }
            #endregion

            #region Accessor generating

            /// <summary>
            /// Generate object get accessor with <c>DyanmicMethod</c> and IL <c>Emit</c> </summary>
            /// <param name="classType">Class type of accessor </param>
            /// <param name="propeties"><c>PropertyInfo</c> of class </param>
            /// <returns><c>GetProperties</c> delgegate instance </returns>
            private static GetProperties GenerateGetAccessor(Type classType, PropertyInfo[] propeties)
            {
                // The emitted method is owned by ORM.Core with visibility checks on, and takes the
                // target object and a preallocated object array.
                var dynamicGetMethod = new DynamicMethod("GetValues", typeof(void),
                    new Type[] { typeof(object), typeof(object[]) }, typeof(ORM.Core), false);
                var ilGenerator = dynamicGetMethod.GetILGenerator();

                // The array index follows the order of the properties array; the caller must size
                // the array to at least propeties.Length.
                int countIoLoop = 0;
                foreach (var propertyType in propeties)
                {
                    //Load array to fill
                    ilGenerator.Emit(OpCodes.Ldarg_1);
                    //Load index of field to fill, must be int
                    ilGenerator.Emit(OpCodes.Ldc_I4, countIoLoop);
                    //Get value to pass
                    ilGenerator.Emit(OpCodes.Ldarg_0);
                    //Call get method of field
                    ilGenerator.EmitCall(OpCodes.Callvirt, propertyType.GetGetMethod(), null);

                    //If field is valuetype, need to be boxed
                    if (propertyType.PropertyType.IsValueType)
                        ilGenerator.Emit(OpCodes.Box, propertyType.PropertyType);

                    //Assign value to array
                    ilGenerator.Emit(OpCodes.Stelem_Ref);

                    countIoLoop++;
                }
                //Final return
                ilGenerator.Emit(OpCodes.Ret);

                return (GetProperties)dynamicGetMethod.CreateDelegate(typeof(GetProperties));
            }

            /// <summary>
            /// Generate object set accessor with <c>DyanmicMethod</c> and IL <c>Emit</c>.
            /// </summary>
            /// <param name="classType">Class type of accessor.</param>
            /// <param name="propeties"><c>PropertyInfo</c> of class.</param>
            /// <returns><c>SetProperties</c> delgegate instance.</returns>
            private static SetProperties GenerateSetAccessor(Type classType, PropertyInfo[] propeties)
            {
                // Same signature as the getter: the object to fill and an array of values in
                // property order.
                var dynamicSetMethod = new DynamicMethod("SetValues", typeof(void),
                    new Type[] { typeof(object), typeof(object[]) }, typeof(ORM.Core), false);

                var ilGenrator = dynamicSetMethod.GetILGenerator();

                //Setting load variables
                int countIoLoop = 0;
                foreach (var variable in propeties)
                {
                    //Do work labels
                    var doWorkLabel0 = ilGenrator.DefineLabel();
                    var doWorkLabel1 = ilGenrator.DefineLabel();

                    //Load object iterate to first with correct instance for casting needs
                    if (variable.ReflectedType != classType)
                    {
                        // The property to load is looked up by the name of the reflected type, not
                        // by the property name, so it matches only members named after that type.
                        var inheritProperty = classType.GetProperty(variable.ReflectedType.Name);

                        if (inheritProperty == null)
                        {
                            //Variable are not property, maybe is field
                            var inheritField = classType.GetField(variable.ReflectedType.Name);

                            if (inheritField == null)
                            {
                                // Skipping still advances the index, so later properties read
                                // the array slot at their own position.
                                countIoLoop++;
                                continue;
                            }

                            ilGenrator.Emit(OpCodes.Ldarg_0);
                            ilGenrator.Emit(OpCodes.Ldfld, inheritField);
                        }
                        else //IL code problem becouse ref property dosent accept
                        {
                            ilGenrator.Emit(OpCodes.Ldarg_0);
                            ilGenrator.Emit(OpCodes.Callvirt, inheritProperty.GetGetMethod());
                        }
                    }
                    else
                    {
                        ilGenrator.Emit(OpCodes.Ldarg_0);
                    }
                    //Test if value in array is DBNull, if is DBNull, load null to stack
                    ilGenrator.Emit(OpCodes.Ldarg_1);               //Array<object>
                    ilGenrator.Emit(OpCodes.Ldc_I4, countIoLoop);   //Idx to Array
                    ilGenrator.Emit(OpCodes.Ldelem_Ref);             //Top of stack have object with idx indexOf(_array)
                    // Isinst leaves the DBNull instance or null; comparing with null decides
                    // whether the array value is used as it is or replaced.
                    ilGenrator.Emit(OpCodes.Isinst, typeof(DBNull));//Test if DBNull, if not, load null
                    ilGenrator.Emit(OpCodes.Ldnull);
                    ilGenrator.Emit(OpCodes.Beq, doWorkLabel0);    //Jump to Label0 - Do Work

                    //Load null to stack
                    ilGenrator.Emit(OpCodes.Ldnull);               //null - Top of stack
                    // A DBNull cell takes this branch and sends null to the setter instead of the
                    // DBNull instance.
                    ilGenrator.Emit(OpCodes.Br, doWorkLabel1);     //Jump to Label1 - Do Work

                    //Do it what if null pass to set method
                    ilGenrator.MarkLabel(doWorkLabel0);            //Label0 - Do Work
                    ilGenrator.Emit(OpCodes.Ldarg_1);              //Array<object>
                    ilGenrator.Emit(OpCodes.Ldc_I4, countIoLoop);  //Idx to Array
                    ilGenrator.Emit(OpCodes.Ldelem_Ref);            //Top of stack have object with idx indexOf(_array)

                    //Do it, only if value not null 
                    ilGenrator.MarkLabel(doWorkLabel1);            //Label1 - Do Work
                    // Unbox_Any on null throws, so a DBNull or null cell for a non-nullable value
                    // type fails at run time.
                    if (variable.PropertyType.IsValueType)         //Is value type load it from top of stack to stack
                        ilGenrator.Emit(OpCodes.Unbox_Any, variable.PropertyType);

                    //Emit neccesary convention
                    if (variable.PropertyType.IsEnum)
                        ilGenrator.Emit(OpCodes.Conv_I4);

                    /*
                     * Here is one object from class, one value property on the top of stack 
                     * pass it to property SetMethod
                     */
                    ilGenrator.Emit(OpCodes.Callvirt, variable.GetSetMethod());

                    countIoLoop++;
                }

                ilGenrator.Emit(OpCodes.Ret);

                return (SetProperties)dynamicSetMethod.CreateDelegate(typeof(SetProperties));
            }

            #endregion
            #endregion
        }
    }
}
