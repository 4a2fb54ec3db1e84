using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Finmonitoring.Classes
{
	/// <summary>
	/// The portal's dashboard answer listing the published editions of a list; the active edition
	/// is the one flagged IsActive.
	/// </summary>
	public class Catalogs
	{
		public bool IsError { get; set; }

		public List<CatalogRecord> Data { get; set; }

		public CatalogRecord ActiveRecord
		{
			get { return Data?.FirstOrDefault(x => x != null && x.IsActive); }
		}
	}
}
