using System;
using System.Collections.Generic;
using System.Linq;
using OBBELOR.Libs;
using DRADELIN.Base.Clients.Agreement;

namespace DRADELIN.Base.Clients
{
	public static class Extensions
	{
		/// <summary>
		/// Действующие договоры-согласия клиента с юр. лицом: отмеченные активными; при onCurrentDate -
		/// начавшиеся и не закончившиеся на сегодня (дата окончания не задана - бессрочный); при
		/// непустом dogNumber - только по этому договору
		/// </summary>
		public static IEnumerable<ClientAgreement> GetActive(this IEnumerable<ClientAgreement> agreements, long companyId,
			bool onCurrentDate = true, string dogNumber = "")
		{
			if (agreements == null)
				return Enumerable.Empty<ClientAgreement>();
			var today = DateTime.Now.Date;
			return agreements.Where(x => x != null && x.Active && x.CompanyId == companyId
				&& (!onCurrentDate || (x.DateFrom.Date <= today && (x.DateTo <= DateTime2.MinSystemDate || x.DateTo.Date >= today)))
				&& (string.IsNullOrEmpty(dogNumber) || x.DogNumber == dogNumber));
		}
	}
}
