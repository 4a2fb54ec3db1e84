using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;

namespace Tortalor.KORM
{
	/// <summary>
	/// Specifies some options for class mapping.
	/// </summary>
	public sealed class ClassMap : Attribute
	{
		/// <summary>
		/// Empty by default, so DefaultTable is not null when the parameterless constructor is
		/// used.
		/// </summary>
		private string _defaultTable ="";

		/// <summary>
		/// Initializes new instance of ClassMap
		/// </summary>
		public ClassMap()
		{
		}

		/// <summary>
		/// Initializes new instance of ClassMap.
		/// </summary>
		/// <param name="defaultTable"></param>
		public ClassMap(string defaultTable)
		{
			// Stored as given, so a null argument makes DefaultTable return null.
			this._defaultTable = defaultTable;
		}

		/// <summary>
		/// Specifies default table for class.
		/// </summary>
		public string DefaultTable
		{
			get{ return _defaultTable;}
		}
	}
	/// <summary>
	/// Specifies some options for property mapping.
	/// <para>Use [PropertyMap] as first [] beside properties declaration.
	/// you could specify as many as you want 
	/// because they are AllowMultiple.</para>
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited=false, AllowMultiple=true)] 
	public sealed class PropertyMap : Attribute
	{
		/// <summary>
		/// Rename and Set default to empty strings rather than null.
		/// </summary>
		private string _rename = "";
		private string _set = "";
		private bool _ignoreProperty = false;
		/// <summary>
		/// Holds the default value of OrderByType until it is assigned.
		/// </summary>
		private OrderByType _orderBy;
		private bool _isKeyColumn = false;

		/// <summary>
		/// Initializes new instance of PropertyMap.
		/// </summary>
		public PropertyMap()
		{
		}

		/// <summary>
		/// Specifies wether the actual property has to be ignored from mapping or not.
		/// </summary>
		public bool Ignore
		{
			get {return _ignoreProperty;}
			set {_ignoreProperty=value;}
		}

	    /// <summary>
	    /// Specifies rename relation column name for property. 
	    /// this will be used for loading or dumping rows from or to dataset 
	    /// and also will be used for creating sqlstring.
	    /// By default it uses property.Name
	    /// </summary>
	    public string Rename
	    {
		    get
		    {
			    return this._rename;
		    }
		    set
		    {
			    this._rename = value;
		    }
	    }

		/// <summary>
		/// Specifies SetName for property mapping. SetName is used to filter properties before doing
		/// ORMap Operations on them like save,load and etc...
		/// </summary>
		public string Set
		{
			get {return _set;}
			set {_set= value;}
		}

		/// <summary>
		/// Specifies Rows Order for loading from dataset that will be Ascending or Descending by column binding.
		/// </summary>
		public OrderByType OrderBy
		{
			get {return _orderBy;}
			set {_orderBy = value;}
		}

		/// <summary>
		/// Specifies wether the property is a key column.
		/// </summary>
		public bool IsKeyColumn
		{
			get {return _isKeyColumn;}
			set {_isKeyColumn=value;}
		}
	}
	/// <summary>
	/// Defines a class for storing property name and column binding.
	/// <para> note: PropertyName and DataColumnName is CaseSensitive</para>
	/// </summary>
	[Obsolete]
	public class Bunch
	{
		private string _propertyName="";
		private string _dataColumnName="";
		/// <summary>
		/// Property name.
		/// </summary>
		public string PropertyName
		{
			get{return _propertyName;}
			set{_propertyName=value;}
		}
		/// <summary>
		/// Relation column name.
		/// </summary>
		public string DataColumnName
		{
			get{return _dataColumnName;}
			set{_dataColumnName=value;}
		}
		/// <summary>
		/// Initializes new instance of Bunch class.
		/// </summary>
		public Bunch()
		{}
		/// <summary>
		/// Initializes new instance of Bunch class.
		/// </summary>
		/// <param name="propertyName">property name</param>
		/// <param name="dataColumnName">relation column name</param>
		public Bunch(string propertyName, string dataColumnName)
		{
			_propertyName = propertyName;
			_dataColumnName = dataColumnName;
		}

		/// <summary>
		/// Transforms array of bindings to dictionary.
		/// </summary>
		/// <param name="classType">Class type</param>
		/// <param name="bunches">Array of bindings</param>
		/// <returns>Dictionary of columns to PropertyInfo instances.</returns>
		public static Dictionary<string,PropertyInfo> ToClassBindings(Type classType, Bunch[]bunches)
		{
			Dictionary<string, PropertyInfo> dict=new Dictionary<string,PropertyInfo>();
			// A null bunches array throws NullReferenceException here. An empty array gives an
			// empty dictionary.
			foreach(Bunch b in bunches)
			{
				// Dictionary.Add throws ArgumentException when two bunches share a DataColumnName,
				// so column names must be unique under case-sensitive comparison. GetProperty
				// returns null when no public property has that name, and the null is stored as
				// the value.
				dict.Add(b.DataColumnName, classType.GetProperty(b.PropertyName));
			}
			return dict;
		}
		/// <summary>
		/// Transforms dictionary of bindings to array of bunches.
		/// </summary>
		/// <param name="classType">Class type</param>
		/// <param name="bindings">Dictionary of bindings</param>
		/// <returns>Array of bindings</returns>
		public static Bunch[] FromClassBindings(Type classType, Dictionary<string,PropertyInfo>bindings)
		{
			List<Bunch> bunches=new List<Bunch>();
			foreach(KeyValuePair<string,PropertyInfo>bind in bindings)
			{
				// Each PropertyInfo must be non-null because its Name is read. The classType
				// argument is not used.
				bunches.Add(new Bunch(bind.Value.Name, bind.Key));
			}
			return bunches.ToArray();
		}

		/// <summary>
		/// Gets a collection of array bindings.
		/// </summary>
		/// <param name="classType"></param>
		/// <returns></returns>
		public static List<Bunch> GetDefaultBunches(Type classType)
		{
			List<Bunch>list=new List<Bunch>();
			// Keys are column names and values are properties, so each bunch pairs the property
			// name with its column key.
			Dictionary<string, PropertyInfo>dInfo =ORM.Core.GetMappingByAttributes(classType);
			foreach(string str in dInfo.Keys)
			{
				list.Add(new Bunch(dInfo[str].Name, str));
			}
			return list;
		}

		/// <summary>
		/// Gets a collection of array bindings by specifying SetName..
		/// </summary>
		/// <param name="classType"></param>
		/// <param name="setName"></param>
		/// <returns></returns>
		public static List<Bunch> GetDefaultBunches(Type classType, string setName)
		{
			List<Bunch>list=new List<Bunch>();
			Dictionary<string, PropertyInfo>dInfo =ORM.Core.GetMappingBySet(classType, setName);
			foreach(string str in dInfo.Keys)
			{
				list.Add(new Bunch(dInfo[str].Name, str));
			}
			return list;
		}
	}
	/// <summary>
	/// Defines a custom object that stores multiple key-value pairs that can be retrieved by index or by key. The key is specified as a string. 
	/// The collection also provides two properties that return the list of all keys and the list of all values.
	/// </summary>
	public class Map
	{
		private Hashtable _hashtable;
		private bool _isHashtableMode;
		private string[] _keys;
		private object[] _values;
		/// <summary>
		/// gets or sets a value that specifies wether it is using hashtable for boosting while getting an item by string key.
		/// </summary>
		public bool IsOptimized
		{
			get {return _isHashtableMode;}
			set
			{
				if(value && _hashtable==null)
					OptimizeIt();
				_isHashtableMode = value;
			}
		}
		/// <summary>
		/// Holds keys of map.
		/// </summary>
		public string[] Keys
		{
			get{return _keys;}
		}
		/// <summary>
		/// Holds values of map.
		/// </summary>
		public object[] Values
		{
			get{return _values;}
		}
		/// <summary>
		/// Initializes new instance of Map class.
		/// </summary>
		/// <param name="keys">array of string that represents keys that will initially store in map.</param>
		/// <param name="values">array of object that represents values that will initially store in map.</param>
		public Map(string[] keys, object[] values)
		{
			if(keys==null)
			{
				throw new ArgumentNullException("Expected no null value for argument 'keys'.");
			}
			else if(values==null)
			{
				throw new ArgumentNullException("Expected no null value for argument 'values'.");
			}
			else if(keys.Length!=values.Length)
			{
				throw new ArgumentException("Size of 'keys' and 'values' arrays must be equal. ");
			}
			else
			{
				// The arrays are kept by reference, not copied. Later changes the caller makes to
				// them show through Keys, Values and the lookups.
				_keys = keys;
				_values = values;
			}
		}
		/// <summary>
		/// Gets value of item stored in map by key.
		/// </summary>
		/// <param name="str">key of item</param>
		/// <returns></returns>
		public object this[string str]
		{
			get
			{
				// In hashtable mode, a missing key yields null, as Hashtable does.
				if(_isHashtableMode)
					return this._hashtable[str];
				else
				{
					for(int i=0;i<_keys.Length;i++)
					{
						// String equality is ordinal and case-sensitive. When keys repeat, the
						// first matching position wins.
						if(str==_keys[i])
						{
							return _values[i];
						}
					}
					throw new ArgumentException("The are no item with name '" + str  + "' in the map.");
				}
			}
		}
		/// <summary>
		/// Gets value of item stored in map by index.
		/// </summary>
		/// <param name="index">index of item</param>
		/// <returns></returns>
		public object this[int index]
		{
			get
			{
				// The index is a position in Values. Keys has the same length, so the same index
				// names its key.
				if(index>=0 && index<_values.Length)
					return _values[index];
				else
					throw new ArgumentOutOfRangeException();
			}
		}
		/// <summary>
		/// Gets a value that indeces wether the specified string key is exists or not.
		/// </summary>
		/// <param name="key">key name to be search</param>
		/// <returns></returns>
		public bool Contains(string key)
		{
			if(_isHashtableMode)
				return _hashtable.ContainsKey(key);
			else
			{
				for(int i=0;i<_keys.Length;i++)
				{
					if(key==_keys[i])
					{
						return true;
					}
				}
				return false;
			}
		}
		/// <summary>
		/// Optimizes map for grabbing items in loops faster by converting collections of Key-Value 
		/// to a Hashtable Object.
		/// </summary>
		public void OptimizeIt()
		{
			// Returns early when hashtable mode is already on, so the table is not rebuilt.
			if(_isHashtableMode)
				return;
			else
			{
				_hashtable = new Hashtable();
				for(int i=0;i<_keys.Length;i++)
				{
					// Hashtable.Add throws on a duplicate or null key, so this step needs unique,
					// non-null keys. The values are captured at this point, and later edits to the
					// arrays do not reach the hashtable.
					_hashtable.Add(_keys[i],_values[i]);
				}
			}
		}
	}
}
