/*
 * Holds one value of a fixed-width record and reformats it by field type whenever Value is
 * assigned. The constructor stores type, length and decimal length before routing the initial
 * value through the Value setter, so construction and later assignments follow the same rules.
 * Strings are right-padded with spaces, numbers left-padded with zeros, decimals split into
 * integer and fraction parts, and dates written as yyyyMMdd or eight spaces. ToXMLField and
 * ToString expose the formatted text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace DRADELIN.Common.Services.OKB
{
    public class OKBField
    {

        private OKBFieldType _fieldType { get; set; }
        private string _value = "";
        private int _length;
        private int _decimalLength;


        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                switch (_fieldType)
                {
                    case OKBFieldType.String:
                        _value = FillString(value, _length);
                        break;
                    case OKBFieldType.Numeric:
                        _value = SetNumericField(value, _length);
                        break;
                    case OKBFieldType.Decimal:
                        _value = SetDecimalField(value, _length, _decimalLength);
                        break;
                    case OKBFieldType.Date:
                        // A non-empty date string is stored as given, without a length check or
                        // reformatting.
                        if (string.IsNullOrEmpty(value))
                            _value = FillString("", 8);
                        else
                            _value = value;
                        break;
                    default:
                        _value = value;
                        break;
                }
            }
        }


        public OKBField(OKBFieldType type, object value, int length = 1, int decimalLength = 1)
        {
            _fieldType = type;
            _length = length;

            // Only Decimal fields need a positive decimal length; other types ignore it.
            if (_fieldType == OKBFieldType.Decimal && decimalLength <= 0)
                throw new ArgumentException($"Значение decimalLength должно быть больше нуля, указано: { decimalLength }");

            _decimalLength = decimalLength;

            // The setter reads _length and _decimalLength, so both are assigned before any Value
            // assignment below.
            if (_fieldType == OKBFieldType.Date)
            {
                // A boxed DateTime is formatted here; any other object, including a date string,
                // falls through to ToString.
                if (value?.GetType() == typeof(DateTime))
                {
                    Value = ((DateTime?)value).Value.ToString("yyyyMMdd");
                    return;
                }
            }

            if(value != null)
                Value = value.ToString();
            else
                Value = "";
        }

        /// <summary>
        /// Adds one filler per missing character, appended when alingLeft is true, otherwise
        /// prepended: "12" with length 5, "0", false gives "00012". Longer input throws.
        /// </summary>
        protected string FillString(string val, int requredLength, string filler = " ", bool alingLeft = true)
        {
            CheckLengthOutOfRange(val, requredLength);
            if (val.Length != requredLength)
            {
                for (int i = val.Length; i < requredLength; i++)
                    val = alingLeft ? val + filler : filler + val;
            }
            return val;
        }

        protected bool CheckLengthOutOfRange(string val, int requiredLength)
        {
            if (val.Length > requiredLength)
                throw new Exception($"Длина не должна превышать { requiredLength } символов. Указанное значение: { val }");
            return true;
        }

        public string SetNumericField(string value, int requiredLength)
        {
            CheckLengthOutOfRange(value, requiredLength);
            // A leading minus keeps its place and zeros go after it: "-5" with length 4 pads "5"
            // to "005" and gives "-005".
            if (value.Length < requiredLength)
                value = value.StartsWith("-")
                    ? "-" + FillString(value.Substring(1), requiredLength - 1, "0", false)
                    : FillString(value, requiredLength, "0", false);
            return value;
        }

        public string SetDecimalField(string value, int requiredLength, int requredDecimalLength)
        {
            if (Base.Utils.CommonTools.GetDecimal(value) == decimal.MinValue)
                throw new Exception("Неверно указано значение");

            List<string> buffer = new List<string>();
            // Both '.' and ',' separate the fraction; a value without one gets fraction "0".
            buffer.AddRange(value.Split(new char[] { '.', ',' }));
            if (buffer.Count() < 2)
                buffer.Add("0");
            // Example with length 4 and two decimals: "12.5" becomes "0012" and "50", giving
            // "0012.50"; "1.239" is cut, not rounded, to "0001.23". Only the exact string "0"
            // takes the all-zero branch, e.g. length 3 gives "000.00".
            if (value != "0")
            {
                value = SetNumericField(buffer[0], requiredLength);

                if (buffer[1].Length < requredDecimalLength)
                    value = value + "." + FillString(buffer[1], requredDecimalLength, "0", true);
                else if (buffer[1].Length > requredDecimalLength)
                    value = value + "." + buffer[1].Substring(0, requredDecimalLength);
                else
                    value = value + "." + buffer[1];
            }
            else
            {
                value = FillString(value, requiredLength, "0", false);
                value = value + "." + FillString("", requredDecimalLength, "0", true);
            }
            return value;
        }

        /// <summary>
        /// The element is created by the document but not appended; the caller must insert it.
        /// </summary>
        public XmlElement ToXMLField(XmlDocument document, string attributeValue, string elementName = "a", string attributeName = "n")
        {
            XmlElement nElement = document.CreateElement(elementName);
            nElement.SetAttribute(attributeName, attributeValue);
            nElement.InnerText = Value;            
            return nElement;
        }

        public override string ToString()
        {
            return Value;
        }
    }
       
}
