#if !SILVERLIGHT

using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.Remoting;
using System.Reflection.Emit;
#if !WINDOWS_PHONE
using System.Data.OleDb;
using System.Data.Odbc;
#endif

#endif

using System.Collections.Generic;
using Tortalor.KORM.Exceptions;
using Tortalor.KORM;

namespace Tortalor.KORM {
	public static partial class ORM {

		public static void SetDefaultConnection(string connectionString, ProviderType provider = ProviderType.SQL) {
			if (connectionString == null) {
				throw new ArgumentNullException("connectionString");
			}
			if (connectionString.Length == 0) {
				throw new ArgumentException("Wrong argument value: connectionString.");
			}
			ORM.Core.ConnectionString = connectionString;
			ORM.DataProvider.Type = provider;
		}

		public static partial class Core {

			#region Auxilary Functions

			public static string GetDefaultTableName(object sourceObject) {
				return ((ClassMap[]) (sourceObject is System.Type ? (System.Type) sourceObject : sourceObject.GetType()).GetCustomAttributes(typeof (ClassMap), false)) is var objAttr && (objAttr.Length != 0)
							? objAttr[0].DefaultTable.Contains("{")
									? objAttr[0].DefaultTable is var tableName &&
									  tableName.Substring(tableName.IndexOf('{') + 1, tableName.IndexOf('}') - tableName.IndexOf('{') - 1) is var columnName
											? objAttr[0].DefaultTable.Replace("{" + columnName + "}", GetValue(columnName, sourceObject).ToString())
											: null
									: objAttr[0].DefaultTable
							: null;
			}

			private static void CheckDefaultConstructor(System.Type classType) {
				bool hasDefaultConstructorFlag = false;
				foreach (System.Reflection.ConstructorInfo constructorInfo in classType.GetConstructors()) {
					if (constructorInfo.GetParameters().Length == 0) {
						hasDefaultConstructorFlag = true;
						break;
					}
				}

				if (hasDefaultConstructorFlag == false) {
					throw new ArgumentException("Class " + classType.Name + " haven`t default constructor. Please use overloaded method, and pass your own constuction code to instantstinate objcts of this class.");
				}
			}

			private static void CheckArguments(System.Type classType, IDataReader dataReader) {
				if (dataReader == null) {
					throw new ArgumentNullException("Expected not null value for argument 'dataReader'.");
				}
				if (classType == null) {
					throw new ArgumentNullException("Expected not null value for argument 'classType'.");
				}
				if (dataReader.IsClosed) {
					throw new ArgumentException("Expected opened IDataReader instance in argument 'dataReader'.");
				}
			}

			private static Dictionary<string, object> GetUnassigmentData(
				Dictionary<string, PropertyInfo> bindings, IDataReader dataReader) {
				var unassigmentData = new Dictionary<string, object>();
				for (var columnIndex = 0; columnIndex < dataReader.FieldCount; columnIndex++) {
					if (bindings.ContainsKey(dataReader.GetName(columnIndex)) == false) {
						unassigmentData.Add(dataReader.GetName(columnIndex), dataReader.GetValue(columnIndex));
					}
				}
				return unassigmentData;
			}

			#endregion

			public static Dictionary<string, PropertyInfo> GetKeyFields(Type classType) {
				var binding = new Dictionary<string, PropertyInfo>();
				var propertyArray = classType.GetProperties();

				foreach (var property in propertyArray) {
					var allAttributes = property.GetCustomAttributes(typeof (PropertyMap), false);

					if ((allAttributes != null) && (allAttributes.Length > 0)) {
						foreach (var attribute in allAttributes) {
							var orm = (PropertyMap) attribute;

							if (orm.IsKeyColumn) {
								if (orm.Rename.Length > 0) {
									binding.Add(orm.Rename, property);
								}
								else {
									binding.Add(property.Name, property);
								}
								break;
							}
						}
					}
				}
				return binding;
			}

			public static List<PropertyInfo> GetKeyFieldsList(Type classType) {
				List<PropertyInfo> binding = new List<PropertyInfo>();
				var propertyArray = classType.GetProperties();

				foreach (var property in propertyArray) {
					var allAttributes = property.GetCustomAttributes(typeof(PropertyMap), false);

					if ((allAttributes != null) && (allAttributes.Length > 0)) {
						foreach (var attribute in allAttributes) {
							var orm = (PropertyMap)attribute;

							if (orm.IsKeyColumn) {
								binding.Add(property);
								break;
							}
						}
					}
				}
				return binding;
			}

			public static List<object> CreateObjectsByDataReader(IDataReader dataReader, Type classType, CustomObjectCreator customObjectCreator, AfterAssigment afterAssigment, Dictionary<string, PropertyInfo> binding) {

				CheckArguments(classType, dataReader);

				var objectList = new List<object>();

				/// Binding initialization
				if (ORM.DataProvider.IsHasRows(dataReader)) {

					binding = FilterBindingByReader(dataReader, binding);

					var bindingCount = binding.Count;
					var propertyArray = new PropertyInfo[bindingCount];
					var columnNameArray = new string[bindingCount];
					// establish convert array for later speed optimization
					var bindingEnumerator = binding.GetEnumerator();
					var index = 0;
					while (bindingEnumerator.MoveNext()) {
						propertyArray[index] = bindingEnumerator.Current.Value;
						columnNameArray[index] = bindingEnumerator.Current.Key;
						index++;
					}

					var parameters = new object[binding.Keys.Count];

					var propertyAccessor = GenerateSetAccessor(classType, propertyArray);

					object currentObject = null;
					var createdPropertys = new System.Collections.Hashtable();

					while (dataReader.Read()) {
						currentObject = customObjectCreator();
						objectList.Add(currentObject);
						createdPropertys.Clear();

						for (index = 0; index < bindingCount; index++) {
							parameters[index] = dataReader[columnNameArray[index]];
						}

						propertyAccessor(currentObject, parameters);

						afterAssigment(currentObject, new Map(columnNameArray, parameters), GetUnassigmentData(binding, dataReader));
					}
				}
				dataReader.Close();
				return objectList;
			}

			public static List<object> CreateObjectsByDataReader(IDataReader dataReader, Type classType, AfterAssigment afterAssigment, Dictionary<string, PropertyInfo> binding) {

				CheckArguments(classType, dataReader);

				var objectList = new List<object>();

				/// Binding initialization
				if (ORM.DataProvider.IsHasRows(dataReader)) { 
					
					binding = FilterBindingByReader(dataReader, binding);

					var bindingCount = binding.Count;
					var propertyArray = new PropertyInfo[bindingCount];
					var columnNameArray = new string[bindingCount];
					// establish convert array for later speed optimization
					var bindingEnumerator = binding.GetEnumerator();
					var index = 0;
					while (bindingEnumerator.MoveNext()) {
						propertyArray[index] = bindingEnumerator.Current.Value;
						columnNameArray[index] = bindingEnumerator.Current.Key;
						index++;
					}

					var parameters = new object[binding.Keys.Count];

					var propertyAccessor = GenerateSetAccessor(classType, propertyArray);

					object currentObject = null;
					var createdPropertys = new System.Collections.Hashtable();

					while (dataReader.Read()) {
						currentObject = Activator.CreateInstance(classType);
						objectList.Add(currentObject);
						createdPropertys.Clear();

						for (index = 0; index < bindingCount; index++) {
							parameters[index] = dataReader[columnNameArray[index]];
						}

						propertyAccessor.Invoke(currentObject, parameters);

						afterAssigment.Invoke(currentObject, new Map(columnNameArray, parameters), GetUnassigmentData(binding, dataReader));
					}
				}
				dataReader.Close();
				return objectList;
			}

			public static List<object> CreateObjectsByDataReader(IDataReader dataReader, Type classType, CustomObjectInitializer customObjectInitializer, Dictionary<string, PropertyInfo> binding) {

				CheckArguments(classType, dataReader);

				var objectList = new List<object>();

				/// Binding initialization

				if (ORM.DataProvider.IsHasRows(dataReader)) {

					binding = FilterBindingByReader(dataReader, binding);

					var bindingCount = binding.Count;
					var propertyArray = new PropertyInfo[bindingCount];
					var columnNameArray = new string[bindingCount];
					// establish convert array for later speed optimization
					var bindingEnumerator = binding.GetEnumerator();
					var index = 0;
					while (bindingEnumerator.MoveNext()) {
						propertyArray[index] = bindingEnumerator.Current.Value;
						columnNameArray[index] = bindingEnumerator.Current.Key;
						index++;
					}

					var parameters = new object[binding.Keys.Count];

					var propertyAccessor = GenerateSetAccessor(classType, propertyArray);

					object currentObject = null;

					while (dataReader.Read()) {

						for (index = 0; index < bindingCount; index++) {
							parameters[index] = dataReader[columnNameArray[index]];
						}

						currentObject = customObjectInitializer(new Map(columnNameArray, parameters), GetUnassigmentData(binding, dataReader));
						objectList.Add(currentObject);

						propertyAccessor.Invoke(currentObject, parameters);
					}
				}

				dataReader.Close();

				return objectList;
			}

			public static List<object> CreateObjectsByDataReader(IDataReader dataReader, Type classType, CustomObjectCreator customObjectCreator, Dictionary<string, PropertyInfo> binding) {

				CheckArguments(classType, dataReader);

				var objectList = new List<object>();

				/// Binding initialization

				if (ORM.DataProvider.IsHasRows(dataReader)) {

					binding = FilterBindingByReader(dataReader, binding);

					var bindingCount = binding.Count;
					var propertyArray = new PropertyInfo[bindingCount];
					var columnNameArray = new string[bindingCount];
					// establish convert array for later speed optimization
					var bindingEnumerator = binding.GetEnumerator();
					var index = 0;
					while (bindingEnumerator.MoveNext()) {
						propertyArray[index] = bindingEnumerator.Current.Value;
						columnNameArray[index] = bindingEnumerator.Current.Key;
						index++;
					}

					var parameters = new object[binding.Keys.Count];

					var propertyAccessor = GenerateSetAccessor(classType, propertyArray);

					object currentObject = null;


					while (dataReader.Read()) {
						currentObject = customObjectCreator();
						objectList.Add(currentObject);

						for (index = 0; index < bindingCount; index++) {
							parameters[index] = dataReader[columnNameArray[index]];
						}

						propertyAccessor.Invoke(currentObject, parameters);
					}
				}
				dataReader.Close();
				return objectList;
			}

			public static List<object> CreateObjectsByDataReader(IDataReader dataReader, Type classType, Dictionary<string, PropertyInfo> binding) {

				CheckArguments(classType, dataReader);
				CheckDefaultConstructor(classType);

				var objectList = new List<object>();

				/// Binding initialization

				if (ORM.DataProvider.IsHasRows(dataReader)) {

					binding = FilterBindingByReader(dataReader, binding);

					var bindingCount = binding.Count;
					var propertyArray = new PropertyInfo[bindingCount];
					var columnNameArray = new string[bindingCount];
					// establish convert array for later speed optimization
					var bindingEnumerator = binding.GetEnumerator();
					var index = 0;
					while (bindingEnumerator.MoveNext()) {
						propertyArray[index] = bindingEnumerator.Current.Value;
						columnNameArray[index] = bindingEnumerator.Current.Key;
						index++;
					}

					var parameters = new object[binding.Keys.Count];

					var propertyAccessor = GenerateSetAccessor(classType, propertyArray);

					object currentObject = null;

					while (dataReader.Read()) {
						currentObject = Activator.CreateInstance(classType);
						objectList.Add(currentObject);

						for (index = 0; index < bindingCount; index++) {
							parameters[index] = dataReader[columnNameArray[index]];
						}

						propertyAccessor.Invoke(currentObject, parameters);
					}
				}
				dataReader.Close();
				return objectList;
			}

			/// <summary>
			/// Take passed mapping argument, and test against passed IDataReader (for fields cuntently present in it).
			/// </summary>
			/// <param name="dataReader"> IDataReader instance, which fields will be tested against passed mapping argument.</param>
			/// <param name="binding"> KORM Unite mapping instance which need to check. </param>
			/// <returns> Only mapping fields currently present in passed IDataReader instance.</returns>
            static private Dictionary<string, PropertyInfo> FilterBindingByReader(IDataReader dataReader, Dictionary<string, PropertyInfo> binding) {
                if (dataReader == null) {
                    throw new ArgumentNullException("dataReader");
                }
                if (binding == null) {
                    throw new ArgumentNullException("binding");
                }
                if (binding.Count == 0) {
                    return binding;
                }

                var iteratedObjectClassType = default(Type);
                IEnumerator bindingValuesEnumerator = binding.Values.GetEnumerator();
                bindingValuesEnumerator.MoveNext();
                iteratedObjectClassType = ((PropertyInfo) bindingValuesEnumerator.Current).ReflectedType;

                var result = new Dictionary<string, PropertyInfo>();
                for (var i = 0; i < dataReader.FieldCount; i++) {
                    if (binding.ContainsKey(dataReader.GetName(i))) {
                        if (!(binding[dataReader.GetName(i)].PropertyType.IsEnum) && !(binding[dataReader.GetName(i)].PropertyType.IsAssignableFrom(dataReader.GetFieldType(i)))) {
                            throw new Exception("Proeprty '" + binding[dataReader.GetName(i)].Name + "' has type '" + binding[dataReader.GetName(i)].PropertyType.Name + "' thats different to binded db column '" + dataReader.GetName(i) + "' with type '" + dataReader.GetFieldType(i).Name + "'");
                        }
                        result.Add(dataReader.GetName(i), binding[dataReader.GetName(i)]);
                    }
                    else {
                        if (dataReader.GetName(i).Contains(".")) {
                            var splitColumnName = dataReader.GetName(i).Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                            if (splitColumnName.Length == 2) {
                                var propertyInfo = iteratedObjectClassType.GetProperty(splitColumnName[0]);
                                if (propertyInfo == null) {
                                    var nestedProperty = iteratedObjectClassType.GetField(splitColumnName[0]).FieldType.GetProperty(splitColumnName[1]);
                                    if (nestedProperty !=null)
                                    {
                                        result.Add(dataReader.GetName(i), nestedProperty);
                                    }
                                }
                                else {
                                    var nestedProperty = propertyInfo.PropertyType.GetProperty(splitColumnName[1]);
                                    if (nestedProperty != null)
                                    {
                                        result.Add(dataReader.GetName(i), nestedProperty);
                                    }
                                }
                            }
                        }
                    }
                }
                return result;
            }

            public static Dictionary<string, PropertyInfo> ModifyDynamicalBindings(Dictionary<string, PropertyInfo> binding, object sourceObject) {

                if(binding == null) {
                    throw new ArgumentNullException("binding");
                }
                
                if(sourceObject == null) {
                    throw new ArgumentNullException("sourceObject");
                }

                if (_dynamicClassCache.Contains(sourceObject.GetType()) == false) {
                    return binding;
                }

                var result = new Dictionary<string, PropertyInfo>();
                foreach(var bindingRow in binding) {
                    if((bindingRow.Key.Contains("{")) && (bindingRow.Key.Contains("}"))) {
                        var propertyName = bindingRow.Key.Substring(bindingRow.Key.IndexOf('{') + 1, bindingRow.Key.IndexOf('}') - bindingRow.Key.IndexOf('{') - 1);
                        result.Add(bindingRow.Key.Replace("{" + propertyName + "}", GetValue(propertyName, sourceObject).ToString()), bindingRow.Value);
                    } else {
                        result.Add(bindingRow.Key, bindingRow.Value);
                    }
                }
                return result;
            }

            public static Dictionary<string, PropertyInfo> ModifyDynamicalBindings(Type classType, Dictionary<string, PropertyInfo> binding, Dictionary<string, string> dynamicalValues) {

                if (binding == null) {
                    throw new ArgumentNullException("binding");
                }

                if (classType == null) {
                    throw new ArgumentNullException("classType");
                }

                if (_dynamicClassCache.Contains(classType) == false) {
                    return binding;
                }

                var result = new Dictionary<string, PropertyInfo>();
                foreach (var bindingRow in binding) {
                    if ((bindingRow.Key.Contains("{")) && (bindingRow.Key.Contains("}"))) {
                        var propertyName = bindingRow.Key.Substring(bindingRow.Key.IndexOf('{') + 1, bindingRow.Key.IndexOf('}') - bindingRow.Key.IndexOf('{') - 1);
                        if(dynamicalValues.ContainsKey(propertyName) == false) {
                            throw new DynamicalValueNotFoundException(classType.Name, propertyName);
                        }
                        result.Add(bindingRow.Key.Replace("{" + propertyName + "}", dynamicalValues[propertyName]), bindingRow.Value);
                    } else {
                        result.Add(bindingRow.Key, bindingRow.Value);
                    }
                }
                return result;
            }

            public static Dictionary<string, PropertyInfo> ModifyDynamicalBindings(Type classType, Dictionary<string, PropertyInfo> binding, NameValuePair[] dynamicalValues) {
                var dVals = new Dictionary<string, string>();
                foreach(var dv in dynamicalValues) {
                    dVals.Add(dv.Name, dv.Value.ToString());
                }

                if (binding == null) {
                    throw new ArgumentNullException("binding");
                }

                if (classType == null) {
                    throw new ArgumentNullException("classType");
                }

                if (_dynamicClassCache.Contains(classType) == false) {
                    return binding;
                }

                var result = new Dictionary<string, PropertyInfo>();
                foreach (var bindingRow in binding) {
                    if ((bindingRow.Key.Contains("{")) && (bindingRow.Key.Contains("}"))) {
                        var propertyName = bindingRow.Key.Substring(bindingRow.Key.IndexOf('{') + 1, bindingRow.Key.IndexOf('}') - bindingRow.Key.IndexOf('{') - 1);
                        if (dVals.ContainsKey(propertyName) == false) {
                            throw new DynamicalValueNotFoundException(classType.Name, propertyName);
                        }
                        result.Add(bindingRow.Key.Replace("{" + propertyName + "}", dVals[propertyName]), bindingRow.Value);
                    } else {
                        result.Add(bindingRow.Key, bindingRow.Value);
                    }
                }
                return result;
            }

			#region GetValue

			internal static object GetValue(string target, object sourceObject) {
				if (target == null) {
					throw new ArgumentNullException("target");
				}
				if (sourceObject == null) {
					throw new ArgumentNullException("sourceObject");
				}
				var parts = target.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

				object result = sourceObject;
				foreach (var part in parts) {
					if (part != "this") {
						if (result == null) {
							throw new InvalidDynamicMappingException(target, part, sourceObject.GetType().Name, "");
						}

						var resultTypeMembers = result.GetType().GetMember(part);

						if (resultTypeMembers.Length == 0) {
							throw new InvalidDynamicMappingException(target, part, sourceObject.GetType().Name, "Cant locate member with name '" + part + "'");
						}

						var resultTypeMember = resultTypeMembers[0];
						if (resultTypeMember.MemberType == MemberTypes.Field) {
							result = (resultTypeMember as System.Reflection.FieldInfo).GetValue(result);
						}
						if (resultTypeMember.MemberType == MemberTypes.Property) {
							result = (resultTypeMember as System.Reflection.PropertyInfo).GetValue(result, null);
						}
					}
				}

				return result;
			}

			#endregion

			#region CreateObjectsByDataReader+Dictionary
			public static Dictionary<object, object> CreateObjectsByDataReader(IDataReader dataReader, string dictionaryKeyColumnName, Type classType, CustomObjectCreator customObjectCreator, AfterAssigment afterAssigment, Dictionary<string, PropertyInfo> binding, OnKeyDublicated onKeyDublicated) {

				if (dataReader == null) {
					throw new ArgumentNullException("Expected not null value for argument 'dataReader'.");
				}

				CheckArguments(classType, dataReader);

				var objectDictionary = new Dictionary<object, object>();

				/// Binding initialization

				if (ORM.DataProvider.IsHasRows(dataReader)) {

					binding = FilterBindingByReader(dataReader, binding);

					var bindingCount = binding.Count;
					var propertyArray = new PropertyInfo[bindingCount];
					var columnNameArray = new string[bindingCount];
					// establish convert array for later speed optimization
					var bindingEnumerator = binding.GetEnumerator();
					var index = 0;
					while (bindingEnumerator.MoveNext()) {
						propertyArray[index] = bindingEnumerator.Current.Value;
						columnNameArray[index] = bindingEnumerator.Current.Key;
						index++;
					}

					var parameters = new object[binding.Keys.Count];

					var propertyAccessor = GenerateSetAccessor(classType, propertyArray);

					object currentObject = null;
					var createdPropertys = new System.Collections.Hashtable();

					while (dataReader.Read()) {
						bool wasKeyDubicationFlag = false;
						currentObject = customObjectCreator();
						if((onKeyDublicated != null) && (objectDictionary.ContainsKey(dataReader[dictionaryKeyColumnName]))) {
							wasKeyDubicationFlag = true;
						} else {
							objectDictionary.Add(dataReader[dictionaryKeyColumnName], currentObject);
						}
						createdPropertys.Clear();

						for (index = 0; index < bindingCount; index++) {
							parameters[index] = dataReader[columnNameArray[index]];
						}

						propertyAccessor(currentObject, parameters);

						afterAssigment(currentObject, new Map(columnNameArray, parameters), GetUnassigmentData(binding, dataReader));
						if (wasKeyDubicationFlag) {
							onKeyDublicated(objectDictionary, currentObject);
						}
					}
				}
				dataReader.Close();
				return objectDictionary;
			}

			public static Dictionary<object, object> CreateObjectsByDataReader(IDataReader dataReader, string dictionaryKeyColumnName, Type classType, CustomObjectCreator customObjectCreator, AfterAssigment afterAssigment, Dictionary<string, PropertyInfo> binding) {

				if (dataReader == null) {
					throw new ArgumentNullException("Expected not null value for argument 'dataReader'.");
				}

				CheckArguments(classType, dataReader);

				var objectDictionary = new Dictionary<object, object>();

				/// Binding initialization

				if (ORM.DataProvider.IsHasRows(dataReader)) {

					binding = FilterBindingByReader(dataReader, binding);

					var bindingCount = binding.Count;
					var propertyArray = new PropertyInfo[bindingCount];
					var columnNameArray = new string[bindingCount];
					// establish convert array for later speed optimization
					var bindingEnumerator = binding.GetEnumerator();
					var index = 0;
					while (bindingEnumerator.MoveNext()) {
						propertyArray[index] = bindingEnumerator.Current.Value;
						columnNameArray[index] = bindingEnumerator.Current.Key;
						index++;
					}

					var parameters = new object[binding.Keys.Count];

					var propertyAccessor = GenerateSetAccessor(classType, propertyArray);

					object currentObject = null;
					var createdPropertys = new System.Collections.Hashtable();

					while (dataReader.Read()) {
						currentObject = customObjectCreator();
						objectDictionary.Add(dataReader[dictionaryKeyColumnName], currentObject);
						createdPropertys.Clear();

						for (index = 0; index < bindingCount; index++) {
							parameters[index] = dataReader[columnNameArray[index]];
						}

						propertyAccessor(currentObject, parameters);

						afterAssigment(currentObject, new Map(columnNameArray, parameters), GetUnassigmentData(binding, dataReader));
					}
				}
				dataReader.Close();
				return objectDictionary;
			}

			public static Dictionary<object, object> CreateObjectsByDataReader(IDataReader dataReader, string dictionaryKeyColumnName, Type classType, AfterAssigment afterAssigment, Dictionary<string, PropertyInfo> binding) {

				CheckArguments(classType, dataReader);

				if (dictionaryKeyColumnName == null) {
					throw new ArgumentNullException("Expected not null value for argument 'dictionaryKeyColumnName'.");
				}

				var objectDictionary = new Dictionary<object, object>();

				/// Binding initialization

				if (ORM.DataProvider.IsHasRows(dataReader)) {

					binding = FilterBindingByReader(dataReader, binding);

					var bindingCount = binding.Count;
					var propertyArray = new PropertyInfo[bindingCount];
					var columnNameArray = new string[bindingCount];
					// establish convert array for later speed optimization
					var bindingEnumerator = binding.GetEnumerator();
					var index = 0;
					while (bindingEnumerator.MoveNext()) {
						propertyArray[index] = bindingEnumerator.Current.Value;
						columnNameArray[index] = bindingEnumerator.Current.Key;
						index++;
					}

					var parameters = new object[binding.Keys.Count];

					var propertyAccessor = GenerateSetAccessor(classType, propertyArray);

					object currentObject = null;
					var createdPropertys = new System.Collections.Hashtable();

					while (dataReader.Read()) {
						currentObject = Activator.CreateInstance(classType);
						objectDictionary.Add(dataReader[dictionaryKeyColumnName], currentObject);
						createdPropertys.Clear();

						for (index = 0; index < bindingCount; index++) {
							parameters[index] = dataReader[columnNameArray[index]];
						}

						propertyAccessor.Invoke(currentObject, parameters);

						afterAssigment.Invoke(currentObject, new Map(columnNameArray, parameters), GetUnassigmentData(binding, dataReader));
					}
				}
				dataReader.Close();
				return objectDictionary;
			}

			public static Dictionary<object, object> CreateObjectsByDataReader(IDataReader dataReader, string dictionaryKeyColumnName, Type classType, AfterAssigment afterAssigment, Dictionary<string, PropertyInfo> binding, OnKeyDublicated onKeyDublicated) {
				var objectDictionary = new Dictionary<object, object>();

				try {
					CheckArguments(classType, dataReader);

					if (dictionaryKeyColumnName == null) {
						throw new ArgumentNullException("Expected not null value for argument 'dictionaryKeyColumnName'.");
					}

					/// Binding initialization

					if (ORM.DataProvider.IsHasRows(dataReader)) {

						binding = FilterBindingByReader(dataReader, binding);

						var bindingCount = binding.Count;
						var propertyArray = new PropertyInfo[bindingCount];
						var columnNameArray = new string[bindingCount];
						// establish convert array for later speed optimization
						var bindingEnumerator = binding.GetEnumerator();
						var index = 0;
						while (bindingEnumerator.MoveNext()) {
							propertyArray[index] = bindingEnumerator.Current.Value;
							columnNameArray[index] = bindingEnumerator.Current.Key;
							index++;
						}

						var parameters = new object[binding.Keys.Count];

						var propertyAccessor = GenerateSetAccessor(classType, propertyArray);

						object currentObject = null;
						var createdPropertys = new System.Collections.Hashtable();

						while (dataReader.Read()) {
							bool wasKeyDubicationFlag = false;
							currentObject = Activator.CreateInstance(classType);
							if ((onKeyDublicated != null) && (objectDictionary.ContainsKey(dataReader[dictionaryKeyColumnName]))) {
								wasKeyDubicationFlag = true;
							} else {
								objectDictionary.Add(dataReader[dictionaryKeyColumnName], currentObject);
							}

							createdPropertys.Clear();

							for (index = 0; index < bindingCount; index++) {
								parameters[index] = dataReader[columnNameArray[index]];
							}

							propertyAccessor.Invoke(currentObject, parameters);

							afterAssigment.Invoke(currentObject, new Map(columnNameArray, parameters), GetUnassigmentData(binding, dataReader));
							if(wasKeyDubicationFlag) {
								onKeyDublicated.Invoke(objectDictionary, currentObject);
							}
						}
					}
				} catch (Exception) {
					dataReader?.Close();
					throw;
				}

				dataReader.Close();
				return objectDictionary;
			}

			public static Dictionary<object, object> CreateObjectsByDataReader(IDataReader dataReader, string dictionaryKeyColumnName, Type classType, CustomObjectInitializer customObjectInitializer, Dictionary<string, PropertyInfo> binding) {

				CheckArguments(classType, dataReader);

				if (dictionaryKeyColumnName == null) {
					throw new ArgumentNullException("Expected not null value for argument 'dictionaryKeyColumnName'.");
				}

				var objectDictionary = new Dictionary<object, object>();

				/// Binding initialization

				if (ORM.DataProvider.IsHasRows(dataReader)) {

					binding = FilterBindingByReader(dataReader, binding);

					var bindingCount = binding.Count;
					var propertyArray = new PropertyInfo[bindingCount];
					var columnNameArray = new string[bindingCount];
					// establish convert array for later speed optimization
					var bindingEnumerator = binding.GetEnumerator();
					var index = 0;
					while (bindingEnumerator.MoveNext()) {
						propertyArray[index] = bindingEnumerator.Current.Value;
						columnNameArray[index] = bindingEnumerator.Current.Key;
						index++;
					}

					var parameters = new object[binding.Keys.Count];

					var propertyAccessor = GenerateSetAccessor(classType, propertyArray);

					object currentObject = null;

					while (dataReader.Read()) {
						for (index = 0; index < bindingCount; index++) {
							parameters[index] = dataReader[columnNameArray[index]];
						}

						currentObject = customObjectInitializer(new Map(columnNameArray, parameters), GetUnassigmentData(binding, dataReader));
						objectDictionary.Add(dataReader[dictionaryKeyColumnName], currentObject);

						propertyAccessor.Invoke(currentObject, parameters);
					}
				}

				dataReader.Close();

				return objectDictionary;
			}

			public static Dictionary<object, object> CreateObjectsByDataReader(IDataReader dataReader, string dictionaryKeyColumnName, Type classType, CustomObjectCreator customObjectCreator, Dictionary<string, PropertyInfo> binding) {

				CheckArguments(classType, dataReader);

				if (dictionaryKeyColumnName == null) {
					throw new ArgumentNullException("Expected not null value for argument 'dictionaryKeyColumnName'.");
				}

				var objectDictionary = new Dictionary<object, object>();

				/// Binding initialization

				if (ORM.DataProvider.IsHasRows(dataReader)) {

					binding = FilterBindingByReader(dataReader, binding);

					var bindingCount = binding.Count;
					var propertyArray = new PropertyInfo[bindingCount];
					var columnNameArray = new string[bindingCount];
					// establish convert array for later speed optimization
					var bindingEnumerator = binding.GetEnumerator();
					var index = 0;
					while (bindingEnumerator.MoveNext()) {
						propertyArray[index] = bindingEnumerator.Current.Value;
						columnNameArray[index] = bindingEnumerator.Current.Key;
						index++;
					}

					var parameters = new object[binding.Keys.Count];

					var propertyAccessor = GenerateSetAccessor(classType, propertyArray);

					object currentObject = null;


					while (dataReader.Read()) {
						currentObject = customObjectCreator();
						objectDictionary.Add(dataReader[dictionaryKeyColumnName], currentObject);

						for (index = 0; index < bindingCount; index++) {
							parameters[index] = dataReader[columnNameArray[index]];
						}

						propertyAccessor.Invoke(currentObject, parameters);
					}
				}
				dataReader.Close();
				return objectDictionary;
			}
			#endregion
        }
	}
}
