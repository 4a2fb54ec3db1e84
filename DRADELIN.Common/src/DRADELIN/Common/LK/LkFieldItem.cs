/*
 * Wraps a stored item as a personal cabinet field. Tag, Name and Description map to the string
 * alias properties strValue0, strValue1 and strValue2, and IsEnable maps to boolValue0. Each
 * string setter stores null as an empty string.
 */
using System;

using DRADELIN.Base.Common.CoreLink;
using Tortalor.Aquilon2.Core;

namespace DRADELIN.Common.LK
{
    /// <summary>
    /// Поле для Личного кабинета
    /// </summary>
    public class LkFieldItem : CoreValues
    {
        public LkFieldItem(Item item) : base(item)
        {
        }

        public string Tag
        {
            get { return _item.AliasProperties["strValue0"].StringValue; }
            set { _item.AliasProperties["strValue0"].StringValue = value ?? string.Empty; }
        }

        public string Name
        {
            get { return _item.AliasProperties["strValue1"].StringValue; }
            set { _item.AliasProperties["strValue1"].StringValue = value ?? string.Empty; }
        }

        public string Description
        {
            get { return _item.AliasProperties["strValue2"].StringValue; }
            set { _item.AliasProperties["strValue2"].StringValue = value ?? string.Empty; }
        }

        public bool IsEnable
        {
            get { return GetBoolPropertyValue("boolValue0"); }
            set { SetProperty("boolValue0", value); }
        }

        public string SearchPattern
        {
            get
            {
                // Lowercases the three texts and joins them with no separator. For example, Tag
                // "Ab", Name "C" and an empty Description give "abc", so a searched substring can
                // span two fields.
                return Tag.ToLower()
                    + Name.ToLower()
                    + Description.ToLower();
            }
        }

        public override string ToString()
        {
            // Returns Name, so string conversions of the field show its name.
            return Name;
        }
    }
}
