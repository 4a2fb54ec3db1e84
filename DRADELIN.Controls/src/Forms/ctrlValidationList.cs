/*
 * Lists validation results in a details view: assigning Fields stores the list and adds one row
 * per result whose State is not OK, holding the field title, the error description and, in Tag,
 * the result itself.
 */
using System.Linq;
using System.Windows.Forms;
using DRADELIN.Validator.Validation;
using System.Collections.Generic;

namespace DRADELIN.Controls.Forms
{
	/// <summary>
	/// Класс для вывода списка полей с ошибками валидации
	/// </summary>
	public partial class ctrlValidationList : UserControl
	{
		private List<FieldValidResult> _fields;
		public ctrlValidationList()
		{
			InitializeComponent();
		}

		public List<FieldValidResult> Fields
		{
			set
			{
				_fields = value;
				FillList();
			}
		}

		private void FillList()
		{
			// Rows are only appended and never cleared, so assigning Fields twice lists earlier
			// results again.
			List<FieldValidResult> validationFields = _fields.Where(f => f.State != FieldValidStates.OK).ToList();
			foreach (var vField in validationFields)
			{
				ListViewItem item = lstFieds.Items.Add(vField.FieldTitle);
				item.SubItems.Add(vField.ErrorDesription);
				item.Tag = vField;
			}
		}
	}
}
