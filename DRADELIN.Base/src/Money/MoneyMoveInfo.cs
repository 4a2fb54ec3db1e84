using System;
using System.Data.SqlClient;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Utils;
using Newtonsoft.Json;
using DRADELIN.Base.Sources;
using DRADELIN.Logging;


namespace DRADELIN.Base.Money
{
    /// <summary>
    /// информация о необходимом проведении денежных средств
    /// </summary>
    public struct MoneyMoveInfo
    {
        /// <summary>
        /// код унит
        /// </summary>
        public long FromFilialId { get; set; }

        public long FromUserId { get; set; }

        /// <summary>
        /// код кампании
        /// </summary>
        public long FromCompanyId { get; set; }

        /// <summary>
        /// код источника
        /// </summary>
        public SourceObject FromSource { get; set; }

        /// <summary>
        /// сформировать привязку к филиалу
        /// </summary>
        public bool FromUseCashPoint { get; set; }

        /// <summary>
        /// сформировать привязку для учета начислений
        /// </summary>
        public bool FromUseDeferPay { get; set; }

        /// <summary>
        /// валидна ли информации по исходящему источнику
        /// </summary>
        public bool FromValid { get { return !this.FromContains || (this.FromFilialId > 0 && this.FromCompanyId > 0 && this.FromSource != null); } }

        /// <summary>
        /// указывает на то есть ли информация по исходящему источнику - если нет, то считается, что это внешние источники
        /// </summary>
        public bool FromContains { get { return (this.FromFilialId > 0 || this.FromCompanyId > 0 || this.FromSource != null); } }


        /// <summary>
        /// код унит
        /// </summary>
        public long ToFilialId { get; set; }

        public long ToUserId { get; set; }

        /// <summary>
        /// код кампании
        /// </summary>
        public long ToCompanyId { get; set; }

        /// <summary>
        /// код источника
        /// </summary>
        public SourceObject ToSource { get; set; }

        /// <summary>
        /// сформировать привязку к филиалу
        /// </summary>
        public bool ToUseCashPoint { get; set; }

        /// <summary>
        /// сформировать привязку для учета начислений
        /// </summary>
        public bool ToUseDeferPay { get; set; }

        /// <summary>
        /// валидна ли информации по источнику получения
        /// </summary>
        public bool ToValid { get { return !this.ToContains || (this.ToFilialId > 0 && this.ToCompanyId > 0 && this.ToSource != null); } }

        /// <summary>
        /// указывает на то есть ли информация по источнику получения - если нет, то считается, что это внешние источники
        /// </summary>
        public bool ToContains { get { return (this.ToFilialId > 0 || this.ToCompanyId > 0 || this.ToSource != null); } }

        /// <summary>
        /// валидна ли вся информация по операции проведения денег
        /// </summary>
        public bool IsValid { get { return this.Sum > 0 && (this.FromContains || this.ToContains) && this.FromValid && this.ToValid && !String.IsNullOrEmpty(this.Description); } }

        /// <summary>
        /// дата проведения операции - выставляется вручную
        /// </summary>
        public DateTime AccountingDate { get; set; }

        /// <summary>
        /// сумма перевода ДС
        /// </summary>
        public double Sum { get; set; }
        
        /// <summary>
        /// описание платежа при переводе ДС
        /// </summary>
        public string Description { get; set; }

    }
}
