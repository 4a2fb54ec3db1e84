/*
 * Carries one client's data for the JSON API under the listed property names: identity, legal
 * type, name, passport, phones, addresses, tax numbers, bonus card and balance sums. ClientName
 * and ClientPassport are nested objects. Phones are kept in a private read-only list that the
 * Phones setter refills, so the list instance never changes and a null assignment leaves it empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using DRADELIN.Base.Classes;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto
{
	public class ClientDto
	{
		[JsonProperty("ClientType")]
		public ClientTypes ClientType { get; set; }

		[JsonProperty("ClientLegalType")]
		public ClientLegalTypes ClientLegalType { get; set; }

		[JsonProperty("Name")]
		public ClientName Name { get; set; }//"name": "Иванов Иван Иванович",

		[JsonProperty("Passport")]
		public ClientPassport Passport { get; set; }
		
		/// <summary>
		/// Defaults to -1, as does NotificationPhoneIndex, until a value is set or deserialized.
		/// </summary>
		[JsonProperty("MainPhoneIndex")]
		public int MainPhoneIndex { get; set; } = -1;

		[JsonProperty("NotificationPhoneIndex")]
		public int NotificationPhoneIndex { get; set; } = -1;

		[JsonProperty("RAddress")]
		public string RAddress { get; set; }

		[JsonProperty("LAddress")]
		public string LAddress { get; set; }

		public string ClientCategory { get; set; } = "";

		[JsonProperty("BirthDate")]
		public DateTime? BirthDate { get; set; }

		[JsonProperty("Inn")]
		public string Inn { get; set; }

		[JsonProperty("Ogrn")]
		public string Ogrn { get; set; }

		[JsonProperty("CompanyName")]
		public string CompanyName { get; set; }

		[JsonProperty("OperationWarning")]
		public string OperationWarning { get; set; } = "";

		[JsonProperty("IntegrationId")]
		public string IntegrationId { get; set; }

		[JsonProperty("Phones")]
		public IEnumerable<string> Phones
		{
			get { return _phones; }
			// Copies the incoming sequence into _phones instead of storing it, so later changes to
			// the caller's collection do not appear here; null clears the list rather than making
			// it null.
			set
			{
				_phones.Clear();
				_phones.AddRange(value ?? Enumerable.Empty<string>());
			}
		}

		[JsonProperty("Discount")]
		public double Discount { get; set; }

		[JsonProperty("DebitorString")]
		public string DebitorString { get; set; } = "";

		[JsonProperty("CodeWord")]
		public string CodeWord { get; set; } = "";
		
		[JsonProperty("MessageDeliveryType")]
		public string MessageDeliveryType { get; set; } = "";

		[JsonProperty("BonusCard")]
		public BonusCard BonusCard { get; set; }



		[JsonProperty("ClientCreated")]
		public bool ClientCreated { get; set; } //был ли создан новый клиент или найден существующий

		[JsonProperty("TotalBalanceSumSt")]
		public decimal TotalBalanceSumSt { get; set; } //общий баланс со скидкой собираем тоже здесь, чтобы каждый раз не делать доп запрос

		[JsonProperty("ClientAccountBalanceSumSt")]
		public decimal ClientAccountBalanceSumSt { get; set; }

		[JsonProperty("ClientBonusesBalanceSumSt")]
		public decimal ClientBonusesBalanceSumSt { get; set; }

		//текущий незарегистрированный баланс 
		[JsonProperty("OperationBalanceSumSt")]
		public decimal OperationBalanceSumSt { get; set; }


		/// <summary>
		/// Backing list for Phones, kept out of JSON so phones are written only once through the
		/// property.
		/// </summary>
		[JsonIgnore]
		private readonly List<string> _phones = new List<string>();

		/// <summary>
		/// 0 - male, 1 - female, -1 - not specified
		/// </summary>
		[JsonProperty("Gender")]
		public int Gender { get; set; }
	}

	/// <summary>
	/// Holds the name parts plus a Result string; nothing here links Result to the parts, so each
	/// one is set on its own.
	/// </summary>
	public class ClientName
	{
		[JsonProperty("FirstName")]
		public string FirstName { get; set; }

		[JsonProperty("LastName")]
		public string LastName { get; set; }

		[JsonProperty("Patronimic")]
		public string Patronimic { get; set; }

		[JsonProperty("Result")]
		public string Result { get; set; }
	}

	/// <summary>
	/// IssueDate is nullable, so a missing date stays null rather than becoming a default DateTime.
	/// </summary>
	public class ClientPassport
	{
		[JsonProperty("Citizenship")]
		public string Citizenship { get; set; }
		[JsonProperty("Series")]
		public string Series { get; set; }
		[JsonProperty("Number")]
		public string Number { get; set; }
		[JsonProperty("IssueDate")]
		public DateTime? IssueDate { get; set; }
	}
}
