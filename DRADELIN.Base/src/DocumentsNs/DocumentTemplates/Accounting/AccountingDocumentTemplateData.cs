/*
 * Carries the accounting data that a template stores as JSON: the document type, a reason text and
 * the ids of its pay categories.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DRADELIN.Base.DocumentsNs.DocumentTemplates.Accounting
{
	public class AccountingDocumentTemplateData
	{
		[JsonProperty("AccountingDocumentType")]
		public AccountingDocumentTypes AccountingDocumentType { get; set; }

		[JsonProperty("DocumentReason")]
		public string DocumentReason { get; set; }

		[JsonProperty("PayCategories")]
		public IEnumerable<long> PayCategories
		{
			get { return _payCategories; }
			set
			{
				// Clearing first makes assignment replace the list rather than append to it, and a
				// null value leaves the list empty, so the getter never returns null.
				_payCategories.Clear();
				_payCategories.AddRange(value ?? Enumerable.Empty<long>());
			}
		}

		[JsonIgnore]
		private readonly List<long> _payCategories = new List<long>();
	}
}
