/*
 * Contract for a control that edits a JsonObject complex value: SetComplexValue hands it the
 * value, context, container and read-only flag, and IsChanged and ValueChanged report edits.
 */
namespace LANBEREX.Fields
{
    public interface IComplexControl
    {
        void SetComplexValue(JsonObject complexValue, ContextObject context, IFieldsContainer fieldsContainer, bool readOnly); 
        void SetField(Field field);
        JsonObject ComplexValue { get; }
        bool ReadOnly { get; set; }
        bool IsChanged { get; }
        ContextObject Context { get; set; }
        IFieldsContainer FieldsContainer { get; set; }

        int FixedHeight { get; }

        event System.EventHandler ValueChanged;
    }
}
