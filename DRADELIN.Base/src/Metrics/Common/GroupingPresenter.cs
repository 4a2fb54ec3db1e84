/*
 * Turns flat rows into a tree. Each row is a value paired with a list of grouping keys, and all
 * lists must be the same length. CreateFromPlainData groups the rows by the key at startIndex and
 * recurses on each group. At the last key position, a node stores values under that key instead of
 * having children. A node holds either data or children, never both, and IsLeaf stays null until
 * AddData or AddChild is called. Example: rows (5, ["A","x"]) and (7, ["A","y"]) give a root with
 * child "A", whose data is x→5 and y→7.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Base.Metrics.Common
{
    public class GroupingPresenter<T>
    {
        /// <summary>
        /// Признак листового значения
        /// </summary>
        public bool? IsLeaf { get; private set; }
        /// <summary>
        /// Данные
        /// </summary>
        private Dictionary<string, T> Data { get; } = new Dictionary<string, T>();
        /// <summary>
        /// Дочерние элементы
        /// </summary>
        private Dictionary<string, GroupingPresenter<T>> Children { get; } = new Dictionary<string, GroupingPresenter<T>>();

        public static GroupingPresenter<T> CreateFromPlainData(List<Tuple<T, List<string>>> data, int startIndex = 0)
        {
            if (null == data)
            {
                throw new ArgumentNullException(nameof(data));
            }
            // An empty list returns an empty node with IsLeaf null, and startIndex is never
            // checked.
            if (0 >= data.Count)
            {
                return new GroupingPresenter<T>();
            }

            var expectedLength = data[0].Item2?.Count;
            // When the first key list is null, the lifted comparison with null is false, so this
            // check passes and the next one rejects the input.
            if (0 > startIndex || expectedLength <= startIndex)
            {
                throw new ArgumentException("0 > startIndex || expectedLength <= startIndex");
            }
            if (!expectedLength.HasValue)
            {
                throw new ArgumentException("!ecpectedLength.HasValue");
            }
            // Every row must have a non-null key list of the same length as the first row's list.
            if (data.Any(t => null == t.Item2 || t.Item2.Count != expectedLength))
            {
                throw new ArgumentException("data.Any(t => null == t.Item2 || t.Item2.Count != expectedLength)");
            }

            var result = new GroupingPresenter<T>();
            if ((expectedLength - 1) == startIndex)
            {
                foreach (var d in data)
                {
                    // Two rows with the same full key path make Data.Add throw ArgumentException.
                    result.AddData(d.Item2[startIndex], d.Item1);
                }
            }
            else
            {
                // GroupBy keeps the order in which keys first appear. A null key forms a group,
                // but Children.Add then throws ArgumentNullException.
                foreach (var g in data.GroupBy(d => d.Item2[startIndex]))
                {
                    result.AddChild(g.Key, CreateFromPlainData(g.ToList(), startIndex + 1));
                }
            }

            return result;
        }

        /// <summary>
        /// Добавляет данные
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void AddData(string key, T value)
        {
            // Adding data discards any children, so a node never mixes the two kinds of content.
            Children.Clear();
            Data.Add(key, value);
            IsLeaf = true;
        }
        /// <summary>
        /// Добавляет вложенный элемент
        /// </summary>
        /// <param name="key"></param>
        /// <param name="child"></param>
        public void AddChild(string key, GroupingPresenter<T> child)
        {
            // Adding a child discards any stored values, the mirror of AddData.
            Data.Clear();
            Children.Add(key, child);
            IsLeaf = false;
        }

        /// <summary>
        /// Returns the live dictionary, so adding data while a caller enumerates it breaks that
        /// enumeration.
        /// </summary>
        public IEnumerable<KeyValuePair<string, T>> GetData()
        {
            return Data;
        }

        public IEnumerable<KeyValuePair<string, GroupingPresenter<T>>> GetChildren()
        {
            return Children;
        }
    }
}
