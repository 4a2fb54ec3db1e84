/*
 * Maps accounting document type values to display labels. A null value or any unlisted member
 * falls back to one catch-all label, and the non-nullable overload forwards to the nullable one.
 */
namespace DRADELIN.Base.DocumentsNs.DocumentTemplates.Accounting.View
{
	public static class AccountingDocumentTemplateExtension
	{
		public static string ToBaseViewRepresentation(this AccountingDocumentTypes? instance)
		{
			if (instance != null)
				switch (instance.Value)
				{
					case AccountingDocumentTypes.Rko:
						return "РКО";

					case AccountingDocumentTypes.Pko:
						return "ПКО";

					case AccountingDocumentTypes.PayRequest:
						return "Платежное поручение";
				}

			return "Неважно";
		}

		public static string ToBaseViewRepresentation(this AccountingDocumentTypes instance)
		{
			return ((AccountingDocumentTypes?)instance).ToBaseViewRepresentation();
		}
	}
}
