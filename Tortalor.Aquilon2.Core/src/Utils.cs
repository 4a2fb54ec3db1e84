/*
 * Helpers for copying lists and dictionaries while keeping null as null, for filtering a
 * dictionary by one boolean property of its values, for changing a database row's identity value,
 * and for combining HolderStatus values as bit flags. CloneDictionary produces a CDictionary, and
 * FilterCollection checks for ICloneable to choose between trimming a copy and building a new
 * dictionary. A clone from CloneDictionary therefore takes the copy-and-remove path when filtered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Reflection;
using Tortalor.KORM;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Principal;


namespace Tortalor.Aquilon2.Core
{
    [Serializable]
    public static class Utils
    {
        /// <summary>
        /// Dictionary that can copy itself through ICloneable, which is the test FilterCollection
        /// uses to pick its path.
        /// </summary>
        [Serializable]
        public class CDictionary<K, V> : Dictionary<K, V>, ICloneable, ISerializable
        {
            /// <summary>
            /// Passes SerializationInfo to the base Dictionary so this serializable type can be
            /// rebuilt on deserialization.
            /// </summary>
            protected CDictionary(SerializationInfo info, StreamingContext ctx) : base(info, ctx) { }
            public CDictionary() { }
            public CDictionary(int capacity) : base(capacity) { }

            /// <summary>
            /// Copies entries into a new dictionary sized to the current count, using the default
            /// key comparer; values are assigned as they are, so reference-type values are shared
            /// with the original.
            /// </summary>
            public object Clone()
            {
                CDictionary<K, V> newDict = new CDictionary<K, V>(this.Count);
                foreach (System.Collections.Generic.KeyValuePair<K, V> kvp in this)
                {
                    newDict.Add(kvp.Key, kvp.Value);
                }
                return newDict;
            }
        }

		/// <summary>
		/// Runs one SQL batch on the table named by item.LastInteractionTableName: identity insert
		/// is turned on so the ID column can be written, the row's ID changes from item.ID to
		/// newId, then identity insert is turned off. The in-memory item.ID is not changed here.
		/// </summary>
		public static void ChangeEntityId(DbItem item, long newId)
		{
			Tortalor.KORM.ORM.Core.ExecuteNonQuery(string.Format(@"
                SET IDENTITY_INSERT {0} ON; 
                UPDATE {0} SET ID = {1} WHERE ID = {2};
                SET IDENTITY_INSERT {0} OFF;", item.LastInteractionTableName, newId, item.ID));
		}

        // клонируем лист с учетом того, что есть нулл
        public static List<T> CloneList<T>(List<T> oldList) where T : ICloneable
        {
            // A null list gives null rather than an empty list; otherwise elements are cloned in
            // order, and a null element throws when Clone is called on it.
            if (oldList == null)
                return null;
            else
            {
                List<T> result = new List<T>();
                foreach (T item in oldList)
                    result.Add((T)item.Clone());
                return result;
            }
        }

        // клонируем ассоц.массив с учетом того, что есть нулл
        public static Dictionary<K, T> CloneDictionary<K, T>(this Dictionary<K, T> oldDict) where T : DbItem
        {
            // Null in, null out; keys are reused and each value is cloned and cast back to T.
            if (oldDict == null)
                return null;
            else
            {
                // Created as a CDictionary so the copy is ICloneable and FilterCollection later
                // trims a copy of it.
                Dictionary<K, T> result = new CDictionary<K, T>();
                foreach (KeyValuePair<K, T> item in oldDict)
                    result.Add(item.Key, (T)item.Value.Clone());

                return result;
            }
        }

        #region FilterCollection
        /// <summary>
        /// Keeps the entries whose property is true.
        /// </summary>
        public static Dictionary<K, T> FilterCollection<K, T>(Dictionary<K, T> dict, string filterProperyName)
        {
            return FilterCollection<K, T>(dict, filterProperyName, true);
        }

        /// <summary>
        /// Keeps entries whose boolean property equals condition; the name must exist as a property
        /// of T even for IsGlobal and IsMain, which are then read directly.
        /// </summary>
        public static Dictionary<K, T> FilterCollection<K, T>(Dictionary<K, T> dict, string filterProperyName, bool condition)
        {
            if (string.IsNullOrEmpty(filterProperyName))
                throw new ArgumentException("ObjectPropertyName");

            System.Reflection.PropertyInfo objPropInfo = typeof(T).GetProperty(filterProperyName);

            if (objPropInfo == null)
                throw new ArgumentException("Type '" + typeof(T).Name + "' has not  property with name '" + filterProperyName + "' that you post to method GetSubCollection in argument ObjectPropertyName.");

            Dictionary<K, T> Result = null;
            bool tmpBool = false;
            if (dict is System.ICloneable)
            {
                Result = (Dictionary<K, T>)(dict as ICloneable).Clone();
                // Holds keys to drop; only the first CurIndex slots are used. Example: condition
                // true, three entries, one with the property false, so one key is stored and later
                // removed from the copy.
                K[] tmpArray = new K[dict.Count];
                int CurIndex = 0;

                foreach (KeyValuePair<K, T> item in dict)
                {
                    switch (filterProperyName)
                    {
                        // Any value that is not a Property is read as a PropertiesGroup.
                        case "IsGlobal":
                            if (item.Value is Property)
                                tmpBool = (item.Value as Property).IsGlobal;
                            else
                                tmpBool = (item.Value as PropertiesGroup).IsGlobal;
                            break;
                        case "IsMain":
                            // A value that is not a Property counts as false, so with condition
                            // true it is dropped.
                            if (!(item.Value is Property))
                            { tmpBool = false; break; }
                            tmpBool = (item.Value as Property).IsMain;
                            break;
                        default:
                            {
                                // Any other name is read by reflection and cast to bool.
                                tmpBool = (bool)objPropInfo.GetValue(item.Value, null);
                                break;
                            }
                    }

                    if (tmpBool != condition)
                        tmpArray[CurIndex++] = item.Key;
                }

                for (int track = 0; track < CurIndex; track++)
                    Result.Remove(tmpArray[track]);
            }
            else
            {
                // A non-cloneable input gets a plain Dictionary holding only the matching entries,
                // with values shared with the input.
                Result = new Dictionary<K, T>();
                foreach (KeyValuePair<K, T> item in dict)
                {
                    switch (filterProperyName)
                    {
                        case "IsGlobal":
                            if (item.Value is Property)
                                tmpBool = (item.Value as Property).IsGlobal;
                            else
                                tmpBool = (item.Value as PropertiesGroup).IsGlobal;
                            break;
                        case "IsMain":
                            if (!(item.Value is Property))
                            { tmpBool = false; break; }
                            tmpBool = (item.Value as Property).IsMain;
                            break;
                        default:
                            {
                                tmpBool = (bool)objPropInfo.GetValue(item.Value, null);
                                break;
                            }
                    }

                    if (tmpBool == condition)
                        Result[item.Key] = item.Value;
                }
            }
            return Result;
        }
        #endregion

        public static HolderStatus SumStatus(HolderStatus src, HolderStatus dst)
        {
            // Union of the two flag sets.
            return src | dst;
        }
        public static HolderStatus SubStatus(HolderStatus src, HolderStatus dst)
        {
            // Clears from src every bit set in dst.
            return src & ~dst;
        }
        public static bool ContainsOne(HolderStatus src, HolderStatus dst)
        {
            // True when src and dst share at least one bit. Example: src 0101 and dst 0110 share
            // 0100, so true, while ContainsAll gives false because 0010 is not in src.
            return ((src & dst) > 0) ? true : false;
        }
        public static bool ContainsAll(HolderStatus src, HolderStatus dst)
        {
            // True when every bit of dst is set in src; a dst of zero always gives true.
            return ((src & dst) == dst) ? true : false;
        }
    }
}
