/*
 * Keeps one process-wide list of bonus card type settings and finds the active type for a card
 * number or a profit amount. Init replaces the list from JSON, and GetStringData turns a list back
 * into JSON. CopyBonusTypesList hands out copies for editing. Both lookups skip disabled types.
 */
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Base.Money.BonusCardTypes
{
	public class BonusCardType
	{
		public BonusCardType()
		{

		}

		public string Id { get; set; } = "";

		public string Title { get; set; } = "";

		public decimal DiscountPercent { get; set; } = 0;

		public decimal BonusPercent { get; set; } = 0;

		public long BeginBonusSum { get; set; } = 0;

		public long BeginNumber { get; set; } = 0;

		public long EndNumber { get; set; } = 0;

		public bool Disabled { get; set; } = false;

		public bool BeginBonusEdit { get; set; } = false;

		public long ProfitBegin { get; set; } = 0;

		public long ProfitEnd { get; set; } = 0;

		/// <summary>
		/// Copies all eleven properties into a new instance, so a caller editing the copy leaves
		/// the shared CurrentTypes entries untouched.
		/// </summary>
		public BonusCardType Clone()
		{
			return new BonusCardType() {
				Id = Id,
				Title = Title,
				BeginBonusSum = BeginBonusSum,
				BonusPercent = BonusPercent,
				DiscountPercent = DiscountPercent,
				BeginNumber = BeginNumber,
				EndNumber = EndNumber,
				Disabled = Disabled,
				BeginBonusEdit = BeginBonusEdit,
				ProfitBegin = ProfitBegin,
				ProfitEnd = ProfitEnd

			};
		}
	}

	/// <summary>
	/// управление статическими настройками карт
	/// </summary>
	public class BonusCardTypesFactory
	{
		/// <summary>
		/// Shared by every caller in the process; Init swaps in a new list rather than editing this
		/// one.
		/// </summary>
		public static List<BonusCardType> CurrentTypes { get; set; } = new List<BonusCardType>();

		public static BonusCardType CreateNewCardType()
		{
			return new BonusCardType {
				Id = Guid.NewGuid().ToString()
			};
		}

		public static void Init(string typesData)
		{
			// Null or empty input gives an empty list without calling the deserializer.
			if (!string.IsNullOrEmpty(typesData)) {
				CurrentTypes = JsonConvert.DeserializeObject(typesData, typeof(List<BonusCardType>)) as List<BonusCardType>;
			} else {
				CurrentTypes = new List<BonusCardType>();
			}
		}

		public static List<BonusCardType> CopyBonusTypesList()
		{
			var nc = new List<BonusCardType>();
			foreach (var typeinfo in CurrentTypes) {
				nc.Add(typeinfo.Clone());
			}

			return nc;
		}

		public static List<BonusCardType> ActiveCardTypes {
			get {
				// Builds a new list on each read, so each lookup below filters CurrentTypes again.
				return CurrentTypes.Where(x => !x.Disabled).ToList();
			}
		}

		public static string GetStringData(List<BonusCardType> types)
		{
			return JsonConvert.SerializeObject(types);
		}

		public static BonusCardType GetCardTypeByNumber(long cardNumber)
		{
			BonusCardType res = null;

			foreach (var cardType in ActiveCardTypes) {
				// Both bounds are inclusive, and the first matching active type in list order
				// wins. With BeginNumber 1000 and EndNumber 1999, card 1999 matches and card 2000
				// does not; null is returned when nothing matches.
				if (cardNumber >= cardType.BeginNumber && cardType.EndNumber >= cardNumber) {
					res = cardType;
					break;
				}
			}

			return res;
		}

		public static BonusCardType GetCardTypeByProfitBalance(decimal profit)
		{
			BonusCardType res = null;

			foreach (var cardType in ActiveCardTypes) {
				// Same inclusive, first-match rule as the number lookup, comparing the decimal
				// profit with the long bounds.
				if (profit >= cardType.ProfitBegin && cardType.ProfitEnd >= profit) {
					res = cardType;
					break;
				}
			}

			return res;
		}
	}
}
