/*
 * Builds the string-to-string tag dictionaries that fill printed document templates for rental
 * contracts, contract extensions and closings, handover acts and the KO1 and KO2 payment
 * documents. It also formats money amounts as figures or words for those tags. Each public
 * GetTags… method creates a fresh dictionary and runs a fixed chain of AddTag… helpers. The
 * helpers write their own keys, often with a prefix or numeric index, so several clients, drivers
 * or schedule rows can share one dictionary. ReplaceTags then swaps every %key% in a template for
 * its value. The helpers write with Dictionary.Add, so a key written twice throws
 * ArgumentException; missing data is written as an empty string so that its %key% is still
 * replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

using OBBELOR.Libs.Text;
using DRADELIN.Base;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Utils;
using XP.Common.Contracts;

namespace XP.Srv.Printer
{
	public partial class Print
	{
		/// <summary>
		/// Formats a whole sum as figures. When Config.PrintSummSeparator is non-empty, the value
		/// goes through Format.FormatNumber with that separator; otherwise it is plain ToString
		/// under the current culture. The double and decimal overloads below apply the same rule.
		/// The overload is chosen at compile time, so an int argument such as PrintedSumm(0) binds
		/// to this long version.
		/// </summary>
		protected static string PrintedSumm(long summ)
		{
			string result = "";
			if (Config.PrintSummSeparator != "")
			{
				result = Format.FormatNumber(summ, Config.PrintSummSeparator);
			}
			else
			{
				result = summ.ToString();
			}
			return result;
		}

		/// <summary>
		/// Double variant of the same separator-or-ToString choice; on the ToString path any
		/// fractional part is printed as the runtime formats it, which is why callers that need
		/// exactly two kopeck digits use PrintedSummWithKop instead.
		/// </summary>
		protected static string PrintedSumm(double summ)
		{
			string result = "";
			if (Config.PrintSummSeparator != "")
			{
				result = Format.FormatNumber(summ, Config.PrintSummSeparator);
			}
			else
			{
				result = summ.ToString();
			}
			return result;
		}

		/// <summary>
		/// Decimal variant of the same rule; the decimal totals of the payment graph (allSum,
		/// allPercent, allBase) are printed through it.
		/// </summary>
		protected static string PrintedSumm(decimal summ)
		{
			string result = "";
			if (Config.PrintSummSeparator != "")
			{
				result = Format.FormatNumber(summ, Config.PrintSummSeparator);
			}
			else
			{
				result = summ.ToString();
			}
			return result;
		}

		/// <summary>
		/// Prints a sum as rubles, a comma and exactly two kopeck digits. CommonTools.SplitSum
		/// supplies the integer and kopeck parts, and only the integer part gets the thousands
		/// separator. Kopecks below 10 get a leading zero, so if SplitSum yields 1500 and 7 the
		/// tail is ",07", and 0 kopecks give ",00".
		/// </summary>
		protected static string PrintedSummWithKop(double summ)
		{
			string result = "";

			int intValue = 0;
			int kopValue = 0;

			CommonTools.SplitSum(summ, out intValue, out kopValue);

			if (Config.PrintSummSeparator != "")
			{
				result = Format.FormatNumber(intValue, Config.PrintSummSeparator);
			}
			else
			{
				result = intValue.ToString();
			}
			// The comma is a literal, so the output does not follow the current culture's decimal
			// separator.
			result += ",";
			if (kopValue == 0)
			{
				result += "00";
			}
			else
			{
				result += (kopValue < 10) ? "0" + kopValue : kopValue.ToString();
			}
			return result;
		}

		/// <summary>
		/// Same split, separator and two-digit padding as PrintedSummWithKop, but with unit words
		/// instead of a comma: parts 1500 and 7 become "&lt;figures&gt; руб. 07 коп.", and zero
		/// kopecks become " 00 коп.".
		/// </summary>
		protected static string PrintedSummWithKopEx(double summ)
		{
			string result = "";

			int intValue = 0;
			int kopValue = 0;

			CommonTools.SplitSum(summ, out intValue, out kopValue);

			if (Config.PrintSummSeparator != "")
			{
				result = Format.FormatNumber(intValue, Config.PrintSummSeparator);
			}
			else
			{
				result = intValue.ToString();
			}
			result += " руб.";
			if (kopValue == 0)
			{
				result += " 00 коп.";
			}
			else
			{
				result += " " + ((kopValue < 10) ? "0" + kopValue : kopValue.ToString()) + " коп.";
			}
			return result;
		}

		/// <summary>
		/// Spells the ruble part in words with Morfology.ConvertNumericToText, then appends "руб."
		/// and the kopecks as two figures. The sum arrives as object and is handed to
		/// CommonTools.SplitSum unchanged. insertBracket wraps the words in parentheses. insertSum
		/// prefixes the integer figures from PrintedSumm. With both flags set, the result has the
		/// form "&lt;figures&gt; (&lt;words&gt;) руб. 07 коп.".
		/// </summary>
		protected static string PrintedLetterSummWithKop(object sum, bool insertBracket = false, bool insertSum = false)
		{
			string result = "";

			int intValue = 0;
			int kopValue = 0;

			CommonTools.SplitSum(sum, out intValue, out kopValue);

			result = Morfology.ConvertNumericToText(intValue).Trim();
			if (insertBracket) result = "(" + result + ")";
			result += " руб.";
			if (kopValue == 0)
			{
				result += " 00 коп.";
			}
			else
			{
				result += " " + ((kopValue < 10) ? "0" + kopValue : kopValue.ToString()) + " коп.";
			}
			if (insertSum)
			{
				result = PrintedSumm(intValue) + " " + result;
			}
			return result;
		}

		/// <summary>
		/// Spells a number in words, choosing the ConvertNumericToText overload by the runtime type
		/// of the boxed value. Int and long pass through Convert.ToInt32, and a long outside the
		/// int range makes that throw OverflowException. Double and decimal pass true as the second
		/// argument. Any other type, such as a float or a string, returns an empty string.
		/// </summary>
		protected static string PrintedLetterSum(object summ)
		{
			string result = "";
			if (summ is int || summ is long)
			{
				result = Morfology.ConvertNumericToText(Convert.ToInt32(summ)).Trim();
			}
			else if (summ is double)
			{
				result = Morfology.ConvertNumericToText(Convert.ToDouble(summ), true).Trim();
			}
			else if (summ is decimal)
			{
				result = Morfology.ConvertNumericToText(Convert.ToDecimal(summ), true).Trim();
			}
			return result;
		}

		/// <summary>
		/// Appends the ruble unit to the trimmed words: the short "руб." when shortMoneyString is
		/// set, otherwise Morfology.GetNumericWordForm with the stem and three endings, which
		/// receives amount to choose among them.
		/// </summary>
		protected static string AppendRubString(string value, int amount, bool shortMoneyString)
		{
			string result = value.Trim();
			if (shortMoneyString)
			{
				result += " руб.";
			}
			else
			{
				result += " " + Morfology.GetNumericWordForm("рубл", "ь", "я", "ей", amount);
			}
			return result;
		}

		/// <summary>
		/// Kopeck counterpart of AppendRubString: the short "коп." or the stem with three endings,
		/// chosen through GetNumericWordForm by amount.
		/// </summary>
		protected static string AppendKopString(string value, int amount, bool shortMoneyString)
		{
			string result = value.Trim();
			if (shortMoneyString)
			{
				result += " коп.";
			}
			else
			{
				result += " " + Morfology.GetNumericWordForm("копе", "йка", "йки", "ек", amount);
			}
			return result;
		}

		/// <summary>
		/// Spells a money sum with unit words. An int or long is treated as whole rubles. A double
		/// or decimal is split by SplitSum; a zero ruble part is left out, and the kopeck part is
		/// added only when positive, joined with a space. If SplitSum yields 0 and 50, the result
		/// is only the kopeck words with their unit. Both parts zero, or any other argument type,
		/// give an empty string.
		/// </summary>
		protected static string PrintedMoneySum(object summ, bool shortMoneyString)
		{
			var big = 0;
			var small = 0;
			var result = "";

			if ((summ is int) || (summ is long))
			{
				result = Morfology.ConvertNumericToText(Convert.ToInt32(summ)).Trim();
				result = AppendRubString(result, Convert.ToInt32(summ), shortMoneyString);
			}
			else if ((summ is double) || (summ is decimal))
			{
				CommonTools.SplitSum(summ, out big, out small);
				if (big != 0)
				{
					result = Morfology.ConvertNumericToText(big).Trim();
					result = AppendRubString(result, big, shortMoneyString);
				}
				if (small > 0)
				{
					var smallStr = Morfology.ConvertNumericToText(small).Trim();
					smallStr = AppendKopString(smallStr, small, shortMoneyString);
					if (!String.IsNullOrEmpty(result))
					{
						result += " " + smallStr;
					}
					else
					{
						result = smallStr;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// One printable row of the payment schedule, holding only formatted strings.
		/// AddTagsForPaymentGraph fills it from a graph item or with the "---" placeholder, then
		/// writes each field as a tag. NumberPayment is the row's 1-based position and becomes the
		/// numeric suffix of those keys.
		/// </summary>
		protected class PaymentGraphPrintRow
		{
			public int NumberPayment;
			public string NumberPaymentString = "";
			public string BaseSumm = "";
			public string PercentSumm = "";
			public string PaymentSumm = "";
			public string SaldoAndPaymentSum = "";

			public string PaymentDate = "";
			public string IntervalBeginDate = "";
			/// <summary>
			/// Payment date moved three days earlier, printed as the pgdm3_N tag.
			/// </summary>
			public string PaymentDateM3 = "";
			/// <summary>
			/// Sum needed to close the contract at this row: zero before the early buyout month,
			/// otherwise the payment plus the remaining balance.
			/// </summary>
			public string TotalCloseSum = "";
			public string Saldo = "";
			public string PreviousSaldo = "";
		}

		/// <summary>
		/// Substitutes each value for its key wrapped in percent signs, one key at a time in the
		/// dictionary's enumeration order, using ordinal, case-sensitive string.Replace. The
		/// delimiters keep keys that are prefixes of others apart, so %fioFullClient% does not
		/// match inside %fioFullClientD%. A value that itself contains %someKey% can be replaced
		/// again if that key comes later in the loop. Placeholders with no key stay in the text.
		/// </summary>
		protected static string ReplaceTags(string template, Dictionary<string, string> tags)
		{
			foreach (var key in tags.Keys)
			{
				template = template.Replace("%" + key + "%", tags[key]);
			}
			return template;
		}

		/// <summary>
		/// Writes the damages marked ViewInAct for the contract's car as d_type_N, d_typeName_N and
		/// d_title_N from index 0, adding the detalization in parentheses when it is set. Indexes
		/// up to 7 with no damage get empty values, so an eight-row template prints blanks. With
		/// more than eight damages, every one is written and no padding happens. Nothing is written
		/// unless the contract is a BaseXPContract with AutoInfo.
		/// </summary>
		protected static void AddTagForDamages(Dictionary<string, string> tags, DRADELIN.Base.Dogovors.BaseDogovor di)
		{
			if (di is XP.Common.Contracts.Base.BaseXPContract && (di as XP.Common.Contracts.Base.BaseXPContract).AutoInfo != null)
			{
				var autoInfo = (di as XP.Common.Contracts.Base.BaseXPContract).AutoInfo;
				var count = 8;
				List<DRADELIN.Base.AutoDamages.DamageInfo> damageList = (new DRADELIN.Base.AutoDamages.DamageItemsFactory().GetAutoDamages(autoInfo.ItemID, true, (System.Data.IDbTransaction)null)).Where(x => x.ViewInAct).ToList();
				for (int index = 0; index < damageList.Count; index++)
				{
					tags.Add("d_type_" + index, damageList[index].DamageTypeSymbol);
					tags.Add("d_typeName_" + index, damageList[index].DamageTypeName);
					if (String.IsNullOrEmpty(damageList[index].Detalization))
					{
						tags.Add("d_title_" + index, damageList[index].Title);
					}
					else
					{
						tags.Add("d_title_" + index, String.Format("{0} ({1})", damageList[index].Title, damageList[index].Detalization));
					}
				}
				if (damageList.Count < count)
				{
					for (int index = damageList.Count; index < count; index++)
					{
						tags.Add("d_type_" + index, "");
						tags.Add("d_title_" + index, "");
						tags.Add("d_typeName_" + index, "");
					}
				}
			}
		}

		/// <summary>
		/// Same eight-slot pattern for priced damage details: dam_c_N holds Price.ToString() with
		/// no separator and dam_t_N the title, with empty slots padded up to index 7. Nothing is
		/// written for a contract that is not a BaseXPContract with AutoInfo.
		/// </summary>
		protected static void AddTagForDamagesPrice(Dictionary<string, string> tags, DRADELIN.Base.Dogovors.BaseDogovor di)
		{
			if (di is XP.Common.Contracts.Base.BaseXPContract && (di as XP.Common.Contracts.Base.BaseXPContract).AutoInfo != null)
			{
				var autoInfo = (di as XP.Common.Contracts.Base.BaseXPContract).AutoInfo;
				var count = 8;
				List<XP.Common.Auto.DetailDamagePrice> damageList = autoInfo.DetailDamagePrices;
				for (int index = 0; index < damageList.Count; index++)
				{
					tags.Add("dam_c_" + index, damageList[index].Price.ToString());
					tags.Add("dam_t_" + index, damageList[index].Title);
				}
				if (damageList.Count < count)
				{
					for (int index = damageList.Count; index < count; index++)
					{
						tags.Add("dam_c_" + index, "");
						tags.Add("dam_t_" + index, "");
					}
				}
			}
		}

		/// <summary>
		/// Writes equipment marked ViewInAct as eN (title) and ecN ("X" when Count is positive, "-"
		/// otherwise), padding blanks up to index 13 for a fourteen-row template. The contract must
		/// be a BaseXPContract, because the result of the as-cast is dereferenced directly.
		/// </summary>
		protected static void AddTagForEquipment(Dictionary<string, string> tags, DRADELIN.Base.Dogovors.BaseDogovor di)
		{
			if ((di as XP.Common.Contracts.Base.BaseXPContract).AutoInfo != null)
			{
				var count = 14;
				List<DRADELIN.Base.Auto.Equipment.EquipmentInfo> equipmentList = (di as XP.Common.Contracts.Base.BaseXPContract).AutoInfo.Equipments.Where(x => x.ViewInAct).ToList();
				for (int i = 0; i < equipmentList.Count; i++)
				{
					tags.Add("e" + i, equipmentList[i].Title);
					tags.Add("ec" + i, equipmentList[i].Count > 0 ? "X" : "-");
				}
				if (equipmentList.Count < count)
				{
					for (int index = equipmentList.Count; index < count; index++)
					{
						tags.Add("e" + index, "");
						tags.Add("ec" + index, "");
					}
				}
			}
		}

		/// <summary>
		/// Writes the car's additional info values as aiN in list order, padding blanks up to index
		/// 9. It has the same BaseXPContract precondition as AddTagForEquipment.
		/// </summary>
		protected static void AddTagForAutoAdditionalInfo(Dictionary<string, string> tags, DRADELIN.Base.Dogovors.BaseDogovor di)
		{
			if ((di as XP.Common.Contracts.Base.BaseXPContract).AutoInfo != null)
			{
				var autoInfo = (di as XP.Common.Contracts.Base.BaseXPContract).AutoInfo;
				var count = 10;
				for (int i = 0; i < autoInfo.AutoAdditionalInfoValues.Count; i++)
				{
					tags.Add("ai" + i, autoInfo.AutoAdditionalInfoValues[i]);
				}
				if (autoInfo.AutoAdditionalInfoValues.Count < count)
				{
					for (int index = autoInfo.AutoAdditionalInfoValues.Count; index < count; index++)
					{
						tags.Add("ai" + index, "");
					}
				}
			}
		}

		/// <summary>
		/// Writes blank values for the person, contact and name keys of one client slot under the
		/// given prefix, so an unused driver slot prints nothing. It covers only the keys listed
		/// here, which is fewer than AddTagForClient writes for a filled slot.
		/// </summary>
		protected static void CLearClientTags(Dictionary<string, string> tags, string prefix)
		{
			tags.Add("clientName" + prefix, "");
			tags.Add("person.CitizenShip" + prefix, "");
			tags.Add("person.Birthday" + prefix, "");
			tags.Add("person.Passport.Birthplace" + prefix, "");
			tags.Add("person.Passport.Series" + prefix, "");
			tags.Add("person.Passport.Number" + prefix, "");
			tags.Add("person.Passport.ValidDate" + prefix, "");
			tags.Add("person.Passport.ValidDateString" + prefix, "");
			tags.Add("person.Passport.IssuedDate" + prefix, "");
			tags.Add("person.Passport.IssuedPlace" + prefix, "");
			tags.Add("person.Passport.IssuedCode" + prefix, "");
			tags.Add("person.DL.Number" + prefix, "");
			tags.Add("person.DL.Date" + prefix, "");
			tags.Add("person.Address.Register" + prefix, "");
			tags.Add("person.Address.Live" + prefix, "");
			tags.Add("person.DocumentType" + prefix, "");

			tags.Add("clientPhone" + prefix, "");
			tags.Add("clientFullInfo" + prefix, "");
			tags.Add("fioFullClient" + prefix, "");
			tags.Add("fioShortClient" + prefix, "");

			tags.Add("clientFirstName" + prefix, "");
			tags.Add("clientFirstMiddleName" + prefix, "");
		}

		/// <summary>
		/// Writes identity document, driving licence, address, document type and first bank card
		/// tags for a person. Series, issue date and issue code come only from a PassportFull and
		/// stay empty for other passport kinds. A validity date is printed only for a residence
		/// permit or foreign passport whose ExpirationDate is after DateTime2.MinSystemDate.
		/// MainPassport, DriverLicenceInfo and both address values are dereferenced, so they must
		/// be set.
		/// </summary>
		protected static void AddClientPersonTags(Dictionary<string, string> tags, DRADELIN.Base.Clients.ClientInfo ci, string prefix)
		{
			var passportTypeStr = DRADELIN.Base.Classes.PassportHelper.ToBaseViewRepresentation(ci.PassportType);
			var validDate = "";
			var issuedDate = "";
			var issuedCode = "";
			var series = "";
			var beginplace = "";
			if (ci.MainPassport is DRADELIN.Base.Classes.PassportFull)
			{
				issuedDate = (ci.MainPassport as DRADELIN.Base.Classes.PassportFull).IssuedDate.ToString(DRADELIN.Base.Config.DefaultDateFormat);
				series = (ci.MainPassport as DRADELIN.Base.Classes.PassportFull).Series;
				issuedCode = (ci.MainPassport as DRADELIN.Base.Classes.PassportFull).CodeIssuedPassport;
				beginplace = (ci.MainPassport as DRADELIN.Base.Classes.PassportFull).Birthplace;
			}
			else
			{
				beginplace = ci.MainPassport.Birthplace;
				if (ci.MainPassport is DRADELIN.Base.Classes.PassportResidence)
				{
					if ((ci.MainPassport as DRADELIN.Base.Classes.PassportResidence).ExpirationDate > OBBELOR.Libs.DateTime2.MinSystemDate)
					{
						var d = (ci.MainPassport as DRADELIN.Base.Classes.PassportResidence).ExpirationDate;
						validDate = d.ToString(DRADELIN.Base.Config.DefaultDateFormat);
					}
				}
				else if (ci.MainPassport is DRADELIN.Base.Classes.PassportForegin)
				{
					if ((ci.MainPassport as DRADELIN.Base.Classes.PassportForegin).ExpirationDate > OBBELOR.Libs.DateTime2.MinSystemDate)
					{
						var d = (ci.MainPassport as DRADELIN.Base.Classes.PassportForegin).ExpirationDate;
						validDate = d.ToString(DRADELIN.Base.Config.DefaultDateFormat);
					}
				}
			}
			// The "действителен до" wording is added only when a validity date was found;
			// otherwise both validity keys are empty.
			var validDateString = (validDate != "") ? "действителен до " + validDate : "";

			tags.Add("person.CitizenShip" + prefix, ci.CitizenShip);
			tags.Add("person.Birthday" + prefix, ci.Birthday.ToString(DRADELIN.Base.Config.DefaultDateFormat));
			tags.Add("person.Passport.Birthplace" + prefix, beginplace);
			tags.Add("person.Passport.Series" + prefix, series);
			tags.Add("person.Passport.Number" + prefix, ci.MainPassport.Number);
			tags.Add("person.Passport.ValidDate" + prefix, validDate);
			tags.Add("person.Passport.ValidDateString" + prefix, validDateString);
			tags.Add("person.Passport.IssuedDate" + prefix, issuedDate);
			tags.Add("person.Passport.IssuedPlace" + prefix, ci.MainPassport.IssuedPlace);
			tags.Add("person.Passport.IssuedCode" + prefix, issuedCode);
			tags.Add("person.DL.Number" + prefix, ci.DriverLicenceInfo.Number);
			tags.Add("person.DL.Date" + prefix, ci.DriverLicenceInfo.Date.ToString(DRADELIN.Base.Config.DefaultDateFormat));
			tags.Add("person.Address.Register" + prefix, ci.AddressValue.DisplayAddress);
			tags.Add("person.Address.Live" + prefix, ci.LeavingPlaceValue.DisplayAddress);
			tags.Add("person.DocumentType" + prefix, passportTypeStr);

			// Only the first card in the list is printed. Its expiry goes out as a two-digit
			// month, a slash and a two-digit year in the invariant culture. Without cards, the
			// three card keys are written blank, so the key set is the same either way.
			if (ci.BankCards != null && ci.BankCards.List != null && ci.BankCards.List.Count > 0)
			{
				tags.Add("person.BankCard.Number" + prefix, ci.BankCards.List[0].FormattedNumber);
				tags.Add("person.BankCard.Type" + prefix, ci.BankCards.List[0].CardType.ToString());
				tags.Add("person.BankCard.Date" + prefix, ci.BankCards.List[0].ValidDate.ToString("MM/yy", System.Globalization.CultureInfo.InvariantCulture));
			} else
			{
				tags.Add("person.BankCard.Number" + prefix, "");
				tags.Add("person.BankCard.Type" + prefix, "");
				tags.Add("person.BankCard.Date" + prefix, "");
			}
		}

		/// <summary>
		/// Builds the signing phrase and signer names for one client. A person signs on their own
		/// behalf, and their own name forms fill the fio tags. For IP and Company, the contract's
		/// sign info or the client's first sign info is used: RenderSignText returns the phrase
		/// plus the genitive name, title and legal basis, and the fio tags then carry the signer's
		/// name, not the client's. Any other legal type writes only an empty clientSign.
		/// </summary>
		protected static void AddTagsForSign(Dictionary<string, string> tags, DRADELIN.Base.Dogovors.BaseDogovor di, DRADELIN.Base.Clients.ClientInfo ci, string prefix)
		{
			var clientSign = "";
			switch (ci.LegalClientType)
			{
				case DRADELIN.Base.Contacts.ClientLegalStatusTypes.Person:
					clientSign = "действующий от своего имени";

					tags.Add("fioShortClient" + prefix, ci.FIO.ShortValue);
					tags.Add("fioFullClient" + prefix, ci.FIO.Result);
					tags.Add("fioFullClientD" + prefix, ci.FIO.ResultDative);
					tags.Add("fioFullClientG" + prefix, ci.FIO.ResultGenitive);
					tags.Add("fioFullClientA" + prefix, ci.FIO.ResultAblative);

					tags.Add("clientFirstName" + prefix, ci.FIO.FirstName);
					tags.Add("clientFirstMiddleName" + prefix, ci.FIO.FirstName + " " + ci.FIO.MiddleName);
					break;

				case DRADELIN.Base.Contacts.ClientLegalStatusTypes.IP:
				case DRADELIN.Base.Contacts.ClientLegalStatusTypes.Company:
					// Sign info set on the contract wins; the first entry of the client's own list
					// is the fallback.
					DRADELIN.Base.Clients.ContractSignInfo signInfo = di.CompanySignInfo;
					if (signInfo == null)
					{
						var signInfoValues = ci.GetSignInfoValues();
						if (signInfoValues != null && signInfoValues.Count > 0)
						{
							signInfo = signInfoValues[0];
						}
					}
					if (signInfo != null)
					{
						var signNameGen = "";
						var signTitleGen = "";
						var signLawGen = "";
						clientSign = signInfo.RenderSignText("в лице", out signNameGen, out signTitleGen, out signLawGen);
						tags.Add("legal.signerName" + prefix, signInfo.SignerFio.Result);
						tags.Add("legal.signerShortName" + prefix, signInfo.SignerFio.ShortValue);
						tags.Add("legal.signerNameG" + prefix, signNameGen);
						tags.Add("legal.signerPositionG" + prefix, signTitleGen);
						tags.Add("legal.signerPositionN" + prefix, signInfo.SignerPositionNominative);
						tags.Add("legal.signerLawBaseG" + prefix, signLawGen);

						if (signInfo.ClientId > 0)
						{
							var signClient = new DRADELIN.Base.Clients.ClientItemsFactory().GetById(signInfo.ClientId, null);
							if (signClient != null && signClient.LegalClientType == DRADELIN.Base.Contacts.ClientLegalStatusTypes.Person && signClient.MainPassport != null)
							{
								// Passing "-sign" plus the prefix produces keys such as
								// person.Passport.Number-sign, the same eighteen keys
								// ClearSignerPassport blanks, so a template finds the signer keys
								// whether or not the signer is a known person with a passport.
								AddClientPersonTags(tags, signClient, "-sign" + prefix);
							}
							else
							{
								ClearSignerPassport(tags, prefix);
							}
						}
						else
						{
							ClearSignerPassport(tags, prefix);
						}

						tags.Add("fioShortClient" + prefix, signInfo.SignerFio.ShortValue);
						tags.Add("fioFullClient" + prefix, signInfo.SignerFio.Result);
						tags.Add("fioFullClientD" + prefix, signInfo.SignerFio.ResultDative);
						tags.Add("fioFullClientG" + prefix, signInfo.SignerFio.ResultGenitive);

						tags.Add("clientFirstName" + prefix, signInfo.SignerFio.FirstName);
						tags.Add("clientFirstMiddleName" + prefix, signInfo.SignerFio.FirstName + " " + signInfo.SignerFio.MiddleName);
					}
					else
					{
						tags.Add("fioShortClient" + prefix, "");
						tags.Add("fioFullClient" + prefix, "");
						tags.Add("fioFullClientD" + prefix, "");
						tags.Add("fioFullClientG" + prefix, "");

						tags.Add("clientFirstName" + prefix, "");
						tags.Add("clientFirstMiddleName" + prefix, "");
						tags.Add("legal.signerName" + prefix, "");
						tags.Add("legal.signerShortName" + prefix, "");
						tags.Add("legal.signerNameG" + prefix, "");
						tags.Add("legal.signerPositionG" + prefix, "");
						tags.Add("legal.signerPositionN" + prefix, "");
						tags.Add("legal.signerLawBaseG" + prefix, "");
					}
					break;
			}
			// clientSign is written for every legal type; it stays empty when no branch set it,
			// and also when no sign info was found.
			tags.Add("clientSign" + prefix, clientSign);
		}

		/// <summary>
		/// Blanks the eighteen "-sign" passport, licence, address, document type and bank card keys
		/// that AddClientPersonTags would write for a signer. It is used when the signer has no
		/// client record, or is not a person with a passport.
		/// </summary>
		public static void ClearSignerPassport(Dictionary<string, string> tags, string prefix)
		{
			tags.Add("person.CitizenShip-sign" + prefix, "");
			tags.Add("person.Birthday-sign" + prefix, "");
			tags.Add("person.Passport.Birthplace-sign" + prefix, "");
			tags.Add("person.Passport.Series-sign" + prefix, "");
			tags.Add("person.Passport.Number-sign" + prefix, "");
			tags.Add("person.Passport.ValidDate-sign" + prefix, "");
			tags.Add("person.Passport.ValidDateString-sign" + prefix, "");
			tags.Add("person.Passport.IssuedDate-sign" + prefix, "");
			tags.Add("person.Passport.IssuedPlace-sign" + prefix, "");
			tags.Add("person.Passport.IssuedCode-sign" + prefix, "");
			tags.Add("person.DL.Number-sign" + prefix, "");
			tags.Add("person.DL.Date-sign" + prefix, "");
			tags.Add("person.Address.Register-sign" + prefix, "");
			tags.Add("person.Address.Live-sign" + prefix, "");
			tags.Add("person.DocumentType-sign" + prefix, "");
			tags.Add("person.BankCard.Number-sign" + prefix, "");
			tags.Add("person.BankCard.Type-sign" + prefix, "");
			tags.Add("person.BankCard.Date-sign" + prefix, "");
		}

		/// <summary>
		/// Writes tax, registration, address and bank tags for an organisation or IP. KPP and OKPO
		/// are filled only for a Company; an IP gets blanks for them and its own OGRN. For any
		/// other legal type, the Kpp, Ogrn and Okpo keys are not written at all. The three company
		/// addresses are dereferenced without a null check, so they must be present.
		/// </summary>
		protected static void AddClientLegalTags(Dictionary<string, string> tags, DRADELIN.Base.Clients.ClientInfo ci, string prefix)
		{
			tags.Add("legal.Inn" + prefix, ci.INN);

			if (ci.LegalClientType == DRADELIN.Base.Contacts.ClientLegalStatusTypes.Company)
			{
				tags.Add("legal.Kpp" + prefix, ci.CompanyKpp);
				tags.Add("legal.Ogrn" + prefix, ci.CompanyOgrn);
				tags.Add("legal.Okpo" + prefix, ci.CompanyOkpo);
			}
			else if (ci.LegalClientType == DRADELIN.Base.Contacts.ClientLegalStatusTypes.IP)
			{
				tags.Add("legal.Kpp" + prefix, "");
				tags.Add("legal.Ogrn" + prefix, ci.OgrnIp);
				tags.Add("legal.Okpo" + prefix, "");
			}

			tags.Add("legal.Address.Fact" + prefix, ci.CompanyFactAddress.DisplayAddress);
			tags.Add("legal.Address.Postal" + prefix, ci.CompanyPostalAddress.DisplayAddress);
			tags.Add("legal.Address.Register" + prefix, ci.CompanyRegisterAddress.DisplayAddress);

			if (ci.Bank != null)
			{
				tags.Add("legal.Bank.Name" + prefix, ci.Bank.BankName);
				tags.Add("legal.Bank.Bik" + prefix, ci.Bank.Bik);
				tags.Add("legal.Bank.RAccount" + prefix, ci.Bank.RAccount);
				tags.Add("legal.Bank.KAccount" + prefix, ci.Bank.KAccount);
			}
			else
			{
				tags.Add("legal.Bank.Name" + prefix, "");
				tags.Add("legal.Bank.Bik" + prefix, "");
				tags.Add("legal.Bank.RAccount" + prefix, "");
				tags.Add("legal.Bank.KAccount" + prefix, "");
			}
		}


		/// <summary>
		/// Writes one client's tags under a prefix. A null client writes nothing, leaving that
		/// prefix's placeholders unreplaced unless CLearClientTags ran for it. Sign and agreement
		/// tags come first. Then a person gets person tags, an IP both person and legal tags, and
		/// every other type the legal name, legal tags and CEO names. A shared block adds names,
		/// contacts, balances, and the bank and l_ tags. A second call with the same prefix throws
		/// on the first repeated key.
		/// </summary>
		protected static void AddTagForClient(Dictionary<string, string> tags, DRADELIN.Base.Dogovors.BaseDogovor di, DRADELIN.Base.Clients.ClientInfo ci, string prefix)
		{
			if (ci == null)
			{
				return;
			}
			AddTagsForSign(tags, di, ci, prefix);
			AddTagsForClientAgreements(tags, di, ci, prefix);
			var clientFullInfo = ci.GetFullClientInfo();

			var clientNamedText = "";

			switch(ci.LegalClientType)
			{
				case DRADELIN.Base.Contacts.ClientLegalStatusTypes.Person:
					// The gendered participle follows FIO.Gender: Man takes the masculine form,
					// and every other value the feminine one.
					clientNamedText = (DRADELIN.Base.Classes.Gender.Man == ci.FIO.Gender) ? "именуемый" : "именуемая";
					AddClientPersonTags(tags, ci, prefix);
					break;

				case DRADELIN.Base.Contacts.ClientLegalStatusTypes.IP:
					clientNamedText = (DRADELIN.Base.Classes.Gender.Man == ci.FIO.Gender) ? "именуемый" : "именуемая";
					AddClientPersonTags(tags, ci, prefix);
					AddClientLegalTags(tags, ci, prefix);
					break;

				default:
					clientNamedText = "именуемое";
					tags.Add("legal.Name" + prefix, ci.DisplayName);
					AddClientLegalTags(tags, ci, prefix);

					if (ci.CeoName != null)
					{
						// ShortValue and Result are null-checked separately; the dative and
						// genitive forms are taken whenever Result is non-null.
						tags.Add("legal.ceoShort" + prefix, ci.CeoName.ShortValue != null ? ci.CeoName.ShortValue : "");
						tags.Add("legal.ceo" + prefix, ci.CeoName.Result != null ? ci.CeoName.Result : "");
						tags.Add("legal.ceoD" + prefix, ci.CeoName.Result != null ? ci.CeoName.ResultDative : "");
						tags.Add("legal.ceoG" + prefix, ci.CeoName.Result != null ? ci.CeoName.ResultGenitive : "");
					}
					else
					{
						tags.Add("legal.ceoShort" + prefix, "");
						tags.Add("legal.ceo" + prefix, "");
						tags.Add("legal.ceoD" + prefix, "");
						tags.Add("legal.ceoG" + prefix, "");
					}

					if (!String.IsNullOrEmpty(ci.CeoPositionName))
					{
						tags.Add("legal.ceoPosition" + prefix, ci.CeoPositionName);
					}
					else
					{
						tags.Add("legal.ceoPosition" + prefix, "");
					}

					break;
			}

			tags.Add("clientFullInfo" + prefix, clientFullInfo);
			tags.Add("clientName" + prefix, ci.DisplayName);
			tags.Add("clientNamedText" + prefix, clientNamedText);

			tags.Add("clientSingleContractTitle" + prefix, ci.SingleContractTitle);
			tags.Add("clientSingleContractNumber" + prefix, ci.SingleContractNumber);
			tags.Add("clientSingleContractDate" + prefix, ci.SingleContractDate);

			tags.Add("clientId" + prefix, ci.ID.ToString());

			// Each balance is written twice: as a FormatSumm figure, and in words from
			// ConvertNumericToText with true as the second argument under the same key plus W.
			tags.Add("clientTotalBalanceSumSt" + prefix, CommonTools.FormatSumm(ci.TotalBalanceSumSt));
			tags.Add("clientTotalBalanceSumStW" + prefix, Morfology.ConvertNumericToText(ci.TotalBalanceSumSt, true).Trim());
			tags.Add("clientAccountBalanceSumSt" + prefix, CommonTools.FormatSumm(ci.ClientAccountBalanceSumSt));
			tags.Add("clientAccountBalanceSumStW" + prefix, Morfology.ConvertNumericToText(ci.ClientAccountBalanceSumSt, true).Trim());
			tags.Add("clientBonusesBalanceSumSt" + prefix, CommonTools.FormatSumm(ci.ClientBonusesBalanceSumSt));
			tags.Add("clientBonusesBalanceSumStW" + prefix, Morfology.ConvertNumericToText(ci.ClientBonusesBalanceSumSt, true).Trim());
			tags.Add("clientOperationBalanceSumSt" + prefix, CommonTools.FormatSumm(ci.OperationBalanceSumSt));
			tags.Add("clientOperationBalanceSumStW" + prefix, Morfology.ConvertNumericToText(ci.OperationBalanceSumSt, true).Trim());

			// The client creation date uses a fixed dd.MM.yyyy pattern, not
			// Config.DefaultDateFormat.
			tags.Add("clientCreationDate" + prefix, ci.DBItem.CreationDate.ToString("dd.MM.yyyy"));

			tags.Add("clientPhone" + prefix, (ci.Phones.FirstPhone != null) ? ci.Phones.FirstPhone.FormattedPhone : "");
			tags.Add("alterClientPhone" + prefix, (ci.Phones.SecondPhone != null) ? ci.Phones.SecondPhone.FormattedPhone : "");
			// A missing or empty email prints as "не указано" rather than blank; missing phones
			// print blank.
			tags.Add("clientMail" + prefix, String.IsNullOrEmpty(ci.Email) ? "не указано" : ci.Email);


			if (ci != null)
			{
				AddTagsForBank(tags, ci.Bank, prefix);
				AddTagsForLegal(tags, ci, prefix);
			}
		}

		/// <summary>
		/// Writes two views of the client's agreements: numbered slots
		/// agreementDate…&lt;prefix&gt;_1.._N, and slots keyed by title with spaces turned into
		/// underscores. The first loop seeds blanks and agreementExist "нет" for each distinct
		/// title among the client's active agreements for the contract's company and the configured
		/// agreement types, ordered by SortIndex. The second loop overwrites through the indexer,
		/// which does not throw on existing keys. With prefix "", a title "Frame contract" gives
		/// keys ending _Frame_contract.
		/// </summary>
		public static void AddTagsForClientAgreements(Dictionary<string, string> tags, DRADELIN.Base.Dogovors.BaseDogovor di, DRADELIN.Base.Clients.ClientInfo ci, string prefix)
		{
			var listOpenedAgreements = new List<string>();
			if (ci != null && ci.Agreements != null && di != null)
			{
				// Active agreement titles come first in the concatenation, so the numbered slots
				// the second loop fills, 1 up to the number of active agreements, are among the
				// ones seeded here.
				listOpenedAgreements = DRADELIN.Base.Clients.Extensions.GetActive(ci.Agreements, di.CompanyId, true, "").Where(x => x != null).Select(x => x.AgreementTitle).ToList();
			}
			var allAgrements = listOpenedAgreements.Concat(DRADELIN.Base.Clients.Config.TypesAgreement.OrderBy(x => x.SortIndex).Select(x => x.Title)).Distinct().ToList();

			var count = 0;

			foreach (var agreement in allAgrements)
			{
				count++;
				tags.Add("agreementDateFrom" + prefix + "_" + count, "");
				tags.Add("agreementDateTo" + prefix + "_" + count, "");
				tags.Add("agreementDateType" + prefix + "_" + count, "");
				tags.Add("agreementDateManager" + prefix + "_" + count, "");

				tags.Add("agreementDateFrom" + prefix + "_" + agreement.Replace(' ', '_'), "");
				tags.Add("agreementDateTo" + prefix + "_" + agreement.Replace(' ', '_'), "");
				tags.Add("agreementDateType" + prefix + "_" + agreement.Replace(' ', '_'), "");
				tags.Add("agreementDateManager" + prefix + "_" + agreement.Replace(' ', '_'), "");
				tags.Add("agreementExist" + prefix + "_" + agreement.Replace(' ', '_'), "нет");
			}

			if (ci != null && di != null)
			{
				var agreements = DRADELIN.Base.Clients.Extensions.GetActive(ci.Agreements, di.CompanyId, true, "").Where(x => x != null).ToList();
				// All users are loaded once for the manager lookup. A null list becomes empty, so
				// every manager then prints "неизвестно". LastOrDefault takes the last user with
				// the matching ID.
				var users = DRADELIN.Base.Users.UserItemsFactory.Instance.GetUsers(true, false);
				if (users == null)
				{
					users = new List<Tortalor.Aquilon2.Core.User>();
				}
				for (int i = 0; i < agreements.Count; i++)
				{
					var agreemnt = agreements[i];
					var from = agreemnt.DateFrom.ToString(DRADELIN.Base.Config.DefaultDateFormat);
					var to = agreemnt.DateTo.ToString(DRADELIN.Base.Config.DefaultDateFormat);
					var agrType = agreemnt.AgreementTitle;
					var manager = "";
					var agrManager = users.LastOrDefault(x => x.ID == agreemnt.ManagerId);
					if (agrManager == null || agrManager.FIO == null)
					{
						manager = "неизвестно";
					}
					else
					{
						manager = agrManager.FIO;
					}

					tags["agreementDateFrom" + prefix + "_" + (i + 1)] = from;
					tags["agreementDateTo" + prefix + "_" + (i + 1)] = to;
					tags["agreementDateType" + prefix + "_" + (i + 1)] = agrType;
					tags["agreementDateManager" + prefix + "_" + (i + 1)] = manager;

					tags["agreementDateFrom" + prefix + "_" + agrType.Replace(' ', '_')] = from;
					tags["agreementDateTo" + prefix + "_" + agrType.Replace(' ', '_')] = to;
					tags["agreementDateType" + prefix + "_" + agrType.Replace(' ', '_')] = agrType;
					tags["agreementDateManager" + prefix + "_" + agrType.Replace(' ', '_')] = manager;
					tags["agreementExist" + prefix + "_" + agrType.Replace(' ', '_')] = "да";
				}
			}
		}

		/// <summary>
		/// Writes the bank_ keys from the given bank; a null or IsEmpty bank writes the same six
		/// keys blank.
		/// </summary>
		public static void AddTagsForBank(Dictionary<string, string> tags, DRADELIN.Base.Classes.BankInfo bank, string prefix)
		{
			if (bank != null && !bank.IsEmpty)
			{
				tags.Add("bank_name" + prefix, bank.BankName);
				tags.Add("bank_bik" + prefix, bank.Bik);
				tags.Add("bank_inn" + prefix, bank.Inn);
				tags.Add("bank_kpp" + prefix, bank.Kpp);
				tags.Add("bank_raccount" + prefix, bank.RAccount);
				tags.Add("bank_kaccount" + prefix, bank.KAccount);
			}
			else
			{
				tags.Add("bank_name" + prefix, "");
				tags.Add("bank_bik" + prefix, "");
				tags.Add("bank_inn" + prefix, "");
				tags.Add("bank_kpp" + prefix, "");
				tags.Add("bank_raccount" + prefix, "");
				tags.Add("bank_kaccount" + prefix, "");
			}
		}

		/// <summary>
		/// Writes the car's tags: number, cost, titles, service mileage, owner, fuel tank
		/// fractions, fluid types, additional service prices, PTS, STS, class, franchise, readings,
		/// attributes and the OSAGO policy. Most keys carry the prefix, but a_currentCostW, the
		/// a_owner… keys, the service sums, a_class, franchise and the keys near the end do not. So
		/// a second call on the same dictionary throws whatever prefix is used. The later part
		/// casts auto to XPAuto and dereferences it, so auto must be an XPAuto.
		/// </summary>
		protected static void AddTagForAuto(Dictionary<string, string> tags, DRADELIN.Base.Auto.AutoInfo auto, string prefix)
		{
			#region Для быстрых печатных форм
			tags.Add("a_num" + prefix, auto.GosNumber);
			tags.Add("a_currentCost" + prefix, CommonTools.FormatSumm(auto.CurrentCost));
			tags.Add("a_currentCostW", Morfology.ConvertNumericToText(Convert.ToInt32(auto.CurrentCost)).Trim());
			tags.Add("a_fullTitle" + prefix, auto.TitleSt);
			if (auto.ModInfo != null)
			{
				tags.Add("a_model" + prefix, auto.ModInfo.MarkaModelString);
				tags.Add("a_title" + prefix, auto.ModInfo.Title);
				tags.Add("a_alterTitle" + prefix, auto.ModInfo.FrendlyName);
				tags.Add("a_bodyType" + prefix, auto.ModInfo.BodyType);
			}
			else
			{
				tags.Add("a_model" + prefix, "");
				tags.Add("a_title" + prefix, "");
				tags.Add("a_alterTitle" + prefix, "");
				tags.Add("a_bodyType" + prefix, "");
			}
			tags.Add("a_MilleageBeforeNextTO", CommonTools.FormatSumm(auto.MilleageBeforeNextTO));
			tags.Add("a_NextTOMilleage", CommonTools.FormatSumm(auto.NextTOMilleage));

			#region Информация о владельце автомобиля
			// Owner fields start empty and are written as the fifteen a_owner… tags only for an
			// XPAuto. OwnerType 0 reads the company record, 1 loads the partner client by
			// PartnerOwnerCode, and any other value leaves all fifteen blank.
			var ownerName = "";
			var ownerAddress = "";
			var ownerLegalAddress = "";
			var ownerFactAddress = "";
			var ownerOgrn = "";
			var ownerInn = "";
			var ownerKpp = "";
			var ownerOkpo = "";
			var ownerOkvec = "";
			var ownerPhone = "";
			var ownerDirector = "";
			var ownerDirectorShort = "";
			var ownerDirectorFrom = "";
			var ownerDirectorFromPosition = "";
			var ownerDirectorPosition = "";

			if (auto is XP.Common.Auto.XPAuto)
			{
				var xpAuto = auto as XP.Common.Auto.XPAuto;

				switch (xpAuto.OwnerType)
				{
					case 0:
						if (xpAuto.Company != null)
						{
							ownerName = xpAuto.Company.CompanyShortName;
							ownerLegalAddress = xpAuto.Company.LegalAddress;
							ownerPhone = xpAuto.Company.CompanyPhone;
							ownerAddress = xpAuto.Company.LegalAddress;
							ownerFactAddress = xpAuto.Company.FactAddress;
							ownerOgrn = xpAuto.Company.OGRN;
							ownerInn = xpAuto.Company.INN;
							ownerKpp = xpAuto.Company.KPP;
							ownerOkpo = xpAuto.Company.OKPO;
							ownerOkvec = xpAuto.Company.OKVED;

							// A DirectorInfo is built from the stored director string and supplies
							// the full name, short name and position; a second one built from
							// DirectorFIOFrom supplies the name and position used for the "from"
							// fields.
							var directorInfo = new DRADELIN.Base.Documents.DirectorInfo(xpAuto.Company.DirectorFIO);
							ownerDirector = directorInfo.FIO;
							ownerDirectorShort = directorInfo.ShortFio;
							ownerDirectorPosition = directorInfo.Position;

							directorInfo = new DRADELIN.Base.Documents.DirectorInfo(xpAuto.Company.DirectorFIOFrom);
							ownerDirectorFrom = directorInfo.FIO;
							ownerDirectorFromPosition = directorInfo.Position;
						}
						break;

					case 1:
						// For a partner owner, OGRN depends on legal status (company OGRN or IP
						// OGRN). The director fields come from CeoName, with the genitive form as
						// the "from" name. Both position keys get CeoPositionName.
						var owner = new DRADELIN.Base.Clients.ClientItemsFactory().GetById(xpAuto.PartnerOwnerCode, null);
						if (owner != null)
						{
							ownerName = owner.DisplayName;
							if (owner.CompanyFactAddress != null)
							{
								ownerFactAddress = owner.CompanyFactAddress.DisplayAddress;
							}

							if (owner.CompanyRegisterAddress != null)
							{
								ownerLegalAddress = owner.CompanyRegisterAddress.DisplayAddress;
							}

							if (owner.CompanyPostalAddress != null)
							{
								ownerAddress = owner.CompanyPostalAddress.DisplayAddress;
							}

							switch (owner.ClientLegalStatus)
							{
								case DRADELIN.Base.Contacts.ClientLegalStatusTypes.Company:
									ownerOgrn = owner.CompanyOgrn;
									break;

								case DRADELIN.Base.Contacts.ClientLegalStatusTypes.IP:
									ownerOgrn = owner.OgrnIp;
									break;
							}
							ownerInn = owner.INN;
							ownerKpp = owner.CompanyKpp;
							ownerOkpo = owner.CompanyOkpo;
							ownerOkvec = owner.CompanyOkved;
							ownerPhone = owner.FirstName;
							if (owner.CeoName != null)
							{
								ownerDirector = owner.CeoName.Result;
								ownerDirectorShort = owner.CeoName.ShortValue;
								ownerDirectorFrom = owner.CeoName.ResultGenitive;
								ownerDirectorFromPosition = owner.CeoPositionName;
								ownerDirectorPosition = owner.CeoPositionName;
							}
						}
						break;

					default:
						break;
				}

				tags.Add("a_owner", ownerName);
				tags.Add("a_ownerLegalAddress", ownerLegalAddress);
				tags.Add("a_ownerPostAddress", ownerAddress);
				tags.Add("a_ownerFactAddress", ownerFactAddress);
				tags.Add("a_ownerOgrn", ownerOgrn);
				tags.Add("a_ownerInn", ownerInn);
				tags.Add("a_ownerKpp", ownerKpp);
				tags.Add("a_ownerOKPO", ownerOkpo);
				tags.Add("a_ownerOKVED", ownerOkvec);
				tags.Add("a_ownerPhone", ownerPhone);
				tags.Add("a_ownerDirector", ownerDirector);
				tags.Add("a_ownerDirectorShort", ownerDirectorShort);
				tags.Add("a_ownerDirectorFrom", ownerDirectorFrom);
				tags.Add("a_ownerDirectorPosition", ownerDirectorPosition);
				tags.Add("a_ownerDirectorPositionFrom", ownerDirectorFromPosition);
			}
			#endregion
			#endregion

			#region Закачка топлива, масла, антифриза
			var fuelType = "";
			var oilMark = "";
			var antifrizeMark = "";
			string fuelTankVolume = "";
			string fuelTankVolume_1_2 = "";
			string fuelTankVolume_1_3 = "";
			string fuelTankVolume_1_4 = "";
			string fuelTankVolume_3_4 = "";
			if (auto is XP.Common.Auto.XPAuto)
			{
				var xpAuto = (auto as XP.Common.Auto.XPAuto);
				if (xpAuto.PrimaryInfo != null)
				{
					fuelTankVolume = xpAuto.PrimaryInfo.FuelTankVolume.ToString();
					fuelTankVolume_1_2 = Math.Round(Convert.ToDouble(xpAuto.PrimaryInfo.FuelTankVolume / 2), 0).ToString();
					fuelTankVolume_1_3 = Math.Round(Convert.ToDouble(xpAuto.PrimaryInfo.FuelTankVolume / 3), 0).ToString();
					fuelTankVolume_1_4 = Math.Round(Convert.ToDouble(xpAuto.PrimaryInfo.FuelTankVolume / 4), 0).ToString();
					fuelTankVolume_3_4 = Math.Round(Convert.ToDouble(xpAuto.PrimaryInfo.FuelTankVolume * 3 / 4), 0).ToString();

					DRADELIN.Base.Dictionaries.DictValue fuelTypeValue = null;
					// The three dictionary lookups reuse one variable; a missing entry leaves the
					// fuel, oil or antifreeze title empty.
					fuelTypeValue = DRADELIN.Base.Dictionaries.Config.GetValue(XP.Common.Config.FuelTypeDictionaryCode, xpAuto.PrimaryInfo.FuelTypeCode, true);
					if (fuelTypeValue != null)
					{
						fuelType = fuelTypeValue.Title;
					}

					fuelTypeValue = DRADELIN.Base.Dictionaries.Config.GetValue(XP.Common.Config.MotorOilTypeDictionaryCode, xpAuto.PrimaryInfo.OilTypeCode, true);
					if (fuelTypeValue != null)
					{
						oilMark = fuelTypeValue.Title;
					}

					fuelTypeValue = DRADELIN.Base.Dictionaries.Config.GetValue(XP.Common.Config.AntifreezeTypeDictionaryCode, xpAuto.PrimaryInfo.AntifreezeTypeCode, true);
					if (fuelTypeValue != null)
					{
						antifrizeMark = fuelTypeValue.Title;
					}
				}
			}
			#endregion

			#region Печать сумм из дополнительных услуг
			if (auto is XP.Common.Auto.XPAuto)
			{
				var xpAuto = (auto as XP.Common.Auto.XPAuto);
				// Prices are the CurrentBasePrice of the first service with each code, or 0 when
				// it is absent. a_WashingSum adds the salon and body prices, so 500 and 700 give
				// 1200 before FormatSumm.
				var addServices = xpAuto.GetCurrentAdditionalServices();

				var washingSalonSum2 = GetBasePriceForAddServices(addServices, "settings_addservices_Washing_Salon_Standart");
				tags.Add("a_WashingSalonSum", CommonTools.FormatSumm(washingSalonSum2));

				var washingBodySum2 = GetBasePriceForAddServices(addServices, "settings_addservices_Washing_Body_Standart");
				tags.Add("a_WashingBodySum", CommonTools.FormatSumm(washingBodySum2));

				tags.Add("a_WashingSum", CommonTools.FormatSumm(washingSalonSum2 + washingBodySum2));

				var fuelSum2 = GetBasePriceForAddServices(addServices, "settings_addservices_Fuel");
				tags.Add("a_FuelSum", CommonTools.FormatSumm(fuelSum2));
			}
			#endregion

			tags.Add("a_fuelTankVolume" + prefix, fuelTankVolume);
			tags.Add("a_fuelTankVolume_1_2" + prefix, fuelTankVolume_1_2);
			tags.Add("a_fuelTankVolume_1_3" + prefix, fuelTankVolume_1_3);
			tags.Add("a_fuelTankVolume_1_4" + prefix, fuelTankVolume_1_4);
			tags.Add("a_fuelTankVolume_3_4" + prefix, fuelTankVolume_3_4);

			if (!String.IsNullOrEmpty(fuelType))
			{
				tags.Add("a_fuelTypeString" + prefix, fuelType);
			}
			else
			{
				tags.Add("a_fuelTypeString" + prefix, "");
			}
			if (!String.IsNullOrEmpty(oilMark))
			{
				tags.Add("a_oilTypeString" + prefix, oilMark);
			}
			else
			{
				tags.Add("a_oilTypeString" + prefix, "");
			}
			if (!String.IsNullOrEmpty(antifrizeMark))
			{
				tags.Add("a_antifrizeTypeString" + prefix, antifrizeMark);
			}
			else
			{
				tags.Add("a_antifrizeTypeString" + prefix, "");
			}

			// PTS tags are written only when a PTS exists, with no blank fallback. Empty chassis,
			// body or engine numbers print as "отсутствует".
			if (auto.Pts != null)
			{
				tags.Add("pts_model" + prefix, auto.Pts.MarkaModel);
				tags.Add("pts_vin" + prefix, auto.Pts.Vin);
				tags.Add("pts_year" + prefix, auto.Pts.Year.ToString());
				tags.Add("pts_numChassis" + prefix, auto.Pts.ChassisNumber != "" ? auto.Pts.ChassisNumber : "отсутствует");
				tags.Add("pts_numBody" + prefix, auto.Pts.BodyNumber != "" ? auto.Pts.BodyNumber : "отсутствует");
				tags.Add("pts_numEngine" + prefix, auto.Pts.EngineNumber != "" ? auto.Pts.EngineNumber : "отсутствует");
				tags.Add("pts_color" + prefix, auto.Pts.Color);
				tags.Add("pts_number" + prefix, auto.Pts.Number);
				tags.Add("pts_issued" + prefix, auto.Pts.IssueDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));
				tags.Add("pts_issuedName" + prefix, auto.Pts.IssueName);
			}

			// Unlike PTS, a missing STS still writes its three keys, blank.
			if (auto.Sts != null)
			{
				tags.Add("sts_number" + prefix, auto.Sts.Number);
				tags.Add("sts_issued" + prefix, auto.Sts.Date.ToString(DRADELIN.Base.Config.DefaultDateFormat));
				tags.Add("sts_issuedName" + prefix, auto.Sts.Organization);
			}
			else
			{
				tags.Add("sts_number" + prefix, "");
				tags.Add("sts_issued" + prefix, "");
				tags.Add("sts_issuedName" + prefix, "");
			}

			// The class title is looked up in the dict_xp_AutoClass dictionary by AutoClassCode; a
			// missing entry gives an empty a_class.
			var classTitle = DRADELIN.Base.Dictionaries.Config.GetValue("dict_xp_AutoClass", (auto as XP.Common.Auto.XPAuto).AutoClassCode, true);
			if (classTitle != null)
			{
				tags.Add("a_class", classTitle.Title);
			}
			else
			{
				tags.Add("a_class", "");
			}

			tags.Add("franchise_full", CommonTools.FormatSumm((auto as XP.Common.Auto.XPAuto).FranchiseFull));
			// Convert.ToInt32 rounds a fractional value to the nearest integer, with ties to even,
			// before it is spelled, so the words can differ from the FormatSumm figure by the
			// fraction.
			tags.Add("franchise_fullW", Morfology.ConvertNumericToText(Convert.ToInt32((auto as XP.Common.Auto.XPAuto).FranchiseFull)).Trim());
			tags.Add("franchise_half", CommonTools.FormatSumm((auto as XP.Common.Auto.XPAuto).FranchiseFull));
			tags.Add("franchise_halfW", Morfology.ConvertNumericToText(Convert.ToInt32((auto as XP.Common.Auto.XPAuto).FranchiseFull)).Trim());

			tags.Add("a_currentMilleage", auto.Milleage.ToString());
			tags.Add("a_currentFuel", auto.FuelCount.ToString());

			tags.Add("a_attr1", auto.Attr1);
			tags.Add("a_attr2", auto.Attr2);
			tags.Add("a_attr3", auto.Attr3);
			tags.Add("a_attr4", auto.Attr4);

			if (auto.OSAGO != null)
			{
				tags.Add("a_osagoNum", auto.OSAGO.Number);
				tags.Add("a_osagoText", auto.OSAGO.DataString);
			}
			else
			{
				tags.Add("a_osagoNum", "");
				tags.Add("a_osagoText", "");
			}
		}

		/// <summary>
		/// Returns the CurrentBasePrice of the first service whose Code matches, or 0 when none
		/// does. The list itself must not be null.
		/// </summary>
		protected static long GetBasePriceForAddServices(List<DRADELIN.Base.AddServices.ServicePriceItemTemplate> services, string code)
		{
			var result = (long)0;

			var item = services.FirstOrDefault(x => x.Code == code);
			if (item != null)
			{
				result = item.CurrentBasePrice;
			}

			return result;
		}

		/// <summary>
		/// Writes one full client block per driver under numeric prefixes counting up from
		/// startDriverIndex, plus a one-line description per driver built from the template. The
		/// lines are joined into drivers&lt;sufix&gt; with "; " and into
		/// driversWithNewLine&lt;sufix&gt; with "###". Slots after the last driver up to
		/// startDriverIndex + 9 get blank client tags, so with start 20 and three drivers, prefixes
		/// 20–22 are filled and 23–29 cleared. With ten or more drivers, no slot is cleared.
		/// </summary>
		protected static void AddTagsForFaces(Dictionary<string, string> tags, XP.Common.Contracts.Base.BaseXPContract dog, List<DRADELIN.Base.Clients.ClientInfo> drivers, int startDriverIndex, string sufix)
		{
			// The c_… tokens are plain substrings, not %…% tags, and none of them is a prefix of
			// another, so each Replace below fills exactly one token.
			var template = "c_fio, c_birthday г.р., c_p_dt c_p_sn, выдан c_p_issueName c_p_issueDate г., зарегистрирован(а) c_address, т. c_phone, ву: выдано c_dl_date, номер c_dl_number";
			
			var innerList = new List<System.Web.UI.Triplet>();
			var driverIndex = startDriverIndex;
			var realCount = 0;
			foreach (var dr in drivers)
			{
				realCount++;

				Triplet a = new Triplet();

				string outStr = template;

				var passportTypeStr = "";
				// Only three passport types get wording; any other type leaves the document-type
				// part of the line empty.
				switch (dr.PassportType)
				{
					case DRADELIN.Base.Classes.PassportType.RussianFederation:
						passportTypeStr = "паспорт гражданина РФ";
						break;
					case DRADELIN.Base.Classes.PassportType.Residence:
						passportTypeStr = "вид на жительство";
						break;
					case DRADELIN.Base.Classes.PassportType.ForeginPassport:
						passportTypeStr = "паспорт иностранного государства";
						break;
				}

				outStr = outStr.Replace("c_fio", dr.FIO.Result);
				outStr = outStr.Replace("c_birthday", dr.Birthday.ToString(DRADELIN.Base.Config.DefaultDateFormat));
				outStr = outStr.Replace("c_p_dt", passportTypeStr);
				var outPassportStr = "";
				if (dr.MainPassport is DRADELIN.Base.Classes.PassportFull)
				{
					// A full passport prints its series and number run together with no space
					// between them.
					outPassportStr = (dr.MainPassport as DRADELIN.Base.Classes.PassportFull).Series + (dr.MainPassport as DRADELIN.Base.Classes.PassportFull).Number;
				}
				else
				{
					outPassportStr = dr.MainPassport.Number;
				}
				outStr = outStr.Replace("c_p_sn", outPassportStr);
				outStr = outStr.Replace("c_p_issueName", dr.Passpost.IssuedPlace);
				outStr = outStr.Replace("c_p_issueDate", dr.Passpost.IssuedDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));
				outStr = outStr.Replace("c_address", dr.AddressValue.DisplayAddress);
				outStr = outStr.Replace("c_phone", (dr.Phones.FirstPhone != null) ? dr.Phones.FirstPhone.FormattedPhone : "");

				if (dr.DriverLicenceInfo != null)
				{
					outStr = outStr.Replace("c_dl_number", dr.DriverLicenceInfo.Number);
					outStr = outStr.Replace("c_dl_date", dr.DriverLicenceInfo.Date.ToString(DRADELIN.Base.Config.DefaultDateFormat));
				} else
				{
					outStr = outStr.Replace("c_dl_number", "не задано");
					outStr = outStr.Replace("c_dl_date", "не задано");
				}

				a.First = outStr;

				innerList.Add(a);

				// Each driver also gets the full client tag set under its own index, so with start
				// 20, %clientName21% is the second driver.
				AddTagForClient(tags, dog, dr, driverIndex.ToString());

				tags.Add("driverSingleString" + driverIndex, outStr);

				driverIndex++;
			}

			for (var index = startDriverIndex + realCount; index < startDriverIndex + 10; index++)
			{
				CLearClientTags(tags, index.ToString());
				tags.Add("driverSingleString" + index.ToString(), "");
			}

			// The Triplet carries the line only in First; both joins read it back in the order the
			// drivers were given.
			var result = String.Join("; ", innerList.Select(x => x.First.ToString()).ToArray());
			var resultWithnewLine = String.Join("###", innerList.Select(x => x.First.ToString()).ToArray());
			tags.Add("drivers" + sufix, result);
			tags.Add("driversWithNewLine" + sufix, resultWithnewLine);
		}

		/// <summary>
		/// Writes the l_ company tags: filled for a Company, blank for every other legal type. For
		/// a company, Bank and the two addresses are read without null checks, and the addresses
		/// use their result member.
		/// </summary>
		public static void AddTagsForLegal(Dictionary<string, string> tags, DRADELIN.Base.Clients.ClientInfo ci, string prefix)
		{
			if (ci.LegalClientType == DRADELIN.Base.Contacts.ClientLegalStatusTypes.Company)
			{
				tags.Add("l_Name" + prefix, ci.DisplayName);
				tags.Add("l_BankBik" + prefix, ci.Bank.Bik);
				tags.Add("l_BankCAccount" + prefix, ci.Bank.KAccount);
				tags.Add("l_BankName" + prefix, ci.Bank.BankName);
				tags.Add("l_BankRAccount" + prefix, ci.Bank.RAccount);
				tags.Add("l_FactAddress" + prefix, ci.CompanyPostalAddress.result);
				tags.Add("l_Inn" + prefix, ci.INN);
				tags.Add("l_Kpp" + prefix, ci.CompanyKpp);
				tags.Add("l_Ogrn" + prefix, ci.CompanyOgrn);
				tags.Add("l_UrAddress" + prefix, ci.CompanyRegisterAddress.result);
			}
			else
			{
				tags.Add("l_Name" + prefix, "");
				tags.Add("l_BankBik" + prefix, "");
				tags.Add("l_BankCAccount" + prefix, "");
				tags.Add("l_BankName" + prefix, "");
				tags.Add("l_BankRAccount" + prefix, "");
				tags.Add("l_FactAddress" + prefix, "");
				tags.Add("l_Inn" + prefix, "");
				tags.Add("l_Kpp" + prefix, "");
				tags.Add("l_Ogrn" + prefix, "");
				tags.Add("l_UrAddress" + prefix, "");
			}
		}

		/// <summary>
		/// Writes the contract's own opening date and number, plus actualContractNumber and
		/// actualContractDate. These prefer the client's single contract number and date when they
		/// are non-empty, so a client with a single contract gets that number on every contract's
		/// print.
		/// </summary>
		public static void AddTagsForDogNumber(Dictionary<string, string> tags, XP.Common.Contracts.Base.BaseXPContract dog)
		{
			tags.Add("oDate", dog.OpenedInfo.DateTimeFrom.ToString(DRADELIN.Base.Config.DefaultDateFormat));
			tags.Add("dogovorNumber", dog.StringNumber);

			var actualDate = dog.OpenedInfo.DateTimeFrom.ToString(DRADELIN.Base.Config.DefaultDateFormat);
			var actualNumber = dog.StringNumber;
			if (dog.Client != null)
			{
				if (!String.IsNullOrEmpty(dog.Client.SingleContractNumber))
				{
					actualNumber = dog.Client.SingleContractNumber;
				}
				if (!String.IsNullOrEmpty(dog.Client.SingleContractDate))
				{
					actualDate = dog.Client.SingleContractDate;
				}
			}
			tags.Add("actualContractNumber", actualNumber);
			tags.Add("actualContractDate", actualDate);
		}

		/// <summary>
		/// Writes the contract-level tags: selected service prices, the insured person and driver
		/// blocks, deposit, balance, price, discount, service and total sums with words and VAT,
		/// period dates, buyout totals and schedule, payment source, bonuses, service lists, unpaid
		/// charges, tariff and mileage limits, rent or sublease wording, addresses, custom
		/// attributes, repair fields and the last e-signature. openedInfo is the contract's own
		/// OpenedInfo or one restored from an extension; most lines read it directly, so it must
		/// not be null.
		/// </summary>
		public static void AddTagsForContract(Dictionary<string, string> tags, XP.Common.Contracts.Base.BaseXPContract dog, OpenedInfo openedInfo)
		{
			DRADELIN.Base.AddServices.ServicePriceItem unlimMilleage = null;
			if (openedInfo != null && openedInfo.AddServicesList != null)
			{
				// Only the first service with each code is used; a missing service prints blank
				// sums rather than zero.
				unlimMilleage = openedInfo.AddServicesList.FirstOrDefault(s => s.Code == "settings_addservices_UnlimMilleage");
			}

			if (unlimMilleage != null)
			{
				tags.Add("serviceUnlimCurrentSum", CommonTools.FormatSumm(unlimMilleage.Summ));
				tags.Add("serviceUnlimBasePrice", CommonTools.FormatSumm(unlimMilleage.BasePrice));
			}
			else
			{
				tags.Add("serviceUnlimCurrentSum", "");
				tags.Add("serviceUnlimBasePrice", "");
			}

			DRADELIN.Base.AddServices.ServicePriceItem zeroLiability = null;
			if (openedInfo != null && openedInfo.AddServicesList != null)
			{
				zeroLiability = openedInfo.AddServicesList.FirstOrDefault(s => s.Code == "settings_addservices_ZeroLiability");
			}

			if (zeroLiability != null)
			{
				tags.Add("serviceZeroCurrentSum", CommonTools.FormatSumm(zeroLiability.Summ));
				tags.Add("serviceZeroBasePrice", CommonTools.FormatSumm(zeroLiability.BasePrice));
			}
			else
			{
				tags.Add("serviceZeroCurrentSum", "");
				tags.Add("serviceZeroBasePrice", "");
			}

			// Информация о водителе (страхователе)
			if (dog.Client != null)
			{
				var clients = new List<DRADELIN.Base.Clients.ClientInfo>();

				// Person and IP clients are listed themselves. For a Company, the list holds the
				// signer: the signer's client by ClientId or, for ContactPerson sign info, the
				// contact person whose ClientName equals the signer's full name, loaded by
				// ClientCode. If neither resolves, the company contributes no one.
				if (dog.Client.ClientLegalStatus == DRADELIN.Base.Contacts.ClientLegalStatusTypes.Person
					|| dog.Client.ClientLegalStatus == DRADELIN.Base.Contacts.ClientLegalStatusTypes.IP)
				{
					clients.Add(dog.Client);
				}
				else if (dog.Client.ClientLegalStatus == DRADELIN.Base.Contacts.ClientLegalStatusTypes.Company)
				{
					Func<DRADELIN.Base.Classes.ContactPerson, bool> predicate = null;

					var signInfo = dog.CompanySignInfo;
					if (signInfo != null)
					{
						if (signInfo.ClientId > 0)
						{
							var signClient = new DRADELIN.Base.Clients.ClientItemsFactory().GetById(signInfo.ClientId, null);
							if (signClient != null)
							{
								clients.Add(signClient);
							}
						}
						else if (signInfo.ContractSignInfoType == DRADELIN.Base.Clients.ContractSignInfoTypes.ContactPerson && signInfo.SignerFio != null)
						{
							if (signInfo.SignerFio.Result != null && dog.Client.ContactPersons != null)
							{
								var personsList = dog.Client.ContactPersons.List;
								if (predicate == null)
								{
									predicate = (DRADELIN.Base.Classes.ContactPerson x) => { return x.ClientName == signInfo.SignerFio.Result; };
								}
								var contactedPerson = personsList.FirstOrDefault(predicate);
								if (contactedPerson != null)
								{
									var contactedClient = new DRADELIN.Base.Clients.ClientItemsFactory().GetById(contactedPerson.ClientCode, null);
									if (contactedClient != null)
									{
										clients.Add(contactedClient);
									}
								}
							}
						}
					}
				}

				// Additional drivers are loaded by Id, with null results dropped. They are added
				// after the insured person and also written on their own from index 40 with suffix
				// "40". So with one insured person and two extra drivers, prefixes 20–22 hold all
				// three and 40–41 repeat the two extra drivers.
				var addDrivers = dog.AddDrivers.Select(x => new DRADELIN.Base.Clients.ClientItemsFactory().GetById(x.Id, null)).Where(x => x != null).ToList();
				if (dog.AddDrivers.Count > 0)
				{
					clients.AddRange(addDrivers);
				}

				AddTagsForFaces(tags, dog, clients, 20, "");
				AddTagsForFaces(tags, dog, addDrivers, 40, "40");
			}

			// Удержание залога (взятие залога)
			if (dog.ReturnDepositDateTime != OBBELOR.Libs.DateTime2.MaxSystemDate && dog.ReturnDepositDateTime != OBBELOR.Libs.DateTime2.MinSystemDate)
			{
				// DateTime2.MaxSystemDate and MinSystemDate both mean no return date and print
				// blank.
				tags.Add("returnDepositDate", dog.ReturnDepositDateTime.ToString(DRADELIN.Base.Config.DefaultDateFormat));
			}
			else
			{
				tags.Add("returnDepositDate", "");
			}

			// Территория использования
			tags.Add("driveZone", dog.UsingTerritory);

			// Информация по текущему балансу договора проката
			tags.Add("currentContractBalance", CommonTools.FormatSumm(dog.TotalBalanceSumSt));
			// W tags that pass true to ConvertNumericToText spell the value with its fractional
			// part. The ones below that wrap the sum in Convert.ToInt32 use the integer overload,
			// which rounds a fractional sum to the nearest integer first.
			tags.Add("currentContractBalanceW", Morfology.ConvertNumericToText(dog.TotalBalanceSumSt, true).Trim());

			// Информация по цене аренды
			tags.Add("basePrice", CommonTools.FormatSumm(openedInfo.BasePrice));
			// basePrice and basePriceSum are printed as separate values from openedInfo; each has
			// its own words form.
			tags.Add("basePriceW", Morfology.ConvertNumericToText(openedInfo.BasePrice, true).Trim());
			tags.Add("basePriceSum", CommonTools.FormatSumm(openedInfo.BasePriceSum));
			tags.Add("basePriceSumW", Morfology.ConvertNumericToText(openedInfo.BasePriceSum, true).Trim());

			// Итоговая сумма аренды после применения всех накдок
			tags.Add("currentPrice", CommonTools.FormatSumm(openedInfo.CurrentPrice));
			// The _NDS tags pass the sum and a fixed rate of 20 to Nds.CalcNdsInSum. Every _NDS
			// tag in this method uses that same rate, independent of the company NDS settings that
			// GetTagsForKO1 reads.
			tags.Add("currentPriceW", Morfology.ConvertNumericToText(openedInfo.CurrentPrice, true).Trim());
			tags.Add("currentPrice_NDS", CommonTools.FormatSumm(DRADELIN.Base.FinTech.Nds.CalcNdsInSum(openedInfo.CurrentPrice, 20)));
			tags.Add("currentPriceW_NDS", Morfology.ConvertNumericToText(DRADELIN.Base.FinTech.Nds.CalcNdsInSum(openedInfo.CurrentPrice, 20), true).Trim());

			// Процент скидок в договоре
			tags.Add("totalDiscountPercent", CommonTools.FormatSumm(openedInfo.TotalDiscountPercent));
			// The discount percentages are printed through FormatSumm as they are stored, with no
			// percent sign added.
			tags.Add("basePriceDiscountPercent", CommonTools.FormatSumm(openedInfo.BasePriceDiscountPercent));
			tags.Add("resultDiscountPercent", CommonTools.FormatSumm(openedInfo.ResultDiscountPercent));

			// Combined percentages are summed before formatting: a client discount of 5 and an
			// auto discount of 3 give clientWithAutoDiscountPercent 8. effectiveDiscountPercent
			// adds the tariff discount to ResultDiscountPercent.
			tags.Add("clientWithAutoDiscountPercent", CommonTools.FormatSumm(openedInfo.ClientDiscountPercent + openedInfo.AutoDiscountPercent));
			tags.Add("clientDiscountPercent", CommonTools.FormatSumm(openedInfo.ClientDiscountPercent));
			tags.Add("autoDiscountPercent", CommonTools.FormatSumm(openedInfo.AutoDiscountPercent));
			tags.Add("tarifDiscountPercent", CommonTools.FormatSumm(openedInfo.TarifDiscountPercent));
			tags.Add("effectiveDiscountPercent", CommonTools.FormatSumm(openedInfo.ResultDiscountPercent + openedInfo.TarifDiscountPercent));
			tags.Add("tarifTitle", openedInfo.TarifTitle);

			// Лимит ответвственности
			tags.Add("liabilityLimit", CommonTools.FormatSumm(openedInfo.LiabilityLimit));
			// The liability limit's words go through Convert.ToInt32 and, unlike the other W tags
			// here, are not trimmed.
			tags.Add("liabilityLimitW", Morfology.ConvertNumericToText(Convert.ToInt32(openedInfo.LiabilityLimit)));

			// Информация о заопроме проката ТС
			tags.Add("depositSum", CommonTools.FormatSumm(openedInfo.DepositSum));
			tags.Add("depositSumW", Morfology.ConvertNumericToText(Convert.ToInt32(openedInfo.DepositSum)).Trim());
			tags.Add("depositSum_NDS", CommonTools.FormatSumm(DRADELIN.Base.FinTech.Nds.CalcNdsInSum(openedInfo.DepositSum, 20)));
			tags.Add("depositSumW_NDS", Morfology.ConvertNumericToText(Convert.ToInt32(DRADELIN.Base.FinTech.Nds.CalcNdsInSum(openedInfo.DepositSum, 20))).Trim());

			// DX2depositSum doubles the deposit and halfDepositSum halves it with Math.Round to 0
			// decimals, so a deposit of 15000 gives 30000 and 7500.
			tags.Add("DX2depositSum", CommonTools.FormatSumm(openedInfo.DepositSum * 2));
			tags.Add("DX2depositSumW", Morfology.ConvertNumericToText(Convert.ToInt32(openedInfo.DepositSum * 2)).Trim());

			tags.Add("halfDepositSum", CommonTools.FormatSumm(Math.Round(openedInfo.DepositSum / 2, 0)));
			tags.Add("halfDepositSumW", Morfology.ConvertNumericToText(Convert.ToInt32(Math.Round(openedInfo.DepositSum / 2, 0))).Trim());

			// Информация о дополнительных услугах
			tags.Add("servicesSum", CommonTools.FormatSumm(openedInfo.ServicesSum));
			tags.Add("servicesSumW", Morfology.ConvertNumericToText(Convert.ToInt32(openedInfo.ServicesSum)).Trim());
			tags.Add("servicesSum_NDS", CommonTools.FormatSumm(DRADELIN.Base.FinTech.Nds.CalcNdsInSum(openedInfo.ServicesSum, 20)));
			tags.Add("servicesSumW_NDS", Morfology.ConvertNumericToText(Convert.ToInt32(DRADELIN.Base.FinTech.Nds.CalcNdsInSum(openedInfo.ServicesSum, 20))).Trim());

			// Информация о итоговой сумме договора
			tags.Add("totalSum", CommonTools.FormatSumm(openedInfo.TotalSum));
			tags.Add("totalSumW", Morfology.ConvertNumericToText(Convert.ToInt32(openedInfo.TotalSum)).Trim());

			// Информация о размере скидок
			tags.Add("discountSum", CommonTools.FormatSumm(openedInfo.Discount));
			tags.Add("discountSumW", Morfology.ConvertNumericToText(Convert.ToInt32(openedInfo.Discount)).Trim());

			// Информация по суммам доп. услуг в договоре?
			tags.Add("addServicesSum", CommonTools.FormatSumm(openedInfo.AddServices));
			tags.Add("addServicesSumW", Morfology.ConvertNumericToText(Convert.ToInt32(openedInfo.AddServices)).Trim());
			tags.Add("addServicesSum_NDS", CommonTools.FormatSumm(DRADELIN.Base.FinTech.Nds.CalcNdsInSum(openedInfo.AddServices, 20)));
			tags.Add("addServicesSumW_NDS", Morfology.ConvertNumericToText(Convert.ToInt32(DRADELIN.Base.FinTech.Nds.CalcNdsInSum(openedInfo.AddServices, 20))).Trim());

			// Информация по периодическим услугам в договоре (сервисы)
			decimal dailyAddServices = 0;
			// Sums, over services whose UnitType is "день", each Summ divided by its Count, giving
			// a per-day price, then rounds to a whole number: 3000 over 3 days plus 500 over 1 day
			// gives 1500. Any exception, such as a zero Count (decimal division throws
			// DivideByZeroException), leaves the value at 0 instead of stopping the print.
			if (openedInfo.AddServicesList != null)
			{
				try
				{
					dailyAddServices = Math.Round(openedInfo.AddServicesList.Where(x => x.UnitType == "день").Sum(x => ((decimal)x.Summ) / x.Count), 0);
				}
				catch (Exception)
				{
				}
			}
			tags.Add("daylyAddServicesSum", CommonTools.FormatSumm(dailyAddServices));
			tags.Add("daylyAddServicesSumW", Morfology.ConvertNumericToText(Convert.ToInt32(dailyAddServices)).Trim());
			tags.Add("daylyAddServicesSum_NDS", CommonTools.FormatSumm(DRADELIN.Base.FinTech.Nds.CalcNdsInSum(Convert.ToInt32(dailyAddServices), 20)));
			tags.Add("daylyAddServicesSumW_NDS", Morfology.ConvertNumericToText(Convert.ToInt32(DRADELIN.Base.FinTech.Nds.CalcNdsInSum(Convert.ToInt32(dailyAddServices), 20))).Trim());

			// Информация о сумме аренды без учета доп. сервисов
			tags.Add("servicesSumWithotAddServices", CommonTools.FormatSumm(openedInfo.ServicesSumWithotAddServices));
			tags.Add("servicesSumWithotAddServicesW", Morfology.ConvertNumericToText(Convert.ToInt32(openedInfo.ServicesSumWithotAddServices)).Trim());
			tags.Add("servicesSumWithotAddServices_NDS", CommonTools.FormatSumm(DRADELIN.Base.FinTech.Nds.CalcNdsInSum(openedInfo.ServicesSumWithotAddServices, 20)));
			tags.Add("servicesSumWithotAddServicesW_NDS", Morfology.ConvertNumericToText(Convert.ToInt32(DRADELIN.Base.FinTech.Nds.CalcNdsInSum(openedInfo.ServicesSumWithotAddServices, 20))).Trim());

			// Информация по кол-ву дней и временным интервалам в договоре
			tags.Add("countDays", openedInfo.CountDays.ToString());
			tags.Add("countHours", openedInfo.CountHours.ToString());
			tags.Add("countDaysWithHours", openedInfo.CountDaysWithHours.ToString());
			// firstDateTimeFrom reads the contract's own start, while the dateTime… and
			// countDaysString tags below read openedInfo, which is a different object when it was
			// restored from an extension operation.
			tags.Add("firstDateTimeFrom", dog.DateTimeFrom.ToString(DRADELIN.Base.Config.BackTimeMediumFormat));

			// The period string is built from the span DateTimeTo minus DateTimeFrom of openedInfo
			// by GetTimeIntervalString.
			var countDaysString = DRADELIN.Base.Utils.CommonTools.GetTimeIntervalString(openedInfo.DateTimeTo - openedInfo.DateTimeFrom, true, true, false);
			tags.Add("countDaysString", countDaysString);

			tags.Add("dateTimeFrom", openedInfo.DateTimeFrom.ToString(DRADELIN.Base.Config.BackTimeMediumFormat));
			tags.Add("dateTimeFrom_Date", openedInfo.DateTimeFrom.ToString(DRADELIN.Base.Config.DefaultDateFormat));
			tags.Add("dateTimeFrom_Time", openedInfo.DateTimeFrom.ToString(DRADELIN.Base.Config.OnlyTimeDateFormat));
			tags.Add("dateTimeTo", openedInfo.DateTimeTo.ToString(DRADELIN.Base.Config.BackTimeMediumFormat));
			tags.Add("dateTimeTo_Date", openedInfo.DateTimeTo.ToString(DRADELIN.Base.Config.DefaultDateFormat));
			tags.Add("dateTimeTo_Time", openedInfo.DateTimeTo.ToString(DRADELIN.Base.Config.OnlyTimeDateFormat));

			// Итоги по выкупу
			tags.Add("RentWithBuyTotalContractSum", CommonTools.FormatSumm(dog.RentWithBuyTotalContractSum));
			tags.Add("RentWithBuyTotalContractSumW", Morfology.ConvertNumericToText(dog.RentWithBuyTotalContractSum, true).Trim());

			// The month count is followed by the noun form GetMonthCountString returns for that
			// count.
			tags.Add("RentWithBuyCountMonthString", dog.RentWithBuyCountMonth + " " + CommonTools.GetMonthCountString(Convert.ToInt32(dog.RentWithBuyCountMonth)));

			// Источники оплаты
			var plannedPaymentSourceText = "";
			// A negative source code, or one missing from SourcesBuffer, leaves
			// plannedPaymentSource blank.
			if (dog.PlannedSourceCode >= 0)
			{
				if (DRADELIN.Base.Sources.SourcesManager.SourcesBuffer.ContainsKey(dog.PlannedSourceCode))
				{
					plannedPaymentSourceText = DRADELIN.Base.Sources.SourcesManager.SourcesBuffer[dog.PlannedSourceCode].Title;
				}
			}
			tags.Add("plannedPaymentSource", plannedPaymentSourceText);

			// Сумма бонусов по договору
			tags.Add("plannedBonusesSum", CommonTools.FormatSumm((double)dog.ContractOtherFields.PlannedBonusesSum));
			// The bonus-adjusted tags subtract PlannedBonusesSum from TotalSum, so 30000 and 2000
			// give 28000. totalWithot… and servicesWithot… receive the same value.
			tags.Add("plannedBonusesSumW", Morfology.ConvertNumericToText((double)dog.ContractOtherFields.PlannedBonusesSum, true).Trim());
			tags.Add("totalWithotPlannedBonusesSum", CommonTools.FormatSumm(openedInfo.TotalSum - (double)dog.ContractOtherFields.PlannedBonusesSum));
			tags.Add("totalWithotPlannedBonusesSumW", Morfology.ConvertNumericToText(openedInfo.TotalSum - (double)dog.ContractOtherFields.PlannedBonusesSum, true).Trim());
			tags.Add("servicesWithotPlannedBonusesSum", CommonTools.FormatSumm(openedInfo.TotalSum - (double)dog.ContractOtherFields.PlannedBonusesSum));
			tags.Add("servicesWithotPlannedBonusesSumW", Morfology.ConvertNumericToText(openedInfo.TotalSum - (double)dog.ContractOtherFields.PlannedBonusesSum, true).Trim());

			// Список доп услуг, оплаченный в договоре
			var services = (openedInfo.AddServicesList != null) ? openedInfo.AddServicesList : dog.OpenedServicesList;
			// Prefers the service list of this openedInfo, falling back to the contract's opened
			// services. Entries are "Title, sum руб." joined by " / ". An empty or missing list
			// prints addServicesTitles as "нет".
			if (services != null && services.Count > 0)
			{
				tags.Add("addServicesList", String.Join(" / ", services.Select(x => x.ServiceTitle + ", " + CommonTools.FormatSumm(x.Summ) + " руб.").ToArray()));
				tags.Add("addServicesTitles", String.Join(",", services.Select(x => x.ServiceTitle).ToArray()));
			}
			else
			{
				tags.Add("addServicesList", "");
				tags.Add("addServicesTitles", "нет");
			}

			// Информация по начислениям, которые не нужно оплачивать в рамках договора
			var addInfo = dog.GetAllContractCalculations(true, null, true);
			// Only calculations with a positive ToPaymentSum count. They are grouped by
			// CategoryTitle with "^^^" between groups, and the "Дополнительные услуги" category is
			// broken down by SubCategory, whose entries follow each other without a separator.
			// Category A at 100 plus that category with X at 50 and Y at 30 gives "A: 100
			// руб.^^^X: 50 руб.Y: 30 руб." (sums after FormatSumm) and a total of 180.
			addInfo = addInfo.Where(x => x.ToPaymentSum > 0).ToList();

			var serviceTmpl = "";

			var notPaymentServicesSum = 0.0;
			foreach (var g in addInfo.GroupBy(x => x.CategoryTitle))
			{
				if (!String.IsNullOrEmpty(serviceTmpl))
				{
					serviceTmpl += "^^^";
				}
				if (g.Key == "Дополнительные услуги")
				{
					var qq = g.GroupBy(x => x.SubCategory);
					foreach (var q in qq)
					{
						notPaymentServicesSum += DRADELIN.Base.Money.MoneyExtensions.CalculationsToPaymentSum(q);
						serviceTmpl += q.Key + ": " + CommonTools.FormatSumm(DRADELIN.Base.Money.MoneyExtensions.CalculationsToPaymentSum(q)) + " руб.";
					}
				}
				else
				{
					notPaymentServicesSum += DRADELIN.Base.Money.MoneyExtensions.CalculationsToPaymentSum(g);
					serviceTmpl += g.Key + ": " + CommonTools.FormatSumm(DRADELIN.Base.Money.MoneyExtensions.CalculationsToPaymentSum(g)) + " руб.";
				}
			}

			tags.Add("notPaymentServicesBlock", serviceTmpl);
			tags.Add("notPaymentServicesSum", CommonTools.FormatSumm(notPaymentServicesSum));
			tags.Add("notPaymentServicesSumW", Morfology.ConvertNumericToText(notPaymentServicesSum, true).Trim());

			// Информация о тарифном плане
			var paramString = "";
			// The mileage values stay 0 unless a mileage-type tariff is limited; with no tariff,
			// tarifLimitTypeString stays empty.
			var milleageLimit = (long)0;
			var milleageCost = (long)0;
			var milleageLimitPerDay = (long)0;
			if (dog.Tarif != null && dog.Tarif != null)
			{
				// Up to nine tariff steps become tarif_period, tarif_sum and tarif_sum_nds 0..8.
				// Each period runs from its BeginValue to the next step's, and the last is
				// open-ended: steps at 1, 3 and 7 give "от 1 до 3", "от 3 до 7" and "от 7", with
				// slots 3–8 blank. Steps beyond the ninth are not printed.
				for (int index = 0; index < 9; index++)
				{
					if (dog.Tarif.Items.Count > index)
					{
						var task = dog.Tarif.Items[index];
						if (index < dog.Tarif.Items.Count - 1)
						{
							tags.Add("tarif_period" + index, "от " + task.BeginValue + " до " + dog.Tarif.Items[index + 1].BeginValue);
						}
						else
						{
							tags.Add("tarif_period" + index, "от " + task.BeginValue);
						}

						tags.Add("tarif_sum" + index, CommonTools.FormatSumm(task.Summ));
						tags.Add("tarif_sum_nds" + index, CommonTools.FormatSumm(DRADELIN.Base.FinTech.Nds.CalcNdsInSum(task.Summ, 20)));
					}
					else
					{
						tags.Add("tarif_period" + index, "");
						tags.Add("tarif_sum" + index, "");
						tags.Add("tarif_sum_nds" + index, "");
					}
				}

				// Only a mileage-type tariff can be limited. It counts as unlimited when the
				// contract's opened services contain the unlimited-mileage service. Otherwise the
				// cost comes from openedInfo, and the total and per-day limits too when TarifValue
				// is set. Every other tariff type prints as unlimited with zero limits.
				if (dog.Tarif.TarifType == XP.Common.Tarifs.TarifTypes.Milleage)
				{
					var anyUnlimMilleages = dog.OpenedServicesList.Where(x => x.Code == "settings_addservices_UnlimMilleage").Count() > 0;

					if (anyUnlimMilleages)
					{
						paramString = "Безлимитный";
					}
					else
					{
						paramString = "Лимитированный";

						milleageCost = openedInfo.MilleageCost;
						if (openedInfo.TarifValue != null)
						{
							milleageLimit = Convert.ToInt32(openedInfo.MillegaeLimit);
							milleageLimitPerDay = Convert.ToInt32(openedInfo.MilleageLimitPerDay);
						}
					}
				}
				else
				{
					paramString = "Безлимитный";
				}
			}
			tags.Add("tarifLimitTypeString", paramString);
			tags.Add("milleageLimit", CommonTools.FormatSumm(milleageLimit));
			tags.Add("milleageLimitPerDay", CommonTools.FormatSumm(milleageLimitPerDay));

			// Clamped at zero: a per-day limit of 200 gives 150, and 30 gives 0 instead of −20.
			var milleageLimitPerDayMinus50 = milleageLimitPerDay - 50;
			if (milleageLimitPerDayMinus50 < 0)
			{
				milleageLimitPerDayMinus50 = 0;
			}
			tags.Add("milleageLimitPerDayMinus50", CommonTools.FormatSumm(milleageLimitPerDayMinus50));

			tags.Add("milleageCost", CommonTools.FormatSumm(milleageCost));
			// A zero limit or cost is treated as none: the Zero1 tag prints "-" and Zero2 a word;
			// otherwise both show the formatted number.
			if (milleageLimit == 0)
			{
				tags.Add("milleageLimitZero1", "-");
				tags.Add("milleageLimitZero2", "безлимитно");
			}
			else
			{
				tags.Add("milleageLimitZero1", CommonTools.FormatSumm(milleageLimit));
				tags.Add("milleageLimitZero2", CommonTools.FormatSumm(milleageLimit));
			}

			if (milleageCost == 0)
			{
				tags.Add("milleageCostZero1", "-");
				tags.Add("milleageCostZero2", "бесплатно");
			}
			else
			{
				tags.Add("milleageCostZero1", CommonTools.FormatSumm(milleageCost));
				tags.Add("milleageCostZero2", CommonTools.FormatSumm(milleageCost));
			}

			// The wording is plain rent only when the car's OwnerType is 0 and it belongs to the
			// contract's company. Every other case is sublease and prints the car's LeaseContract
			// number, so that lease contract must exist then.
			if (dog.AutoInfo.OwnerType == 0 && dog.CompanyId == dog.AutoInfo.CompanyId)
			{
				tags.Add("arendaType", "Аренда");
				tags.Add("arendaTypeG", "Аренды");
				tags.Add("arendaTypeA", "Аренду");
				tags.Add("subTitle", "Арендатор");
				tags.Add("subTitleD", "Арендатора");
				tags.Add("subTitleG", "Арендатору");
				tags.Add("subTitleI", "Арендатором");
				tags.Add("autoPropertyRights", "права собственности");
				tags.Add("LeaseContractNumber", "");
			}
			else
			{
				tags.Add("arendaType", "Субаренда");
				tags.Add("arendaTypeG", "Субаренды");
				tags.Add("arendaTypeA", "Субаренду");
				tags.Add("subTitle", "Субарендатор");
				tags.Add("subTitleD", "Субарендатора");
				tags.Add("subTitleG", "Субарендатору");
				tags.Add("subTitleI", "Субарендатором");
				tags.Add("autoPropertyRights", "договора аренды транспортного средства №" + dog.AutoInfo.LeaseContract.Number + "");
				tags.Add("LeaseContractNumber", dog.AutoInfo.LeaseContract.Number);
			}

			// Адреса доставки/возврата
			if (dog.DeliveryAddressExists)
			{
				// Without a delivery address, the pickup address is the FromFilial storage
				// address; the return side falls back to Filial's storage address.
				tags.Add("deliveryAddressOut", dog.DeliveryAddressValue.DisplayAddress);
			}
			else
			{
				tags.Add("deliveryAddressOut", dog.FromFilial.StorageAddress);
			}
			if (dog.ReturnAddressExists)
			{
				tags.Add("deliveryAddressIn", dog.ReturnAddressValue.DisplayAddress);
			}
			else
			{
				tags.Add("deliveryAddressIn", dog.Filial.StorageAddress);
			}

			// Пользовательские аттрибуты договора
			tags.Add("cAttr_1", dog.CustomAttribute1);
			tags.Add("cAttr_2", dog.CustomAttribute2);
			tags.Add("cAttr_3", dog.CustomAttribute3);
			tags.Add("cAttr_4", dog.CustomAttribute4);
			tags.Add("cAttr_5", dog.CustomAttribute5);
			tags.Add("cAttr_6", dog.CustomAttribute6);
			tags.Add("cAttr_7", dog.CustomAttribute7);
			tags.Add("cAttr_8", dog.CustomAttribute8);
			tags.Add("cAttr_9", dog.CustomAttribute9);
			tags.Add("cAttr_10", dog.CustomAttribute10);

			// The repair keys are written only for a RepairmentContract; for other contract types
			// they are absent and their placeholders stay in the text.
			if (dog is XP.Common.Contracts.Repairment.RepairmentContract)
			{
				var disposalContract = dog as XP.Common.Contracts.Repairment.RepairmentContract;
				tags.Add("RepairTypeName", disposalContract.RepairTypeName);
				tags.Add("Repair_Reasons", disposalContract.RepairReasons);
				tags.Add("Repair_CarPartsDescription", disposalContract.CarPartsDescription);
				tags.Add("Repair_WorkDescription", disposalContract.WorkDescription);
				tags.Add("Repair_RecommendationCarService", disposalContract.RecommendationCarService);
				tags.Add("Repair_Result", disposalContract.RepairResult);
			}

			// График погашения
			if (dog.RentWithBuyCountMonth > 0)
			{
				// A buyout schedule is built only when RentWithBuyCountMonth is positive: monthly
				// periods over RentWithBuyTotalContractSum without kopecks, opened on the
				// contract's start date. The config value picks the first payment: "0" one
				// calendar month later, "1" thirty days later, "2" the opening day itself. Any
				// other value leaves FirstPaymentDate as the new settings object has it.
				var settings = new DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphSettings();
				settings.GraphType = DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypes.RentWithBuyGraph;
				settings.Summ = dog.RentWithBuyTotalContractSum;
				settings.CountPeriods = Convert.ToInt32(dog.RentWithBuyCountMonth);
				settings.PeriodType = DRADELIN.Base.FinTech.PaymentGraph.PayPeriodType.Month;
				settings.CalculateWithKop = false;
				settings.OpenedDate = dog.DateTimeFrom.Date;

				var firstPaymentDateType = XP.Common.Config.FirstPaymentDateTypeInVikupContracts;
				switch (firstPaymentDateType)
				{
					case "0":
						settings.FirstPaymentDate = dog.DateTimeFrom.Date.AddMonths(1);
						break;

					case "1":
						settings.FirstPaymentDate = dog.DateTimeFrom.Date.AddDays(30);
						break;

					case "2":
						settings.FirstPaymentDate = settings.OpenedDate;
						break;
				}

				// "1" selects Ordinary intervals; "0" and any other value select Commerce.
				var periodType = XP.Common.Config.PeriodTypeInVikupContracts;
				switch (periodType)
				{
					case "0":
						settings.PaymentIntervalType = DRADELIN.Base.FinTech.PaymentGraph.PaymentIntervalTypes.Commerce;
						break;

					case "1":
						settings.PaymentIntervalType = DRADELIN.Base.FinTech.PaymentGraph.PaymentIntervalTypes.Ordinary;
						break;

					default:
						settings.PaymentIntervalType = DRADELIN.Base.FinTech.PaymentGraph.PaymentIntervalTypes.Commerce;
						break;
				}

				var errorGraph = "";
				var vikupGraph = DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphInfo.CreateGraph(settings, null, false, false, 0, 0, out errorGraph);

				var closeContractDate = OBBELOR.Libs.DateTime2.MinSystemDate;
				// The close date applies the config mode to the last payment date: "0" or an
				// unknown mode keeps it, "1" adds a month, "2" a month minus a day, "3" thirty
				// days. A last payment on the 15th of a 31-day month gives the 15th, the 15th of
				// the next month, the 14th and the 14th. An empty schedule leaves
				// DateTime2.MinSystemDate, printed formatted.
				if (vikupGraph.Items.Count > 0)
				{
					var dateMode = XP.Common.Config.ClosedContractDateInVikupContracts;
					switch (dateMode)
					{
						case "0":
							closeContractDate = vikupGraph.Items.Last().PaymentDate;
							break;
						case "1":
							closeContractDate = vikupGraph.Items.Last().PaymentDate.AddMonths(1);
							break;
						case "2":
							closeContractDate = vikupGraph.Items.Last().PaymentDate.AddMonths(1).AddDays(-1);
							break;
						case "3":
							closeContractDate = vikupGraph.Items.Last().PaymentDate.AddDays(30);
							break;
						default:
							closeContractDate = vikupGraph.Items.Last().PaymentDate;
							break;
					}
				}
				tags.Add("vikupContractClosedDate", closeContractDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));

				// The MaxCountMontsInVikupContracts setting gives the number of schedule rows the
				// template expects, with 36 passed to GetInt as the fallback;
				// AddTagsForPaymentGraph clamps it further.
				AddTagsForPaymentGraph(tags, vikupGraph, CommonTools.GetInt(XP.Common.Config.MaxCountMontsInVikupContracts, 36));
			}

			// Информация об ЭП
			var esigns = dog.ESigns;
			// Only the last e-signature is printed. Null fields become empty strings, and
			// non-empty contract URLs are joined with ", ". With no signatures, all six keys are
			// blank.
			var dogESign_SignDate = "";
			var dogESign_ContractVersion = "";
			var dogESign_ContractUrl = "";
			var dogESign_KeyTransport = "";
			var dogESign_UserSignKey = "";
			var dogESign_UserSignHash = "";
			if (esigns != null && esigns.Count > 0)
			{
				var eSign = esigns.Last();
				dogESign_SignDate = eSign.SignDate ?? "";
				dogESign_ContractVersion = eSign.ContractVersion ?? "";
				dogESign_ContractUrl = eSign.ContractUrl != null ? string.Join(", ", eSign.ContractUrl.Where(x => !string.IsNullOrEmpty(x))) : "";
				dogESign_KeyTransport = eSign.KeyTransport ?? "";
				dogESign_UserSignKey = eSign.UserSignKey ?? "";
				dogESign_UserSignHash = eSign.UserSignHash ?? "";
			}
			tags.Add("dogESign_SignDate", dogESign_SignDate);
			tags.Add("dogESign_ContractVersion", dogESign_ContractVersion);
			tags.Add("dogESign_ContractUrl", dogESign_ContractUrl);
			tags.Add("dogESign_KeyTransport", dogESign_KeyTransport);
			tags.Add("dogESign_UserSignKey", dogESign_UserSignKey);
			tags.Add("dogESign_UserSignHash", dogESign_UserSignHash);
		}

		/// <summary>
		/// Turns a payment graph into per-row tags numbered from 1, plus early buyout, first, last
		/// and most frequent payment, penalty and total tags. Row tags and totals come from
		/// PrintedGraphVersion, while the first, last and most frequent payments come from Items.
		/// maxMonth is the number of rows the template holds; rows without a graph item are filled
		/// with "---".
		/// </summary>
		protected static void AddTagsForPaymentGraph(Dictionary<string, string> tags, DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphInfo graph, int maxMonth)
		{
			var none = "---";
			// A non-positive maxMonth becomes 36 and anything above 60 becomes 60, so 0 gives 36
			// and 72 gives 60. A graph longer than maxMonth still prints all its own rows.
			if (maxMonth <= 0)
			{
				maxMonth = 36;
			}
			if (maxMonth > 60)
			{
				maxMonth = 60;
			}
			var paymentGraphRows = new List<PaymentGraphPrintRow>();

			var allSum = (decimal)0;
			var allPercent = (decimal)0;
			var allBase = (decimal)0;

			if (graph != null)
			{
				tags.Add("fullCloseMinMonth", graph.GraphSettings.FullCloseMinMonth.ToString());
				// FullCloseMinMonth is the first month in which early buyout is allowed. The
				// sentence names FullCloseMinMonth − 1 in figures and words, so 4 gives "3
				// (<words>)". A value of 1 or less gives the unrestricted sentence.
				if (graph.GraphSettings.FullCloseMinMonth > 1)
				{
					tags.Add("fullCloseMinMonthString", "вправе выкупить ТС досрочно, но не ранее чем через " + (graph.GraphSettings.FullCloseMinMonth - 1) + " (" + Morfology.ConvertNumericToText(graph.GraphSettings.FullCloseMinMonth - 1) + ") месяца со дня заключения настоящего договора");
				}
				else
				{
					tags.Add("fullCloseMinMonthString", "вправе выкупить ТС досрочно");
				}

				if (graph.GraphSettings.FullCloseMinMonth > 0)
				{
					// For a positive FullCloseMinMonth, the dates come from the printed item at
					// index FullCloseMinMonth − 1 (4 gives the fourth row), which must exist. The
					// previous row uses index FullCloseMinMonth − 2 and falls back to "---" when
					// out of range, as it is for 1.
					tags.Add("aviableFullClosedMonthNum", (graph.GraphSettings.FullCloseMinMonth - 1).ToString());
					tags.Add("aviableFullClosedMonthNumString", PrintedLetterSum((graph.GraphSettings.FullCloseMinMonth - 1)));
					tags.Add("aviableFullClosedMonthDate", graph.PrintedGraphVersion.Items[graph.GraphSettings.FullCloseMinMonth - 1].PaymentDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));
					tags.Add("aviableFullClosedMonthBeginDate", graph.PrintedGraphVersion.Items[graph.GraphSettings.FullCloseMinMonth - 1].IntervalBeginDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));

					var tryPrevMonth = graph.GraphSettings.FullCloseMinMonth - 2;
					if (tryPrevMonth >= 0 && tryPrevMonth < graph.PrintedGraphVersion.Items.Count)
					{
						tags.Add("prevAviableFullClosedMonthDate", graph.PrintedGraphVersion.Items[tryPrevMonth].PaymentDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));
						tags.Add("prevAviableFullClosedMonthBeginDate", graph.PrintedGraphVersion.Items[tryPrevMonth].IntervalBeginDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));
					}
					else
					{
						tags.Add("prevAviableFullClosedMonthDate", none);
						tags.Add("prevAviableFullClosedMonthBeginDate", none);
					}
				}
				else
				{
					// With no restriction, the first printed row stands for the earliest buyout,
					// so the graph needs at least one printed item here.
					tags.Add("aviableFullClosedMonthNum", "1");
					tags.Add("aviableFullClosedMonthNumString", PrintedLetterSum(1));
					tags.Add("aviableFullClosedMonthDate", graph.PrintedGraphVersion.Items[0].PaymentDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));
					tags.Add("aviableFullClosedMonthBeginDate", graph.PrintedGraphVersion.Items[0].IntervalBeginDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));
					tags.Add("prevAviableFullClosedMonthDate", none);
					tags.Add("prevAviableFullClosedMonthBeginDate", none);
				}

				#region Full graph
				var index = 1;
				foreach (var task in graph.PrintedGraphVersion.Items)
				{
					var newRow = new PaymentGraphPrintRow();
					newRow.NumberPayment = index;
					newRow.NumberPaymentString = index.ToString();
					newRow.PaymentDate = DRADELIN.Base.Utils.DateTools.GetDateString(task.PaymentDate);
					newRow.IntervalBeginDate = DRADELIN.Base.Utils.DateTools.GetDateString(task.IntervalBeginDate);
					newRow.PaymentDateM3 = DRADELIN.Base.Utils.DateTools.GetDateString(task.PaymentDate.AddDays(-3));
					newRow.BaseSumm = PrintedSumm(task.BaseSumm);
					allBase += task.BaseSumm;
					newRow.PercentSumm = PrintedSumm(task.PercentSumm);
					allPercent += task.PercentSumm;
					newRow.PaymentSumm = PrintedSumm(task.TotalSumm);
					newRow.Saldo = PrintedSumm(task.Saldo);
					newRow.SaldoAndPaymentSum = PrintedSumm((task.TotalSumm + task.Saldo));

					allSum += (task.TotalSumm);
					newRow.PreviousSaldo = PrintedSumm(task.PreviousSaldo);
					// Rows before FullCloseMinMonth show a zero close sum; from that row on it is
					// the payment plus the remaining balance. With FullCloseMinMonth 4, rows 1–3
					// print 0 and row 4 prints its TotalSumm + Saldo.
					if (graph.GraphSettings.FullCloseMinMonth > 0 && index < graph.GraphSettings.FullCloseMinMonth)
					{
						newRow.TotalCloseSum = PrintedSumm(0);
					}
					else
					{
						newRow.TotalCloseSum = PrintedSumm(task.TotalSumm + task.Saldo);
					}

					paymentGraphRows.Add(newRow);
					index++;
				}

				// Placeholder rows continue the numbering after the real ones up to maxMonth, so a
				// 24-row graph with maxMonth 36 adds rows 25–36 filled with "---".
				for (var numberPayment = index; numberPayment <= maxMonth; numberPayment++)
				{
					var newRow = new PaymentGraphPrintRow();
					newRow.NumberPayment = numberPayment;
					newRow.NumberPaymentString = none;
					newRow.PaymentDate = none;
					newRow.IntervalBeginDate = none;
					newRow.PaymentDateM3 = none;
					newRow.SaldoAndPaymentSum = none;
					newRow.BaseSumm = none;
					newRow.PercentSumm = none;
					newRow.PaymentSumm = none;
					newRow.Saldo = none;
					newRow.PreviousSaldo = none;
					newRow.TotalCloseSum = none;

					paymentGraphRows.Add(newRow);
				}

				if (graph.Items.FirstOrDefault() != null)
				{
					var fPaymentSum = graph.Items.FirstOrDefault();
					tags.Add("fPayment", PrintedSumm(fPaymentSum.TotalSumm));
					tags.Add("fPaymentWriting", PrintedLetterSum(fPaymentSum.TotalSumm));
					tags.Add("fPaymentDay", fPaymentSum.PaymentDate.ToString("dd"));
					tags.Add("fPaymentDate", fPaymentSum.PaymentDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));
				}
				else
				{
					tags.Add("fPayment", "");
					tags.Add("fPaymentWriting", "");
					tags.Add("fPaymentDay", "");
					tags.Add("fPaymentDate", "");
				}

				if (graph.Items.LastOrDefault() != null)
				{
					var lPaymentSum = graph.Items.LastOrDefault();
					tags.Add("lPayment", PrintedSumm(lPaymentSum.TotalSumm));
					tags.Add("lPaymentWriting", PrintedLetterSum(lPaymentSum.TotalSumm));
					tags.Add("lPaymentDate", lPaymentSum.PaymentDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));
				}
				else
				{
					tags.Add("lPayment", "");
					tags.Add("lPaymentWriting", "");
					tags.Add("lPaymentDate", "");
				}
				// Finds the most frequent TotalSumm: items are grouped by amount, groups ordered
				// by size, and the first is taken. OrderByDescending is stable, so on a tie the
				// amount seen first wins. Payments of 10000, 10000, 10000 and 9500 give 10000.
				var maxPaymentSum = graph.Items.GroupBy(x => (decimal)x.TotalSumm).OrderByDescending(x => x.Count()).FirstOrDefault();
				if (maxPaymentSum != null)
				{
					var mfPaymentSum = maxPaymentSum.FirstOrDefault();
					if (mfPaymentSum != null)
					{
						tags.Add("mfPayment", PrintedSumm(mfPaymentSum.TotalSumm));
						tags.Add("mfPaymentWriting", PrintedLetterSum(mfPaymentSum.TotalSumm));
					}
					else
					{
						tags.Add("mfPayment", "");
						tags.Add("mfPaymentWriting", "");
					}
				}
				else
				{
					tags.Add("mfPayment", "");
					tags.Add("mfPaymentWriting", "");
				}

				// The penalty tags take the per-day percent from the settings and, when it is
				// positive, the sum GetPercentSumWithRound computes from the graph's Summ; a zero
				// percent keeps the sum at 0. The same steps repeat below for
				// PenyPercentPerDay_Second under the Int1 keys.
				var allPeny = graph.GraphSettings.PenyPercentPerDay;
				var allPenyNds = (decimal)0;
				if (allPeny > 0)
				{
					allPenyNds = (decimal)CommonTools.GetPercentSumWithRound(graph.GraphSettings.Summ, allPeny);
				}
				tags.Add("penySum_Int0_Percent", PrintedSumm(allPeny));
				tags.Add("penySum_Int0_Sum", PrintedSummWithKop(Convert.ToDouble(allPenyNds)));
				tags.Add("penySum_Int0_Sum_Writting", PrintedLetterSummWithKop(allPenyNds, false, false));
				tags.Add("penySum_Int0_Sum_Writting_WithKop", PrintedLetterSummWithKop(allPenyNds, true, true));

				allPeny = graph.GraphSettings.PenyPercentPerDay_Second;
				allPenyNds = (decimal)0;
				if (allPeny > 0)
				{
					allPenyNds = (decimal)CommonTools.GetPercentSumWithRound(graph.GraphSettings.Summ, allPeny);
				}
				tags.Add("penySum_Int1_Percent", PrintedSumm(allPeny));
				tags.Add("penySum_Int1_Sum", PrintedSummWithKop(Convert.ToDouble(allPenyNds)));
				tags.Add("penySum_Int1_Sum_Writting", PrintedLetterSummWithKop(allPenyNds, false, false));
				tags.Add("penySum_Int1_Sum_Writting_WithKop", PrintedLetterSummWithKop(allPenyNds, true, true));
				#endregion
			}
			else
			{
				// Without a graph only a reduced key set is written, every row is a placeholder
				// and the penalty values are zero. The early buyout dates, fPaymentDay,
				// fPaymentDate, lPaymentDate, mfPayment and the WithKop penalty keys are not
				// written in this case.
				tags.Add("fullCloseMinMonth", "");
				tags.Add("fullCloseMinMonthString", "");
				tags.Add("fPayment", "");
				tags.Add("fPaymentWriting", "");
				tags.Add("lPayment", "");
				tags.Add("lPaymentWriting", "");

				for (var j = 1; j <= maxMonth; j++)
				{
					var newRow = new PaymentGraphPrintRow();
					newRow.NumberPayment = j;
					newRow.NumberPaymentString = none;
					newRow.PaymentDate = none;
					newRow.IntervalBeginDate = none;
					newRow.PaymentDateM3 = none;
					newRow.SaldoAndPaymentSum = none;
					newRow.BaseSumm = none;
					newRow.PercentSumm = none;
					newRow.PaymentSumm = none;
					newRow.Saldo = none;
					newRow.PreviousSaldo = none;
					newRow.TotalCloseSum = none;

					paymentGraphRows.Add(newRow);
				}

				tags.Add("penySum_Int0_Percent", PrintedSumm(0L));
				tags.Add("penySum_Int0_Sum", PrintedSumm(0L));
				tags.Add("penySum_Int0_Sum_Writting", PrintedLetterSum(0));
				tags.Add("penySum_Int1_Percent", PrintedSumm(0L));
				tags.Add("penySum_Int1_Sum", PrintedSumm(0L));
				tags.Add("penySum_Int1_Sum_Writting", PrintedLetterSum(0));
			}

			// Row fields map to keys as follows: pgn number, pgd payment date, pgo interval start,
			// pgdm3 date minus three days, pgs base, pgp percent, pgt payment, pgr balance, pstp
			// payment plus balance, pgps previous balance, ptcs close sum.
			foreach (var row in paymentGraphRows)
			{
				tags.Add("pgn_" + row.NumberPayment, row.NumberPaymentString);
				tags.Add("pgd_" + row.NumberPayment, row.PaymentDate);

				tags.Add("pgo_" + row.NumberPayment, row.IntervalBeginDate);
				tags.Add("pgdm3_" + row.NumberPayment, row.PaymentDateM3);

				tags.Add("pgs_" + row.NumberPayment, row.BaseSumm);
				tags.Add("pgp_" + row.NumberPayment, row.PercentSumm);
				tags.Add("pgt_" + row.NumberPayment, row.PaymentSumm);
				tags.Add("pgr_" + row.NumberPayment, row.Saldo);
				tags.Add("pstp_" + row.NumberPayment, row.SaldoAndPaymentSum);

				tags.Add("pgps_" + row.NumberPayment, row.PreviousSaldo);

				tags.Add("ptcs_" + row.NumberPayment, row.TotalCloseSum);
			}

			// Totals are sums over the printed rows only, zero without a graph. Each is written in
			// figures and as "<figures> (<words>) руб. NN коп.".
			tags.Add("pgt_total", PrintedSumm(allSum));
			tags.Add("pgt_total_Writting_WithKop", PrintedLetterSummWithKop(allSum, true, true));
			tags.Add("pgp_total", PrintedSumm(allPercent));
			tags.Add("pgp_total_Writting_WithKop", PrintedLetterSummWithKop(allPercent, true, true));
			tags.Add("pgs_total", PrintedSumm(allBase));
			tags.Add("pgs_total_Writting_WithKop", PrintedLetterSummWithKop(allBase, true, true));
		}

		/// <summary>
		/// Writes today's date, day, month title, year and date-time, each only when the key is
		/// absent, so it can run before or after helpers that set the same keys. DateTime.Now is
		/// read once, so all five values describe the same moment.
		/// </summary>
		protected static void AddTagForCurrentDate(Dictionary<string, string> tags)
		{
			var currentDate = DateTime.Now;
			if (!tags.ContainsKey("currentDate"))
			{
				tags.Add("currentDate", currentDate.Date.ToString(DRADELIN.Base.Config.DefaultDateFormat));
			}
			if (!tags.ContainsKey("currentDateDay"))
			{
				tags.Add("currentDateDay", currentDate.Date.ToString("dd"));
			}
			if (!tags.ContainsKey("currentDateMonth"))
			{
				tags.Add("currentDateMonth", OBBELOR.Libs.DateTime2.GetMonthTitle(currentDate.Date, true));
			}
			if (!tags.ContainsKey("currentDateYear"))
			{
				tags.Add("currentDateYear", currentDate.Date.Year.ToString());
			}
			if (!tags.ContainsKey("currentDateTime"))
			{
				tags.Add("currentDateTime", currentDate.ToString(DRADELIN.Base.Config.DefaultTimeMediumFormat));
			}
		}

		/// <summary>
		/// Assembles the tags for a contract opening print: date and number, the first OpenContract
		/// operation's accounting date, company data for the user's item, then the client, car,
		/// damages, equipment, additional info, contract figures from the contract's own
		/// OpenedInfo, and the in and out acts. The helpers use Add, so adding another one that
		/// writes an existing key makes this throw.
		/// </summary>
		public static Dictionary<string, string> GetTagsForOpenContract(XP.Common.Contracts.Base.BaseXPContract dog, Tortalor.Aquilon2.Core.User user, DateTime operationDate)
		{
			var tags = new Dictionary<string, string>();

			AddTagForCurrentDate(tags);

			AddTagsForDogNumber(tags, dog);

			// The first OpenContract operation supplies accountDate; with none, the key is still
			// written, blank.
			var operation = dog.GetContractOperations(true).Where(x => x.OperationType == DRADELIN.Base.Operations.OperationTypes.OpenContract).FirstOrDefault();
			if (operation != null)
			{
				tags.Add("accountDate", operation.AccountingDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));
			}
			else
			{
				tags.Add("accountDate", "");
			}

			AddTagsForCompany(tags, dog, user.GetItem() as Tortalor.Aquilon2.Core.Item);
			AddTagForClient(tags, dog, dog.Client, "");
			AddTagForAuto(tags, dog.AutoInfo, "");
			AddTagForDamages(tags, dog);
			AddTagForDamagesPrice(tags, dog);
			AddTagForEquipment(tags, dog);
			AddTagForAutoAdditionalInfo(tags, dog);
			AddTagsForContract(tags, dog, dog.OpenedInfo);
			GetTagsForAct(tags, dog.GetInAct());
			GetTagsForAct(tags, dog.GetOutnAct());
			return tags;
		}

		/// <summary>
		/// Writes act.&lt;type&gt;.… tags for one act, where the type part is "out", "in" or
		/// "period" by ActType; any other type leaves it empty, giving keys such as
		/// act..plannedTime. A null act writes nothing. An act in the ELimination state gets all
		/// twelve values blank; otherwise times, fuel, mileage, body and salon states and the last
		/// e-signature fill them. Two acts of the same type in one dictionary throw on Add.
		/// </summary>
		public static void GetTagsForAct(Dictionary<string, string> tags, XP.Common.Acts.XPActInfo act)
		{
			if (act == null) return;

			var actName = "";
			switch (act.ActType)
			{
				case (DRADELIN.Base.Acts.ActTypes.Out):
					actName = "out";
					break;
				case (DRADELIN.Base.Acts.ActTypes.In):
					actName = "in";
					break;
				case (DRADELIN.Base.Acts.ActTypes.Period):
					actName = "period";
					break;
			}

			string plannedTime = "",
				clientTime = "",
				fuelCount = "",
				milleage = "",
				bodyStatus = "",
				salonStatus = "";

			var signDate = "";
			var contractVersion = "";
			var contractUrl = "";
			var keyTransport = "";
			var userSignKey = "";
			var userSignHash = "";

			if (act.ActState != DRADELIN.Base.Acts.ActStates.ELimination)
			{
				plannedTime = act.PlannedTime.ToString(DRADELIN.Base.Config.DefaultTimeMediumFormat);
				clientTime = act.ClientTime.ToString(DRADELIN.Base.Config.DefaultTimeMediumFormat);
				fuelCount = act.FuelCountSt.ToString();
				milleage = act.MilleageSt.ToString();
				bodyStatus = DRADELIN.Base.Acts.View.ActsExtention.ToBaseViewRentRepresentation(act.BodyStatus);
				salonStatus = DRADELIN.Base.Acts.View.ActsExtention.ToBaseViewRentRepresentation(act.SalonStatus);

				var esigns = act.ESigns;
				if (esigns != null && esigns.Count > 0)
				{
					var eSign = esigns.Last();
					signDate = eSign.SignDate ?? "";
					contractVersion = eSign.ContractVersion ?? "";
					contractUrl = eSign.ContractUrl != null ? string.Join(", ", eSign.ContractUrl.Where(x => !string.IsNullOrEmpty(x))) : "";
					keyTransport = eSign.KeyTransport ?? "";
					userSignKey = eSign.UserSignKey ?? "";
					userSignHash = eSign.UserSignHash ?? "";
				}
			}

			tags.Add("act." + actName + ".plannedTime", plannedTime);
			tags.Add("act." + actName + ".clientTime", clientTime);
			tags.Add("act." + actName + ".fuelCount", fuelCount);
			tags.Add("act." + actName + ".milleage", milleage);
			tags.Add("act." + actName + ".bodyStatus", bodyStatus);
			tags.Add("act." + actName + ".salonStatus", salonStatus);

			tags.Add("act." + actName + ".ESign.SignDate", signDate);
			tags.Add("act." + actName + ".ESign.ContractVersion", contractVersion);
			tags.Add("act." + actName + ".ESign.ContractUrl", contractUrl);
			tags.Add("act." + actName + ".ESign.KeyTransport", keyTransport);
			tags.Add("act." + actName + ".ESign.UserSignKey", userSignKey);
			tags.Add("act." + actName + ".ESign.UserSignHash", userSignHash);
		}

		/// <summary>
		/// Builds the tags for an extension print from the operation with operationId. Its
		/// AdditionalInfo JSON is deserialized into an OpenedInfo with the shared date settings and
		/// given to AddTagsForContract in place of the contract's own. If that info is empty or
		/// deserializes to null, the result holds only extensionDate set to "info is null". No act
		/// tags are written here.
		/// </summary>
		public static Dictionary<string, string> GetTagsForExtendContract(XP.Common.Contracts.Base.BaseXPContract dog, Tortalor.Aquilon2.Core.User user, long operationId)
		{
			var operationTask = new DRADELIN.Base.Operations.OperationItemsFactory().GetById(operationId);
			OpenedInfo operationInfo = null;
			if (!String.IsNullOrEmpty(operationTask.AdditionalInfo))
			{
				operationInfo = Newtonsoft.Json.JsonConvert.DeserializeObject(operationTask.AdditionalInfo, typeof(OpenedInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as OpenedInfo;
			}

			var tags = new Dictionary<string, string>();

			if (operationInfo == null)
			{
				tags.Add("extensionDate", "info is null");
				return tags;
			}

			// openedAccountDate is the first OpenContract operation's date, or
			// DateTime2.MinSystemDate formatted when there is none. accountDate and
			// extensionAccountDate both hold the extension operation's own accounting date.
			var firstOperation = dog.GetContractOperations(true).FirstOrDefault(x => x.OperationType == DRADELIN.Base.Operations.OperationTypes.OpenContract);
			var firstOperationDate = firstOperation != null ? firstOperation.AccountingDate : OBBELOR.Libs.DateTime2.MinSystemDate;
			tags.Add("openedAccountDate", firstOperationDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));
			tags.Add("accountDate", operationTask.AccountingDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));
			tags.Add("extensionAccountDate", operationTask.AccountingDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));
			tags.Add("extensionDate", operationInfo.DateTimeFrom.ToString(DRADELIN.Base.Config.DefaultDateFormat));
			// extensionNumber is the 1-based position of this operation among the PayAsRent
			// operations sorted by accounting date: the third such operation gives 3, and 0 means
			// it was not found among them.
			var extOperations = dog.GetContractOperations(true).Where(x => x.OperationType == DRADELIN.Base.Operations.OperationTypes.PayAsRent).OrderBy(x => x.AccountingDate).ToList();
			var realNumberOperation = 0;
			for (var operationIndex = 0; operationIndex < extOperations.Count; operationIndex++)
			{
				if (extOperations[operationIndex].Id == operationTask.Id)
				{
					realNumberOperation = operationIndex + 1;
				}
			}

			tags.Add("extensionNumber", realNumberOperation.ToString());

			// AddTagForCurrentDate checks each key before adding, so running it after the
			// extension tags does not clash with them.
			AddTagForCurrentDate(tags);

			AddTagsForDogNumber(tags, dog);
			AddTagsForCompany(tags, dog, user.GetItem() as Tortalor.Aquilon2.Core.Item);
			AddTagForClient(tags, dog, dog.Client, "");
			AddTagForAuto(tags, dog.AutoInfo, "");
			AddTagForDamages(tags, dog);
			AddTagForDamagesPrice(tags, dog);
			AddTagForEquipment(tags, dog);
			AddTagForAutoAdditionalInfo(tags, dog);
			AddTagsForContract(tags, dog, operationInfo);

			return tags;
		}

		/// <summary>
		/// Same assembly as GetTagsForOpenContract, including both acts and the contract's own
		/// OpenedInfo; accountDate is again the opening operation's date.
		/// </summary>
		public static Dictionary<string, string> GetTagsForCloseContract(XP.Common.Contracts.Base.BaseXPContract dog, Tortalor.Aquilon2.Core.User user, long operationId)
		{
			var tags = new Dictionary<string, string>();

			AddTagForCurrentDate(tags);

			AddTagsForDogNumber(tags, dog);

			var operationList = dog.GetContractOperations(true);
			var operation = operationList.Where(x => x.OperationType == DRADELIN.Base.Operations.OperationTypes.OpenContract).FirstOrDefault();
			if (operation != null)
			{
				tags.Add("accountDate", operation.AccountingDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));
			}
			else
			{
				tags.Add("accountDate", "");
			}

			AddTagsForCompany(tags, dog, user.GetItem() as Tortalor.Aquilon2.Core.Item);
			AddTagForClient(tags, dog, dog.Client, "");
			AddTagForAuto(tags, dog.AutoInfo, "");
			AddTagForDamages(tags, dog);
			AddTagForDamagesPrice(tags, dog);
			AddTagForEquipment(tags, dog);
			AddTagForAutoAdditionalInfo(tags, dog);

			AddTagsForContract(tags, dog, dog.OpenedInfo);

			GetTagsForAct(tags, dog.GetInAct());
			GetTagsForAct(tags, dog.GetOutnAct());

			return tags;
		}

		/// <summary>
		/// Loads a pay order by id. A non-positive id returns null without a lookup; callers then
		/// pass empty signer names and user ids of −1 to AddTagsForDirector.
		/// </summary>
		private static PayOrder GetPaymentOrder(long id)
		{
			if (id <= 0)
			{
				return null;
			}

			return new PayOrderItemsFactory().GetById(id);
		}

		/// <summary>
		/// Writes the filial's city, addresses, phones, site, structure name and filialAttr1..N. An
		/// empty address prints a "не задан …" notice instead of blank, and addressForReturns and
		/// storageAddress both use the storage address. With no filial, the values are empty and
		/// the attribute count comes from a new FilialSettings, so the same filialAttr keys exist
		/// either way.
		/// </summary>
		protected static void AddTagsFilialOnly(Dictionary<string, string> tags, DRADELIN.Base.Filials.Filial filial)
		{
			var filialCity = "";
			var filialAddress = "";
			var companyName = "";
			var filialStorageAddress = "";
			var filialPhone = "";
			var filialAlterPhone = "";
			var courtAddress = "";
			var site = "";

			string[] attrs = null;

			if (filial != null)
			{
				filialCity = filial.City;
				filialAddress = filial.Address;
				filialStorageAddress = filial.StorageAddress;
				filialPhone = filial.Phone;
				filialAlterPhone = filial.AlterPhone;
				courtAddress = filial.AdditionalSettings.CourtAddress;
				site = filial.Site;
				companyName = filial.StructName;
				attrs = filial.AdditionalSettings.Attrs;
			}
			else
			{
				var count = new DRADELIN.Base.Filials.FilialSettings().Attrs.Length;
				attrs = Enumerable.Range(0, count).Select(x => "").ToArray();
			}

			tags.Add("city", filialCity);
			tags.Add("addressForReturns", (!String.IsNullOrEmpty(filialStorageAddress)) ? filialStorageAddress : "не задан адрес возврата ТС");
			tags.Add("storageAddress", (!String.IsNullOrEmpty(filialStorageAddress)) ? filialStorageAddress : "не задан адрес хранения ТС");
			tags.Add("filialAddress", (!String.IsNullOrEmpty(filialAddress)) ? filialAddress : "не задан фактический адрес филиала");
			tags.Add("courtAddress", (!String.IsNullOrEmpty(courtAddress)) ? courtAddress : "не задан адрес суда");
			tags.Add("filialStructName", companyName);
			tags.Add("companyPhone", filialPhone);
			tags.Add("companyAlterPhone", filialAlterPhone);
			tags.Add("site", site);

			for (int i = 0; i < attrs.Length; i++)
			{
				tags.Add("filialAttr" + (i + 1).ToString(), attrs[i]);
			}
		}

		/// <summary>
		/// DateTime2.MinSystemDate stands for no date and is replaced by today. Only operDate is
		/// guarded by ContainsKey; the day, month, year and plus-N keys use Add, so a second call
		/// on one dictionary throws. An operation on the 28th of a 30-day month gives operDatePlus5
		/// on the 3rd of the next month.
		/// </summary>
		protected static void AddTagsForOperationDate(Dictionary<string, string> tags, DateTime operationDate)
		{
			if (operationDate == OBBELOR.Libs.DateTime2.MinSystemDate)
			{
				var currentDate = DateTime.Now;
				operationDate = currentDate.Date;
			}

			if (!tags.ContainsKey("operDate"))
			{
				tags.Add("operDate", operationDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));
			}
			tags.Add("operDateDayNumber", operationDate.Date.ToString("dd"));
			tags.Add("operDateMonthNumber", OBBELOR.Libs.DateTime2.GetMonthTitle(operationDate.Date, true));
			tags.Add("operDateYearNumber", operationDate.Date.Year.ToString());
			tags.Add("operDatePlus1", operationDate.AddDays(1).ToString(DRADELIN.Base.Config.DefaultDateFormat));
			tags.Add("operDatePlus5", operationDate.AddDays(5).ToString(DRADELIN.Base.Config.DefaultDateFormat));
			tags.Add("operDatePlus6", operationDate.AddDays(6).ToString(DRADELIN.Base.Config.DefaultDateFormat));
			tags.Add("operDatePlus7", operationDate.AddDays(7).ToString(DRADELIN.Base.Config.DefaultDateFormat));
			tags.Add("operDatePlus13", operationDate.AddDays(13).ToString(DRADELIN.Base.Config.DefaultDateFormat));
			tags.Add("operDatePlus14", operationDate.AddDays(14).ToString(DRADELIN.Base.Config.DefaultDateFormat));
		}

		/// <summary>
		/// Shorthand for the date keys without a suffix.
		/// </summary>
		protected static void AddTagDate(Dictionary<string, string> tags, DateTime date)
		{
			AddTagDate(tags, date, "");
		}

		/// <summary>
		/// Writes the day, month title and year, and two identical dd.MM.yyyy forms (aDate and
		/// actionDate), each with the suffix; the time of day is dropped.
		/// </summary>
		protected static void AddTagDate(Dictionary<string, string> tags, DateTime date, string dateSufix)
		{
			tags.Add("dayNumber" + dateSufix, date.Date.ToString("dd"));
			tags.Add("monthNumber" + dateSufix, OBBELOR.Libs.DateTime2.GetMonthTitle(date.Date, true));
			tags.Add("yearNumber" + dateSufix, date.Date.Year.ToString());
			tags.Add("aDate" + dateSufix, date.ToString("dd.MM.yyyy"));
			tags.Add("actionDate" + dateSufix, date.ToString("dd.MM.yyyy"));
		}

		/// <summary>
		/// Writes the director's position and short name from DirectorInfo, and short names for the
		/// accountant and cashier. It also writes full name, short name and position for the user
		/// who made the payment and for the user who signed. A non-positive id or an unknown user
		/// gives blanks. A found user's position is read from the "position" alias property of its
		/// item, which must be present.
		/// </summary>
		public static void AddTagsForDirector(Dictionary<string, string> tags, string director, string accountant, string kassir, long paymentUserId, long signUserId)
		{
			var directorInfo = new DRADELIN.Base.Documents.DirectorInfo(director);
			tags.Add("directorPosition", directorInfo.Position);
			tags.Add("directorFIO", directorInfo.ShortFio);
			tags.Add("accFIO", DRADELIN.Base.Utils.CommonTools.GetShortFio(accountant));
			tags.Add("kassirFIO", DRADELIN.Base.Utils.CommonTools.GetShortFio(kassir));

			if (paymentUserId > 0)
			{
				var user = new DRADELIN.Base.Users.UserItemsFactory().GetUser(paymentUserId, false);
				if (user != null)
				{
					var puFIO = DRADELIN.Base.Users.UserExtension.GetFio(user).Result;
					tags.Add("puFIOShort", DRADELIN.Base.Utils.CommonTools.GetShortFio(puFIO));
					tags.Add("puFIO", puFIO);
					tags.Add("puPosition", user.GetItem().AliasProperties["position"].StringValue);
				}
				else
				{
					tags.Add("puFIOShort", "");
					tags.Add("puFIO", "");
					tags.Add("puPosition", "");
				}
			}
			else
			{
				tags.Add("puFIOShort", "");
				tags.Add("puFIO", "");
				tags.Add("puPosition", "");
			}

			if (signUserId > 0)
			{
				var user = new DRADELIN.Base.Users.UserItemsFactory().GetUser(signUserId, false);
				if (user != null)
				{
					var suFIO = DRADELIN.Base.Users.UserExtension.GetFio(user).Result;
					tags.Add("suFIOShort", DRADELIN.Base.Utils.CommonTools.GetShortFio(suFIO));
					tags.Add("suFIO", suFIO);
					tags.Add("suPosition", user.GetItem().AliasProperties["position"].StringValue);
				}
				else
				{
					tags.Add("suFIO", "");
					tags.Add("suFIOShort", "");
					tags.Add("suPosition", "");
				}
			}
			else
			{
				tags.Add("suFIO", "");
				tags.Add("suFIOShort", "");
				tags.Add("suPosition", "");
			}
		}

		/// <summary>
		/// Tags for a KO2 print tied to a contract: filial, dates, document number, client, sum in
		/// figures and words, company, correspondent accounts, basis texts and signers from the pay
		/// order. date falls back to today when it equals DateTime2.MinSystemDate. ci defaults to
		/// null, and then AddTagForClient writes no client tags.
		/// </summary>
		public static Dictionary<string, string> GetTagsForKO2(
			long documentObjectId,
			XP.Common.Contracts.Base.BaseXPContract contract, DateTime date, DateTime operationDate,
			string kassirFio, long docNumber, string docStringNumber, string accountNumber,
			double summ = 0.0, string osn = "", string osn2 = "", DRADELIN.Base.Clients.ClientInfo ci = null)
		{
			var po = GetPaymentOrder(documentObjectId);

			if (date == OBBELOR.Libs.DateTime2.MinSystemDate)
			{
				date = DateTime.Now.Date;
			}

			var tags = new Dictionary<string, string>();

			AddTagForCurrentDate(tags);

			AddTagsFilialOnly(tags, contract.Filial);
			AddTagsForOperationDate(tags, operationDate);
			AddTagDate(tags, date);

			// The document number prints only when the filial's PrintNumbersInKassaDocs is on and
			// docNumber is positive; the printed text is docStringNumber.
			if (contract.Filial.AdditionalSettings.PrintNumbersInKassaDocs)
			{
				if (docNumber > 0)
				{
					tags.Add("num", docStringNumber.ToString());
				}
				else
				{
					tags.Add("num", "");
				}
			}
			else
			{
				tags.Add("num", "");
			}

			tags.Add("date", date.ToString("dd.MM.yyyy"));
			AddTagForClient(tags, contract, ci, "");

			// summString and kop_summString hold words with the first letter capitalised, and summ
			// and kop_summ hold figures. r_summ is the ruble part from SplitSum and k_summ the
			// kopeck part. Zero kopecks print "00"; other values go through PrintedSumm without
			// padding, so 7 kopecks print as "7" while kop_summ ends in ",07".
			tags.Add("summString", DRADELIN.Base.Utils.CommonTools.FirstCharToUpper(PrintedLetterSum(summ)));
			tags.Add("summ", PrintedSumm(summ));
			tags.Add("kop_summString", DRADELIN.Base.Utils.CommonTools.FirstCharToUpper(PrintedLetterSummWithKop(summ, false)));
			tags.Add("kop_summ", PrintedSummWithKop(summ));

			int intValue = 0;
			int kopValue = 0;

			CommonTools.SplitSum(summ, out intValue, out kopValue);

			tags.Add("r_summ", PrintedSumm(intValue));
			if (kopValue == 0)
			{
				tags.Add("k_summ", "00");
			}
			else
			{
				tags.Add("k_summ", PrintedSumm(kopValue));
			}

			DRADELIN.Base.Companies.Company companyData = null;
			// Company tags come from CompaniesBuffer by the contract's CompanyId; without an
			// entry, org, cshortname, structname and okpo are not written. An empty StructTitle
			// falls back to the filial's structure name.
			if (DRADELIN.Base.Companies.Config.CompaniesBuffer.ContainsKey(contract.CompanyId))
			{
				companyData = DRADELIN.Base.Companies.Config.CompaniesBuffer[contract.CompanyId];
			}

			if (companyData != null)
			{
				tags.Add("org", companyData.CompanyName);
				tags.Add("cshortname", companyData.CompanyShortName);
				var tmpStructTitle = companyData.StructTitle;
				if (String.IsNullOrEmpty(tmpStructTitle))
				{
					tmpStructTitle = contract.Filial.StructName;
				}
				tags.Add("structname", tmpStructTitle);
				tags.Add("okpo", companyData.OKPO);
			}

			var tmpCorAccount = "";
			var tmpCorAccountReq = "";
			// accountNumber holds two accounts separated by ":", and exactly two non-empty parts
			// are required. So "50:62" gives ka "50" and ca "62", while "50", "50:" or "50:62:70"
			// leave both blank.
			if (!String.IsNullOrEmpty(accountNumber))
			{
				var ls = accountNumber.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
				if (ls.Length == 2)
				{
					tmpCorAccount = ls[0];
					tmpCorAccountReq = ls[1];
				}
			}

			tags.Add("ka", tmpCorAccount);
			tags.Add("ca", tmpCorAccountReq);
			tags.Add("osn", osn);
			tags.Add("osn2", osn2);

			// Director and accountant come from the pay order and the cashier from the argument;
			// without a pay order, the names are blank and both user ids are −1.
			AddTagsForDirector(tags, (po != null) ? po.Director : "", (po != null) ? po.Accountant : "", kassirFio, (po != null) ? po.OwnerId : -1, (po != null) ? po.DogovorSignUserId : -1);

			return tags;
		}

		/// <summary>
		/// Variant of GetTagsForKO2 without a contract or client. The filial is looked up in
		/// FilialsBuffer by id, and company names, director, accountant and cashier come from
		/// arguments. When the filial is unknown, no filial tags are written and num is blank. osn2
		/// is not written here.
		/// </summary>
		public static Dictionary<string, string> GetTagsForKO2_Inner(
			long documentObjectId,
			long filialId, DateTime date, long docNumber, string docStringNumber, string accountNumber,
			double summ, string osn,
			string companyName, string companyShortName, string structTitle, string director, string accountant, string kassir, string okpo, DateTime operationDate)
		{
			var po = GetPaymentOrder(documentObjectId);

			if (date == OBBELOR.Libs.DateTime2.MinSystemDate)
			{
				date = DateTime.Now.Date;
			}

			var tags = new Dictionary<string, string>();

			AddTagForCurrentDate(tags);

			AddTagsForOperationDate(tags, operationDate);
			AddTagDate(tags, date);

			DRADELIN.Base.Filials.Filial filial = null;
			if (DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(filialId))
			{
				filial = DRADELIN.Base.Filials.Config.FilialsBuffer[filialId];
			}

			if (filial != null)
			{
				AddTagsFilialOnly(tags, filial);

				if (filial.AdditionalSettings.PrintNumbersInKassaDocs)
				{
					if (docNumber > 0)
					{
						tags.Add("num", docStringNumber.ToString());
					}
					else
					{
						tags.Add("num", "");
					}
				}
				else
				{
					tags.Add("num", "");
				}
			}
			else
			{
				tags.Add("num", "");
			}

			tags.Add("date", date.ToString("dd.MM.yyyy"));

			tags.Add("summString", DRADELIN.Base.Utils.CommonTools.FirstCharToUpper(PrintedLetterSum(summ)));
			tags.Add("summ", PrintedSumm(summ));
			tags.Add("kop_summString", DRADELIN.Base.Utils.CommonTools.FirstCharToUpper(PrintedLetterSummWithKop(summ, false)));
			tags.Add("kop_summ", PrintedSummWithKop(summ));

			int intValue = 0;
			int kopValue = 0;

			CommonTools.SplitSum(summ, out intValue, out kopValue);

			tags.Add("r_summ", PrintedSumm(intValue));
			if (kopValue == 0)
			{
				tags.Add("k_summ", "00");
			}
			else
			{
				tags.Add("k_summ", PrintedSumm(kopValue));
			}

			tags.Add("osn", osn);

			tags.Add("org", companyName);
			tags.Add("cshortname", companyShortName);
			tags.Add("structname", structTitle);
			tags.Add("okpo", okpo);

			var tmpCorAccount = "";
			var tmpCorAccountReq = "";
			if (!String.IsNullOrEmpty(accountNumber))
			{
				var ls = accountNumber.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
				if (ls.Length == 2)
				{
					tmpCorAccount = ls[0];
					tmpCorAccountReq = ls[1];
				}
			}

			tags.Add("ka", tmpCorAccount);
			tags.Add("ca", tmpCorAccountReq);

			AddTagsForDirector(tags, director, accountant, kassir, (po != null) ? po.OwnerId : -1, (po != null) ? po.DogovorSignUserId : -1);

			return tags;
		}

		/// <summary>
		/// Tags for a KO1 print tied to a contract. Key names differ from KO2: summ holds the words
		/// and summ2 the figures, the kopeck keys follow the same pattern, and the second account
		/// is "da" instead of "ca". date falls back to today after the operation-date tags are
		/// written, and osn2 is always empty.
		/// </summary>
		public static Dictionary<string, string> GetTagsForKO1(long documentObjectId, XP.Common.Contracts.Base.BaseXPContract di, DateTime date, long docNumber, string docStringNumber, string accountNumber, double summ, bool isNds, string osn, DRADELIN.Base.Clients.ClientInfo ci, DateTime operationDate, string kassirFio)
		{
			var po = GetPaymentOrder(documentObjectId);

			var tags = new Dictionary<string, string>();

			AddTagForCurrentDate(tags);

			AddTagsFilialOnly(tags, di.Filial);
			AddTagsForOperationDate(tags, operationDate);

			if (date == OBBELOR.Libs.DateTime2.MinSystemDate)
			{
				date = DateTime.Now.Date;
			}
			AddTagDate(tags, date);

			if (di.Filial.AdditionalSettings.PrintNumbersInKassaDocs)
			{
				if (docNumber > 0)
				{
					tags.Add("num", docStringNumber.ToString());
				}
				else
				{
					tags.Add("num", "");
				}
			}
			else
			{
				tags.Add("num", "");
			}

			tags.Add("date", date.ToString("dd.MM.yyyy"));

			AddTagForClient(tags, di, ci, "");
			tags.Add("summ2", PrintedSumm(summ));
			tags.Add("summ", DRADELIN.Base.Utils.CommonTools.FirstCharToUpper(PrintedLetterSum(summ)));
			tags.Add("kop_summ2", PrintedSummWithKop(summ));
			tags.Add("kop_summ", DRADELIN.Base.Utils.CommonTools.FirstCharToUpper(PrintedLetterSummWithKop(summ, false)));

			int intValue = 0;
			int kopValue = 0;

			CommonTools.SplitSum(summ, out intValue, out kopValue);

			tags.Add("r_summ2", PrintedSumm(intValue));
			if (kopValue == 0)
			{
				tags.Add("k_summ2", "00");
			}
			else
			{
				tags.Add("k_summ2", PrintedSumm(kopValue));
			}

			DRADELIN.Base.Companies.Company companyData = null;
			if (DRADELIN.Base.Companies.Config.CompaniesBuffer.ContainsKey(di.CompanyId))
			{
				companyData = DRADELIN.Base.Companies.Config.CompaniesBuffer[di.CompanyId];
			}

			if (companyData != null)
			{
				tags.Add("org", companyData.CompanyName);
				tags.Add("cshortname", companyData.CompanyShortName);
				var tmp = companyData.StructTitle;
				if (String.IsNullOrEmpty(tmp))
				{
					tmp = di.Filial.StructName;
				}
				tags.Add("structname", tmp);
				tags.Add("okpo", companyData.OKPO);

				// Company VAT is printed only when the company's NDS rate is positive. The
				// Externals method uses CalcNdsInSum and Internals uses CalcNdsUpper; any other
				// method leaves the sum at 0 but still writes the string with that 0.
				if (companyData.NDS > 0)
				{
					var ndsSum = (double)0;
					if (companyData.NdsCalcMethod == (long)DRADELIN.Base.FinTech.NDSCalcMethods.Externals)
					{
						ndsSum = DRADELIN.Base.FinTech.Nds.CalcNdsInSum(summ, companyData.NDS);
					}
					else if (companyData.NdsCalcMethod == (long)DRADELIN.Base.FinTech.NDSCalcMethods.Internals)
					{
						ndsSum = DRADELIN.Base.FinTech.Nds.CalcNdsUpper(summ, companyData.NDS);
					}

					tags.Add("companyNdsSum", PrintedSumm(ndsSum));
					tags.Add("companyNdsString", "В том числе: НДС (" + companyData.NDS + "%) " + PrintedSumm(ndsSum) + " руб.");
				}
				else
				{
					tags.Add("companyNdsSum", "");
					tags.Add("companyNdsString", "");
				}
			}

			var tmpCorAccount = "";
			var tmpCorAccountReq = "";
			if (!String.IsNullOrEmpty(accountNumber))
			{
				var ls = accountNumber.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
				if (ls.Length == 2)
				{
					tmpCorAccount = ls[0];
					tmpCorAccountReq = ls[1];
				}
			}
			tags.Add("ka", tmpCorAccount);
			tags.Add("da", tmpCorAccountReq);
			tags.Add("osn", osn);
			tags.Add("osn2", "");

			var nds = "";
			// isNds adds a separate line at the fixed 20% rate through CalcNdsInSum, otherwise
			// "Без НДС"; it does not depend on the company NDS settings above.
			if (isNds)
			{
				var ndsSum = DRADELIN.Base.FinTech.Nds.CalcNdsInSum(summ, 20);
				nds = "НДС 20% " + PrintedSumm(ndsSum) + " руб.";
			}
			else
			{
				nds = "Без НДС";
			}

			tags.Add("nds", nds);

			AddTagsForDirector(tags, (po != null) ? po.Director : "", (po != null) ? po.Accountant : "", kassirFio, (po != null) ? po.OwnerId : -1, (po != null) ? po.DogovorSignUserId : -1);

			return tags;
		}

		/// <summary>
		/// KO1 variant built from a filial id and explicit company and signer strings. It uses the
		/// same key names as GetTagsForKO1 (summ for words, summ2 for figures, da for the second
		/// account) but writes no client, company VAT or nds tags.
		/// </summary>
		public static Dictionary<string, string> GetTagsForKO1_Inner(long documentObjectId, long filialId, DateTime date, long docNumber, string docStringNumber, string accountNumber, double summ, string osn, string companyName, string companyShortName, string structTitle, string director, string accountant, string kassir, string okpo, DateTime operationDate)
		{
			var po = GetPaymentOrder(documentObjectId);

			var tags = new Dictionary<string, string>();

			AddTagForCurrentDate(tags);

			AddTagsForOperationDate(tags, operationDate);

			if (date == OBBELOR.Libs.DateTime2.MinSystemDate)
			{
				date = DateTime.Now.Date;
			}
			AddTagDate(tags, date);

			DRADELIN.Base.Filials.Filial filial = null;
			if (DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(filialId))
			{
				filial = DRADELIN.Base.Filials.Config.FilialsBuffer[filialId];
			}

			if (filial != null)
			{
				AddTagsFilialOnly(tags, filial);

				if (filial.AdditionalSettings.PrintNumbersInKassaDocs)
				{
					if (docNumber > 0)
					{
						tags.Add("num", docStringNumber.ToString());
					}
					else
					{
						tags.Add("num", "");
					}
				}
				else
				{
					tags.Add("num", "");
				}
			}
			else
			{
				tags.Add("num", "");
			}

			tags.Add("date", date.ToString("dd.MM.yyyy"));

			tags.Add("summ2", PrintedSumm(summ));
			tags.Add("summ", DRADELIN.Base.Utils.CommonTools.FirstCharToUpper(PrintedLetterSum(summ)));
			tags.Add("kop_summ2", PrintedSummWithKop(summ));
			tags.Add("kop_summ", DRADELIN.Base.Utils.CommonTools.FirstCharToUpper(PrintedLetterSummWithKop(summ, false)));

			int intValue = 0;
			int kopValue = 0;

			CommonTools.SplitSum(summ, out intValue, out kopValue);

			tags.Add("r_summ2", PrintedSumm(intValue));
			if (kopValue == 0)
			{
				tags.Add("k_summ2", "00");
			}
			else
			{
				tags.Add("k_summ2", PrintedSumm(kopValue));
			}

			tags.Add("osn", osn);
			tags.Add("osn2", "");

			tags.Add("org", companyName);
			tags.Add("cshortname", companyShortName);
			tags.Add("structname", structTitle);
			tags.Add("okpo", okpo);

			var tmpCorAccount = "";
			var tmpCorAccountReq = "";
			if (!String.IsNullOrEmpty(accountNumber))
			{
				var ls = accountNumber.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
				if (ls.Length == 2)
				{
					tmpCorAccount = ls[0];
					tmpCorAccountReq = ls[1];
				}
			}

			tags.Add("ka", tmpCorAccount);
			tags.Add("da", tmpCorAccountReq);

			AddTagsForDirector(tags, director, accountant, kassir, (po != null) ? po.OwnerId : -1, (po != null) ? po.DogovorSignUserId : -1);

			return tags;
		}
	}
}
