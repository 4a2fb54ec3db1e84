/*
 * Builds the printable tag dictionary for one pledged item, so that a document template can be
 * filled with its data. AddTagsForAuto reads the vehicle data, PTS, STS, sale contract, OSAGO
 * policy, handed-over documents and tracking devices into prefixed and unprefixed keys, then
 * finishes with AddTagsForCollateralBase. Each of the other, type-specific methods first adds its
 * own keys from ConcreteData and then also calls AddTagsForCollateralBase. All methods write into
 * the caller's dictionary with Add, which throws on an existing key. Several keys (cltName,
 * docName1, keys, aspect) carry no prefix, so one dictionary can receive the tags of only one
 * collateral.
 */
using System;
using System.Collections.Generic;
using System.Web;
using static RennoLio.Dogovor;
using DRADELIN.Base;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Classes.Documents;
using DRADELIN.Base.Classes.Vehicle;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Collaterals.Electronics;
using DRADELIN.Base.Collaterals.Jewelery;
using DRADELIN.Base.Collaterals.Other;
using DRADELIN.Base.Collaterals.Vehicle;
using DRADELIN.Base.Collaterals.Watch;
using DRADELIN.Base.Dogovors;
using DRADELIN.Spec.Classes;

public partial class Print
{
    /// <summary>
    /// Добавляет в тег описания для авто залогов
    /// </summary>
    public static void AddTagsForAuto(Dictionary<string, string> tags, DogovorInfo di, CollateralAuto collateral, string prefix)
    {
        // формируем описание документов
        string docsDescription = "";

        // Every later read goes through ternaries on ad, cvd, pts and sts. A collateral whose
        // ConcreteData is null therefore still yields the full set of vehicle keys, mostly with
        // empty values.
        CollateralAutoData ad = collateral == null ? null : collateral.ConcreteData;

        SaleContract dcp = ad == null ? null : ad.SaleContract;
        if (dcp != null)
        {
            if (!string.IsNullOrEmpty(docsDescription))
            {
                docsDescription += ",";
            }
            // The %xdkpName%, %xdkpNumber% and %xdkpDate% markers name keys that are added further
            // down in this method, but they are written without the prefix.
            docsDescription += " и %xdkpName% № %xdkpNumber% от %xdkpDate%.";

            // Example: Number "15" with DateFrom set gives "№15 от dd.MM.yyyy г.". With DateFrom
            // null it gives "№15 от  г.", with two spaces.
            tags.Add("xDKPString", "№" + dcp.Number + " от " + (!dcp.DateFrom.HasValue ? "" : dcp.DateFrom.Value.ToString("dd.MM.yyyy")) + " г.");
        }
        else
        {
            // документов о купле продаже нет - ставим точку в конце
            docsDescription += ".";
            tags.Add("xDKPString", "");
        }

        Sts sts = ad == null ? null : ad.Sts;
        if (sts != null)
        {
            docsDescription = " и св-ва о регистрации № %numberSTS% от %dateSTS%";
        }

        tags.Add("ownershipInfo", docsDescription);

        ModificationInfo modInfo = ad == null ? null : ad.ModInfo;
        ConcreteVehicleData cvd = ad == null ? null : ad.ConcreteVehicleData;
        Pts pts = ad == null ? null : ad.Pts;

        // Each field falls back to "" both when its source object is missing and when the property
        // itself is null, so none of these strings reaches the dictionary as null.
        string sGosNumber = ad != null ? ad.GosNumber ?? "" : "";
        string sPower = ad != null ? ad.PowerString ?? "" : "";
        string sEko = cvd != null ? cvd.EkoClass ?? "" : "";
        string sCategory = cvd != null ? cvd.AutoCategory ?? "" : "";
        string sCreator = cvd != null ? cvd.CreatorCompany ?? "" : "";
        string sType = cvd != null ? DRADELIN.Base.Auto.CarTypes.GetCarTypeName(cvd.AutoType) ?? "" : "";
        string sModel = pts != null ? pts.MarkaModel ?? "" : "";

        string sFuel = cvd != null ? cvd.FuelCount ?? "" : "";
        string sWearOut = cvd != null ? cvd.AutoWearOut ?? "" : "";
        string sVin = pts != null ? pts.Vin ?? "" : "";
        string sYear = pts != null ? pts.Year.ToString() : "";
        string sEngine = pts != null ? pts.EngineNumber ?? "" : "";
        string sChassis = pts != null ? pts.ChassisNumber ?? "" : "";
        string sBody = pts != null ? pts.BodyNumber ?? "" : "";
        string sColor = modInfo != null ? modInfo.Color ?? "" : "";
        string sEngValue = ad != null ? ad.EngineV3 ?? "" : "";

        string sKm = cvd == null ? "" : cvd.Mileage.ToString();
        string sKmType = cvd != null ? cvd.DistanceTypeString ?? "" : "";

        string sKeysCount = cvd != null ? cvd.KeysCountString ?? "" : "";
        // Without cvd the count stays 0, so keysCount prints "0" while the textual keys tag prints
        // "".
        long nKeysCount = 0;
        if (cvd != null)
        {
            nKeysCount = cvd.KeysCount;
        }
        string sDamages = cvd != null ? cvd.DamagesList ?? "" : "";
        string sSafetySystem = cvd != null ? cvd.DisableDescription ?? "" : "";
        // With no cvd an empty list is used. The document loop below then runs zero times, and the
        // padding fills docName1 to docName4 with "".
        List<string> documentList = cvd != null ? cvd.DocumentsList : new List<string>();
        string sAttr1 = cvd != null ? cvd.Attribute1 ?? "" : "";
        string sAttr2 = cvd != null ? cvd.Attribute2 ?? "" : "";
        string sAttr3 = cvd != null ? cvd.Attribute3 ?? "" : "";
        string sAttr4 = cvd != null ? cvd.Attribute4 ?? "" : "";
        string sPdt = "";
        string sAutoTypeString = "";
        string sAutoTypeStringGenitive = "";
        // Only Car, Truck and ConstructionEquipment set these three strings. Any other type, or a
        // missing cvd, leaves autoPDT, autoTypeString and autoTypeStringGenitive empty.
        if (cvd != null)
        switch (cvd.AutoType)
        {
            case DRADELIN.Base.Auto.CarTypes.CarType.Car:
            case DRADELIN.Base.Auto.CarTypes.CarType.Truck:
                {
                    sPdt = "ПТС";
                    sAutoTypeString = "транспортное средство";
                    sAutoTypeStringGenitive = "транспортного средства";
                    break;
                }
            case DRADELIN.Base.Auto.CarTypes.CarType.ConstructionEquipment:
                {
                    sPdt = "ПСМ";
                    sAutoTypeString = "самоходная машина";
                    sAutoTypeStringGenitive = "самоходной машины";
                    break;
                }
        }

        tags.Add("autoPDT" + prefix, sPdt);
        tags.Add("autoTypeString" + prefix, sAutoTypeString);
        tags.Add("autoTypeStringGenitive" + prefix, sAutoTypeStringGenitive);

        // The long-named keys here and the short a-prefixed keys further down carry identical
        // values, so a template may use either family.
        tags.Add("gosNumberAuto" + prefix, sGosNumber);
        tags.Add("numberAuto" + prefix, sGosNumber);
        tags.Add("autoPower" + prefix, sPower);
        tags.Add("autoV3" + prefix, sEngValue);
        tags.Add("autoEko" + prefix, sEko);
        tags.Add("autoCategory" + prefix, sCategory);
        tags.Add("autoCreator" + prefix, sCreator);
        tags.Add("autoType" + prefix, sType);
        tags.Add("modelAuto" + prefix, sModel);
        tags.Add("autoFuel" + prefix, sFuel);
        tags.Add("autoWearOut" + prefix, sWearOut);
        tags.Add("otherAutoInfo" + prefix, cvd == null ? "" : cvd.OtherAutoInfo ?? "");
        tags.Add("autoAttr1" + prefix, sAttr1);
        tags.Add("autoAttr2" + prefix, sAttr2);
        tags.Add("autoAttr3" + prefix, sAttr3);
        tags.Add("autoAttr4" + prefix, sAttr4);

        tags.Add("aNum" + prefix, sGosNumber);
        tags.Add("aPower" + prefix, sPower);
        tags.Add("aV3" + prefix, sEngValue);
        tags.Add("aEko" + prefix, sEko);
        tags.Add("aCat" + prefix, sCategory);
        tags.Add("aCreator" + prefix, sCreator);
        tags.Add("aType" + prefix, sType);
        tags.Add("aModel" + prefix, sModel);
        tags.Add("aFuel" + prefix, sFuel);

        tags.Add("vinAuto" + prefix, sVin);
        tags.Add("yearAuto" + prefix, sYear);
        tags.Add("engineAuto" + prefix, sEngine);
        // A missing chassis or body number is printed as "отсутствует" rather than left blank,
        // unlike the other fields. The a-family keys below repeat this rule.
        tags.Add("chassisAuto" + prefix, string.IsNullOrEmpty(sChassis) ? "отсутствует" : sChassis);
        tags.Add("bodyAuto" + prefix, string.IsNullOrEmpty(sBody) ? "отсутствует" : sBody);
        tags.Add("colorAuto" + prefix, sColor);
        // Mileage and its unit are joined by a space. With no cvd both parts are empty, so the
        // value is a single space.
        tags.Add("kmAuto" + prefix, sKm + " " + sKmType);

        tags.Add("aVin" + prefix, sVin);
        tags.Add("aYear" + prefix, sYear);
        tags.Add("aEngine" + prefix, sEngine);
        tags.Add("aChassis" + prefix, string.IsNullOrEmpty(sChassis) ? "отсутствует" : sChassis);
        tags.Add("aBody" + prefix, string.IsNullOrEmpty(sBody) ? "отсутствует" : sBody);
        tags.Add("aColor" + prefix, sColor);
        tags.Add("aKm" + prefix, sKm + " " + sKmType);

        // A missing policy, or missing auto data, gives an empty polisNumber.
        string osagoNumber = ad == null || ad.Osago == null ? null : ad.Osago.Number;
        tags.Add("polisNumber" + prefix, osagoNumber ?? "");

        // A PTS flagged EmptyPts is treated the same as no PTS: number, issuer, date and
        // manufacturer all become "". The date gets the suffix " года".
        string ptsNumber = pts == null ? "" : (!pts.EmptyPts ? pts.Number : "");
        string ptsName = pts == null ? "" : (!pts.EmptyPts ? pts.IssueName : "");
        string ptsDate = pts == null ? "" : (!pts.EmptyPts ? pts.IssueDate.ToString("dd.MM.yyyy") + " года" : "");
        string ptsOrg = pts == null || pts.EmptyPts ? "" : pts.OrganizManufacture;

        tags.Add("numberTS" + prefix, ptsNumber);
        tags.Add("aPtsNum" + prefix, ptsNumber);
        tags.Add("nameIssuedTS" + prefix, ptsName);
        tags.Add("dateTS" + prefix, ptsDate);
        tags.Add("ptsOrganizManufacture" + prefix, ptsOrg);

        string tsFullString = "";
        string tsShortString = "";
        // Example: number N, issuer X and a date give "N, выдан X dd.MM.yyyy года" for the full
        // string and "N от dd.MM.yyyy года" for the short string. Without a usable PTS both
        // strings stay empty.
        if (pts != null && !pts.EmptyPts)
        {
            tsFullString = ptsNumber + ", выдан " + ptsName + " " + ptsDate;
            tsShortString = ptsNumber + " от " + ptsDate;
        }
        tags.Add("TSFullString" + prefix, tsFullString);
        tags.Add("TSShortString" + prefix, tsShortString);

        // With no STS, numberSTS says "не задано" and STSFullString says "нет", while the short
        // and date keys are left empty.
        if (sts == null)
        {
            // нет СТС
            tags.Add("numberSTS" + prefix, "не задано");
            tags.Add("aStsNum" + prefix, "");
            tags.Add("nameIssuedSTS" + prefix, "");
            tags.Add("dateSTS" + prefix, "");
            tags.Add("STSFullString" + prefix, "нет");
        }
        else
        {
            // есть СТС
            tags.Add("numberSTS" + prefix, sts.Number ?? "не задано");
            // A null number falls back to "" here but to "не задано" in numberSTS above. A null
            // organization leaves the text after "выдан " empty in STSFullString.
            tags.Add("aStsNum" + prefix, sts.Number ?? "");
            tags.Add("nameIssuedSTS" + prefix, sts.Organization ?? "");
            tags.Add("dateSTS" + prefix, sts.Date.ToString("dd.MM.yyyy") + " года");

            string stsFullString = (sts.Number != null ? sts.Number : "");
            stsFullString += ", выдан ";
            stsFullString += (sts.Organization != null ? sts.Organization : "");
            stsFullString += " " + sts.Date.ToString("dd.MM.yyyy") + " года";
            tags.Add("STSFullString" + prefix, stsFullString);
        }

        if (dcp != null)
        {
            tags.Add("xdkpName" + prefix, dcp.DocumentTitle);
            tags.Add("xdkpNumber" + prefix, dcp.Number);
            // When DateFrom is null, xdkpDate becomes " года" with a leading space, not an empty
            // string.
            tags.Add("xdkpDate" + prefix, (!dcp.DateFrom.HasValue ? "" : dcp.DateFrom.Value.ToString("dd.MM.yyyy")) + " года");
        }
        else
        {
            tags.Add("xdkpName" + prefix, "");
            tags.Add("xdkpNumber" + prefix, "");
            tags.Add("xdkpDate" + prefix, "");
        }

        // These four keys and documentsString have no prefix, unlike the vehicle keys above.
        tags.Add("keys", sKeysCount);
        tags.Add("keysCount", nKeysCount.ToString());
        tags.Add("appearance", sDamages);
        tags.Add("protection", sSafetySystem);

        string documentsString = "";
        int i;
        for (i = 0; i < documentList.Count; i++)
        {
            // Each entry reads as "name - count". For example "ПТС - копия" gives docName "ПТС"
            // and docVal "копия". An entry without a hyphen gets docVal "оригинал". Empty pieces
            // are dropped, so "-x" yields only the name "x".
            string[] parts = documentList[i].Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            string docName = "";
            string docCount = "";
            string docDescr = "";
            string docTsCount = "1";
            if (parts.Length > 0)
            {
                docName = parts[0].Trim();
            }
            if (parts.Length > 1)
            {
                docCount = parts[1].Trim();
            }
            else
            {
                docCount = "оригинал";
            }
            // These two exact names override the parsed count. An electronic PTS gets a fixed
            // value and description. "ПТС НЕ передается" blanks the value and sets docCount to
            // "0", while every other document keeps docCount "1".
            if (docName == "Электронный ПТС")
            {
                docCount = "электронный";
                docDescr = "в виде выписки из электронного ПТС";
            }
            else if (docName == "ПТС НЕ передается")
            {
                docCount = "";
                docTsCount = "0";
                docDescr = "";
            }

            // The keys are numbered from 1, so the third list entry fills docName3, docVal3,
            // docCount3 and docDescr3.
            tags.Add("docName" + (i + 1), docName);
            tags.Add("docVal" + (i + 1), docCount);
            tags.Add("docCount" + (i + 1), docTsCount);
            tags.Add("docDescr" + (i + 1), docDescr);

            // documentsString joins the entries as "name: count" separated by ", ", for example
            // "ПТС: оригинал, Ключи: 2".
            if (!string.IsNullOrEmpty(documentsString))
            {
                documentsString += ", ";
            }
            documentsString += docName + ": " + docCount;
        }

        tags.Add("documentsString", documentsString);

        // добиваем пустыми строками до 4
        int emptyTagsCount = 4 - documentList.Count;
        // Padding counts down from 4, so each slot the list left unused gets "". With one
        // document, j = 0, 1, 2 adds slots 4, 3 and 2. With four or more documents nothing is
        // added, and slots above 4 exist only as filled.
        if (emptyTagsCount > 0)
        {
            for (int j = 0; j < emptyTagsCount; j++)
            {
                tags.Add("docName" + (4 - j), "");
                tags.Add("docVal" + (4 - j), "");
                tags.Add("docCount" + (4 - j), "");
                tags.Add("docDescr" + (4 - j), "");
            }
        }

        // данные по навигационному оборудованию
        int obsCount = ad == null ? 0 : ad.Observers.Count;
        // The total is "0" when there is no auto data, because obsCount was forced to 0 above.
        tags.Add("obs_TotalCount", obsCount.ToString());
        // ad cannot be null inside this loop, because obsCount is above 0 only when ad exists.
        // Device slots are numbered from 1.
        for (int j = 0; j < obsCount; j++)
        {
            tags.Add("obs_model_" + (j + 1), ad.Observers[j].Model);
            tags.Add("obs_sn_" + (j + 1), ad.Observers[j].SerialNumber);
            tags.Add("obs_imei_" + (j + 1), ad.Observers[j].IMEI);
            tags.Add("obs_sim_" + (j + 1), ad.Observers[j].PhoneNumber);
        }
        // добиваем пустыми строками до 3
        emptyTagsCount = 3 - obsCount;
        // This works like the document padding, but only up to 3. With one device, j = 0 and 1 add
        // slots 3 and 2. With three or more devices nothing is added.
        if (emptyTagsCount > 0)
        {
            for (int j = 0; j < emptyTagsCount; j++)
            {
                tags.Add("obs_model_" + (3 - j), "");
                tags.Add("obs_sn_" + (3 - j), "");
                tags.Add("obs_imei_" + (3 - j), "");
                tags.Add("obs_sim_" + (3 - j), "");
            }
        }
        // The type-independent name, value and price keys come last, after all vehicle keys.
        AddTagsForCollateralBase(tags, di, collateral);
    }

    /// <summary>
    /// Adds the keys every collateral type shares: name, description, the four main fields, and the
    /// assessed, buyout and difference amounts. Each amount is written under four keys: plain,
    /// kop_, Writting and kop_…Writting, each produced by its own formatting helper. di must be
    /// non-null, because di.Company and di.ContractSum are read.
    /// </summary>
    public static void AddTagsForCollateralBase(Dictionary<string, string> tags, DogovorInfo di, CollateralBase collateral)
    {
        tags.Add("cltName", collateral.Name);
        tags.Add("cltDescription", collateral.CommonDescription);
        tags.Add("cltMainField1", collateral.MainField1);
        tags.Add("cltMainField2", collateral.MainField2);
        tags.Add("cltMainField3", collateral.MainField3);
        tags.Add("cltMainField4", collateral.MainField4);

        // The null fallback to 0 is checked here, but collateral is already dereferenced for
        // cltName above.
        double evaluationValue = collateral == null ? 0d : collateral.EvaluationValue;
        tags.Add("assessedCost", PrintedSumm(evaluationValue));
        tags.Add("kop_assessedCost", PrintedSummWithKop(evaluationValue));
        tags.Add("assessedCostWritting", PrintedLetterSum(evaluationValue));
        tags.Add("kop_assessedCostWritting", PrintedLetterSummWithKop(evaluationValue, false, false));

        // цена выкупа
        double buyout = collateral == null ? 0d : collateral.BuyoutCostValue;
        tags.Add("buyoutCost", PrintedSumm(buyout));
        tags.Add("kop_buyoutCost", PrintedSummWithKop(buyout));
        tags.Add("buyoutCostWritting", PrintedLetterSum(buyout));
        tags.Add("kop_buyoutCostWritting", PrintedLetterSummWithKop(buyout, false, false));
        // Only the buyout amount also gets a tax line, computed from the contract's company.
        tags.Add("buyoutCost-NDS", PrintNDSSum(buyout, di.Company, false, false));

        // расчитываем разницу в стоимости
        double dif = evaluationValue - di.ContractSum;
        // dif is the assessed value minus the contract sum. For example 500000 − 300000 gives
        // 200000. A contract sum above the assessed value makes dif negative, and the negative
        // value is passed to the formatters.
        tags.Add("difSum", PrintedSumm(dif));
        tags.Add("kop_difSum", PrintedSummWithKop(dif));
        tags.Add("difSumWritting", PrintedLetterSum(dif));
        tags.Add("kop_difSumWritting", PrintedLetterSummWithKop(dif, false, false));
    }

    /// <summary>
    /// prefix is not applied here: aspect and specification go in unprefixed. With no ConcreteData
    /// only the base keys are added.
    /// </summary>
    public static void AddTagsForOtherCollateral(Dictionary<string, string> tags, DogovorInfo di, CollateralOther collateral, string prefix)
    {
        if (collateral.ConcreteData != null)
        {
            tags.Add("aspect", collateral.ConcreteData.Aspect);
            tags.Add("specification", collateral.ConcreteData.Specification);
        }
        AddTagsForCollateralBase(tags, di, collateral);
    }

    /// <summary>
    /// Same pattern as other collateral: five unprefixed descriptive keys when ConcreteData exists,
    /// then the shared base keys.
    /// </summary>
    public static void AddTagsForElectronicsCollateral(Dictionary<string, string> tags, DogovorInfo di, CollateralElectronics collateral, string prefix)
    {
        if (collateral.ConcreteData != null)
        {
            tags.Add("aspect", collateral.ConcreteData.Aspect);
            tags.Add("model", collateral.ConcreteData.Model);
            tags.Add("manufacturer", collateral.ConcreteData.Manufacturer);
            tags.Add("serialNumber", collateral.ConcreteData.SerialNumber);
            tags.Add("specification", collateral.ConcreteData.Specification);
        }
        AddTagsForCollateralBase(tags, di, collateral);
    }

    /// <summary>
    /// Eleven unprefixed watch keys are added when ConcreteData exists. The keys named materail and
    /// materailStrap are spelled this way, and templates must match that spelling.
    /// </summary>
    public static void AddTagsForWatchCollateral(Dictionary<string, string> tags, DogovorInfo di, CollateralWatch collateral, string prefix)
    {
        if (collateral.ConcreteData != null)
        {
            tags.Add("aspect", collateral.ConcreteData.Aspect);
            tags.Add("manufacturer", collateral.ConcreteData.Manufacturer);
            tags.Add("model", collateral.ConcreteData.Model);
            tags.Add("serialNumber", collateral.ConcreteData.SerialNumber);
            tags.Add("watchSeries", collateral.ConcreteData.Series);
            tags.Add("materail", collateral.ConcreteData.Material);
            tags.Add("materailStrap", collateral.ConcreteData.MaterialStrap);
            // A year of 0 or less is printed as an empty string rather than "0". Wear is printed
            // as-is through ToString.
            tags.Add("watchYear", collateral.ConcreteData.Year > 0 ? collateral.ConcreteData.Year.ToString() : "");
            tags.Add("wear", collateral.ConcreteData.Wear.ToString());
            // Boolean flags are rendered as the words "да" or "нет" for the template.
            tags.Add("boxExists", collateral.ConcreteData.BoxExists ? "да" : "нет");
            tags.Add("documentsExists", collateral.ConcreteData.DocumentsExists ? "да" : "нет");
        }
        AddTagsForCollateralBase(tags, di, collateral);
    }

    /// <summary>
    /// Jewelry keys carry a jewelery_ name prefix of their own, but the method's prefix argument is
    /// not appended.
    /// </summary>
    public static void AddTagsForJeweleryCollateral(Dictionary<string, string> tags, DogovorInfo di, CollateralJewelery collateral, string prefix)
    {
        if (collateral.ConcreteData != null)
        {
            // IsScrap is shown as "да" or "нет". Weight and length go through plain ToString, so
            // their number format follows the current culture.
            tags.Add("jewelery_isScrap", collateral.ConcreteData.IsScrap ? "да" : "нет");
            tags.Add("jewelery_Type", collateral.ConcreteData.JeweleryType);
            tags.Add("jewelery_metal", collateral.ConcreteData.Metal);
            tags.Add("jewelery_metalProbe", collateral.ConcreteData.MetalProbe);
            tags.Add("jewelery_metalWeight", collateral.ConcreteData.MetalWeight.ToString());
            tags.Add("jewelery_sizeLength", collateral.ConcreteData.SizeLength.ToString());
            tags.Add("jewelery_stoneTypesText", collateral.ConcreteData.StoneTypesText);
        }
        AddTagsForCollateralBase(tags, di, collateral);
    }
}
