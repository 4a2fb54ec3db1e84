/*
 * Wraps a core catalog item as a dictionary entry by mapping named properties onto the item's
 * generic slots. Title and IsSystem come from the item itself, while code, colour, index, interval
 * borders and four extra values go through the base class's property getters and setters under
 * names such as "strValue0" or "intValue1". ToDto and StaticValue copy the current values into new
 * objects on each call, so editing those copies leaves the item unchanged. Setters change only the
 * wrapped item; DictInfo saves it by calling UpdateCoreItem after setting them.
 */
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.CoreLink;

namespace DRADELIN.Base.Dictionaries
{
    public class DictValue : CoreValues
    {
        public DictValue() { }

        /// <summary>
        /// Title and IsSystem read and write _item directly; the other properties go through the
        /// base class's property accessors.
        /// </summary>
        public DictValue(Item item) : base(item) { }

        /// <summary>
        /// Сериализует в транспортный объект DTO 
        /// </summary>
        /// <returns></returns>
        public DictValueDto ToDto()
        {

            // Unlike StaticValue, the DTO also carries the interval borders and all four extra
            // values.
            var dto = new DictValueDto
            {
                Title = Title,
                Code = Code,
                ColorCode = ColorCode,
                Index = Index,
                IsSystem = IsSystem,
                LeftBorder = LeftBorder,
                RightBorder = RightBorder,
                Value1 = Value1,
                Value2 = Value2,
                Value3 = Value3,
                Value4 = Value4,
            };

            return dto;

        }

        public string Title
        {
            get
            {
                return _item.Title;
            }
            set
            {
                _item.Title = value;
            }
        }

        public override string ToString()
        {
            return Title;
        }

        public bool IsSystem
        {
            get
            {
                return _item.IsSystem;
            }
            set
            {
                _item.IsSystem = value;
            }
        }

        public string Code
        {
            get
            {
                // Code is kept in "strValue0"; DictInfo lowercases it for its lookups.
                return GetStringPropertyValue("strValue0");
            }
            set
            {
                SetProperty("strValue0", value);
            }
        }

        public string ColorCode
        {
            get
            {
                return GetStringPropertyValue("strValue1");
            }
            set
            {
                SetProperty("strValue1", value);
            }
        }

        public long Index
        {
            get
            {
                // Index in "intValue0" is the sort key for DictInfo.Resort and the base for
                // GetNextIndex.
                return GetLongPropertyValue("intValue0");
            }
            set
            {
                SetProperty("intValue0", value);
            }
        }

        public long LeftBorder
        {
            get
            {
                // LeftBorder and RightBorder, in "intValue1" and "intValue2", are used by
                // DictInfo.GetIntervalValue as an exclusive lower and inclusive upper bound.
                return GetLongPropertyValue("intValue1");
            }
            set
            {
                SetProperty("intValue1", value);
            }
        }

        public long RightBorder
        {
            get
            {
                return GetLongPropertyValue("intValue2");
            }
            set
            {
                SetProperty("intValue2", value);
            }
        }

        public double Value1
        {
            get
            {
                // Value1 and Value2 use "floatValue1" and "floatValue2", while Value3 and Value4
                // use "strValue2" and "strValue3", because "strValue0" and "strValue1" are taken
                // by Code and ColorCode.
                return GetDoublePropertyValue("floatValue1");
            }
            set
            {
                SetProperty("floatValue1", value);
            }
        }

        public double Value2
        {
            get
            {
                return GetDoublePropertyValue("floatValue2");
            }
            set
            {
                SetProperty("floatValue2", value);
            }
        }

        public string Value3
        {
            get
            {
                return GetStringPropertyValue("strValue2");
            }
            set
            {
                SetProperty("strValue2", value);
            }
        }

        public string Value4
        {
            get
            {
                return GetStringPropertyValue("strValue3");
            }
            set
            {
                SetProperty("strValue3", value);
            }
        }

        /// <summary>
        /// базовый статический элемент справочника, определяющий атрибуты
        /// </summary>
        public DictValueStatic StaticValue
        {
            get
            {
                // Builds a new object on each get, copying only code, title, colour, index and the
                // system flag; the borders and extra values are left out.
                var res = new DictValueStatic()
                {
                    Code = Code,
                    Title = Title,
                    ColorCode = ColorCode,
                    Index = Index,
                    IsSystem = IsSystem
                };
                return res;
            }
        }
    }
}
