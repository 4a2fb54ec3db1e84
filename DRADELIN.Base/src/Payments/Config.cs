using System;
using System.Data;
using System.Linq;

namespace DRADELIN.Base.Payments
{
    /// <summary>
    /// Конфигурация и константы
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Id категории платежей для задач.
        /// </summary>
        public static int PaysTaskCategoryId = 1010;
        /// <summary>
        /// Директория для файлов платежей
        /// </summary>
        public static string PayFilesDirectory = "payfiles";
        /// <summary>
        /// Выводить разнесение на договор (только для платежей, не попадающих в месяц другого платежа)
        /// </summary>
        public static string MoneyMovePlusDogovorSumm = "";
        /// <summary>
        /// Выводить разнесение на договор для амортизации на проданных автомобилях (только для платежей, не попадающих в месяц другого платежа)
        /// </summary>
        public static string MoneyMovePlusForSaledCarsDogovorSumm = "";
        /// <summary>
        /// Выводить разнесение на договор для амортизации на выкупленных автомобилях (только для платежей, не попадающих в месяц другого платежа)
        /// </summary>
        public static string MoneyMovePlusForVikupCarsDogovorSumm = "";
        /// <summary>
        /// Выводить разнесение на договор для амортизации на автомобилях комиссии (только для платежей, не попадающих в месяц другого платежа)
        /// </summary>
        public static string MoneyMovePlusForKomissionCarsDogovorSumm = "";
        /// <summary>
        /// Выводить разнесение на категории-связки для выходных платежей (только для платежей, не попадающих в месяц другого платежа)
        /// </summary>
        public static string MoneyMovePlusForOutCategories = "";
        /// <summary>
        /// Включена ли работа с клиент-банком
        /// </summary>
        public static string EnableClientBankOperations = "";

        /// <summary>
        /// Настройки отображения
        /// </summary>
        public class InterafaceSettings
        {
            /// <summary>
            /// Заголовок кнопки "Поступление" - формат: {ед. число}|{множ. число}
            /// </summary>
            public static string KassBook_InTitleString = "";
            /// <summary>
            /// Заголовок кнопки "Поступление" - единственное число (кэш)
            /// </summary>
            protected static string _kassBook_InTitleString_Single = "";
            /// <summary>
            /// Заголовок кнопки "Поступление" - множественное число (кэш)
            /// </summary>
            protected static string _kassBook_InTitleString_Many = "";
            /// <summary>
            /// Заголовок кнопки "Поступление" - единственное число
            /// </summary>
            public static string KassBook_InTitleString_Single
            {
                get
                {
                    // The parsed caption is cached in the backing field on first read. A later
                    // change to KassBook_InTitleString is not picked up while the cache is
                    // non-empty, so Init must run before the first read.
                    if (string.IsNullOrEmpty(_kassBook_InTitleString_Single))
                    {
                        _kassBook_InTitleString_Single = "Поступление";
                        // Empty segments are dropped before counting. "A|" or "|B" give one part
                        // and fall back to the default, while "A|B|C" gives three parts and also
                        // falls back. Only a value like "Поступление|Поступления" yields 2 parts,
                        // used as singular and plural.
                        string[] titleParts = KassBook_InTitleString.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        if (titleParts.Length == 2)
                        {
                            _kassBook_InTitleString_Single = titleParts[0];
                        }
                    }
                    return _kassBook_InTitleString_Single;
                }
            }
            /// <summary>
            /// Заголовок кнопки "Поступление" - множественное число
            /// </summary>
            public static string KassBook_InTitleString_Many
            {
                get
                {
                    // This cache is separate from the singular one. Each getter parses the source
                    // string on its own first read.
                    if (string.IsNullOrEmpty(_kassBook_InTitleString_Many))
                    {
                        _kassBook_InTitleString_Many = "Поступления";
                        string[] titleParts = KassBook_InTitleString.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        if (titleParts.Length == 2)
                        {
                            _kassBook_InTitleString_Many = titleParts[1];
                        }
                    }
                    return _kassBook_InTitleString_Many;
                }
            }
            /// <summary>
            /// Заголовок кнопки "Списание" - формат: {ед. число}|{множ. число}
            /// </summary>
            public static string KassBook_OutTitleString = "";
            /// <summary>
            /// Заголовок кнопки "Списание" - единственное число (кэш)
            /// </summary>
            protected static string _kassBook_OutTitleString_Single = "";
            /// <summary>
            /// Заголовок кнопки "Списание" - множественное число (кэш)
            /// </summary>
            protected static string _kassBook_OutTitleString_Many = "";
            /// <summary>
            /// Заголовок кнопки "Списание" - единственное число
            /// </summary>
            public static string KassBook_OutTitleString_Single
            {
                get
                {
                    // The same caching applies as for the income caption. The value is fixed after
                    // the first read until the backing field is cleared.
                    if (string.IsNullOrEmpty(_kassBook_OutTitleString_Single))
                    {
                        _kassBook_OutTitleString_Single = "Списание";
                        // A split on '|' with empty parts removed. Anything other than exactly two
                        // parts keeps the default "Списание".
                        string[] titleParts = KassBook_OutTitleString.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        if (titleParts.Length == 2)
                        {
                            _kassBook_OutTitleString_Single = titleParts[0];
                        }
                    }
                    return _kassBook_OutTitleString_Single;
                }
            }
            /// <summary>
            /// Заголовок кнопки "Списание" - множественное число
            /// </summary>
            public static string KassBook_OutTitleString_Many
            {
                get
                {
                    if (string.IsNullOrEmpty(_kassBook_OutTitleString_Many))
                    {
                        _kassBook_OutTitleString_Many = "Списания";
                        // Index 1 is the plural half. When the format does not give exactly two
                        // parts, "Списания" is kept.
                        string[] titleParts = KassBook_OutTitleString.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        if (titleParts.Length == 2)
                        {
                            _kassBook_OutTitleString_Many = titleParts[1];
                        }
                    }
                    return _kassBook_OutTitleString_Many;
                }
            }

            #region Настраиваемые атрибуты
            /// <summary>
            /// Заголовок настраиваемого атрибута 1 для автомобилей
            /// </summary>
            public static string AutoAttributeTitle1 = "";
            /// <summary>
            /// Заголовок настраиваемого атрибута 2 для автомобилей
            /// </summary>
            public static string AutoAttributeTitle2 = "";
            /// <summary>
            /// Заголовок настраиваемого атрибута 3 для автомобилей
            /// </summary>
            public static string AutoAttributeTitle3 = "";
            /// <summary>
            /// Заголовок настраиваемого атрибута 4 для автомобилей
            /// </summary>
            public static string AutoAttributeTitle4 = "";

            /// <summary>
            /// Метка отслеживания присутствия 'Досрочно расторгнут'
            /// </summary>
            public static string FlagProcessName_ContractTerminated = "";

            /// <summary>
            /// Метка отслеживания присутствия 'Исковое заявление'
            /// </summary>
            public static string FlagProcessName_CourtBegin = "";
            /// <summary>
            /// Метка отслеживания "Исключен из реестра в результате противоправных действий - Арест - Залог"
            /// </summary>
            public static string FlagProcessName_CarExlude = "";

            /// <summary>
            /// Заголовок настраиваемого атрибута 1 для договоров
            /// </summary>
            public static string ContractAttributeTitle1 = "";
            /// <summary>
            /// Заголовок настраиваемого атрибута 2 для договоров
            /// </summary>
            public static string ContractAttributeTitle2 = "";
            /// <summary>
            /// Заголовок настраиваемого атрибута 3 для договоров
            /// </summary>
            public static string ContractAttributeTitle3 = "";
            /// <summary>
            /// Заголовок настраиваемого атрибута 4 для договоров
            /// </summary>
            public static string ContractAttributeTitle4 = "";
            /// <summary>
            /// Заголовок настраиваемого атрибута 5 для договоров
            /// </summary>
            public static string ContractAttributeTitle5 = "";
            /// <summary>
            /// Заголовок настраиваемого атрибута 6 для договоров
            /// </summary>
            public static string ContractAttributeTitle6 = "";
            /// <summary>
            /// Заголовок настраиваемого атрибута 7 для договоров
            /// </summary>
            public static string ContractAttributeTitle7 = "";
            /// <summary>
            /// Заголовок настраиваемого атрибута 8 для договоров
            /// </summary>
            public static string ContractAttributeTitle8 = "";
            /// <summary>
            /// Заголовок настраиваемого атрибута 9 для договоров
            /// </summary>
            public static string ContractAttributeTitle9 = "";
            /// <summary>
            /// Заголовок настраиваемого атрибута 10 для договоров
            /// </summary>
            public static string ContractAttributeTitle10 = "";

            /// <summary>
            /// Заголовок и формат вывода настраиваемого атрибута 1-20 для юрлиц
            /// </summary>
            public static string[] CompanyAttributeTitles = Enumerable.Range(0, 20).Select(x => "").ToArray();
            #endregion
        }

        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="error">Сообщение об ошибке</param>
        public static bool Init(out string error)
        {
            // The result starts as false and becomes true only once all steps leave no error text.
            bool result = false;
            error = "";
            // curError is reused by every call and overwritten each time. Only what is appended to
            // error survives between steps.
            string curError = "";

            // Each setting is loaded independently. A failure only appends its message with a line
            // break and does not stop later settings from loading, so one bad key yields one error
            // line and the rest are still read. The fallback value, here "0", is what the setting
            // holds when it is absent.
            if (!Base.Config.InitConfigurationValue("moneyMovePlusDogovorSumm", out MoneyMovePlusDogovorSumm, "0", out curError))
            {
                error += curError + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("moneyMovePlusForSaledCarsDogovorSumm", out MoneyMovePlusForSaledCarsDogovorSumm, "0", out curError))
            {
                error += curError + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("moneyMovePlusForVikupCarsDogovorSumm", out MoneyMovePlusForVikupCarsDogovorSumm, "0", out curError))
            {
                error += curError + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("moneyMovePlusForKomissionCarsDogovorSumm", out MoneyMovePlusForKomissionCarsDogovorSumm, "0", out curError))
            {
                error += curError + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("moneyMovePlusForOutCategories", out MoneyMovePlusForOutCategories, "0", out curError))
            {
                error += curError + "\r\n";
            }

            // The default keeps the "{singular}|{plural}" format that the title getters split on.
            // A configured value without exactly one separator falls back to the built-in
            // captions.
            if (!Base.Config.InitConfigurationValue("kassBook_InTitleString", out InterafaceSettings.KassBook_InTitleString, "Поступление|Поступления", out curError))
            {
                error += curError + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("kassBook_OutTitleString", out InterafaceSettings.KassBook_OutTitleString, "Списание|Списания", out curError))
            {
                error += curError + "\r\n";
            }

            if (!Base.Config.InitConfigurationValue("AutoAttributeTitle1", out InterafaceSettings.AutoAttributeTitle1, "Атрибут 1", out curError))
            {
                error += curError + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("AutoAttributeTitle2", out InterafaceSettings.AutoAttributeTitle2, "Атрибут 2", out curError))
            {
                error += curError + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("AutoAttributeTitle3", out InterafaceSettings.AutoAttributeTitle3, "Атрибут 3", out curError))
            {
                error += curError + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("AutoAttributeTitle4", out InterafaceSettings.AutoAttributeTitle4, "Атрибут 4", out curError))
            {
                error += curError + "\r\n";
            }

            // The flag process names default to empty, unlike the attribute titles. An absent
            // setting leaves the flag with no name rather than a placeholder caption.
            if (!Base.Config.InitConfigurationValue("FlagProcessName_ContractTerminated", out InterafaceSettings.FlagProcessName_ContractTerminated, "", out curError))
            {
                error += curError + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("FlagProcessName_CourtBegin", out InterafaceSettings.FlagProcessName_CourtBegin, "", out curError))
            {
                error += curError + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("FlagProcessName_CarExlude", out InterafaceSettings.FlagProcessName_CarExlude, "", out curError))
            {
                error += curError + "\r\n";
            }

            if (!Base.Config.InitConfigurationValue("ContractAttributeTitle1", out InterafaceSettings.ContractAttributeTitle1, "Атрибут 1", out curError))
            {
                error += curError + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("ContractAttributeTitle2", out InterafaceSettings.ContractAttributeTitle2, "Атрибут 2", out curError))
            {
                error += curError + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("ContractAttributeTitle3", out InterafaceSettings.ContractAttributeTitle3, "Атрибут 3", out curError))
            {
                error += curError + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("ContractAttributeTitle4", out InterafaceSettings.ContractAttributeTitle4, "Атрибут 4", out curError))
            {
                error += curError + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("ContractAttributeTitle5", out InterafaceSettings.ContractAttributeTitle5, "Атрибут 5", out curError))
            {
                error += curError + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("ContractAttributeTitle6", out InterafaceSettings.ContractAttributeTitle6, "Атрибут 6", out curError))
            {
                error += curError + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("ContractAttributeTitle7", out InterafaceSettings.ContractAttributeTitle7, "Атрибут 7", out curError))
            {
                error += curError + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("ContractAttributeTitle8", out InterafaceSettings.ContractAttributeTitle8, "Атрибут 8", out curError))
            {
                error += curError + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("ContractAttributeTitle9", out InterafaceSettings.ContractAttributeTitle9, "Атрибут 9", out curError))
            {
                error += curError + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("ContractAttributeTitle10", out InterafaceSettings.ContractAttributeTitle10, "Атрибут 10", out curError))
            {
                error += curError + "\r\n";
            }

            // The company keys are numbered from 1 while the array is indexed from 0. Index 0
            // reads "CompanyAttributeTitle1" with the default "Атрибут 1", and so on up to index
            // 19 and "CompanyAttributeTitle20". The count comes from the array length, so resizing
            // the array changes how many keys are read.
            for (int i = 0, iend = InterafaceSettings.CompanyAttributeTitles.Length; i < iend; i++)
            {
                if (!Base.Config.InitConfigurationValue(string.Format("CompanyAttributeTitle{0}", i + 1), out InterafaceSettings.CompanyAttributeTitles[i], string.Format("Атрибут {0}", i + 1), out curError))
                {
                    error += curError + "\r\n";
                }
            }
            // The client-bank switch is stored as text with the default "0". Callers interpret the
            // string themselves.
            if (!Base.Config.InitConfigurationValue("EnableClientBankOperations", out EnableClientBankOperations, "0", out curError))
            {
                error += curError + "\r\n";
            }

            // PaymentCategories can report failure without a message. A fixed text is put in its
            // place so that the failure still reaches the error text and makes the result false.
            if (!DRADELIN.Base.PaymentCategories.Config.Init(out curError) && string.IsNullOrEmpty(curError))
            {
                curError = "PaymentCategories.Config.Init fail";
            }
            // curError is appended no matter what PaymentCategories.Config.Init returned. Any
            // warning text it leaves on success will still make this method return false.
            error += curError;
            // Sources are initialised only when every earlier step produced no error text. A
            // settings failure therefore also leaves payment sources uninitialised. The Sources
            // failure replaces the error text, but it can only occur when that text is already
            // empty.
            if (string.IsNullOrEmpty(error) && !DRADELIN.Base.Sources.Config.Init())
            {
                error = "ошибка инициализации источников оплаты";
            }

            if (string.IsNullOrEmpty(error))
            {
                result = true;
            }

            if (!string.IsNullOrEmpty(error))
            {
                error = "Платежи:" + error;
            }
            return result;
        }
    }
}
