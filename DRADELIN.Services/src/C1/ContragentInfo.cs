using OBBELOR.Libs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;

namespace DRADELIN.Services.C1
{
    /// <summary>
    /// Counterparty taken from a statement, identified by Inn plus Kpp; string fields start as ""
    /// so comparisons and concatenation never meet null.
    /// </summary>
    public class ContragentInfo
    {
        public string Name { get; set; } = "";
        public string Inn { get; set; } = "";
        public string Kpp { get; set; } = "";
        public string AccountNumber { get; set; } = "";

        public long InternalId { get; set; } = -1;

        public List<string> ClientGroupCodes { get; set; } = new List<string>();


        protected string _searchPattren;

        long _internalPaymentCategoryId = -1;

        public string InternalCategoryTitle { get; set; } = "";
        public string InternalSubCategory { get; set; } = "";

        [JsonIgnore]
        public bool IsEmpty
        {
            get
            {
                // Account number is ignored here, so a counterparty with only an account counts as
                // empty.
                return String.IsNullOrEmpty(this.Name) && String.IsNullOrEmpty(this.Inn) && String.IsNullOrEmpty(this.Kpp);
            }

        }

        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                // Both Inn and Kpp are required; a counterparty with Inn and empty Kpp is not
                // valid.
                return !String.IsNullOrEmpty(this.Inn) && !String.IsNullOrEmpty(this.Kpp);
            }
        }

        [JsonIgnore]
        public string InnKppKey
        {
            get
            {
                // Plain concatenation without a separator, so different Inn and Kpp splits can
                // give the same key.
                return this.Inn + this.Kpp;
            }

        }

        /// <summary>
        /// Поисковый паттерн, состоит из Name + "_" + AccountNumber + "_" + Inn + Kpp и приведенный к нижнему регистру. 
        /// При первом обращении вычисляет его, если он был не определен ранее 
        /// </summary>
        [JsonIgnore]
        public string SearchPattern
        {
            get
            {
                // Computed once and cached; changing Name, Inn, Kpp or AccountNumber afterwards
                // does not refresh it unless the setter is called, and setting null forces a
                // recompute.
                if (_searchPattren == null)
                {
                    _searchPattren = this.Name + "_" + this.AccountNumber + "_" + this.Inn + this.Kpp;
                    _searchPattren = _searchPattren.ToLower();
                }

                return _searchPattren;
            }
            set
            {
                _searchPattren = value;
            }

        }



        /// <summary>
        /// Произвольный связанный с контрагентом объект.
        /// </summary>
        public object InternalObject { get; set; }

        /// <summary>
        /// Признак того, что идентификатор категории был изменен на положительное значение.
        /// </summary>
        public bool PaymentCategoryIdChanged { get; private set; } = false;

        /// <summary>
        /// Идентификатор категории из БЭКа назначаемый в записях этого контрагента при синхронизации выписок в интернет-базу.  
        /// </summary>
        public long InternalPaymentCategoryId
        {
            get
            {
                return _internalPaymentCategoryId;
            }
            set
            {
                // The flag turns on only for a new positive value and is never cleared here, so
                // resetting to -1 or 0 keeps it true.
                if (_internalPaymentCategoryId != value && value > 0)
                    PaymentCategoryIdChanged = true;

                _internalPaymentCategoryId = value;
            }

        }

    }
}
