/*
 * Form contract: SetComplexValue supplies a JsonObject and edit mode, and ComplexValue returns it.
 */
namespace LANBEREX.Fields
{
    public interface IComplexForm
    {
        void SetComplexValue(JsonObject complexValue, ContextObject context, IFieldsContainer fieldsContainer, bool editModeEnabled);
        JsonObject ComplexValue { get; }
    }
}
