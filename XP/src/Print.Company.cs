/*
 * Builds the placeholder dictionary that document templates are filled from: company requisites,
 * filial data, user and signer data, region representatives and a table of contract actions. The
 * DogovorInfo overload of AddTagsCompany picks which company to print (the contract's, the filial
 * settings' default, or a realisation company for salon sales) and passes it to the Company
 * overload. That overload adds filial tags first, then user tags, then company, public-brand and
 * link-attribute tags, all into one dictionary. Every method writes with Dictionary.Add, so a key
 * written twice throws; methods with overlapping keys, such as AddTagsCompany and
 * AddTagsCompanyOnly, cannot both fill the same dictionary.
 */
using System;using System.Collections.Generic;using System.Linq;using RennoLio;using static RennoLio.Dogovor;using DRADELIN.Base.Companies;using DRADELIN.Base.Filials;using DRADELIN.Base.Documents;using DRADELIN.Base.Dogovors;using DRADELIN.Base.LinkAttribute;using Aquilon2_CommonItem = Tortalor.Aquilon2.Core.Item;

public partial class Print {
	/// <summary>
	/// Adds the full company tag set plus the filial and user tags into one dictionary. Locals
	/// start empty, so a null companyData still yields each company, bank and attribute key with
	/// empty text or a placeholder; director and public-brand keys appear only when companyData is
	/// set. The keys of AddTagsFilialOnly and AddTagsForUser must stay distinct from those here
	/// (the filial phone is "companyPhone", the company phone "StaticCompanyPhone"), or Add throws.
	/// </summary>
	protected static void AddTagsCompany(Dictionary<string, string> tags, Company companyData, Filial filial, Tortalor.Aquilon2.Core.Item dogUser) {
		AddTagsFilialOnly(tags, filial);

		string companyNamed = "";
		string companyName = "";
		string legalAddress = "";
		string bik = "";
		string kaccount = "";
		string raccount = "";
		string bankName = "";
		string bik2 = "";
		string kaccount2 = "";
		string raccount2 = "";
		string bankName2 = "";
		string bik3 = "";
		string kaccount3 = "";
		string raccount3 = "";
		string bankName3 = "";
		string inn = "";
		string kpp = "";
		string ogrn = "";
		string cshortname = "";
		string companyStructName = "";
		string companyMail = "";
		string companyPhone = "";
		string factAddress = "";
		string okpo = "";
		string okved = "";
		string nDs = "";

		// Twenty empty slots keep companyAttr1..20 and linkAttr1..20 present when there is no
		// company or no link; arAttr is later replaced by the company's own array, whose length
		// then sets how many companyAttrN keys appear.
		string[] arAttr = Enumerable.Range(0, 20).Select(x => string.Format("")).ToArray();
		string[] arLinkAttr = Enumerable.Range(0, 20).Select(x => string.Format("")).ToArray();

		DirectorInfo directorInfo = null;
		var linkFactory = new LinkAttributeFactory();
		LinkAttribute linkAttribute = null;

		if (companyData != null) {
			// Chooses the masculine "именуемый" when KPP is empty, "0" or "1", and the neuter
			// "именуемое" for any other KPP; for example KPP "0" gives "именуемый".
			companyNamed = string.IsNullOrEmpty(companyData.KPP) || companyData.KPP == "0" || companyData.KPP == "1" ? "именуемый" : "именуемое";

			companyName = companyData.CompanyName;
			legalAddress = companyData.LegalAddress;
			bik = companyData.Bik;
			kaccount = companyData.Kaccount;
			raccount = companyData.Raccount;
			bankName = companyData.BankName;
			bik2 = companyData.Bik2;
			kaccount2 = companyData.Kaccount2;
			raccount2 = companyData.Raccount2;
			bankName2 = companyData.BankName2;
			bik3 = companyData.Bik3;
			kaccount3 = companyData.Kaccount3;
			raccount3 = companyData.Raccount3;
			bankName3 = companyData.BankName3;
			companyMail = companyData.CompanyMail;
			companyPhone = companyData.CompanyPhone;

			inn = companyData.INN;
			kpp = companyData.KPP;
			ogrn = companyData.OGRN;
			cshortname = companyData.CompanyShortName;
			companyStructName = companyData.StructTitle;
			factAddress = companyData.FactAddress;

			// An empty OKPO or OKVED is replaced by a fixed default code, so these two tags are
			// never empty when a company is given, while a null company leaves both empty.
			okpo = companyData.OKPO;
			if (string.IsNullOrEmpty(okpo)) {
				okpo = "30186982";
			}

			okved = companyData.OKVED;
			if (string.IsNullOrEmpty(okved)) {
				okved = "65.22.6";
			}

			// DirectorInfo is rebuilt for each name source; note that the "G" keys below read
			// DirectorFIOFrom again, the same source as these "From" keys.
			directorInfo = new DirectorInfo(companyData.DirectorFIOFrom);
			tags.Add("companyDirNameFrom", directorInfo.FIO);
			tags.Add("companyDirShortNameFrom", directorInfo.ShortFio);
			tags.Add("companyDirPositionFrom", directorInfo.Position);

			directorInfo = new DirectorInfo(companyData.DirectorFIO);
			tags.Add("company_director", directorInfo.FIO);
			tags.Add("company_directorShort", directorInfo.ShortFio);
			tags.Add("company_directorReversedShort", directorInfo.ShortFioReversed);
			tags.Add("company_directorPosition", directorInfo.Position);

			directorInfo = new DirectorInfo(companyData.DirectorFIOFrom);
			tags.Add("company_directorG", directorInfo.FIO);
			tags.Add("company_directorShortG", directorInfo.ShortFio);
			tags.Add("company_directorReversedShortG", directorInfo.ShortFioReversed);
			tags.Add("company_directorPositionG", directorInfo.Position);

			directorInfo = new DirectorInfo(companyData.DirectorFIODative);
			tags.Add("company_directorD", directorInfo.FIO);
			tags.Add("company_directorShortD", directorInfo.ShortFio);
			tags.Add("company_directorReversedShortD", directorInfo.ShortFioReversed);
			tags.Add("company_directorPositionD", directorInfo.Position);

			directorInfo = new DirectorInfo(companyData.DirectorFIOAblative);
			tags.Add("company_directorA", directorInfo.FIO);
			tags.Add("company_directorShortA", directorInfo.ShortFio);
			tags.Add("company_directorReversedShortA", directorInfo.ShortFioReversed);
			tags.Add("company_directorPositionA", directorInfo.Position);

			arAttr = companyData.AdditionalAttrs;

			nDs = companyData.NDS.ToString();
			// данные ФА
			if (companyData.PublicBrandCompanyId > 0 && DRADELIN.Base.Companies.Config.CompaniesBuffer.ContainsKey(companyData.PublicBrandCompanyId))
			{
				// Copies the public-brand company's requisites under the same names with a "_PB"
				// suffix; when the id is zero or not in the buffer no "_PB" key is added at all.
				var publicBrandCompany = DRADELIN.Base.Companies.Config.CompaniesBuffer[companyData.PublicBrandCompanyId];
				tags.Add("nameLLC_PB", publicBrandCompany.CompanyName);
				tags.Add("companyFactAddress_PB", publicBrandCompany.FactAddress);
				tags.Add("addressRegister_PB", publicBrandCompany.LegalAddress);
				tags.Add("bik_PB", publicBrandCompany.Bik);
				tags.Add("kaccount_PB", publicBrandCompany.Kaccount);
				tags.Add("raccount_PB", publicBrandCompany.Raccount);
				tags.Add("bank_PB", publicBrandCompany.BankName);
				tags.Add("inn_PB", publicBrandCompany.INN);
				tags.Add("kpp_PB", publicBrandCompany.KPP);
				tags.Add("ogrn_PB", publicBrandCompany.OGRN);
				tags.Add("cshortname_PB", publicBrandCompany.CompanyShortName);
				tags.Add("companyStructName_PB", publicBrandCompany.StructTitle);
				tags.Add("StaticCompanyMail_PB", publicBrandCompany.CompanyMail);
				tags.Add("StaticCompanyPhone_PB", publicBrandCompany.CompanyPhone);
				tags.Add("okpo_PB", publicBrandCompany.OKPO);
				tags.Add("okved_PB", publicBrandCompany.OKVED);

	            // Public-brand attributes are numbered from 1, one key per array element, so their
	            // count follows that company's array length.
	            for (var i=0; i<publicBrandCompany.AdditionalAttrs.Length; i++)
	            {
	                 tags.Add("companyAttr"+(i+1)+"_PB",publicBrandCompany.AdditionalAttrs[i]);
	            }
	        }
		}

		if (companyData != null && filial != null) {
			// Takes the first link between this filial and this company; attributes are read by
			// the names "Attr1".."Attr20", and a missing name gives an empty value, e.g. a link
			// holding only "Attr3" fills linkAttr3 and leaves the others empty.
			var linkList = linkFactory.GetForFilial(filial.ID);
			linkAttribute = linkList.Where(x => x.CompanyId == companyData.ItemID).FirstOrDefault();
			if (linkAttribute != null) {
				string val;
				for (int i = 0; i < arLinkAttr.Length; i++) {
					arLinkAttr[i] = linkAttribute.Attributes.TryGetValue("Attr" + (i + 1), out val) ? val : string.Empty;
				}
			}
		}

		tags.Add("companyNamed", companyNamed);

		tags.Add("nameLLC", companyName != "" ? companyName : "не задано название компании");

		// User tags use an empty postfix and this company's id for the signer lookup; without a
		// company 0 is passed.
		AddTagsForUser(tags, String.Empty, dogUser, companyData != null ? companyData.ItemID : 0);

		tags.Add("companyFactAddress", factAddress);
		tags.Add("addressRegister", !string.IsNullOrEmpty(legalAddress) ? legalAddress : "не задан юридический адрес компании");
		tags.Add("bik", bik);
		tags.Add("kaccount", kaccount);
		tags.Add("raccount", raccount);
		tags.Add("bank", bankName);
		tags.Add("bik2", bik2);
		tags.Add("kaccount2", kaccount2);
		tags.Add("raccount2", raccount2);
		tags.Add("bank2", bankName2);

		tags.Add("bik3", bik3);
		tags.Add("kaccount3", kaccount3);
		tags.Add("raccount3", raccount3);
		tags.Add("bank3", bankName3);

		tags.Add("inn", inn);
		tags.Add("kpp", kpp);
		tags.Add("ogrn", ogrn);
		tags.Add("cshortname", cshortname);
		tags.Add("companyStructName", companyStructName);
		tags.Add("StaticCompanyMail", companyMail);
		tags.Add("StaticCompanyPhone", companyPhone);

		tags.Add("okpo", okpo);
		tags.Add("okved", okved);
		tags.Add("company_Nds", nDs);

		for (var i = 0; i < arAttr.Length; i++)
		{
			tags.Add("companyAttr" + (i + 1), arAttr[i]);
		}

		for (var i = 0; i < arLinkAttr.Length; i++) {
			tags.Add("linkAttr" + (i + 1), arLinkAttr[i]);
		}
	}

	// Редиректим реквизиты компаний при реализации в салоне
	protected static void AddTagsCompany(Dictionary<string, string> tags, DogovorInfo di, Aquilon2_CommonItem dogUser, bool setSalonData, bool setFilialCurrentData) {
		// The company comes from the buffer by the contract's CompanyId, else from the filial
		// settings for the contract type name; if neither gives one, nothing at all is added to
		// the tags.
		Company company = null;

		if (DRADELIN.Base.Companies.Config.CompaniesBuffer.ContainsKey(di.CompanyId)) {
			company = DRADELIN.Base.Companies.Config.CompaniesBuffer[di.CompanyId];
		} else if (di.ContractTypeName != "") {
			// В случае, если на договоре не задана компания, считаем по умолчанию ту, которая указана в настройках филиала
			// в группе настроек «Отвественные лица ОПЗ» для комплекта документов с типом документа, указанного для данного договора
			company = di.Filial.AdditionalSettings.GetCompanyForDocumentPack(di.ContractTypeName);
		}

		if (company == null) {
			return;
		}

		// filialCompany is the company actually printed; outside salon mode it is the contract's
		// stored CompanyData when valid, otherwise the company found above.
		Company filialCompany = null;
		if (!setSalonData) {
			if (!setFilialCurrentData) {
				// По договору
				filialCompany = di.CompanyData;
				if (!filialCompany.IsValid) {
					filialCompany = company;
				}
			} else {
				// Из базы данных
				filialCompany = company;
			}
		} else {
			// у бренда есть компания-реализатор
			if (di.CarSaleInfo.RealisationCompanyId > 0 && DRADELIN.Base.Companies.Config.CompaniesBuffer.ContainsKey(di.CarSaleInfo.RealisationCompanyId)) {
				company = DRADELIN.Base.Companies.Config.CompaniesBuffer[di.CarSaleInfo.RealisationCompanyId];
			} else {
				// В случае, если компания взаимодействует через ИП, в договорах её данные должны остаться как есть
				if (RennoLio.Config.SalonUseFactCompany == "1") {
					// Для таких договоров компания-реализатор должна быть выбрана на договоре
					// В случае, если компания на договоре не указана, считаем по умолчанию как для всех прочих договоров
					if (DRADELIN.Base.Companies.Config.CompaniesBuffer.ContainsKey(di.CompanyId)) {
						company = DRADELIN.Base.Companies.Config.CompaniesBuffer[di.CompanyId];
					} else {
						// В случае, если на договоре не задана компания, считаем по умолчанию ту,
						// которая указана в настройках филиала в группе настроек «Отвественные лица ОПЗ» для комплекта документов с типом документа «realization»
						company = di.Filial.AdditionalSettings.GetCompanyForDocumentPack("realization");
					}
				} else {
					company = di.Filial.AdditionalSettings.GetCompanyForDocumentPack("realization");
				}
			}
			// In salon mode the realisation company chosen above is printed, overriding the
			// contract's own data.
			filialCompany = company;
		}

		Filial filial = null;
		if (di != null) {
			filial = di.Filial;
		}

		// Hands the chosen company and the contract's filial to the overload that writes the tags.
		AddTagsCompany(tags, filialCompany, filial, dogUser);
	}

	/// <summary>
	/// Kinds of a contract action (the values of Actions.Action.ActionType).
	/// </summary>
	public enum ActionType {
		/// <summary>
		/// Bonus period: the action holds only for its BonusDaysCount days.
		/// </summary>
		Temporary = 0
	}

	/// <summary>
	/// Which persons AddTagsForFaces prints.
	/// </summary>
	public enum FacesTagMode {
		/// <summary>
		/// Representatives: the users of the region's filials who act by power of attorney.
		/// </summary>
		Representatives = 1
	}

	/// <summary>
	/// Fills the tags of one user (the contract's or the operation's): full, genitive and short
	/// name, position and passport, and, when the user signs for the given company, the signer's
	/// position and sign texts from the company's signer list. Every key is added even for a null
	/// user, with empty values; postFix keeps the keys of several users apart.
	/// </summary>
	protected static void AddTagsForUser(Dictionary<string, string> tags, string postFix, Aquilon2_CommonItem userId, long company = -1) {
		// All values start empty so a null user still yields every one of the nine keys.
		string fio = "", fioG = "", shortFio = "", position = "", passport = "";
		string signPosition = "", signText1 = "", signText2 = "", signText3 = "";

		if (userId != null) {
			var userFio = DRADELIN.Base.Users.UserExtension.GetFio(userId);
			fio = userFio.Result;
			fioG = userFio.ResultGenitiveForce;
			shortFio = DRADELIN.Base.Utils.CommonTools.GetShortFio(fio);
			// A missing position property becomes an empty string instead of null.
			position = Tortalor.Aquilon2.Core.ItemExtensions.GetItemPropertyString(userId, "position") ?? "";
			passport = DRADELIN.Base.Users.UserExtension.GetPassport(userId).DocumentSimpeDiscription();

			// Sign tags are filled only when the company id is in the buffer and lists a signer
			// with this user's ID; with the default -1 or an id the buffer lacks they stay empty.
			if (DRADELIN.Base.Companies.Config.CompaniesBuffer.ContainsKey(company)) {
				CompanySigner signer = DRADELIN.Base.Companies.Config.CompaniesBuffer[company].Signers.FirstOrDefault(x => x.UserId == userId.ID);
				if (signer != null) {
					signPosition = signer.Position;
					signText1 = signer.SignText1;
					signText2 = signer.SignText2;
					signText3 = signer.SignText3;
				}
			}
		}

		// postFix is appended to every key, so calling this twice into one dictionary with the
		// same postFix throws on the first Add.
		tags.Add("userFio" + postFix, fio);
		tags.Add("userFioG" + postFix, fioG);
		tags.Add("userShortFio" + postFix, shortFio);
		tags.Add("userPosition" + postFix, position);
		tags.Add("userPassport" + postFix, passport);
		tags.Add("userSignPosition" + postFix, signPosition);
		tags.Add("userSignText1" + postFix, signText1);
		tags.Add("userSignText2" + postFix, signText2);
		tags.Add("userSignText3" + postFix, signText3);
	}

	/// <summary>
	/// Fills the tags of the persons of a region for the given mode (see FacesTagMode): each
	/// person's name, short name and one-line description with the passport, numbered from 1 and
	/// padded with empty tags up to ten, and all lines joined into "faces" with "; " and into
	/// "facesWithNewLine" with "###". Another mode, or a region without such persons, leaves the
	/// tags empty.
	/// </summary>
	protected static void AddTagsForFaces(Dictionary<string, string> tags, long region, int mode) {
		var faces = new List<Aquilon2_CommonItem>();
		if (mode == (int)FacesTagMode.Representatives) {
			var usersFactory = new DRADELIN.Base.Users.UserItemsFactory();
			foreach (Filial filial in FilialsFactory.GetFilialsByRegion(region)) {
				foreach (var user in usersFactory.GetDoverennostUser(filial.ID)) {
					// A user linked to several filials of the region is printed once.
					if (!faces.Any(x => x.ID == user.ID)) {
						faces.Add(user.CurrentItem);
					}
				}
			}
		}

		var lines = new List<string>();
		int index = 1;
		// Faces are numbered from 1 in the order collected, filial by filial of the region.
		foreach (var face in faces) {
			string fio = DRADELIN.Base.Users.UserExtension.GetFio(face).Result;
			string line = fio + ", паспорт " + DRADELIN.Base.Users.UserExtension.GetPassport(face).DocumentSimpeDiscription();
			lines.Add(line);

			tags.Add("faceFio" + index, fio);
			tags.Add("faceShortFio" + index, DRADELIN.Base.Utils.CommonTools.GetShortFio(fio));
			tags.Add("faceSingleString" + index, line);
			index++;
		}

		// Pads up to index 10: with three faces, keys 1..3 hold data and 4..10 are empty; with
		// more than ten faces no padding occurs and keys above 10 exist too.
		for (; index <= 10; index++) {
			tags.Add("faceFio" + index, "");
			tags.Add("faceShortFio" + index, "");
			tags.Add("faceSingleString" + index, "");
		}

		tags.Add("faces", String.Join("; ", lines));
		tags.Add("facesWithNewLine", String.Join("###", lines));
	}

	/// <summary>
	/// Adds filial tags; a null filial yields empty values and placeholder texts for the address
	/// tags, and takes the attribute count from a fresh FilialSettings so the number of filialAttrN
	/// keys matches the filled case.
	/// </summary>
	protected static void AddTagsFilialOnly(Dictionary<string, string> tags, Filial filial) {
		string city = "", address = "", storageAddress = "", phone = "", alterPhone = "", courtAddress = "", site = "", structName = "";

		string[] arAttr = null;

		if (filial != null) {
			city = filial.City;
			address = filial.Address;
			storageAddress = filial.StorageAddress;
			phone = filial.Phone;
			alterPhone = filial.AlterPhone;
			courtAddress = filial.AdditionalSettings.CourtAddress;
			site = filial.Site;
			structName = filial.StructName;
			arAttr = filial.AdditionalSettings.Attrs;
		} else {
			int attrCount = new FilialSettings().Attrs.Length;
			arAttr = Enumerable.Range(0, attrCount).Select(x => string.Format("")).ToArray();
		}

		tags.Add("city", city);
		// addressForReturns and storageAddress both come from StorageAddress and differ only in
		// their placeholder text.
		tags.Add("addressForReturns", !string.IsNullOrEmpty(storageAddress) ? storageAddress : "не задан адрес возврата ТС");
		tags.Add("storageAddress", !string.IsNullOrEmpty(storageAddress) ? storageAddress : "не задан адрес хранения ТС");	
		tags.Add("filialAddress", !string.IsNullOrEmpty(address) ? address : "не задан фактический адрес филиала");
		tags.Add("courtAddress", !string.IsNullOrEmpty(courtAddress) ? courtAddress : "не задан адрес суда");
		tags.Add("filialStructName", structName);
		// The filial's phone is stored under "companyPhone", apart from the company's own
		// "StaticCompanyPhone" tag.
		tags.Add("companyPhone", phone);
		tags.Add("companyAlterPhone", alterPhone);
		tags.Add("site", site);

		for (var i = 0; i < arAttr.Length; i++)
		{
			tags.Add("filialAttr" + (i + 1), arAttr[i]);
		}
	}

	/// <summary>
	/// Adds a reduced company tag set with no filial, user, mail, phone, structure, NDS or
	/// attribute keys; the director "From" keys appear only when companyData is given, since
	/// directorInfo stays null otherwise.
	/// </summary>
	protected static void AddTagsCompanyOnly(Dictionary<string, string> tags, Company companyData) {
		string companyNamed = "";
		string companyName = "";
		string legalAddress = "";
		string bik = "";
		string kaccount = "";
		string raccount = "";
		string bankName = "";
		string bik2 = "";
		string kaccount2 = "";
		string raccount2 = "";
		string bankName2 = "";
		string bik3 = "";
		string kaccount3 = "";
		string raccount3 = "";
		string bankName3 = "";
		string inn = "";
		string kpp = "";
		string ogrn = "";
		string cshortname = "";
		string factAddress = "";
		string okpo = "";
		string okved = "";
		DirectorInfo directorInfo = null;

		if (companyData != null) {
			companyNamed = string.IsNullOrEmpty(companyData.KPP) || companyData.KPP == "0" || companyData.KPP == "1" ? "именуемый" : "именуемое";

			companyName = companyData.CompanyName;
			legalAddress = companyData.LegalAddress;
			bik = companyData.Bik;
			kaccount = companyData.Kaccount;
			raccount = companyData.Raccount;
			bankName = companyData.BankName;
			bik2 = companyData.Bik2;
			kaccount2 = companyData.Kaccount2;
			raccount2 = companyData.Raccount2;
			bankName2 = companyData.BankName2;
			bik3 = companyData.Bik3;
			kaccount3 = companyData.Kaccount3;
			raccount3 = companyData.Raccount3;
			bankName3 = companyData.BankName3;

			inn = companyData.INN;
			kpp = companyData.KPP;
			ogrn = companyData.OGRN;
			cshortname = companyData.CompanyShortName;
			factAddress = companyData.FactAddress;

			okpo = companyData.OKPO;
			// Same fixed defaults as in AddTagsCompany, so both methods print the same codes for a
			// company without OKPO or OKVED.
			if (string.IsNullOrEmpty(okpo)) {
				okpo = "30186982";
			}

			okved = companyData.OKVED;
			if (string.IsNullOrEmpty(okved)) {
				okved = "65.22.6";
			}

			directorInfo = new DirectorInfo(companyData.DirectorFIOFrom);
		}

		tags.Add("companyNamed", companyNamed);
		tags.Add("nameLLC", companyName != "" ? companyName : "не задано название компании");

		tags.Add("companyFactAddress", factAddress);
		tags.Add("addressRegister", !string.IsNullOrEmpty(legalAddress) ? legalAddress : "не задан юридический адрес компании");
		tags.Add("bik", bik);
		tags.Add("kaccount", kaccount);
		tags.Add("raccount", raccount);
		tags.Add("bank", bankName);
		tags.Add("bik2", bik2);
		tags.Add("kaccount2", kaccount2);
		tags.Add("raccount2", raccount2);
		tags.Add("bank2", bankName2);

		tags.Add("bik3", bik3);
		tags.Add("kaccount3", kaccount3);
		tags.Add("raccount3", raccount3);
		tags.Add("bank3", bankName3);

		tags.Add("inn", inn);
		tags.Add("kpp", kpp);
		tags.Add("ogrn", ogrn);
		tags.Add("cshortname", cshortname);

		tags.Add("okpo", okpo);
		tags.Add("okved", okved);

		if (directorInfo != null) {
			tags.Add("companyDirNameFrom", directorInfo.FIO);
			tags.Add("companyDirShortNameFrom", directorInfo.ShortFio);
			tags.Add("companyDirPositionFrom", directorInfo.Position);
		}
	}

	/// <summary>
	/// Turns the contract's actions into table rows numbered from 0; for example two actions fill
	/// rows 0 and 1, and rows 2..4 get empty values. More than five actions are all written, with
	/// no padding.
	/// </summary>
	protected static void AddTagActionsTable(Dictionary<string, string> tags, DogovorInfo di) {
		//Данные по специальным условиям превращаем в таблицу
		//Вывод результатов по спец. условиям (всего возможно вывести 5 строк)
		int maxRows = 5;
		for (int i = 0; i < di.DogovorActions.Count; i++) {
			tags.Add("actTitle" + i.ToString(), di.DogovorActions[i].Title);
			tags.Add("actDescr" + i.ToString(), di.DogovorActions[i].Description);
			// A temporary action lasts BonusDaysCount days counting the creation day as the first,
			// so the end date is CreationDate plus BonusDaysCount - 1; with 10 bonus days it is
			// nine days after creation.
			if (di.DogovorActions[i].ActionType == (int)ActionType.Temporary) {
				tags.Add("actPeriod" + i.ToString(), "до " + di.CreationDate.AddDays(di.DogovorActions[i].BonusDaysCount - 1).ToString("dd.MM.yyyy") + " года");
			} else {
				tags.Add("actPeriod" + i.ToString(), "весь срок действия договора");
			}
		}
		//Добиваем недостающие
		if (maxRows - di.DogovorActions.Count > 0) {
			for (int i = di.DogovorActions.Count; i < maxRows; i++) {
				tags.Add("actTitle" + i.ToString(), "");
				tags.Add("actDescr" + i.ToString(), "");
				tags.Add("actPeriod" + i.ToString(), "");
			}
		}
	}
}
