using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto
{
    /// <summary> Данные по штрафу, полученные из shtrafovnet </summary>
    public class VehicleFineDataV3
    {
        /// <summary> Напр. нарушения ПДД </summary>
        [JsonIgnore]
        public FineType FineType { get; set; }

        /// <summary> Номер УИН </summary>
        [JsonProperty("number")]
        public string Number { get; set; }

        /// <summary> Дата и время выставления штрафа </summary>
        [JsonProperty("bill_date")]
        public DateTime? BillDate { get; set; }

        /// <summary> Первоначальная сумма в копейках </summary>
        [JsonProperty("amount")]
        public long? Amount { get; set; }

        /// <summary> Остаток суммы к оплате в копейках </summary>
        [JsonProperty("amount_to_pay")]
        public long? AmountToPay { get; set; }

        /// <summary> Статус оплаты штрафа (1 - не оплачен, 4 - частично оплачен, 0 - оплачен) </summary>
        [JsonProperty("payment_status")]
        public string PaymentStatus { get; set; }

        /// <summary> Дата истечения срока для оплаты со скидкой </summary>
        [JsonProperty("discount_date")]
        public DateTime? DiscountDate { get; set; }

        /// <summary> Сумма штрафа со скидкой в копейках </summary>
        [JsonProperty("discount_size")]
        public long? DiscountSize { get; set; }

        /// <summary> Номер постановления ГИБДД </summary>
        [JsonProperty("replaced_with")]
        public string ReplacedWith { get; set; }

        /// <summary> Дата и время совершения правонарушения </summary>
        [JsonProperty("violation_date")]
        public DateTime? ViolationDate { get; set; }

        /// <summary> Место совершения управнения </summary>
        [JsonProperty("location")]
        public string Location { get; set; }

        /// <summary> Код нарушения (код статьи КоАП) </summary>
        [JsonProperty("koap_code")]
        public string KoapCode { get; set; }

        /// <summary> Текст нарушения (статья КоАП) </summary>
        [JsonProperty("koap_text")]
        public string KoapText { get; set; }

        /// <summary> Наименование ведомства, выставившего штраф </summary>
        [JsonProperty("division_name")]
        public string DivisionName { get; set; }

        /// <summary> Код ведомства, выставившего штраф </summary>
        [JsonProperty("division_code")]
        public long? DivisionCode { get; set; }

        /// <summary> Имя получателя </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary> Наименование кем выставлен штраф </summary>
        [JsonProperty("org")]
        public string WhoseOrg { get; set; }

        /// <summary> Имя получателя </summary>
        [JsonProperty("payee_username")]
        public string PayeeUsername { get; set; }

        /// <summary> ИНН получателя </summary>
        [JsonProperty("payee_inn")]
        public string PayeeInn { get; set; }

        /// <summary> КПП получателя </summary>
        [JsonProperty("payee_kpp")]
        public string PayeeKpp { get; set; }

        /// <summary> ОКТМО получателя </summary>
        [JsonProperty("payee_oktmo")]
        public string PayeeOktmo { get; set; }

        /// <summary> КБК получателя </summary>
        [JsonProperty("payee_kbk")]
        public string PayeeKbk { get; set; }

        /// <summary> Наименование банка получателя платежа </summary>
        [JsonProperty("payee_bank_name")]
        public string PayeeBankName { get; set; }

        /// <summary> БИК банка получателя платежа </summary>
        [JsonProperty("payee_bank_bik")]
        public string PayeeBankBik { get; set; }

        /// <summary> Расчетный счет получателя платежа </summary>
        [JsonProperty("payee_bank_account")]
        public string PayeeBankAccount { get; set; }

        /// <summary> Корреспондентский счет получателя платежа </summary>
        [JsonProperty("payee_bank_corr_account")]
        public string PayeeBankCorrAccount { get; set; }

        /// <summary> Дата обращения в Штрафовнет за данными о штрафе </summary>
        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        /// <summary> Дата последней синхронизации данных о штрафе </summary>
        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }

        /// <summary> Массив URL фотографий нарушений </summary>
        [JsonProperty("pics")]
        public List<string> Pics { get; set; }

        /// <summary> Массив данных о документах, приложенных к постановлению </summary>
        [JsonProperty("docs")]
        public List<VehicleFineDocV3> DocsV3 { get; set; }

        /// <summary>
        /// Filled from the "best_match_car" key. It stays null when the response lacks that key or
        /// sends null, so callers must check it before reading its members. The type carries no
        /// attribute of its own here, so any rename of this property keeps working only because the
        /// JsonProperty name pins the wire key.
        /// </summary>
        [JsonProperty("best_match_car")]
        public BestMatchCar BestMatchCar { get; set; }

        /// <summary> change_status </summary>
        [JsonProperty("change_status")]
        public string ChangeStatus { get; set; }

        /// <summary> change_status_reason </summary>
        [JsonProperty("change_status_reason")]
        public string ChangeStatusReason { get; set; }

        /// <summary> violator_name </summary>
        [JsonProperty("violator_name")]
        public string ViolatiorName { get; set; }

        /// <summary> Координаты </summary>
        [JsonProperty("coordinates")]
        public string Coordinates { get; set; }

        /// <summary> Ручное выставление (с целью оплаты без комиссии) </summary>
        [JsonProperty("manual_payment")]
        public bool? ManualPayment { get; set; }

        /// <summary> Номер ИП в ФССП </summary>
        [JsonProperty("fssp_ip")]
        public string FsspIp { get; set; }

        /// <summary> УИН в ФССП </summary>
        [JsonProperty("fssp_uin")]
        public string FsspUin { get; set; }

        /// <summary> Дата архивации в ФССП </summary>
        [JsonProperty("archived_at")]
        public string ArchivedAt { get; set; }
    }

    /// <summary> Информация о документе для штрафа </summary>
    public class VehicleFineDocV3
    {
        /// <summary> Тип документа (0 - определение о возбуждении дела, 1 - фототаблица, 5 - протокол) </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary> Номер документа </summary>
        [JsonProperty("number")]
        public string Number { get; set; }

        /// <summary> Напр. основной, нет - может быть при изменении штрафа </summary>
        [JsonProperty("is_main")]
        public bool? IsMain { get; set; }
    }
}
