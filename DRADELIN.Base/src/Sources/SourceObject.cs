using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.CoreLink;
using OBBELOR.Libs.Text;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Utils.Exceptions;

namespace DRADELIN.Base.Sources
{
    /// <summary>
    /// класс источника в базе данных
    /// </summary>
    public class SourceObject : CoreValues
    {
        public SourceObject(){}
        public SourceObject(Item item): base(item)
        {
        }

        #region Привязки значений сохраняемых в строковых значениях

        /// <summary>
        /// Cached result of parsing strValue3. Once it is built, later reads return this object
        /// rather than reparsing the stored string.
        /// </summary>
        private SourceObjectAdditionalSettings _additionalInfo = null;
        #endregion

        /// <summary>
        /// уникальный код источника
        /// </summary>
        public long Code { get { return GetLongPropertyValue("intValue0"); } set { SetProperty("intValue0", value); } }

        /// <summary>
        /// использовать денежный документ для подсчета баланса источника
        /// </summary>
        public bool CreateCashPointDoucments
        {
            // Only a stored 1 reads as true. Any other number, including 0, reads as false.
            get { return GetLongPropertyValue("intValue4") == 1; }
            set { SetProperty("intValue4", value ? 1 : 0); }
        }

        /// <summary>
        /// переносить остаток на указанный источник
        /// </summary>
        public bool MoveBalanceToLinkedSource
        {
            get { return GetLongPropertyValue("intValue5") == 1; }
            set { this.SetProperty("intValue5", value ? 1 : 0); }
        }

        /// <summary>
        /// расписание для переноса остатка по источнику на другой источник
        /// </summary>
        public string MoveBalanceToLinkedSourceRuleId
        {
            get { return GetStringPropertyValue("strValue2"); }
            set { this.SetProperty("strValue2", value); }
        }

        /// <summary>
        /// дополнительные настройки источника, сохраняемые в строковом значении
        /// </summary>
        public SourceObjectAdditionalSettings AdditionalInfo
        {
            get
            {
                // The JSON is parsed only on first access. Changes made to the returned object
                // stay in memory until this property is assigned again.
                if (_additionalInfo == null)
                {
                    string infoData = GetStringPropertyValue("strValue3");
                    // An empty or missing string yields default settings, so callers never receive
                    // null from an unset slot.
                    if (!string.IsNullOrEmpty(infoData))
                    {
                        // The 'as' cast can still leave null, for example when the stored text is
                        // the JSON literal null.
                        _additionalInfo = JsonConvert.DeserializeObject(infoData, typeof(SourceObjectAdditionalSettings),
                            Base.Config.JsonDateFormatSettings) as SourceObjectAdditionalSettings;
                    }
                    else
                    {
                        _additionalInfo = new SourceObjectAdditionalSettings();
                    }
                }
                return _additionalInfo;
            }
            // Assigning serializes the object back into strValue3. Assigning null stores an empty
            // string, and the next read then creates default settings.
            set
            {
                _additionalInfo = value;
                string infoData = "";
                if (_additionalInfo != null)
                {
                    infoData = JsonConvert.SerializeObject(_additionalInfo, Base.Config.JsonDateFormatSettings);
                }
                this.SetProperty("strValue3", infoData);
            }
        }

        /// <summary>
        /// Компания (юрлицо), привязанная к источнику
        /// </summary>
        public long LinkedCompanyId
        {
            get { return GetLongPropertyValue("intValue6"); }
            set { SetProperty("intValue6", value); }
        }

        /// <summary>
        /// наименование источника
        /// </summary>
        public string Title
        {
            get
            {
                // A source with no database item stands for the 'all sources' entry. Setting the
                // title on such a source is ignored.
                if (this.DBItem == null)
                {
                    return "все источники";
                }
                return this.DBItem.Title;
            }
            set
            {
                if (this.DBItem != null)
                {
                    this.DBItem.Title = value;
                }
            }
        }

        /// <summary>
        /// проверка, можно ли использовать источник в указанном филиале.
        /// если источник не ограничен настройками - доступнен в любом филиале
        /// </summary>
        /// <param name="filialId"></param>
        /// <returns></returns>
        public bool IsEnableForFilial(long filialId)
        {
            // No branch restriction means the source is available in every branch.
            if (EnabledInFilials.Count <= 0)
                return true;

            return EnabledInFilials.Contains(filialId);
        }

        /// <summary>
        /// список целевых филиалов
        /// </summary>
        public List<long> EnabledInFilials
        {
            // A new list is built on every read, so adding to the returned list does not change
            // the source. Assign the whole list to save.
            get
            {
                string strValue = GetStringPropertyValue("strValue0");
                if (!string.IsNullOrEmpty(strValue))
                    return DRADELIN.Base.Utils.CommonTools.GetLongArray(strValue);
                else
                    return new List<long>();
            }
            set
            {
                // Null and an empty list are both stored as an empty string, and both read back as
                // an empty list.
                if (value == null)
                {
                    SetProperty("strValue0", "");
                    return;
                }

                if (value.Count == 0)
                {
                    SetProperty("strValue0", "");
                    return;
                }

                // Ids are stored comma-separated. For example, branches 3 and 7 are stored as
                // "3,7".
                SetProperty("strValue0", string.Join(",", value));
            }
        }

        /// <summary>
        /// доступен ли источник для одной из указанных ролей
        /// </summary>
        /// <param name="roles">список кодов ролей</param>
        /// <returns></returns>
        public bool IsRoleEnable(List<string> roles)
        {
            // The roles argument is read only when a restriction exists. With restrictions, one
            // matching role is enough to allow the source.
            if (this.EnabledForRoles.Count > 0)
            {
                List<string> enabledTo = this.EnabledForRoles;
                foreach (string role in roles)
                {
                    if (enabledTo.Contains(role))
                        return true;
                }
                return false;
            }

            // если к счету ограничений по роли нет - он доступен
            return true;
        }

        /// <summary>
        /// список ролей к которым привязан источник
        /// </summary>
        public List<string> EnabledForRoles
        {
            get
            {
                string strValue = GetStringPropertyValue("strValue1");
                if (!string.IsNullOrEmpty(strValue))
                    return strValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();
                else
                    return new List<string>();
            }
            set
            {
                if (value == null)
                {
                    SetProperty("strValue1", "");
                    return;
                }

                if (value.Count == 0)
                {
                    SetProperty("strValue1", "");
                    return;
                }

                SetProperty("strValue1", string.Join(",", value));
            }
        }

        /// <summary>
        /// заблокирован ли источник
        /// </summary>
        public bool IsBlocked
        {
            get { return GetBoolPropertyValue("boolValue0"); }
            set { this.SetProperty("boolValue0", value); }
        }

        /// <summary>
        /// можно ли выбирать источник для клиентских операций
        /// </summary>
        public bool UseInClientOperations
        {
            get { return GetBoolPropertyValue("boolValue1"); }
            set { this.SetProperty("boolValue1", value); }
        }

        /// <summary>
        /// можно ли выбирать источник для кассовых операций
        /// </summary>
        public bool UseInKassaOperations
        {
            get { return GetBoolPropertyValue("boolValue2"); }
            set { this.SetProperty("boolValue2", value); }
        }

        /// <summary>
        /// учитывать при подсчете балансов и в отчете КПР
        /// </summary>
        public bool UseInCashPointReport
        {
            // Only a stored 1 reads as true.
            get { return GetLongPropertyValue("intValue3") != 1 ? false : true; }
            set { this.SetProperty("intValue3", value ? 1 : 0); }
        }

        /// <summary>
        /// скрыть источник в фильтрах трекера документов КПР
        /// </summary>
        public bool HideInFilters
        {
            get { return GetBoolPropertyValue("boolValue3"); }
            set { this.SetProperty("boolValue3", value); }
        }

        /// <summary>
        /// направление перевода (в/из) рассчитывается как положительное/отрицательное значение записи
        /// </summary>
        public SourceDirection Direction
        {
            // The enum is stored as its long value. Renumbering SourceDirection members changes
            // how existing records are read.
            get { return (SourceDirection)GetLongPropertyValue("intValue1"); }
            set { SetProperty("intValue1", (long)value); }
        }

        /// <summary>
        /// Id целого источника, если запись только источником комиссии/скидки
        /// </summary>
        public long LinkedSourceId
        {
            // The stored value is the id plus 1000. For example, id 5 is stored as 1005, and -1 is
            // stored as 999.
            get { return GetLongPropertyValue("intValue2") - 1000; }
            set { SetProperty("intValue2", value + 1000); }
        }

        /// <summary>
        /// указатель на целое счет, если запись только счетом комиссии/скидки
        /// </summary>
        public SourceObject LinkedSource
        {
            get
            {
                SourceObject linkedSource = null;
                // A stored value of 0 or less, which is the raw slot rather than the offset id,
                // gives no linked source. The lookup goes by code in the buffer, not by database
                // id.
                if (GetLongPropertyValue("intValue2") > 0)
                {
                    // The source is looked up in the cache only, so it returns null until the
                    // buffer holds the linked source.
                    linkedSource = SourcesManager.GetSourceByCode(LinkedSourceId);
                }
                return linkedSource;
            }
        }

        /// <summary>
        /// комиссия при приеме средств в процентах от суммы
        /// </summary>
        public double CommissionIn
        {
            get { return GetDoublePropertyValue("floatValue"); }
            set { SetProperty("floatValue", value); }
        }

        /// <summary>
        /// минимальная комиссия при прием
        /// </summary>
        public double MinCommissionIn
        {
            get { return GetDoublePropertyValue("floatValue2"); }
            set { SetProperty("floatValue2", value); }
        }

        /// <summary>
        /// комиссия при выдачи средств в процентах от суммы
        /// </summary>
        public double CommissionOut
        {
            get { return GetDoublePropertyValue("floatValue1"); }
            set { SetProperty("floatValue1", value); }
        }

        /// <summary>
        /// минимальная комиссия при выдачи средств
        /// </summary>
        public double MinCommissionOut
        {
            get { return GetDoublePropertyValue("floatValue3"); }
            set { SetProperty("floatValue3", value); }
        }

        /// <summary>
        /// скидка от суммы комиссии
        /// </summary>
        public double SourceDiscountPercent
        {
            get { return GetDoublePropertyValue("floatValue4"); }
            set { SetProperty("floatValue4", value); }
        }


        /// <summary>
        /// признак того, что при подсчете баланса учитывать только операции проведенные с филиалом вызова диалога
        /// </summary>
        public bool CalcBalanceByFilial
        {
            get { return GetBoolPropertyValue("boolValue4"); }
            set { this.SetProperty("boolValue4", value); }
        }

        /// <summary>
        /// признак того, что при подсчете баланса учитывать только операции проведенные с компанией вызова диалога
        /// </summary>
        public bool CalcBalanceByCompany
        {
            get { return GetBoolPropertyValue("boolValue5"); }
            set { this.SetProperty("boolValue5", value); }
        }

        /// <summary>
        /// учитывать прогнозируемый баланс в платеже по дню
        /// </summary>
        public bool TakeAccountBalanceInPaymentCalendar
        {
            get { return GetBoolPropertyValue("boolValue6"); }
            set { this.SetProperty("boolValue6", value); }
        }

        /// <summary>
        /// код цвета источника
        /// </summary>
        public string ColorCode
        {
            get { return GetStringPropertyValue("strValue4"); }
            set { this.SetProperty("strValue4", value); }
        }


        public override string ToString()
        {
            return this.Title;
        }

        /// <summary>
        /// возвращает признак, что источник является системным (признак определяется по его коду)
        /// </summary>
        /// <returns></returns>
        public bool IsSystemSource
        {
            get
            {
                if (Code == SourcesManager.KassaSourceCode || Code == SourcesManager.BankSourceCode || Code == SourcesManager.ClientBankCardCode
                    || Code == SourcesManager.TerminalSoureCode || Code == SourcesManager.InnerSourceCode)
                    return true;

                return false;
            }
        }
    }

}
