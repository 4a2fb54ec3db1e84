/*
 * Builds the dictionary of template tags for a printed document from the fields of an HTTP
 * request. RenderDocumentTags parses the user, the ids, the dates and the comma-separated
 * parameters. It loads the items that the chosen handler needs, then switches on the numeric
 * document type to pick one tag builder. That builder may also hand back a context object through
 * contextResult. GetTagsForPPD is one such builder: it combines client, manager and company tags
 * with free-text vehicle and loan fields.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Tortalor.Aquilon2.Core;
using static RennoLio.Dogovor;
using DRADELIN.Base.Utils;

public partial class Print : System.Web.UI.Page
{
    /// <summary>
    /// Returns null only when currentUser is absent or not a long. Otherwise it returns a
    /// dictionary, which stays empty when the type matches no case and lies outside 90000–90199, or
    /// when a cash-document case gets fewer than six parameters. contextResult stays null unless
    /// the chosen builder sets it.
    /// </summary>
    public static Dictionary<string, string> RenderDocumentTags(HttpRequest request, long documentType, DogovorInfo di, DRADELIN.Base.Collaterals.CollateralTypes collateralType, DRADELIN.Base.Contacts.ClientLegalStatusTypes legalType, out object contextResult)
    {
        // An out parameter must be assigned on every path, including the early null return, so it
        // is cleared before any parsing.
        contextResult = null;
        long currentUser = 0;
        // A request without a numeric currentUser yields null rather than an empty dictionary, so
        // callers must tell the two results apart.
        if (!long.TryParse(request["currentUser"], out currentUser))
            return null;


        // param stays null when the parameters field is absent or empty, and the cases that index
        // into it need it present. For example, "a,b,c" gives three entries, so param.Length is 3.
        string[] param = null;
        if (!String.IsNullOrEmpty(request["parameters"]))
            param = request["parameters"].Split(',');

        long longAttr1 = CommonTools.GetLong(request["longAttr1"], false);
        long longAttr2 = CommonTools.GetLong(request["longAttr2"], false);
        // Only the exact string "1" turns these flags on; "true", "on" or an absent field all give
        // false. Of the two flags, only boolAttr1 reaches a builder, in the second
        // GetTagsForDogOpen group.
        bool boolAttr1 = (request["boolAttr1"] == "1" ? true : false);
        bool boolAttr2 = (request["boolAttr2"] == "1" ? true : false);
        DateTime dateAttr1 = CommonTools.GetDate(request["dateAttr1"], false, "");
        DateTime dateAttr2 = CommonTools.GetDate(request["dateAttr2"], false, "");

        Item clientItem = null;
        Item userItem = null;
        Item dogItem = null;

        // Both start as DateTime.MinValue and are filled only by the cases that read dates from
        // param.
        DateTime endDate = new DateTime();
        DateTime newEndDate = new DateTime();
        long operationId = CommonTools.GetLong(request["operationId"], 0);

        long companyId = CommonTools.GetLong(request["companyId"], 0);
        long clientId = CommonTools.GetLong(request["clientId"], 0);


        // The operation is loaded only for a positive operationId; otherwise op stays null and is
        // passed on as null.
        DRADELIN.Base.Operations.Operation op = null;
        if (operationId > 0)
            op = new DRADELIN.Base.Operations.OperationItemsFactory().GetById(operationId, null);

        // clientItem is loaded from the dogUser field, not from clientId. It stays null when that
        // field is absent, non-numeric or not positive.
        long dogUserId = 0;
        if (long.TryParse(request["dogUser"], out dogUserId))
            if (dogUserId > 0)
            {
                clientItem = new Item(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, 1, dogUserId);
                clientItem.Select(LoadingType.Full);
            }
        // currentUser is known to parse by this point, but a zero or negative value still leaves
        // userItem null.
        if (currentUser > 0)
        {
            userItem = new Item(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, 1, currentUser);
            userItem.Select(LoadingType.Full);
        }

        // The names are crossed: documentObjectId comes from the baseObjectId request field, and
        // baseObjectId (read below) comes from the documentObjectId field. Renaming either request
        // field changes which builders see the value.
        long documentObjectId = CommonTools.GetLong(request["baseObjectId"], false);

        Dictionary<string, string> tags = new Dictionary<string, string>();

        string ko_text = "";
        string ko_text2 = "";
        double ko_summ = 0;
        bool ko_nds = false;
        long ko_clientId = 0;
        string ko_accountNumber = "";
        DateTime ko_date = OBBELOR.Libs.DateTime2.MinSystemDate;
        DRADELIN.Base.Clients.ClientInfo docClient = null;

        long baseObjectId = CommonTools.GetLong(request["documentObjectId"], false);
        // long.TryParse always writes its out argument, so an absent or non-numeric docNumber
        // becomes 0, not the -1 it was initialised to; the same holds for fId below.
        long docNumber = -1;
        long.TryParse(request["docNumber"], out docNumber);

        // The value is URL-decoded once more after the request has already decoded it. So 12%252F3
        // on the wire arrives as 12/3, and a literal plus sign turns into a space.
        String docStringNumber = "";
        if (request["docStringNumber"] != null)
            docStringNumber = request["docStringNumber"].ToString();
        if (!String.IsNullOrEmpty(docStringNumber))
            docStringNumber = System.Web.HttpUtility.UrlDecode(docStringNumber);

        long fId = -1;
        long.TryParse(request["fId"], out fId);
        DateTime date = CommonTools.GetDate(request["date"], false, "");
        DateTime date2 = CommonTools.GetDate(request["date2"], false, "");
        DateTime operationDate = CommonTools.GetDate(request["operationDate"], false, "");

        // Each case group maps exact document-type numbers to one tag builder; only the default
        // branch tests a range.
        switch (documentType)
        {
            case 9400:
            case 9401:
            case 9402:
                // These types get only the current user and the id taken from the baseObjectId
                // request field.
                tags = GetTagsForRequest(currentUser, documentObjectId);
                break;

            case 9193:
                string vin = request[key: "vin"];
                string gosNumber = request[key: "gosNumber"];
                string sts = request[key: "sts"];
                string loanSum = request[key: "loanSum"];
                string loanPeriod = request[key: "loanPeriod"];
                string loanPercent = request[key: "loanPercent"];

                // Vehicle and loan values pass through as raw request strings. clientId and
                // companyId come from the request, not from di.
                tags = GetTagsForPPD(clientId, currentUser, companyId, vin, gosNumber, sts, loanSum, loanPeriod, loanPercent);
                break;

            case 9201:
            case 9202:
                // This and the following di-based cases read di.DBItem directly, so di must be
                // supplied for them.
                tags = GetTagsForRfmOperation(di.DBItem, clientItem, operationDate, userItem, op);
                break;

            case 9189:
            case 9190:
            case 9191:
                // Here di may be null, in which case the contract id falls back to 0; clientId is
                // parsed again from the request with the false-flag overload.
                tags = GetTagsForRosfinmonitoring(CommonTools.GetLong(request["clientId"], false), di != null ? di.ID : 0, currentUser, date, date2);
                break;
            case 9192:
            case 9198:
            case 9199:
                // actType is read as an int and cast to the catalog enum; a C# enum cast succeeds
                // even for a number with no named member.
                tags = GetTagsForRosfinmonitoringAct(CommonTools.GetLong(request["actId"], false), CommonTools.GetLong(request["actUser"], false), (DRADELIN.Finmonitoring.Classes.RosFinCatalogType)CommonTools.GetInt(request["actType"], false));
                break;
            case 88:
            case 92:
            case 93:
            case 94:
                tags = GetTagsDogKomissia(di.DBItem);
                break;
            case 89:
                tags = GetTagsDogKomissiaLowCostAct(di.DBItem, op);
                break;
            case 90:
                tags = GetTagsDogKomissiaActVozvrata(di.DBItem, operationDate);
                break;
            case 91:
                tags = GetTagsDogKomissiaFinishedAct(di.DBItem, operationDate);
                break;
            case 4:
            case 3003:
            case 10003:
            case 10021:
            case 10022:
            case 10023:
            case 10024:
            case 10025:
            case 10026:
            case 10027:
            case 10028:
            case 20003:
            case 20021:
            case 20022:
            case 20023:
            case 20024:
            case 20025:
            case 20026:
            case 20027:
            case 20028:
            case 30003:
            case 30021:
            case 30022:
            case 30023:
            case 30024:
            case 30025:
            case 30026:
            case 30027:
            case 30028:
            case 40003:
            case 40021:
            case 40022:
            case 40023:
            case 40024:
            case 40025:
            case 40026:
            case 40027:
            case 40028:
            case 50003:
            case 50004:
            case 50021:
            case 50022:
            case 50023:
            case 50024:
            case 50025:
            case 50026:
            case 50027:
            case 50028:
            case 60003:
            case 60004:
            case 60021:
            case 60022:
            case 60023:
            case 60024:
            case 60025:
            case 60026:
            case 60027:
            case 60028:
            case 77003:
            case 77004:
            case 77021:
            case 77022:
            case 77023:
            case 77024:
            case 77025:
            case 77026:
            case 77027:
            case 77028:
            case 78003:
            case 78004:
            case 78021:
            case 78022:
            case 78023:
            case 78024:
            case 78025:
            case 78026:
            case 78027:
            case 78028:
                // In this group param[0] must hold the id of the item to close. Convert.ToInt64
                // throws on a non-numeric value, and an absent parameters field leaves param null.
                dogItem = new Item(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, 1, Convert.ToInt64(param[0]));
                dogItem.Select(LoadingType.Full);
                tags = GetTagsForDogClose(di.DBItem, dogItem, date, operationDate);
                break;

            case 6:
            case 3002:
            case 10002:
            case 20002:
            case 30002:
            case 40002:
            case 50002:
            case 50005:
            case 60002:
            case 60005:
            case 77002:
            case 77005:
            case 78002:
            case 78005:
                // Prolongation reads param by position: param[0] is the current end date in
                // dd.MM.yyyy, param[1] the item id, and an optional param[2] the new end date.
                // With only two entries, newEndDate falls back to today at midnight. ParseExact
                // throws on any other date format.
                dogItem = new Item(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, 1, Convert.ToInt64(param[1]));
                dogItem.Select(LoadingType.Full);
                endDate = DateTime.ParseExact(param[0], "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                if (param.Length >= 3)
                    newEndDate = DateTime.ParseExact(param[2], "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                else
                    newEndDate = DateTime.Now.Date;
                tags = GetTagsForDogProlongation(di.DBItem, dogItem, endDate, newEndDate, operationDate, longAttr1, dateAttr1, out contextResult);
                break;
            case 5:
                // Only param[0] is used, as an end date in dd.MM.yyyy, and the literal 1 is passed
                // to the builder unchanged.
                endDate = DateTime.ParseExact(param[0], "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                tags = GetTagsForDoverennost(di.DBItem, 1, endDate, operationDate, out contextResult);
                break;
            case 999:
            case 99900:
                // Payment orders take the id from the baseObjectId request field plus the
                // operation date; nothing comes from param.
                tags = GetTagsForBankPaymentOrder(documentObjectId, operationDate);
                break;
            case 996:
            case 998:
            case 99800:
                // Absent or empty texts are normalised to empty strings, so the builders never
                // receive null for them.
                ko_text = request["ko_text"];
                if (String.IsNullOrEmpty(ko_text))
                    ko_text = "";
                ko_text2 = request["ko_text2"];
                if (String.IsNullOrEmpty(ko_text2))
                    ko_text2 = "";
                // docClient is built only for a positive ko_clientId. A non-numeric or absent
                // value fails TryParse and leaves docClient null; zero or a negative value sets it
                // to null explicitly.
                if (long.TryParse(request["ko_clientId"], out ko_clientId))
                    if (ko_clientId > 0)
                        docClient = new DRADELIN.Base.Clients.ClientInfo(ko_clientId);
                    else
                        docClient = null;
                ko_summ = CommonTools.GetDouble(request["ko_summ"], 0);
                if (!String.IsNullOrEmpty(request["ko_nds"]))
                    if (request["ko_nds"] == "1")
                        ko_nds = true;

                // ko_date defaults to today when absent; a value in any format other than
                // dd.MM.yyyy throws FormatException.
                if (!String.IsNullOrEmpty(request["ko_date"]))
                    ko_date = DateTime.ParseExact(request["ko_date"], "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                else
                    ko_date = DateTime.Now.Date;

                ko_accountNumber = request["accountNumber"];

                // With fewer than six parameters the case ends and tags stays empty. Otherwise 998
                // and 99800 use only param[5], while 996 passes the param entries by position.
                if (param.Length < 6)
                    break;
                if (documentType == 998 || documentType == 99800)
                    tags = GetTagsForKO2(baseObjectId, di.DBItem, ko_date, operationDate, param[5], docNumber, docStringNumber, ko_accountNumber, ko_summ,
                                         ko_text, ko_text2, docClient);
                else if (documentType == 996)
                    tags = GetTagsForKO2_Inner(baseObjectId, fId, ko_date, docNumber, docStringNumber, ko_accountNumber, ko_summ,
                                         ko_text, param[0], param[1], param[2], param[3], param[4], param[5], param[6], operationDate);
                else
                    throw new Exception("типу документа " + documentType + " не соответствует ни один метод формирования тэгов");
                break;

            case 995:
            case 997:
            case 99700:
                ko_text = request["ko_text"];
                if (String.IsNullOrEmpty(ko_text))
                    ko_text = "";
                ko_text2 = request["ko_text2"];
                if (String.IsNullOrEmpty(ko_text2))
                    ko_text2 = "";
                // Unlike the 996/998 group, this one uses Convert.ToInt64: an absent field becomes
                // 0 and a non-numeric one throws. A ClientInfo is always constructed, even for id
                // 0.
                ko_clientId = Convert.ToInt64(request["ko_clientId"]);
                ko_summ = CommonTools.GetDouble(request["ko_summ"], 0);
                if (!String.IsNullOrEmpty(request["ko_nds"]))
                    if (request["ko_nds"] == "1")
                        ko_nds = true;

                docClient = new DRADELIN.Base.Clients.ClientInfo(ko_clientId);
                if (!String.IsNullOrEmpty(request["ko_date"]))
                    ko_date = DateTime.ParseExact(request["ko_date"], "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                else
                    ko_date = DateTime.Now.Date;

                ko_accountNumber = request["accountNumber"];

                // This is the same six-parameter guard: 997 and 99700 use param[5], and 995 passes
                // the entries by position together with both texts.
                if (param.Length < 6)
                    break;
                if (documentType == 997 || documentType == 99700)
                    tags = GetTagsForKO1(baseObjectId, di.DBItem, ko_date, docNumber, docStringNumber, ko_accountNumber, ko_summ,
                                         ko_nds, ko_text, ko_text2, docClient, operationDate, param[5]);
                else if (documentType == 995)
                    tags = GetTagsForKO1_Inner(baseObjectId, fId, ko_date, docNumber, docStringNumber, ko_accountNumber, ko_summ,
                                         ko_text, ko_text2, param[0], param[1], param[2], param[3], param[4], param[5], param[6], operationDate);
                else
                    throw new Exception("типу документа " + documentType + " не соответствует ни один метод формирования тэгов");
                break;

            case 10007:
            case 20007:
            case 30007:
            case 40007:
            case 50007:
            case 60007:
            case 77007:
            case 78007:
                // Contract changes also receive the operation, which is null when operationId was
                // not positive.
                tags = GetTagsForDogChange(di.DBItem, clientItem, operationDate, userItem, op, out contextResult);
                break;

            case 9:
            case 2003:
            case 2005:
            case 2006:
            case 2013:

                // This group and the next call the same builder. Here both flags are fixed to
                // false, while the next group passes true and boolAttr1.
                tags = GetTagsForDogOpen(di.DBItem, clientItem, operationDate, userItem, out contextResult, false, false);
                break;

            case 2:
            case 3:
            case 22:
            case 1818:
            case 1819:
            case 1820:
            case 3000:
            case 3001:
            case 10000:
            case 10001:
            case 10011:
            case 10012:
            case 10013:
            case 10014:
            case 10015:
            case 10016:
            case 10017:
            case 10018:
            case 10066:
            case 10067:
            case 10068:
            case 10069:
            case 20000:
            case 20001:
            case 20011:
            case 20012:
            case 20013:
            case 20014:
            case 20015:
            case 20016:
            case 20017:
            case 20018:
            case 20066:
            case 20067:
            case 20068:
            case 20069:
            case 30000:
            case 30001:
            case 30006:
            case 30011:
            case 30012:
            case 30013:
            case 30014:
            case 30015:
            case 30016:
            case 30017:
            case 30018:
            case 30066:
            case 30067:
            case 30068:
            case 30069:
            case 40000:
            case 40001:
            case 40006:
            case 40011:
            case 40012:
            case 40013:
            case 40014:
            case 40015:
            case 40016:
            case 40017:
            case 40018:
            case 40066:
            case 40067:
            case 40068:
            case 40069:
            case 50000:
            case 50001:
            case 50011:
            case 50012:
            case 50013:
            case 50014:
            case 50015:
            case 50016:
            case 50017:
            case 50018:
            case 50066:
            case 50067:
            case 50068:
            case 50069:
            case 60000:
            case 60001:
            case 60011:
            case 60012:
            case 60013:
            case 60014:
            case 60015:
            case 60016:
            case 60017:
            case 60018:
            case 60066:
            case 60067:
            case 60068:
            case 60069:
            case 77000:
            case 77001:
            case 77011:
            case 77012:
            case 77013:
            case 77014:
            case 77015:
            case 77016:
            case 77017:
            case 77018:
            case 77066:
            case 77067:
            case 77068:
            case 77069:
            case 78000:
            case 78001:
            case 78011:
            case 78012:
            case 78013:
            case 78014:
            case 78015:
            case 78016:
            case 78017:
            case 78018:
            case 78066:
            case 78067:
            case 78068:
            case 78069:

                tags = GetTagsForDogOpen(di.DBItem, clientItem, operationDate, userItem, out contextResult, true, boolAttr1);
                break;

            case 2000:
            case 2001:
            case 2002:
            case 2004:
            case 2007:
            case 2008:
            case 2009:
            case 2010:
            case 2011:
            case 2012:
            case 2020:
            case 2027:
            case 2028:
            case 2029:
            case 2030:
            case 2037:
            case 2038:
            case 2039:
                // Purchase documents need only the contract item and the operation date.
                tags = GetTagsForDogPurchase(di.DBItem, operationDate, out contextResult);
                break;

            default:
                // Types not listed above that fall between 90000 and 90199 inclusive go to the
                // other-document builder; anything else returns the empty dictionary.
                if (documentType >= 90000 && documentType < 90200)
                    tags = GetTagsForDogOterDocument(di.DBItem, clientItem, operationDate, userItem, out contextResult);
                break;

        }


        return tags;

    }

    /// <summary>
    /// Fills tags in a fixed order: the current date, then the client and its contact persons when
    /// clientId is positive, the manager name, the company tags and the six vehicle and loan
    /// fields. The manager and vehicle/loan keys are added on every path, with empty strings for
    /// absent values, so templates can rely on them. Dictionary.Add throws on a duplicate key, so a
    /// helper that had already added one of these keys would abort the call.
    /// </summary>
    public static Dictionary<string, string> GetTagsForPPD(long clientId, long userId, long companyId, string vin, string gosNumber, string sts, string loanSum, string loanPeriod, string loanPercent)
    {
        Dictionary<string, string> tags = new Dictionary<string, string>();
        AddTagForCurrentDate(tags, null);



        DRADELIN.Base.Clients.ClientInfo client = null;
        if (clientId > 0)
        {
            // The client is loaded without a transaction; with clientId 0 or below, no client or
            // contact-person tags are added.
            client = new DRADELIN.Base.Clients.ClientItemsFactory().GetById(clientId, (System.Data.IDbTransaction)null);
            AddTagForFizLico(tags, null, client, null, null, "");
            AddTagsForContactsPersons(tags, null, client);
        }


        Tortalor.Aquilon2.Core.User userInfo = null;
        if (userId > 0)
        {
            // When the lookup returns null, or userId is not positive, managerFullFio is still
            // added as an empty string.
            userInfo = DRADELIN.Base.Users.UserItemsFactory.Instance.GetUser(userId, false, null);
            if (userInfo != null)
                tags.Add("managerFullFio", DRADELIN.Base.Users.UserExtension.GetFio(userInfo).Result);
            else
                tags.Add("managerFullFio", "");
        }
        else
        {
            tags.Add("managerFullFio", "");
        }

        // Only a clientINN tag that a client helper added but left empty gets the fixed
        // placeholder text. When no client was loaded and the key is absent, nothing is added.
        if (tags.ContainsKey("clientINN") && String.IsNullOrEmpty(tags["clientINN"]))
            tags["clientINN"] = "не предоставлен";

        // company comes only from the in-memory CompaniesBuffer; an id of 0, or one not in the
        // buffer, leaves it null for AddTagsCompany.
        DRADELIN.Base.Companies.Company company = null;
        if (companyId > 0)
            if (DRADELIN.Base.Companies.Config.CompaniesBuffer.ContainsKey(companyId))
                company = DRADELIN.Base.Companies.Config.CompaniesBuffer[companyId];
        // The as-cast yields null when the user's item is not an Item, the same result as when
        // there is no user at all.
        Item ui = null;
        if (userInfo != null)
            ui = userInfo.GetItem() as Item;

        // filial is never assigned, so AddTagsCompany always receives null for it from this
        // method.
        DRADELIN.Base.Filials.Filial filial = null;

        AddTagsCompany(tags, company, filial, ui);


        // Each raw value is copied as-is; null and empty both become an empty string, so an absent
        // vin gives ppdVin = "".
        if (!String.IsNullOrEmpty(vin))
            tags.Add("ppdVin", vin);
        else
            tags.Add("ppdVin", "");

        if (!String.IsNullOrEmpty(gosNumber))
            tags.Add("ppdGosNumber", gosNumber);
        else
            tags.Add("ppdGosNumber", "");

        if (!String.IsNullOrEmpty(sts))
            tags.Add("ppdSts", sts);
        else
            tags.Add("ppdSts", "");

        if (!String.IsNullOrEmpty(loanSum))
            tags.Add("ppdLoanSum", loanSum);
        else
            tags.Add("ppdLoanSum", "");

        if (!String.IsNullOrEmpty(loanPeriod))
            tags.Add("ppdLoanPeriod", loanPeriod);
        else
            tags.Add("ppdLoanPeriod", "");

        if (!String.IsNullOrEmpty(loanPercent))
            tags.Add("ppdLoanPercent", loanPercent);
        else
            tags.Add("ppdLoanPercent", "");

        return tags;
    }
}
