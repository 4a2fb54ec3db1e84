/*
 * Search criteria for finding clients: a phone number with an option to match only the main phone,
 * a set of legal types, passport series and number, tax numbers, contract number, integration id
 * and a nullable birth date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using DRADELIN.Base.Clients;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
	public class GetClientsInputDto
	{
		[JsonProperty("PhoneNumber")]
		public string PhoneNumber { get; set; }

		[JsonProperty("MainPhoneOnly")]
		public bool MainPhoneOnly { get; set; } = false;

		/// <summary>
		/// Copies its input into a private list; null gives an empty list, so the getter never
		/// returns null and an omitted filter reads as an empty set.
		/// </summary>
		[JsonProperty("ClientTypes")]
		public IEnumerable<ClientLegalTypes> ClientTypes
		{
			get { return _clientTypes; }
			set
			{
				_clientTypes.Clear();
				_clientTypes.AddRange(value ?? Enumerable.Empty<ClientLegalTypes>());
			}
		}

		[JsonIgnore]
		private readonly List<ClientLegalTypes> _clientTypes = new List<ClientLegalTypes>();

		[JsonProperty("PassportSeries")]
		public string PassportSeries { get; set; }

		[JsonProperty("PassportNumber")]
		public string PassportNumber { get; set; }

		[JsonProperty("Inn")]
		public string Inn { get; set; }

		[JsonProperty("Ogrn")]
		public string Ogrn { get; set; }

		[JsonProperty("ContractNumber")]
		public string ContractNumber { get; set; }

		[JsonProperty("IntegrationId")]
		public string IntegrationId { get; set; }

		[JsonProperty("BirthDate")]
		public DateTime? BirthDate { get; set; }
	}
}
