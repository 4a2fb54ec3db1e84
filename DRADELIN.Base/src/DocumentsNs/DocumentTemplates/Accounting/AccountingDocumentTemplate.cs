/*
 * Specializes the template proxy for accounting data. A new instance is typed as accounting, and
 * the cloning constructor copies an existing template record.
 */
namespace DRADELIN.Base.DocumentsNs.DocumentTemplates.Accounting
{
	public class AccountingDocumentTemplate : DocumentTemplateProxy<AccountingDocumentTemplateData>
	{
		public AccountingDocumentTemplate()
		{
			DocumentTemplateType = DocumentTemlateTypes.Accounting;
		}

		public AccountingDocumentTemplate(DocumentTemplate clone) : base(clone)
		{
		}
	}
}
