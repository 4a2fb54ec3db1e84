using DRADELIN.Validator.Validation;

namespace DRADELIN.Controls.Forms
{
    /// <summary>
    /// One row of frmMessage's validation list: the field's title and its error on the danger
    /// colour.
    /// </summary>
    public class ctrlValidationPanel : ctrlInfoPanel
    {
        public ctrlValidationPanel(FieldValidResult field)
        {
            Title = field.FieldTitle;
            Value = field.ErrorDesription;
            SmallFontValue = true;
            DataValueType = DataValueTypes.Danger;
            Field = field;
        }

        public FieldValidResult Field { get; }
    }
}
