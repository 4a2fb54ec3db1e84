/*
 * Maps template type values to display labels. A null value or any unlisted member returns the
 * catch-all label, and the non-nullable overload forwards to the nullable one.
 */
namespace DRADELIN.Base.DocumentsNs.DocumentTemplates.View
{
	public static class DocumentTemplateExtensions
	{
		public static string ToBaseViewRepresentation(this DocumentTemlateTypes? instance)
		{
			if (instance != null)
				switch (instance)
				{
					case DocumentTemlateTypes.PrintingForm:
						return "Печатная форма";

					case DocumentTemlateTypes.Accounting:
						return "Бухгалтерский документ";
				}

			return "Неважно";
		}

		public static string ToBaseViewRepresentation(this DocumentTemlateTypes instance)
		{
			return ((DocumentTemlateTypes?)instance).ToBaseViewRepresentation();
		}
	}
}
