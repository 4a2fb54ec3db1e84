/*
 * Credit history request contract. There is a short synchronous form and two asynchronous forms
 * that also take a certificate serial, a company, business identifiers, okato and oksm codes, and
 * a cancellation token. All three return an NbkiResponse.
 */
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Companies;
using DRADELIN.Services.Nbki.DataModel.SimpleModel;
using Address = DRADELIN.Base.Classes.Address;

namespace DRADELIN.Base.Nbki
{
	public interface IService
	{
		/// <summary>
		/// Only this form has a default argument: livingAddress may be omitted and is then null.
		/// </summary>
		NbkiResponse MakeCreditHistoryRequest(
			Consent consent,
			Fio name,
			System.DateTime birthDate,
			PassportFull passport,
			Address livingAddress = null
		);

		/// <summary>
		/// Every argument is required, including the CancellationToken.
		/// </summary>
		Task<NbkiResponse> MakeCreditHistoryRequestAsync(
			string certSerial,
			Company company,
			Consent consent,
			Fio name,
			System.DateTime birthDate,
			PassportFull passport,
			Address livingAddress,
			Business business,
			BusinessTin tin,
			BusinessOgrn ogrn,
			string okato,
			string oksm,
			CancellationToken ct
		);

		/// <summary>
		/// Same as the method above, plus individual entrepreneur data passed before the business
		/// data.
		/// </summary>
		Task<NbkiResponse> MakeQBCHRequestAsync(
			string certSerial,
			Company company,
			Consent consent,
			Fio name,
			System.DateTime birthDate,
			PassportFull passport,
			Address livingAddress,
			IndividualEnterpreteurData ip,
			Business business,
			BusinessTin tin,
			BusinessOgrn ogrn,
			string okato,
			string oksm,
			CancellationToken ct
		);
	}
}
