using System.Collections.Generic;

namespace DRADELIN.Services.Ascort
{
	/// <summary>
	/// Объект "Дополнительяå соглашение к договору залога"
	/// Субконто счета аналитического учета 51Ю «Договоры займа»
	/// </summary>
	public class AdditionalPawnAgreement
    {
        /// <summary>
        /// Код договора
        /// </summary>
        public string ID { get; set; } = "";//Код договора

        /// <summary>
        /// Код контрагента
        /// </summary>
        public string Client { get; set; } = "";//Код контрагента

        /// <summary>
        /// Код договора займа
        /// </summary>
        public string Loan { get; set; } = "";//Код договора займа

        /// <summary>
        /// Код договора залога
        /// </summary>
        public string Pawn { get; set; } = "";//Код договора залога

        /// <summary>
        /// Код организации
        /// </summary>
        public string Dept { get; set; } = "";//Код организации

        /// <summary>
        /// Вид соглашения
        /// </summary>
		public string Type { get; set; } = "";//Вид соглашения

        /// <summary>
        /// Дата создания
        /// </summary>
        public string AgreementDate { get; set; } = "";//Дата создания

        /// <summary>
        /// Дата регистрации , зарезервировано, заполнить AgreementDate
        /// </summary>
        public string RegDate { get; set; } = "";//Дата регистрации , зарезервировано, заполнить AgreementDate

        /// <summary>
        /// Номер соглашения
        /// </summary>
        public string AgreementNumber { get; set; } = "";//Номер соглашения

        /// <summary>
        /// Новый Срок завершения, формат даты ГГГГ-ММ-ДД
        /// </summary>
        public string NewEndDate { get; set; } = "";//Новый Срок завершения, формат даты ГГГГ-ММ-ДД

        /// <summary>
        /// Начало периода реализации -("Сестринская дата")
        /// </summary>
        public string SellingBeginDate { get; set; } = "";//Начало периода реализации -("Сестринская дата")

        /// <summary>
        /// Список заложенного имущества
        /// </summary>
        public List<LoanerPawnObjectSImpleInfo> PawnObjects { get; set; } = new List<LoanerPawnObjectSImpleInfo>();
	}

    /// <summary>
    /// Информация об имуществе в договоре реализации
    /// </summary>
    public class PawnObject
    {
        /// <summary>
        /// Код предмета залога
        /// </summary>
        public string ID { get; set; } = "";

        /// <summary>
        /// Сумма ОД по предмету залога
        /// </summary>
        public double PrincipalAmount { get; set; }

        /// <summary>
        /// Сумма Начисленных процентов по предмету залога
        /// </summary>
        public double InterestAmount { get; set; }

        /// <summary>
        /// Сумма оценки по предмету залога
        /// </summary>
        public double PawnAmount { get; set; }

        /// <summary>
        /// Цена реализации
        /// </summary>
        public double Price { get; set; }

        /// <summary>
        /// Доля возврата
        /// </summary>
        public double RefundAmount { get; set; }
    }
}
