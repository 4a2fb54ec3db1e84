/*
 * Fills a string-to-string dictionary of template tags for printing contract documents. The tags
 * cover real-estate collateral details, the contract number and dates, the names of staff linked
 * to the contract, and power-of-attorney data. AddTagForCollateral takes the contract's main
 * collateral and sends it to a filler for its type. The realty filler then calls the shared
 * collateral-base filler. Every tag here is added with Dictionary.Add, so adding a key that is
 * already present throws ArgumentException, and each filler must run at most once per dictionary.
 */
using System;
using System.Collections.Generic;
using OBBELOR.Libs;
using static RennoLio.Dogovor;
using DRADELIN.Base;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Helpers;
using DRADELIN.Base.Print;
using DRADELIN.Base.Users;
using DRADELIN.Common;
using DRADELIN.Finmonitoring;
using DRADELIN.Common.Helpers;
using LANBEREX.Fields;
using DRADELIN.Base.Collaterals.Vehicle;
using DRADELIN.Base.Collaterals.Electronics;
using DRADELIN.Base.Collaterals.Jewelery;
using DRADELIN.Spec;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Collaterals.RealEstate;
using DRADELIN.Base.Collaterals.Watch;
using Config = DRADELIN.Base.Config;


    public partial class Print
    {
        #region AddTagsForXXX
        /// <summary>
        /// Adds realEstate_* tags only when ConcreteData is present; otherwise only the base
        /// collateral tags are added. Optional parts (address, contracts, land, share slots) get
        /// empty strings instead of being left out, so a template sees the same keys whether or not
        /// the data exists. The prefix argument is accepted but not used in this method.
        /// </summary>
        public static void AddTagsForRealtyCollateral(Dictionary<string, string> tags, DogovorInfo di, CollateralRealEstate collateral, string prefix)
        {
            if (collateral.ConcreteData != null)
            {
                if (collateral.ConcreteData.Address != null)
                {
                    // A missing address still adds the key with an empty value. This keeps the key
                    // set fixed; the same pattern is used for PropertyContract and RealtyRecord
                    // below.
                    tags.Add("realEstate_Address", collateral.ConcreteData.Address.DisplayAddress);
                }
                else
                {
                    tags.Add("realEstate_Address", "");
                }

                // The same cadastral cost goes through PrintedSumm and PrintedLetterSum under two
                // separate keys, so a template can use either rendering.
                tags.Add("realEstate_CadastralCost", PrintedSumm(collateral.ConcreteData.CadastralCost));
                tags.Add("realEstate_CadastralCostWritting", PrintedLetterSum(collateral.ConcreteData.CadastralCost));
                // String fields are passed through unchanged. A null here becomes a null value in
                // the dictionary, which Dictionary allows, rather than an empty string.
                tags.Add("realEstate_CadastralNumber", collateral.ConcreteData.CadastralNumber);
                tags.Add("realEstate_Floor", collateral.ConcreteData.Floor);

                if (collateral.ConcreteData.PropertyContract != null)
                {
                    tags.Add("realEstate_PropertyContract", collateral.ConcreteData.PropertyContract.ShortValue);
                }
                else
                {
                    tags.Add("realEstate_PropertyContract", "");
                }

                tags.Add("realEstate_PropertyRights", collateral.ConcreteData.PropertyRights);
                tags.Add("realEstate_RealtyName", collateral.ConcreteData.RealtyName);

                if (collateral.ConcreteData.RealtyRecord != null)
                {
                    tags.Add("realEstate_RealtyRecord", collateral.ConcreteData.RealtyRecord.ShortValue);
                }
                else
                {
                    tags.Add("realEstate_RealtyRecord", "");
                }

                tags.Add("realEstate_RealtyTitle", collateral.ConcreteData.RealtyTitle);
                tags.Add("realEstate_RealtyUsageType", collateral.ConcreteData.RealtyUsageType);
                // TotalArea is rendered with plain ToString. The land Square below goes through
                // PrintedSumm, so the two areas are formatted in different ways.
                tags.Add("realEstate_TotalArea", collateral.ConcreteData.TotalArea.ToString());
                tags.Add("realEstate_TypeOfOwnership", collateral.ConcreteData.TypeOfOwnership);


                //Данные по земельному участку

                if (collateral.ConcreteData.Land != null)
                {
                    // The land usage type is a fixed label that is set only when a Land record
                    // exists; in the other branch it is empty.
                    tags.Add("realEstate_RealtyUsageType_land", "Земельный участок");
                    tags.Add("realEstate_CadastralCost_land", PrintedSumm(collateral.ConcreteData.Land.CadastralCost));
                    tags.Add("realEstate_CadastralNumber_land", collateral.ConcreteData.Land.CadastralNumber);
                    tags.Add("realEstate_EstimatedCost_land", PrintedSumm(collateral.ConcreteData.Land.EstimatedCost));
                    tags.Add("realEstate_LandCategory_land", collateral.ConcreteData.Land.LandCategory);
                    tags.Add("realEstate_Square_land", PrintedSumm(collateral.ConcreteData.Land.Square));

                    if (collateral.ConcreteData.Land.PropertyContract != null)
                    {
                        tags.Add("realEstate_PropertyContract_land", collateral.ConcreteData.Land.PropertyContract.ShortValue);
                    }
                    else
                    {
                        tags.Add("realEstate_PropertyContract_land", "");
                    }
                }
                else
                {
                    // These seven empty entries mirror the seven keys of the branch above. If a
                    // land key is added there, it must also be added here, or templates will lack
                    // it when there is no land.
                    tags.Add("realEstate_RealtyUsageType_land", "");
                    tags.Add("realEstate_CadastralCost_land", "");
                    tags.Add("realEstate_CadastralNumber_land", "");
                    tags.Add("realEstate_EstimatedCost_land", "");
                    tags.Add("realEstate_LandCategory_land", "");
                    tags.Add("realEstate_Square_land", "");
                    tags.Add("realEstate_PropertyContract_land", "");
                }


                //Данные о долевых земучастках

                if (collateral.ConcreteData.LandShares != null)
                {
                    // There are exactly five share slots, suffixed _ls0 to _ls4. Any shares past
                    // the fifth are ignored. For example, two shares fill _ls0 and _ls1, and _ls2
                    // to _ls4 get five empty keys each.
                    for (int i = 0; i < 5; i++)
                    {
                        if (collateral.ConcreteData.LandShares.Count > i)
                        {
                            CollateralRealEstateDataLandShare val = collateral.ConcreteData.LandShares[i];

                            tags.Add("realEstate_CadastralCost_ls" + i.ToString(), PrintedSumm(val.CadastralCost));
                            tags.Add("realEstate_CadastralNumber_ls" + i.ToString(), val.CadastralNumber);
                            tags.Add("realEstate_EstimatedCost_ls" + i.ToString(), PrintedSumm(val.EstimatedCost));
                            tags.Add("realEstate_Square_ls" + i.ToString(), PrintedSumm(val.Square));

                            if (val.PropertyContract != null)
                            {
                                tags.Add("realEstate_PropertyContract_ls" + i.ToString(), val.PropertyContract.ShortValue);
                            }
                            else
                            {
                                tags.Add("realEstate_PropertyContract_ls" + i.ToString(), "");
                            }
                        }
                        else
                        {
                            tags.Add("realEstate_CadastralCost_ls" + i.ToString(), "");
                            tags.Add("realEstate_CadastralNumber_ls" + i.ToString(), "");
                            tags.Add("realEstate_EstimatedCost_ls" + i.ToString(), "");
                            tags.Add("realEstate_Square_ls" + i.ToString(), "");
                            tags.Add("realEstate_PropertyContract_ls" + i.ToString(), "");
                        }
                    }
                }
            }

            // Runs whether or not ConcreteData was present, so the base collateral tags are always
            // added after the realty-specific ones.
            AddTagsForCollateralBase(tags, di, collateral);
        }

        /// <summary>
        /// Returns the main collateral so the caller can keep using it, or null with no tags when
        /// there is none. A collateral type not listed in the switch is returned without any
        /// type-specific tags. Each case uses an 'as' cast, so an object whose class does not match
        /// its CollateralType reaches the filler as null.
        /// </summary>
        protected static CollateralBase AddTagForCollateral(Dictionary<string, string> tags, DogovorInfo di, string prefix)
        {
            CollateralBase res = di.GetMainCollateral();
            if (res == null) return null;
            switch (res.CollateralType)
            {
                case CollateralTypes.Auto:
                    AddTagsForAuto(tags, di, res as CollateralAuto, prefix);
                    break;
                case CollateralTypes.Other:
                    AddTagsForOtherCollateral(tags, di, res as DRADELIN.Base.Collaterals.Other.CollateralOther, prefix);
                    break;
                case CollateralTypes.Electronics:
                    AddTagsForElectronicsCollateral(tags, di, res as CollateralElectronics, prefix);
                    break;
                case CollateralTypes.Realty:
                    AddTagsForRealtyCollateral(tags, di, res as CollateralRealEstate, prefix);
                    break;
                case CollateralTypes.Jewelery:
                    AddTagsForJeweleryCollateral(tags, di, res as CollateralJewelery, prefix);
                    break;
                case CollateralTypes.Watch:
                    AddTagsForWatchCollateral(tags, di, res as CollateralWatch, prefix);
                    break;
            }
            return res;
        }

        /// <summary>
        /// The suffix lets several dates share one dictionary. For example, a suffix of "_end"
        /// produces dayNumber_end, monthNumber_end and so on. Calling twice with the same suffix
        /// throws on the duplicate keys. A day of 5 prints as "05". aDate and actionDate carry the
        /// same dd.MM.yyyy text, where the dots are literal characters.
        /// </summary>
        protected static void AddTagDate(Dictionary<string, string> tags, DateTime date, string dateSufix = "")
        {
            tags.Add("dayNumber" + dateSufix, date.Date.ToString("dd"));
            tags.Add("monthNumber" + dateSufix, DateTime2.GetMonthTitle(date.Date, true));
            tags.Add("yearNumber" + dateSufix, date.Date.Year.ToString());
            tags.Add("aDate" + dateSufix, date.ToString("dd.MM.yyyy"));
            tags.Add("actionDate" + dateSufix, date.ToString("dd.MM.yyyy"));

        }

        /// <summary>
        /// The contract dates default to the stored record's CreationDate. The overload below takes
        /// the date explicitly instead.
        /// </summary>
        protected static void AddTagDogovorNumber(Dictionary<string, string> tags, DogovorInfo di)
        {
            AddTagDogovorNumber(tags, di, di.DBItem.CreationDate);
        }


        /// <summary>
        /// The day/month/year Contract tags come from the date argument, while the fact* tags
        /// always come from di.FactCreationDate, so the two sets can differ. The contract number is
        /// added under two keys, contractNumber and numberContract, for templates that use either
        /// name.
        /// </summary>
        protected static void AddTagDogovorNumber(Dictionary<string, string> tags, DogovorInfo di, DateTime date)
        {
            tags.Add("contractNumber", di.StringNumber);
            tags.Add("numberContract", di.StringNumber);
            // Ticket series and number tags exist only for these four contract type names. A
            // template for any other type must not rely on biletNum or biletSer.
            if (di.ContractTypeName == "bilet" || di.ContractTypeName == "bilet_pts" || di.ContractTypeName == "bilet2" || di.ContractTypeName == "bilet2_pts")
            {
                tags.Add("biletNum", di.BiletNumber);
                tags.Add("biletSer", di.BiletSeries);
            }

            tags.Add("dayContract", date.ToString("dd"));
            tags.Add("monthContract", DateTime2.GetMonthTitle(date, true));
            tags.Add("yearContract", date.Year.ToString());

            tags.Add("factDayContract", di.FactCreationDate.ToString("dd"));
            tags.Add("factMonthContract", DateTime2.GetMonthTitle(di.FactCreationDate, true));
            tags.Add("factYearContract", di.FactCreationDate.Year.ToString());

            tags.Add("internalCode", di.InternalCode);
            tags.Add("CBRFUniqueId", di.CBRFUniqueId);
            tags.Add("ReestZalogovExternalId", di.ReestZalogovExternalId);
            tags.Add("FedresursExternalId", di.FedresursExternalId);

            //Кастомные поля
            tags.Add("ContractCustomCode1", di.CustomCode1);
            tags.Add("ContractCustomCode2", di.CustomCode2);

            tags.Add("QRCodePaymentLink", di.PaymentQRCodeLink);
            // The same payment link is added both as the raw value and wrapped in an img tag fixed
            // at 200px width, for templates that render HTML.
            tags.Add("QRCodePaymentImage", "<img src='" + di.PaymentQRCodeLink + "' width='200px' />");

            if (di != null)
            {
                // Each role is looked up by the key string passed to GetContractUser. The lookup
                // runs twice per tag, once for the null check and once to read FIO, and a missing
                // user yields an empty string. The keys passed here are not all in the same form;
                // use them as written.
                tags.Add("openedDogovorManager", (di.GetContractUser("OpenManagerId", true) == null) ? "" : di.GetContractUser("OpenManagerId", true).FIO);
                tags.Add("contractSignUser", (di.ContractSignUser == null) ? "" : di.ContractSignUser.FIO);
                tags.Add("closedDogovorManager", (di.GetContractUser("closedDogovorManager", true) == null) ? "" : di.GetContractUser("closedDogovorManager", true).FIO);
                tags.Add("kpiManager", (di.GetContractUser("KPIManagerId", true) == null) ? "" : di.GetContractUser("KPIManagerId", true).FIO);
                tags.Add("kpiManager_2", (di.GetContractUser("KPIManagerId_2", true) == null) ? "" : di.GetContractUser("KPIManagerId_2", true).FIO);
                tags.Add("kpiManager_3", (di.GetContractUser("KPIManagerId_3", true) == null) ? "" : di.GetContractUser("KPIManagerId_3", true).FIO);
                tags.Add("requestCreatorManager", (di.GetContractUser("RequestCreatorManagerId", true) == null) ? "" : di.GetContractUser("RequestCreatorManagerId", true).FIO);
            }
            else
            {
                tags.Add("openedDogovorManager", "");
                tags.Add("contractSignUser", "");
                tags.Add("closedDogovorManager", "");
                tags.Add("kpiManager", "");
                tags.Add("kpiManager_2", "");
                tags.Add("kpiManager_3", "");
                tags.Add("requestCreatorManager", "");
            }
        }

        /// <summary>
        /// Fills the same nine keys in both branches, so templates can always reference them. A
        /// null or empty attorney letter yields "." for dovValues and empty strings for the rest.
        /// </summary>
        protected static void AddTagsForAttorney(Dictionary<string, string> tags, DogovorInfo di)
        {
            AttorneyLetter letter = di.AttorneyLetter;
            if (letter != null && !letter.IsEmpty)
            {
                // dovValues is meant to be spliced into a sentence. With a letter, it appends ", и
                // " plus the helper's contract string and a closing period; without one, it is
                // just the period.
                tags.Add("dovValues", ", и " + AttorneyHelper.GetAttorneyContractString(letter) + ".");
                // A letter with no Date falls back to DateTime2.MinSystemDate. That fallback is
                // formatted with Config.DefaultDateFormat rather than left blank, both here and in
                // attrXDate.
                string att = "№" + letter.SeriesNumber + " зарегистрированная в реестре за № " + letter.RegistryNumber + ", нотариус " + letter.NotaryName + ", " + (letter.Date.HasValue ? letter.Date.Value : DateTime2.MinSystemDate).ToString(Config.DefaultDateFormat) + " года";
                string attEO = att;
                // The acting-notary clause is appended only when NotaryEOName is non-empty.
                // Otherwise fullAttoreneyStringWithEOName equals fullAttoreneyString.
                if (!String.IsNullOrEmpty(letter.NotaryEOName))
                {
                    attEO += ", ВРИО нотариуса " + letter.NotaryEOName;
                }
                tags.Add("fullAttoreneyString", att);
                tags.Add("fullAttoreneyStringWithEOName", attEO);
                tags.Add("attrXSeries", letter.SeriesNumber);
                tags.Add("attrXNum", letter.RegistryNumber);
                tags.Add("attrXNotary", letter.NotaryName);
                tags.Add("attrXPeriod", letter.Validity);
                tags.Add("attrXNotaryEOName", letter.NotaryEOName);
                tags.Add("attrXDate", (letter.Date.HasValue ? letter.Date.Value : DateTime2.MinSystemDate).ToString(Config.DefaultDateFormat));
            }
            else
            {
                tags.Add("dovValues", ".");
                tags.Add("fullAttoreneyString", "");
                tags.Add("fullAttoreneyStringWithEOName", "");
                tags.Add("attrXSeries", "");
                tags.Add("attrXNum", "");
                tags.Add("attrXNotary", "");
                tags.Add("attrXPeriod", "");
                tags.Add("attrXNotaryEOName", "");
                tags.Add("attrXDate", "");
            }
        }


        #endregion
    }
