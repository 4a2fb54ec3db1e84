/*
 * Fills a template tag dictionary with printable values about a contract client. For an individual
 * or sole proprietor these are name forms, identity document, addresses, questionnaire answers and
 * bank data; for any other client they are company requisites and signatory data. Every key is a
 * tag name followed by the caller's prefix, so several clients can share one dictionary under
 * different suffixes. Values go in through Dictionary.Add, so a key can be written only once per
 * dictionary and a repeated key throws ArgumentException. When the company signatory is an
 * individual client, the method calls itself with "-sign" placed before the prefix, adding a
 * separate key set for the signer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using LANBEREX.Fields;
using DRADELIN.Base;
using DRADELIN.Base.Clients;
using DRADELIN.Base.CommonChecks;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Dogovors;
using DRADELIN.Common.Helpers;
using DRADELIN.Spec;

public partial class Print
{
	/// <summary>
	/// Adds tags for client ci under the suffix prefix; di, signInfo and contactPerson may be null.
	/// di supplies a fallback company signatory and the attorney letter, and a non-null signInfo
	/// takes precedence over any signatory lookup. With prefix "-2", the tag fioFullClient is
	/// stored as "fioFullClient-2".
	/// </summary>
	protected static void AddTagForFizLico(Dictionary<string, string> tags, RennoLio.Dogovor.DogovorInfo di, ClientInfo ci, ContractSignInfo signInfo, ContactPerson contactPerson, string prefix )
	{
		// With no client, only this fixed set of keys is filled with empty strings before
		// returning. The document, credit check, bank, card and contract keys are then simply
		// absent from the dictionary.
		if (ci == null)
		{
			tags.Add("fioShortClient" + prefix, "");
			tags.Add("fioFullClient" + prefix, "");
			tags.Add("fioFullClientDative" + prefix, "");
			tags.Add("fioClientInFace" + prefix, "");
            tags.Add("fioClientAblative" + prefix, "");
            tags.Add("fioClientFirstName" + prefix, "");
            tags.Add("fioClientLastName" + prefix, "");
            tags.Add("fioClientMiddleName" + prefix, "");
            tags.Add("clientPhone" + prefix, "");
			tags.Add("clientDisplayName" + prefix, "");
			tags.Add("clientShortRequisites" + prefix, "");
			tags.Add("clientFullInfo_1" + prefix, "");
			tags.Add("clientFullInfo_2" + prefix, "");
			tags.Add("clientFullInfo_3" + prefix, "");
			tags.Add("clientRespect" + prefix, "");
			tags.Add("fioClient" + prefix, "");
			tags.Add("clientSex" + prefix, "");
            tags.Add("contactPerson_addInfo" + prefix, "");
            tags.Add("contactPerson_type" + prefix, "");
            tags.Add("clientCbrf" + prefix, "");
			return;
		}

        // Contact person fields do not depend on client type, so they are written before the type
        // branches.
        if (contactPerson != null)
        {
            tags.Add("contactPerson_addInfo" + prefix, contactPerson.AddInfo);
            tags.Add("contactPerson_type" + prefix, contactPerson.Type);
        }
        else
        {
            tags.Add("contactPerson_addInfo" + prefix, "");
            tags.Add("contactPerson_type" + prefix, "");
        }

        // Writes into the same dictionary with the same prefix, so any key it adds must not be
        // added again below, since Add rejects duplicates.
        AddTagsForClientAgreements(tags, di, ci, prefix);

        // The filter text keeps this client's checks whose stored credit history result string is
        // not empty. The Where then drops rows whose parsed result is missing or carries an error
        // text. After ordering by Id, the first date comes from the lowest remaining Id and the
        // last date from the highest. For example, remaining Ids 5, 9 and 12 take the dates of 5
        // and 12, and a single check gives the same date for both tags.
        var commonCheckFactory = new CommonCheckItemsFactory();
        var filter = commonCheckFactory.CreateFilter();
        filter.AdditionalFilter = "ClientCode = " + ci.ID + " and NbkiCrediHistoryCheckResultStr <> ''";
        var items = commonCheckFactory.GetByFilter(filter);
        items = items.Where(x => x.NbkiCrediHistoryCheckResult != null && string.IsNullOrEmpty(x.NbkiCrediHistoryCheckResult.Error));
        items = items.OrderBy(x => x.Id);
        if (items.Count() > 0)
        {
            tags.Add("nbkiCheckFirstDate" + prefix, items.First().CreationTime.ToString(DRADELIN.Base.Config.DefaultDateFormat));
            tags.Add("nbkiCheckLastDate" + prefix, items.Last().CreationTime.ToString(DRADELIN.Base.Config.DefaultDateFormat));
        }
        else
        {
            tags.Add("nbkiCheckFirstDate" + prefix, "");
            tags.Add("nbkiCheckLastDate" + prefix, "");
        }

		// These pieces are assembled differently per client type. After both branches they are
		// written as clientFullInfo_1, clientFullInfo_2, clientFullInfo_3 and
		// clientShortRequisites, and they stay empty when a branch has nothing for them.
		string fioBirthText = "";
		string passportText = "";
		string passportTextOrigin = "";
		string regAdr = "";
		string fioClientRespect = "";

		// Individuals and sole proprietors share this person branch; every other legal status is
		// handled as a company in the else branch.
		if (ci.LegalClientType == ClientLegalStatusTypes.Individual || ci.LegalClientType == ClientLegalStatusTypes.PersonIe )
		{
			fioClientRespect = "";
			// Name tags expose the client's name in several grammatical cases, all taken from
			// ci.FIO; fioShortReversedClient exists only in this branch.
			tags.Add("fioShortClient" + prefix, ci.FIO.ShortValue);
            tags.Add("fioShortReversedClient" + prefix, ci.FIO.ShortReversedValue);
            tags.Add("fioFullClient" + prefix, ci.FIO.Result);
            tags.Add("fioFullClientDative" + prefix, ci.FIO.ResultDative);
			tags.Add("fioClientInFace" + prefix, ci.FIO.ResultGenitiveForce);
            tags.Add("fioClientAblative" + prefix, ci.FIO.ResultAblative);
            tags.Add("fioClientFirstName" + prefix, ci.FIO.FirstName);
            tags.Add("fioClientLastName" + prefix, ci.FIO.LastName);
            tags.Add("fioClientMiddleName" + prefix, ci.FIO.MiddleName);
			// Only Gender.Male selects the masculine form; any other value yields the feminine
			// form, here and in every gender check below.
			fioClientRespect = ci.FIO.Gender == Gender.Male ? "именуемый" : "именуемая";
			tags.Add("clientRespect" + prefix, ci.FIO.Gender == Gender.Male ? "Уважаемый" : "Уважаемая");
			if (ci.LegalClientType == ClientLegalStatusTypes.Individual)
			{
				// A male citizen of X gives "Гражданин X, " followed by the full name. A sole
				// proprietor gets "ИП, " plus the full name, whatever the gender.
				tags.Add("fioClient" + prefix, ci.FIO.Gender == Gender.Male ? "Гражданин " + ci.CitizenShip + ", " + ci.FIO.Result : "Гражданка " + ci.CitizenShip + ", " + ci.FIO.Result);
			}
            else
			{
                tags.Add("fioClient" + prefix, "ИП, " + ci.FIO.Result);
			}
			tags.Add("clientSex" + prefix, ci.FIO.Gender == Gender.Male ? "мужской" : "женский");

            // Built as name, then birth date with "г.р.", then INN when present, then OGRNIP for
            // sole proprietors only. For example, an individual with INN 123 gives "Name, <date>
            // г.р., ИНН: 123".
            fioBirthText = ci.FIO.Result + ", " + ci.Birthday.ToString(DRADELIN.Base.Config.DefaultDateFormat) + " г.р.";
			if (!string.IsNullOrEmpty(ci.INN))
				fioBirthText += ", ИНН: " + ci.INN;
			if (ci.LegalClientType == ClientLegalStatusTypes.PersonIe)
				fioBirthText += ", ОГРНИП: " + ci.OgrnIp;
            tags.Add("citizenShipNamed" + prefix, ci.FIO.Gender == Gender.Male ? "Гражданин " + ci.CitizenShip : "Гражданка " + ci.CitizenShip);
            tags.Add("citizenShip" + prefix, ci.CitizenShip);
			// Both sides are lowercased, so the comparison ignores case. A match with the default
			// citizenship gives an empty tag; otherwise the tag is "гражданство X " with a
			// trailing space.
			var defCitizen = Passport.GetDefaultCitizenShip().ToLower();
            tags.Add("citizenShipWithotRF" + prefix, ci.CitizenShip.ToLower() == defCitizen ? "" : "гражданство " + ci.CitizenShip + " ");
			tags.Add("clientNamed" + prefix, fioClientRespect);
			// The birth date is split into a two-digit day, a month title from
			// DateTime2.GetMonthTitle and the year as an unpadded number, plus one full dd.MM.yyyy
			// form.
			tags.Add("dayBirth" + prefix, ci.Birthday.ToString("dd"));
			tags.Add("monthBirth" + prefix, DateTime2.GetMonthTitle(ci.Birthday, true));
			tags.Add("yearBirth" + prefix, ci.Birthday.Year.ToString());
            tags.Add("clientBirthDate" + prefix, ci.Birthday.ToString("dd.MM.yyyy"));

            // Job place keys are always written in the person branch, with empty values when no
            // job place is recorded.
            if (ci.JobPlace != null)
            {
                tags.Add("ci_JobPlace_CompanyAddress" + prefix, ci.JobPlace.CompanyAddress.result);
                tags.Add("ci_JobPlace_CompanyName" + prefix, ci.JobPlace.CompanyName);
                tags.Add("ci_JobPlace_Industry" + prefix, ci.JobPlace.Industry);
                tags.Add("ci_JobPlace_Position" + prefix, ci.JobPlace.Position);
                tags.Add("ci_JobPlace_WorkingPeriodLength" + prefix, ci.JobPlace.WorkingPeriodLength);
                tags.Add("ci_JobPlace_WorkingPhone" + prefix, ci.JobPlace.WorkingPhone);
            }
            else
            {
                tags.Add("ci_JobPlace_CompanyAddress" + prefix, "");
                tags.Add("ci_JobPlace_CompanyName" + prefix, "");
                tags.Add("ci_JobPlace_Industry" + prefix, "");
                tags.Add("ci_JobPlace_Position" + prefix, "");
                tags.Add("ci_JobPlace_WorkingPeriodLength" + prefix, "");
                tags.Add("ci_JobPlace_WorkingPhone" + prefix, "");
            }
			//паспорт основной серия и номер.
			if (ci.MainPassport != null)
			{
				// passDocumentType comes from ci.PassportType, not from the runtime type of
				// MainPassport checked below.
				var mainPassportType = PassportHelper.ToBaseViewRepresentation(ci.PassportType);
                tags.Add("passDocumentType" + prefix, mainPassportType);
				// Only a full passport supplies series, issuing code and a structured registration
				// address. Its address goes through AddTagsForAddress under the "address" base
				// name, while the other document types write a single "address" key from the
				// display address.
				if (ci.MainPassport is PassportFull)
				{
					var mainPass = (PassportFull)ci.MainPassport;
                    AddTagsForAddress(mainPass.RegisterAddress, "address", prefix, tags);
					passportText = ", место рождения: " + mainPass.Birthplace + ", " + mainPassportType + " " + mainPass.Series + " №" + mainPass.Number + ", выдан " + mainPass.IssuedPlace + ", " + mainPass.IssuedDate.ToString(DRADELIN.Base.Config.DefaultDateFormat) + " г., КП: " + mainPass.CodeIssuedPassport;
					// The clause is added only when the registration address exists and has
					// display text. It becomes ", зарегистрированный по адресу: ..." or the
					// feminine form.
					if ( mainPass.RegisterAddress != null && !string.IsNullOrEmpty(mainPass.RegisterAddress.DisplayAddress)) {
						regAdr = ", " + (ci.FIO.Gender == Gender.Male ? "зарегистрированный" : "зарегистрированная") + " по адресу: " + mainPass.RegisterAddress.DisplayAddress;
					}

					tags.Add("birthdayPlace" + prefix, mainPass.Birthplace);
					tags.Add("numberPassport" + prefix, mainPass.Number);
					tags.Add("nPass" + prefix, mainPass.Number);
					tags.Add("seriesPassport" + prefix, mainPass.Series);
					tags.Add("sPass" + prefix, mainPass.Series);
					tags.Add("nameIssuedPassport" + prefix, mainPass.IssuedPlace);
					tags.Add("namedPass" + prefix, mainPass.IssuedPlace);
					tags.Add("codeIssuedPassport" + prefix, mainPass.CodeIssuedPassport);
					tags.Add("dayIssuedPassport" + prefix, mainPass.IssuedDate.ToString("dd"));
					tags.Add("monthIssuedPassport" + prefix, DateTime2.GetMonthTitle(mainPass.IssuedDate, true));
					tags.Add("yearIssuedPassport" + prefix, mainPass.IssuedDate.Year.ToString());
                    tags.Add("clientDatePassport" + prefix, mainPass.IssuedDate.ToString("dd.MM.yyyy"));
					tags.Add("datePass" + prefix, mainPass.IssuedDate.ToString("dd.MM.yyyy"));

					// Short requisites for a full passport list citizenship, series, number and
					// issue date in dd.MM.yyyy form.
					passportTextOrigin = "паспорт " + ci.CitizenShip + " серия " + mainPass.Series + " №" + mainPass.Number + " выдан " + mainPass.IssuedDate.ToString("dd.MM.yyyy") + " г.";
				}
                else
                {
                    // For any document that is not a full passport, the series, short series and
                    // code keys are written empty up front, since the branches below never set
                    // them.
                    tags.Add("seriesPassport" + prefix, "");
                    tags.Add("sPass" + prefix, "");
                    tags.Add("codeIssuedPassport" + prefix, "");
					// Foreign passports and residence permits use RegistryDate for every issue
					// date key. If MainPassport is none of the three known types, only
					// passDocumentType and the three empty keys above are written, and the
					// birthplace, number and date keys are absent.
					if (ci.MainPassport is PassportForegin)
					{
						var mainPass = (PassportForegin)ci.MainPassport;
						tags.Add("birthdayPlace" + prefix, mainPass.Birthplace);
						tags.Add("nameIssuedPassport" + prefix, mainPass.IssuedPlace);
						tags.Add("namedPass" + prefix, mainPass.IssuedPlace);
						tags.Add("address" + prefix, mainPass.RegisterAddress != null ? mainPass.RegisterAddress.DisplayAddress : "");
						tags.Add("numberPassport" + prefix, mainPass.Number);
						tags.Add("nPass" + prefix, mainPass.Number);
						tags.Add("clientDatePassport" + prefix, mainPass.RegistryDate.ToString("dd.MM.yyyy"));
						tags.Add("datePass" + prefix, mainPass.RegistryDate.ToString("dd.MM.yyyy"));
						tags.Add("dayIssuedPassport" + prefix, mainPass.RegistryDate.ToString("dd"));
						tags.Add("monthIssuedPassport" + prefix, DateTime2.GetMonthTitle(mainPass.RegistryDate, true));
						tags.Add("yearIssuedPassport" + prefix, mainPass.RegistryDate.Year.ToString());

						passportTextOrigin = "паспорт " + ci.CitizenShip + " №" + mainPass.Number + " выдан " + mainPass.RegistryDate.ToString("dd.MM.yyyy") + " г.";
						passportText = ", место рождения: " + mainPass.Birthplace + ", паспорт " + ci.CitizenShip + " №" + mainPass.Number + ", выдан " + mainPass.IssuedPlace + ", " + mainPass.RegistryDate.ToString(DRADELIN.Base.Config.DefaultDateFormat) + " г.";
					}
					else if (ci.MainPassport is PassportResidence)
					{
						var mainPass = (PassportResidence)ci.MainPassport;
						tags.Add("birthdayPlace" + prefix, mainPass.Birthplace);
						tags.Add("nameIssuedPassport" + prefix, mainPass.IssuedPlace);
						tags.Add("namedPass" + prefix, mainPass.IssuedPlace);
						tags.Add("address" + prefix, mainPass.RegisterAddress != null ? mainPass.RegisterAddress.DisplayAddress : "");
						tags.Add("numberPassport" + prefix, mainPass.Number);
						tags.Add("nPass" + prefix, mainPass.Number);
						tags.Add("clientDatePassport" + prefix, mainPass.RegistryDate.ToString("dd.MM.yyyy"));
						tags.Add("datePass" + prefix, mainPass.RegistryDate.ToString("dd.MM.yyyy"));
						tags.Add("dayIssuedPassport" + prefix, mainPass.RegistryDate.ToString("dd"));
						tags.Add("monthIssuedPassport" + prefix, DateTime2.GetMonthTitle(mainPass.RegistryDate, true));
						tags.Add("yearIssuedPassport" + prefix, mainPass.RegistryDate.Year.ToString());

						// A residence permit is described by number and registry date only; unlike
						// the foreign passport text, it does not name the citizenship.
						passportTextOrigin = "вид на жительство  №" + mainPass.Number + " выдан " + mainPass.RegistryDate.ToString("dd.MM.yyyy") + " г.";
						passportText = ", место рождения: " + mainPass.Birthplace + ", вид на жительство №" + mainPass.Number + ", выдан " + mainPass.RegistryDate.ToString(DRADELIN.Base.Config.DefaultDateFormat) + " г.";
					}
					// For documents other than a full passport, the address clause uses the living
					// place with "проживающий" or "проживающая". It is built even when the
					// document type is not recognised.
					if (ci.LeavingPlaceValue != null && !string.IsNullOrEmpty(ci.LeavingPlaceValue.DisplayAddress))
					{
						regAdr = ", " + (ci.FIO.Gender == Gender.Male ? "проживающий" : "проживающая") + " по адресу: " + ci.LeavingPlaceValue.DisplayAddress;
					}
                }
			}
            else
            {
                // Without a main passport every document key is written empty, and
                // AddEmptyAddressTags provides empty address tags under the same "address" base
                // name.
                AddEmptyAddressTags(tags, "address", prefix);
                tags.Add("passDocumentType" + prefix, "");
                tags.Add("birthdayPlace" + prefix, "");
                tags.Add("seriesPassport" + prefix, "");
                tags.Add("sPass" + prefix, "");
                tags.Add("nameIssuedPassport" + prefix, "");
                tags.Add("namedPass" + prefix, "");
                tags.Add("codeIssuedPassport" + prefix, "");
                tags.Add("dayIssuedPassport" + prefix, "");
                tags.Add("monthIssuedPassport" + prefix, "");
                tags.Add("yearIssuedPassport" + prefix, "");
                tags.Add("numberPassport" + prefix, "");
                tags.Add("nPass" + prefix, "");
                tags.Add("clientDatePassport" + prefix, "");
                tags.Add("datePass" + prefix, "");
            }
            // Questionnaire flags are rendered as "Да" for true and "Нет" for false.
            tags.Add("IsOwnWill" + prefix, ci.Anketa.IsOwnWill ? "Да" : "Нет");
            tags.Add("IsCivilService" + prefix, ci.Anketa.IsCivilService ? "Да" : "Нет");
            tags.Add("IsPublicPeople" + prefix, ci.Anketa.IsPublicPeople ? "Да" : "Нет");

            tags.Add("SourceAboutCompany" + prefix, ci.Anketa.SourceAboutCompany);
            tags.Add("IsFirstCompanyContact" + prefix, ci.Anketa.IsFirstCompanyContact ? "Да" : "Нет");
            tags.Add("SecondaryContactReason" + prefix, ci.Anketa.SecondaryContactReason);
            tags.Add("IsConsentSurvey" + prefix, ci.Anketa.IsConsentSurvey ? "Да" : "Нет");

            tags.Add("IsExistsAuto" + prefix, ci.Anketa.IsExistsAuto ? "Да" : "Нет");
            tags.Add("IsExistsRealty" + prefix, ci.Anketa.IsExistsRealty ? "Да" : "Нет");
            // Income and expense totals are formatted through PrintedSumm rather than written raw.
            tags.Add("anketa.SummaryProfit" + prefix, PrintedSumm(ci.Anketa.SummaryProfit));
            tags.Add("anketa.SummaryExpenses" + prefix, PrintedSumm(ci.Anketa.SummaryExpenses));

            tags.Add("clientINN" + prefix, ci.INN);
            tags.Add("clientSnils" + prefix, ci.Snils);

            // For sole proprietors OGRNIP is appended to the short requisites, with ", " inserted
            // only when document text is already there. So "паспорт ... г." becomes "паспорт ...
            // г., ОГРНИП: N", and an empty text becomes "ОГРНИП: N".
            if (ci.LegalClientType == ClientLegalStatusTypes.PersonIe)
            {
                tags.Add("clientOGRNIP" + prefix, ci.OgrnIp);
                if (!string.IsNullOrEmpty(passportTextOrigin))
                    passportTextOrigin += ", ";
                passportTextOrigin += "ОГРНИП: " + ci.OgrnIp;
            }
            else
            {
                tags.Add("clientOGRNIP" + prefix, "");
            }

            //реквизиты для договора
            if (ci.Bank != null && !ci.Bank.IsEmpty)
            {
                // Person bank keys are filled only when a bank record exists and is not empty; the
                // company branch below checks only for null.
                tags.Add("client_bank_fio" + prefix, ci.Bank.ClientName);
                tags.Add("client_bank_name" + prefix, ci.Bank.BankName);
                tags.Add("client_bank_bik" + prefix, ci.Bank.Bik);
                tags.Add("client_bank_raccount" + prefix, ci.Bank.RAccount);
                tags.Add("client_bank_kaccount" + prefix, ci.Bank.KAccount);
                tags.Add("client_bank_inn" + prefix, ci.Bank.Inn);
                tags.Add("client_bank_kpp" + prefix, ci.Bank.Kpp);
            }
            else
            {
                tags.Add("client_bank_fio" + prefix, "");
                tags.Add("client_bank_name" + prefix, "");
                tags.Add("client_bank_bik" + prefix, "");
                tags.Add("client_bank_raccount" + prefix, "");
                tags.Add("client_bank_kaccount" + prefix, "");
                tags.Add("client_bank_inn" + prefix, "");
                tags.Add("client_bank_kpp" + prefix, "");
            }

			// Participle forms for the living and registration clauses are chosen by gender, like
			// the other forms.
			tags.Add("resident" + prefix, ci.FIO.Gender == Gender.Male ? "проживающий" : "проживающая");
			tags.Add("registertitle" + prefix, ci.FIO.Gender == Gender.Male ? "зарегистрированный" : "зарегистрированная");

            // Called whether or not a living place exists; how a null address is rendered is
            // decided inside AddTagsForAddress.
            AddTagsForAddress(ci.LeavingPlaceValue, "leavingPlace", prefix, tags);
		}
		else
		{
			// For companies, the first piece holds the name with INN, KPP and OGRN. The legal and
			// actual address pieces each start with ", ", as in the person branch.
			fioBirthText = ci.DisplayName + ", ИНН: " + ci.INN + ", КПП: " + ci.CompanyKpp + ", ОГРН" + ci.CompanyOgrn;
			if (ci.CompanyPostalAddress != null && !string.IsNullOrEmpty(ci.CompanyPostalAddress.DisplayAddress))
				passportText = ", юридический адрес: " + ci.CompanyPostalAddress.DisplayAddress;
			if (ci.CompanyFactAddress != null && !string.IsNullOrEmpty(ci.CompanyFactAddress.DisplayAddress))
				regAdr = ", фактический адрес: " + ci.CompanyFactAddress.DisplayAddress;
			// A company's short requisites are its tax and registration numbers without the name.
			passportTextOrigin = "ИНН: " + ci.INN + ", КПП: " + ci.CompanyKpp + ", ОГРН" + ci.CompanyOgrn;

			// Person name tags carry the company name with its INN in parentheses, e.g. "Name
			// (ИНН: 123)", so the same name tags render for a company.
			tags.Add("fioFullClient" + prefix, ci.DisplayName + " (ИНН: " + ci.INN + ")");
			tags.Add("fioFullClientDative" + prefix, ci.DisplayName + " (ИНН: " + ci.INN + ")");
			tags.Add("fioClientInFace" + prefix, ci.DisplayName + " (ИНН: " + ci.INN + ")");
            tags.Add("fioClientAblative" + prefix, ci.DisplayName + " (ИНН: " + ci.INN + ")");
            // A signatory passed in by the caller wins; otherwise the contract's company signatory
            // is used when a contract is given.
            if (signInfo == null && di != null)
				signInfo = di.CompanySignInfo;


            tags.Add("company_name" + prefix, ci.DisplayName);

            AddTagsForAddress(ci.CompanyPostalAddress, "company_address", prefix, tags);
            AddTagsForAddress(ci.CompanyFactAddress, "company_address_fact", prefix, tags);

            tags.Add("clientINN" + prefix, ci.INN);
			tags.Add("company_inn" + prefix, ci.INN);
			tags.Add("company_kpp" + prefix, ci.CompanyKpp);
			tags.Add("company_okpo" + prefix, ci.CompanyOkpo);
			tags.Add("company_ogrn" + prefix, ci.CompanyOgrn);
            // Company bank keys are emptied only when no bank record exists; an empty record still
            // writes its values.
            if (ci.Bank != null)
            {
                tags.Add("company_bank_ra" + prefix, ci.Bank.RAccount);
                tags.Add("company_bank_ka" + prefix, ci.Bank.KAccount);
                tags.Add("company_bank_name" + prefix, ci.Bank.BankName);
                tags.Add("company_bank_bik" + prefix, ci.Bank.Bik);
                tags.Add("company_bank_inn" + prefix, ci.Bank.Inn);
                tags.Add("company_bank_kpp" + prefix, ci.Bank.Kpp);
                tags.Add("company_bank_clientName" + prefix, ci.Bank.ClientName);
            }
            else
            {
                tags.Add("company_bank_ra" + prefix, "");
                tags.Add("company_bank_ka" + prefix, "");
                tags.Add("company_bank_name" + prefix, "");
                tags.Add("company_bank_bik" + prefix, "");
                tags.Add("company_bank_inn" + prefix, "");
                tags.Add("company_bank_kpp" + prefix, "");
                tags.Add("company_bank_clientName" + prefix, "");
            }

            if (signInfo == null)
            {
                // When there is still no signatory, the client's stored signatories are used. The
                // first one whose lowercased position contains "директор" is preferred, otherwise
                // the first entry is taken; a null or empty list leaves signInfo null.
                var list = ci.GetSignInfoValues();
                if (list != null && list.Count > 0)
                {
                    signInfo = list.FirstOrDefault(x => x.SignerPosition.ToLower().Contains("директор"));
                    if (signInfo == null)
                        signInfo = list[0];
                }
            }
            if (signInfo != null)
            {
                string strDolrughnost;
                string strDolrughnost2;
                string strFio;

                // Only the returned signature text is stored; the out values from RenderSignText
                // are not used here.
                tags.Add("sing_text" + prefix, signInfo.RenderSignText("", out strDolrughnost, out strDolrughnost2, out strFio));

                tags.Add("sing_position" + prefix, signInfo.SignerPosition);
                tags.Add("sing_position_genetive" + prefix, signInfo.SignerPositionGenetive);
                tags.Add("sing_position_nominative" + prefix, signInfo.SignerPositionNominative);
                tags.Add("sing_short" + prefix, signInfo.SignerFio.ShortValue);
                tags.Add("sing_short_reversed" + prefix, signInfo.SignerFio.ShortReversedValue);
                tags.Add("sing_full" + prefix, signInfo.SignerFio.Result);
                tags.Add("sign_dative" + prefix, signInfo.SignerFio.ResultDative);
                tags.Add("sign_genitive" + prefix, signInfo.SignerFio.ResultGenitive);

                // A signatory without a client id is matched to a stored signatory with the same
                // name source, compared trimmed and case-insensitively, and takes that client id.
                // The assignment changes the signInfo object itself, which may be the instance
                // passed by the caller or taken from di.
                if (signInfo.ClientId == 0)
                {
                    var list = ci.GetSignInfoValues();
                    var item = list.FirstOrDefault(x => x.ClientId > 0 && x.SignerFio != null && signInfo.SignerFio != null && x.SignerFio.Source.ToLower().Trim() == signInfo.SignerFio.Source.ToLower().Trim());
                    if (item != null)
                        signInfo.ClientId = item.ClientId;
                }

                // The signer is loaded as a client, and only an individual gets a nested tag set.
                // With prefix "-2" the nested keys look like "fioFullClient-sign-2", so they
                // cannot collide with the company's own keys. Because the signer is an individual,
                // the nested call takes the person branch and does not recurse again. It still
                // receives di, so contract-based tags such as the attorney lines are repeated
                // under the signer suffix.
                if (signInfo.ClientId > 0)
                {
                    var client = new ClientItemsFactory().GetById(signInfo.ClientId);
                    if (client != null && client.LegalClientType == ClientLegalStatusTypes.Individual)
                    {
                        AddTagForFizLico(tags, di, client, null, null, "-sign" + prefix);
                    }
                }
           }
			else
			{
				// Without any signatory only these six keys are emptied. The genitive and
				// nominative position keys and the reversed short name key are not written.
				tags.Add("sing_text" + prefix, "");
                tags.Add("sing_position" + prefix, "");
				tags.Add("sing_short" + prefix, "");
				tags.Add("sing_full" + prefix, "");
				tags.Add("sign_dative" + prefix, "");
				tags.Add("sign_genitive" + prefix, "");
			}
		}
			
		// This tail runs for both client types and writes the pieces assembled above.
		// clientFullInfo_2 and clientFullInfo_3 are either empty or begin with ", ", so they read
		// on directly after clientFullInfo_1.
		tags.Add("clientShortRequisites" + prefix, passportTextOrigin);
		tags.Add("clientDisplayName" + prefix, ci.DisplayName);
		tags.Add("clientFullInfo_1" + prefix, fioBirthText);
		tags.Add("clientFullInfo_2" + prefix, passportText);
		tags.Add("clientFullInfo_3" + prefix, regAdr);
        tags.Add("clientCbrf" + prefix, ci.Cbrf);

		tags.Add("clientId" + prefix, ci.ID.ToString());
		// The creation date comes from the underlying database item and is formatted as
		// dd.MM.yyyy.
		tags.Add("clientCreationDate" + prefix, ci.DBItem.CreationDate.ToString("dd.MM.yyyy"));

        //контакты
        tags.Add("riskFactor" + prefix, ci.RiskFactor.RiskLevelTitle);
        tags.Add("riskFactorReason" + prefix, ci.RiskFactor.Reason);
        // The first and second phones fall back to empty strings, and all phones are joined with
        // ", ". A missing email prints "не указано" instead of an empty value.
        tags.Add("clientPhone" + prefix, ci.Phones.FirstPhone != null ? ci.Phones.FirstPhone.FormattedPhone : "");
        tags.Add("alterClientPhone" + prefix, ci.Phones.SecondPhone != null ? ci.Phones.SecondPhone.FormattedPhone : "");
        tags.Add("clientAllPhones" + prefix, ci.Phones.SplitPhones(", "));
        tags.Add("clientMail" + prefix, string.IsNullOrEmpty(ci.Email) ? "не указано" : ci.Email);
        tags.Add("clientCodeWord" + prefix, ci.CodeWord);

        // Attorney lines need both a contract and a non-empty letter. Each of the three lines is
        // built from the letter together with the contract's property owner.
        AttorneyLetter atLetter = null;
        if (di != null)
            atLetter = di.AttorneyLetter;

        if (atLetter != null && !atLetter.IsEmpty)
        {
            tags.Add("dovClientValues1" + prefix, AttorneyHelper.GetFullDogovorString1(atLetter, di.PropertyOwner));
            tags.Add("dovClientValues2" + prefix, AttorneyHelper.GetFullDogovorString2(atLetter, di.PropertyOwner));
            tags.Add("dovClientValues3" + prefix, AttorneyHelper.GetFullDogovorString3(atLetter, di.PropertyOwner));               
        }
        else
        {
            tags.Add("dovClientValues1" + prefix, "");
            tags.Add("dovClientValues2" + prefix, "");
            tags.Add("dovClientValues3" + prefix, "");            
        }
        // These helpers run for every client type with the same prefix, so any key they share with
        // the ones written above would throw on Add.
        AddTagsForBank(tags, ci.Bank, prefix);
        AddTagsForLegal(tags, ci, prefix);
        
        // When at least one card exists, exactly three slots bankCard0 to bankCard2 are written.
        // With two cards slot 2 is empty, cards past the third are ignored, and with no cards no
        // bankCard key is written at all.
        if (ci.BankCards != null && ci.BankCards.List != null && ci.BankCards.List.Count > 0)
		{
			for (int i = 0; i < 3; i++)
			{
				if (ci.BankCards.List.Count > i)
				{
					var bankCard = ci.BankCards.List[i];
					tags.Add("bankCard" + i + prefix, bankCard.FormattedNumber);
				}
				else
				{
					tags.Add("bankCard" + i + prefix, "");
				}
			}
		}
	}
}
