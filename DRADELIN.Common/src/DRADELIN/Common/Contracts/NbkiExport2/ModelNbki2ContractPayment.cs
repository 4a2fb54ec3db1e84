using System;
using OBBELOR.Libs;

namespace DRADELIN.Common.Contracts.NbkiExport2
{
	public class ModelNbki2ContractPayment
	{
		public bool IsLatePaymentOper { get; set; }

		/// <summary>
		/// Отрапавление суммы по МСД 
		/// </summary>
		/// <param name="sum">Сумма</param>
		/// <param name="requiredTwoCharacters">Отправлять копки всегда.</param>
		/// <returns></returns>
		public static string ToNbkiSum(decimal sum, bool requiredTwoCharacters = false)
		{
			var res = "";
			// Rounding here happens before the fraction test, so 10.004 becomes 10.00 and counts
			// as a whole sum. Math.Round on decimal uses banker's rounding by default, so 10.005
			// becomes 10.00 and 10.015 becomes 10.02.
			sum = Math.Round(sum, 2);
			
			// The kopeck form is used when a fractional part is left after rounding, or when the
			// caller asks for it. Casting to long truncates toward zero, so a negative value like
			// -5.50 gives -0.50, which is not greater than zero, and takes the plain branch unless
			// two characters are required. The long cast throws OverflowException for values
			// outside the long range.
			if (sum - (decimal) (long)sum > decimal.Zero || requiredTwoCharacters)
			{
				// Decimal.ToString uses the current culture. The dot is replaced so the output has
				// a comma decimal no matter which separator that culture uses. The second argument
				// tells the helper which separator to pad after.
				res = Base.Utils.CommonTools.AppendKopToSumSring(sum.ToString().Replace(".", ","), ",");
			}
			else
			{
				// Only whole sums get here, in the same culture-dependent text with any dot
				// replaced. A decimal that keeps its scale, such as 10.00 after rounding, may
				// still print with its trailing decimals.
				res = sum.ToString().Replace(".", ",");
			}
			
			return res;
		}

		#region blok1

		/// <summary>
		/// 1. Дата фиксации контрактной информации
		/// </summary>
		public DateTime DateOperation { get; set; } = DateTime2.MinSystemDate;
		
		/// <summary>
		/// 1. Сумма следующего ежемесячного платежа по основному долгу
		/// </summary>
		public decimal? SumNextPaymentOnThePrincipalDebt { get; set; }

		/// <summary>
		/// 1. Сумма следующего ежемесячного платежа по основному долгу Строковая версия
		/// </summary>
		public string SumNextPaymentOnThePrincipalDebtStr
		{
			get
			{
				// Null gives an empty field. A set value, including zero, always gets two decimal
				// places because requiredTwoCharacters is true, so 0 becomes "0,00". The extra
				// Math.Round does nothing, since ToNbkiSum rounds again. All the other nullable
				// sum strings work the same way, except the average monthly payment.
				return  !SumNextPaymentOnThePrincipalDebt.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumNextPaymentOnThePrincipalDebt, 2),true); 
			}
		}

		/// <summary>
		/// 2. Дата ежемесячного платежа по основному долгу на основании Грейс-периода (Формат ДД.ММ.ГГГГ)
		/// </summary>
		public DateTime DateNextPaymentOnThePrincipalDebt { get; set; } = DateTime2.MinSystemDate;

		/// <summary>
		/// 2. Дата ежемесячного платежа по основному долгу на основании Грейс-периода (Формат ДД.ММ.ГГГГ) Строковая версия
		/// </summary>
		public string DateNextPaymentOnThePrincipalDebtStr
		{
			get
			{
				var res = "";
				// Dates at or before DateTime2.MinSystemDate, which is also the property default,
				// mean unset and give an empty string. ToShortDateString follows the current
				// culture, so the DD.MM.YYYY format in the summary holds only under a culture that
				// uses that pattern. The same rule applies to every other date string in the
				// class, except the average payment date.
				if (DateNextPaymentOnThePrincipalDebt > DateTime2.MinSystemDate)
				{
					res = DateNextPaymentOnThePrincipalDebt.ToShortDateString();
				}
				return res;
			}
		}

		/// <summary>
		/// 3. Сумма ежемесячного платежа по уплате процентов (Обязательно к заполнению при отсутствии значения в поле 20 и при наличии значения в поле 18)
		/// </summary>
		public decimal? SumNextPaymentOnThePercent { get; set; }
		
		/// <summary>
		/// 3. Сумма ежемесячного платежа по уплате процентов Строковая версия
		/// </summary>
		public string SumNextPaymentOnThePercentStr
		{
			get
			{
				return !SumNextPaymentOnThePercent.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumNextPaymentOnThePercent, 2),true);
			}
		}

		/// <summary>
		/// 4. Дата ежемесячного платежа по уплате процентов на основании Грейс-периода (Формат ДД.ММ.ГГГГ) (Обязательно к заполнению при отсутствии значения в поле 20 и при наличии значения в поле 18)
		/// </summary>
		public DateTime DateNextPaymentOnThePercent { get; set; } = DateTime2.MinSystemDate;

		/// <summary>
		/// 4. Дата ежемесячного платежа по уплате процентов на основании Грейс-периода (Формат ДД.ММ.ГГГГ) (Обязательно к заполнению при отсутствии значения в поле 20 и при наличии значения в поле 18) Строковая версия
		/// </summary>
		public string DateNextPaymentOnThePercentStr
		{
			get
			{
				var res = "";
				if (DateNextPaymentOnThePercent > DateTime2.MinSystemDate)
				{
					res = DateNextPaymentOnThePercent.ToShortDateString();
				}
				return res;
			}
		}

		/// <summary>
		/// 5. Частота ежемесячных платежей (Обязательно к заполнению при наличии значения в полях 3, 4)
		/// </summary><summary>
		/// 1	Ежемесячно
		/// 2	2 раза в месяц
		/// 3	Периодически
		/// 4	В конце срока
		/// </summary>
		public int? PaymentFrequencyCode { get; set; } = 3;

		/// <summary>
		/// 6. Сумма минимального платежа по кредитной карте
		/// </summary>
		public decimal? SumMinPaymentOnCreditCard { get; set; }
		
		/// <summary>
		/// 6. Сумма минимального платежа по кредитной карте Строковая версия
		/// </summary>
		public string SumMinPaymentOnCreditCardStr
		{
			get
			{
				return  !SumMinPaymentOnCreditCard.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumMinPaymentOnCreditCard, 2),true);
			}
		}

		/// <summary>
		/// 7. Дата начала периода
		/// </summary>
		public DateTime StartDateOfTheInterestFreePeriod{ get; set; } = DateTime2.MinSystemDate;
		
		/// <summary>
		/// 7. Дата начала периода Строковая версия
		/// </summary>
		public string StartDateOfTheInterestFreePeriodStr
		{
			get
			{
				var res = "";
				if (StartDateOfTheInterestFreePeriod > DateTime2.MinSystemDate)
				{
					res = StartDateOfTheInterestFreePeriod.ToShortDateString();
				}
				return res;
			}
		}

		/// <summary>
		/// 8. Дата окончания периода
		/// </summary>
		public DateTime EndDateOfTheInterestFreePeriod { get; set; } = DateTime2.MinSystemDate;

		/// <summary>
		/// 8. Дата окончания периода Строковая версия
		/// </summary>
		public string EndDateOfTheInterestFreePeriodStr
		{
			get
			{
				var res = "";
				if (EndDateOfTheInterestFreePeriod > DateTime2.MinSystemDate)
				{
					res = EndDateOfTheInterestFreePeriod.ToShortDateString();
				}
				return res;
			}
		}
		
		/// <summary>
		/// 9. Дата истечения срока действия льготных условий погашения по процентам (Формат ДД.ММ.ГГГГ) (Обязательно к заполнению при наличии значения в поле 18) 
		/// </summary>
		public DateTime InterestExpirationDate { get; set; } = DateTime2.MinSystemDate;
		
		/// <summary>
		/// 9. Дата истечения срока действия льготных условий погашения по процентам (Формат ДД.ММ.ГГГГ) (Обязательно к заполнению при наличии значения в поле 18) Строковая версия
		/// </summary>
		public string InterestExpirationDateStr
		{
			get
			{
				var res = "";
				if (InterestExpirationDate > DateTime2.MinSystemDate)
				{
					res = InterestExpirationDate.ToShortDateString();
				}
				return res;
			}
		}

		#endregion

		#region blok2
		
		/// <summary>
		/// 10. Наличие просроченных платежей по финансированию (0 - нет, 1 - есть)
		/// </summary>
		public bool? IsHasDebt { get; set; }
		
		/// <summary>
		/// 10. Наличие просроченных платежей по финансированию (0 - нет, 1 - есть) Строковая версия
		/// </summary>
		public string IsHasDebtStr
		{
			get
			{
				// Three-state output: null gives empty, false gives "0", true gives "1". The
				// derived debt sums compare against this "1", so changing the output text changes
				// them too.
				if (!IsHasDebt.HasValue)
				{
					return "";
				}
				if (!IsHasDebt.Value)
				{
					return "0";
				}
				return "1";
			}
		}

		/// <summary>
		/// 11. Сумма на дату передачи в ВВВ (Обязательно к заполнению при наличии значения в поле 10, в случае просрочки срока оплаты основного долга/процентов или В процессе формирования) 
		/// </summary>
		public decimal? SumOfDebtAtDateTransferOfFinancing { get; set; }

		/// <summary>
		/// 11. Сумма на дату передачи в ВВВ (Обязательно к заполнению при наличии значения в поле 10, в случае просрочки срока оплаты основного долга/процентов или В процессе формирования) Строковая версия
		/// </summary>
		public string SumOfDebtAtDateTransferOfFinancingStr
		{
			get
			{
				return  !SumOfDebtAtDateTransferOfFinancing.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumOfDebtAtDateTransferOfFinancing, 2),true);
			}
		}

		/// <summary>
		/// Наличие последнего платежа (0 - нет, 1 - есть)
		/// </summary>
		public bool? IsHasLastPayment { get; set; }

		/// <summary>
		/// Наличие последнего платежа (0 - нет, 1 - есть) Строковая версия
		/// </summary>
		public string IsHasLastPaymentStr
		{
			get
			{
				if (!IsHasLastPayment.HasValue)
				{
					return "";
				}
				if (!IsHasLastPayment.Value)
				{
					return "0";
				}
				return "1";
			}
		}

		/// <summary>
		/// Сумма просроченной задолженности на дату передачи в ВВВ
		/// </summary>
		public decimal? SumDebt
		{
			get
			{
				// Only a true IsHasDebt gives a value. Null or false gives null, and SumDebtStr is
				// then empty. A null part counts as zero, so 100.50 in SumUrgenDebt and null in
				// SumOverdueDebt give 100.50.
				return  IsHasDebtStr=="1" ? (SumUrgenDebt ?? decimal.Zero) + (SumOverdueDebt ?? decimal.Zero) : (decimal?) null; 
			}
		}

		/// <summary>
		/// Сумма просроченной задолженности на дату передачи в ВВВ Строковая версия
		/// </summary>
		public string SumDebtStr
		{
			get
			{
				return  !SumDebt.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumDebt, 2),true); 
			}
		}
		
		/// <summary>
		/// 12. Сумма просроченного основного долга на дату передачи в ВВВ
		/// </summary>
		public decimal? SumDebtPrincipal
		{
			get
			{
				// Same rule as SumDebt: null unless IsHasDebt is true, with missing parts counted
				// as zero. The setter-backed parts are still exported on their own, even when this
				// sum is null.
				return  IsHasDebtStr=="1" ? (SumUrgenDebtPrincipal ?? decimal.Zero) + (SumOverdueDebtPrincipal ?? decimal.Zero) : (decimal?) null; 
			}
		}
				
		/// <summary>
		/// 12. Сумма просроченного основного долга на дату передачи в ВВВ (Обязательно к заполнению при наличии значения в поле 10, при этом на дату передачи в ВВВ имеется сумма просроченного основного долга)
		/// </summary>
		public decimal? SumUrgenDebtPrincipal { get; set; }

		/// <summary>
		/// 12. Сумма просроченного основного долга Строковая версия
		/// </summary>
		public string SumUrgenDebtPrincipalStr
		{
			get
			{
				return  !SumUrgenDebtPrincipal.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumUrgenDebtPrincipal, 2),true); 
			}
		}

		/// <summary>
		/// 12. Сумма просроченного основного долга на дату передачи в ВВВ (Обязательно к заполнению при наличии значения в поле 10, при этом на дату передачи в ВВВ имеется сумма просроченного основного долга) Строковая версия
		/// </summary>
		public string SumDebtPrincipalStr
		{
			get
			{
				return  !SumDebtPrincipal.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumDebtPrincipal, 2),true); 
			}
		}

		/// <summary>
		/// 13. Сумма просроченных процентов на дату передачи в ВВВ
		/// </summary>
		public decimal? SumDebtPercent
		{
			get
			{
				// Null unless IsHasDebt is true. Both percent parts are summed with null taken as
				// zero, so a flag with no amounts gives 0 and outputs "0,00", not an empty string.
				return  IsHasDebtStr=="1" ? (SumUrgenDebtPercent ?? decimal.Zero) + (SumOverdueDebtPercent ?? decimal.Zero) : (decimal?) null; 
			}
		}
		
		/// <summary>
		/// 13. Сумма просроченных процентов на дату передачи в ВВВ (Обязательно к заполнению при наличии значения в поле 10, при этом на дату передачи в ВВВ имеется сумма просроченных процентов)
		/// </summary>
		public decimal? SumUrgenDebtPercent { get; set; }

		/// <summary>
		/// 13. Сумма просроченных процентов Строковая версия
		/// </summary>
		public string SumUrgenDebtPercentStr
		{
			get
			{
				return  !SumUrgenDebtPercent.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumUrgenDebtPercent, 2),true);
			}
		}

		/// <summary>
		/// 13. Сумма просроченных процентов на дату передачи в ВВВ (Обязательно к заполнению при наличии значения в поле 10, при этом на дату передачи в ВВВ имеется сумма просроченных процентов) Строковая версия
		/// </summary>
		public string SumDebtPercentStr
		{
			get
			{
				return  !SumDebtPercent.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumDebtPercent, 2),true);
			}
		}

		/// <summary>
		/// 14. Сумма иной суммы на дату передачи в ВВВ
		/// </summary>
		public decimal? SumDebtOther
		{
			get
			{
				// Comparing the string form keeps this in line with the other derived sums: only a
				// true IsHasDebt passes, and null or false gives null.
				if (IsHasDebtStr != "1")
				{
					return null;
				}
				
				return (SumUrgenDebtOther ?? decimal.Zero) + (SumOverdueDebtOther ?? decimal.Zero);
			}
		}
		
		/// <summary>
		/// 14. Сумма иной суммы на дату передачи в ВВВ (Обязательно к заполнению при наличии значения в поле 10, при этом на дату передачи в ВВВ имеется сумма иной задолженности)
		/// </summary>
		public decimal? SumUrgenDebtOther { get; set; }

		/// <summary>
		/// 14. Сумма иной задолженности Строковая версия
		/// </summary>
		public string SumUrgenDebtOtherStr
		{
			get
			{
				return  !SumUrgenDebtOther.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumUrgenDebtOther, 2),true);
			}
		}

		/// <summary>
		/// 14. Сумма иной суммы на дату передачи в ВВВ (Обязательно к заполнению при наличии значения в поле 10, при этом на дату передачи в ВВВ имеется сумма иной задолженности) Строковая версия
		/// </summary>
		public string SumDebtOtherStr
		{
			get
			{
				return  !SumDebtOther.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumDebtOther, 2),true);
			}
		}
		#endregion
		
		#region blok3
		
		/// <summary>
		/// 15. Дата расчета на дату передачи в ВВВ (Обязательно к заполнению при наличии значения в поле 10)
		/// </summary>
		public DateTime SettlementDate { get; set; }= DateTime2.MinSystemDate;
		
		/// <summary>
		/// 15. Дата расчета на дату передачи в ВВВ (Обязательно к заполнению при наличии значения в поле 10) Строковая версия
		/// </summary>
		public string SettlementDateStr
		{
			get
			{
				var res = "";
				if (SettlementDate > DateTime2.MinSystemDate)
				{
					res = SettlementDate.ToShortDateString();
				}
				return res;
			}
		}

		/// <summary>
		/// 16. Наличие у клиента непогашенного грейс-периода на дату передачи в ВВВ
		/// </summary>
		public bool? IsHasUnconfirmedGracePeriod{ get; set; }

		/// <summary>
		/// 16. Наличие у клиента непогашенного грейс-периода на дату передачи в ВВВ Строковая версия
		/// </summary>
		public string IsHasUnconfirmedGracePeriodStr
		{
			get
			{
				if (!IsHasUnconfirmedGracePeriod.HasValue)
				{
					return "";
				}
				if (!IsHasUnconfirmedGracePeriod.Value)
				{
					return "0";
				}
				return "1";
			}
		}

		/// <summary>
		/// 17. Дата начала периода просроченной задолженности по выплате суммы основного долга по финансированию (Обязательно к заполнению при наличии значения в поле 12)
		/// </summary>
		public DateTime DateUrgenDebt { get; set; }= DateTime2.MinSystemDate;
		
		/// <summary>
		/// 17. Дата начала периода просроченной задолженности по выплате суммы основного долга по финансированию (Обязательно к заполнению при наличии значения в поле 12) Строковая версия
		/// </summary>
		public string DateUrgenDebtStr
		{
			get
			{
				var res = "";
				if (DateUrgenDebt > DateTime2.MinSystemDate)
				{
					res = DateUrgenDebt.ToShortDateString();
				}
				return res;
			}
		}

		/// <summary>
		/// 18. Наличие у клиента непогашенного долга по погашению процентов в течении грейс-периода (0 - нет, 1 - есть) (Обязательно к заполнению при наличии значения в поле 13)
		/// </summary>
		public bool? IsHasLastPaymentUrgenDebt { get; set; }

		/// <summary>
		/// 18. Наличие у клиента непогашенного долга по погашению процентов в течении грейс-периода (0 - нет, 1 - есть) (Обязательно к заполнению при наличии значения в поле 13) Строковая версия
		/// </summary>
		public string IsHasLastPaymentUrgenDebtStr
		{
			get
			{
				if (!IsHasLastPaymentUrgenDebt.HasValue)
				{
					return "";
				}
				if (!IsHasLastPaymentUrgenDebt.Value)
				{
					return "0";
				}
				return "1";
			}
		}

		/// <summary>
		/// 19. Сумма основного долга просрочки (Обязательно к заполнению при наличии значения в полях 12, 13 и (или) 14)
		/// </summary>
		public decimal? SumUrgenDebt { get; set; }
		
		/// <summary>
		/// 19. Сумма основного долга просрочки (Обязательно к заполнению при наличии значения в полях 12, 13 и (или) 14) Строковая версия
		/// </summary>
		public string SumUrgenDebtStr
		{
			get
			{
				return  !SumUrgenDebt.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumUrgenDebt, 2),true);
			}
		}
		
		/// <summary>
		/// 20. Итого, в том числе просроченный основной долг/проценты/иное (Обязательно к заполнению при наличии значения в полях 19 и при отсутствии значений в полях 7 и 8)
		/// </summary>
		public decimal? TotalSum { get; set; }

		/// <summary>
		/// 20. Итого, в том числе просроченный основной долг/проценты/иное (Обязательно к заполнению при наличии значения в полях 19 и при отсутствии значений в полях 7 и 8) Строковая версия
		/// </summary>
		public string TotalSumStr
		{
			get
			{
				return  !TotalSum.HasValue ? "" : ToNbkiSum(Math.Round((decimal) TotalSum, 2),true);
			}
		}

		/// <summary>
		/// 21. Дата возникновения просрочки/дата начала периода непогашенного грейс-периода на дату передачи в ВВВ (Обязательно к заполнению при наличии значения в полях 12, 13 и (или) 14. В случае если срок займа отсутствует, дата возникновения просрочки используется как дата последнего дня в выборке)
		/// </summary>
		public DateTime SettlementDateUrgenDebt { get; set; }= DateTime2.MinSystemDate;

		/// <summary>
		/// 21. Дата возникновения просрочки/дата начала периода непогашенного грейс-периода на дату передачи в ВВВ (Обязательно к заполнению при наличии значения в полях 12, 13 и (или) 14. В случае если срок займа отсутствует, дата возникновения просрочки используется как дата последнего дня в выборке) Строковая версия
		/// </summary>
		public string SettlementDateUrgenDebtStr
		{
			get
			{
				var res = "";
				if (SettlementDateUrgenDebt > DateTime2.MinSystemDate)
				{
					res = SettlementDateUrgenDebt.ToShortDateString();
				}
				return res;
			}
		}

		#endregion
		
		#region blok4

		/// <summary>
		/// 22. Дата начала периода просроченной задолженности по выплате суммы по операции (Обязательно к заполнению при наличии значений в полях 24, 25 и (или) 26)
		/// </summary>
		public DateTime DateOverdueDebt { get; set; } = DateTime2.MinSystemDate;
		
		/// <summary>
		/// 22. Дата начала периода просроченной задолженности по выплате суммы по операции (Обязательно к заполнению при наличии значений в полях 24, 25 и (или) 26) Строковая версия
		/// </summary>
		public string DateOverdueDebtStr
		{
			get
			{
				var res = "";
				if (DateOverdueDebt > DateTime2.MinSystemDate)
				{
					res = DateOverdueDebt.ToShortDateString();
				}
				return res;
			}
		}

		/// <summary>
		/// 23. Наличие у клиента непогашенного долга по последнему ежемесячному платежу на дату передачи в ВВВ (0 - нет, 1 - есть) (Обязательно к заполнению при наличии значения в полях 20 и 22)
		/// </summary>
		public bool? IsHasLastPaymentOverdueDebt { get; set; }

		/// <summary>
		/// 23. Наличие у клиента непогашенного долга по последнему ежемесячному платежу на дату передачи в ВВВ (0 - нет, 1 - есть) (Обязательно к заполнению при наличии значения в полях 20 и 22) Строковая версия
		/// </summary>
		public string IsHasLastPaymentOverdueDebtStr
		{
			get
			{
				if (!IsHasLastPaymentOverdueDebt.HasValue)
				{
					return "";
				}
				if (!IsHasLastPaymentOverdueDebt.Value)
				{
					return "0";
				}
				return "1";
			}
		}

		/// <summary>
		/// 24. Сумма просрочки до 30 дней вкл. по операции
		/// </summary>
		public decimal? SumOverdueDebt { get; set; }

		/// <summary>
		/// 24. Сумма просрочки до 30 дней вкл. по операции Строковая версия
		/// </summary>
		public string SumOverdueDebtStr
		{
			get
			{
				return  !SumOverdueDebt.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumOverdueDebt, 2),true);
			}
		}

		/// <summary>
		/// 25. Сумма просрочки до 30 дней вкл. по основному долгу
		/// </summary>
		public decimal? SumOverdueDebtPrincipal { get; set; }

		/// <summary>
		/// 25. Сумма просрочки до 30 дней вкл. по основному долгу Строковая версия
		/// </summary>
		public string SumOverdueDebtPrincipalStr
		{
			get
			{
				return  !SumOverdueDebtPrincipal.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumOverdueDebtPrincipal, 2),true);
			}
		}

		/// <summary>
		/// 26. Сумма просрочки до 30 дней вкл. по процентам
		/// </summary>
		public decimal? SumOverdueDebtPercent { get; set; }

		/// <summary>
		/// 26. Сумма просрочки до 30 дней вкл. по процентам Строковая версия
		/// </summary>
		public string SumOverdueDebtPercentStr
		{
			get
			{
				return  !SumOverdueDebtPercent.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumOverdueDebtPercent, 2),true);
			}
		}

		/// <summary>
		/// 27. Сумма просрочки до 30 дней вкл. по иной сумме
		/// </summary>
		public decimal? SumOverdueDebtOther { get; set; }

		/// <summary>
		/// 27. Сумма просрочки до 30 дней вкл. по иной сумме Строковая версия
		/// </summary>
		public string SumOverdueDebtOtherStr
		{
			get
			{
				return  !SumOverdueDebtOther.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumOverdueDebtOther, 2),true);
			}
		}

		/// <summary>
		/// 28. Дата расчета задолженности на дату передачи в ВВВ (Обязательно к заполнению при наличии значений в полях 24, 25 и (или) 26)
		/// </summary>
		public DateTime SettlementDateOverdueDebt { get; set; }= DateTime2.MinSystemDate;
		
		/// <summary>
		/// 28. Дата расчета задолженности на дату передачи в ВВВ (Обязательно к заполнению при наличии значений в полях 24, 25 и (или) 26) Строковая версия
		/// </summary>
		public string SettlementDateOverdueDebtStr
		{
			get
			{
				var res = "";
				if (SettlementDateOverdueDebt > DateTime2.MinSystemDate)
				{
					res = SettlementDateOverdueDebt.ToShortDateString();
				}
				return res;
			}
		}
		
		/// <summary>
		/// 29. Дата последнего изменения суммы просроченного основного долга (Обязательно к заполнению при наличии значения в полях 24 и 25)
		/// </summary>
		public DateTime LastDateOverdueDebtPrincipal { get; set; }= DateTime2.MinSystemDate;

		/// <summary>
		/// 29. Дата последнего изменения суммы просроченного основного долга (Обязательно к заполнению при наличии значения в полях 24 и 25) Строковая версия
		/// </summary>
		public string LastDateOverdueDebtPrincipalStr
		{
			get
			{
				var res = "";
				if (LastDateOverdueDebtPrincipal > DateTime2.MinSystemDate)
				{
					res = LastDateOverdueDebtPrincipal.ToShortDateString();
				}
				return res;
			}
		}
		
		/// <summary>
		/// 30. Дата последнего изменения суммы просроченных процентов (Обязательно к заполнению при наличии значения в полях 24 и 26)
		/// </summary>
		public DateTime LastDateOverdueDebtPercent { get; set; }= DateTime2.MinSystemDate;

		/// <summary>
		/// 30. Дата последнего изменения суммы просроченных процентов (Обязательно к заполнению при наличии значения в полях 24 и 26)
		/// </summary>
		public string LastDateOverdueDebtPercentStr
		{
			get
			{
				var res = "";
				if (LastDateOverdueDebtPercent > DateTime2.MinSystemDate)
				{
					res = LastDateOverdueDebtPercent.ToShortDateString();
				}
				return res;
			}
		}

		/// <summary>
		/// 31. Дата / месяц и год передачи информации 31
		/// </summary>
		public DateTime OperationHeaderDate { get; set; }= DateTime2.MinSystemDate;
		
		/// <summary>
		/// 31. Дата / месяц и год передачи информации 31  / месяц и год передачи информации Строковая версия
		/// </summary>
		public string OperationHeaderDateStr
		{
			get
			{
				var res = "";
				if (OperationHeaderDate > DateTime2.MinSystemDate)
				{
					res = OperationHeaderDate.ToShortDateString();
				}
				return res;
			}
		}

		/// <summary>
		/// 32. Дата последнего платежа (Обязательно к заполнению при наличии значения в поле 33)
		/// </summary>
		public DateTime DateOfLastPayment { get; set; }= DateTime2.MinSystemDate;

		/// <summary>
		/// 32. Дата последнего платежа (Обязательно к заполнению при наличии значения в поле 33) Строковая версия
		/// </summary>
		public string DateOfLastPaymentStr
		{
			get
			{
				var res = "";
				if (DateOfLastPayment > DateTime2.MinSystemDate)
				{
					res = DateOfLastPayment.ToShortDateString();
				}

                // The date of the last payment is dropped when the last payment sum is null or
                // zero, so a nonzero SumOfLastPayment is needed before this field is ever filled,
                // even when DateOfLastPayment is set.
                if (!String.IsNullOrEmpty(res))
                {
                    if (!SumOfLastPayment.HasValue || SumOfLastPayment.Value == decimal.Zero)
                    {
                        res = "";
                    }
                }

                return res;
			}
		}
		
		/// <summary>
		/// 33. Сумма последнего платежа по ежемесячному платежу
		/// </summary>
		public decimal? SumOfLastPayment { get; set; }

		/// <summary>
		/// 33. Сумма последнего платежа по ежемесячному платежу Строковая версия
		/// </summary>
		public string SumOfLastPaymentStr
		{
			get
			{
				return  !SumOfLastPayment.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumOfLastPayment, 2),true);
			}
		}
		
		/// <summary>
		/// 34. Сумма последнего платежа по основному долгу по ежемесячному платежу  
		/// </summary>
		public decimal? SumOfLastPaymentMainDebt { get; set; }

		/// <summary>
		/// 34. Сумма последнего платежа по основному долгу по ежемесячному платежу Строковая версия
		/// </summary>
		public string SumOfLastPaymentMainDebtStr
		{
			get
			{
				return  !SumOfLastPaymentMainDebt.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumOfLastPaymentMainDebt, 2),true);
			}
		}
		
		/// <summary>
		/// 35. Сумма последнего платежа по процентам по ежемесячному платежу
		/// </summary>
		public decimal? SumOfLastPaymentPercent { get; set; }

		/// <summary>
		/// 35. Сумма последнего платежа по процентам по ежемесячному платежу Строковая версия
		/// </summary>
		public string SumOfLastPaymentPercentStr
		{
			get
			{
                return  !SumOfLastPaymentPercent.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumOfLastPaymentPercent, 2),true);
			}
		}
		
		/// <summary>
		/// 36. Сумма последнего платежа по иной сумме по ежемесячному платежу 
		/// </summary>
		public decimal? SumOfLastPaymentOther { get; set; }

		/// <summary>
		/// 36. Сумма последнего платежа по иной сумме по ежемесячному платежу  Строковая версия
		/// </summary>
		public string SumOfLastPaymentOtherStr
		{
			get
			{
				return  !SumOfLastPaymentOther.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumOfLastPaymentOther, 2),true);
			}
		}

		/// <summary>
		/// 37. Сумма всех последующих платежей по ежемесячному платежу
		/// </summary>
		public decimal? SumOfAllPayments { get; set; }

		/// <summary>
		/// 37. Сумма всех последующих платежей по ежемесячному платежу Строковая версия
		/// </summary>
		public string SumOfAllPaymentsStr
		{
			get
			{
				return  !SumOfAllPayments.HasValue ? "" : ToNbkiSum(Math.Round((decimal) SumOfAllPayments, 2),true);
			}
		}
		
		/// <summary>
		/// 38. Сумма всех последующих платежей по основному долгу по ежемесячному платежу
		/// </summary>
		public decimal? AmountOfPaymentsMadeOnPrincipalDebt{ get; set; }

		/// <summary>
		/// 38. Сумма всех последующих платежей по основному долгу по ежемесячному платежу Строковая версия
		/// </summary>
		public string AmountOfPaymentsMadeOnPrincipalDebtStr
		{
			get
			{
				return  !AmountOfPaymentsMadeOnPrincipalDebt.HasValue ? "" : ToNbkiSum(Math.Round((decimal) AmountOfPaymentsMadeOnPrincipalDebt, 2),true);
			}
		}
		
		/// <summary>
		/// 39. Сумма всех последующих платежей по процентам по ежемесячному платежу
		/// </summary>
		public decimal? AmountOfPaymentsMadeOnPercent { get; set; }

		/// <summary>
		/// 39. Сумма всех последующих платежей по процентам по ежемесячному платежу Строковая версия
		/// </summary>
		public string AmountOfPaymentsMadeOnPercentStr
		{
			get
			{
				return  !AmountOfPaymentsMadeOnPercent.HasValue ? "" : ToNbkiSum(Math.Round((decimal) AmountOfPaymentsMadeOnPercent, 2),true);
			}
		}
		
		/// <summary>
		/// 40. Сумма всех последующих платежей по иной сумме по ежемесячному платежу
		/// </summary>
		public decimal? AmountOfPaymentsMadeOnOther { get; set; }

		/// <summary>
		/// 40. Сумма всех последующих платежей по иной сумме по ежемесячному платежу Строковая версия
		/// </summary>
		public string AmountOfPaymentsMadeOnOtherStr
		{
			get
			{
				return  !AmountOfPaymentsMadeOnOther.HasValue ? "" : ToNbkiSum(Math.Round((decimal) AmountOfPaymentsMadeOnOther, 2),true);
			}
		}

		/// <summary>
		/// 41. Код платежа (Обязательно к заполнению при наличии значения в полях 12, 13, 14 и 19)
		/// </summary>
		public int CodePayment { get; set; }
        
		/// <summary>
		/// 42. Код состояния (Обязательно к заполнению при наличии значения в поле 34)
		/// 1	До востребования
		/// 2	Просрочен
		/// </summary>
		public int CodeDueDate { get; set; }
		
		/// <summary>
		/// 43. Длительность задержки в соответствии с графиком погашения, дней (Обязательно к заполнению при наличии значения в поле 34)
		/// </summary>
		public int DurationOfDelay { get; set; }

		/// <summary>
		/// 44. Среднемесячный платеж (Заполняется, если значение в поле 5 равно 1, 2 или 3) 
		/// </summary>
		public decimal? AverageMonthlyPayment{ get; set; }
		
		/// <summary>
		/// 44. Среднемесячный платеж (Заполняется, если значение в поле 5 равно 1, 2 или 3) Строковая версия
		/// </summary>
		public string AverageMonthlyPaymentStr
		{
			get
			{
				// Rounded to whole units first and passed with requiredTwoCharacters false, so
				// 1234.56 becomes "1235" with no kopecks, while every other sum in the class is
				// forced to show two decimal places.
				return  !AverageMonthlyPayment.HasValue ? "" : ToNbkiSum(Math.Round((decimal) AverageMonthlyPayment, 0),false);
			}
		}

		/// <summary>
		/// 45. Дата расчета среднемесячного платежа (Обязательно к заполнению при наличии значения в поле 25)
		/// </summary>
		public DateTime DateOfCalculationAverageMonthlyPayment { get; set; }= DateTime2.MinSystemDate;

		/// <summary>
		/// 45. Дата расчета среднемесячного платежа (Обязательно к заполнению при наличии значения в поле 25) Строковая версия
		/// </summary>
		public string DateOfCalculationAverageMonthlyPaymentStr
		{
			get
			{
               return DateOfCalculationAverageMonthlyPayment <=DateTime2.MinSystemDate? System.DateTime.Now.ToShortDateString():DateOfCalculationAverageMonthlyPayment.ToShortDateString();
			}
		}
		#endregion
		
		#region blok7
		/// <summary>
		/// 46. Код основания закрытия операции (Обязательно к заполнению при наличии значения в поле 50)
		/// </summary>
		public int CodeTermaination { get;set;}
		
		/// <summary>
		/// 46. Код основания закрытия операции (Обязательно к заполнению при наличии значения в поле 50) Строковая версия
		/// </summary>
		public string CodeTermainationStr
		{
			get
			{
				// Zero and negative codes count as unset and give an empty string. Only positive
				// codes are written.
				return  CodeTermaination <= 0 ? "" : CodeTermaination.ToString();
			}
		}

		/// <summary>
		/// 47. Дата закрытия операции (Обязательно к заполнению при наличии значения в поле 46)
		/// </summary>
		public DateTime DateTermination { get; set; }= DateTime2.MinSystemDate;

		/// <summary>
		/// 47. Дата закрытия операции (Обязательно к заполнению при наличии значения в поле 46)
		/// </summary>
		public string DateTerminationStr
		{
			get
			{
				var res = "";
				if (DateTermination > DateTime2.MinSystemDate)
				{
					res = DateTermination.ToShortDateString();
				}
				return res;
			}
		}
		#endregion
	}
}
