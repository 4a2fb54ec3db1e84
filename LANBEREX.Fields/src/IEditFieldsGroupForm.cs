/*
 * Form contract that renders one FieldGroup, optionally read-only or without a header, and exposes
 * it.
 */
namespace LANBEREX.Fields
{
    public interface IEditFieldsGroupForm
    {
        void RenderGroup(FieldGroup Group, ContextObject context, IFieldsContainer fieldsContainer, bool readOnly, bool hideHeader);
        FieldGroup Group { get; }
    }
}
