/*
 * Plain transfer shapes for a field. Field.ToDto fills them, including computed flags such as
 * IsChanged and IsDamaged, and Field.FromDto reads them back while ignoring those flags and
 * MacroFieldType. For a complex field, ComplexValue carries the deserialized object and
 * ComplexType its type.
 */
namespace LANBEREX.Fields
{
    public class BaseFieldDTO
    {
        public System.Type ComplexType { get; set; }
        public object ComplexValue { get; set; }
        public string Title = "";
        public string Code = "";

        /// <summary>
        /// Per-property fields of a complex value. When set, Field.FromDto rebuilds the object from
        /// the DTO's Value and ComplexType, loads these into it, and its JSON replaces the one
        /// built from ComplexValue.
        /// </summary>
        public System.Collections.Generic.List<FieldDTO> SubFields;
    }
    public class FieldDTO : BaseFieldDTO
    {
        public string FieldType = "";
        public MacroFieldTypes MacroFieldType { get; set; } = MacroFieldTypes.Unknown;
        public string Value { get; set; } = "";
        public bool IsComplex { get; set; }
        public string AviableValues { get; set; } = "";
        public string DefaultValue { get; set; } = "";
        public string DamagesValue { get; set; } = "";
        public string Validator { get; set; } = "";
        public string Lng = "";

        public bool IsRequired { get; set; }
        public bool Disabled { get; set; }
        public byte Size { get; set; }
        public bool IsFill { get; set; }
        public int Order { get; set; }
        public bool Up { get; set; }
        public bool IsNextProcess { get; set; }
        public bool IsControl { get; set; }
        public bool IsDamaged { get; set; }
        public bool IsChanged { get; set; }
        public bool IsValueChanged { get; set; }
        public bool IsEstablished { get; set; }
        public bool LFOV { get; set; } = true;
    }
}
