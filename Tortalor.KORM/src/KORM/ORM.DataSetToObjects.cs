/*
 * Turns query or command results into objects: each public method checks its arguments, gets a
 * data reader through Core.ExecuteDataReader, builds a property mapping for the target type, and
 * hands both to a Core builder. The builder returns a List, a Dictionary keyed through
 * indexColumnName, or, for the fill methods, a name-to-value Dictionary. Mappings come from
 * Core.GetMappingByAttributes or from Core.GetMappingBySet with a named property set, and may be
 * passed through Core.ModifyDynamicalBindings with name-value pairs or a source object. Creator,
 * initializer and after-assignment hooks go straight through to the builder. The query-based
 * indexed methods and the first FillObjectQuery open and dispose their own connection, while the
 * rest run on the caller's transaction, connection or command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection.Emit;

namespace Tortalor.KORM
{
	#region ORM Base

	public static partial class ORM
	{
		#region Events

		/// <summary>
		/// Handler shape that receives the affected instance typed as object; both delegates share
		/// this signature and differ only by name.
		/// </summary>
		public delegate void ObjectChanged (object changedObject);
		public delegate void ObjectUpdated (object updatedObject);

		#endregion

		#region DataSetToObjects

		public static partial class ObjectFactory
		{
			#region Objects

			/// <summary>
			/// Builds a List from a query run on the caller's transaction, using the attribute
			/// mapping of classType passed through Core.ModifyDynamicalBindings with
			/// dynamicalValues. Only the query is checked here; transaction goes to
			/// Core.ExecuteDataReader as given. Because the third parameter is NameValuePair[], a
			/// call such as GetObjects(q, t, null, tx) matches this overload and the AfterAssigment
			/// and CustomObjectInitializer ones equally, so it needs a cast to compile.
			/// </summary>
			public static List<Object> GetObjects (string query, Type classType, NameValuePair[] dynamicalValues,
				IDbTransaction transaction)
			{
				// Null is tested first so the Length read cannot throw; both null and "" end in
				// the same ArgumentException, while a whitespace string such as " " has Length 1
				// and passes.
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				// C# evaluates arguments left to right, so the query executes before the mapping
				// is built and modified; an exception from the mapping calls surfaces after the
				// query has already run.
				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, transaction), classType,
						Core.ModifyDynamicalBindings (classType, Core.GetMappingByAttributes (classType),
							dynamicalValues));
			}

			/// <summary>
			/// Same flow as the overload above, but the mapping comes from Core.GetMappingBySet for
			/// the set named propertiesSetName instead of from the type's attributes.
			/// </summary>
			public static List<Object> GetObjects (string query, Type classType, string propertiesSetName, NameValuePair[] dynamicalValues, IDbTransaction transaction)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, transaction), classType,
						Core.ModifyDynamicalBindings (classType, Core.GetMappingBySet (classType, propertiesSetName),
							dynamicalValues));
			}

			/// <summary>
			/// The target type is the runtime type of sourceObject, so a derived instance maps and
			/// builds the derived type; the object itself, not name-value pairs, is what
			/// Core.ModifyDynamicalBindings receives.
			/// </summary>
			public static List<Object> GetObjects (string query, Object sourceObject, IDbTransaction transaction)
			{
				// Must come before GetType, which would otherwise throw NullReferenceException;
				// with sourceObject null and query empty at once, the caller gets
				// ArgumentNullException rather than ArgumentException.
				if (sourceObject == null)
				{
					throw new ArgumentNullException ("sourceObject");
				}

				Type classType = sourceObject.GetType ();

				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, transaction), classType,
						Core.ModifyDynamicalBindings (Core.GetMappingByAttributes (classType), sourceObject));
			}

			/// <summary>
			/// Here classType is given separately and sourceObject only feeds the bindings, so the
			/// built type and the source object's type may differ.
			/// </summary>
			public static List<Object> GetObjects (string query, Type classType, string propertiesSetName,
				Object sourceObject, IDbTransaction transaction)
			{
				if (sourceObject == null)
				{
					throw new ArgumentNullException ("sourceObject");
				}

				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, transaction), classType,
						Core.ModifyDynamicalBindings (Core.GetMappingBySet (classType, propertiesSetName),
							sourceObject));
			}

			/// <summary>
			/// From this overload on, transaction must also be non-null, and the attribute mapping
			/// is used as is, without dynamic bindings.
			/// </summary>
			public static List<Object> GetObjects (string query, Type classType, IDbTransaction transaction)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				if (transaction == null)
				{
					throw new ArgumentNullException ("transaction");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, transaction), classType,
						Core.GetMappingByAttributes (classType));
			}

			/// <summary>
			/// The AfterAssigment hook goes to the builder with the attribute mapping; when and how
			/// it is invoked is decided inside Core.CreateObjectsByDataReader.
			/// </summary>
			public static List<Object> GetObjects (string query, Type classType, AfterAssigment afterAssigment, IDbTransaction transaction)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				if (transaction == null)
				{
					throw new ArgumentNullException ("transaction");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, transaction), classType,
						afterAssigment, Core.GetMappingByAttributes (classType));
			}

			/// <summary>
			/// Same as above with a CustomObjectInitializer in place of AfterAssigment.
			/// </summary>
			public static List<Object> GetObjects (string query, Type classType, CustomObjectInitializer customObjectInitializer, IDbTransaction transaction)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				if (transaction == null)
				{
					throw new ArgumentNullException ("transaction");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, transaction), classType,
						customObjectInitializer, Core.GetMappingByAttributes (classType));
			}

			/// <summary>
			/// Takes both hooks; in every Core call the hooks precede the mapping argument, creator
			/// first and after-assignment second.
			/// </summary>
			public static List<Object> GetObjects (string query, Type classType, CustomObjectCreator customObjectCreator, AfterAssigment afterAssigment, IDbTransaction transaction)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				if (transaction == null)
				{
					throw new ArgumentNullException ("transaction");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, transaction), classType, 
						customObjectCreator, afterAssigment, Core.GetMappingByAttributes (classType));
			}

			/// <summary>
			/// The property-set overloads from here to the connection forms mirror the attribute
			/// ones above, swapping in Core.GetMappingBySet(classType, propertiesSetName).
			/// </summary>
			public static List<Object> GetObjects (string query, Type classType, string propertiesSetName, AfterAssigment afterAssigment, IDbTransaction transaction)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				if (transaction == null)
				{
					throw new ArgumentNullException ("transaction");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, transaction), classType,
						afterAssigment, Core.GetMappingBySet (classType, propertiesSetName));
			}

			public static List<Object> GetObjects (string query, Type classType, string propertiesSetName, CustomObjectCreator customObjectCreator, IDbTransaction transaction)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				if (transaction == null)
				{
					throw new ArgumentNullException ("transaction");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, transaction), classType, 
						customObjectCreator, Core.GetMappingBySet (classType, propertiesSetName));
			}

			public static List<Object> GetObjects (string query, Type classType, string propertiesSetName, CustomObjectInitializer customObjectInitializer, IDbTransaction transaction)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				if (transaction == null)
				{
					throw new ArgumentNullException ("transaction");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, transaction), classType,
						customObjectInitializer, Core.GetMappingBySet (classType, propertiesSetName));
			}

			public static List<Object> GetObjects (string query, Type classType, string propertiesSetName, CustomObjectCreator customObjectCreator, AfterAssigment afterAssigment, IDbTransaction transaction)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				if (transaction == null)
				{
					throw new ArgumentNullException ("transaction");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, transaction), classType,
						customObjectCreator, afterAssigment, Core.GetMappingBySet (classType, propertiesSetName));
			}

			/// <summary>
			/// Connection form: the query runs through Core.ExecuteDataReader(query, connection)
			/// and nothing here opens or closes the connection, so its state and lifetime stay with
			/// the caller, unlike the query-based indexed methods below, which call Open
			/// themselves.
			/// </summary>
			public static List<Object> GetObjects (string query, Type classType, string propertiesSetName, CustomObjectCreator customObjectCreator, IDbConnection connection)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				if (connection == null)
				{
					throw new ArgumentNullException ("connection");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, connection), classType, 
						customObjectCreator, Core.GetMappingBySet (classType, propertiesSetName));
			}

			public static List<Object> GetObjects (string query, Type classType, string propertiesSetName, CustomObjectInitializer customObjectInitializer, IDbConnection connection)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				if (connection == null)
				{
					throw new ArgumentNullException ("connection");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, connection), classType,
						customObjectInitializer, Core.GetMappingBySet (classType, propertiesSetName));
			}

			public static List<Object> GetObjects (string query, Type classType, string propertiesSetName, CustomObjectCreator customObjectCreator, AfterAssigment afterAssigment, IDbConnection connection)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				if (connection == null)
				{
					throw new ArgumentNullException ("connection");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, connection), classType, 
						customObjectCreator, afterAssigment, Core.GetMappingBySet (classType, propertiesSetName));
			}

			#region Indexed

			/// <summary>
			/// Indexed form: the Core overload taking indexColumnName builds the Dictionary and
			/// decides each entry's key. Query-based variants like this one create a fresh
			/// connection from DataProvider.GetNewDbConnection, so they take no caller transaction
			/// and see only what that new connection can see.
			/// </summary>
			public static Dictionary<Object, Object> GetIndexedObjects (string query, string indexColumnName, Type classType)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				// Declared outside the using block so the value assigned inside can still be
				// returned after the connection is disposed.
				Dictionary<Object, Object> result = null;

				// The using block disposes the connection even when Open, the query or the builder
				// throws; on success the explicit Close runs first.
				using (IDbConnection connection = DataProvider.GetNewDbConnection ())
				{
					// The connection has to be open before Core.ExecuteDataReader runs the query
					// on it.
					connection.Open ();

					// A Dictionary is fully built by the time the builder returns, so the result
					// stays usable after the connection is disposed.
					result = Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, connection),
						indexColumnName, classType, Core.GetMappingByAttributes (classType));

					connection.Close ();
				}

				return result;
			}

			/// <summary>
			/// Attribute mapping adjusted with the name-value pairs, as in the first list overload,
			/// but on a connection of its own.
			/// </summary>
			public static Dictionary<Object, Object> GetIndexedObjects (string query, string indexColumnName,
				Type classType,
				NameValuePair[] dynamicalValues)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				Dictionary<Object, Object> result = null;

				using (IDbConnection connection = DataProvider.GetNewDbConnection ())
				{
					connection.Open ();

					result = Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, connection),
						indexColumnName, classType, Core.ModifyDynamicalBindings (classType,
							Core.GetMappingByAttributes (classType),
							dynamicalValues));

					connection.Close ();
				}

				return result;
			}

			/// <summary>
			/// The target type and the dynamic bindings both come from sourceObject, whose runtime
			/// type decides which class is mapped and built.
			/// </summary>
			public static Dictionary<Object, Object> GetIndexedObjects (string query, string indexColumnName,
				Object sourceObject)
			{
				Type classType = sourceObject.GetType ();

				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				Dictionary<Object, Object> result = null;

				using (IDbConnection connection = DataProvider.GetNewDbConnection ())
				{
					connection.Open ();

					result =
						Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, connection), indexColumnName,
							classType,
							Core.ModifyDynamicalBindings (Core.GetMappingByAttributes (classType), sourceObject));

					connection.Close ();
				}

				return result;
			}

			/// <summary>
			/// In this signature and the sourceObject one below, propertiesSetName comes before
			/// classType, while the hook overloads further down take classType first.
			/// </summary>
			public static Dictionary<Object, Object> GetIndexedObjects (string query, string indexColumnName,
				string propertiesSetName,
				Type classType,
				NameValuePair[] dynamicalValues)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				Dictionary<Object, Object> result = null;

				using (IDbConnection connection = DataProvider.GetNewDbConnection ())
				{
					connection.Open ();

					result = Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, connection),
						indexColumnName, classType, Core.ModifyDynamicalBindings (classType,
							Core.GetMappingBySet (classType,
								propertiesSetName),
							dynamicalValues));

					connection.Close ();
				}

				return result;
			}

			/// <summary>
			/// Property-set mapping with bindings taken from sourceObject; the set is looked up on
			/// the runtime type of that object.
			/// </summary>
			public static Dictionary<Object, Object> GetIndexedObjects (string query, string indexColumnName,
				string propertiesSetName, Object sourceObject)
			{
				Type classType = sourceObject.GetType ();

				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				Dictionary<Object, Object> result = null;

				using (IDbConnection connection = DataProvider.GetNewDbConnection ())
				{
					connection.Open ();

					result =
						Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, connection), indexColumnName,
							classType,
							Core.ModifyDynamicalBindings (Core.GetMappingBySet (classType, propertiesSetName),
								sourceObject));

					connection.Close ();
				}

				return result;
			}

			/// <summary>
			/// Hook variants on a private connection: the hooks pass through unchanged and no
			/// dynamic bindings are applied.
			/// </summary>
			public static Dictionary<Object, Object> GetIndexedObjects (string query, string indexColumnName,
				Type classType, AfterAssigment afterAssigment)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				Dictionary<Object, Object> result = null;

				using (IDbConnection connection = DataProvider.GetNewDbConnection ())
				{
					connection.Open ();

					result =
						Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, connection), indexColumnName,
							classType, afterAssigment, Core.GetMappingByAttributes (classType));

					connection.Close ();
				}

				return result;
			}

			public static Dictionary<Object, Object> GetIndexedObjects (string query, string indexColumnName,
				Type classType, CustomObjectInitializer customObjectInitializer)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				Dictionary<Object, Object> result = null;

				using (IDbConnection connection = DataProvider.GetNewDbConnection ())
				{
					connection.Open ();

					result =
						Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, connection), indexColumnName,
							classType, customObjectInitializer, Core.GetMappingByAttributes (classType));

					connection.Close ();
				}

				return result;
			}

			public static Dictionary<Object, Object> GetIndexedObjects (string query, string indexColumnName,
				Type classType, CustomObjectCreator customObjectCreator, AfterAssigment afterAssigment)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				Dictionary<Object, Object> result = null;

				using (IDbConnection connection = DataProvider.GetNewDbConnection ())
				{
					connection.Open ();

					result =
						Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, connection), indexColumnName,
							classType, customObjectCreator, afterAssigment, Core.GetMappingByAttributes (classType));

					connection.Close ();
				}

				return result;
			}

			public static Dictionary<Object, Object> GetIndexedObjects (string query, string indexColumnName,
				Type classType, string propertiesSetName, AfterAssigment afterAssigment)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				Dictionary<Object, Object> result = null;

				using (IDbConnection connection = DataProvider.GetNewDbConnection ())
				{
					connection.Open ();

					result =
						Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, connection), indexColumnName,
							classType, afterAssigment, Core.GetMappingBySet (classType, propertiesSetName));

					connection.Close ();
				}

				return result;
			}

			public static Dictionary<Object, Object> GetIndexedObjects (string query, string indexColumnName,
				Type classType, string propertiesSetName, CustomObjectCreator customObjectCreator)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				Dictionary<Object, Object> result = null;

				using (IDbConnection connection = DataProvider.GetNewDbConnection ())
				{
					connection.Open ();

					result =
						Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, connection), indexColumnName,
							classType, customObjectCreator, Core.GetMappingBySet (classType, propertiesSetName));

					connection.Close ();
				}

				return result;
			}

			public static Dictionary<Object, Object> GetIndexedObjects (string query, string indexColumnName,
				Type classType, string propertiesSetName, CustomObjectInitializer customObjectInitializer)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				Dictionary<Object, Object> result = null;

				using (IDbConnection connection = DataProvider.GetNewDbConnection ())
				{
					connection.Open ();

					result =
						Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, connection), indexColumnName,
							classType, customObjectInitializer, Core.GetMappingBySet (classType, propertiesSetName));

					connection.Close ();
				}

				return result;
			}

			/// <summary>
			/// Fullest query-based indexed form: property-set mapping plus both a custom creator
			/// and an after-assignment hook, on its own connection.
			/// </summary>
			public static Dictionary<Object, Object> GetIndexedObjects (string query,
				string indexColumnName,
				Type classType,
				string propertiesSetName,
				CustomObjectCreator customObjectCreator,
				AfterAssigment afterAssigment)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				Dictionary<Object, Object> result = null;

				using (IDbConnection connection = DataProvider.GetNewDbConnection ())
				{
					connection.Open ();

					result =
						Core.CreateObjectsByDataReader (Core.ExecuteDataReader (query, connection), indexColumnName, 
							classType, customObjectCreator, afterAssigment,
							Core.GetMappingBySet (classType, propertiesSetName));

					connection.Close ();
				}

				return result;
			}

			/// <summary>
			/// Command-based indexed variants execute the caller's command through
			/// Core.ExecuteDataReader(command) and neither open nor close anything, so the
			/// command's connection and any transaction must be set up by the caller.
			/// </summary>
			public static Dictionary<Object, Object> GetIndexedObjects (IDbCommand command, string indexColumnName,
				Type classType,
				NameValuePair[] dynamicalValues)
			{
				// The || short-circuits, so a null command raises ArgumentException before
				// CommandText is read; an empty CommandText, Length 0, gives the same exception.
				if ((command == null) || (command.CommandText.Length == 0))
				{
					throw new ArgumentException ("Argument 'command' has wrong value!");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (command), indexColumnName, classType,
						Core.ModifyDynamicalBindings (classType, Core.GetMappingByAttributes (classType),
							dynamicalValues));
			}

			/// <summary>
			/// Bindings and target type both come from sourceObject, here applied to the attribute
			/// mapping of its runtime type.
			/// </summary>
			public static Dictionary<Object, Object> GetIndexedObjects (IDbCommand command, string indexColumnName,
				Object sourceObject)
			{
				Type classType = sourceObject.GetType ();

				if ((command == null) || (command.CommandText.Length == 0))
				{
					throw new ArgumentException ("Argument 'command' has wrong value!");
				}


				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (command), indexColumnName, classType,
						Core.ModifyDynamicalBindings (Core.GetMappingByAttributes(classType), sourceObject));
			}

			/// <summary>
			/// Name-value bindings applied to the property-set mapping; as in the query form,
			/// propertiesSetName precedes classType.
			/// </summary>
			public static Dictionary<Object, Object> GetIndexedObjects (IDbCommand command, string indexColumnName,
				string propertiesSetName, Type classType,
				NameValuePair[] dynamicalValues)
			{
				if ((command == null) || (command.CommandText.Length == 0))
				{
					throw new ArgumentException ("Argument 'command' has wrong value!");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (command), indexColumnName, classType,
						Core.ModifyDynamicalBindings (classType, Core.GetMappingBySet (classType, propertiesSetName),
							dynamicalValues));
			}

			public static Dictionary<Object, Object> GetIndexedObjects (IDbCommand command, string indexColumnName,
				string propertiesSetName, Object sourceObject)
			{
				Type classType = sourceObject.GetType ();

				if ((command == null) || (command.CommandText.Length == 0))
				{
					throw new ArgumentException ("Argument 'command' has wrong value!");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (command), indexColumnName, classType,
						Core.ModifyDynamicalBindings (Core.GetMappingBySet (classType, propertiesSetName), sourceObject));
			}

			/// <summary>
			/// Attribute mapping used unmodified, with no hooks and no bindings.
			/// </summary>
			public static Dictionary<Object, Object> GetIndexedObjects (IDbCommand command, string indexColumnName,
				Type classType)
			{
				if ((command == null) || (command.CommandText.Length == 0))
				{
					throw new ArgumentException ("Argument 'command' has wrong value!");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (command), indexColumnName, classType,
						Core.GetMappingByAttributes (classType));
			}

			public static Dictionary<Object, Object> GetIndexedObjects (IDbCommand command, string indexColumnName,
				Type classType,
				AfterAssigment afterAssigment)
			{
				if ((command == null) || (command.CommandText.Length == 0))
				{
					throw new ArgumentException ("Argument 'command' has wrong value!");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (command), indexColumnName, classType,
						afterAssigment, Core.GetMappingByAttributes (classType));
			}

			/// <summary>
			/// The only overload in this class that pairs a hook with modified bindings: the
			/// initializer reaches the builder alongside a mapping adjusted from sourceObject,
			/// whose runtime type is also the target type.
			/// </summary>
			public static Dictionary<Object, Object> GetIndexedObjects (IDbCommand command, string indexColumnName,
				Object sourceObject,
				CustomObjectInitializer customObjectInitializer)
			{
				Type classType = sourceObject.GetType ();

				if ((command == null) || (command.CommandText.Length == 0))
				{
					throw new ArgumentException ("Argument 'command' has wrong value!");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (command), indexColumnName, classType,
						customObjectInitializer,
						Core.ModifyDynamicalBindings (Core.GetMappingByAttributes (classType), sourceObject));
			}

			public static Dictionary<Object, Object> GetIndexedObjects (IDbCommand command, string indexColumnName,
				Type classType,
				CustomObjectInitializer customObjectInitializer)
			{
				if ((command == null) || (command.CommandText.Length == 0))
				{
					throw new ArgumentException ("Argument 'command' has wrong value!");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (command), indexColumnName, classType,
						customObjectInitializer, Core.GetMappingByAttributes (classType));
			}

			public static Dictionary<Object, Object> GetIndexedObjects (IDbCommand command, string indexColumnName,
				Type classType,
				CustomObjectCreator customObjectCreator, AfterAssigment afterAssigment)
			{
				if ((command == null) || (command.CommandText.Length == 0))
				{
					throw new ArgumentException ("Argument 'command' has wrong value!");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (command), indexColumnName, classType,
						customObjectCreator, afterAssigment, Core.GetMappingByAttributes (classType));
			}

			public static Dictionary<Object, Object> GetIndexedObjects (IDbCommand command, string indexColumnName,
				Type classType, string propertiesSetName,
				AfterAssigment afterAssigment)
			{
				if ((command == null) || (command.CommandText.Length == 0))
				{
					throw new ArgumentException ("Argument 'command' has wrong value!");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (command), indexColumnName, classType,
						afterAssigment, Core.GetMappingBySet (classType, propertiesSetName));
			}

			public static Dictionary<Object, Object> GetIndexedObjects (IDbCommand command, string indexColumnName,
				Type classType, string propertiesSetName,
				CustomObjectCreator
					customObjectCreator)
			{
				if ((command == null) || (command.CommandText.Length == 0))
				{
					throw new ArgumentException ("Argument 'command' has wrong value!");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (command), indexColumnName, classType,
						customObjectCreator, Core.GetMappingBySet (classType, propertiesSetName));
			}

			public static Dictionary<Object, Object> GetIndexedObjects (IDbCommand command, string indexColumnName,
				Type classType, string propertiesSetName,
				CustomObjectInitializer
					customObjectInitializer)
			{
				if ((command == null) || (command.CommandText.Length == 0))
				{
					throw new ArgumentException ("Argument 'command' has wrong value!");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (command), indexColumnName, classType,
						customObjectInitializer, Core.GetMappingBySet (classType, propertiesSetName));
			}

			/// <summary>
			/// Fullest command-based form: property-set mapping with both creator and
			/// after-assignment hook.
			/// </summary>
			public static Dictionary<Object, Object> GetIndexedObjects (IDbCommand command, string indexColumnName,
				Type classType, string propertiesSetName,
				CustomObjectCreator customObjectCreator,
				AfterAssigment afterAssigment)
			{
				if ((command == null) || (command.CommandText.Length == 0))
				{
					throw new ArgumentException ("Argument 'command' has wrong value!");
				}

				return
					Core.CreateObjectsByDataReader (Core.ExecuteDataReader (command), indexColumnName, classType,
						customObjectCreator, afterAssigment, Core.GetMappingBySet (classType, propertiesSetName));
			}

			#endregion

			#endregion

			#region FillObject

			/// <summary>
			/// Fills an existing object from a query instead of creating new ones, and returns the
			/// name-to-value Dictionary produced by Core.FillObjectByDataReader. The query text
			/// first goes through Core.MetaQueryToSql with objectToFill and its runtime type, and
			/// the returned SQL is what runs, on a connection this method opens and disposes.
			/// </summary>
			public static Dictionary<string, object> FillObjectQuery (string query, Object objectToFill)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				if (objectToFill == null)
				{
					throw new ArgumentNullException ("objectToFill");
				}

				Dictionary<string, object> result = null;

				using (IDbConnection connection = DataProvider.GetNewDbConnection ())
				{
					connection.Open ();

					// The connection is already open when MetaQueryToSql runs, since it is
					// evaluated as the innermost argument after Open; if it throws, the using
					// block still disposes the connection.
					result = Core.FillObjectByDataReader (Core.ExecuteDataReader (Core.MetaQueryToSql (query, objectToFill, objectToFill.GetType ()), connection),
						objectToFill);

					connection.Close ();
				}

				return result;
			}

			/// <summary>
			/// Same translation and fill on the caller's connection, which is neither opened nor
			/// closed here.
			/// </summary>
			public static Dictionary<string, object> FillObjectQuery (string query, Object objectToFill,
				IDbConnection connection)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException ("Argument 'query' has wrong value!");
				}

				if (objectToFill == null)
				{
					throw new ArgumentNullException ("objectToFill");
				}

				return Core.FillObjectByDataReader (Core.ExecuteDataReader (Core.MetaQueryToSql (query, 
					objectToFill, objectToFill.GetType ()), connection), objectToFill);
			}

			/// <summary>
			/// Transaction form; unlike the connection form, a null transaction is rejected before
			/// any query work.
			/// </summary>
			public static Dictionary<string, object> FillObjectQuery(string query, Object objectToFill, 
				IDbTransaction transaction)
			{
				if ((query == null) || (query.Length == 0))
				{
					throw new ArgumentException("Argument 'query' has wrong value!");
				}

				if (objectToFill == null)
				{
					throw new ArgumentNullException("objectToFill");
				}

				if (transaction == null)
				{
					throw new ArgumentNullException("transaction");
				}

				return Core.FillObjectByDataReader(Core.ExecuteDataReader(Core.MetaQueryToSql(query, 
					objectToFill, objectToFill.GetType()), transaction), objectToFill);
			}

			/// <summary>
			/// Executes the command text as set, skipping the Core.MetaQueryToSql step the query
			/// forms apply, then fills objectToFill from the reader.
			/// </summary>
			public static Dictionary<string, object> FillObject(IDbCommand command, Object objectToFill)
			{
				if ((command == null) || (command.CommandText.Length == 0))
				{
					throw new ArgumentException("Argument 'query' has wrong value!");
				}

				if (objectToFill == null)
				{
					throw new ArgumentNullException("objectToFill");
				}

				return Core.FillObjectByDataReader(Core.ExecuteDataReader(command), objectToFill);
			}

			#endregion FillObject
		}

		#endregion
	}

	#endregion ORM Base
}
