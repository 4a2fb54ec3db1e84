/*
 * Builds the placeholder dictionaries used to fill printed cash and bank documents, such as a bank
 * payment order and the KO1 cash order. The GetTagsFor methods create a new dictionary and call
 * the AddTagsFor helpers in a fixed order, and each helper adds its own keys with a caller-given
 * prefix or suffix. Most helpers add every key they own even when the source data is missing,
 * filling it with an empty string. A template can therefore reference those keys unconditionally.
 * Since the helpers use Dictionary.Add, two helpers that write the same key into one dictionary
 * would throw, so each key must be written once per build.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;

using DRADELIN.Base.Classes;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.FinTech;
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.Utils;
using static RennoLio.Dogovor;
using LANBEREX.Fields;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Clients.Agreement;

using DRADELIN.Base.Clients;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Users;
using System.Web.UI;
using DRADELIN.Base.Documents;

public partial class Print
{
    /// <summary>
    /// Adds person tags for up to three contact persons of the client, with suffixes "-cp1", "-cp2"
    /// and "-cp3". When the client, its ContactPersons or their List is null, nothing is added.
    /// </summary>
    public static void AddTagsForContactsPersons(Dictionary<string, string> tags, DogovorInfo di, ClientInfo client)
    {
        if (client != null && client.ContactPersons != null && client.ContactPersons.List != null)
        {
            List<Pair> cps = new List<Pair>();
            for (int i = 0; i < client.ContactPersons.List.Count; i++)
            {
                // Only the first three contact persons are used, and any later entries are
                // ignored.
                if (i >= 3)
                {
                    break;
                }

                Pair p = new Pair();
                p.First = client.ContactPersons.List[i].Client;
                p.Second = client.ContactPersons.List[i];
                cps.Add(p);
            }

            // Pads the list with nulls up to three entries, so AddTagForFizLico is called exactly
            // three times. With one contact person, "-cp2" and "-cp3" are passed a null client and
            // a null contact person.
            if (cps.Count < 3)
            {
                for (int i = cps.Count; i < 3; i++)
                {
                    cps.Add(null);
                }
            }

            for (int i = 0; i < cps.Count; i++)
            {
                // Each Pair carries the contact's client as First and the ContactPerson itself as
                // Second, and both are cast back here; a null slot passes nulls for both.
                AddTagForFizLico(tags, di, cps[i] != null ? cps[i].First as ClientInfo : null, null, cps[i] != null ? cps[i].Second as ContactPerson : null, "-cp" + (i + 1));
            }
        }
    }

    /// <summary>
    /// Adds agreement tags in two addressing forms: by position (suffix _1, _2, …) and by title
    /// with spaces turned into underscores. Placeholders are first created for every known title,
    /// then overwritten with the values of the client's active agreements for the contract's
    /// company.
    /// </summary>
    public static void AddTagsForClientAgreements(Dictionary<string, string> tags, BaseDogovor di, ClientInfo ci, string prefix)
    {
        List<string> names = new List<string>();
        if (ci != null && ci.Agreements != null && di != null)
        {
            // Active agreements come first, so their titles occupy positions 1..n. The index slots
            // written in the second loop therefore already exist.
            names = ci.Agreements.GetActive(di.CompanyId)
                .Where(x => x != null)
                .Select(x => x.AgreementTitle)
                .ToList();
        }

        // Appends the configured agreement types ordered by SortIndex, and Distinct drops titles
        // already taken from active agreements. Example: active ["A"] and configured ["B", "A"]
        // give ["A", "B"], creating slots _1, _2, _A and _B.
        names = names.Concat(DRADELIN.Base.Clients.Config.TypesAgreement.OrderBy(x => x.SortIndex).Select(x => x.Title)).Distinct().ToList();

        int nir = 0;
        foreach (string name in names)
        {
            nir++;
            tags.Add("agreementDateFrom" + prefix + "_" + nir, "");
            tags.Add("agreementDateTo" + prefix + "_" + nir, "");
            tags.Add("agreementDateType" + prefix + "_" + nir, "");
            tags.Add("agreementDateManager" + prefix + "_" + nir, "");

            tags.Add("agreementDateFrom" + prefix + "_" + name.Replace(' ', '_'), "");
            tags.Add("agreementDateTo" + prefix + "_" + name.Replace(' ', '_'), "");
            tags.Add("agreementDateType" + prefix + "_" + name.Replace(' ', '_'), "");
            tags.Add("agreementDateManager" + prefix + "_" + name.Replace(' ', '_'), "");
            // agreementExist defaults to "нет" for every known title and is switched to "да" below
            // only for titles that have an active agreement.
            tags.Add("agreementExist" + prefix + "_" + name.Replace(' ', '_'), "нет");
        }
        if (ci != null && di != null)
        {
            // Re-reads the active agreements for the same company; position j here matches
            // position j+1 in the names list built above.
            List<ClientAgreement> agreements = ci.Agreements.GetActive(di.CompanyId).Where(x => x != null).ToList();
            // A null user list is replaced by an empty one, so the lookup below yields null and
            // the manager prints as "неизвестно".
            IEnumerable<User> users = UserItemsFactory.Instance.GetUsers(true);
            if (users == null)
            {
                users = new List<User>();
            }

            for (int j = 0; j < agreements.Count(); j++)
            {
                var agreemnt = agreements[j];
                string dateFrom = agreemnt.DateFrom.ToString(DRADELIN.Base.Config.DefaultDateFormat);
                string dateTo = agreemnt.DateTo.ToString(DRADELIN.Base.Config.DefaultDateFormat);
                string agreType = agreemnt.AgreementTitle;
                string manager = "";
                // LastOrDefault takes the last user with a matching ID if the list holds several.
                User user = users.LastOrDefault(x => x.ID == agreemnt.ManagerId);
                if (user == null || user.FIO == null)
                {
                    manager = "неизвестно";
                }
                else
                {
                    manager = user.FIO;
                }

                // The indexer overwrites the placeholders created above instead of adding, so
                // these writes never collide with existing keys.
                tags["agreementDateFrom" + prefix + "_" + (j + 1).ToString()] = dateFrom;
                tags["agreementDateTo" + prefix + "_" + (j + 1).ToString()] = dateTo;
                tags["agreementDateType" + prefix + "_" + (j + 1).ToString()] = agreType;
                tags["agreementDateManager" + prefix + "_" + (j + 1).ToString()] = manager;

                tags["agreementDateFrom" + prefix + "_" + agreType.Replace(' ', '_')] = dateFrom;
                tags["agreementDateTo" + prefix + "_" + agreType.Replace(' ', '_')] = dateTo;
                tags["agreementDateType" + prefix + "_" + agreType.Replace(' ', '_')] = agreType;
                tags["agreementDateManager" + prefix + "_" + agreType.Replace(' ', '_')] = manager;
                tags["agreementExist" + prefix + "_" + agreType.Replace(' ', '_')] = "да";
            }
        }
    }

    public static void AddTagsForDirector(Dictionary<string, string> tags, string director, string accountant, string kassir, long paymentUserId, long signUserId)
    {
        // Position and short name of the director are both taken from the single director string
        // through DirectorInfo.
        DirectorInfo di = new DirectorInfo(director);
        tags.Add("directorPosition", di.Position);
        tags.Add("directorFIO", di.ShortFio);
        tags.Add("accFIO", CommonTools.GetShortFio(accountant));
        tags.Add("kassirFIO", CommonTools.GetShortFio(kassir));

        if (paymentUserId > 0)
        {
            User user = new UserItemsFactory().GetUser(paymentUserId);
            if (user != null)
            {
                // Blocks on the task returned by GetFio until the full name is available.
                string fio = user.GetFio().Result;
                tags.Add("puFIOShort", CommonTools.GetShortFio(fio));
                tags.Add("puFIO", fio);
                // The position comes from the user's "position" alias property.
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
            User user = new UserItemsFactory().GetUser(signUserId);
            if (user != null)
            {
                string fio = user.GetFio().Result;
                tags.Add("suFIOShort", CommonTools.GetShortFio(fio));
                tags.Add("suFIO", fio);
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
    /// Adds eleven l_* tags with the given prefix describing a client that is an individual
    /// entrepreneur or a legal entity. Every other legal type gets the same eleven keys with empty
    /// values.
    /// </summary>
    public static void AddTagsForLegal(Dictionary<string, string> tags, ClientInfo ci, string prefix)
    {
        BankInfo bank = null;
        switch (ci.LegalClientType)
        {
            case ClientLegalStatusTypes.Individual:
            case ClientLegalStatusTypes.Legal:
                // A client without bank details gets a new BankInfo, so the four bank tags take
                // that object's values instead of failing on null.
                bank = ci.Bank ?? new BankInfo();
                tags.Add("l_Name" + prefix, ci.DisplayName);
                tags.Add("l_BankBik" + prefix, bank.Bik);
                tags.Add("l_BankCAccount" + prefix, bank.KAccount);
                tags.Add("l_BankName" + prefix, bank.BankName);
                tags.Add("l_BankRAccount" + prefix, bank.RAccount);
                tags.Add("l_FactAddress" + prefix, ci.CompanyFactAddress.DisplayAddress);
                tags.Add("l_Inn" + prefix, ci.INN);
                tags.Add("l_Kpp" + prefix, ci.CompanyKpp);
                // The OGRN field is picked by legal type. Entrepreneurs take OgrnIp here;
                // organisations take CompanyOgrn.
                if (ci.LegalClientType == ClientLegalStatusTypes.Individual)
                {
                    tags.Add("l_Ogrn" + prefix, ci.OgrnIp);
                }
                else
                {
                    tags.Add("l_Ogrn" + prefix, ci.CompanyOgrn);
                }

                // A null CEO position prints as an empty string.
                tags.Add("l_Post" + prefix, ci.CeoPositionName ?? "");
                // l_UrAddress is filled from the company postal address.
                tags.Add("l_UrAddress" + prefix, ci.CompanyPostalAddress.DisplayAddress);
                break;
            default:
                tags.Add("l_Name" + prefix, "");
                tags.Add("l_BankBik" + prefix, "");
                tags.Add("l_BankCAccount" + prefix, "");
                tags.Add("l_BankName" + prefix, "");
                tags.Add("l_BankRAccount" + prefix, "");
                tags.Add("l_FactAddress" + prefix, "");
                tags.Add("l_Inn" + prefix, "");
                tags.Add("l_Kpp" + prefix, "");
                tags.Add("l_Ogrn" + prefix, "");
                tags.Add("l_Post" + prefix, "");
                tags.Add("l_UrAddress" + prefix, "");
                break;
        }
    }

    /// <summary>
    /// Adds six bank_* tags with the given prefix; a null bank or one reporting IsEmpty yields the
    /// same keys with empty values.
    /// </summary>
    public static void AddTagsForBank(Dictionary<string, string> tags, BankInfo bank, string prefix)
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
    /// Builds tags for a bank payment order. The current and operation dates are always added; all
    /// other tags are added only when the order's company is in CompaniesBuffer. Otherwise those
    /// two date tags are the whole result.
    /// </summary>
    public static Dictionary<string, string> GetTagsForBankPaymentOrder(long paymentOrderId, DateTime operationDate)
    {
        Dictionary<string, string> tags = new Dictionary<string, string>();
        AddTagForCurrentDate(tags);
        AddTagsForOperationDate(tags, operationDate);

        PayOrder pmo = new PayOrder(paymentOrderId);

        if (pmo != null && DRADELIN.Base.Companies.Config.CompaniesBuffer.ContainsKey(pmo.CompanyId))
        {
            DogovorInfo di = null;
            // Contract tags are added only for a positive DogovorId. Otherwise di stays null, and
            // a list holding that null is passed to InitPrintArgs.
            if (pmo.DogovorId > 0)
            {
                di = (DogovorInfo)new ContractItemsFactory().GetById(pmo.DogovorId);
                AddTagDogovorNumber(tags, di);
                tags.Add("contractNumber", di.StringNumber);
                tags.Add("oDate", di.GetOpenedDate().ToString(DRADELIN.Base.Config.DefaultDateFormat));
            }

            pmo.InitPrintArgs(new List<BaseDogovor> { di });

            // "num" is added only when print args exist, and is empty unless the document number
            // is positive.
            if (pmo.CurrentPrintArgs != null)
            {
                if (pmo.CurrentPrintArgs.DocumentNumber > 0)
                {
                    tags.Add("num", pmo.CurrentPrintArgs.StringDocumentNumber);
                }
                else
                {
                    tags.Add("num", "");
                }
            }
            
            tags.Add("date", pmo.CreationTime.ToString("dd.MM.yyyy"));
            // The amount is converted to Int64 before formatting, both as digits and in words with
            // the first letter capitalised.
            tags.Add("summ2", PrintedSumm(Convert.ToInt64(pmo.Summ)));
            tags.Add("summ", CommonTools.FirstCharToUpper(PrintedLetterSum(Convert.ToInt64(pmo.Summ))));            
            tags.Add("osn", pmo.Description);

            Company company = DRADELIN.Base.Companies.Config.CompaniesBuffer[pmo.CompanyId];
            AddTagsCompanyOnly(tags, company);


            // Person tags with an empty suffix come from the client of the operation's end
            // contract. They are added only when the order has an operation and that operation has
            // an end contract with a client.
            if (pmo.OperationId > 0)
            {
                Operation op = new Operation(pmo.OperationId);
                if (op != null && op.DogovorIdEnd > 0)
                {
                    BaseDogovor dogovor = new ContractItemsFactory().GetById(op.DogovorIdEnd);

                    if (dogovor != null && dogovor.Client != null)
                    {
                        AddTagForFizLico(tags, dogovor as DogovorInfo, dogovor.Client, dogovor.CompanySignInfo, null, "");
                    }
                }
            }
        }

        return tags;
    }

    /// <summary>
    /// Returns null for an id of zero or less without querying, and otherwise loads the payment
    /// order by id.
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
    /// Builds tags for a KO1 cash order from the contract item, amounts and texts supplied by the
    /// caller. The optional payment order supplies the calculation sum, the NDS override and the
    /// signatories. The steps run in this order because later blocks overwrite the local values ka,
    /// da, osn, nds and kassirFio before they are added.
    /// </summary>
    public static Dictionary<string, string> GetTagsForKO1(long documentObjectId, Item dog, DateTime date, long docNumber, string docStringNumber, string accountNumber, double summ, bool isNds, string osn, string osn2, ClientInfo ci, DateTime operationDate, string kassirFio)
    {
        Dictionary<string, string> tags = new Dictionary<string, string>();
        PayOrder pmo = GetPaymentOrder(documentObjectId);
        Operation op = null;

        // Without a payment order or a calculation operation, the original-sum tag reads
        // "неизвестно".
        if (pmo != null && pmo.CalcOperationId > 0)
        {
            op = new OperationItemsFactory().GetById(pmo.CalcOperationId);
            tags.Add("calcOperationOriginalSum", PrintedSumm(op.DirectionSum));
        }
        else
        {
            tags.Add("calcOperationOriginalSum", "неизвестно");
        }


        DogovorInfo di = new DogovorInfo(dog);
        
        tags.Add("contractNumber", di.StringNumber);

        AddTagForCurrentDate(tags);
        AddTagsFilialOnly(tags, di.Filial);
        AddTagForCollateral(tags, di, "");
        AddTagsForAttorney(tags, di);      

        AddTagsForOperationDate(tags, operationDate);

        // A date equal to the system minimum stands for no date and is replaced by today's date.
        if (date == DateTime2.MinSystemDate)
        {
            date = DateTime.Now.Date;
        }

        AddTagDate(tags, date);

        // The document number prints only when the branch setting allows numbers in cash documents
        // and docNumber is positive; the string form docStringNumber is what gets printed.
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
        tags.Add("oDate", di.CreationDate.ToString("dd.MM.yyyy"));
        
        // Person tags without suffix describe the payer ci. The "88" set describes the property
        // owner when the contract has one and falls back to ci otherwise.
        AddTagForFizLico(tags, di, ci, null, null, "");
        
        if (di.PropertyOwner != null)
        {
            AddTagForFizLico(tags, di, di.PropertyOwner, di.CompanySignInfo, null, "88");
        }
        else
        {
            AddTagForFizLico(tags, di, ci, di.CompanySignInfo, null, "88");
        }
            
        AddTagsForGuarantors(tags, di);
        tags.Add("summ2", PrintedSumm(summ));
        tags.Add("summ", CommonTools.FirstCharToUpper(PrintedLetterSum(summ)));
        tags.Add("kop_summ2", PrintedSummWithKop(summ));
        tags.Add("kop_summ", CommonTools.FirstCharToUpper(PrintedLetterSummWithKop(summ)));

        int rubles = 0;
        int kopeyki = 0;
        // SplitSum yields whole rubles and kopecks. Zero kopecks print as "00" so the kopeck cell
        // never shows a bare zero.
        CommonTools.SplitSum(summ, out rubles, out kopeyki);
        tags.Add("r_summ2", PrintedSumm(rubles));
        if (kopeyki == 0)
        {
            tags.Add("k_summ2", "00");
        }
        else
        {
            tags.Add("k_summ2", PrintedSumm(kopeyki));
        }
        
        Company comp = null;
        // When the contract's company is not in CompaniesBuffer, comp stays null and org,
        // cshortname, structname, okpo, companyNdsSum and companyNdsString are not added at all.
        if (DRADELIN.Base.Companies.Config.CompaniesBuffer.ContainsKey(di.CompanyId))
        {
            comp = DRADELIN.Base.Companies.Config.CompaniesBuffer[di.CompanyId];
        }

        if (comp != null)
        {
            tags.Add("org", comp.CompanyName);
            tags.Add("cshortname", comp.CompanyShortName);
            string structTitle = comp.StructTitle;
            // An empty company subdivision title falls back to the branch's StructName.
            if (string.IsNullOrEmpty(structTitle))
            {
                structTitle = di.Filial.StructName;
            }

            // For this registration key, certain company and branch ids override the cashier name
            // and the subdivision title before they are printed.
            if (DRADELIN.Base.Config.RegKey == "00000000-0000-0000-0000-000000000001")
            {
                if (di.CompanyId == 16561)
                {
                    kassirFio = "Иванов Иван Иванович";
                }

                if (di.CompanyId == 20320)
                {
                    kassirFio = "Иванов Иван Иванович";
                }

                if (di.FilialId == 10078)
                {
                    structTitle = "Пример - Отделение 1";
                }
                else if (di.FilialId == 10076)
                {
                    structTitle = "Основное подразделение";
                }
            }

            tags.Add("structname", structTitle);
            tags.Add("okpo", comp.OKPO);

            // Company NDS is computed either as the share included in the sum (In) or as the
            // amount added on top (Up). Any other method leaves the sum at 0 while still printing
            // the string.
            if (comp.NDS > 0)
            { 
                double sum = 0;
                if (comp.NdsCalcMethod == (int)Nds.NdsCalcMethod.In)
                {
                    sum = Nds.CalcNdsInSum(summ, comp.NDS); 
                }
                else if (comp.NdsCalcMethod == (int)Nds.NdsCalcMethod.Up)
                {
                    sum = Nds.CalcNdsUpper(summ, comp.NDS); 
                }

                tags.Add("companyNdsSum", PrintedSumm(sum));
                tags.Add("companyNdsString", "В том числе: НДС (" + comp.NDS + "%) " + PrintedSumm(sum) + " руб.");
            }
            else
            {
                tags.Add("companyNdsSum", "");
                tags.Add("companyNdsString", "");
            }
        }


        string ka = "";
        string da = "";

        // accountNumber is read as "debit:credit". Exactly two non-empty parts are required, so
        // "50.01:62" gives ka "50.01" and da "62", while "50.01" or "a:b:c" leave both empty.
        if (!string.IsNullOrEmpty(accountNumber))
        {
            string[] acc = accountNumber.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (acc.Length == 2)
            {
                ka = acc[0];
                da = acc[1];
            }
        }

        // Under this registration key the parsed accounts are discarded. Two branch ids get fixed
        // values and every other branch gets empty ones.
        if (DRADELIN.Base.Config.RegKey == "00000000-0000-0000-0000-000000000001")
        {
            if(di.FilialId == 10078)
            {
                ka = "КАССА";
                da = "50.01";
            }
            else if (di.FilialId == 10076)
            {
                ka = "КАССА";
                da = "50.01";
            }
            else
            {
                ka = "";
                da = "";
            }
            

            // Under the same key, the basis text is rewritten with the contract number and date. A
            // text starting with the sale phrase uses SaledDateSt and a "П-" number prefix. The
            // listed dkpo contract types use the creation date without that prefix. In both
            // branches the wording depends on whether the collateral is a vehicle.
            if (osn.StartsWith("Оплата по договору купли-продажи автотранспортного средства"))
            {
                if (di.CollateralType == CollateralTypes.Auto)
                {
                    osn = "Оплата по договору купли-продажи автотранспортного средства, бывшего в эксплуатации П-" + di.StringNumber + " от " + di.SaledDateSt.ToString("dd.MM.yyyy");
                }
                else
                {
                    osn = "Оплата по договору купли-продажи имущества, бывшего в употреблении П-" + di.StringNumber + " от " + di.SaledDateSt.ToString("dd.MM.yyyy");
                }
            }
            else if (di.ContractTypeName == "dkpo" || di.ContractTypeName == "dkpo2" || 
                     di.ContractTypeName == "dkpo_pts" || di.ContractTypeName == "dkpo2_pts")
            {
                if (di.CollateralType == CollateralTypes.Auto)
                {
                    osn = "Оплата по договору купли-продажи автотранспортного средства, бывшего в эксплуатации " + di.StringNumber + " от " + di.CreationDate.ToString("dd.MM.yyyy");
                }
                else
                {
                    osn = "Оплата по договору купли-продажи имущества, бывшего в употреблении " + di.StringNumber + " от " + di.CreationDate.ToString("dd.MM.yyyy");
                }
            }
        }
      
        tags.Add("ka", ka);
        tags.Add("da", da);

        string nds = ""; 
        // The isNds flag prints NDS at 20% taken out of the whole sum; otherwise "Без НДС".
        if (isNds)
        {
            double ndsSum = Nds.CalcNdsInSum(summ, 20);
            nds = "НДС 20% " + PrintedSumm(ndsSum) + " руб.";
        }
        else
        {
            nds = "Без НДС";
        }

        // For this registration key with a linked operation, the NDS line is recomputed from the
        // absolute total of that operation's contract-percent payments, replacing the value chosen
        // above.
        if (DRADELIN.Base.Config.RegKey.ToLower() == "00000000-0000-0000-0000-000000000002" && pmo != null && pmo.OperationId > 0)
        {
            Operation opDirection = new OperationItemsFactory().GetById(pmo.OperationId);
            List<PayTask> opDirectionPays = opDirection.GetPayments(null).Where(x => x.CategoryId == PaysStandartCategories.DogovorPercentPay).ToList();
            double ndsSum = Nds.CalcNdsInSum(System.Math.Abs(opDirectionPays.PaymentsSum()), 20);
            nds = "НДС 20% " + PrintedSumm(ndsSum) + " руб.";
        }

        tags.Add("nds", nds);

        tags.Add("osn", osn);
        tags.Add("osn2", osn2);

        // Without a payment order, empty names and ids of -1 are passed, which AddTagsForDirector
        // turns into empty pu* and su* tags.
        AddTagsForDirector(tags, pmo != null ? pmo.Director : "", pmo != null ? pmo.Accountant : "", kassirFio, pmo != null ? pmo.OwnerId : -1, pmo != null ? pmo.DogovorSignUserId : -1);

        return tags;
    }

    /// <summary>
    /// Builds KO1 tags from values the caller supplies directly, including company name,
    /// subdivision, okpo and signatories. The contract is used only for its number and the branch
    /// only for branch tags and number printing. No person, NDS or collateral tags are added here.
    /// </summary>
    public static Dictionary<string, string> GetTagsForKO1_Inner(long documentObjectId, long filialId, DateTime date, long docNumber, string docStringNumber, string accountNumber, double summ, string osn, string osn2, string companyName, string companyShortName, string structTitle, string director, string accountant, string kassir, string okpo, DateTime operationDate)
    {
        PayOrder pmo = GetPaymentOrder(documentObjectId);
        // The contract is loaded from the payment order's DogovorId and cast to DogovorInfo;
        // without a payment order di is null and contractNumber prints empty.
        DogovorInfo di = pmo != null ? (DogovorInfo)new ContractItemsFactory().GetById(pmo.DogovorId) : null;
        Dictionary<string, string> tags = new Dictionary<string, string>();
        AddTagForCurrentDate(tags);

        AddTagsForOperationDate(tags, operationDate);

        if (date == DateTime2.MinSystemDate)
        {
            date = DateTime.Now.Date;
        }

        AddTagDate(tags, date);

        string contractNumber = string.Empty;
        if (di != null) { contractNumber = di.StringNumber; }
        tags.Add("contractNumber", contractNumber);

        DRADELIN.Base.Filials.Filial filial = null;
        if (DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(filialId))
        {
            filial = DRADELIN.Base.Filials.Config.FilialsBuffer[filialId];
        }

        // An unknown branch id adds no branch tags and prints an empty number.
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
        tags.Add("summ", CommonTools.FirstCharToUpper(PrintedLetterSum(summ)));
        tags.Add("kop_summ2", PrintedSummWithKop(summ));
        tags.Add("kop_summ", CommonTools.FirstCharToUpper(PrintedLetterSummWithKop(summ)));

        int rubles = 0;
        int kopeyki = 0;
        CommonTools.SplitSum(summ, out rubles, out kopeyki);
        tags.Add("r_summ2", PrintedSumm(rubles));
        if (kopeyki == 0)
        {
            tags.Add("k_summ2", "00");
        }
        else
        {
            tags.Add("k_summ2", PrintedSumm(kopeyki));
        }

        tags.Add("osn", osn);
        tags.Add("osn2", osn2);
        tags.Add("org", companyName);
        tags.Add("cshortname", companyShortName);
        tags.Add("structname", structTitle);
        tags.Add("okpo", okpo);

        string ka = "";
        string da = "";

        // Same "debit:credit" parsing as in GetTagsForKO1, with no registration-key overrides
        // afterwards.
        if (!string.IsNullOrEmpty(accountNumber))
        {
            string[] acc = accountNumber.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (acc.Length == 2)
            {
                ka = acc[0];
                da = acc[1];
            }
        }

        tags.Add("ka", ka);
        tags.Add("da", da);

        // pu* and su* tags still come from the payment order; only the director, accountant and
        // cashier names come from the arguments.
        AddTagsForDirector(tags, director, accountant, kassir, pmo != null ? pmo.OwnerId : -1, pmo != null ? pmo.DogovorSignUserId : -1);

        return tags;
    }
}
