/*
 * Wraps a database Item and exposes its stored properties as typed values: the line number comes
 * from the item's Title, the alias from its Description, and the rest from alias-keyed properties.
 * Setters route through SetProperty, which does nothing when the item or the property key is
 * absent. MainFilial and AdditionalFilials are kept as text and parsed on every read, the latter
 * as a space-separated list of numbers.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Base.Telephony
{
    public class LineNumberAlias
    {
        /// <summary>
        /// Underlying record; may be null, in which case the filial and text getters return empty
        /// values and all setters are no-ops.
        /// </summary>
        public Item DbItem;

        public long? MainFilial
        {
            get
            {
                if (DbItem == null)
                    return null;

                // Empty or non-numeric stored text yields null rather than an exception.
                if (long.TryParse(GetStringPropertyValue("MainFilial") ?? "", out long r))
                    return r;
                else
                    return null;
            }
            set
            {
                if (DbItem == null)
                    return;

                if (!value.HasValue)
                {
                    // Clearing stores an empty string, which the getter then reads back as null.
                    SetProperty(nameof(MainFilial), "");
                    return;
                }

                SetProperty(nameof(MainFilial), value.Value.ToString());
            }
        }

        public List<long> AdditionalFilials
        {
            get
            {
                var r = new List<long>();
                if (DbItem == null)
                    return r;

                // Splits on spaces and drops empty pieces, so "12  7 x" yields "12", "7", "x"; the
                // non-numeric "x" is then skipped by the parse below, giving [12, 7].
                foreach (var v in (GetStringPropertyValue(nameof(AdditionalFilials)) ?? "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()))
                {
                    if (long.TryParse(v, out long lr))
                        r.Add(lr);
                }

                return r;
            }
            set
            {
                if (DbItem == null)
                    return;

                if (value == null)
                {
                    SetProperty(nameof(AdditionalFilials), "");
                    return;
                }

                // For example [3, 5] is stored as "3 5"; an empty list stores "", just like null.
                SetProperty(nameof(AdditionalFilials), string.Join(" ", value));
            }
        }

        public string LineNumber
        {
            get
            {
                if (DbItem != null)
                    return DbItem.Title;
                else
                    return "";
            }
        }

        public string Alias
        {
            get
            {
                if (DbItem != null)
                    return DbItem.Description;
                else
                    return "";
            }
        }

        public bool DontUseBySource
        {
            get { return (DbItem.AliasProperties["boolValue0"] as BooleanProperty).TypedValue; }
            set { SetProperty("boolValue0", value); }
        }

        public TypeLineNumberAlias TypeLineNumber
        {
            get { return (TypeLineNumberAlias)(DbItem.AliasProperties["intValue0"] as IntegerProperty).TypedValue; }
            // The enum is stored as its numeric value and cast back in the getter.
            set { SetProperty("intValue0", (long)value); }
        }

        public string ShortAlias
        {
            get { return (DbItem.AliasProperties["strValue0"] as StringProperty).TypedValue; }
            set { SetProperty("strValue0", value); }
        }

        public long LineSortIndex
        {
            get { return (DbItem.AliasProperties["intValue1"] as IntegerProperty).TypedValue; }
            set { SetProperty("intValue1", value); }
        }

        public LineNumberAlias(Item item)
        {
            DbItem = item;
        }

        /// <summary>
        /// Writes only when the item exists and has a property under this alias; otherwise the
        /// value is silently dropped.
        /// </summary>
        protected void SetProperty(string alias, object val)
        {
            if (DbItem != null && DbItem.AliasProperties.ContainsKey(alias))
            {
                DbItem.AliasProperties[alias].ObjectValue = val;
            }
        }

        /// <summary>
        /// Same as the alias overload, but looks the property up by its numeric id.
        /// </summary>
        protected void SetProperty(long id, object val)
        {
            if (DbItem != null && DbItem.Properties.ContainsKey(id))
            {
                DbItem.Properties[id].ObjectValue = val;
            }
        }

        /// <summary>
        /// Returns "" when there is no item.
        /// </summary>
        protected string GetStringPropertyValue(string alias)
        {
            var r = "";

            if (DbItem != null)
                r = DbItem.AliasProperties[alias].StringValue;

            return r;
        }
    }
}
