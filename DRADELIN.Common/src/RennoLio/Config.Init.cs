/*
 * Runs the pawnshop project's start-up configuration. It marks the project type, then runs eight
 * module configuration inits in a fixed order and stops at the first one that reports failure. On
 * success it builds the document packs and publishes them to DocumentsFactory, seeds the
 * collateral dictionaries, and plugs project-specific factories and strategy delegates into shared
 * static hooks. It then reads several hundred stored settings into static fields grouped under
 * Config. A bad setting is collected as error text and loading carries on, and later steps depend
 * on earlier ones: packs before renames, base rates before their _LG twins, settings before the
 * percent, BSO and module-manager steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortalor.Aquilon2.Core;
using LANBEREX.Fields;
using LANBEREX.InterOp;
using Newtonsoft.Json;
using DRADELIN.ARP.InterOp;
using DRADELIN.Base;
using DRADELIN.Base.AddServices;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Money.PaymentProviders;
using DRADELIN.Base.Nbki;
using DRADELIN.Base.Services.Interaction.Equifax;
using DRADELIN.Base.Smses;
using DRADELIN.Base.Strategy;
using DRADELIN.Controls.Interfaces;
using DictionariesConfig = DRADELIN.Base.Dictionaries.Config;

namespace RennoLio
{
    public partial class Config
    {

        /// <summary>
        /// Инициализация дополнительных параметров
        /// </summary>
        public static bool Init(User currentUser,out string exception,out string timeLog)
        {
            // Both out values start empty, so the caller always gets a string, even after an early
            // exception.
            exception = "";
            // timeLog gets at most one line, the initConfig duration. That happens only when all
            // eight module inits succeed and nothing throws before the timing point. On every
            // other path the caller gets the empty string set here.
            timeLog = "";
            // ret is assigned only once more, at the very end of the success branch. A failed
            // module init in the chain or any thrown exception therefore leaves the method
            // returning false.
            var ret = false;
            // Inside the try, the eight module inits are joined with &&. They run in the order
            // listed, and the first one that returns false stops the rest. Each call writes
            // exception through its out parameter, so after a failure exception holds what the
            // failing module wrote. When all eight succeed, exception starts out holding whatever
            // the last of them wrote. Any text left there still counts in the final emptiness
            // check.
            try
            {
                // errors is a scratch out-variable. Each InitConfigurationValue overwrites it, and
                // its text is copied into exception only when that call fails.
                var errors = "";
                // задаем признак проекта 
                DRADELIN.Base.Config.CurrentProjectType = DRADELIN.Base.Strategy.ProjectType.PawnshopProject;
                // The start time is taken before the chained module inits, so their time is part
                // of the logged initConfig figure.
                var dtNow = DateTime.Now;
                // инициализация дополнительных настроек
                if (DRADELIN.Base.Config.Init(currentUser, out exception)
                    && DRADELIN.Base.Nbki.Config.Init(out exception)
                    && DRADELIN.Base.Services.Interaction.Chb.Config.Instance.Init(out exception)
                    && DRADELIN.Base.FinMonitoring.Config.Init(out exception)
                    && DRADELIN.Base.Modules.Configs.Common.CommonConfig.Instance.Init(out exception)
                    && DRADELIN.Base.Money.PaymentProviders.Config.Init(out exception)
                    && DRADELIN.Base.Services.Interaction.Equifax.Config.Instance.Init(out exception)
                    && DRADELIN.Common.ContractProducts.Config.Init(out exception)
                )
                {
                    #region Создаем пули документов

                    // The packs are collected in a local list and assigned to
                    // DocumentsFactory.Packs only after the last pack is added. Each pack pairs a
                    // display Title with an optional Alias and a list of document ids. The ids are
                    // kept in exactly the order written, which is not always numeric order.
                    var packs = new List<DocumentsPack>();
                    // The first eight packs share one layout: a pack-specific base number plus the
                    // same set of offsets, listed in the same order. This pack uses the 10000
                    // base, so its ids run 10000, 10001, 10011 to 10018, and so on, 25 ids in all.
                    // The next pack repeats the same offsets on 20000.
                    packs.Add(new DocumentsPack
                    {
                        Title = "ДКП",
                        Alias = "dkpo",
                        DocumentsIds = new List<long>
                                                        {
                                                            10000,
                                                            10001,
                                                            10011,
                                                            10012,
                                                            10013,
                                                            10014,
                                                            10015,
                                                            10016,
                                                            10017,
                                                            10018,
                                                            10002,
                                                            10003,
                                                            10021,
                                                            10022,
                                                            10023,
                                                            10024,
                                                            10025,
                                                            10026,
                                                            10027,
                                                            10028,
                                                            10007,
                                                            10066,
                                                            10067,
                                                            10068,
                                                            10069
                                                        }
                    });
                    // Same 25 offsets as the dkpo pack, on the 20000 base. The alias dkpo_pts is
                    // the key that DKP_Title_DKPO_PTS later uses to rename this pack, so the two
                    // strings must stay identical.
                    packs.Add(new DocumentsPack
                    {
                        Title = "Лизинг с обратным выкупом",
                        Alias = "dkpo_pts",
                        DocumentsIds = new List<long>
                                                        {
                                                            20000,
                                                            20001,
                                                            20011,
                                                            20012,
                                                            20013,
                                                            20014,
                                                            20015,
                                                            20016,
                                                            20017,
                                                            20018,
                                                            20002,
                                                            20003,
                                                            20021,
                                                            20022,
                                                            20023,
                                                            20024,
                                                            20025,
                                                            20026,
                                                            20027,
                                                            20028,
                                                            20007,
                                                            20066,
                                                            20067,
                                                            20068,
                                                            20069
                                                        }
                    });
                    // The zalog pack has 26 ids, not 25. Besides the shared offsets it carries
                    // offset 6 (30006), which the two dkpo packs lack. Zalog_Title_Zalog later
                    // renames it through the alias zalog, but only when that setting reads without
                    // error.
                    packs.Add(new DocumentsPack
                    {
                        Title = "Договор залога",
                        Alias = "zalog",
                        DocumentsIds = new List<long>
                                                        {
                                                            30000,
                                                            30001,
                                                            30011,
                                                            30012,
                                                            30013,
                                                            30014,
                                                            30015,
                                                            30016,
                                                            30017,
                                                            30018,
                                                            30002,
                                                            30003,
                                                            30021,
                                                            30022,
                                                            30023,
                                                            30024,
                                                            30025,
                                                            30026,
                                                            30027,
                                                            30028,
                                                            30006,
                                                            30007,
                                                            30066,
                                                            30067,
                                                            30068,
                                                            30069
                                                        }
                    });
                    // Mirrors the zalog pack on the 40000 base, including offset 6 (40006). It is
                    // renamed later from Zalog_Title_Zalog_Pts through the alias zalog_pts.
                    packs.Add(new DocumentsPack
                    {
                        Title = "Договор залога под ПТС",
                        Alias = "zalog_pts",
                        DocumentsIds = new List<long>
                                                        {
                                                            40000,
                                                            40001,
                                                            40011,
                                                            40012,
                                                            40013,
                                                            40014,
                                                            40015,
                                                            40016,
                                                            40017,
                                                            40018,
                                                            40002,
                                                            40003,
                                                            40021,
                                                            40022,
                                                            40023,
                                                            40024,
                                                            40025,
                                                            40026,
                                                            40027,
                                                            40028,
                                                            40006,
                                                            40007,
                                                            40066,
                                                            40067,
                                                            40068,
                                                            40069
                                                        }
                    });
                    // The bilet packs have 27 ids. They add offsets 4 and 5, listed in the order
                    // 50002, 50005, 50003, 50004, and they have no offset 6. No rename call in
                    // this method targets the aliases bilet or bilet_pts, so the titles written
                    // here are the ones these two packs keep.
                    packs.Add(new DocumentsPack
                    {
                        Title = "Залоговый билет",
                        Alias = "bilet",
                        DocumentsIds = new List<long>
                                                        {
                                                            50000,
                                                            50001,
                                                            50011,
                                                            50012,
                                                            50013,
                                                            50014,
                                                            50015,
                                                            50016,
                                                            50017,
                                                            50018,
                                                            50002,
                                                            50005,
                                                            50003,
                                                            50004,
                                                            50021,
                                                            50022,
                                                            50023,
                                                            50024,
                                                            50025,
                                                            50026,
                                                            50027,
                                                            50028,
                                                            50007,
                                                            50066,
                                                            50067,
                                                            50068,
                                                            50069
                                                        }
                    });
                    // Same 27-id layout as the bilet pack, on the 60000 base and under the alias
                    // bilet_pts.
                    packs.Add(new DocumentsPack
                    {
                        Title = "Залоговый билет под ПТС",
                        Alias = "bilet_pts",
                        DocumentsIds = new List<long>
                                                        {
                                                            60000,
                                                            60001,
                                                            60011,
                                                            60012,
                                                            60013,
                                                            60014,
                                                            60015,
                                                            60016,
                                                            60017,
                                                            60018,
                                                            60002,
                                                            60005,
                                                            60003,
                                                            60004,
                                                            60021,
                                                            60022,
                                                            60023,
                                                            60024,
                                                            60025,
                                                            60026,
                                                            60027,
                                                            60028,
                                                            60007,
                                                            60066,
                                                            60067,
                                                            60068,
                                                            60069
                                                        }
                    });
                    // The bilet2 pack repeats the bilet layout on the 77000 base. The Title here
                    // is only a starting value. Title_DogType_Bilet2 is read later and passed to
                    // UpdateDocumentPackTitle unconditionally, with this same text used when the
                    // stored title is empty.
                    packs.Add(new DocumentsPack
                    {
                        Title = "Залоговый билет 2",
                        Alias = "bilet2",
                        DocumentsIds = new List<long>
                                                        {
                                                            77000,
                                                            77001,
                                                            77011,
                                                            77012,
                                                            77013,
                                                            77014,
                                                            77015,
                                                            77016,
                                                            77017,
                                                            77018,
                                                            77002,
                                                            77005,
                                                            77003,
                                                            77004,
                                                            77021,
                                                            77022,
                                                            77023,
                                                            77024,
                                                            77025,
                                                            77026,
                                                            77027,
                                                            77028,
                                                            77007,
                                                            77066,
                                                            77067,
                                                            77068,
                                                            77069
                                                        }
                    });
                    // Same layout for bilet2_pts on the 78000 base. It is renamed later from
                    // Title_DogType_Bilet2Pts, with this text as the fallback for an empty value.
                    packs.Add(new DocumentsPack
                    {
                        Title = "Залоговый билет 2 под ПТС",
                        Alias = "bilet2_pts",
                        DocumentsIds = new List<long>
                                                        {
                                                            78000,
                                                            78001,
                                                            78011,
                                                            78012,
                                                            78013,
                                                            78014,
                                                            78015,
                                                            78016,
                                                            78017,
                                                            78018,
                                                            78002,
                                                            78005,
                                                            78003,
                                                            78004,
                                                            78021,
                                                            78022,
                                                            78023,
                                                            78024,
                                                            78025,
                                                            78026,
                                                            78027,
                                                            78028,
                                                            78007,
                                                            78066,
                                                            78067,
                                                            78068,
                                                            78069
                                                        }
                    });
                    // Packs without an Alias cannot be renamed through UpdateDocumentPackTitle,
                    // which looks packs up by alias.
                    packs.Add(new DocumentsPack
                    {
                        Title = "Кассовые документы",
                        DocumentsIds = new List<long>
                                                        {
                                                            998,
                                                            997,
                                                            996,
                                                            995,
                                                            999,
                                                            99800,
                                                            99700,
                                                            99900
                                                        }
                    });

                    // A pack may hold a single id. buyauto has only document 9, and the
                    // docTypeCurrent loop near the end still requests the key docTypeCurrent_9 for
                    // it.
                    packs.Add(new DocumentsPack
                    {
                        Title = "Покупка имущества",
                        Alias = "buyauto",
                        DocumentsIds = new List<long>
                                                        {
                                                            9
                                                        }
                    });

                    // The saleauto ids are not contiguous. After 2000 to 2009 the list jumps to
                    // 2020, then 2027 to 2030, then 2037 to 2039, 18 ids in all.
                    packs.Add(new DocumentsPack
                    {
                        Title = "Реализация залога",
                        Alias = "saleauto",
                        DocumentsIds = new List<long>
                                                        {
                                                            2000,
                                                            2001,
                                                            2002,
                                                            2003,
                                                            2004,
                                                            2005,
                                                            2006,
                                                            2007,
                                                            2008,
                                                            2009,
                                                            2020,
                                                            2027,
                                                            2028,
                                                            2029,
                                                            2030,
                                                            2037,
                                                            2038,
                                                            2039
                                                        }
                    });
                    // The komissia pack holds seven consecutive ids, 88 to 94. No call in this
                    // method renames it, so its title stays as written here.
                    packs.Add(new DocumentsPack
                    {
                        Title = "Договор комиссии ТС",
                        Alias = "komissia",
                        DocumentsIds = new List<long>
                                                        {
                                                            88,
                                                            89,
                                                            90,
                                                            91,
                                                            92,
                                                            93,
                                                            94
                                                        }
                    });
                    // Like the cash pack, this pack has no Alias, and no rename in this method can
                    // reach it. Its ids range from 5 up to six-digit values such as 100001. The
                    // docTypeCurrent loop builds a key for every one of them by plain string
                    // concatenation.
                    packs.Add(new DocumentsPack
                    {
                        Title = "Прочие документы",
                        DocumentsIds = new List<long>
                                                        {
                                                            5,
                                                            9191,
                                                            9190,
                                                            9189,
                                                            9192,
                                                            9198,
                                                            9199,
                                                            9201,
                                                            9202,
                                                            1818,
                                                            1819,
                                                            1820,
                                                            9193,
                                                            9400,
                                                            9401,
                                                            9402,
                                                            9506,
                                                            9512,
                                                            9518,
                                                            9524,
                                                            9536,
                                                            9548,
                                                            9560,
                                                            100001,
                                                            100002
                                                        }
                    });

                    // Thirty consecutive ids, 90000 to 90029, with no Alias. For this pack alone
                    // the docTypeCurrent loop requests thirty keys, docTypeCurrent_90000 through
                    // docTypeCurrent_90029.
                    packs.Add(new DocumentsPack
                    {
                        Title = "Дополнительные документы",
                        DocumentsIds = new List<long>
                                                        {
                                                            90000,
                                                            90001,
                                                            90002,
                                                            90003,
                                                            90004,
                                                            90005,
                                                            90006,
                                                            90007,
                                                            90008,
                                                            90009,
                                                            90010,
                                                            90011,
                                                            90012,
                                                            90013,
                                                            90014,
                                                            90015,
                                                            90016,
                                                            90017,
                                                            90018,
                                                            90019,
                                                            90020,
                                                            90021,
                                                            90022,
                                                            90023,
                                                            90024,
                                                            90025,
                                                            90026,
                                                            90027,
                                                            90028,
                                                            90029
                                                        }
                    });

                    // The pack list is published here, before the title updates and before the
                    // docTypeCurrent loop. Both of those read DocumentsFactory.Packs.
                    DocumentsFactory.Packs = packs;

                    #endregion
                    // The shared base configuration is given a Type object, not an instance,
                    // naming the Common project's ContractSimpleInfo class. It is set right after
                    // the packs are published and before the dictionaries and hooks.
                    DRADELIN.Base.Config.ContractSimpleInfoType = typeof(DRADELIN.Common.Contracts.ContractSimpleInfo);
                    // Для совместимости со старым
                    DictionariesConfig.AddDictIfNotExist("Виды прочих предметов залога", SpeciesOtherCollateralDictCode, true);
                    #region Специфичные справочники (по видам залога)

                    //БЫТОВАЯ ТЕХНИКА
                    var dictInfo = DictionariesConfig.AddDictIfNotExist("Виды бытовой техники", SpeciesElectronicsCollateralDictCode, true);
                    // AddValueIfNotExists keeps re-runs from duplicating entries. The number is
                    // the value's order within the list.
                    dictInfo.AddValueIfNotExists("Сотовый телефон", "cellphone", 1, "");
                    // Order numbers restart at 1 in each dictionary. Here cellphone is 1 and
                    // notebook is 2, while in the watch list below menwatch is again 1.
                    dictInfo.AddValueIfNotExists("Ноутбук", "notebook", 2, "");

                    //ЧАСЫ
                    dictInfo = DictionariesConfig.AddDictIfNotExist("Виды часов", SpeciesWatchCollateralDictCode, true);
                    // dictInfo is reassigned from each new AddDictIfNotExist call before any value
                    // is added. Every run of AddValueIfNotExists calls therefore lands in the
                    // dictionary created just above it, and moving a value line across a
                    // dictionary line moves it into the other dictionary.
                    dictInfo.AddValueIfNotExists("Мужские часы", "menwatch", 1, "");
                    dictInfo.AddValueIfNotExists("Женские часы", "womanwatch", 2, "");

                    //ЮВЕЛИРНЫЕ УКРАШЕНИЯ
                    dictInfo = DictionariesConfig.AddDictIfNotExist("Виды ювелирных украшений", JeweleryTypesDictCode, true);
                    // Six jewellery kinds get orders 1 to 6. The plain and stone-set variants are
                    // separate values with their own codes, for example ring and ringstone,
                    // earrings and earringsstone.
                    dictInfo.AddValueIfNotExists("Кольцо", "ring", 1, "");
                    dictInfo.AddValueIfNotExists("Кольцо с камнем", "ringstone", 2, "");
                    dictInfo.AddValueIfNotExists("Серьги", "earrings", 3, "");
                    dictInfo.AddValueIfNotExists("Серьги с камнем", "earringsstone", 4, "");
                    dictInfo.AddValueIfNotExists("Браслет", "bracelet", 5, "");
                    dictInfo.AddValueIfNotExists("Цепочка", "chain", 6, "");

                    //Недвижимость
                    dictInfo = DictionariesConfig.AddDictIfNotExist("Вид недвижимости", RealtyNameCollateralDictCode, true);
                    // The realty kind, usage, property-right and ownership lists each use their
                    // own dictionary code constant. All four therefore exist side by side after
                    // start-up, each with its own numbering.
                    dictInfo.AddValueIfNotExists("Квартира", "flat", 1, "");
                    dictInfo.AddValueIfNotExists("Дом", "house", 2, "");
                    dictInfo.AddValueIfNotExists("Апартаменты", "apartment", 3, "");
                    dictInfo.AddValueIfNotExists("Помещение", "placement", 4, "");
                    dictInfo.AddValueIfNotExists("Участок", "area", 5, "");

                    //НАЗНАЧЕНИЕ НЕДВИЖИМОСТИ
                    dictInfo = DictionariesConfig.AddDictIfNotExist("Назначение недвижимости", RealtyUsageTypeCollateralDictCode, true);
                    // The Russian display name and the Latin code are separate arguments. Changing
                    // the display text for a usage value leaves the code passed here, such as
                    // livingquarters, unchanged.
                    dictInfo.AddValueIfNotExists("Жилое", "livingquarters", 1, "");
                    dictInfo.AddValueIfNotExists("Нежилое", "nonresidentialpremises", 2, "");
                    dictInfo.AddValueIfNotExists("Коммерческое", "commercialrealestate", 3, "");

                    //ПРАВО СОБСТВЕННОСТИ
                    dictInfo = DictionariesConfig.AddDictIfNotExist("Право собственности", RealtyPropertyRightsCollateralDictCode, true);
                    // Five property-right values with orders 1 to 5, coded deal, present,
                    // exchange, heritage and privatization.
                    dictInfo.AddValueIfNotExists("Купля-продажа", "deal", 1, "");
                    dictInfo.AddValueIfNotExists("Дарение", "present", 2, "");
                    dictInfo.AddValueIfNotExists("Мена", "exchange", 3, "");
                    dictInfo.AddValueIfNotExists("Наследование", "heritage", 4, "");
                    dictInfo.AddValueIfNotExists("Приватизация", "privatization", 5, "");

                    //ТИП ВЛАДЕНИЯ
                    dictInfo = DictionariesConfig.AddDictIfNotExist("Тип владения", RealtyTypeOfOwnershipCollateralDictCode, true);
                    // Ownership is the last collateral dictionary created in this method. The task
                    // dictionary near the end is registered through AddSpecificTaskDictionaries
                    // instead.
                    dictInfo.AddValueIfNotExists("Индивидуальное", "individual", 1, "");
                    dictInfo.AddValueIfNotExists("Долевое", "share", 2, "");
                    dictInfo.AddValueIfNotExists("Совместное", "joint", 3, "");

                    #endregion


                    #region Web Api

                    // The SMS event filter is taken from Dogovor, so SMS contract queries use its
                    // search filter.
                    SmsHelper.ContractsQueryBuilderForSmsEvents = new SmsHelper.SearchFilterBuilder(Dogovor.GetSearchFilterForSmsEvents);

                    // Each of the three factories is created once here and kept in a static
                    // property. Every later request made through those properties reuses these
                    // same XL instances.
                    DRADELIN.Base.Dogovors.Config.ContractFactory = new DRADELIN.Common.Contracts.XLContractItemsFactory();
                    // The DTO factory comes from the IntegrationApi V100 requests namespace, while
                    // the contract factory above comes from Contracts. The two are set next to
                    // each other on DRADELIN.Base.Dogovors.Config.
                    DRADELIN.Base.Dogovors.Config.ContractDtoFactory = new DRADELIN.Common.IntegrationApi.V100.Requests.XLContractModuleDtoItemsFactory();
                    // Unlike the two contract factories, the operations current-data factory is
                    // stored on DRADELIN.Base.Config.
                    DRADELIN.Base.Config.OperationsCurrentDataFactory = new DRADELIN.Common.Operations.XLOperationsCurrentDataFactory();
                    #endregion


                    #region StrategyHelper

                    // The phone-call binding hook is the only one in this region that takes its
                    // delegate from DefaultStrategy. Every other assignment below points at an
                    // XLStrategy method.
                    StrategyHelper.Instance.PhoneCallBindingStrategyByCollections = DRADELIN.Base.Strategy.DefaultStrategy.PhoneCallBindingStrategy;

                    // From here on, each StrategyHelper property is given a static XLStrategy
                    // method group. Assignment calls nothing. The methods run only when later code
                    // invokes the stored delegates through StrategyHelper.Instance.
                    StrategyHelper.Instance.ContractsClientLoyaltyStatusStrategy = DRADELIN.Common.Strategy.XLStrategy.ContractsClientLoyaltyStatusStrategy;
                    StrategyHelper.Instance.GetContractTypes = DRADELIN.Common.Strategy.XLStrategy.GetContractTypes;
                    StrategyHelper.Instance.ClientStrategyLastRequestAndContract = DRADELIN.Common.Strategy.XLStrategy.GetClientLastRequestAndContract;
                    StrategyHelper.Instance.SetRequestFieldsStrategy = DRADELIN.Common.Strategy.XLStrategy.SetRequestFieldsStrategy;
                    StrategyHelper.Instance.SetCustomMoneyObjectsParams = DRADELIN.Common.Strategy.XLStrategy.SetCustomMoneyObjectsParams;
                    StrategyHelper.Instance.CreateExchangeOperations = DRADELIN.Common.Strategy.XLStrategy.CreateExchangeOperations;
                    // The cache sync and cache removal hooks are set as a pair, both from
                    // XLStrategy. Items added to and removed from the global contracts cache
                    // through StrategyHelper therefore go through the same class.
                    StrategyHelper.Instance.SyncItemToGlobalContractsCache = DRADELIN.Common.Strategy.XLStrategy.SyncItemToGlobalContractsCache;
                    StrategyHelper.Instance.RemoveClientContractsFromGlobalContractsCache = DRADELIN.Common.Strategy.XLStrategy.RemoveClientContractsFromGlobalContractsCache;
                    StrategyHelper.Instance.GetDictionaryAdditionalFields = DRADELIN.Common.Strategy.XLStrategy.GetDictionaryAdditionalFields;
                    StrategyHelper.Instance.ClientContractsCountRecalcStrategy = DRADELIN.Common.Strategy.XLStrategy.ClientContractsCountRecalcStrategy;
                    StrategyHelper.Instance.RenderCustomSmsText = DRADELIN.Common.Strategy.XLStrategy.RenderCustomSmsText;
                    StrategyHelper.Instance.GetActualClientsContractsStrategy = DRADELIN.Common.Strategy.XLStrategy.GetActualClientsContractsStrategy;
                    // The same strategy is used both for the actual client contracts and for the
                    // balance-recalculation lookup.
                    StrategyHelper.Instance.GetActualClientsContractsForRecalcBalanceStrategy = DRADELIN.Common.Strategy.XLStrategy.GetActualClientsContractsStrategy;
                    // The property keeps the spelling Defolt, so a search for Default will not
                    // find this hook.
                    StrategyHelper.Instance.GetDefoltContractsContractsStrategy = DRADELIN.Common.Strategy.XLStrategy.GetDefoltContractsContractsStrategy;
                    // The DTO, filter and SQL hooks for actual client contracts are set together.
                    // Each points at its own XLStrategy method rather than at the one shared by
                    // the two hooks above.
                    StrategyHelper.Instance.GetActualClientsContractsDtoStrategy = DRADELIN.Common.Strategy.XLStrategy.GetActualClientsContractsDtoStrategy;
                    StrategyHelper.Instance.GetFilterForActualClientContractsDtoStrategy = DRADELIN.Common.Strategy.XLStrategy.GetFilterForActualClientContractsDtoStrategy;
                    StrategyHelper.Instance.GetSqlForActualClientContractsDtoStrategy = DRADELIN.Common.Strategy.XLStrategy.GetSqlForActualClientContractsDtoStrategy;

                    // GetContractsDtoById and the telephony field-view hook also come from
                    // XLStrategy, like every assignment in this region except the first.
                    StrategyHelper.Instance.GetContractsDtoById = DRADELIN.Common.Strategy.XLStrategy.GetContractsDtoById;
                    StrategyHelper.Instance.GetFieldViewDtoForContractInTelephony = DRADELIN.Common.Strategy.XLStrategy.GetFieldViewDtoForContractInTelephony;
                    StrategyHelper.Instance.AfterClientManualUpdateStrategy = DRADELIN.Common.Strategy.XLStrategy.AfterClientManualUpdateStrategy;

                    // CreatePaymentDocumentsStrategy is bound to
                    // XLStrategy.CreatePaymentDocuments, whose name differs from the property. The
                    // two payment hooks after it use matching names.
                    StrategyHelper.Instance.CreatePaymentDocumentsStrategy = DRADELIN.Common.Strategy.XLStrategy.CreatePaymentDocuments;
                    StrategyHelper.Instance.CheckPaymentSumStrategy = DRADELIN.Common.Strategy.XLStrategy.CheckPaymentSumStrategy;
                    StrategyHelper.Instance.CreateCalculationAfterPayment = DRADELIN.Common.Strategy.XLStrategy.CreateCalculationAfterPayment;
                    

                    // InitCustomWebApi and InitCustomValidationProcessors are stored here but not
                    // called by this method. They are already set when InitModules runs at the end
                    // of Init.
                    StrategyHelper.Instance.InitCustomWebApi = DRADELIN.Common.Strategy.XLStrategy.InitCustomWebApi;
                    StrategyHelper.Instance.InitCustomValidationProcessors = DRADELIN.Common.Strategy.XLStrategy.InitCustomValidationProcessors;
                    StrategyHelper.Instance.GetContractsDtoForSearch = DRADELIN.Common.Strategy.XLStrategy.GetContractsDtoForSearch;
                    // This is the last hook set before the stored settings are read. If a later
                    // step throws, every hook assigned so far stays in place, because static
                    // assignments are not undone by the catch.
                    StrategyHelper.Instance.GetContractsItemsFactoryByModuleId = DRADELIN.Common.Strategy.XLStrategy.GetContractsItemsFactoryByModuleId;

                    #endregion

                    #region Init кастомных параметров
                    // Every block below follows the same pattern. A failed read adds that error
                    // plus a line break to exception and does not stop loading. The third argument
                    // is the default used for the setting.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("BlockCloseDogovorWithNegativeClientAccountBalance",
                                                               out Config.MoneySettings.BlockCloseDogovorWithNegativeClientAccountBalance,
                                                               "0", out errors))
                    {
                        // Messages pile up in the order of the reads. For example, two failed
                        // reads with messages A and B leave exception as A, CR LF, B, CR LF, and
                        // that non-empty text alone makes Init return false.
                        exception += errors + "\r\n";
                    }

                    // None of the MoneySettings reads uses another's value, so their order does
                    // not matter. A failure in one is recorded and the next read still runs.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DisablePercentCalc",
                                                               out Config.MoneySettings.DisablePercentCalc,
                                                               "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("AutoSetClientDiscountInContract",
                                                               out Config.MoneySettings.AutoSetClientDiscountInContract,
                                                               "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The default is the numeric value of CollateralType.Realty, written as a
                    // string.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("AviableCollateralTypesValue",
                                                               out AviableCollateralTypesValue,
                                                               ((int)DRADELIN.Base.Collaterals.CollateralTypes.Realty).ToString(), out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // BlockOpenDogovorWithBiggerPSK is read as its own switch, apart from the four
                    // MaxPSK limits that follow. This method stores them but compares no contract
                    // against them.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("BlockOpenDogovorWithBiggerPSK",
                                                               out Config.MoneySettings.BlockOpenDogovorWithBiggerPSK,
                                                               "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // Each MaxPSK limit has its own key and its own default, so a missing key for
                    // one product kind never changes the limit loaded for another.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("MaxPSK_MFO_Microzaim",
                                                               out Config.MoneySettings.MaxPSK_MFO_Microzaim,
                                                               "795.636", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("MaxPSK_MFO_Zalog",
                                                               out Config.MoneySettings.MaxPSK_MFO_Zalog,
                                                               "88.903", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("MaxPSK_Lombard_ZalogAuto",
                                                               out Config.MoneySettings.MaxPSK_Lombard_ZalogAuto,
                                                               "89.141", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("MaxPSK_Lombard_ZalogOther",
                                                               out Config.MoneySettings.MaxPSK_Lombard_ZalogOther,
                                                               "165.336", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // Инициализация флагов контрактов и соответствующих настроек
                    Config.PaymentGraph.SetExpiredFlagForContractFlagCode = DRADELIN.Base.Flags.Config.CheckSystemFlag("Договор требует продления", "Договор требует продления", "#C0C0C0", BaseObjectTypes.Contract, null);
                    // Both flag codes come from CheckSystemFlag with identical name and
                    // description text, one colour and the Contract object type. These calls are
                    // not guarded like the settings, so nothing they return is added to exception.
                    // If one throws, the outer catch ends Init.
                    Config.PaymentGraph.FullCloseContractAviableFlagCode = DRADELIN.Base.Flags.Config.CheckSystemFlag("Доступно полное закрытие", "Доступно полное закрытие", "#C0C0C0", BaseObjectTypes.Contract, null);

                    // The expired-flag switch is read after SetExpiredFlagForContractFlagCode is
                    // set above, so the flag code is already stored when the switch that names it
                    // is loaded.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_NeedSetExpiredFlagForContract", out Config.PaymentGraph.PaymentGraph_NeedSetExpiredFlagForContract, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // PaymentGraph_EnableMaxPenySum is read on its own. This method loads no
                    // maximum penalty sum alongside it.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_EnableMaxPenySum", out Config.PaymentGraph.PaymentGraph_EnableMaxPenySum, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // Each payment-graph type comes as an Enable switch with default 0 and an
                    // Alias with an empty default. Nothing here requires an enabled type to have a
                    // non-empty alias.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_Differ_Enable", out Config.PaymentGraph.PaymentGrpah_Type_Differ_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_Differ_Alias", out Config.PaymentGraph.PaymentGrpah_Type_Differ_Alias, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_Annuitet_Enable", out Config.PaymentGraph.PaymentGrpah_Type_Annuitet_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_Annuitet_Alias", out Config.PaymentGraph.PaymentGrpah_Type_Annuitet_Alias, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The storno switch for discounts and the add-services calculation switch both
                    // default to 0 and are read independently of the graph types above.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_StornoPaymentForDiscount", out Config.PaymentGraph.PaymentGraph_StornoPaymentForDiscount, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DontCreateCalculationForAddServices", out Config.PaymentGraph.PaymentGraph_DontCreateCalculationForAddServices, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_RoundDaylyPayForDaylyPayment", out Config.PaymentGraph.PaymentGraph_RoundDaylyPayForDaylyPayment, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_CheckAviableTotalCloseFromClientAccount", out Config.PaymentGraph.PaymentGraph_CheckAviableTotalCloseFromClientAccount, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_AutoExtendOnlyPercentGraph", out Config.PaymentGraph.PaymentGraph_AutoExtendOnlyPercentGraph, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The first period length bounds default to 20 and 40 and are read separately.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_FirstPeriodMinLength", out Config.PaymentGraph.PaymentGraph_FirstPeriodMinLength, "20", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // No check here keeps the minimum below the maximum. For example, stored
                    // values 50 and 40 are both kept as read.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_FirstPeriodMaxLength", out Config.PaymentGraph.PaymentGraph_FirstPeriodMaxLength, "40", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_TotalCalculationAllClientSums", out Config.PaymentGraph.PaymentGraph_TotalCalculationAllClientSums, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_EnableEditValues", out Config.PaymentGraph.PaymentGraph_EnableEditValues, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_EnableChangePercentBalance", out Config.PaymentGraph.PaymentGraph_EnableChangePercentBalance, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The rounding switch has a general form and four variants for Pawn, MFO,
                    // Leasing and Rent. Unlike the penalty _LG values further down, these variants
                    // never fall back to the general value. Each keeps its own default of 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_RoundResultPayment", out Config.PaymentGraph.PaymentGraph_RoundResultPayment, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_RoundResultPayment_Pawn", out Config.PaymentGraph.PaymentGraph_RoundResultPayment_Pawn, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_RoundResultPayment_MFO", out Config.PaymentGraph.PaymentGraph_RoundResultPayment_MFO, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_RoundResultPayment_Leasing", out Config.PaymentGraph.PaymentGraph_RoundResultPayment_Leasing, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_RoundResultPayment_Rent", out Config.PaymentGraph.PaymentGraph_RoundResultPayment_Rent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // AnnuitetByPeriod, OnlyPercent and OnlyPercentWithRuble follow the same
                    // Enable and Alias pattern. An empty Alias is not replaced with anything in
                    // this method.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_AnnuitetByPeriod_Enable", out Config.PaymentGraph.PaymentGrpah_Type_AnnuitetByPeriod_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_AnnuitetByPeriod_Alias", out Config.PaymentGraph.PaymentGrpah_Type_AnnuitetByPeriod_Alias, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_OnlyPercent_Enable", out Config.PaymentGraph.PaymentGrpah_Type_OnlyPercent_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_OnlyPercent_Alias", out Config.PaymentGraph.PaymentGrpah_Type_OnlyPercent_Alias, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_OnlyPercentWithRuble_Enable", out Config.PaymentGraph.PaymentGrpah_Type_OnlyPercentWithRuble_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_OnlyPercentWithRuble_Alias", out Config.PaymentGraph.PaymentGrpah_Type_OnlyPercentWithRuble_Alias, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // PaymentGraph_CalcFromYearPercent is separate from
                    // PlainLeasingCalcGraphFromYearPercent, which is read much later into a field
                    // on Config itself.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_CalcFromYearPercent", out Config.PaymentGraph.PaymentGraph_CalcFromYearPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The add-services graph switch and its sum type are read as two keys. The sum
                    // type is loaded even when the switch is 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_AppendAddServicesToGraph", out Config.PaymentGraph.PaymentGraph_AppendAddServicesToGraph, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_AppendAddServicesToGraphSumType", out Config.PaymentGraph.PaymentGraph_AppendAddServicesToGraphSumType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PrintNDS", out Config.PaymentGraph.PaymentGraph_PrintNDS, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // OnlyPercentPerDays, Flat, FlatGradient, Symmetric, SymmetricBack, Graph360,
                    // Concession and ConcessionSaldo each add one more Enable and Alias pair with
                    // the same defaults.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_OnlyPercentPerDays_Enable", out Config.PaymentGraph.PaymentGrpah_Type_OnlyPercentPerDays_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_OnlyPercentPerDays_Alias", out Config.PaymentGraph.PaymentGrpah_Type_OnlyPercentPerDays_Alias, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_Flat_Enable", out Config.PaymentGraph.PaymentGrpah_Type_Flat_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_Flat_Alias", out Config.PaymentGraph.PaymentGrpah_Type_Flat_Alias, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_FlatGradient_Enable", out Config.PaymentGraph.PaymentGrpah_Type_FlatGradient_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_FlatGradient_Alias", out Config.PaymentGraph.PaymentGrpah_Type_FlatGradient_Alias, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_Symmetric_Enable", out Config.PaymentGraph.PaymentGrpah_Type_Symmetric_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_Symmetric_Alias", out Config.PaymentGraph.PaymentGrpah_Type_Symmetric_Alias, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_SymmetricBack_Enable", out Config.PaymentGraph.PaymentGrpah_Type_SymmetricBack_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_SymmetricBack_Alias", out Config.PaymentGraph.PaymentGrpah_Type_SymmetricBack_Alias, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_Graph360_Enable", out Config.PaymentGraph.PaymentGrpah_Type_Graph360_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_Graph360_Alias", out Config.PaymentGraph.PaymentGrpah_Type_Graph360_Alias, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_Concession_Enable", out Config.PaymentGraph.PaymentGrpah_Type_Concession_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_Concession_Alias", out Config.PaymentGraph.PaymentGrpah_Type_Concession_Alias, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_ConcessionSaldo_Enable", out Config.PaymentGraph.PaymentGrpah_Type_ConcessionSaldo_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_ConcessionSaldo_Alias", out Config.PaymentGraph.PaymentGrpah_Type_ConcessionSaldo_Alias, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The three concession period values default to 0. They are read after both
                    // concession type pairs, and nothing here ties them to whether either
                    // concession type is enabled.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_ConcessionGraphFirstPeriod", out Config.PaymentGraph.PaymentGrpah_ConcessionGraphFirstPeriod, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_ConcessionGraphFirstPeriodLength", out Config.PaymentGraph.PaymentGrpah_ConcessionGraphFirstPeriodLength, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_ConcessionGraphOtherPeriods", out Config.PaymentGraph.PaymentGrpah_ConcessionGraphOtherPeriods, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_Gradient_Enable", out Config.PaymentGraph.PaymentGrpah_Type_Gradient_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Type_Gradient_Alias", out Config.PaymentGraph.PaymentGrpah_Type_Gradient_Alias, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The gradient settings come as six keys for 6, 12, 24, 36, 48 and 60 months,
                    // all defaulting to an empty string. The month count appears only in the key
                    // and field names.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Gradient_6Month", out Config.PaymentGraph.PaymentGrpah_Gradient_6Month, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Gradient_12Month", out Config.PaymentGraph.PaymentGrpah_Gradient_12Month, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Gradient_24Month", out Config.PaymentGraph.PaymentGrpah_Gradient_24Month, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Gradient_36Month", out Config.PaymentGraph.PaymentGrpah_Gradient_36Month, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Gradient_48Month", out Config.PaymentGraph.PaymentGrpah_Gradient_48Month, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_Gradient_60Month", out Config.PaymentGraph.PaymentGrpah_Gradient_60Month, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The default graph type and default interval type both default to empty. No
                    // alias or value above is used to fill them when they are left unset.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_DefaultPaymentGraphType", out Config.PaymentGraph.PaymentGrpah_DefaultPaymentGraphType, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGrpah_DefaultPaymentIntervalType", out Config.PaymentGraph.PaymentGrpah_DefaultPaymentIntervalType, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_CalcSecondDay", out Config.PaymentGraph.PaymentGraph_CalcSecondDay, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_EnableGreater36Month", out Config.PaymentGraph.PaymentGraph_EnableGreater36Month, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // PaymentGraph_MaxCountMonth defaults to 60 while
                    // PaymentGraph_EnableGreater36Month defaults to 0. The two are read
                    // independently, and no relation between them is enforced here.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_MaxCountMonth", out Config.PaymentGraph.PaymentGraph_MaxCountMonth, "60", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The total-close recalculation days come in a general form plus Pawn, MFO,
                    // Rent and Leasing forms. Each defaults to 0, with no fallback from the
                    // general value.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaysRecalForTotalClose", out Config.PaymentGraph.PaymentGraph_DaysRecalForTotalClose, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaysRecalForTotalClose_Pawn", out Config.PaymentGraph.PaymentGraph_DaysRecalForTotalClose_Pawn, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaysRecalForTotalClose_MFO", out Config.PaymentGraph.PaymentGraph_DaysRecalForTotalClose_MFO, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaysRecalForTotalClose_Rent", out Config.PaymentGraph.PaymentGraph_DaysRecalForTotalClose_Rent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaysRecalForTotalClose_Leasing", out Config.PaymentGraph.PaymentGraph_DaysRecalForTotalClose_Leasing, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // Partial payment is switched per product kind by five independent keys.
                    // Setting only the general key does not change the Pawn, MFO, Leasing or Rent
                    // switches loaded here.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PartPayment_Enable", out Config.PaymentGraph.PaymentGraph_PartPayment_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PartPayment_Enable_Pawn", out Config.PaymentGraph.PaymentGraph_PartPayment_Enable_Pawn, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PartPayment_Enable_MFO", out Config.PaymentGraph.PaymentGraph_PartPayment_Enable_MFO, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PartPayment_Enable_Leasing", out Config.PaymentGraph.PaymentGraph_PartPayment_Enable_Leasing, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PartPayment_Enable_Rent", out Config.PaymentGraph.PaymentGraph_PartPayment_Enable_Rent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // CalculateWithKop follows the same five-key pattern as partial payment, each
                    // key defaulting to 0 with no fallback between them.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_CalculateWithKop", out Config.PaymentGraph.PaymentGraph_CalculateWithKop, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_CalculateWithKop_Pawn", out Config.PaymentGraph.PaymentGraph_CalculateWithKop_Pawn, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_CalculateWithKop_MFO", out Config.PaymentGraph.PaymentGraph_CalculateWithKop_MFO, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_CalculateWithKop_Leasing", out Config.PaymentGraph.PaymentGraph_CalculateWithKop_Leasing, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_CalculateWithKop_Rent", out Config.PaymentGraph.PaymentGraph_CalculateWithKop_Rent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The overdue-percent switch has the same five independent forms, all
                    // defaulting to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_CalcOverduePercent", out Config.PaymentGraph.PaymentGraph_CalcOverduePercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_CalcOverduePercent_Pawn", out Config.PaymentGraph.PaymentGraph_CalcOverduePercent_Pawn, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_CalcOverduePercent_MFO", out Config.PaymentGraph.PaymentGraph_CalcOverduePercent_MFO, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_CalcOverduePercent_Leasing", out Config.PaymentGraph.PaymentGraph_CalcOverduePercent_Leasing, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_CalcOverduePercent_Rent", out Config.PaymentGraph.PaymentGraph_CalcOverduePercent_Rent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The preferential penalty rate has five forms, each defaulting to 0. Unlike
                    // the daily penalty percent below, none has an _LG twin.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PreferentialPenaltyRate", out Config.PaymentGraph.PaymentGraph_PreferentialPenaltyRate, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PreferentialPenaltyRate_Pawn", out Config.PaymentGraph.PaymentGraph_PreferentialPenaltyRate_Pawn, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PreferentialPenaltyRate_MFO", out Config.PaymentGraph.PaymentGraph_PreferentialPenaltyRate_MFO, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PreferentialPenaltyRate_Leasing", out Config.PaymentGraph.PaymentGraph_PreferentialPenaltyRate_Leasing, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PreferentialPenaltyRate_Rent", out Config.PaymentGraph.PaymentGraph_PreferentialPenaltyRate_Rent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The base rate defaults to 0.0 while its _LG twin defaults to an empty
                    // string. That empty default is what lets the fallback check detect an _LG
                    // value that was never stored.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent, "0.0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The _LG read keeps an empty default on purpose. A non-empty default here
                    // would stop the fallback below from ever copying the base rate.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_LG", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // An empty _LG value falls back to the base penalty rate loaded just above.
                    // Each base value must therefore be read before its _LG twin. The same
                    // fallback is used for every Second, Third, Pawn, MFO, Rent and Leasing rate,
                    // day number and PenySumm type below.
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_LG))
                    {
                        // Example: with PaymentGraph_DaylyPenyPercent stored as 0.5 and no _LG
                        // value, the _LG field becomes 0.5. With _LG stored as 0.7, the base value
                        // is not used for it.
                        Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_LG = Config.PaymentGraph.PaymentGraph_DaylyPenyPercent;
                    }

                    // The Second tier repeats the same three steps: the base rate with default
                    // 0.0, the _LG rate with an empty default, then the copy when _LG is empty.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Second", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second, "0.0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Second_LG", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_LG = Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second;
                    }

                    // The Third tier follows the Second. Each tier's _LG falls back only to its
                    // own tier's base rate, never to another tier.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Third", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third, "0.0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Third_LG", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_LG = Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third;
                    }

                    // The first penalty day number defaults to 1, while the Second and Third day
                    // numbers below default to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny", out Config.PaymentGraph.PaymentGraph_DayNumberPeny, "1", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_LG", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DayNumberPeny_LG))
                    {
                        // Example: if PaymentGraph_DayNumberPeny keeps its default of 1 and no _LG
                        // value is stored, PaymentGraph_DayNumberPeny_LG also becomes 1.
                        Config.PaymentGraph.PaymentGraph_DayNumberPeny_LG = Config.PaymentGraph.PaymentGraph_DayNumberPeny;
                    }

                    // A Second-tier day number left at its default of 0 gives a Second _LG value
                    // of 0 as well, through the same copy step.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Second", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Second_LG", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_LG = Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second;
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Third", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Third_LG", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_LG = Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third;
                    }

                    // The Pawn set repeats all six base and _LG pairs with the same defaults. Each
                    // Pawn _LG value falls back to its Pawn base, never to the general rate loaded
                    // above.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Pawn", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Pawn, "0.0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Pawn_LG", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Pawn_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Pawn_LG))
                    {
                        // Example: if PaymentGraph_DaylyPenyPercent_Pawn is 0.3 and the general
                        // rate is 0.5, an unset Pawn _LG becomes 0.3, not 0.5.
                        Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Pawn_LG = Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Pawn;
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Second_Pawn", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_Pawn, "0.0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Second_Pawn_LG", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_Pawn_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_Pawn_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_Pawn_LG = Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_Pawn;
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Third_Pawn", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_Pawn, "0.0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Third_Pawn_LG", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_Pawn_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_Pawn_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_Pawn_LG = Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_Pawn;
                    }

                    // The Pawn first day number defaults to 1, like the general one, while the
                    // Second and Third Pawn day numbers default to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Pawn", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Pawn, "1", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Pawn_LG", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Pawn_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DayNumberPeny_Pawn_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DayNumberPeny_Pawn_LG = Config.PaymentGraph.PaymentGraph_DayNumberPeny_Pawn;
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Second_Pawn", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_Pawn, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Second_Pawn_LG", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_Pawn_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_Pawn_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_Pawn_LG = Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_Pawn;
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Third_Pawn", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_Pawn, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Third_Pawn_LG", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_Pawn_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_Pawn_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_Pawn_LG = Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_Pawn;
                    }

                    // The MFO set repeats the six pairs. Its _LG values copy only MFO base values.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_MFO", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_MFO, "0.0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_MFO_LG", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_MFO_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_MFO_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_MFO_LG = Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_MFO;
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Second_MFO", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_MFO, "0.0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Second_MFO_LG", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_MFO_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_MFO_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_MFO_LG = Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_MFO;
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Third_MFO", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_MFO, "0.0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Third_MFO_LG", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_MFO_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_MFO_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_MFO_LG = Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_MFO;
                    }

                    // The MFO first day number defaults to 1, and its _LG twin copies it when left
                    // empty.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_MFO", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_MFO, "1", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_MFO_LG", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_MFO_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DayNumberPeny_MFO_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DayNumberPeny_MFO_LG = Config.PaymentGraph.PaymentGraph_DayNumberPeny_MFO;
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Second_MFO", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_MFO, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Second_MFO_LG", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_MFO_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_MFO_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_MFO_LG = Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_MFO;
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Third_MFO", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_MFO, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Third_MFO_LG", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_MFO_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_MFO_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_MFO_LG = Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_MFO;
                    }

                    // The Rent set repeats the six pairs with the same defaults and copy steps.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Rent", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Rent, "0.0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Rent_LG", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Rent_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Rent_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Rent_LG = Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Rent;
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Second_Rent", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_Rent, "0.0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Second_Rent_LG", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_Rent_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_Rent_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_Rent_LG = Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_Rent;
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Third_Rent", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_Rent, "0.0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Third_Rent_LG", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_Rent_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_Rent_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_Rent_LG = Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_Rent;
                    }

                    // The Rent first day number defaults to 1. The Second and Third Rent day
                    // numbers that follow default to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Rent", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Rent, "1", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Rent_LG", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Rent_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DayNumberPeny_Rent_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DayNumberPeny_Rent_LG = Config.PaymentGraph.PaymentGraph_DayNumberPeny_Rent;
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Second_Rent", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_Rent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Second_Rent_LG", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_Rent_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_Rent_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_Rent_LG = Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_Rent;
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Third_Rent", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_Rent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Third_Rent_LG", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_Rent_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_Rent_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_Rent_LG = Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_Rent;
                    }

                    // The Leasing set is the last of the five penalty groups and follows the same
                    // order: three rates, then three day numbers, each with its _LG copy step.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Leasing", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Leasing, "0.0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Leasing_LG", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Leasing_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Leasing_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Leasing_LG = Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Leasing;
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Second_Leasing", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_Leasing, "0.0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Second_Leasing_LG", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_Leasing_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_Leasing_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_Leasing_LG = Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Second_Leasing;
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Third_Leasing", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_Leasing, "0.0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DaylyPenyPercent_Third_Leasing_LG", out Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_Leasing_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_Leasing_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_Leasing_LG = Config.PaymentGraph.PaymentGraph_DaylyPenyPercent_Third_Leasing;
                    }

                    // The Leasing first day number defaults to 1. Its _LG copy is the last
                    // fallback before the general calculation settings.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Leasing", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Leasing, "1", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Leasing_LG", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Leasing_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DayNumberPeny_Leasing_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DayNumberPeny_Leasing_LG = Config.PaymentGraph.PaymentGraph_DayNumberPeny_Leasing;
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Second_Leasing", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_Leasing, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Second_Leasing_LG", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_Leasing_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_Leasing_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_Leasing_LG = Config.PaymentGraph.PaymentGraph_DayNumberPeny_Second_Leasing;
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Third_Leasing", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_Leasing, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayNumberPeny_Third_Leasing_LG", out Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_Leasing_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_Leasing_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_Leasing_LG = Config.PaymentGraph.PaymentGraph_DayNumberPeny_Third_Leasing;
                    }
                    // The day-percent calculation, payment accounting, recalculation accounting
                    // and recalculation-by-day types all default to 0, and each is a single key
                    // with no per-product variants.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DayPercentCalculationType", out Config.PaymentGraph.PaymentGraph_DayPercentCalculationType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PaymentAccountingType", out Config.PaymentGraph.PaymentGraph_PaymentAccountingType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_RecalculationSumAccountingType", out Config.PaymentGraph.PaymentGraph_RecalculationSumAccountingType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_RecalculationByDayType", out Config.PaymentGraph.PaymentGraph_RecalculationByDayType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_ClosePeriodWithPeny", out Config.PaymentGraph.PaymentGraph_ClosePeriodWithPeny, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_AlreadySplitDiscount", out Config.PaymentGraph.PaymentGraph_AlreadySplitDiscount, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_CreateAutoPaymentFromClientAccount", out Config.PaymentGraph.PaymentGraph_CreateAutoPaymentFromClientAccount, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // CalcNDSUpper and CalcNDSInSum are two separate switches, both defaulting to
                    // 0. Nothing here stops both from being set to a non-zero value at once.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_CalcNDSUpper", out Config.PaymentGraph.PaymentGraph_CalcNDSUpper, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_CalcNDSInSum", out Config.PaymentGraph.PaymentGraph_CalcNDSInSum, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The separator switches for PDP and zero payments are read independently, as
                    // are the two PDP switches after them.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_SetSeparatorWithPDP", out Config.PaymentGraph.PaymentGraph_SetSeparatorWithPDP, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_SetSeparatorWithZeroPayments", out Config.PaymentGraph.PaymentGraph_SetSeparatorWithZeroPayments, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_SetPDPPeriodsByBan", out Config.PaymentGraph.PaymentGraph_SetPDPPeriodsByBan, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_UsePDPPlus1", out Config.PaymentGraph.PaymentGraph_UsePDPPlus1, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DisableEditAdditionalParams", out Config.PaymentGraph.PaymentGraph_DisableEditAdditionalParams, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The fixed first percent payment switch and its OnlyMinusDays form are read
                    // as a pair. The OnChange form is read a few lines further down.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_FixFirstPercentPayment", out Config.PaymentGraph.PaymentGraph_FixFirstPercentPayment, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_FixFirstPercentPaymentOnlyMinusDays", out Config.PaymentGraph.PaymentGraph_FixFirstPercentPaymentOnlyMinusDays, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    

                    // The symmetric-graph over-saldo switch sits between the
                    // FixFirstPercentPayment keys. Because every read here is independent, this
                    // order has no effect on the values loaded.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_AviableOverSaldoForSymmtricGraph", out Config.PaymentGraph.PaymentGraph_AviableOverSaldoForSymmtricGraph, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_FixFirstPercentPaymentOnChange", out Config.PaymentGraph.PaymentGraph_FixFirstPercentPaymentOnChange, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // PaymentGraph_PenySummType and its _LG twin follow the same fallback pattern
                    // as the penalty rates.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PenySummType", out Config.PaymentGraph.PaymentGraph_PenySummType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PenySummType_LG", out Config.PaymentGraph.PaymentGraph_PenySummType_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_PenySummType_LG))
                    {
                        // Example: with PaymentGraph_PenySummType stored as 2 and no _LG value,
                        // PaymentGraph_PenySummType_LG becomes 2.
                        Config.PaymentGraph.PaymentGraph_PenySummType_LG = Config.PaymentGraph.PaymentGraph_PenySummType;
                    }
                    // The Pawn, MFO, Rent and Leasing sum types each default to 0 and never copy
                    // the general PenySummType. Only their own _LG twins fall back, and only to
                    // them.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PenySummType_Pawn", out Config.PaymentGraph.PaymentGraph_PenySummType_Pawn, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PenySummType_Pawn_LG", out Config.PaymentGraph.PaymentGraph_PenySummType_Pawn_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_PenySummType_Pawn_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_PenySummType_Pawn_LG = Config.PaymentGraph.PaymentGraph_PenySummType_Pawn;
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PenySummType_MFO", out Config.PaymentGraph.PaymentGraph_PenySummType_MFO, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PenySummType_MFO_LG", out Config.PaymentGraph.PaymentGraph_PenySummType_MFO_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_PenySummType_MFO_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_PenySummType_MFO_LG = Config.PaymentGraph.PaymentGraph_PenySummType_MFO;
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PenySummType_Rent", out Config.PaymentGraph.PaymentGraph_PenySummType_Rent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PenySummType_Rent_LG", out Config.PaymentGraph.PaymentGraph_PenySummType_Rent_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_PenySummType_Rent_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_PenySummType_Rent_LG = Config.PaymentGraph.PaymentGraph_PenySummType_Rent;
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PenySummType_Leasing", out Config.PaymentGraph.PaymentGraph_PenySummType_Leasing, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PenySummType_Leasing_LG", out Config.PaymentGraph.PaymentGraph_PenySummType_Leasing_LG, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.PaymentGraph.PaymentGraph_PenySummType_Leasing_LG))
                    {
                        Config.PaymentGraph.PaymentGraph_PenySummType_Leasing_LG = Config.PaymentGraph.PaymentGraph_PenySummType_Leasing;
                    }

                    // The weekend penalty switch has five independent forms, each defaulting to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd", out Config.PaymentGraph.PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd_Pawn", out Config.PaymentGraph.PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd_Pawn, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd_MFO", out Config.PaymentGraph.PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd_MFO, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd_Leasing", out Config.PaymentGraph.PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd_Leasing, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd_Rent", out Config.PaymentGraph.PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd_Rent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // Dividing overdue periods and single-period penalty calculation are two
                    // separate switches, both defaulting to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_DivideOverduePeriods", out Config.PaymentGraph.PaymentGraph_DivideOverduePeriods, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_PenySinglePeriodCalc", out Config.PaymentGraph.PaymentGraph_PenySinglePeriodCalc, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // Moving payment dates to working days is switched per product kind by five
                    // keys, each defaulting to 0 with no fallback between them.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_ChangePaymentDateToWorkingDay", out Config.PaymentGraph.PaymentGraph_ChangePaymentDateToWorkingDay, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_ChangePaymentDateToWorkingDay_Pawn", out Config.PaymentGraph.PaymentGraph_ChangePaymentDateToWorkingDay_Pawn, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_ChangePaymentDateToWorkingDay_MFO", out Config.PaymentGraph.PaymentGraph_ChangePaymentDateToWorkingDay_MFO, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_ChangePaymentDateToWorkingDay_Leasing", out Config.PaymentGraph.PaymentGraph_ChangePaymentDateToWorkingDay_Leasing, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_ChangePaymentDateToWorkingDay_Rent", out Config.PaymentGraph.PaymentGraph_ChangePaymentDateToWorkingDay_Rent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // PaymentGraph_UseDefault is a single switch with default 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_UseDefault", out Config.PaymentGraph.PaymentGraph_UseDefault, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_LastPeriodLineTitle", out Config.PaymentGraph.PaymentGraph_LastPeriodLineTitle, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The last-period line title and the buy-back formula both default to empty,
                    // so the custom names built below get empty text for them when the keys are
                    // unset.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_BuyBackFormula", out Config.PaymentGraph.PaymentGraph_BuyBackFormula, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    //Заменяется на символ, разделяющий ячейки графика.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentGraph_EmptyCellSeparator", out Config.PaymentGraph.PaymentGraph_EmptyCellSeparator, "", out errors))
                    {
                        // The empty-cell separator is the last PaymentGraph value loaded before
                        // the custom names are built on the next line.
                        exception += errors + "\r\n";
                    }
                    // Custom names are built from the payment-graph values loaded above, so this
                    // call must stay after the last PaymentGraph setting.
                    PaymentGraph.InitCustomNames();

                    // The DKP group starts here. Its keys use the DKP_ prefix, except a few with
                    // lower-case letters after the prefix, such as DKP_useDayPercent, that still
                    // map to PascalCase fields.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_Use", out Config.DKP.DKP_Use, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_ZaymPts_Enable", out Config.DKP.DKP_ZaymPts_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The document, opened-documents and prolongation names default to empty
                    // strings.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_DocumentName", out Config.DKP.DKP_DocumentName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_OpenedDocsName", out Config.DKP.DKP_OpenedDocsName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The eight opened custom names and the eight closed custom names are read one
                    // by one into numbered fields, each with an empty default.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_OpenedDocsName_Custom1", out Config.DKP.DKP_OpenedDocsName_Custom1, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_OpenedDocsName_Custom2", out Config.DKP.DKP_OpenedDocsName_Custom2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_OpenedDocsName_Custom3", out Config.DKP.DKP_OpenedDocsName_Custom3, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_OpenedDocsName_Custom4", out Config.DKP.DKP_OpenedDocsName_Custom4, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_OpenedDocsName_Custom5", out Config.DKP.DKP_OpenedDocsName_Custom5, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_OpenedDocsName_Custom6", out Config.DKP.DKP_OpenedDocsName_Custom6, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_OpenedDocsName_Custom7", out Config.DKP.DKP_OpenedDocsName_Custom7, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_OpenedDocsName_Custom8", out Config.DKP.DKP_OpenedDocsName_Custom8, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The closed custom names mirror the opened ones, numbered 1 to 8.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_ClosedDocsName_Custom1", out Config.DKP.DKP_ClosedDocsName_Custom1, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_ClosedDocsName_Custom2", out Config.DKP.DKP_ClosedDocsName_Custom2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_ClosedDocsName_Custom3", out Config.DKP.DKP_ClosedDocsName_Custom3, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_ClosedDocsName_Custom4", out Config.DKP.DKP_ClosedDocsName_Custom4, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_ClosedDocsName_Custom5", out Config.DKP.DKP_ClosedDocsName_Custom5, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_ClosedDocsName_Custom6", out Config.DKP.DKP_ClosedDocsName_Custom6, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_ClosedDocsName_Custom7", out Config.DKP.DKP_ClosedDocsName_Custom7, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_ClosedDocsName_Custom8", out Config.DKP.DKP_ClosedDocsName_Custom8, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The prolongation and closed document names are read after the sixteen custom
                    // names and also default to empty.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_ProlongationDocumentName", out Config.DKP.DKP_ProlongationDocumentName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_ClosedDocumentName", out Config.DKP.DKP_ClosedDocumentName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The prolongation type and the two prolongation start-date types default to
                    // 0. The legal period between them defaults to 30.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_ProlongationType", out Config.DKP.DKP_ProlongationType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // DKP_LegalPeriodCountDays defaults to 30, the same default as
                    // Zalog_LegalPeriodCountDays later.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_LegalPeriodCountDays", out Config.DKP.DKP_LegalPeriodCountDays, "30", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_NewDogProlongationStartedDateType", out Config.DKP.DKP_NewDogProlongationStartedDateType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_NewDogProlongationStartedDateType_After", out Config.DKP.DKP_NewDogProlongationStartedDateType_After, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_ClosedDogovorDocuments", out Config.DKP.DKP_ClosedDogovorDocuments, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_Title_DKPO", out Config.DKP.DKP_Title_DKPO, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    else
                    {
                        // The pack is renamed only when the setting loads without error. An empty
                        // stored value is passed on as the title as it is. The Bilet2 titles below
                        // differ: they replace an empty value with the default before renaming.
                        DocumentsFactory.UpdateDocumentPackTitle("dkpo", Config.DKP.DKP_Title_DKPO);
                    }
                    // The dkpo_pts pack follows the same rule as dkpo: the rename runs only when
                    // DKP_Title_DKPO_PTS reads without error.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_Title_DKPO_PTS", out Config.DKP.DKP_Title_DKPO_PTS, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    else
                    {
                        DocumentsFactory.UpdateDocumentPackTitle("dkpo_pts", Config.DKP.DKP_Title_DKPO_PTS);
                    }

                    // The stored key is DKP_useDayPercent with a lower-case u, while the field is
                    // DKP_UseDayPercent. It is the key string that has to match the stored
                    // setting.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_useDayPercent", out Config.DKP.DKP_UseDayPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_dayPercentAutoCalc", out Config.DKP.DKP_DayPercentAutoCalc, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The day-percent auto-calculation accuracy defaults to 3, the same default
                    // used by the Bilet, Bilet2 and Zalog groups.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_dayPercentAutoCalcAccuracy", out Config.DKP.DKP_DayPercentAutoCalcAccuracy, "3", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The preferential-period switch, its day percent, its auto-calculation and
                    // that calculation's type are read as four keys, all defaulting to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_usePreferentialPeriod", out Config.DKP.DKP_UsePreferentialPeriod, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_preferentialPeriodDayPercent", out Config.DKP.DKP_PreferentialPeriodDayPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_autoCalcPercentInPreferentialPeriod", out Config.DKP.DKP_AutoCalcPercentInPreferentialPeriod, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_AutoCalcPercentInPreferentialPeriodType", out Config.DKP.DKP_AutoCalcPercentInPreferentialPeriodType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_DontCalcPercentInPreferentialPeriodOnWeeknd", out Config.DKP.DKP_DontCalcPercentInPreferentialPeriodOnWeeknd, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    

                    // The minimum contract payment and its type are read as a pair, both
                    // defaulting to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_minDogovorPay", out Config.DKP.DKP_MinDogovorPay, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_minDogovorPayType", out Config.DKP.DKP_MinDogovorPayType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // DKP_useStrongZaymPeriod is a single switch with default 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_useStrongZaymPeriod", out Config.DKP.DKP_UseStrongZaymPeriod, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    
                    
                    // The first prolong-or-close day count has a general form and a _PTS form,
                    // each defaulting to 0. The _PTS value does not fall back to the general one.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_FirstProlongOrCloseWithContractCountDays", out Config.DKP.DKP_FirstProlongOrCloseWithContractCountDays, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_FirstProlongOrCloseWithContractCountDays_PTS", out Config.DKP.DKP_FirstProlongOrCloseWithContractCountDays_PTS, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // DKP_OneDayPlus and the block on closing contracts with overdue payments are
                    // separate switches, both defaulting to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_OneDayPlus", out Config.DKP.DKP_OneDayPlus, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_BlockCloseContractWithOverduePayment", out Config.DKP.DKP_BlockCloseContractWithOverduePayment, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The prolongation pay and its type are read as a pair, both defaulting to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_ProlongationPay", out Config.DKP.DKP_ProlongationPay, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_ProlongationPayType", out Config.DKP.DKP_ProlongationPayType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    
                    // The overdue-closing pay switch and the fixed pay at overdue operation, with
                    // its type, default to 0 and are read one after another.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_AppendPayWithOverdueCloused", out Config.DKP.DKP_AppendPayWithOverdueCloused, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_AppendFixedPayAtOverdueOperation", out Config.DKP.DKP_AppendFixedPayAtOverdueOperation, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_AppendFixedPayAtOverdueOperationType", out Config.DKP.DKP_AppendFixedPayAtOverdueOperationType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The preferential period begin day defaults to 1, while the DKP penalty
                    // values right after it default to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_PreferentialPeriodBeginDayNumber", out Config.DKP.DKP_PreferentialPeriodBeginDayNumber, "1", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The DKP penalty day numbers and rates, including their _LG forms, all
                    // default to 0, and none has a copy step. Unlike the PaymentGraph rates, an
                    // unset DKP_DaylyPenyPercent_LG is never filled from DKP_DaylyPenyPercent.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_DayNumberPeny", out Config.DKP.DKP_DayNumberPeny, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_DaylyPenyPercent", out Config.DKP.DKP_DaylyPenyPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_DayNumberPeny_Second", out Config.DKP.DKP_DayNumberPeny_Second, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_DaylyPenyPercent_Second", out Config.DKP.DKP_DaylyPenyPercent_Second, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // Because the DKP _LG keys default to 0 rather than to an empty string, even a
                    // fallback check like the PaymentGraph ones would not see them as empty when
                    // unset.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_DayNumberPeny_LG", out Config.DKP.DKP_DayNumberPeny_LG, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_DaylyPenyPercent_LG", out Config.DKP.DKP_DaylyPenyPercent_LG, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_DayNumberPeny_Second_LG", out Config.DKP.DKP_DayNumberPeny_Second_LG, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DKP_DaylyPenyPercent_Second_LG", out Config.DKP.DKP_DaylyPenyPercent_Second_LG, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    


                    // The Bilet group starts here. CustomPercentSumCalcType has no Bilet_ prefix
                    // in its key but is stored in Config.Bilet, while its Bilet2 twin uses the key
                    // CustomPercentSumCalcType2.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("CustomPercentSumCalcType", out Config.Bilet.CustomPercentSumCalcType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The BSO register and loan BSO switches default to 0. The series read next
                    // has the non-empty default noted above.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("useBSOReestr", out Config.Bilet.UseBSOReestr, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("useZaimBSO", out Config.Bilet.UseZaimBSO, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The default series is a two-letter Cyrillic string, not Latin letters.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("zaimBSOSeria", out Config.Bilet.ZaimBSOSeria, "АА", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // Bilet_Use, the ticket PTS switch and Bilet_OneDayPlus are independent
                    // switches, each defaulting to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_Use", out Config.Bilet.Bilet_Use, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_BiletPts_Enable", out Config.Bilet.Bilet_BiletPts_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_OneDayPlus", out Config.Bilet.Bilet_OneDayPlus, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // Custom ticket number generation is a single switch for Bilet. Bilet2 adds a
                    // WithPrefix form that Bilet does not have.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_GenerateCustomBiletNumber", out Config.Bilet.Bilet_GenerateCustomBiletNumber, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // Using the original contract for prolongation and for printing opened
                    // documents are two separate switches, both defaulting to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_UseOriginalDogovorForProlongation", out Config.Bilet.Bilet_UseOriginalDogovorForProlongation, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_UseOriginalDogovorPrintOpenedDocuments", out Config.Bilet.Bilet_UseOriginalDogovorPrintOpenedDocuments, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The custom percent switch, legal period type, default periods count, formula
                    // type and after-legal-period percent belong together. Only the periods count
                    // (4) and the accuracy (5) default to something other than 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_UseCustomPercent", out Config.Bilet.Bilet_UseCustomPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_LegalPeriodType", out Config.Bilet.Bilet_LegalPeriodType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // Bilet_CustomPercentDefaultPeriodsCount defaults to 4, the same default as
                    // its Bilet2 twin.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_CustomPercentDefaultPeriodsCount", out Config.Bilet.Bilet_CustomPercentDefaultPeriodsCount, "4", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_CustomPercentFormulaType", out Config.Bilet.Bilet_CustomPercentFormulaType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_AfterLegalPeriodPercent", out Config.Bilet.Bilet_AfterLegalPeriodPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The custom percent accuracy defaults to 5, while the day-percent
                    // auto-calculation accuracy further down defaults to 3.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_CustomPercentAccuracy", out Config.Bilet.Bilet_CustomPercentAccuracy, "5", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_CreateCustomPKOForAdditionalServices", out Config.Bilet.Bilet_CreateCustomPKOForAdditionalServices, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The Bilet document names default to empty, including the eight opened and
                    // eight closed custom names.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_DocumentName", out Config.Bilet.Bilet_DocumentName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_OpenedDocsName", out Config.Bilet.Bilet_OpenedDocsName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_OpenedDocsName_Custom1", out Config.Bilet.Bilet_OpenedDocsName_Custom1, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_OpenedDocsName_Custom2", out Config.Bilet.Bilet_OpenedDocsName_Custom2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_OpenedDocsName_Custom3", out Config.Bilet.Bilet_OpenedDocsName_Custom3, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_OpenedDocsName_Custom4", out Config.Bilet.Bilet_OpenedDocsName_Custom4, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_OpenedDocsName_Custom5", out Config.Bilet.Bilet_OpenedDocsName_Custom5, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_OpenedDocsName_Custom6", out Config.Bilet.Bilet_OpenedDocsName_Custom6, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_OpenedDocsName_Custom7", out Config.Bilet.Bilet_OpenedDocsName_Custom7, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_OpenedDocsName_Custom8", out Config.Bilet.Bilet_OpenedDocsName_Custom8, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_ClosedDocsName_Custom1", out Config.Bilet.Bilet_ClosedDocsName_Custom1, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_ClosedDocsName_Custom2", out Config.Bilet.Bilet_ClosedDocsName_Custom2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_ClosedDocsName_Custom3", out Config.Bilet.Bilet_ClosedDocsName_Custom3, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_ClosedDocsName_Custom4", out Config.Bilet.Bilet_ClosedDocsName_Custom4, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_ClosedDocsName_Custom5", out Config.Bilet.Bilet_ClosedDocsName_Custom5, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_ClosedDocsName_Custom6", out Config.Bilet.Bilet_ClosedDocsName_Custom6, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_ClosedDocsName_Custom7", out Config.Bilet.Bilet_ClosedDocsName_Custom7, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_ClosedDocsName_Custom8", out Config.Bilet.Bilet_ClosedDocsName_Custom8, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // Bilet has Other forms of the prolongation and closed document names, read
                    // right after the plain forms. DKP and Zalog load no such Other forms.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_ProlongationDocumentName", out Config.Bilet.Bilet_ProlongationDocumentName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_ProlongationOtherDocumentName", out Config.Bilet.Bilet_ProlongationOtherDocumentName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_ClosedDocumentName", out Config.Bilet.Bilet_ClosedDocumentName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_ClosedOtherDocumentName", out Config.Bilet.Bilet_ClosedOtherDocumentName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The prolongation type, start-date types and closed-contract documents switch
                    // all default to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_ProlongationType", out Config.Bilet.Bilet_ProlongationType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_NewDogProlongationStartedDateType", out Config.Bilet.Bilet_NewDogProlongationStartedDateType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_NewDogProlongationStartedDateType_After", out Config.Bilet.Bilet_NewDogProlongationStartedDateType_After, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_ClosedDogovorDocuments", out Config.Bilet.Bilet_ClosedDogovorDocuments, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // Bilet_Use29Days is a single switch with default 0, read just before the
                    // day-percent settings.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_Use29Days", out Config.Bilet.Bilet_Use29Days, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The day-percent switch, its auto-calculation and the accuracy of 3 follow
                    // the same three-key pattern as in the DKP group.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_useDayPercent", out Config.Bilet.Bilet_UseDayPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_dayPercentAutoCalc", out Config.Bilet.Bilet_DayPercentAutoCalc, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_dayPercentAutoCalcAccuracy", out Config.Bilet.Bilet_DayPercentAutoCalcAccuracy, "3", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The preferential-period settings follow the DKP pattern.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_usePreferentialPeriod", out Config.Bilet.Bilet_UsePreferentialPeriod, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_preferentialPeriodDayPercent", out Config.Bilet.Bilet_PreferentialPeriodDayPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The alternative preferential day percent exists only in the Bilet and Bilet2
                    // groups. DKP and Zalog load no such key.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_preferentialPeriodDayAlterPercent", out Config.Bilet.Bilet_PreferentialPeriodDayAlterPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_autoCalcPercentInPreferentialPeriod", out Config.Bilet.Bilet_AutoCalcPercentInPreferentialPeriod, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The auto-calculation type and its OnlyClose form are read as a pair.
                    // OnlyClose is again a Bilet and Bilet2 key only.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_AutoCalcPercentInPreferentialPeriodType", out Config.Bilet.Bilet_AutoCalcPercentInPreferentialPeriodType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_AutoCalcPercentInPreferentialPeriodOnlyClose", out Config.Bilet.Bilet_AutoCalcPercentInPreferentialPeriodOnlyClose, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_DontCalcPercentInPreferentialPeriodOnWeeknd", out Config.Bilet.Bilet_DontCalcPercentInPreferentialPeriodOnWeeknd, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The minimum payment and its type default to 0, as in the DKP group.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_minDogovorPay", out Config.Bilet.Bilet_MinDogovorPay, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_minDogovorPayType", out Config.Bilet.Bilet_MinDogovorPayType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_useStrongZaymPeriod", out Config.Bilet.Bilet_UseStrongZaymPeriod, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    
                    // The first-day-without-percent switch and the two minus-one-day switches
                    // default to 0. The OnlyForOpen form is read after the general minus-one-day
                    // switch.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_FirstDayWithotPercent", out Config.Bilet.Bilet_FirstDayWithotPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_MinusOneDayToCalcPercent", out Config.Bilet.Bilet_MinusOneDayToCalcPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_MinusOneDayToCalcPercentOnlyForOpen", out Config.Bilet.Bilet_MinusOneDayToCalcPercentOnlyForOpen, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    
                    // Bilet_MaxPeriodOneYear, the prolongation pay and its type are independent
                    // keys, each defaulting to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_MaxPeriodOneYear", out Config.Bilet.Bilet_MaxPeriodOneYear, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_ProlongationPay", out Config.Bilet.Bilet_ProlongationPay, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_ProlongationPayType", out Config.Bilet.Bilet_ProlongationPayType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_AppendPayWithOverdueCloused", out Config.Bilet.Bilet_AppendPayWithOverdueCloused, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The Bilet preferential period begin day defaults to 1, matching the DKP and
                    // Zalog defaults.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_PreferentialPeriodBeginDayNumber", out Config.Bilet.Bilet_PreferentialPeriodBeginDayNumber, "1", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The default title matches the Title given to the "bilet2" pack above.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Title_DogType_Bilet2", out Config.Bilet2.Title, "Залоговый билет 2", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // An empty stored title is replaced with the built-in name. This way the
                    // "bilet2" pack never gets a blank title.
                    if (string.IsNullOrEmpty(Config.Bilet2.Title))
                    {
                        // Example: a stored Title_DogType_Bilet2 of an empty string becomes
                        // Залоговый билет 2 here, so the rename two lines below passes that text
                        // rather than an empty title.
                        Config.Bilet2.Title = "Залоговый билет 2";
                    }
                    // The rename looks the pack up by the alias given when the packs were built.
                    // Both places must use the same alias string.
                    DocumentsFactory.UpdateDocumentPackTitle("bilet2", Config.Bilet2.Title);
                    // The bilet2_pts title follows the same three steps as bilet2: read, replace
                    // an empty value with the built-in name, then rename.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Title_DogType_Bilet2Pts", out Config.Bilet2.TitlePts, "Залоговый билет 2 под ПТС", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (string.IsNullOrEmpty(Config.Bilet2.TitlePts))
                    {
                        // The fallback text matches the Title given to the bilet2_pts pack when
                        // the packs were built, so an empty setting restores that starting title.
                        Config.Bilet2.TitlePts = "Залоговый билет 2 под ПТС";
                    }
                    // The rename runs even when the read above failed, because the empty-value
                    // fallback has already made sure the title is not empty.
                    DocumentsFactory.UpdateDocumentPackTitle("bilet2_pts", Config.Bilet2.TitlePts);
                    // From here the Bilet2 group mirrors Bilet. Its keys end in 2 or start with
                    // Bilet2_, and its values go to Config.Bilet2.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("CustomPercentSumCalcType2", out Config.Bilet2.CustomPercentSumCalcType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("useBSOReestr2", out Config.Bilet2.UseBSOReestr, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("useZaimBSO2", out Config.Bilet2.UseZaimBSO, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("zaimBSOSeria2", out Config.Bilet2.ZaimBSOSeria, "АА", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // Bilet2_Use and the Bilet2 PTS switch are independent of the Bilet switches,
                    // so either ticket kind can be switched on alone.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_Use", out Config.Bilet2.Bilet_Use, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_BiletPts_Enable", out Config.Bilet2.Bilet_BiletPts_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_OneDayPlus", out Config.Bilet2.Bilet_OneDayPlus, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_GenerateCustomBiletNumber", out Config.Bilet2.Bilet_GenerateCustomBiletNumber, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // Custom number generation with a prefix exists only in the Bilet2 group.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_GenerateCustomBiletNumberWithPrefix", out Config.Bilet2.Bilet_GenerateCustomBiletNumberWithPrefix, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_UseOriginalDogovorForProlongation", out Config.Bilet2.Bilet_UseOriginalDogovorForProlongation, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_UseOriginalDogovorPrintOpenedDocuments", out Config.Bilet2.Bilet_UseOriginalDogovorPrintOpenedDocuments, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_UseCustomPercent", out Config.Bilet2.Bilet_UseCustomPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_LegalPeriodType", out Config.Bilet2.Bilet_LegalPeriodType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // These two keys carry Bilet_ names and are stored on fields of Config itself,
                    // not in Config.Bilet2, even though they are read in the middle of the Bilet2
                    // block.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_CalcCustomPercentWithRoundValue", out Bilet_CalcCustomPercentWithRoundValue, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet_DisableAttorneyContracts", out Bilet_DisableAttorneyContracts, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The Bilet2 default periods count is 4 and its accuracy, read a few lines
                    // below, is 5, matching Bilet.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_CustomPercentDefaultPeriodsCount", out Config.Bilet2.Bilet_CustomPercentDefaultPeriodsCount, "4", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_CustomPercentFormulaType", out Config.Bilet2.Bilet_CustomPercentFormulaType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_AfterLegalPeriodPercent", out Config.Bilet2.Bilet_AfterLegalPeriodPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_CustomPercentAccuracy", out Config.Bilet2.Bilet_CustomPercentAccuracy, "5", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_CreateCustomPKOForAdditionalServices", out Config.Bilet2.Bilet_CreateCustomPKOForAdditionalServices, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The Bilet2 document names, including the sixteen custom names and the Other
                    // forms, all default to empty.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_DocumentName", out Config.Bilet2.Bilet_DocumentName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_OpenedDocsName", out Config.Bilet2.Bilet_OpenedDocsName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_OpenedDocsName_Custom1", out Config.Bilet2.Bilet_OpenedDocsName_Custom1, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_OpenedDocsName_Custom2", out Config.Bilet2.Bilet_OpenedDocsName_Custom2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_OpenedDocsName_Custom3", out Config.Bilet2.Bilet_OpenedDocsName_Custom3, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_OpenedDocsName_Custom4", out Config.Bilet2.Bilet_OpenedDocsName_Custom4, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_OpenedDocsName_Custom5", out Config.Bilet2.Bilet_OpenedDocsName_Custom5, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_OpenedDocsName_Custom6", out Config.Bilet2.Bilet_OpenedDocsName_Custom6, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_OpenedDocsName_Custom7", out Config.Bilet2.Bilet_OpenedDocsName_Custom7, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_OpenedDocsName_Custom8", out Config.Bilet2.Bilet_OpenedDocsName_Custom8, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_ClosedDocsName_Custom1", out Config.Bilet2.Bilet_ClosedDocsName_Custom1, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_ClosedDocsName_Custom2", out Config.Bilet2.Bilet_ClosedDocsName_Custom2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_ClosedDocsName_Custom3", out Config.Bilet2.Bilet_ClosedDocsName_Custom3, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_ClosedDocsName_Custom4", out Config.Bilet2.Bilet_ClosedDocsName_Custom4, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_ClosedDocsName_Custom5", out Config.Bilet2.Bilet_ClosedDocsName_Custom5, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_ClosedDocsName_Custom6", out Config.Bilet2.Bilet_ClosedDocsName_Custom6, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_ClosedDocsName_Custom7", out Config.Bilet2.Bilet_ClosedDocsName_Custom7, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_ClosedDocsName_Custom8", out Config.Bilet2.Bilet_ClosedDocsName_Custom8, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_ProlongationDocumentName", out Config.Bilet2.Bilet_ProlongationDocumentName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_ProlongationOtherDocumentName", out Config.Bilet2.Bilet_ProlongationOtherDocumentName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_ClosedDocumentName", out Config.Bilet2.Bilet_ClosedDocumentName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_ClosedOtherDocumentName", out Config.Bilet2.Bilet_ClosedOtherDocumentName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The Bilet2 prolongation and closed-contract settings default to 0, matching
                    // their Bilet counterparts.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_ProlongationType", out Config.Bilet2.Bilet_ProlongationType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_NewDogProlongationStartedDateType", out Config.Bilet2.Bilet_NewDogProlongationStartedDateType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_NewDogProlongationStartedDateType_After", out Config.Bilet2.Bilet_NewDogProlongationStartedDateType_After, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_ClosedDogovorDocuments", out Config.Bilet2.Bilet_ClosedDogovorDocuments, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // Bilet2_Use29Days and the Bilet2 day-percent keys mirror Bilet, with the
                    // accuracy again defaulting to 3.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_Use29Days", out Config.Bilet2.Bilet_Use29Days, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_useDayPercent", out Config.Bilet2.Bilet_UseDayPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_dayPercentAutoCalc", out Config.Bilet2.Bilet_DayPercentAutoCalc, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_dayPercentAutoCalcAccuracy", out Config.Bilet2.Bilet_DayPercentAutoCalcAccuracy, "3", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The Bilet2 preferential-period keys include the alternative percent and the
                    // OnlyClose form, as in Bilet.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_usePreferentialPeriod", out Config.Bilet2.Bilet_UsePreferentialPeriod, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_preferentialPeriodDayPercent", out Config.Bilet2.Bilet_PreferentialPeriodDayPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_preferentialPeriodDayAlterPercent", out Config.Bilet2.Bilet_PreferentialPeriodDayAlterPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_autoCalcPercentInPreferentialPeriod", out Config.Bilet2.Bilet_AutoCalcPercentInPreferentialPeriod, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_AutoCalcPercentInPreferentialPeriodType", out Config.Bilet2.Bilet_AutoCalcPercentInPreferentialPeriodType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_AutoCalcPercentInPreferentialPeriodOnlyClose", out Config.Bilet2.Bilet_AutoCalcPercentInPreferentialPeriodOnlyClose, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_DontCalcPercentInPreferentialPeriodOnWeeknd", out Config.Bilet2.Bilet_DontCalcPercentInPreferentialPeriodOnWeeknd, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The Bilet2 minimum payment and its type default to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_minDogovorPay", out Config.Bilet2.Bilet_MinDogovorPay, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_minDogovorPayType", out Config.Bilet2.Bilet_MinDogovorPayType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_useStrongZaymPeriod", out Config.Bilet2.Bilet_UseStrongZaymPeriod, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    
                    // The Bilet2 first-day and minus-one-day switches mirror Bilet and default to
                    // 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_FirstDayWithotPercent", out Config.Bilet2.Bilet_FirstDayWithotPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_MinusOneDayToCalcPercent", out Config.Bilet2.Bilet_MinusOneDayToCalcPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_MinusOneDayToCalcPercentOnlyForOpen", out Config.Bilet2.Bilet_MinusOneDayToCalcPercentOnlyForOpen, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    
                    // The Bilet2 one-year period limit and prolongation pay keys default to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_MaxPeriodOneYear", out Config.Bilet2.Bilet_MaxPeriodOneYear, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_ProlongationPay", out Config.Bilet2.Bilet_ProlongationPay, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_ProlongationPayType", out Config.Bilet2.Bilet_ProlongationPayType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_AppendPayWithOverdueCloused", out Config.Bilet2.Bilet_AppendPayWithOverdueCloused, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The Bilet2 preferential period begin day defaults to 1, the last Bilet2
                    // value read.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Bilet2_PreferentialPeriodBeginDayNumber", out Config.Bilet2.Bilet_PreferentialPeriodBeginDayNumber, "1", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // Config_NotInitPercents is stored here and checked only near the end, just
                    // before PercentConfig.Init. Only the exact string "1" skips the percent
                    // setup.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Config_NotInitPercents", out Config_NotInitPercents, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // IsInstallmentConfigValue is read with default 0 into a field on Config.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("IsInstallmentConfigValue", out IsInstallmentConfigValue, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }



                    // The LK switch, the hide-pay-button switch and the QR payment description are
                    // read as three independent keys.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("LK_Enable", out Config.LK.LK_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    //Скрыть кнопку для пополнения счета лк. Недоступны связанные операции
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Lk_HideBtnPay", out Config.LK.Lk_HideBtnPay, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The QR code payment description defaults to empty.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("LK_QrCodePaymentDescription", out Config.LK.LK_QrCodePaymentDescription, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }


                    // The Zalog group starts here. The PTS loan switch and the legal period of 30
                    // days follow the Zalog_Use switch.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_Use", out Config.Zalog.Zalog_Use, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_ZaymPts_Enable", out Config.Zalog.Zalog_ZaymPts_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // Zalog_LegalPeriodCountDays defaults to 30, the same default as the DKP legal
                    // period.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_LegalPeriodCountDays", out Config.Zalog.Zalog_LegalPeriodCountDays, "30", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // As with the DKP titles, the zalog pack is renamed only when
                    // Zalog_Title_Zalog reads without error, and the value read is passed on as it
                    // stands.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_Title_Zalog", out Config.Zalog.Zalog_Title_Zalog, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    else
                    {
                        DocumentsFactory.UpdateDocumentPackTitle("zalog", Config.Zalog.Zalog_Title_Zalog);
                    }
                    // The zalog_pts pack is renamed under the same condition, using the alias
                    // given to it when the packs were built.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_Title_Zalog_Pts", out Config.Zalog.Zalog_Title_Zalog_Pts, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    else
                    {
                        DocumentsFactory.UpdateDocumentPackTitle("zalog_pts", Config.Zalog.Zalog_Title_Zalog_Pts);
                    }
                    
                    // The PDP required and disabled switches come in plain and Pts forms. All four
                    // default to 0, and nothing here stops a form from being both required and
                    // disabled.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PDP_required_Zalog", out Config.Zalog.PDP_required_Zalog, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PDP_disabled_Zalog", out Config.Zalog.PDP_disabled_Zalog, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PDP_required_Zalog_Pts", out Config.Zalog.PDP_required_Zalog_Pts, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PDP_disabled_Zalog_Pts", out Config.Zalog.PDP_disabled_Zalog_Pts, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The Zalog document names, including the sixteen custom names, default to
                    // empty. Zalog loads no Other forms.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_DocumentName", out Config.Zalog.Zalog_DocumentName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_OpenedDocsName", out Config.Zalog.Zalog_OpenedDocsName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_OpenedDocsName_Custom1", out Config.Zalog.Zalog_OpenedDocsName_Custom1, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_OpenedDocsName_Custom2", out Config.Zalog.Zalog_OpenedDocsName_Custom2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_OpenedDocsName_Custom3", out Config.Zalog.Zalog_OpenedDocsName_Custom3, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_OpenedDocsName_Custom4", out Config.Zalog.Zalog_OpenedDocsName_Custom4, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_OpenedDocsName_Custom5", out Config.Zalog.Zalog_OpenedDocsName_Custom5, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_OpenedDocsName_Custom6", out Config.Zalog.Zalog_OpenedDocsName_Custom6, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_OpenedDocsName_Custom7", out Config.Zalog.Zalog_OpenedDocsName_Custom7, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_OpenedDocsName_Custom8", out Config.Zalog.Zalog_OpenedDocsName_Custom8, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_ClosedDocsName_Custom1", out Config.Zalog.Zalog_ClosedDocsName_Custom1, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_ClosedDocsName_Custom2", out Config.Zalog.Zalog_ClosedDocsName_Custom2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_ClosedDocsName_Custom3", out Config.Zalog.Zalog_ClosedDocsName_Custom3, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_ClosedDocsName_Custom4", out Config.Zalog.Zalog_ClosedDocsName_Custom4, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_ClosedDocsName_Custom5", out Config.Zalog.Zalog_ClosedDocsName_Custom5, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_ClosedDocsName_Custom6", out Config.Zalog.Zalog_ClosedDocsName_Custom6, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_ClosedDocsName_Custom7", out Config.Zalog.Zalog_ClosedDocsName_Custom7, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_ClosedDocsName_Custom8", out Config.Zalog.Zalog_ClosedDocsName_Custom8, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_ProlongationDocumentName", out Config.Zalog.Zalog_ProlongationDocumentName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_ClosedDocumentName", out Config.Zalog.Zalog_ClosedDocumentName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // Zalog_UseMicroZaimScheme is a single switch with default 0, read after the
                    // document names.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_UseMicroZaimScheme", out Config.Zalog.Zalog_UseMicroZaimScheme, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The Zalog prolongation type, start-date types and closed-contract documents
                    // switch default to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_ProlongationType", out Config.Zalog.Zalog_ProlongationType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_NewDogProlongationStartedDateType", out Config.Zalog.Zalog_NewDogProlongationStartedDateType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_NewDogProlongationStartedDateType_After", out Config.Zalog.Zalog_NewDogProlongationStartedDateType_After, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_ClosedDogovorDocuments", out Config.Zalog.Zalog_ClosedDogovorDocuments, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The Zalog day-percent keys follow the DKP pattern, with accuracy defaulting
                    // to 3.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_useDayPercent", out Config.Zalog.Zalog_UseDayPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_dayPercentAutoCalc", out Config.Zalog.Zalog_DayPercentAutoCalc, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_dayPercentAutoCalcAccuracy", out Config.Zalog.Zalog_DayPercentAutoCalcAccuracy, "3", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The Zalog preferential-period keys match the DKP set. There is no
                    // alternative percent and no OnlyClose form.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_usePreferentialPeriod", out Config.Zalog.Zalog_UsePreferentialPeriod, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_preferentialPeriodDayPercent", out Config.Zalog.Zalog_PreferentialPeriodDayPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_autoCalcPercentInPreferentialPeriod", out Config.Zalog.Zalog_AutoCalcPercentInPreferentialPeriod, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_AutoCalcPercentInPreferentialPeriodType", out Config.Zalog.Zalog_AutoCalcPercentInPreferentialPeriodType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_DontCalcPercentInPreferentialPeriodOnWeeknd", out Config.Zalog.Zalog_DontCalcPercentInPreferentialPeriodOnWeeknd, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The Zalog minimum payment and its type default to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_minDogovorPay", out Config.Zalog.Zalog_MinDogovorPay, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_minDogovorPayType", out Config.Zalog.Zalog_MinDogovorPayType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_useStrongZaymPeriod", out Config.Zalog.Zalog_UseStrongZaymPeriod, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    
                    // Zalog_OneDayPlus, the prolongation pay and its type are independent keys,
                    // each defaulting to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_OneDayPlus", out Config.Zalog.Zalog_OneDayPlus, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_ProlongationPay", out Config.Zalog.Zalog_ProlongationPay, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_ProlongationPayType", out Config.Zalog.Zalog_ProlongationPayType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The overdue pay switches and the fixed pay type mirror the DKP keys of the
                    // same names.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_AppendPayWithOverdueCloused", out Config.Zalog.Zalog_AppendPayWithOverdueCloused, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_AppendFixedPayAtOverdueOperation", out Config.Zalog.Zalog_AppendFixedPayAtOverdueOperation, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_AppendFixedPayAtOverdueOperationType", out Config.Zalog.Zalog_AppendFixedPayAtOverdueOperationType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The Zalog preferential period begin day defaults to 1.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("Zalog_PreferentialPeriodBeginDayNumber", out Config.Zalog.Zalog_PreferentialPeriodBeginDayNumber, "1", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    

                    // The salon settings are stored on fields of Config itself rather than in a
                    // nested group. Their keys start with a lower-case letter while the fields are
                    // PascalCase.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("moveToSalonType", out MoveToSalonType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("moveSalonMoneySummType", out MoveSalonMoneySummType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // autoMoveToSalon is stored in a field named AutomaticMoveToSalon, so the key
                    // and the field name differ in more than letter case.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("autoMoveToSalon", out AutomaticMoveToSalon, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The profit type, profit sum type and profit sum value for sold collateral
                    // are read as three keys, all defaulting to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("salonSaledZalogProfitType", out SalonSaledZalogProfitType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("salonSaledZalogProfitSummType", out SalonSaledZalogProfitSummType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("salonSaledZalogProfitSummValue", out SalonSaledZalogProfitSummValue, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("salonUseZaimTorgi", out SalonUseZaimTorgi, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("SalonUseFactCompany", out SalonUseFactCompany, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("salonInSummPlusPays", out SalonInSummPlusPays, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The date string for adding pays to the salon sum defaults to empty. This
                    // method stores the text as read and does not parse it.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("SalonInSummPlusPaysDateString", out SalonInSummPlusPaysDateString, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("SalonUseContractSumInPKO", out SalonUseContractSumInPKO, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    
                    // The fixed move value, the plus-pays switch and the manual move day count
                    // default to 0. The automatic day count is parsed separately at the end of the
                    // settings.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("moveSalonMoneyFixValue", out MoveSalonMoneyFixValue, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("moveSalonPlusMoneyPays", out MoveSalonPlusMoneyPays, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("moveToSalonManualAfterDays", out MoveToSalonManualAfterDays, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The plain leasing settings are stored on Config itself. All default to 0
                    // except the appended sum value, which defaults to empty.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("EnablePlainLeasing", out EnablePlainLeasing, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("HidePlainLeasingAdditionalFields", out HidePlainLeasingAdditionalFields, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PlainLeasingCreatePaymentsWithBaseSum", out PlainLeasingCreatePaymentsWithBaseSum, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PlainLeasingCalcGraphFromYearPercent", out PlainLeasingCalcGraphFromYearPercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PlainLeasingSetRentCompanyDinamicalyForPaymentGraph", out PlainLeasingSetRentCompanyDinamicalyForPaymentGraph, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PlainLeasingAppenSumInGraph", out PlainLeasingAppenSumInGraph, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // PlainLeasingAppenSumInGraphValue is loaded with an empty default even when
                    // PlainLeasingAppenSumInGraph is 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PlainLeasingAppenSumInGraphValue", out PlainLeasingAppenSumInGraphValue, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // Each document id in every registered pack gets its own "docTypeCurrent_" +
                    // id setting. The value read back is discarded, so this loop only makes sure
                    // the keys are initialised. It must run after DocumentsFactory.Packs is
                    // assigned, or the new pack ids would be missed. An id that appears in two
                    // packs is requested twice.
                    string current;
                    // The loop walks DocumentsFactory.Packs, not the local list, so it sees the
                    // packs published earlier in this method, in the order they were added.
                    foreach (var pack in DocumentsFactory.Packs)
                    {
                        // Ids are visited in their stored order inside each pack. A pack with an
                        // empty list adds no keys.
                        foreach (var id in pack.DocumentsIds)
                        {
                            // The key is built by concatenation. For id 10000 it is
                            // docTypeCurrent_10000, and for id 9 it is docTypeCurrent_9.
                            if (!DRADELIN.Base.Config.InitConfigurationValue("docTypeCurrent_" + id, out current, "", out errors))
                            {
                                // Every failed id adds its own message. Ten failing ids add ten
                                // lines to exception.
                                exception += errors + "\r\n";
                            }
                        }
                    }

                    // pSKCalcType is stored in YearPercentCalcType. That field is then passed as
                    // the default for the next read, so this read must stay first.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("pSKCalcType", out YearPercentCalcType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The default for pSKCalcType_2 is the value just read for pSKCalcType. Keep
                    // this line after it. For example, if pSKCalcType holds "1" and pSKCalcType_2
                    // is unset, PSKCalcType becomes "1".
                    if (!DRADELIN.Base.Config.InitConfigurationValue("pSKCalcType_2", out PSKCalcType, YearPercentCalcType, out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The highlight day count and the reports version generator both default to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("hiliteDogovorDays", out HiliteDogovorDays, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("reportsVersionGenerator", out ReportsVersionGenerator, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The cross-documents switch defaults to 0. The additional services title
                    // after it has a non-empty Russian default.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("enableKrossDocuments", out EnableKrossDocuments, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("additionalServicesTitle", out AdditionalServicesTitle, "Оплата дополнительных услуг по договору", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The cashier user type for cash documents defaults to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("KassaDocs_KassirUserType", out KassaDocs_KassirUserType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The LK contractor auth priority switch defaults to 0. The agreement text
                    // after it defaults to empty.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("IsPriorityAuthLkContractor", out IsPriorityAuthLkContractor, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("AgreementText", out AgreementText, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The LK print button switch and the print link are read as a pair. The link
                    // defaults to empty, even when the button is enabled.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("LK_PrintContractShowButton", out LK_PrintContractShowButton, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("LK_PrintContractLink", out LK_PrintContractLink, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The upper-case switch for state numbers defaults to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("gosNumberUpperCase", out GosNumberUpperCase, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    

                    // The overdue colour scheme switch and the print-sums-first-upper switch both
                    // default to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DisableOverdueContractsColorScheme", out DisableOverdueContractsColorScheme, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("PrintSumsFirstUpper", out PrintSumsFirstUpper, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The required-photos and load-photos-at-create switches are independent, both
                    // defaulting to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("photosRequaredField", out PhotosRequaredField, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("photosLoadBeginCreate", out PhotosLoadBeginCreate, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The parking, PTS loan and no-power-of-attorney switches each default to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("useZaimParking", out UseZaimParking, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("zaymPts_Enable", out ZaymPts_Enable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("dontUseDoverennost", out DontUseDoverennost, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The presale names come as a base name and forms _1 and _2, all defaulting to
                    // empty.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PresaleDocumentName", out PresaleDocumentName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PresaleDocumentName_1", out PresaleDocumentName_1, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("PresaleDocumentName_2", out PresaleDocumentName_2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The realisation names come as a base name and forms _1 to _3, all defaulting
                    // to empty.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("RealisationDocumentName", out RealisationDocumentName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("RealisationDocumentName_1", out RealisationDocumentName_1, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("RealisationDocumentName_2", out RealisationDocumentName_2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("RealisationDocumentName_3", out RealisationDocumentName_3, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // Unlike the presale and realisation base names, the komissia realisation base
                    // name has a non-empty default. Its numbered forms default to empty.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("KomissiaRealisationDocumentName", out KomissiaRealisationDocumentName, "Реализация комиссии", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("KomissiaRealisationDocumentName_1", out KomissiaRealisationDocumentName_1, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("KomissiaRealisationDocumentName_2", out KomissiaRealisationDocumentName_2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("KomissiaRealisationDocumentName_3", out KomissiaRealisationDocumentName_3, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The komissia contract base name has a non-empty default. Its forms _2 to _4
                    // default to empty, and there is no _1 form.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("komissiaDocumentName", out KomissiaDocumentName, "Договор комиссии", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("komissiaDocumentName_2", out KomissiaDocumentName_2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("komissiaDocumentName_3", out KomissiaDocumentName_3, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("komissiaDocumentName_4", out KomissiaDocumentName_4, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The markdown, return and settlement act names each have their own non-empty
                    // Russian default.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("komissiaLowCostActDocumentName", out KomissiaLowCostActDocumentName, "Акт уценки", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("komissiaActVozvrataDocumentName", out KomissiaActVozvrataDocumentName, "Акт возврата", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("komissiaActFinishDocumentName", out KomissiaActFinishDocumentName, "Акт взаиморасчетов", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The loan document name defaults to non-empty text, while the loan
                    // opened-documents name after it defaults to empty.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("zaimDocumentName", out ZaimDocumentName, "Договор купли-продажи", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("zaimOpenedDocsName", out ZaimOpenedDocsName, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The prolongation document name and the return act name have non-empty
                    // defaults. The return act default is the same text as the komissia return act
                    // default above.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("prolongationDocumentName", out ProlongationDocumentName, "Дополнительное соглашение", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("actVozvrataDocumentName", out ActVozvrataDocumentName, "Акт возврата", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The KO2 basis texts come as a pair with empty defaults.
                    // FactPaymentsSumInKassaDocs is also stored in Config.KO2 and defaults to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("kO2ZaimOsn", out Config.KO2.KO2ZaimOsn, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("kO2ZaimOsn2", out Config.KO2.KO2ZaimOsn2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("FactPaymentsSumInKassaDocs", out Config.KO2.FactPaymentsSumInKassaDocs, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The KO1 basis texts come in pairs, a plain form and a 2 form, for
                    // prolongation, add services, sale and close, all defaulting to empty.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("kO1ZaimProlongationOsn", out Config.KO1.KO1ZaimProlongationOsn, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("kO1ZaimProlongationOsn2", out Config.KO1.KO1ZaimProlongationOsn2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("KO1AddServicesOsn", out Config.KO1.KO1AddServicesOsn, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("KO1AddServicesOsn2", out Config.KO1.KO1AddServicesOsn2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("KO1SaleOsn", out Config.KO1.KO1SaleOsn, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("KO1SaleOsn2", out Config.KO1.KO1SaleOsn2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The close basis pair is read last in the KO1 group, after the sale pair.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("kO1ZaimCloseOsn", out Config.KO1.KO1ZaimCloseOsn, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("kO1ZaimCloseOsn2", out Config.KO1.KO1ZaimCloseOsn2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The forms are separated by "|" and are used as alternative wordings of the
                    // title.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("banTitle", out Config.InterafaceSettings.BanTitle, "штраф|штрафа|штрафов|штрафы", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The interface settings go to Config.InterafaceSettings. The three view
                    // switches and the default order type all default to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("viewDogInKassaAndCurrentState", out Config.InterafaceSettings.ViewDogInKassaAndCurrentState, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("viewKassaOperationsForKassirOnly", out Config.InterafaceSettings.ViewKassaOperationsForKassirOnly, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("viewKassaImprestForKassirOnly", out Config.InterafaceSettings.ViewKassaImprestForKassirOnly, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("dogsDefaultOrderType", out Config.InterafaceSettings.DogsDefaultOrderType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // EnableCustomDayColors is read before the six colour groups. The groups are
                    // loaded whether or not the switch is on.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("EnableCustomDayColors", out Config.InterafaceSettings.EnableCustomDayColors, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // Each of the six day-colour groups has From, To, Color and AdditionalSettings
                    // keys, all defaulting to empty. Nothing here checks that From is below To.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColFrom1", out Config.InterafaceSettings.DayColFrom1, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColTo1", out Config.InterafaceSettings.DayColTo1, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColor1", out Config.InterafaceSettings.DayColor1, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColAdditionalSettings1", out Config.InterafaceSettings.DayColAdditionalSettings1, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // Group 2 repeats the four keys of group 1 with the digit 2.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColFrom2", out Config.InterafaceSettings.DayColFrom2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColTo2", out Config.InterafaceSettings.DayColTo2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColor2", out Config.InterafaceSettings.DayColor2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColAdditionalSettings2", out Config.InterafaceSettings.DayColAdditionalSettings2, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // Group 3 repeats the same four keys.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColFrom3", out Config.InterafaceSettings.DayColFrom3, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColTo3", out Config.InterafaceSettings.DayColTo3, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColor3", out Config.InterafaceSettings.DayColor3, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColAdditionalSettings3", out Config.InterafaceSettings.DayColAdditionalSettings3, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // Group 4 repeats the same four keys.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColFrom4", out Config.InterafaceSettings.DayColFrom4, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColTo4", out Config.InterafaceSettings.DayColTo4, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColor4", out Config.InterafaceSettings.DayColor4, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColAdditionalSettings4", out Config.InterafaceSettings.DayColAdditionalSettings4, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // Group 5 repeats the same four keys.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColFrom5", out Config.InterafaceSettings.DayColFrom5, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColTo5", out Config.InterafaceSettings.DayColTo5, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColor5", out Config.InterafaceSettings.DayColor5, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColAdditionalSettings5", out Config.InterafaceSettings.DayColAdditionalSettings5, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // Group 6 is the last. Its AdditionalSettings value is the final value loaded
                    // before the colour reset.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColFrom6", out Config.InterafaceSettings.DayColFrom6, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColTo6", out Config.InterafaceSettings.DayColTo6, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColor6", out Config.InterafaceSettings.DayColor6, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DayColAdditionalSettings6", out Config.InterafaceSettings.DayColAdditionalSettings6, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The colour scheme is reset after all six DayCol groups are loaded, so it
                    // sees the new From, To, Color and extra values together.
                    Config.InterafaceSettings.ResetColorsSetting();
                    // The salon tab name has a non-empty default, so an unset key still gives the
                    // tab a title.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("salonTabName", out Config.InterafaceSettings.SalonTabName, "Автосалон", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The marketing reports module switch defaults to 0 and goes to
                    // Config.Modules, the same group that later receives CircleCheckConfig.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("modules_MarketingReports_Enabled", out Config.Modules.Modules_MarketingReports_Enabled, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The profit view switch defaults to 0, while the excluded flags list after it
                    // defaults to empty.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("reportsViewProfit", out ReportsViewProfit, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("ReportsExcludedFlags", out ReportsExcludedFlags, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The unused period switch, the daily pay accuracy and the daily pay
                    // calculation type all default to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("enableUnusedPeriod", out EnableUnusedPeriod, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("daylyPayAccurate", out DaylyPayAccurate, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("DaylyPayCalcType", out DaylyPayCalcType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The five contract-blocking switches for observers, checks and collateral are
                    // independent, each defaulting to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("BlockCreateContractsWithotObservers", out BlockCreateContractsWithotObservers, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("BlockCloseContractsWithObservers", out BlockCloseContractsWithObservers, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("BlockSaleContractsWithObservers", out BlockSaleContractsWithObservers, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("BlockCreateContractsWithoutChecks", out BlockCreateContractsWithoutChecks, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("BlockCreateContractsWithoutCollateral", out BlockCreateContractsWithoutCollateral, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The percent forecast switch for overdue contracts and its day count are read
                    // as a pair, both defaulting to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("CalcPercentPrognozForOverdueBeforDays", out CalcPercentPrognozForOverdueBeforDays, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("CalcPercentPrognozForOverdueBeforDaysCount", out CalcPercentPrognozForOverdueBeforDaysCount, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }



                    // The closed-contract check reads its keyword list with an empty default. The
                    // day counts after it default to 30 for closed and 10 for rejected contracts.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("CheckClosedContractsExcludedKeywords", out CheckClosedContractsExcludedKeywords, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("CheckClosedContractsCountDays", out CheckClosedContractsCountDays, "30", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("CheckRejectedContractsCountDays", out CheckRejectedContractsCountDays, "10", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The only-closed and ignore-closed-date switches default to 0 and are read
                    // independently.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("CheckClosedContractsOnlyClosed", out CheckClosedContractsOnlyClosed, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("CheckClosedContractsIgnoreClosedDate", out CheckClosedContractsIgnoreClosedDate, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The circle check arbitration and sold-contracts switches default to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("CircleCheck_CheckArbitr", out CircleCheck_CheckArbitr, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("CircleCheck_CheckSoldContracts", out CircleCheck_CheckSoldContracts, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }


                    // The closed-contract check enable switch is read after its own parameters.
                    // Because each read is independent, this order has no effect on the values
                    // stored.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("CheckClosedContractsEnable", out CheckClosedContractsEnable, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    

                    // Of the three check switches here, NeedCheckFed is the only one with a
                    // default of 1. NeedCheckReestr and the opened-contracts check default to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("NeedCheckReestr", out NeedCheckReestr, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("NeedCheckFed", out NeedCheckFed, "1", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("CheckClosedContractsNeedCheckOpened", out CheckClosedContractsNeedCheckOpened, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }



                    // The Telegram switch defaults to 0. The bot name, key and chat id that follow
                    // are loaded whatever its value.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("SendInfoCircleCheckToTelegram", out SendInfoCircleCheckToTelegram, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The Telegram bot name, key and chat id all default to "0", not to an empty
                    // string.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("SendInfoCircleCheckToTelegram_BotName", out SendInfoCircleCheckToTelegram_BotName, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("SendInfoCircleCheckToTelegram_BotKey", out SendInfoCircleCheckToTelegram_BotKey, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("SendInfoCircleCheckToTelegram_ChatId", out SendInfoCircleCheckToTelegram_ChatId, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }


                    // Automatic removal from the archive and its day count are split by the
                    // discount rate switch. All three default to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("AutomaticRemoveFromArchive", out AutomaticRemoveFromArchive, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("CalculateDiscountRate", out CalculateDiscountRate, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("AutomaticRemoveFromArchiveDaysCount", out AutomaticRemoveFromArchiveDaysCount, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The summary payment graph saving switch defaults to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("EnableSaveSummaryPaymentGraph", out EnableSaveSummaryPaymentGraph, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The move-to-rejected switch, its day count and its VIN-only form are read as
                    // three keys, each defaulting to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("AutomaticMoveToRejectedFromArchive", out AutomaticMoveToRejectedFromArchive, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("AutomaticMoveToRejectedFromArchiveDaysCount", out AutomaticMoveToRejectedFromArchiveDaysCount, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("AutomaticMoveToRejectedOnlyWithVINFromArchive", out AutomaticMoveToRejectedOnlyWithVINFromArchive, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // Hiding expired contracts, its day count and hiding paid contracts each
                    // default to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("HideExpiredContracts", out HideExpiredContracts, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("CountDaysHideExpiredContracts", out CountDaysHideExpiredContracts, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("HideIsPaymentContracts", out HideIsPaymentContracts, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The assessed cost auto-calculation switch and its type default to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("AutoCalcAssessedCost", out AutoCalcAssessedCost, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("AutoCalcAssessedCost_Type", out AutoCalcAssessedCost_Type, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The all-companies switch defaults to 0. The two investor switches after it
                    // go to Config.Modules.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("EnableAllCompanyesForContracts", out EnableAllCompanyesForContracts, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("modules_Investors_ViewDogovorInvestFinance", out Config.Modules.Modules_Investors_ViewDogovorInvestFinance, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("Modules_Investors_DontCalcNegativePercent", out Config.Modules.Modules_Investors_DontCalcNegativePercent, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The komissia parking day count and the default komissia day count both
                    // default to 30. The profit type between them defaults to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("komissiaParkingAfterDaysCount", out KomissiaParkingAfterDaysCount, "30", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("komissiaProfitType", out KomissiaProfitType, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("komissiaDefaultDaysCount", out KomissiaDefaultDaysCount, "30", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The loan pawn ticket switch defaults to 0. The buy-out document name after
                    // it has a non-empty default.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("useZaimZalogBilet", out UseZaimZalogBilet, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("vikupDocumentName", out VikupDocumentName, "Выкуп АТС", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The security settings go to Config.Security. The back-calculation day count
                    // is the only one with a non-zero default, 3.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("blockChangeDogovor", out Config.Security.BlockChangeDogovor, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("disableDogParams", out Config.Security.DisableDogParams, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    if (!DRADELIN.Base.Config.InitConfigurationValue("ForbidBackCalcOperation", out Config.Security.ForbidBackCalcOperation, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // ForbidBackCalcOperationCountDays defaults to 3 and is read right after its
                    // switch, which defaults to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("ForbidBackCalcOperationCountDays", out Config.Security.ForbidBackCalcOperationCountDays, "3", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    // The opened-date lock switch and the set-current-opened-date switch default
                    // to 0 and are read independently.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("disableDogOpenedDate", out Config.Security.DisableDogOpenedDate, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    if (!DRADELIN.Base.Config.InitConfigurationValue("setCurrentDogOpenedDate", out Config.Security.SetCurrentDogOpenedDate, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The roles allowed to set the opened date default to empty. This method
                    // stores the text as read.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("enabledRolesSetDogOpenedDate", out Config.Security.EnabledRolesSetDogOpenedDateValue, "", out errors))
                    {
                        exception += errors + "\r\n";
                    }

                    // The day count is stored as text and parsed here. An empty value leaves
                    // MoveToSalonCountDays unchanged. A non-numeric value sets it to 0 through
                    // TryParse and adds a conversion message, which makes Init return false.
                    string csmoveToSalonCountDaysValue = "";
                    // Example: a stored value of 15 sets MoveToSalonCountDays to 15, and the
                    // default 0 sets it to 0.
                    if (!DRADELIN.Base.Config.InitConfigurationValue("moveToSalonCountDays", out csmoveToSalonCountDaysValue, "0", out errors))
                    {
                        exception += errors + "\r\n";
                    }
                    else if (!string.IsNullOrEmpty(csmoveToSalonCountDaysValue) && !int.TryParse(csmoveToSalonCountDaysValue, out MoveToSalonCountDays))
                    {
                        // This message is built here rather than taken from errors, because the
                        // read itself succeeded and only the parse failed.
                        exception += "moveToSalonCountDays convert exception" + "\r\n";
                    }
                    #endregion

                  
                    // Values is taken from the cache as it stands at this point. The Count
                    // compares codes with ==, which is an ordinal, case-sensitive match, so a
                    // cached code in a different letter case does not count as the same service.
                    var addServices = DRADELIN.Base.AddServices.Config.AddServicesCache.Values;
                    // The system service is added only when no cached service already has this
                    // code, so repeated start-ups do not create duplicates.
                    if (addServices.Count((x) => x.Code == "settings_RegisterReestrZalogov") == 0)
                    {
                        // AddSystemService gets the display name, the code checked just above and
                        // further fixed arguments. From here on every message is joined with
                        // Environment.NewLine instead of the literal CR LF used above.
                        if (!Config.AddServices.AddSystemService("Регистрация в реестре залогов", "settings_RegisterReestrZalogov", true, 2000, AddCalculationEventTypes.None, false, "", out errors))
                        {
                            exception += errors + Environment.NewLine;
                        }
                    }
                    // The logged time covers the period from dtNow up to this point: the module
                    // inits, the packs, the lists, the hooks and the stored settings. The percent,
                    // BSO and module-manager steps below are not included.
                    var dtAfterInit = DateTime.Now;
                    
                    // TotalSeconds is a double and is turned into text with the current culture's
                    // number format. The line therefore reads, for example, initConfig: 1.234 or
                    // initConfig: 1,234, followed by a new line.
                    timeLog += "initConfig: " + (dtAfterInit - dtNow).TotalSeconds + Environment.NewLine;
                    // Percent setup is skipped only when Config_NotInitPercents is exactly "1".
                    // That value is loaded earlier in this method, so this check must stay after
                    // that read.
                    if (Config_NotInitPercents != "1" &&!PercentConfig.Init())
                    {
                        // PercentConfig.Init is not called at all when Config_NotInitPercents is
                        // "1", because && stops at the first test. Any other value, such as "0",
                        // an empty string or "true", runs it.
                        exception += "percent config fail" + Environment.NewLine;
                    }

                    //инициализация БСО
                    if (!DRADELIN.Common.BSO.Init())
                    {
                        // A BSO init failure adds a message but does not stop the remaining setup.
                        exception += "bso init fail" + Environment.NewLine;
                    }

                    // спец. справочники в задачах
                    DictionariesConfig.AddSpecificTaskDictionaries(new Dictionary<BaseObjectTypes, Tuple<string, string>>()
                    {
                        {BaseObjectTypes.Collateral, new Tuple<string, string>( "Задачи по предметам залога", "user_dicts_tasks_on_the_collateral")}
                    });
                    
                    // A column change failure is recorded, and the remaining setup still runs.
                    if (!FixColumn_PreviousRefuseState())
                    {
                        // This message is in Russian, while the percent and BSO messages above are
                        // in English, so exception can mix both languages.
                        exception += "не удалось модифицировать столбец PreviousRefuseState" + Environment.NewLine;
                    } 
                    // The contract history types are set before the module manager is created and
                    // started below.
                    DRADELIN.Base.Dogovors.Config.HistoryItemType = typeof(DRADELIN.Common.Contracts.ContractsHistory.HistoryItem);
                    // HistoryItemType and HistoryItemsFactoryType are stored as Type objects
                    // naming Common project classes, the same way ContractSimpleInfoType was set
                    // after the packs.
                    DRADELIN.Base.Dogovors.Config.HistoryItemsFactoryType = typeof(DRADELIN.Common.Contracts.ContractsHistory.HistoryItemsFactory);
                    // Any manager held in BaseDtoModuleManager.Instance before this line is
                    // replaced by a new XLDtoModuleManager.
                    BaseDtoModuleManager.Instance = new DRADELIN.Common.Modules.XLDtoModuleManager();
                    // Modules are initialised on the manager that was just assigned, so the
                    // assignment has to come first.
                    BaseDtoModuleManager.Instance.InitModules();

                    // CircleCheckConfig is the only setting read after the module manager starts.
                    // Its read decides among three outcomes: text is deserialised, an empty value
                    // leaves Config.Modules.CircleCheckConfig as it was, and a failure only
                    // records the error.
                    var circleCheckConfig = "";
                    // The JSON is deserialised only when the setting is non-empty. If the JSON is
                    // malformed, the exception is caught by the outer catch, which replaces all
                    // collected errors with its message.
                    if (DRADELIN.Base.Config.InitConfigurationValue("CircleCheckConfig", out circleCheckConfig, "", out errors))
                    {
                        // Example: an empty stored value skips deserialisation. A JSON object is
                        // parsed with DRADELIN.Base.Config.JsonDateFormatSettings into
                        // DRADELIN.Common.CircleCheck.Config.
                        if (!string.IsNullOrEmpty(circleCheckConfig))
                        {
                            // The "as" cast leaves CircleCheckConfig null if the result is not of
                            // this type.
                            Config.Modules.CircleCheckConfig =
                                JsonConvert.DeserializeObject(circleCheckConfig,
                                    typeof(DRADELIN.Common.CircleCheck.Config), DRADELIN.Base.Config.JsonDateFormatSettings) as
                                    DRADELIN.Common.CircleCheck.Config;
                        }
                    }
                    else
                    {
                        // A failed read records its error and leaves any earlier
                        // Config.Modules.CircleCheckConfig value in place.
                        exception += errors + Environment.NewLine;
                    }
                    // Init reports success only when nothing was appended to exception. A single
                    // failed setting makes the method return false, even though every other value
                    // has already been loaded and stored.
                    ret = string.IsNullOrEmpty(exception);
                }
            }
            catch (Exception exc)
            {
                // A thrown exception replaces every message collected so far with the single
                // exception message, and the method returns false.
                exception = exc.Message;
            }
            // ret is true only when the module chain succeeded, nothing threw, and exception ended
            // empty. The exception and timeLog texts are returned through the out parameters
            // either way.
            return ret;
        }
    }
}
