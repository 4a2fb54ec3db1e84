/*
 * Holds the program's settings as public static fields of the partial Config class, nearly all of
 * them strings and most tagged with a Documentation attribute describing them. The shown flag
 * checks compare text directly, so the string is the stored form and any typed view is derived
 * when it is read. The nested MoneySettings class turns its PSK limit strings into doubles through
 * CommonTools.GetDouble on every access, and it exposes two fixed sum limits. The nested
 * PaymentGraph class picks the per-business-line setting for an ActivitiesTypes value and, for
 * penalty settings, the _LG variant for legal statuses other than Person and None. CustomNames
 * returns only what the latest InitCustomNames call built.
 */
using System.Collections.Generic;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Utils;

namespace RennoLio
{
    /// <summary>
    ///     Config
    /// </summary>
    public partial class Config
    {
        #region Public properties

        /// <summary>
        /// The version is kept as a string like the other settings. Ordering versions would
        /// therefore need parsing, because as text "1000" sorts before "296".
        /// </summary>
        [Documentation("Версия сервера.")]
        public static string ServerVersion = "296";

        /// <summary>
        /// Fields with an empty Documentation text and an empty default start as an empty string
        /// rather than null. String methods and comparisons can therefore be called on them before
        /// anything assigns a value.
        /// </summary>
        [Documentation("")]
        public static string IsInstallmentConfigValue = "";

        /// <summary>
        /// The dictionary code fields here have non-empty defaults, unlike most settings in this
        /// class. They are public static and not readonly, so any code can still reassign them at
        /// run time.
        /// </summary>
        [Documentation("Код словаря стран для справочника другого залога")]
        public static string SpeciesOtherCollateralDictCode = "SpeciesOtherCollateralDict";

        [Documentation("Код словаря стран для справочника другого залога для разделения Бытоывой техники, Компьютерного и теле...")]
        public static string SpeciesElectronicsCollateralDictCode = "SpeciesElectronicsCollateralDict";

        [Documentation("Код словаря стран для справочника другого залога для разделения Часов")]
        public static string SpeciesWatchCollateralDictCode = "SpeciesWatchCollateralDict";

        /// <summary>
        /// JeweleryTypesDictCode is used under that spelling. The stored default matches the field
        /// name without its Code suffix, the same pattern the neighbouring dictionary code fields
        /// follow.
        /// </summary>
        [Documentation("Код словаря стран для справочника другого залога для разделения Ювелир. изделий")]
        public static string JeweleryTypesDictCode = "JeweleryTypesDict";

        [Documentation("Код словаря стран для справочника другого залога для разделения Недвижимости по виду")]
        public static string RealtyNameCollateralDictCode = "RealtyNameCollateralDict";

        [Documentation("Код словаря стран для справочника другого залога для разделения Недвижимости по типу использовани...")]
        public static string RealtyUsageTypeCollateralDictCode = "RealtyUsageTypeCollateralDict";

        [Documentation("Код словаря стран для справочника другого залога для разделения Недвижимости по типу собственност...")]
        public static string RealtyPropertyRightsCollateralDictCode = "RealtyPropertyRightsCollateralDict";

        [Documentation("Код словаря стран для справочника другого залога для разделения Недвижимости по типу права собств...")]
        public static string RealtyTypeOfOwnershipCollateralDictCode = "RealtyTypeOfOwnershipCollateralDict";

        [Documentation("")]
        public static string AviableCollateralTypesValue = "";

        /// <summary>
        /// This is the string stored for an uninitialized percent field. It is text, not a number.
        /// </summary>
        [Documentation("Значение неинициализированного поля процентов")]
        public static string Config_NotInitPercents = "0";

        /// <summary>
        /// The Documentation text here opens with a markup fragment rather than prose. It is only
        /// attribute metadata, and the field itself still defaults to an empty string.
        /// </summary>
        [Documentation("<value><ver>2</ver><key>smlcaption_key</key><caption>Версия генератора отчетов</caption><descri...")]
        public static string ReportsVersionGenerator = "";

        [Documentation("<value><VAL>1</VAL><CAPTION>Кассир (+ планирование внутренних документов)</CAPTION><TYPECODE></TYP...")]
        public static string KassaDocs_KassirUserType = "";

        /// <summary>
        /// HiliteDogovorDays is text, while the protected int declared right after it is a separate
        /// field. Assigning one does not update the other, so code that relies on the int has to
        /// set it itself.
        /// </summary>
        [Documentation("Количество дней, за которое будет подсвечиваться в интерфейсе дата погашения в КД")]
        public static string HiliteDogovorDays = "";
        /// <summary>
        /// Starts at -1, which is outside the range of any real day count.
        /// </summary>
        protected static int _hiliteDogovorDaysCount = -1;

        [Documentation("")]
        public static string EnableKrossDocuments = "";

        [Documentation("")]
        public static string AdditionalServicesTitle = "";

        [Documentation("")]
        public static string IsPriorityAuthLkContractor = "";

        [Documentation("")]
        public static string AgreementText = "";

        [Documentation("")]
        public static string LK_PrintContractShowButton = "";

        [Documentation("")]
        public static string LK_PrintContractLink = "";

        [Documentation("")]
        public static string HideCurrentDogsFromManager = "";

        [Documentation("Отображать гос номер в верхнем регистре")]
        public static string GosNumberUpperCase = "";

        [Documentation("Показывать цвет просроченности для не просроченных Договоров. Для тех у которых в Итогах указано, ...")]
        public static string DisableOverdueContractsColorScheme = "";

        [Documentation("")]
        public static string PrintSumsFirstUpper = "";

        [Documentation("Загружать только фотографии, визуалку отдает на клиент")]
        public static string PhotosLoadBeginCreate = "";

        [Documentation("Проверка на сохранение договора при загрузке фото залога. Скрывать кнопку сохранения договора флэш...")]
        public static string PhotosRequaredField = "";

        [Documentation("<value><VAL>0</VAL><CAPTION>В расход</CAPTION><TYPECODE></TYPECODE><PARENTDICTITEMID></PARENTDICTI...")]
        public static string MoveToSalonType = "";

        [Documentation("<value><VAL>1</VAL><CAPTION >Фиксированая</CAPTION><TYPECODE></TYPECODE><PARENTDICTITEMID></PAREN...")]
        public static string MoveSalonMoneySummType = "";

        [Documentation("<value><VAL>1</VAL><CAPTION>Разница между Суммой в Кассе и Суммой продажи, взвешенная на коэффицие...")]
        public static string SalonSaledZalogProfitType = "";

        [Documentation("<value><VAL>0</VAL><CAPTION>Суммы будут браться без изменений</CAPTION><TYPECODE></TYPECODE><PARENT...")]
        public static string SalonSaledZalogProfitSummType = "";

        [Documentation("<value><VAL>100</VAL><CAPTION>Брать сумму платежей и добавлять значение фиксированое</CAPTION><TYP...")]
        public static string SalonSaledZalogProfitSummValue = "";

        /// <summary>
        /// The attribute text contains escaped line breaks. Attribute arguments must be constants,
        /// so this text is fixed at compile time and cannot change with configuration.
        /// </summary>
        [Documentation("Значение в сумме для сдачи долга в салон залога в случае \"Фиксированой\" операции. \r\n\r\nВозможн...")]
        public static string MoveSalonMoneyFixValue = "";

        [Documentation("<value><VAL>0</VAL><CAPTION>Добавлять к сумме:\r\n1. сумму контракта (при нулевой % ставке:)...")]
        public static string MoveSalonPlusMoneyPays = "";

        /// <summary>
        /// MoveToSalonManualAfterDays is a day count kept as text. It is separate from the int
        /// MoveToSalonCountDays declared further down, so setting one leaves the other unchanged.
        /// </summary>
        [Documentation("Признак перевода в салон в ручном режиме после Х дней просрочки")]
        public static string MoveToSalonManualAfterDays = "";

        [Documentation("Включить бессрочный договор (договор аренды), доступно для всех...")]
        public static string EnablePlainLeasing = "";

        [Documentation("")]
        public static string HidePlainLeasingAdditionalFields = "";

        [Documentation("При создании договора, платежный график будет сгенерирован с указанной при создании договора сумм...")]
        public static string PlainLeasingCreatePaymentsWithBaseSum = "";

        [Documentation("Как часто пересчитывать все платежи графика при отсутствии погашений и пеней до невносов")]
        public static string PlainLeasingCalcGraphFromYearPercent = "";

        [Documentation("Возможность динамически определять по таблице преобразования и сумме ежемесячного платежа - компани...")]
        public static string PlainLeasingSetRentCompanyDinamicalyForPaymentGraph = "";

        [Documentation("Добавлять сумму для всех платежей в графике при формировании графика (КД)")]
        public static string PlainLeasingAppenSumInGraph = "";

        /// <summary>
        /// The sum to append is held as text with an empty default. PlainLeasingAppenSumInGraph
        /// above is a separate field, and nothing here links the flag to this value.
        /// </summary>
        [Documentation("Сумма, которая будет добавлена ко всем платежам в графике при формировании графика (КД).")]
        public static string PlainLeasingAppenSumInGraphValue = "";

        /// <summary>
        /// AutomaticMoveToSalon and MoveToSalonManualAfterDays are independent strings. Nothing
        /// here prevents both from being set at once.
        /// </summary>
        [Documentation("<value><VAL>0</VAL><CAPTION>Автоматически переводить в Салон по факту просрочки по договору .............")]
        public static string AutomaticMoveToSalon = "";

        [Documentation("Включить расчет параметров договора по заложенному ПТС")]
        public static string ZaymPts_Enable = "";

        [Documentation("")]
        public static string SalonUseZaimTorgi = "";

        [Documentation("У договоров переведенных в салон использовать, при калькуляции, срок из факт. продажи и сумму возвр...")]
        public static string SalonUseFactCompany = "";

        [Documentation("При расчете учитывать сумму платежей в КД в погашения сумма контракта - уже произведенные погашен...")]
        public static string SalonInSummPlusPays = "";

        [Documentation("При погашениях в салоне учитывать сумму КД без текущих погашений и пень")]
        public static string SalonUseContractSumInPKO = "";

        /// <summary>
        /// This setting is named as a date but is a plain string with an empty default. Nothing
        /// here parses it or checks its format.
        /// </summary>
        [Documentation("")]
        public static string SalonInSummPlusPaysDateString = "";

        /// <summary>
        /// Unlike most settings here, this is an int, not a string, and it defaults to 0.
        /// </summary>
        [Documentation("Дата просрочки по КД, начиная с которой юзеру может быть предложен перевод в салон.")]
        public static int MoveToSalonCountDays = 0;

        [Documentation("Влияет на отображение прибыли в строке дохода в отчете \"Движение денежных средств и имущества по на...")]
        public static string ReportsViewProfit = "";

        [Documentation("К отчетам \"Платежи клиентов\" и \"Сводный отчет по кассе\". Флаги графика, которые будут исключены ...")]
        public static string ReportsExcludedFlags = "";

        [Documentation("Разрешить формированию дополнительного периода до след. дня после погашения")]
        public static string EnableUnusedPeriod = "";

        [Documentation("")]
        public static string DaylyPayAccurate = "";

        [Documentation("")]
        public static string DaylyPayCalcType = "";

        [Documentation("")]
        public static string BlockCreateContractsWithotObservers = "";

        [Documentation("")]
        public static string BlockCloseContractsWithObservers = "";

        [Documentation("")]
        public static string BlockSaleContractsWithObservers = "";

        [Documentation("")]
        public static string BlockCreateContractsWithoutChecks = "";

        [Documentation("")]
        public static string BlockCreateContractsWithoutCollateral = "";

        [Documentation("Если значение 1 - включает калькуляцию прогноза процентов по просроченным договорам за период дней,...")]
        public static string CalcPercentPrognozForOverdueBeforDays = "";

        /// <summary>
        /// This count is text with an empty default, unlike the two day counts just below, which
        /// default to numbers written as strings.
        /// </summary>
        [Documentation("")]
        public static string CalcPercentPrognozForOverdueBeforDaysCount = "";

        /// <summary>
        /// A day count kept as a string, default "30". Callers must convert it to a number.
        /// </summary>
        [Documentation("Для поиска закрытых договоров за посл. N дней...")]
        public static string CheckClosedContractsCountDays = "30";

        /// <summary>
        /// A day count kept as a string, default "10".
        /// </summary>
        [Documentation("Для поиска отказанных договоров за посл. N дней...")]
        public static string CheckRejectedContractsCountDays = "10";

        /// <summary>
        /// Flag strings in this file default to "0". The shown accessors treat only "1" as on.
        /// </summary>
        [Documentation("")]
        public static string CheckClosedContractsOnlyClosed = "0";

        /// <summary>
        /// Starts as "0", the same off value used by CheckClosedContractsOnlyClosed above.
        /// </summary>
        [Documentation("")]
        public static string CheckClosedContractsIgnoreClosedDate = "0";

        /// <summary>
        /// The excluded keywords are held as one string. Nothing here splits it into separate
        /// entries.
        /// </summary>
        [Documentation("Список ключ слов, при на которые не надо производить поиск информации о Договоре.\r\n\r\n\r\nПример:\r\nзай...")]
        public static string CheckClosedContractsExcludedKeywords = "";

        [Documentation("Отправлять инфо в телеграмм об работе КЦ")]
        public static string SendInfoCircleCheckToTelegram = "";

        /// <summary>
        /// The bot name, key and chat id are three independent strings that all start empty.
        /// Nothing here checks that they are filled in together when SendInfoCircleCheckToTelegram
        /// is set.
        /// </summary>
        [Documentation("")]
        public static string SendInfoCircleCheckToTelegram_BotName = "";

        [Documentation("")]
        public static string SendInfoCircleCheckToTelegram_BotKey = "";

        [Documentation("")]
        public static string SendInfoCircleCheckToTelegram_ChatId = "";

        [Documentation("")]
        public static string CircleCheck_CheckArbitr = "";

        [Documentation("")]
        public static string CircleCheck_CheckSoldContracts = "";

        [Documentation("Включить возможность проверки Закрытых/Арбитражных договоров в КЦ")]
        public static string CheckClosedContractsEnable = "";

        [Documentation("В КЦ проверять Реестр залогов")]
        public static string NeedCheckReestr = "";

        [Documentation("В КЦ проверять ФНП")]
        public static string NeedCheckFed = "";

        [Documentation("To CHECK")]
        public static string CheckClosedContractsNeedCheckOpened = "";

        [Documentation("Автоматический вывод из активов в архив. \r\nВ случае возможных VIN совпадений проверку этого зна...")]
        public static string AutomaticRemoveFromArchive = "";

        [Documentation("")]
        public static string EnableSaveSummaryPaymentGraph = "";

        [Documentation("")]
        public static string CalculateDiscountRate = "";

        /// <summary>
        /// The day count is text with an empty default. AutomaticRemoveFromArchive and this count
        /// are separate fields, each set on its own.
        /// </summary>
        [Documentation("Количество дней(от даты выведения из активов), больше которого будет произведен автоматический вывод ...")]
        public static string AutomaticRemoveFromArchiveDaysCount = "";

        [Documentation("Автоматический вывод из архива в отказной. \r\nВ случае возможных VIN совпадений проверку этого з...")]
        public static string AutomaticMoveToRejectedFromArchive = "";

        [Documentation("Для Архивных, Через сколько дней(после создания) - автоматический вывод в отказной")]
        public static string AutomaticMoveToRejectedFromArchiveDaysCount = "";

        [Documentation("автоматического вывода Архивных договоров в отказной, только когда в договоре есть одушевленный VIN...")]
        public static string AutomaticMoveToRejectedOnlyWithVINFromArchive = "";

        [Documentation("Скрывать договоры у которых вышел срок(по позиции, до приостановки -> аннуляции)...")]
        public static string HideExpiredContracts = "";

        [Documentation("")]
        public static string HideIsPaymentContracts = "";

        [Documentation("")]
        public static string CountDaysHideExpiredContracts = "";

        [Documentation("Расчет Залоговой стоимости при создании договора")]
        public static string AutoCalcAssessedCost = "";

        [Documentation("Всех компаний")]
        public static string EnableAllCompanyesForContracts = "";

        /// <summary>
        /// The attribute names 0 and 1 as the choices, but the field is an unchecked string, so any
        /// other text is stored as is.
        /// </summary>
        [Documentation("0 - от залоговой стоимости, 1- от информации о расчете залога")]
        public static string AutoCalcAssessedCost_Type = "";

        /// <summary>
        /// Together with PSKCalcType, 0 means keep the maximum allowed value and 1 means use the
        /// current rate and clear it on change, as the attribute text describes.
        /// </summary>
        [Documentation("0 - Максимально допустимый(не очищается), 1 - Текущей ставки(очищается при любом изменении столбик..." +
            ".")]
        public static string YearPercentCalcType = "";

        [Documentation("0 - Максимально допустимый(Не очищать), 1 - Текущей ставки(очищать)")]
        public static string PSKCalcType = "";

        /// <summary>
        /// The attribute text is split into two literals joined with +. The compiler folds them
        /// into one constant, which an attribute argument requires.
        /// </summary>
        [Documentation("Если включить, то после создания уже выведет помеку - \"Согласен на условия хранения (Да)\" дабы..." +
            ".")]
        public static string UseZaimParking = "";

        /// <summary>
        /// ZaimDocumentName and ZaimOpenedDocsName carry the same attribute text, so only the field
        /// name tells them apart.
        /// </summary>
        [Documentation("Страница печати Договора займа (в случае ручного выбора страницы договора)")]
        public static string ZaimDocumentName = "";

        [Documentation("Страница печати Договора займа (в случае ручного выбора страницы договора)")]
        public static string ZaimOpenedDocsName = "";

        [Documentation("Страница печати Дополнительного соглашения (в случае ручного выбора страницы договора)")]
        public static string ProlongationDocumentName = "";

        [Documentation("Страница печати Акта возврата залога (в случае ручного выбора страницы договора)")]
        public static string ActVozvrataDocumentName = "";

        [Documentation("")]
        public static string DontUseDoverennost = "";

        /// <summary>
        /// The KomissiaDocumentName fields take the suffixes _2 to _4, with no suffix on the first
        /// one. The attribute text names the variant each field serves.
        /// </summary>
        [Documentation("Страница печати Договора комиссии (в случае ручного выбора страницы договора) MOSCOW")]
        public static string KomissiaDocumentName = "";

        [Documentation("Страница печати Договора комиссии (в случае ручного выбора страницы договора) SIBERIA")]
        public static string KomissiaDocumentName_2 = "";

        [Documentation("Страница печати Договора комиссии (в случае ручного выбора страницы договора) KURSK")]
        public static string KomissiaDocumentName_3 = "";

        [Documentation("Страница печати Договора комиссии (в случае ручного выбора страницы договора) SPB")]
        public static string KomissiaDocumentName_4 = "";

        [Documentation("Страница печати Договора комиссии с рассрочкой (Акт приема-передачи (в случае ручного выбора страни...")]
        public static string KomissiaLowCostActDocumentName = "";

        [Documentation("Страница печати Акта возврата товара (в случае ручного выбора страницы договора)")]
        public static string KomissiaActVozvrataDocumentName = "";

        [Documentation("Старница печати Акта Финиш Рассрочка (в случае ручного выбора страницы договора)")]
        public static string KomissiaActFinishDocumentName = "";

        /// <summary>
        /// The realisation fields are declared as _1, _3, _2 after the unsuffixed one. Code refers
        /// to them by name, so their declaration order has no effect.
        /// </summary>
        [Documentation("Страница печати Акт о реализации (в случае ручного выбора страницы договора) MOSCOW")]
        public static string KomissiaRealisationDocumentName = "";

        [Documentation("Страница печати Акт о реализации (в случае ручного выбора страницы договора)")]
        public static string KomissiaRealisationDocumentName_1 = "";

        [Documentation("Страница печати Акт о реализации (в случае ручного выбора страницы договора) KURSK")]
        public static string KomissiaRealisationDocumentName_3 = "";

        [Documentation("Страница печати Акт о реализации (в случае ручного выбора страницы договора) SPB")]
        public static string KomissiaRealisationDocumentName_2 = "";

        [Documentation("")]
        public static string KomissiaParkingAfterDaysCount = "";

        [Documentation("Прибыль по реализации залога в комиссии")]
        public static string KomissiaProfitType = "";

        [Documentation("Колличество дней отсрочки/паргинга")]
        public static string KomissiaDefaultDaysCount = "";

        [Documentation("Страница печати Договор (в случае ручного выбора страницы договора) UCT/MOSCOW")]
        public static string RealisationDocumentName = "";

        [Documentation("Страница печати Договор (в случае ручного выбора страницы договора)  KURSK")]
        public static string RealisationDocumentName_1 = "";

        [Documentation("Страница печати Договор (в случае ручного выбора страницы договора) SPB")]
        public static string RealisationDocumentName_2 = "";

        [Documentation("Страница печати Договор (в случае ручного выбора страницы договора)  SIBERIA")]
        public static string RealisationDocumentName_3 = "";

        [Documentation("Страница печати Финиш рассрочка (в случае ручного выбора страницы договора)")]
        public static string PresaleDocumentName = "";

        [Documentation("Страница печати Доп. соглашения (в случае ручного выбора страницы договора)  KURSK")]
        public static string PresaleDocumentName_1 = "";

        [Documentation("Страница печати Договор куплю-продажу (в случае ручного выбора страницы договора) СПБ")]
        public static string PresaleDocumentName_2 = "";

        [Documentation("Заём под залог БИЛЕТА ММВБ...")]
        public static string UseZaimZalogBilet = "";

        [Documentation("Страница печати Договор выкупа (в случае ручного выбора страницы договора)")]
        public static string VikupDocumentName = "";

        /// <summary>
        /// Despite the Value suffix, this is a string. The attribute describes 0 and 1 choices, and
        /// nothing here converts it.
        /// </summary>
        [Documentation("0 - сумма будет браться от фиксированной, 1 - взвешенной суммой процента по позьишнам с округление...")]
        public static string Bilet_CalcCustomPercentWithRoundValue = "";

        /// <summary>
        /// According to its attribute, the value 1 forbids attorney contracts for this contract
        /// type. The field starts empty, which is not "1".
        /// </summary>
        [Documentation("Запретить создавать ДУ для данного типа Договора. Если значение 1 - запрещено")]
        public static string Bilet_DisableAttorneyContracts = "";

        #region LK

        /// <summary>
        ///     LK
        /// </summary>
        [Documentation("")]
        public class LK
        {
            /// <summary>
            /// LK is a nested class of static fields only. Its two flags default to "0" rather than
            /// empty, so an unset LK flag would read as off under an exact "1" comparison.
            /// </summary>
            [Documentation("Размещен в интернете")]
            public static string LK_Enable = "0";

            [Documentation("Скрывать кнопку При РКО")]
            public static string Lk_HideBtnPay = "0";

            /// <summary>
            /// The QR payment description starts empty, unlike the two LK flags above.
            /// </summary>
            [Documentation("Назначение платежа для QR-кодов")]
            public static string LK_QrCodePaymentDescription = "";

        }

        #endregion
        #region MoneySettings

        /// <summary>
        ///     MoneySettings
        /// </summary>
        [Documentation("Класс, содержащий перечень параметров проверки")]
        public class MoneySettings
        {
            /// <summary>
            /// MoneySettings flags default to "0". They are reached through the nested class name,
            /// for example Config.MoneySettings.DisablePercentCalc.
            /// </summary>
            [Documentation("Запретить закрытие договоров с отрицательным балансом внутреннего счета Клиента")]
            public static string BlockCloseDogovorWithNegativeClientAccountBalance = "0";

            [Documentation("Не производить расчет Процентов, у Договоров.")]
            public static string DisablePercentCalc = "0";

            #region PropertyInited
            /// <summary>
            /// The PropertyInited region groups the string settings with the double getters that
            /// read them. The region has no effect on compilation.
            /// </summary>
            [Documentation("Автоматически присваивать скидку Клиенту в Договоре, при его изменении")]
            public static string AutoSetClientDiscountInContract = "0";

            /// <summary>
            /// Only the string value is stored here. The limits it is compared against are the
            /// MaxPSK_*Value getters below.
            /// </summary>
            [Documentation("Запретить заключение договоров с процентной ставкой, выше установленного максимума")]
            public static string BlockOpenDogovorWithBiggerPSK = "0";

            /// <summary>
            /// The four MaxPSK strings start empty. Each is read by a matching *Value getter below,
            /// and each of those getters passes 0 as the GetDouble fallback.
            /// </summary>
            [Documentation("Максимальное значение ПСК для договоров по залогу ПТС")]
            public static string MaxPSK_Lombard_ZalogAuto = "";

            [Documentation("Максимальное значение ПСК для договоров по залогу прочего")]
            public static string MaxPSK_Lombard_ZalogOther = "";

            [Documentation("Максимальное значение ПСК для договоров по микрозайму")]
            public static string MaxPSK_MFO_Microzaim = "";

            [Documentation("Максимальное значение ПСК для договоров по передаче вещи в залог ")]
            public static string MaxPSK_MFO_Zalog = "";

            [Documentation("Максимально количество процентов для договоров по залогу ПТС деленное на 100.")]
            public static double MaxPSK_Lombard_ZalogAutoValue
            {
                // The string setting is converted through GetDouble with 0 as the fallback. These
                // getters parse on every read, so a change to the string field takes effect on the
                // next read.
                get { return DRADELIN.Base.Utils.CommonTools.GetDouble(MaxPSK_Lombard_ZalogAuto, 0); }
            }

            /// <summary>
            /// Each read converts the string again. Two reads taken around an assignment to
            /// MaxPSK_Lombard_ZalogOther can therefore return different limits.
            /// </summary>
            [Documentation("Максимально количество процентов для договоров по залогу  Прочего деленное на 100. Получая знач...")]
            public static double MaxPSK_Lombard_ZalogOtherValue
            {
                // Uses the same conversion rule as MaxPSK_Lombard_ZalogAutoValue, with 0 as the
                // fallback.
                get { return DRADELIN.Base.Utils.CommonTools.GetDouble(MaxPSK_Lombard_ZalogOther, 0); }
            }

            [Documentation("Максимально количество процентов для договоров по залогу ПТС деленное на 100.")]
            public static double MaxPSK_MFO_ZalogValue
            {
                // This getter reads MaxPSK_MFO_Zalog, with 0 as the fallback.
                get { return DRADELIN.Base.Utils.CommonTools.GetDouble(MaxPSK_MFO_Zalog, 0); }
            }

            [Documentation("Максимально количество процентов для договоров по залогу  Прочего деленное на 100. Получая знач...")]
            public static double MaxPSK_MFO_MicrozaimValue
            {
                // This getter reads MaxPSK_MFO_Microzaim, with 0 as the fallback.
                get { return DRADELIN.Base.Utils.CommonTools.GetDouble(MaxPSK_MFO_Microzaim, 0); }
            }

            #endregion

            /// <summary>
            /// The property has only a getter, so callers cannot assign it. A sum of 600000
            /// compared against it would exceed the limit by 1000.
            /// </summary>
            [Documentation("Максимальная сумма выдачи «под залог имущества», указанная в индивидуальных условиях договора н...")]
            public static int Max_MFO_ZalogSumm
            {
                // This is a fixed constant, not a configurable string like the other settings.
                // Changing it requires a code change.
                get { return 599000; }
            }

            /// <summary>
            /// Also getter-only. At 30000, it is 569000 below Max_MFO_ZalogSumm.
            /// </summary>
            [Documentation("Максимальная сумма микрозайма, в соответствии с п. 4 ст. 2 Федерального закона \"О микрофинансо...")]
            public static int Max_MFO_MicrozaimSumm
            {
                // This is a fixed constant, not read from configuration.
                get { return 30000; }
            }
        }

        #endregion
        #region PaymentGraph

        /// <summary>
        ///     PaymentGraph
        /// </summary>
        [Documentation("Класс, содержащий перечень параметров графика(КД; Залог; Рассрочка)")]
        public partial class PaymentGraph
        {
            /// <summary>
            /// The getter returns the stored list itself, not a copy. A caller that adds or removes
            /// entries changes what every other caller sees until InitCustomNames replaces the
            /// list, and references taken before that call keep the old list.
            /// </summary>
            [Documentation("Лист с наименованиями типов графика. Если не задано, берется преобладание типа из WayBillGraphT...")]
            public static System.Collections.Generic.List<DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypesView> CustomNames
            {
                // This returns the list built by the most recent InitCustomNames call.
                get { return _customNames; }
            }

            /// <summary>
            ///     Заполняем наименования графиков на основе данных Конфига
            /// </summary>
            public static void InitCustomNames()
            {
                // The list is rebuilt from scratch on every call. Aliases changed after the last
                // call do not show up in CustomNames until this method runs again.
                _customNames = new List<DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypesView>();

                // A graph type is added only when its alias is non-empty. Types without an alias
                // get no entry, and the list may end up empty. Entries follow the order of these
                // checks.
                if (!string.IsNullOrEmpty(PaymentGrpah_Type_Differ_Alias))
                    _customNames.Add(new DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypesView()
                    {
                        GraphType = DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypes.Differ,
                        Title = PaymentGrpah_Type_Differ_Alias
                    });

                // The Annuitet entry comes after Differ when both aliases are set. For example,
                // with only the Annuitet and Flat aliases filled, the list holds two entries:
                // Annuitet first, then Flat.
                if (!string.IsNullOrEmpty(PaymentGrpah_Type_Annuitet_Alias))
                    _customNames.Add(new DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypesView()
                    {
                        GraphType = DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypes.Annuitet,
                        Title = PaymentGrpah_Type_Annuitet_Alias
                    });

                if (!string.IsNullOrEmpty(PaymentGrpah_Type_AnnuitetByPeriod_Alias))
                    _customNames.Add(new DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypesView()
                    {
                        GraphType = DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypes.AnnuitetByPeriod,
                        Title = PaymentGrpah_Type_AnnuitetByPeriod_Alias
                    });

                // The alias name and the enum name differ here: the OnlyPercent alias maps to
                // PaymentGraphTypes.OnlyPercentsPerMonth. Search by the enum value when tracing a
                // type through this list.
                if (!string.IsNullOrEmpty(PaymentGrpah_Type_OnlyPercent_Alias))
                    _customNames.Add(new DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypesView()
                    {
                        GraphType = DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypes.OnlyPercentsPerMonth,
                        Title = PaymentGrpah_Type_OnlyPercent_Alias
                    });

                if (!string.IsNullOrEmpty(PaymentGrpah_Type_Graph360_Alias))
                    _customNames.Add(new DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypesView()
                    {
                        GraphType = DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypes.Graph360,
                        Title = PaymentGrpah_Type_Graph360_Alias
                    });

                // OnlyPercentWithRuble maps to OnlyPercentsPerMonthWithRuble, and
                // OnlyPercentPerDays maps to OnlyPercentsPerDays. Each needs its own non-empty
                // alias to appear.
                if (!string.IsNullOrEmpty(PaymentGrpah_Type_OnlyPercentWithRuble_Alias))
                    _customNames.Add(new DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypesView()
                    {
                        GraphType = DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypes.OnlyPercentsPerMonthWithRuble,
                        Title = PaymentGrpah_Type_OnlyPercentWithRuble_Alias
                    });

                if (!string.IsNullOrEmpty(PaymentGrpah_Type_OnlyPercentPerDays_Alias))
                    _customNames.Add(new DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypesView()
                    {
                        GraphType = DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypes.OnlyPercentsPerDays,
                        Title = PaymentGrpah_Type_OnlyPercentPerDays_Alias
                    });

                // IsNullOrEmpty does not treat whitespace as empty. An alias of a single space
                // still adds an entry whose title is that space.
                if (!string.IsNullOrEmpty(PaymentGrpah_Type_Flat_Alias))
                    _customNames.Add(new DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypesView()
                    {
                        GraphType = DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypes.Flat,
                        Title = PaymentGrpah_Type_Flat_Alias
                    });

                if (!string.IsNullOrEmpty(PaymentGrpah_Type_FlatGradient_Alias))
                    _customNames.Add(new DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypesView()
                    {
                        GraphType = DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypes.FlatGradient,
                        Title = PaymentGrpah_Type_FlatGradient_Alias
                    });

                if (!string.IsNullOrEmpty(PaymentGrpah_Type_Symmetric_Alias))
                    _customNames.Add(new DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypesView()
                    {
                        GraphType = DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypes.Symmetric,
                        Title = PaymentGrpah_Type_Symmetric_Alias
                    });

                if (!string.IsNullOrEmpty(PaymentGrpah_Type_SymmetricBack_Alias))
                    _customNames.Add(new DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypesView()
                    {
                        GraphType = DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypes.SymmetricBack,
                        Title = PaymentGrpah_Type_SymmetricBack_Alias
                    });

                // Concession and ConcessionSaldo are separate graph types with separate aliases.
                // Setting one alias does not add the other type.
                if (!string.IsNullOrEmpty(PaymentGrpah_Type_Concession_Alias))
                    _customNames.Add(new DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypesView()
                    {
                        GraphType = DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypes.Concession,
                        Title = PaymentGrpah_Type_Concession_Alias
                    });

                if (!string.IsNullOrEmpty(PaymentGrpah_Type_Gradient_Alias))
                    _customNames.Add(new DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypesView()
                    {
                        GraphType = DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypes.Gradient,
                        Title = PaymentGrpah_Type_Gradient_Alias
                    });

                // Nothing prevents two types from sharing the same alias text, so the list may
                // hold equal titles for different GraphType values.
                if (!string.IsNullOrEmpty(PaymentGrpah_Type_ConcessionSaldo_Alias))
                    _customNames.Add(new DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypesView()
                    {
                        GraphType = DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypes.ConcessionSaldo,
                        Title = PaymentGrpah_Type_ConcessionSaldo_Alias
                    });
            }

            /// <summary>
            /// Получает округлять ли результаты платежей.
            /// </summary>
            /// <param name="companyActivityType">Тип Активности Компании.</param>
            /// <returns></returns>
            public static bool GetPaymentGraph_RoundResultPayment(ActivitiesTypes companyActivityType)
            {
                // The false start is always overwritten, because the switch below has a default
                // branch and every branch assigns.
                bool isNeedRound = false;

                // The switch maps each ActivitiesTypes value to one flag. Unspecified and unlisted
                // types go to the base key, MFK and MKK together go to _MFO, and Pawnshop, Rent
                // and Leasing each go to their own suffix.
                switch (companyActivityType)
                {
                    // Each business line has its own rounding flag. Only the exact string "1"
                    // turns rounding on; empty, null or any other text means no rounding.
                    case ActivitiesTypes.Unspecified:
                        // The comparison is ordinal and case-sensitive. "1" gives true, while "
                        // 1", "01" or "true" give false.
                        isNeedRound = PaymentGraph_RoundResultPayment == "1";
                        break;
                    case ActivitiesTypes.Pawnshop:
                        // Pawnshop reads only the _Pawn key. An empty _Pawn setting gives false
                        // even when the base key is "1", because keys do not fall back to each
                        // other.
                        isNeedRound = PaymentGraph_RoundResultPayment_Pawn == "1";
                        break;
                    case ActivitiesTypes.MFK:
                    // Microzaim and Microfinance share the same _MFO setting.
                    case ActivitiesTypes.MKK:
                        isNeedRound = PaymentGraph_RoundResultPayment_MFO == "1";
                        break;
                    case ActivitiesTypes.Rent:
                        isNeedRound = PaymentGraph_RoundResultPayment_Rent == "1";
                        break;
                    case ActivitiesTypes.Leasing:
                        isNeedRound = PaymentGraph_RoundResultPayment_Leasing == "1";
                        break;
                    // An activity type without its own case uses the Lombard setting, so a newly
                    // added activity type rounds the way Lombard does.
                    default:
                        // This reads the same key as the Unspecified case, so an unlisted activity
                        // type and Unspecified always give the same answer.
                        isNeedRound = PaymentGraph_RoundResultPayment == "1";
                        break;
                }

                return isNeedRound;
            }

            /// <summary>
            /// Returns the parsed form of the string setting
            /// PaymentGraph_AppendAddServicesToGraphSumType.
            /// </summary>
            [Documentation("0 - по валютной сумме")]
            public static int PaymentGraph_AppendAddServicesToGraphSumTypeValue
            {
                get
                {
                    // An empty or null setting returns 0 without parsing. Otherwise 0 is passed to
                    // GetInt as the fallback value.
                    if (!string.IsNullOrEmpty(PaymentGraph_AppendAddServicesToGraphSumType))
                        return DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_AppendAddServicesToGraphSumType, 0);

                    // Reached only for null or empty text. For example, "" returns 0 here, while
                    // "2" is passed to GetInt above.
                    return 0;
                }
            }

            /// <summary>
            /// Получает с какого дня начислять Пени/Штрафы.
            /// </summary>
            /// <param name="activityType">Тип Активности.</param>
            /// <param name="clientLegalType">Статус Юр. лица Клиента.</param>
            /// <returns></returns>
            public static int GetPaymentGraph_DayNumberPeny(ActivitiesTypes activityType, ClientLegalStatusTypes clientLegalType)
            {
                // The 0 start is always replaced, since each switch branch, including default,
                // assigns a value from GetInt.
                int daysPeny = 0;

                // Two inputs decide which key is read. The activity type picks the business-line
                // key family, and the legal status picks the plain or _LG key inside it. For
                // example, MKK with a status other than Person or None reads
                // PaymentGraph_DayNumberPeny_MFO_LG.
                switch (activityType)
                {
                    case ActivitiesTypes.Unspecified:

                        // Individuals and clients with UNSET legal status use the base key. Every
                        // other legal status uses the _LG key.
                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny, false);
                        else
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_LG, false);

                        break;

                    // For Pawnshop, Person or None reads PaymentGraph_DayNumberPeny_Pawn, and any
                    // other status reads PaymentGraph_DayNumberPeny_Pawn_LG.
                    case ActivitiesTypes.Pawnshop:

                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Pawn, false);
                        else
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Pawn_LG, false);

                        break;

                    // MFK has no body and falls through to MKK, so both read the _MFO keys.
                    case ActivitiesTypes.MFK:
                    case ActivitiesTypes.MKK:

                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_MFO, false);
                        else
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_MFO_LG, false);

                        break;

                    // Rent chooses between _Rent and _Rent_LG using the same legal-status test as
                    // the other cases.
                    case ActivitiesTypes.Rent:
                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Rent, false);
                        else
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Rent_LG, false);
                        break;

                    case ActivitiesTypes.Leasing:

                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Leasing, false);
                        else
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Leasing_LG, false);

                        break;

                    // An activity type without its own case uses the Lombard keys, for both the
                    // individual and the _LG branch.
                    default:

                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny, false);
                        else
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_LG, false);

                        break;
                }

                // A negative setting is clamped to 0, so callers never get a negative start day.
                // For example, "-3" gives 0 and "5" gives 5.
                if (daysPeny < 0)
                    daysPeny = 0;

                // The returned day number is at least 0. Callers cannot tell a GetInt result of 0
                // from a clamped negative value.
                return daysPeny;
            }

            /// <summary>
            /// Получает со какого дня начислять Пени/Штрафы (со 2 дня).
            /// </summary>
            /// <param name="activityType">Тип Активности.</param>
            /// <param name="clientLegalType">Статус Юр. лица Клиента.</param>
            /// <returns></returns>
            public static int GetPaymentGraph_DayNumberPeny_Second(ActivitiesTypes activityType, ClientLegalStatusTypes clientLegalType)
            {
                // Same layout as GetPaymentGraph_DayNumberPeny, but it reads the _Second keys for
                // each business line and legal status.
                int daysPeny = 0;

                // A new activity type gets its own _Second keys only if a case is added here.
                // Otherwise default reads the base _Second keys.
                switch (activityType)
                {
                    case ActivitiesTypes.Unspecified:

                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Second, false);
                        else
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Second_LG, false);

                        break;

                    // Pawnshop reads _Second_Pawn or _Second_Pawn_LG. The first-day and second-day
                    // settings are independent, so nothing here forces the second start day to
                    // fall after the first.
                    case ActivitiesTypes.Pawnshop:

                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Second_Pawn, false);
                        else
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Second_Pawn_LG, false);

                        break;

                    // MFK falls through to MKK, and both read the _Second_MFO keys.
                    case ActivitiesTypes.MFK:
                    case ActivitiesTypes.MKK:

                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Second_MFO, false);
                        else
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Second_MFO_LG, false);

                        break;

                    case ActivitiesTypes.Rent:
                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Second_Rent, false);
                        else
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Second_Rent_LG, false);
                        break;

                    case ActivitiesTypes.Leasing:

                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Second_Leasing, false);
                        else
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Second_Leasing_LG, false);

                        break;

                    default:

                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Second, false);
                        else
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Second_LG, false);

                        break;
                }

                // A negative value is clamped to 0, as in the first-day method.
                if (daysPeny < 0)
                    daysPeny = 0;

                // The result is at least 0 and is taken from the _Second key family.
                return daysPeny;
            }

            /// <summary>
            /// Получает со какого дня начислять Пени/Штрафы (со 3 дня).
            /// </summary>
            /// <param name="activityType">Тип Активности.</param>
            /// <param name="clientLegalType">Статус Юр. лица Клиента.</param>
            /// <returns></returns>
            public static int GetPaymentGraph_DayNumberPeny_Third(ActivitiesTypes activityType, ClientLegalStatusTypes clientLegalType)
            {
                // Same layout as GetPaymentGraph_DayNumberPeny_Second, but it reads the _Third keys
                // for each business line and legal status.
                int daysPeny = 0;

                // Each case reads the _Third variant of the key the second-day method reads in the
                // same position. For example, Leasing with status None reads
                // PaymentGraph_DayNumberPeny_Third_Leasing.
                switch (activityType)
                {
                    case ActivitiesTypes.Unspecified:

                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Third, false);
                        else
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Third_LG, false);

                        break;

                    case ActivitiesTypes.Pawnshop:

                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Third_Pawn, false);
                        else
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Third_Pawn_LG, false);

                        break;

                    // MFK falls through to MKK here too, so both read the _Third_MFO keys.
                    case ActivitiesTypes.MFK:
                    case ActivitiesTypes.MKK:

                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Third_MFO, false);
                        else
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Third_MFO_LG, false);

                        break;

                    case ActivitiesTypes.Rent:
                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Third_Rent, false);
                        else
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Third_Rent_LG, false);
                        break;

                    case ActivitiesTypes.Leasing:

                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Third_Leasing, false);
                        else
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Third_Leasing_LG, false);

                        break;

                    default:

                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Third, false);
                        else
                            daysPeny = DRADELIN.Base.Utils.CommonTools.GetInt(PaymentGraph_DayNumberPeny_Third_LG, false);

                        break;
                }

                // A negative value is clamped to 0.
                if (daysPeny < 0)
                    daysPeny = 0;

                // As with the other two day methods, no ordering between the first, second and
                // third start days is checked.
                return daysPeny;
            }

            /// <summary>
            /// Получает нужно ли рассчитывать дни при полном закрытии договора.
            /// </summary>
            /// <param name="companyActivityType">Тип Активности Компании.</param>
            /// <returns></returns>
            public static bool GetPaymentGraph_DaysRecalForTotalClose(ActivitiesTypes companyActivityType)
            {
                // Only the exact string "1" enables recalculation. Any other value, including an
                // empty string, returns false.
                bool isNeedWait = false;

                // Each activity type reads its own DaysRecalForTotalClose key. MFK and MKK share
                // _MFO, and Unspecified shares the base key with every unlisted type.
                switch (companyActivityType)
                {
                    case ActivitiesTypes.Unspecified:
                        isNeedWait = PaymentGraph_DaysRecalForTotalClose == "1";
                        break;
                    case ActivitiesTypes.Pawnshop:
                        isNeedWait = PaymentGraph_DaysRecalForTotalClose_Pawn == "1";
                        break;
                    case ActivitiesTypes.MFK:
                    case ActivitiesTypes.MKK:
                        isNeedWait = PaymentGraph_DaysRecalForTotalClose_MFO == "1";
                        break;
                    case ActivitiesTypes.Rent:
                        isNeedWait = PaymentGraph_DaysRecalForTotalClose_Rent == "1";
                        break;
                    case ActivitiesTypes.Leasing:
                        isNeedWait = PaymentGraph_DaysRecalForTotalClose_Leasing == "1";
                        break;
                    // An activity type without its own case uses the Lombard setting.
                    default:
                        isNeedWait = PaymentGraph_DaysRecalForTotalClose == "1";
                        break;
                }

                // isNeedWait is true only when the chosen key holds exactly "1".
                return isNeedWait;
            }

            /// <summary>
            /// Получает способ начисления Штрафов.
            /// </summary>
            /// <param name="activityType">Тип Активности.</param>
            /// <param name="clientLegalType">Статус Юр. лица Клиента.</param>
            /// <returns></returns>
            public static string GetPaymentGraph_PenySummType(ActivitiesTypes activityType, ClientLegalStatusTypes clientLegalType)
            {
                // This method has no default branch. An activity type not listed below keeps "0".
                // A listed type returns the setting string as is, so an empty setting comes back
                // empty, not "0".
                string penySummType = "0";

                // Unlike the day-number methods, this returns the raw setting with no parsing or
                // clamping, so the caller must interpret the text.
                switch (activityType)
                {
                    // Unspecified has a case but unlisted types do not. Unspecified therefore
                    // reads PaymentGraph_PenySummType, while an unlisted type gets the literal
                    // "0".
                    case ActivitiesTypes.Unspecified:

                        // Individuals and clients with UNSET legal status use the base key. All
                        // other statuses use the _LG variant.
                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            penySummType = PaymentGraph_PenySummType;
                        else
                            penySummType = PaymentGraph_PenySummType_LG;

                        break;

                    case ActivitiesTypes.Pawnshop:

                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            penySummType = PaymentGraph_PenySummType_Pawn;
                        else
                            penySummType = PaymentGraph_PenySummType_Pawn_LG;

                        break;

                    // Microzaim and Microfinance share the _MFO settings.
                    case ActivitiesTypes.MFK:
                    case ActivitiesTypes.MKK:

                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            penySummType = PaymentGraph_PenySummType_MFO;
                        else
                            penySummType = PaymentGraph_PenySummType_MFO_LG;

                        break;

                    case ActivitiesTypes.Rent:
                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            penySummType = PaymentGraph_PenySummType_Rent;
                        else
                            penySummType = PaymentGraph_PenySummType_Rent_LG;
                        break;

                    case ActivitiesTypes.Leasing:

                        if (clientLegalType == ClientLegalStatusTypes.Person || clientLegalType == ClientLegalStatusTypes.None)
                            penySummType = PaymentGraph_PenySummType_Leasing;
                        else
                            penySummType = PaymentGraph_PenySummType_Leasing_LG;

                        break;
                }

                // The result is either the initial "0" or the chosen setting string exactly as
                // stored.
                return penySummType;
            }

            /// <summary>
            /// Нужно ли в графике в дату платежа писать обязательно рабочий день(при перенесении выходных, праздничных дней)
            /// </summary>
            /// <param name="activityType">Тип Активности.</param>
            /// <returns></returns>
            public static bool GetPaymentGraph_ChangePaymentDateToWorkingDay(ActivitiesTypes activityType)
            {
                // Only the exact string "1" means the payment date is moved to a working day. Any
                // other value leaves dates unchanged.
                bool setValue = false;

                // The selection mirrors GetPaymentGraph_RoundResultPayment: one key per business
                // line, with MFK and MKK sharing _MFO, and Unspecified and unlisted types reading
                // the base key.
                switch (activityType)
                {
                    case ActivitiesTypes.Unspecified:
                        setValue = PaymentGraph_ChangePaymentDateToWorkingDay == "1";
                        break;
                    // An empty _Pawn setting leaves dates as they are even if the base key is "1",
                    // because keys do not fall back to each other.
                    case ActivitiesTypes.Pawnshop:
                        setValue = PaymentGraph_ChangePaymentDateToWorkingDay_Pawn == "1";
                        break;
                    case ActivitiesTypes.MFK:
                    case ActivitiesTypes.MKK:
                        setValue = PaymentGraph_ChangePaymentDateToWorkingDay_MFO == "1";
                        break;
                    case ActivitiesTypes.Rent:
                        setValue = PaymentGraph_ChangePaymentDateToWorkingDay_Rent == "1";
                        break;
                    case ActivitiesTypes.Leasing:
                        setValue = PaymentGraph_ChangePaymentDateToWorkingDay_Leasing == "1";
                        break;
                    // An activity type without its own case uses the Lombard setting.
                    default:
                        setValue = PaymentGraph_ChangePaymentDateToWorkingDay == "1";
                        break;
                }

                // True only when the chosen key holds exactly "1".
                return setValue;
            }

        }
        #endregion

        #endregion
    }
}
