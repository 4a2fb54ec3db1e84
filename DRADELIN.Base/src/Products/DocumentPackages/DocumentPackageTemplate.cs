/*
 * Wraps a core item as a document template whose code, version, client type and all-types flag sit
 * in generic property slots, and builds the template file name from them.
 */
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Utils;
using DRADELIN.Validator;

namespace DRADELIN.Base.Products.DocumentPackages
{
	public class DocumentPackageTemplate : CoreValues
	{
		public string DocumentTitle
		{
			get => _item.Title;
		}


		public string TemplateCode
		{
			get => GetStringPropertyValue("strValue0");
			set => SetProperty("strValue0", value);
		}

		public long TemplateCurrentVersion
		{
			get => GetLongPropertyValue("intValue0");
			set => SetProperty("intValue0", value);
		}


		public ClientLegalStatusTypes ClientType
		{
			get => (ClientLegalStatusTypes)GetLongPropertyValue("intValue1");
			set => SetProperty("intValue1", (long)value);
		}

		public bool UsingToAllClientTypes
		{
			get => GetBoolPropertyValue("boolValue0");
			set => SetProperty("boolValue0", value);
		}


		public string CurrentTemplateFile
		{
			get
			{
				var result = TemplateCode;
				// The client type goes into the name only when the template is not shared by all
				// types; e.g. code "A", type 2, version 3 gives "A_type2_3.docx", or "A_3.docx"
				// when shared.
				if (!UsingToAllClientTypes) { result += "_type" + (long)ClientType; }
				result += "_" + TemplateCurrentVersion + ".docx";

				return result;
			}
		}
	}
}
