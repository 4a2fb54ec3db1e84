/*
 * Turns pawn-loan business events into ordered lists of outgoing messages, with a parallel list of
 * AscortLog rows for inspection. The events are opening, schedule accruals, extension or
 * prolongation, sale of the pledge, payment, closing, opening-balance load and period-end
 * interest. Most Build… methods first resolve the primary contract (the last entry of
 * ParentContractsIds when the contract has a parent), then call Get… helpers that flatten
 * contracts, clients, schedules, collaterals and operations into DTOs with string IDs and yyyyMMdd
 * dates. Each builder numbers messages with a local msgID counter starting at 1, but assembles the
 * returned list afterwards in its own order, which can differ from that numbering. Messages refer
 * to one another through derived IDs such as "loan_", "PawnAgrreement_" and "pamentGraph_" plus
 * the contract ID, and GetOriginalClosedDate supplies the planned closing and pay dates used
 * throughout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using OBBELOR.Libs;
using OBBELOR.Libs.Text;
using static RennoLio.Dogovor;
using Newtonsoft.Json;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dictionaries.VirtualDictionaries;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Utils;
using DRADELIN.Services.Ascort;
using Config = DRADELIN.Base.Config;
using PaymentGraphInfo = DRADELIN.Services.Ascort.PaymentGraphInfo;
using PaymentObjectTypes = DRADELIN.Services.Ascort.PaymentObjectTypes;

namespace DRADELIN.Common.Services.Ascort
{
    /// <summary>
    /// Holds no fields other than constants, so its methods depend only on their arguments, the
    /// objects they load and static Config values such as RegKey and the date formats; one instance
    /// can be shared or made per call.
    /// </summary>
    public class AscortFactory
    {
        /// <summary>
        /// Every date inside the outgoing DTOs is written with this pattern: four-digit year,
        /// two-digit month, two-digit day, no separators. IDs and log text elsewhere use
        /// Config.DefaultDateFormat, dd.MM.yyyy or dd-MM-yyyy instead, so a date taken from an ID
        /// is not in the DTO format.
        /// </summary>
        public const string AscortDateFormat = "yyyyMMdd";

        public const string SourceCashTitle = "наличные";
        /// <summary>
        /// GetSourceTitle tests the formatted payment form with StartsWith against this word, so
        /// every bank-type title is caught by that check whatever branch suffix it carries.
        /// </summary>
        public const string SourceBankTitle = "банк";

        #region создание объектов выгрузки

        /// <summary>
        /// Builds the pawn-object message body for a contract's main collateral. ID, Client and
        /// SimpleInfo all derive from the primary contract, and the type label is chosen from
        /// CollateralType. A null collateral still yields a complete object named "без залога" with
        /// an amount of 0.
        /// </summary>
        public LoanerPawnObject GetLoanerPawnObject(DogovorInfo primaryContract,
            ClientInfo client, CollateralBase collateral)
        {
            LoanerPawnObject msgData = new LoanerPawnObject();
            // "loan_" + ID is also the pawn object ID in sale messages, so the prefixes must stay
            // in step.
            msgData.ID = "loan_" + primaryContract.ID;
            msgData.Name = collateral?.Name ?? "без залога";
            msgData.Client = primaryContract.ClientId.ToString();
            // Only a collateral with a non-null type reaches the switch; a null collateral, a null
            // type and the default case all end on "Прочее", so PawnObjectType is set on every
            // path.
            if (collateral?.CollateralType != null)
            {
                switch (collateral.CollateralType)
                {
                    case CollateralTypes.Auto:
                        msgData.PawnObjectType = "Движимое имущество";
                        break;
                    case CollateralTypes.Electronics:
                        msgData.PawnObjectType = "Электроника и бытовая техника";
                        break;
                    case CollateralTypes.Jewelery:
                        msgData.PawnObjectType = "Ювелирные украшения";
                        break;
                    case CollateralTypes.Other:
                        msgData.PawnObjectType = "Прочее";
                        break;
                    case CollateralTypes.Realty:
                        msgData.PawnObjectType = "Недвижимость";
                        break;
                    case CollateralTypes.Watch:
                        msgData.PawnObjectType = "Часы";
                        break;
                    default:
                        msgData.PawnObjectType = "Прочее";
                        break;
                }
            }
            else
            {
                msgData.PawnObjectType = "Прочее";
            }
            // SimpleInfo repeats the ID together with the evaluation amount. The opening,
            // extension and opening-balance builders copy it into the PawnObjects list of their
            // pawn agreements, and that is how an agreement points at this object.
            msgData.SimpleInfo = new LoanerPawnObjectSImpleInfo();
            msgData.SimpleInfo.ID = msgData.ID;
            // The amount is the collateral's EvaluationValue, not the loan sum: a pledge valued at
            // 20000 on a 10000 loan reports 20000.
            msgData.SimpleInfo.Amount = (collateral != null) ? collateral.EvaluationValue : 0;
            return msgData;
        }

        /// <summary>
        /// Renders ContractStateLog records, as filled by the opening-balance and period-end
        /// builders, into semicolon-separated text. A single header line comes first, then one line
        /// per record in list order; an empty list returns only the header.
        /// </summary>
        public string ExportStateLogToCsv(List<ContractStateLog> states)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // The header must keep the same column count and order as the row built below.
            stringBuilder.AppendLine("операция;id;договор;создан;дней;просрочка;предоплата;номер продления;дата продления;продлен с;продлен по;тело;процент;дата оплаты процента;пусто;о.дней;о.просрочка;о.предоплата;о.номер продления;о.дата продления;о.продлен с;о.продлен по;о.процент;");
            foreach (var operation in states)
            {
                // Each value is appended with a trailing ";" and nothing is quoted, so a value
                // goes into its cell verbatim and every row ends with a separator, like the header
                // does.
                var str = "";
                str += operation.Operation + ";";
                str += operation.Id + ";";
                str += operation.Number + ";";
                str += operation.CreationDate.ToString(Config.DefaultDateFormat) + ";";
                str += operation.CountUsingDays + ";";
                str += operation.CountDaysInOverdue + ";";
                // Anything other than true prints "нет".
                str += (operation.ExtendPrepayment == true ? "да" : "нет") + ";";
                str += operation.ExtendNumber + ";";
                // A date at or before DateTime2.MinSystemDate counts as unset and leaves an empty
                // cell, so the column count stays the same whether or not the record had a
                // prolongation.
                str += (operation.ExtendDate > DateTime2.MinSystemDate ? operation.ExtendDate.ToString(Config.DefaultDateFormat) : "") + ";";
                str += (operation.ExtendFrom > DateTime2.MinSystemDate ? operation.ExtendFrom.ToString(Config.DefaultDateFormat) : "") + ";";
                str += (operation.ExtendTo > DateTime2.MinSystemDate ? operation.ExtendTo.ToString(Config.DefaultDateFormat) : "") + ";";
                str += operation.BodySum + ";";
                str += operation.PercentSum + ";";
                str += (operation.PercentPayDate > DateTime2.MinSystemDate ? operation.PercentPayDate.ToString(Config.DefaultDateFormat) : "") + ";";
                // Fills the empty separator column between current and original values.
                str += "        ;";
                //оригинальные значения
                str += operation.OriginalCountUsingDays + ";";
                str += operation.OriginalCountDaysInOverdue + ";";
                str += (operation.OriginalExtendPrepayment == true ? "да" : "нет") + ";";
                str += operation.OriginalExtendNumber + ";";
                str += (operation.OriginalExtendDate > DateTime2.MinSystemDate ? operation.ExtendDate.ToString(Config.DefaultDateFormat) : "") + ";";
                str += (operation.OriginalExtendFrom > DateTime2.MinSystemDate ? operation.ExtendFrom.ToString(Config.DefaultDateFormat) : "") + ";";
                str += (operation.OriginalExtendTo > DateTime2.MinSystemDate ? operation.ExtendTo.ToString(Config.DefaultDateFormat) : "") + ";";
                str += operation.OriginalPercentSum + ";";

                // AppendLine adds the environment's line terminator after each row, in the same
                // way as after the header.
                stringBuilder.AppendLine(str);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Renders AscortLog rows into semicolon-separated text. The columns are a 1-based row
        /// counter, the client, the operation, the primary and current contracts with their planned
        /// closing dates, and the original sum. After these come whatever columns the message's own
        /// ToCsvFormat adds.
        /// </summary>
        public string ExportLogToCsv(List<AscortLog> messagesLog)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // counter numbers log rows from 1 regardless of each message's own MsgID, so the first
            // column is the row position and not a message number.
            int counter = 1;
            stringBuilder.AppendLine("#;клиент;операция;операция инфо;оригинальный;закрытие-план;текущий;закрытие-план;оригинальная сумма;");
            foreach (var itemLog in messagesLog)
            {
                var str = counter + ";";
                // A null client still writes an empty cell, so the following columns keep their
                // place.
                if (itemLog.Client != null)
                {
                    str += itemLog.Client.DisplayName + ";";
                }
                else
                {
                    str += ";";
                }
                if (itemLog.Operation != null)
                {
                    str += itemLog.Operation.OperationTypeTitle + ";";
                    // The operation info cell joins ID and accounting date, e.g. "123, " followed
                    // by the date in Config.DefaultDateFormat.
                    str += itemLog.Operation.Id + ", " + itemLog.Operation.AccountingDate.ToString(Config.DefaultDateFormat) + ";";
                }
                else
                {
                    str += ";";
                }
				// Both contracts and their planned closing dates are read from the log row. The
				// dates were stored when the row was built, so they show what
				// GetOriginalClosedDate returned at that time.
				if (itemLog.PrimaryContract != null)
				{
					str += itemLog.PrimaryContract.StringNumber + ";";
					// This closing date uses the fixed dd.MM.yyyy pattern rather than
					// Config.DefaultDateFormat, so this column does not follow configuration.
					str += itemLog.PrimaryContractOriginalClosedDate.ToString("dd.MM.yyyy") + ";";
				}
				else
				{
					// Two empty cells take the place of number and closing date when the primary
					// contract is absent.
					str += ";";
					str += ";";
				}
                if (itemLog.Contract != null)
                {
                    str += itemLog.Contract.StringNumber + ";";
                    str += itemLog.ContractOriginalClosedDate.ToString("dd.MM.yyyy") + ";";
                }
                else
                {
                    str += ";";
                    str += ";";
                }
				// Only some builders set OriginalSum (the cumulative interest before subtraction);
				// this cell prints whatever value the row carries.
				str += itemLog.OriginalSum + ";";

                // Message types not listed here add no detail columns to the log row.
                if (itemLog.Msg != null)
                {
                    // Each branch tests the runtime type and calls that type's ToCsvFormat. The
                    // first matching test wins, which matters only if one of these message types
                    // derives from another.
                    if (itemLog.Msg is ClientWtIdDocMsg)
                    {
                        ClientWtIdDocMsg msg = itemLog.Msg as ClientWtIdDocMsg;
                        str += msg.ToCsvFormat();
					} 
					else if (itemLog.Msg is AdditionalLoanAgreementMsg)
					{
						AdditionalLoanAgreementMsg msg = itemLog.Msg as AdditionalLoanAgreementMsg;
						str += msg.ToCsvFormat();
					}
					else if (itemLog.Msg is InterestCalculationMsg)
					{
						InterestCalculationMsg msg = itemLog.Msg as InterestCalculationMsg;
						str += msg.ToCsvFormat();
					}
                    else if (itemLog.Msg is InterestOpeningBalanceMsg)
                    {
                        InterestOpeningBalanceMsg msg = itemLog.Msg as InterestOpeningBalanceMsg;
                        str += msg.ToCsvFormat();
                    }
					else if (itemLog.Msg is IssueObjectMsg)
					{
						IssueObjectMsg msg = itemLog.Msg as IssueObjectMsg;
						str += msg.ToCsvFormat();
					}
					else if (itemLog.Msg is LoanerPawnAgreementMsg)
					{
						LoanerPawnAgreementMsg msg = itemLog.Msg as LoanerPawnAgreementMsg;
						str += msg.ToCsvFormat();
					}
					else if (itemLog.Msg is LoanerPawnObjectMsg)
					{
						LoanerPawnObjectMsg msg = itemLog.Msg as LoanerPawnObjectMsg;
						str += msg.ToCsvFormat();
					}
					else if (itemLog.Msg is PaymentScheduleMsg)
					{
						PaymentScheduleMsg msg = itemLog.Msg as PaymentScheduleMsg;
						str += msg.ToCsvFormat();
					}
					else if (itemLog.Msg is SecuredLoanAgreementMsg)
					{
						SecuredLoanAgreementMsg msg = itemLog.Msg as SecuredLoanAgreementMsg;
						str += msg.ToCsvFormat();
					}
					else if (itemLog.Msg is PaymentMsg)
					{
						PaymentMsg msg = itemLog.Msg as PaymentMsg;
						str += msg.ToCsvFormat();
					}
					else if (itemLog.Msg is PrePaymentMsg)
					{
						PrePaymentMsg msg = itemLog.Msg as PrePaymentMsg;
						str += msg.ToCsvFormat();
					}
					else if (itemLog.Msg is FullPaymentMsg)
					{
						FullPaymentMsg msg = itemLog.Msg as FullPaymentMsg;
						str += msg.ToCsvFormat();
					}
					else if (itemLog.Msg is FullEarlyPaymentMsg)
					{
						FullEarlyPaymentMsg msg = itemLog.Msg as FullEarlyPaymentMsg;
						str += msg.ToCsvFormat();
					}
					else if (itemLog.Msg is ClosedForeclosureSalePaymentMsg)
					{
						ClosedForeclosureSalePaymentMsg msg = itemLog.Msg as ClosedForeclosureSalePaymentMsg;
						str += msg.ToCsvFormat();
					}
                    else if (itemLog.Msg is AdditionalPawnAgreementMsg)
                    {
                        AdditionalPawnAgreementMsg msg = itemLog.Msg as AdditionalPawnAgreementMsg;
                        str += msg.ToCsvFormat();
                    }
                }

                // The row is written even when Msg is null or of an unlisted type, so every log
                // row appears and the counter stays equal to the line's position after the header.
                stringBuilder.AppendLine(str);
                counter += 1;
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Builds the schedule message for a contract without a stored payment graph. Only an
        /// OpenContract operation fills PaymentTable, with three rows. The first is the issue, a
        /// principal increase on the creation date; then come a single principal repayment and a
        /// single interest accrual, both on the planned closing date. Any other operation returns
        /// the header fields with an empty table and IsPrimary left unset.
        /// </summary>
        public PaymentGraphInfo GetPaymentGraphInfo(Operation currentOperation,
            DogovorInfo primaryContract, ClientInfo client)
        {
            PaymentGraphInfo paymentGraph = new PaymentGraphInfo();
            // GetContractData puts this same "pamentGraph_" prefix, spelling included, into
            // PaymentSchedule, so changing it here alone would break the link between the schedule
            // and the agreement.
            paymentGraph.ID = "pamentGraph_" + primaryContract.ID;
            paymentGraph.Date = primaryContract.CreationDate.ToString(AscortDateFormat);
            // Every DTO in this class names its branch as "filial_" plus FilialId, e.g.
            // "filial_12".
            paymentGraph.Dept = "filial_" + primaryContract.FilialId;
            paymentGraph.Client = primaryContract.ClientId.ToString();
            paymentGraph.Loan = primaryContract.ID.ToString();
            // TrueInterestCost is taken straight from the tariff's PSK.
            paymentGraph.TrueInterestCost = primaryContract.Tarif.PSK;
            paymentGraph.PaymentTable = new List<DRADELIN.Services.Ascort.PyamentGraphItem>();

            if (currentOperation.OperationType == OperationTypes.OpenContract)
            {
                paymentGraph.IsPrimary = true;
                PyamentGraphItem paymentRow = new PyamentGraphItem();
                paymentRow.date = primaryContract.CreationDate.ToString(AscortDateFormat);
                paymentRow.PaymentType = "УвеличениеОсновногоДолга";
                // The closing date is computed once, then reused as the end date of all three rows
                // and as the date of the repayment and interest rows.
                DateTime originalClosedDate = GetOriginalClosedDate(primaryContract);
                DateTime beginDate = DateTime2.MinSystemDate;
				// For this registry key the schedule period starts CountPeriods days before the
				// closing date instead of on the creation date.
				if (Config.RegKey.ToUpper() == "REG-KEY-PLACEHOLDER-1")
				{
					// Worked example: closing on the 31st with CountPeriods 30 gives a begin date
					// on the 1st. If the strict-period or plus-one-day flags shifted the closing
					// date, this begin date differs from the creation date by the same day.
					beginDate = originalClosedDate.AddDays(-1 * primaryContract.Tarif.CountPeriods);
				}
				else
				{
					beginDate = primaryContract.CreationDate;
				}
				paymentRow.beginDate = beginDate.ToString(AscortDateFormat);
                paymentRow.endDate = originalClosedDate.ToString(AscortDateFormat);
                // accBegin and accEnd repeat the period bounds, so each row's accrual period
                // equals its payment period.
                paymentRow.accBegin = paymentRow.beginDate;
                paymentRow.accEnd = paymentRow.endDate;
                // A single-payment schedule: the issued sum is the increase and the same sum is
                // repaid on the closing date.
                paymentRow.sum = currentOperation.Sum;
                paymentGraph.PaymentTable.Add(paymentRow);
                // A new row object is made for every entry because the list stores references;
                // reusing one object would leave all entries showing the last row's values.
                paymentRow = new PyamentGraphItem();
                paymentRow.date = originalClosedDate.ToString(AscortDateFormat);
                paymentRow.PaymentType = "ПогашениеОсновногоДолга";
				paymentRow.beginDate = beginDate.ToString(AscortDateFormat);
				paymentRow.endDate = originalClosedDate.ToString(AscortDateFormat);
                paymentRow.accBegin = paymentRow.beginDate;
                paymentRow.accEnd = paymentRow.endDate;
                // The repayment equals the operation sum, so 10000 issued gives a 10000 repayment
                // row; the contract's own sum is not read here.
                paymentRow.sum = currentOperation.Sum;
                paymentGraph.PaymentTable.Add(paymentRow);
                paymentRow = new PyamentGraphItem();
                paymentRow.date = originalClosedDate.ToString(AscortDateFormat);
                paymentRow.PaymentType = "НачислениеПроцентов";
				paymentRow.beginDate = beginDate.ToString(AscortDateFormat);
				paymentRow.endDate = originalClosedDate.ToString(AscortDateFormat);
                paymentRow.accBegin = paymentRow.beginDate;
				paymentRow.accEnd = paymentRow.endDate;
				// Planned interest is a single row on the closing date.
				paymentRow.sum = Convert.ToDouble(primaryContract.OriginalPercentSumSt);
				paymentGraph.PaymentTable.Add(paymentRow);
            }
            
            return paymentGraph;
        }

		/// <summary>
		/// Schedule-based version of GetPaymentGraphInfo. The issue row is built the same way, but
		/// repayment and interest rows come from the contract's stored schedule JSON, one pair per
		/// schedule item. The parsed schedule is handed back through openedGraph so the caller can
		/// pass it to GetContractData. openedGraph stays null for non-opening operations, when no
		/// JSON is found, or when the JSON does not cast to the expected type.
		/// </summary>
		public PaymentGraphInfo GetPaymentGraphInfo_ByGraph(Operation currentOperation,
			DogovorInfo primaryContract, ClientInfo client, out DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphInfo openedGraph)
		{
			// The out parameter is set first, so every return path leaves it assigned.
			openedGraph = null;
			PaymentGraphInfo paymentGraph = new PaymentGraphInfo();
			paymentGraph.ID = "pamentGraph_" + primaryContract.ID;
			paymentGraph.Date = primaryContract.CreationDate.ToString(AscortDateFormat);
			paymentGraph.Dept = "filial_" + primaryContract.FilialId;
			paymentGraph.Client = primaryContract.ClientId.ToString();
			paymentGraph.Loan = primaryContract.ID.ToString();
			paymentGraph.TrueInterestCost = primaryContract.Tarif.PSK;
			paymentGraph.PaymentTable = new List<DRADELIN.Services.Ascort.PyamentGraphItem>();

			if (currentOperation.OperationType == OperationTypes.OpenContract)
			{
				string currentData = currentOperation.CurrentData;
				// The schedule JSON may sit in the big-data store when the operation row has none.
				if (string.IsNullOrEmpty(currentData) && currentOperation.BigDataId > 0)
				{
					// The big-data record is loaded by BigDataId through a new
					// OperationBigDataFactory, and its CurrentData replaces the empty operation
					// data.
					var bdItem = new OperationBigDataFactory().GetById(currentOperation.BigDataId);
					currentData = bdItem.CurrentData;
				}
				
				if (!string.IsNullOrEmpty(currentData))
				{
					// Parsed with the shared Config.JsonDateFormatSettings. The "as" cast yields
					// null, not an exception, when the result is not the FinTech PaymentGraphInfo
					// type, while malformed JSON throws from JsonConvert and stops the build.
					openedGraph = JsonConvert.DeserializeObject(currentData, typeof(DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphInfo), Config.JsonDateFormatSettings) as DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphInfo;
				}

				paymentGraph.IsPrimary = true;
				PyamentGraphItem paymentRow = new PyamentGraphItem();
				paymentRow.date = primaryContract.CreationDate.ToString(AscortDateFormat);
				paymentRow.PaymentType = "УвеличениеОсновногоДолга";
				DateTime originalClosedDate = GetOriginalClosedDate(primaryContract);
				// Here the period always starts on the creation date; the registry-key branch of
				// GetPaymentGraphInfo is not applied.
				DateTime beginDate = primaryContract.CreationDate;
				paymentRow.beginDate = beginDate.ToString(AscortDateFormat);
				paymentRow.endDate = originalClosedDate.ToString(AscortDateFormat);
				paymentRow.accBegin = paymentRow.beginDate;
				paymentRow.accEnd = paymentRow.endDate;
				paymentRow.sum = currentOperation.Sum;
				paymentGraph.PaymentTable.Add(paymentRow);

				// Without a parsed schedule only the issue row is sent, so the table then holds a
				// single row.
				if (openedGraph != null)
				{
					// Rows follow the order of openedGraph.Items, with principal before interest
					// inside each item, and each row spans IntervalBeginDate to PaymentDate.
					foreach (PaymentGraphItem gi in openedGraph.Items)
					{
						// Zero principal or interest parts of a schedule item produce no row.
						if (gi.BaseSumm > 0)
						{
							paymentRow = new PyamentGraphItem();
							paymentRow.date = gi.PaymentDate.ToString(AscortDateFormat);
							paymentRow.PaymentType = "ПогашениеОсновногоДолга";
							paymentRow.beginDate = gi.IntervalBeginDate.ToString(AscortDateFormat);
							paymentRow.endDate = gi.PaymentDate.ToString(AscortDateFormat);
							paymentRow.accBegin = paymentRow.beginDate;
							paymentRow.accEnd = paymentRow.endDate;
							// An item with principal 3000 and interest 450 yields two rows, 3000
							// and 450, both dated on its payment date.
							paymentRow.sum = Convert.ToDouble(gi.BaseSumm);
							paymentGraph.PaymentTable.Add(paymentRow);
						}
						if (gi.PercentSumm > 0)
						{
							paymentRow = new PyamentGraphItem();
							paymentRow.date = gi.PaymentDate.ToString(AscortDateFormat);
							paymentRow.PaymentType = "НачислениеПроцентов";
							paymentRow.beginDate = gi.IntervalBeginDate.ToString(AscortDateFormat);
							paymentRow.endDate = gi.PaymentDate.ToString(AscortDateFormat);
							paymentRow.accBegin = paymentRow.beginDate;
							paymentRow.accEnd = paymentRow.endDate;
							paymentRow.sum = Convert.ToDouble(gi.PercentSumm);
							paymentGraph.PaymentTable.Add(paymentRow);
						}
					}
				}
			}
			
			return paymentGraph;
		}

        /// <summary>
        /// Planned closing date of a contract. It feeds end dates, pay dates, log columns and the
        /// choice between full and early full payment. Non-schedule contracts count days from
        /// creation with two optional one-day shifts; schedule contracts take the date of their
        /// last scheduled payment.
        /// </summary>
        protected DateTime GetOriginalClosedDate(DogovorInfo primaryContract)
        {
            DateTime originalClosedDate = DateTime2.MinSystemDate;
            if (!primaryContract.IsPaymentGraphContract)
            {
                // Closing date for a non-schedule contract is creation date plus CountPeriods
                // days, e.g. created on the 1st with 30 periods gives the 31st.
                DateTime tempDate = primaryContract.CreationDate.AddDays(primaryContract.Tarif.CountPeriods);
                // A strict loan period counts the creation day itself, so one day less: the 30th
                // in the example above.
                if (primaryContract.UseStrongZaymPeriod == "1")
                {
                    tempDate = tempDate.AddDays(-1);
                }

                // This flag pushes the closing date one day later; with both flags set the two
                // shifts cancel.
                if (primaryContract.OneDayPlusToPaymentDate == true)
                {
                    tempDate = tempDate.AddDays(1);
                }
                originalClosedDate = tempDate;
            }
            else
            {
                // Schedule contracts close on the last scheduled payment; with no payments
                // MinSystemDate is returned and formatted as is.
                originalClosedDate = primaryContract.CurrentPaymentGraph.LastPayment != null ? primaryContract.CurrentPaymentGraph.LastPayment.PaymentDate : DateTime2.MinSystemDate;
            }
            return originalClosedDate;
        }

        /// <summary>
        /// Builds the loan-agreement message from the primary contract. When openedGraph is given
        /// it supplies the leverage and the product type; callers outside the schedule flow pass
        /// null, which gives leverage 0 and an annuity product.
        /// </summary>
        public ContractObject GetContractData(DogovorInfo primaryContract,
            DogovorInfo contract, ClientInfo client, DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphInfo openedGraph)
        {
            ContractObject msgData = new ContractObject();
            msgData.ID = primaryContract.ID.ToString();
            msgData.Num = primaryContract.StringNumber;
            msgData.Dept = "filial_" + primaryContract.FilialId;
            msgData.Client = primaryContract.ClientId.ToString();
            // Must match the schedule ID built in the payment graph builders.
            msgData.PaymentSchedule = "pamentGraph_" + primaryContract.ID;
            msgData.Date = primaryContract.CreationDate.ToString(AscortDateFormat);
            // Amount is the original contract sum, not the current balance, so later top-ups do
            // not change it.
            msgData.Amount = Convert.ToDouble(primaryContract.OriginalContractSumSt);
            msgData.InterestRate = primaryContract.Tarif.YearPercent;
            // Vehicle is true only when the primary contract's collateral type is Auto.
            msgData.Vehicle = primaryContract.CollateralType == CollateralTypes.Auto ? true : false;
            // Leverage defaults to 0 and the product type to annuity when there is no opened
            // schedule.
            var tempParamLeverage = openedGraph?.Pdn?.ResultPdn ?? 0;
            // Leverage is rounded to three decimals, e.g. 0.45678 becomes 0.457.
            msgData.Leverage = Math.Round(tempParamLeverage, 3);
            string graphType = openedGraph?.GraphSettings?.GraphType.ToString() ?? "";
            if (string.IsNullOrEmpty(graphType))
            {
                graphType = PaymentGraphTypes.Annuitet.ToString();
            }
            msgData.BeginDate = primaryContract.CreationDate.ToString(AscortDateFormat);
            // EndDate is the primary contract's planned closing date, so for a chain extended
            // through new contracts it keeps the first contract's date.
            msgData.EndDate = GetOriginalClosedDate(primaryContract).ToString(AscortDateFormat);
            msgData.FinancialProduct = graphType;
            // LoanMethod and ExternalAccrualCalc are the same fixed values for every contract.
            msgData.LoanMethod = "Remote";
            // Residency follows the passport type, not the citizenship text used in
            // GetClientAscortData.
            msgData.RussianResident = client.PassportType == PassportType.Rf;
            msgData.ExternalAccrualCalc = true;
            return msgData;
        }

        /// <summary>
        /// Additional loan agreement for a prolongation of the same contract. IDs and numbers come
        /// from the primary contract plus the prolongation number: contract 500 with prolongation 2
        /// gives ID "500-Extend-2" and agreement number StringNumber + "-2". The agreement and
        /// registration dates are both the prolongation's action date, and the new end date is
        /// where the prolongation ends.
        /// </summary>
        public ExtendObject GetExtendDataForProlongation(DogovorInfo primaryContract, ProlongationInfo extend)
        {
            ExtendObject msgData = new ExtendObject();
            msgData.ID = primaryContract.ID + "-Extend-" + extend.Number.ToString();
            msgData.Client = primaryContract.ClientId.ToString();
            msgData.Loan = primaryContract.ID.ToString();
            msgData.Dept = "filial_" + primaryContract.FilialId;
            msgData.Type = "продление билета";
            msgData.AgreementDate = extend.ActionDate.ToString(AscortDateFormat);
            msgData.RegDate = msgData.AgreementDate;
            msgData.AgreementNumber = primaryContract.StringNumber + "-" + extend.Number.ToString();
            msgData.NewEndDate = extend.ProlongationToDate.ToString(AscortDateFormat);
            msgData.Restructed = false;
            return msgData;
        }

        /// <summary>
        /// Additional loan agreement for an extension through a new contract. ID and agreement
        /// number are the new contract's own, while Loan and Client stay those of the primary
        /// contract, so the whole chain is reported against one loan. The new end date is the new
        /// contract's planned closing date.
        /// </summary>
        public ExtendObject GetExtendDataForNewContract(DogovorInfo primaryContract, DogovorInfo contract)
        {
            ExtendObject msgData = new ExtendObject();
            msgData.ID = contract.ID.ToString();
            msgData.Client = primaryContract.ClientId.ToString();
            msgData.Loan = primaryContract.ID.ToString();
            msgData.Dept = "filial_" + primaryContract.FilialId;
            msgData.Type = "продление билета";
            msgData.AgreementDate = contract.CreationDate.ToString(AscortDateFormat);
            msgData.RegDate = contract.CreationDate.ToString(AscortDateFormat);
            msgData.AgreementNumber = contract.StringNumber;
            msgData.NewEndDate = GetOriginalClosedDate(contract).ToString(AscortDateFormat);
            msgData.Restructed = false;
            return msgData;
        }

		/// <summary>
		/// Prolongation agreement used by the _ForExtend builders. Its ID is "&lt;contract
		/// ID&gt;-&lt;number&gt;", without the "-Extend-" infix of GetExtendDataForProlongation.
		/// Its agreement and registration dates are the prolongation start (ProngationDate) rather
		/// than the action date.
		/// </summary>
		public ExtendObject GetExtendDataForNewContract_ForExtend(DogovorInfo contract, ProlongationInfo extend)
		{
			ExtendObject msgData = new ExtendObject();
			msgData.ID = contract.ID + "-" + extend.Number;
			msgData.Client = contract.ClientId.ToString();
			msgData.Loan = contract.ID.ToString();
			msgData.Dept = "filial_" + contract.FilialId;
			msgData.Type = "продление билета";
			msgData.AgreementDate = extend.ProngationDate.ToString(AscortDateFormat);
			msgData.RegDate = extend.ProngationDate.ToString(AscortDateFormat);
			msgData.AgreementNumber = contract.StringNumber + "-" + extend.Number;
			msgData.NewEndDate = extend.ProlongationToDate.ToString(AscortDateFormat);
			msgData.Restructed = false;
			return msgData;
		}

        /// <summary>
        /// Additional pawn agreement that carries the pledge over to a new contract. Dates, number
        /// and end date come from the new contract, while Pawn, Loan and Client refer to the
        /// primary contract. SellingBeginDate follows from the new contract's planned closing date
        /// and its legal period.
        /// </summary>
        public AdditionalPawnAgreement GetPawnExtendDataForNewContract(Operation operation,
            DogovorInfo primaryContract, DogovorInfo contract)
        {
            AdditionalPawnAgreement msgData = new AdditionalPawnAgreement();
            // With no operation the suffix is 0, so repeated opening exports give the same ID.
            msgData.ID = "PawnAgrreement_" + primaryContract.ID + "-Extend-" + (operation != null ? operation.Id : 0);
            msgData.Client = primaryContract.ClientId.ToString();
            // This ID must match the pawn agreement ID built in GetLoanerPawnAgreement and the
            // sale messages, spelling included.
            msgData.Pawn = "PawnAgrreement_" + primaryContract.ID;
            msgData.Loan = primaryContract.ID.ToString();
            msgData.Dept = "filial_" + primaryContract.FilialId;
            msgData.Type = "продление договора залога";
            msgData.AgreementDate = contract.CreationDate.ToString(AscortDateFormat);
            msgData.RegDate = contract.CreationDate.ToString(AscortDateFormat);
            msgData.AgreementNumber = contract.StringNumber;
            DateTime originalClosedDate = GetOriginalClosedDate(contract);
            msgData.NewEndDate = originalClosedDate.ToString(AscortDateFormat);
            // Selling start is closing date + 1 + legal period days: closed on the 31st with a
            // 30-day legal period gives the 1st + 29 = the 30th, then +1 the next day.
            DateTime prevDate = originalClosedDate.AddDays(1);
            // GetLegalPeriodCountDays is asked about the closing date, and .Date drops any time
            // part before the days are added.
            DateTime tempBeginLastPeriod = prevDate.Date.AddDays(contract.GetLegalPeriodCountDays(originalClosedDate) - 1);
            msgData.SellingBeginDate = tempBeginLastPeriod.AddDays(1).ToString(AscortDateFormat);
            return msgData;
        }

        /// <summary>
        /// Prolongation counterpart of GetPawnExtendDataForNewContract. Its ID is
        /// "PawnAgrreement_&lt;id&gt;-Extend-&lt;number&gt;", its dates are the prolongation's
        /// action date and its end is ProlongationToDate, matching GetExtendDataForProlongation for
        /// the same prolongation.
        /// </summary>
        public AdditionalPawnAgreement GetPawnExtendDataForProlongation(DogovorInfo primaryContract,
           ProlongationInfo extend)
        {
            AdditionalPawnAgreement msgData = new AdditionalPawnAgreement();
            msgData.ID = "PawnAgrreement_" + primaryContract.ID + "-Extend-" + extend.Number.ToString();
            msgData.Client = primaryContract.ClientId.ToString();
            msgData.Pawn = "PawnAgrreement_" + primaryContract.ID;
            msgData.Loan = primaryContract.ID.ToString();
            msgData.Dept = "filial_" + primaryContract.FilialId;
            msgData.Type = "продление договора залога";
            msgData.AgreementDate = extend.ActionDate.ToString(AscortDateFormat);
            msgData.RegDate = msgData.AgreementDate;
            msgData.AgreementNumber = primaryContract.StringNumber + "-" + extend.Number.ToString();
            msgData.NewEndDate = extend.ProlongationToDate.ToString(AscortDateFormat);
            // Same arithmetic as for a new contract, counted from the new prolongation end date.
            DateTime prevDate = extend.ProlongationToDate.AddDays(1);
            DateTime tempBeginLastPeriod = prevDate.Date.AddDays(primaryContract.GetLegalPeriodCountDays(extend.ProlongationToDate) - 1);
            msgData.SellingBeginDate = tempBeginLastPeriod.AddDays(1).ToString(AscortDateFormat);
            return msgData;
        }

        /// <summary>
        /// Maps a client to the person DTO (Individual or Person) or to the organization DTO
        /// (Legal). Any other LegalClientType, or none, returns null, and the builders then send no
        /// client message. xmlFormat is produced for every client, from the display name and the
        /// first phone, before the type is looked at.
        /// </summary>
        public ClientBaseObject GetClientAscortData(ClientInfo client, out string xmlFormat)
        {
            xmlFormat = @"<Контрагент>
			        <Наименование>" + client.DisplayName + @"</Наименование>
			        <СотовыйТелефон>" + client.Phones?.FirstPhone?.ClearingPhone + @"</СотовыйТелефон>
    		    </Контрагент>";
            ClientBaseObject msgData = null;
            if (client.LegalClientType != null)
            {
                switch (client.LegalClientType)
                {
                    case ClientLegalStatusTypes.Individual:
                    case ClientLegalStatusTypes.Person:
                        {
                            // msgData is created as the base type and cast back, so every field
                            // set through clientData lands in the object that is returned.
                            msgData = new ClientPersonalObject();
                            ClientPersonalObject clientData = msgData as ClientPersonalObject;
                            clientData.ID = client.ItemID.ToString();
                            clientData.FirstName = client.FIO?.FirstName ?? "";
                            // The null checks after ?? never fire since ?? already gives an empty
                            // string.
                            if (clientData.FirstName == null)
                            {
                                clientData.FirstName = "";
                            }

                            clientData.LastName = client.FIO?.LastName ?? "";
                            if (clientData.LastName == null)
                            {
                                clientData.LastName = "";
                            }

                            clientData.Patronymic = client.FIO?.MiddleName ?? "";
                            if (clientData.Patronymic == null)
                            {
                                clientData.Patronymic = "";
                            }

                            // LoadDate is the creation date of the client's database record, not a
                            // contract date.
                            clientData.LoadDate = client.DBItem.CreationDate.ToString(AscortDateFormat);
                            clientData.BirthDate = client.Birthday.ToString(AscortDateFormat);
                            // Sex stays unset when FIO is null or the gender is neither Male nor
                            // Female.
                            if (client.FIO?.Gender == Gender.Male)
                            {
                                clientData.Sex = "Male";
                            }
                            else if (client.FIO?.Gender == Gender.Female)
                            {
                                clientData.Sex = "Female";
                            }

                            // The main phone is used here, while xmlFormat uses the first phone,
                            // so the two can carry different numbers.
                            clientData.TelephoneNumber = client.Phones?.MainPhone?.ClearingPhone ?? "";
                            clientData.BirthPlace = client.MainPassport?.Birthplace ?? "";
                            clientData.RegirstrationAddress = client.MainPassport?.RegisterAddress?.DisplayAddress ?? "";
                            clientData.ResidentialAddress = client.LeavingPlaceValue?.DisplayAddress ?? "";
                            // CitizenShip is lowered before matching and must not be null, since
                            // ToLower is called on it directly.
                            var citizenShip = client.CitizenShip.ToLower();
                            string tempCode = "";
                            // Citizens of the Russian Federation get "RU" without any lookup; for
                            // everyone else the citizenship text is cut down and then searched in
                            // the OKSM list.
                            if (client.IsCitizenshipRF)
                            {
                                tempCode = "RU";
                            }
                            else
                            {
                                IList<string> tempStatesList = new List<string>();
                                tempStatesList.Add("содружество");
                                tempStatesList.Add("республика");
                                tempStatesList.Add("народная республика");
                                tempStatesList.Add("королевство");
                                tempStatesList.Add("многонациональное государство");
                                tempStatesList.Add("княжество");
                                // Only the first matching state-form word is removed, e.g.
                                // "республика казахстан" becomes " казахстан"; the leading space
                                // is trimmed further down.
                                foreach (var tempState in tempStatesList)
                                {
                                    if (citizenShip.StartsWith(tempState))
                                    {
                                        // A leading state-form word is removed before matching.
                                        citizenShip = citizenShip.Substring(tempState.Length, citizenShip.Length - tempState.Length);
                                        break;
                                    }
                                }

                                // Only the first matching Russian ending is cut off.
                                foreach (var tempEnd in Morfology.GetRussianEndingList())
                                {
                                    if (citizenShip.EndsWith(tempEnd))
                                    {
                                        var tempPos = citizenShip.LastIndexOf(tempEnd);
                                        if (tempPos < 0)
                                        {
                                            break;
                                        }

                                        citizenShip = citizenShip.Substring(0, tempPos);
                                        break;
                                    }
                                }

                                citizenShip = citizenShip.Trim();
                                // The country is found by substring, so the first list entry whose
                                // name contains the cut name wins.
                                var tempCountryInfo = VirtualDictItemListFactory.GetListByType(VirtualDictItemListFactory.AvailableLists.OksmList)
                                    .FirstOrDefault(x => x.Name.ToLower().Contains(citizenShip));
                                if (tempCountryInfo != null)
                                {
                                    // The matched entry's Summary2 becomes the country code; with
                                    // no match the code stays empty.
                                    tempCode = tempCountryInfo.Summary2;
                                }
                            }
                            clientData.CitizenCountryCode = tempCode;
                            // IndividualBusinessman is set only for Person; Individual leaves it
                            // at its default.
                            if (client.LegalClientType == ClientLegalStatusTypes.Person)
                            {
                                clientData.IndividualBusinessman = true;
                            }

                            if (client.PassportType == PassportType.Rf)
                            {
                                clientData.IdDocType = "21";
                                // For an Rf passport the main passport must be a PassportFull,
                                // because the "as" cast gives null otherwise and the next line
                                // reads from it.
                                PassportFull tempPassport = client.MainPassport as PassportFull;
                                string tempSeria = tempPassport.Series;
                                // A four-character series is split by a space, "1234" becoming "12
                                // 34"; other lengths pass unchanged.
                                if (!string.IsNullOrEmpty(tempSeria) && tempSeria.Length == 4)
                                {
                                    tempSeria = tempSeria.Substring(0, 2) + " "
                                        + tempSeria.Substring(2, 2);
                                }
                                clientData.IdDocSeries = tempSeria;
                                clientData.IdDocIssueDate = tempPassport.IssuedDate.ToString(AscortDateFormat);
                                clientData.IdDocIssueDepartment = tempPassport.IssuedPlace;
                                clientData.IdDocIssueDepartmentCode = tempPassport.IssuedPlaceNo;
                            }
                            else if (client.PassportType == PassportType.Residence)
                            {
                                clientData.IdDocType = "12";
                                // Residence and foreign documents fill only the issue date and
                                // department; series and department code stay unset.
                                clientData.IdDocIssueDate = client.PasspostResidence?.RegistryDate.ToString(AscortDateFormat) ?? "";
                                clientData.IdDocIssueDepartment = client.PasspostResidence?.IssuedPlace ?? "";
                            }
                            else if (client.PassportType == PassportType.Foregin)
                            {
                                clientData.IdDocType = "91";
                                clientData.IdDocIssueDate = client.PasspostForegin?.RegistryDate.ToString(AscortDateFormat) ?? "";
                                clientData.IdDocIssueDepartment = client.PasspostForegin?.IssuedPlace ?? "";
                            }
                            // The document number always comes from MainPassport, whichever
                            // passport type matched above, and is empty when there is none.
                            clientData.IdDocNumber = client.MainPassport?.Number ?? "";
                            msgData = clientData;
                            break;
                        }
                    // Legal entities take name and full name from DisplayName, and tax IDs and
                    // addresses from the company fields; RegistrationNumber is always sent empty.
                    case ClientLegalStatusTypes.Legal:
                        {
                            ClientOrg clientData = new ClientOrg();
                            clientData.ID = client.ItemID.ToString();
                            clientData.Name = client.DisplayName;
                            clientData.FullName = client.DisplayName;
                            // A missing company registration date gives an empty string through
                            // the null-conditional call.
                            clientData.RegistrationDate = client.CompanyRegistrationDate?.ToString(AscortDateFormat) ?? "";
                            clientData.RegistrationNumber = "";
                            clientData.LoadDate = client.DBItem.CreationDate.Date.ToString(AscortDateFormat);
                            clientData.RussianTaxpayerID = client.INN;
                            clientData.RussianTaxRegCode = client.CompanyKpp;
                            clientData.TelephoneNumber = client.Phones?.MainPhone?.ClearingPhone ?? "";
                            clientData.RegirstrationAddress = client.CompanyRegisterAddress?.DisplayAddress ?? "";
                            clientData.RegirstrationAddressRegion = client.CompanyRegisterAddress?.region ?? "";
                            clientData.NotificationAddress = client.CompanyPostalAddress?.DisplayAddress ?? "";
                            clientData.Email = client.Email;
                            clientData.OKATO = client.CompanyOkpo;
                            msgData = clientData;
                            break;
                        }
                }
            }

            return msgData;
        }

        /// <summary>
        /// Opening export for contracts with a stored payment schedule. The contract is its own
        /// primary contract. Messages are built and logged in the order client, schedule,
        /// agreement, pawn object, pawn agreement and issue, each taking the next msgID. Unlike
        /// BuildOpenContractExportJson, no principal accrual is added here.
        /// </summary>
        public List<MsgWithId> BuildOpenContract_ByGraph_ExportJson(Operation operation,
            DogovorInfo contract, ClientInfo client, out List<AscortLog> logMessages)
		{
			logMessages = new List<AscortLog>();
			List<MsgWithId> messages = new List<MsgWithId>();
			DogovorInfo primaryContract = contract;
            if (primaryContract == null)
            {
                throw new Exception("не удалось получить родительский договор для текущего договора: " + contract.ItemID);
            }
			CollateralBase collateral = primaryContract.GetMainCollateral();

			long msgID = 1;
			string xmlFormat = "";
			ClientWtIdDocMsg msgClient = null;
			ClientOrgMsg msgClientOrg = null;
			object msgLog = null;
			// When the client maps to neither DTO, both client messages stay null and msgID stays
			// 1, so numbering starts with the schedule; a log row is still added, with a null Msg.
			var tempClient = GetClientAscortData(client, out xmlFormat);
			if (tempClient is ClientPersonalObject)
			{
				msgClient = new ClientWtIdDocMsg();
				msgClient.MsgID = msgID;
				msgClient.MsgData = tempClient as ClientPersonalObject;
				msgClient.XmlFormat = xmlFormat;
				msgID += 1;
				msgLog = msgClient;
			}
			else if (tempClient is ClientOrg)
			{
				msgClientOrg = new ClientOrgMsg();
				msgClientOrg.MsgID = msgID;
				msgClientOrg.MsgData = tempClient as ClientOrg;
				msgClientOrg.XmlFormat = xmlFormat;
				msgID += 1;
				msgLog = msgClientOrg;
			}
			// Each log row records both contracts with their planned closing dates, and
			// GetOriginalClosedDate is called again for every row.
			logMessages.Add(new AscortLog
			{
				PrimaryContract = primaryContract,
				PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
				Contract = contract,
				ContractOriginalClosedDate = GetOriginalClosedDate(contract),
				Operation = operation,
				Client = client,
				Msg = msgLog
			});

			DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphInfo openedGraph = null;
			// The schedule is built before the agreement because it produces openedGraph, which
			// GetContractData reads for leverage and product type.
			PaymentGraphInfo tempPaymentGraph = GetPaymentGraphInfo_ByGraph(operation, primaryContract, client, out openedGraph);
			PaymentScheduleMsg msgPaymentSchedule = new PaymentScheduleMsg();
			msgPaymentSchedule.MsgID = msgID;
			msgPaymentSchedule.MsgData = tempPaymentGraph;
			msgID += 1;
			logMessages.Add(new AscortLog
			{
				PrimaryContract = primaryContract,
				PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
				Contract = contract,
				ContractOriginalClosedDate = GetOriginalClosedDate(contract),
				Operation = operation,
				Client = client,
				Msg = msgPaymentSchedule
			});

			ContractObject tempContact = GetContractData(primaryContract, contract, client, openedGraph);
			SecuredLoanAgreementMsg msgContract = new SecuredLoanAgreementMsg();
			msgContract.MsgID = msgID;
			msgContract.MsgData = tempContact;
			msgID += 1;
			logMessages.Add(new AscortLog
			{
				PrimaryContract = primaryContract,
				PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
				Contract = contract,
				ContractOriginalClosedDate = GetOriginalClosedDate(contract),
				Operation = operation,
				Client = client,
				Msg = msgContract
			});

			// The pawn object is built from the primary contract's main collateral, and its
			// SimpleInfo is reused by the pawn agreement just below.
			LoanerPawnObject tempPawnObj = GetLoanerPawnObject(primaryContract, client, collateral);
			LoanerPawnObjectMsg msgLoanerPawnObject = new LoanerPawnObjectMsg();
			msgLoanerPawnObject.MsgID = msgID;
			msgLoanerPawnObject.MsgData = tempPawnObj;
			msgID += 1;
			logMessages.Add(new AscortLog
			{
				PrimaryContract = primaryContract,
				PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
				Contract = contract,
				ContractOriginalClosedDate = GetOriginalClosedDate(contract),
				Operation = operation,
				Client = client,
				Msg = msgLoanerPawnObject
			});

			LoanerPawnAgreement tempLoanerPawnAgreem = GetLoanerPawnAgreement(primaryContract, client, collateral);
			// A fresh PawnObjects list holding only this collateral, so the agreement always lists
			// exactly one pawn object.
			tempLoanerPawnAgreem.PawnObjects = new List<LoanerPawnObjectSImpleInfo>();
			tempLoanerPawnAgreem.PawnObjects.Add(tempPawnObj.SimpleInfo);
			LoanerPawnAgreementMsg msgLoanerPawn = new LoanerPawnAgreementMsg();
			msgLoanerPawn.MsgID = msgID;
			msgLoanerPawn.MsgData = tempLoanerPawnAgreem;
			msgID += 1;
			logMessages.Add(new AscortLog
			{
				PrimaryContract = primaryContract,
				PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
				Contract = contract,
				ContractOriginalClosedDate = GetOriginalClosedDate(contract),
				Operation = operation,
				Client = client,
				Msg = msgLoanerPawn
			});

			// GetIssueObject throws when the operation has no related payment operation; that
			// stops this whole build, and nothing built so far is returned.
			IssueObject tempIssueObject = GetIssueObject(operation, primaryContract, contract, client,
				collateral);
			IssueObjectMsg msgIssueObject = new IssueObjectMsg();
			msgIssueObject.MsgID = msgID;
			msgIssueObject.MsgData = tempIssueObject;
			msgID += 1;
			logMessages.Add(new AscortLog
			{
				PrimaryContract = primaryContract,
				PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
				Contract = contract,
				ContractOriginalClosedDate = GetOriginalClosedDate(contract),
				Operation = operation,
				Client = client,
				Msg = msgIssueObject
			});

			// The returned order is not the MsgID order: the contract comes before the schedule
			// though the schedule got the lower ID.
			if (msgClient != null)
			{
				messages.Add(msgClient);
			}
			else if (msgClientOrg != null)
			{
				messages.Add(msgClientOrg);
			}
			messages.Add(msgContract);
			messages.Add(msgPaymentSchedule);
			messages.Add(msgLoanerPawnObject);
			messages.Add(msgLoanerPawn);
			messages.Add(msgIssueObject);
			return messages;
		}

		/// <summary>
		/// Turns schedule items inside a date window into interest-calculation messages. For each
		/// item it emits a principal accrual when BaseSumm &gt; 0, then an interest accrual when
		/// PercentSumm &gt; 0. With splitCalculationItemForPeriod the selected items are first cut
		/// into one-day items. Messages are numbered from 1 in emitted order, and their log rows
		/// carry no operation.
		/// </summary>
		public List<MsgWithId> BuildCalculations_ByGraph_ExportJson(DogovorInfo contract, ClientInfo client, DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphInfo paymentGraph,
			DateTime beginDate, DateTime endDate, bool splitCalculationItemForPeriod, out List<AscortLog> logMessages)
		{
			logMessages = new List<AscortLog>();
			List<MsgWithId> messages = new List<MsgWithId>();
			DogovorInfo primaryContract = contract;
			if (primaryContract == null)
			{
				throw new Exception("не удалось получить родительский договор для текущего договора: " + contract.ItemID);
			}
			CollateralBase collateral = primaryContract.GetMainCollateral();

			long msgID = 1;
			InterestCalculationMsg msgCalculationPercent = null;
			List<PaymentGraphItem> tempGraphItemList = null;
			if (!splitCalculationItemForPeriod)
			{
				// Plain mode takes items by payment date with both bounds inclusive: for a window
				// from the 1st to the 31st, an item paid on the 15th is taken and one paid on the
				// 1st of the next month is not.
				tempGraphItemList = paymentGraph.Items.Where(x => x.PaymentDate >= beginDate.Date && x.PaymentDate <= endDate.Date).ToList();
			}
			else
			{
				// In split mode only schedule items whose interval contains the begin date or the
				// end date are taken, and each is then expanded into one-day items.
				tempGraphItemList = paymentGraph.Items.Where(x => (beginDate.Date >= x.IntervalBeginDate && beginDate.Date <= x.PaymentDate) || (endDate.Date >= x.IntervalBeginDate && endDate.Date <= x.PaymentDate)).ToList();
				List<PaymentGraphItem> tempItemList = new List<PaymentGraphItem>();
				foreach (var tempItem in tempGraphItemList)
				{
					// The item's interest is spread evenly per day, rounded to kopecks, e.g.
					// 100.00 over 30 days gives 3.33 a day.
					var tempItemPercentSum = Math.Round(tempItem.PercentSumm / tempItem.CountDays, 2);
					// Without kopecks the daily share is rounded to whole roubles, so 100 over 30
					// days gives 3 a day.
					if (paymentGraph.GraphSettings.CalculateWithKop == false)
					{
						// Math.Round on a decimal rounds halves to even, so a daily share of 2.50
						// becomes 2 and 3.50 becomes 4.
						tempItemPercentSum = Math.Round(tempItemPercentSum);
					}
					// The rounding remainder is kept aside so the daily rows still add up to the
					// item total: 100 - 3.33 * 30 = 0.10, or 100 - 3 * 30 = 10 without kopecks.
					var tempItemAdditionSum = tempItem.PercentSumm - tempItemPercentSum * tempItem.CountDays;
					// The day range is clipped to both the requested period and the item interval,
					// so days outside [beginDate, endDate] are never emitted.
					DateTime tempBeginDate = beginDate.Date;
					// Worked example: an item with interval 5th–30th and a window of 10th–20th
					// gets a day range of 10th–20th.
					if (tempItem.IntervalBeginDate > tempBeginDate)
					{
						tempBeginDate = tempItem.IntervalBeginDate;
					}
					DateTime tempEndDate = tempItem.PaymentDate;
					if (tempEndDate > endDate.Date)
					{
						tempEndDate = endDate.Date;
					}
					// The loop emits GetCountDaysBeetwenDates(tempBeginDate, tempEndDate)
					// consecutive days starting at tempBeginDate.
					int tempItemCountDays = DateTools.GetCountDaysBeetwenDates(tempBeginDate, tempEndDate);
					DateTime tempDate = tempBeginDate;
					for (int dayIndex = 0; dayIndex < tempItemCountDays; dayIndex++)
					{
						decimal resultPercentSum = tempItemPercentSum;
						decimal resultBaseSum = 0;
						// The remainder and the whole principal part go only on the item's own
						// payment date; every other day carries interest only.
						if (tempDate == tempItem.PaymentDate)
						{
							resultPercentSum += tempItemAdditionSum;
							resultBaseSum = tempItem.BaseSumm;
						}
						PaymentGraphItem tempResultItem = new PaymentGraphItem();
						tempResultItem.PaymentDate = tempDate;
						// The end of the source period is kept so the accrual builders can use it
						// as the pay date when called with useAlterPaymentDate.
						tempResultItem.EndPaymentPeriodDate = tempItem.PaymentDate;
						// Each generated item covers exactly one day, so its PercentSumm is that
						// day's share.
						tempResultItem.CountDays = 1;
						tempResultItem.PercentSumm = resultPercentSum;
						tempResultItem.BaseSumm = resultBaseSum;
						tempItemList.Add(tempResultItem);
						tempDate = tempDate.AddDays(1);
					}
				}
				tempGraphItemList = tempItemList;
			}
			// Both helpers get useAlterPaymentDate true. Split items therefore pay on
			// EndPaymentPeriodDate; plain items do so only when their own EndPaymentPeriodDate is
			// after MinSystemDate.
			foreach (var tempGraphItem in tempGraphItemList)
			{
				// Accrual IDs are the contract ID plus the item's date, so each one-day item in
				// split mode gets its own ID; a principal row appears only for the day that
				// carries BaseSumm.
				InterestCalculationObject tempIOCalcObj = GetInterestCalculationObjectForBody_ForGraph(tempGraphItem, primaryContract, contract, client, true);
				if (tempIOCalcObj != null)
				{
					msgCalculationPercent = new InterestCalculationMsg();
					msgCalculationPercent.MsgID = msgID;
					msgCalculationPercent.MsgData = tempIOCalcObj;
					msgID += 1;
					logMessages.Add(new AscortLog
					{
						PrimaryContract = primaryContract,
						PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
						Contract = contract,
						ContractOriginalClosedDate = GetOriginalClosedDate(contract),
						Operation = null,
						Client = client,
						Msg = msgCalculationPercent
					});
					messages.Add(msgCalculationPercent);
				}
				tempIOCalcObj = GetInterestCalculationObjectForPercent_ForGraph(tempGraphItem, primaryContract, contract, client, true);
				if (tempIOCalcObj != null)
				{
					msgCalculationPercent = new InterestCalculationMsg();
					msgCalculationPercent.MsgID = msgID;
					msgCalculationPercent.MsgData = tempIOCalcObj;
					msgID += 1;
					logMessages.Add(new AscortLog
					{
						PrimaryContract = primaryContract,
						PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
						Contract = contract,
						ContractOriginalClosedDate = GetOriginalClosedDate(contract),
						Operation = null,
						Client = client,
						Msg = msgCalculationPercent
					});
					messages.Add(msgCalculationPercent);
				}
			}
			return messages;
		}

        /// <summary>
        /// Opening export for a contract without a stored schedule. It resolves the primary
        /// contract from the parent chain, then builds the client, agreement, single-term schedule,
        /// pawn object, pawn agreement, issue and principal accrual. Numbering and the returned
        /// order are the same.
        /// </summary>
        public List<MsgWithId> BuildOpenContractExportJson(Operation operation,
            DogovorInfo contract, ClientInfo client, out List<AscortLog> logMessages)
        {
            logMessages = new List<AscortLog>();
            List<MsgWithId> messages = new List<MsgWithId>();
            DogovorInfo primaryContract = null;
            // A contract with a parent uses the contract loaded for the last ID in
            // ParentContractsIds as its primary; a contract without one is its own primary.
            if(contract.ParentContractId > 0)
            {
                var parentsContracts = contract.ParentContractsIds.Select(x => new ContractItemsFactory().GetById(x, null));
                var tempContract = parentsContracts.LastOrDefault();
                if (tempContract != null)
                {
                    // A loaded item that is not a DogovorInfo becomes null through "as", which
                    // leads to the exception below.
                    primaryContract = tempContract as DogovorInfo;
                }
            }
            else
            {
                primaryContract = contract;
            }

            if (primaryContract == null)
            {
                throw new Exception("не удалось получить родительский договор для текущего договора: " + contract.ItemID);
            }
            CollateralBase collateral = primaryContract.GetMainCollateral();

            long msgID = 1;
            string xmlFormat = "";
            ClientWtIdDocMsg msgClient = null;
            ClientOrgMsg msgClientOrg = null;
            object msgLog = null;
            var tempClient = GetClientAscortData(client, out xmlFormat);
            if(tempClient is ClientPersonalObject)
            {
                msgClient = new ClientWtIdDocMsg();
                msgClient.MsgID = msgID;
                msgClient.MsgData = tempClient as ClientPersonalObject;
                msgClient.XmlFormat = xmlFormat;
                msgID += 1;
                msgLog = msgClient;
            }
            else if(tempClient is ClientOrg)
            {
                msgClientOrg = new ClientOrgMsg();
                msgClientOrg.MsgID = msgID;
                msgClientOrg.MsgData = tempClient as ClientOrg;
                msgClientOrg.XmlFormat = xmlFormat;
                msgID += 1;
                msgLog = msgClientOrg;
            }
            logMessages.Add(new AscortLog
            {
                PrimaryContract = primaryContract,
                PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                Contract = contract,
                ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                Operation = operation,
                Client = client,
                Msg = msgLog
            });

            // The plain builder numbers the contract before the schedule, matching the returned
            // order.
            ContractObject tempContact = GetContractData(primaryContract, contract, client, null);
            SecuredLoanAgreementMsg msgContract = new SecuredLoanAgreementMsg();
            msgContract.MsgID = msgID;
            msgContract.MsgData = tempContact;
            msgID += 1;
            logMessages.Add(new AscortLog
            {
                PrimaryContract = primaryContract,
                PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                Contract = contract,
                ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                Operation = operation,
                Client = client,
                Msg = msgContract
            });

            PaymentGraphInfo tempPaymentGraph = GetPaymentGraphInfo(operation, primaryContract, client);
            PaymentScheduleMsg msgPaymentSchedule = new PaymentScheduleMsg();
            msgPaymentSchedule.MsgID = msgID;
            msgPaymentSchedule.MsgData = tempPaymentGraph;
            msgID += 1;
            logMessages.Add(new AscortLog
            {
                PrimaryContract = primaryContract,
                PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                Contract = contract,
                ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                Operation = operation,
                Client = client,
                Msg = msgPaymentSchedule
            });

            LoanerPawnObject tempPawnObj = GetLoanerPawnObject(primaryContract, client, collateral);
            LoanerPawnObjectMsg msgLoanerPawnObject = new LoanerPawnObjectMsg();
            msgLoanerPawnObject.MsgID = msgID;
            msgLoanerPawnObject.MsgData = tempPawnObj;
            msgID += 1;
            logMessages.Add(new AscortLog
            {
                PrimaryContract = primaryContract,
                PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                Contract = contract,
                ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                Operation = operation,
                Client = client,
                Msg = msgLoanerPawnObject
            });

            LoanerPawnAgreement tempLoanerPawnAgreem = GetLoanerPawnAgreement(primaryContract, client, collateral);
            tempLoanerPawnAgreem.PawnObjects = new List<LoanerPawnObjectSImpleInfo>();
            tempLoanerPawnAgreem.PawnObjects.Add(tempPawnObj.SimpleInfo);
            LoanerPawnAgreementMsg msgLoanerPawn = new LoanerPawnAgreementMsg();
            msgLoanerPawn.MsgID = msgID;
            msgLoanerPawn.MsgData = tempLoanerPawnAgreem;
            msgID += 1;
            logMessages.Add(new AscortLog
            {
                PrimaryContract = primaryContract,
                PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                Contract = contract,
                ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                Operation = operation,
                Client = client,
                Msg = msgLoanerPawn
            });

            IssueObject tempIssueObject = GetIssueObject(operation, primaryContract, contract, client,
                collateral);
            IssueObjectMsg msgIssueObject = new IssueObjectMsg();
            msgIssueObject.MsgID = msgID;
            msgIssueObject.MsgData = tempIssueObject;
            msgID += 1;
            logMessages.Add(new AscortLog
            {
                PrimaryContract = primaryContract,
                PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                Contract = contract,
                ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                Operation = operation,
                Client = client,
                Msg = msgIssueObject
            });

            InterestCalculationMsg msgCalculationPercent = null;
            // For an opening operation the flag has no effect: the sum is the issued principal
            // taken from the operation's own debit calculation.
            InterestCalculationObject tempIOCalcObjPercent = GetInterestCalculationObjectForBody(operation, true, primaryContract, contract, client);
            if (tempIOCalcObjPercent != null)
            {
                msgCalculationPercent = new InterestCalculationMsg();
                msgCalculationPercent.MsgID = msgID;
                msgCalculationPercent.MsgData = tempIOCalcObjPercent;
                msgID += 1;
                logMessages.Add(new AscortLog
                {
                    PrimaryContract = primaryContract,
                    PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                    Contract = contract,
                    ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                    Operation = operation,
                    Client = client,
                    Msg = msgCalculationPercent
                });
            }

            if (msgClient != null)
            {
                messages.Add(msgClient);
            }
            else if (msgClientOrg != null)
            {
                messages.Add(msgClientOrg);
            }
            messages.Add(msgContract);
            messages.Add(msgPaymentSchedule);
            messages.Add(msgLoanerPawnObject);
            messages.Add(msgLoanerPawn);
            messages.Add(msgIssueObject);
            if (msgCalculationPercent != null)
            {
                messages.Add(msgCalculationPercent);
            }

            return messages;
        }

        /// <summary>
        /// Export for an extension, either through a new contract or by prolonging the same one. It
        /// sends interest accrued on the previous contract up to its actual closing date and the
        /// payments booked by the operation. Then come the additional loan and pawn agreements, a
        /// reversal of the old principal accrual and a principal accrual for the new contract.
        /// Numbering and the returned order are the same.
        /// </summary>
        public List<MsgWithId> BuildExtendContractExportJson(bool calcWithKop, bool calcThirdPercentPeriod,
            DateTime prevPeriodEnd, Operation operation, DogovorInfo prevContract, DogovorInfo newContract,
            ClientInfo client, out List<AscortLog> logMessages)
        {
            logMessages = new List<AscortLog>();
            List<MsgWithId> messages = new List<MsgWithId>();
            DogovorInfo primaryContract = null;
            if (newContract.ParentContractId > 0)
            {
                // Same parent lookup as in the opening builder: the last ID in ParentContractsIds
                // names the primary contract.
                var parentsContracts = newContract.ParentContractsIds.Select(x => new ContractItemsFactory().GetById(x, null));
                var tempContract = parentsContracts.LastOrDefault();
                if (tempContract != null)
                {
                    primaryContract = tempContract as DogovorInfo;
                }
            }
            else
            {
                primaryContract = newContract;
            }

            if (primaryContract == null)
            {
                throw new Exception("не удалось получить родительский договор для текущего договора: " + newContract.ItemID);
            }
            CollateralBase collateral = primaryContract.GetMainCollateral();

            // 1. расчитать начисление по процентам на данный момент
            // Часть 1. завершение предыдущего периода (расчет идет до факт.даты закрытия)
            // часть 2. новый период до новой факт. даты закрытия
            // В результате выдается одна сумма
            DateTime realPrevPeriodEnd = prevPeriodEnd;
            // If an opening or a top-up falls after prevPeriodEnd and on or before the old
            // contract's actual closing day, the earlier accrual is not subtracted, and the full
            // accrued sum is sent instead of a difference.
            if (newContract.GetContractOperations(false).Where(x => x.Id != operation.Id && x.AccountingDate >= prevPeriodEnd.AddDays(1) && x.AccountingDate < prevContract.FactClosedDate.Date.AddDays(1) && (x.OperationType == OperationTypes.OpenContract || x.OperationType == OperationTypes.ContractPrepayment)).Count() > 0)
            {
                realPrevPeriodEnd = DateTime2.MinSystemDate;
            }
            long msgID = 1;
            InterestCalculationMsg msgCalculationPercent = null;
            double calculationPercentSum = 0.0;
            // Interest is computed on prevContract at its actual closing date, with only Dept and
            // Loan taken from primaryContract; a null result means nothing positive to send.
            InterestCalculationObject tempIOCalcObjPercent = GetInterestCalculationObjectForPercent(calcWithKop, calcThirdPercentPeriod, prevContract.FactClosedDate, realPrevPeriodEnd,
                primaryContract, prevContract, client, out calculationPercentSum);
            
            if (tempIOCalcObjPercent != null)
            {
                msgCalculationPercent = new InterestCalculationMsg();
                msgCalculationPercent.MsgID = msgID;
                msgCalculationPercent.MsgData = tempIOCalcObjPercent;
                msgID += 1;
                logMessages.Add(new AscortLog
                {
                    PrimaryContract = primaryContract,
                    PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                    Contract = newContract,
                    ContractOriginalClosedDate = GetOriginalClosedDate(newContract),
                    Operation = operation,
                    Client = client,
                    OriginalSum = calculationPercentSum,
                    Msg = msgCalculationPercent
                });
            }

            // 2. расчитать выгрузку списания суммы прощения  GetClientWriteOff
            // с основной суммы долга
            // с процентов c прошлого периода (Первого)
            List<PaymentMsg> msgOldACPaymentList = new List<PaymentMsg>();
            // StandartPayemnt yields plain PaymentObject rows for interest and principal, dated on
            // the operation day; the fee row is plain in every case.
            foreach (PaymentObject oldACPayment in GetPaymentObjects(operation, primaryContract, prevContract, PaymentObjectTypes.StandartPayemnt
                , out var forgivenessList))
            {
                PaymentMsg msgOldCalculationPay = new PaymentMsg();
                msgOldCalculationPay.MsgID = msgID;
                msgOldCalculationPay.MsgData = oldACPayment;
                msgOldACPaymentList.Add(msgOldCalculationPay);
                msgID += 1;
                logMessages.Add(new AscortLog
                {
                    PrimaryContract = primaryContract,
                    PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                    Contract = newContract,
                    ContractOriginalClosedDate = GetOriginalClosedDate(newContract),
                    Operation = operation,
                    Client = client,
                    Msg = msgOldCalculationPay
                });
            }

            // 3. Выгрузка бордерó
            ExtendObject extendData = GetExtendDataForNewContract(primaryContract, newContract);
            AdditionalLoanAgreementMsg msgExtendLoan = new AdditionalLoanAgreementMsg();
            msgExtendLoan.MsgID = msgID;
            msgExtendLoan.MsgData = extendData;
            msgID += 1;
            logMessages.Add(new AscortLog
            {
                PrimaryContract = primaryContract,
                PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                Contract = newContract,
                ContractOriginalClosedDate = GetOriginalClosedDate(newContract),
                Operation = operation,
                Client = client,
                Msg = msgExtendLoan
            });

            // 4. Выгрузка залога
            AdditionalPawnAgreement tempAPAData = null;
            AdditionalPawnAgreementMsg msgPawnExtend = null;
            // A different contract ID means extension by a new contract; the same ID means a
            // prolongation of the same contract.
            if (primaryContract.ID != newContract.ID)
            {
                // The operation is passed, so its ID becomes the suffix of the pawn agreement ID
                // and each extension operation gets a distinct ID.
                tempAPAData = GetPawnExtendDataForNewContract(operation, primaryContract, newContract);
            }
            else
            {
                if (newContract.ProlongationsInfo != null && newContract.ProlongationsInfo.PList != null && newContract.ProlongationsInfo.PList.Count > 0)
                {
                    ProlongationInfo tempProlongInfo = null;
                    foreach (var prolEl in newContract.ProlongationsInfo.PList)
                    {
                        // The prolongation is matched by its action date equal to the operation's
                        // accounting day; no match leaves tempAPAData null and export stops below.
                        if (prolEl.ActionDate.Date == operation.AccountingDate.Date)
                        {
                            tempProlongInfo = prolEl;
                            break;
                        }
                    }

                    if (tempProlongInfo != null)
                    {
                        tempAPAData = GetPawnExtendDataForProlongation(primaryContract, tempProlongInfo);
                    }
                }
            }
            if (tempAPAData == null)
            {
                throw new Exception("не удалось создать объект продления AdditionalPawnAgreement: " + newContract.ID);
            }
            // A pawn object is built only for its SimpleInfo; no pawn-object message is sent by
            // this builder.
            LoanerPawnObject tempPawnData = GetLoanerPawnObject(primaryContract, client, collateral);
            tempAPAData.PawnObjects = new List<LoanerPawnObjectSImpleInfo>();
            tempAPAData.PawnObjects.Add(tempPawnData.SimpleInfo);
            msgPawnExtend = new AdditionalPawnAgreementMsg();
            msgPawnExtend.MsgID = msgID;
            msgPawnExtend.MsgData = tempAPAData;
            msgID += 1;
            logMessages.Add(new AscortLog
            {
                PrimaryContract = primaryContract,
                PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                Contract = newContract,
                ContractOriginalClosedDate = GetOriginalClosedDate(newContract),
                Operation = operation,
                Client = client,
                Msg = msgPawnExtend
            });

            // 5. выгрузить сумму тела займа
            InterestCalculationMsg oldMsgCalculationBody = null;
            // With false, only principal calculations dated on or before the operation's
            // accounting date count for the old contract.
            InterestCalculationObject oldTempIOCalcObjBody = GetInterestCalculationObjectForBody(operation, false, primaryContract, prevContract, client);
            if (oldTempIOCalcObjBody != null)
            {
                // The old body accrual is sent negated so it reverses the earlier body before the
                // new body is accrued.
                oldTempIOCalcObjBody.Amount *= -1;
                oldMsgCalculationBody = new InterestCalculationMsg();
                oldMsgCalculationBody.MsgID = msgID;
                oldMsgCalculationBody.MsgData = oldTempIOCalcObjBody;
                msgID += 1;
                logMessages.Add(new AscortLog
                {
                    PrimaryContract = primaryContract,
                    PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                    Contract = newContract,
                    ContractOriginalClosedDate = GetOriginalClosedDate(newContract),
                    Operation = operation,
                    Client = client,
                    OriginalSum = calculationPercentSum,
                    Msg = oldMsgCalculationBody
                });
            }
            InterestCalculationMsg msgCalculationBody = null;
            // With true, the new contract's principal also includes calculations created by this
            // operation even if they are dated later; a principal that sums to zero or less gives
            // no message.
            InterestCalculationObject tempIOCalcObjBody = GetInterestCalculationObjectForBody(operation, true, primaryContract, newContract, client);
            if (tempIOCalcObjBody != null)
            {
                msgCalculationBody = new InterestCalculationMsg();
                msgCalculationBody.MsgID = msgID;
                msgCalculationBody.MsgData = tempIOCalcObjBody;
                msgID += 1;
                logMessages.Add(new AscortLog
                {
                    PrimaryContract = primaryContract,
                    PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                    Contract = newContract,
                    ContractOriginalClosedDate = GetOriginalClosedDate(newContract),
                    Operation = operation,
                    Client = client,
                    OriginalSum = calculationPercentSum,
                    Msg = msgCalculationBody
                });
            }

            // 6. Формируем список сообщений для отправки
            // первое - расчет процентов на данный момент
            if (msgCalculationPercent != null)
            {
                messages.Add(msgCalculationPercent);
            }
            // второе - списания прощения
            if (msgOldACPaymentList.Count > 0)
            {
                messages.AddRange(msgOldACPaymentList);
            }
            // третье - выгрузка бордерó
            messages.Add(msgExtendLoan);
            // четвертое- выгрузка залога
            messages.Add(msgPawnExtend);
            // пятое - списание начисления тела за старый период
            if (oldMsgCalculationBody != null)
            {
                messages.Add(oldMsgCalculationBody);
            }
            // седьмое - начисление тела займа
            if (msgCalculationBody != null)
            {
                messages.Add(msgCalculationBody);
            }

            return messages;
        }

        /// <summary>
        /// Prolongation export for the case where the caller already knows the interest sum. It
        /// sends the interest accrual and an optional prolongation fee accrual, then the
        /// operation's payments and bonus forgiveness, then the additional loan and pawn
        /// agreements. Last come a reversal and a re-accrual of the original principal for the new
        /// term. The contract is its own primary contract, and extend is required.
        /// </summary>
        public List<MsgWithId> BuildExtendContractExportJson_ForExtend(string alterNameForPercentCalculation,
			DogovorInfo contract, Operation operation, ProlongationInfo extend, double extendSum, ClientInfo client, out List<AscortLog> logMessages)
		{
			logMessages = new List<AscortLog>();
			if (extend == null)
			{
				throw new Exception("для договора" + contract.StringNumber + " не найдено продление");
			}
			List<MsgWithId> messages = new List<MsgWithId>();
			DogovorInfo primaryContract = contract;
			CollateralBase collateral = primaryContract.GetMainCollateral();

			// 1. расчитать начисление по процентам на данный момент
			// Часть 1. завершение предыдущего периода (расчет идет до факт.даты закрытия)
			// часть 2. новый период до новой факт. даты закрытия
			// В результате выдается одна сумма
			long msgID = 1;
			InterestCalculationMsg msgCalculationPercent = null;
			InterestCalculationMsg msgCalculationExtend = null;
			double calculationPercentSum = 0.0;
			// The interest is accrued on the action date but payable on the prolongation start;
			// the prolongation number in the ID keeps apart accruals of different prolongations
			// made on the same day.
			InterestCalculationObject tempIOCalcObjPercent = GetInterestCalculationObjectForPercent_ForExtend(extend.ActionDate, extendSum, extend.ProngationDate, extend.Number,
				primaryContract, client);

			if (tempIOCalcObjPercent != null)
			{
				// A non-empty alterNameForPercentCalculation replaces the "проценты" label of the
				// interest row only.
				if (!string.IsNullOrEmpty(alterNameForPercentCalculation))
				{
					tempIOCalcObjPercent.Accrual = alterNameForPercentCalculation;
				}
				msgCalculationPercent = new InterestCalculationMsg();
				msgCalculationPercent.MsgID = msgID;
				msgCalculationPercent.MsgData = tempIOCalcObjPercent;
				msgID += 1;
				logMessages.Add(new AscortLog
				{
					PrimaryContract = primaryContract,
					PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
					Contract = contract,
					ContractOriginalClosedDate = extend.ProlongationToDate,
					Operation = null,
					Client = client,
					OriginalSum = calculationPercentSum,
					Msg = msgCalculationPercent
				});
			}

			// начисление платы за продление
			if (contract.ProlongationPayVal > 0)
			{
				msgCalculationExtend = new InterestCalculationMsg();
				msgCalculationExtend.MsgID = msgID;
				// The fee is ProlongationPayVal percent of the original contract sum, computed by
				// the shared rounding helper.
				double extendPaySum = CommonTools.GetPercentSumWithRound(Convert.ToDouble(contract.OriginalContractSumSt), contract.ProlongationPayVal);
				// Built through the interest helper for its field layout; ID, PayDate, Accrual and
				// Amount are overwritten right after.
				InterestCalculationObject tempIOCalcObjExtend = GetInterestCalculationObjectForPercent_ForExtend(extend.ActionDate, extendPaySum, extend.ProngationDate, extend.Number,
					primaryContract, client);
				// Both rows are built by the same helper with the same date and number, so the fee
				// row is renamed to keep its ID distinct from the interest row.
				tempIOCalcObjExtend.ID = tempIOCalcObjExtend.ID.Replace("-начисление-проценты-", "-начисление-продление-");
				// The fee is payable on the action date, while the interest row is payable on the
				// prolongation start.
				tempIOCalcObjExtend.PayDate = extend.ActionDate.ToString(AscortDateFormat);
				tempIOCalcObjExtend.Accrual = "продление";
				tempIOCalcObjExtend.Amount = extendPaySum;
				msgCalculationExtend.MsgData = tempIOCalcObjExtend;
				msgID += 1;
				logMessages.Add(new AscortLog
				{
					PrimaryContract = primaryContract,
					PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
					Contract = contract,
					ContractOriginalClosedDate = extend.ProlongationToDate,
					Operation = null,
					Client = client,
					OriginalSum = calculationPercentSum,
					Msg = msgCalculationExtend
				});
			}

			// 2. расчитать выгрузку списания суммы прощения  GetClientWriteOff
			// с основной суммы долга
			// с процентов c прошлого периода (Первого)
			List<PaymentMsg> msgOldACPaymentList = new List<PaymentMsg>();
			List<ForgivenessMsg> msgForgivness = new List<ForgivenessMsg>();
			List<ForgivenessObject> forgivessObjectList = null;
			// The same contract is passed as both the primary and the current contract.
			foreach (PaymentObject oldACPayment in GetPaymentObjects(operation, primaryContract, primaryContract, PaymentObjectTypes.StandartPayemnt
				, out forgivessObjectList))
			{
				// Principal and interest payments are dated to the start of the new prolongation.
				if (oldACPayment.Accrual == "тело" || oldACPayment.Accrual == "проценты")
				{
					// Other rows, such as the fee row, keep the operation day as their PayDate.
					oldACPayment.PayDate = extend.ProngationDate.ToString(AscortDateFormat);
				}
				PaymentMsg msgOldCalculationPay = new PaymentMsg();
				msgOldCalculationPay.MsgID = msgID;
				msgOldCalculationPay.MsgData = oldACPayment;
				msgOldACPaymentList.Add(msgOldCalculationPay);
				msgID += 1;
				logMessages.Add(new AscortLog
				{
					PrimaryContract = primaryContract,
					PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
					Contract = contract,
					ContractOriginalClosedDate = GetOriginalClosedDate(contract),
					Operation = operation,
					Client = client,
					Msg = msgOldCalculationPay
				});
			}
			// Forgiveness rows come from the bonus-paid interest and fee parts that
			// GetPaymentObjects found.
			if (forgivessObjectList != null)
			{
				foreach (ForgivenessObject forgObj in forgivessObjectList)
				{
					ForgivenessMsg newForgivness = new ForgivenessMsg();
					newForgivness.MsgID = msgID;
					newForgivness.MsgData = forgObj;
					msgID += 1;
					msgForgivness.Add(newForgivness);
					logMessages.Add(new AscortLog
					{
						PrimaryContract = primaryContract,
						PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
						Contract = contract,
						ContractOriginalClosedDate = GetOriginalClosedDate(contract),
						Operation = operation,
						Client = client,
						Msg = newForgivness
					});
				}
			}

			// 3. Выгрузка бордерó
			ExtendObject extendData = GetExtendDataForNewContract_ForExtend(primaryContract, extend);
			AdditionalLoanAgreementMsg msgExtendLoan = new AdditionalLoanAgreementMsg();
			msgExtendLoan.MsgID = msgID;
			msgExtendLoan.MsgData = extendData;
			msgID += 1;
			logMessages.Add(new AscortLog
			{
				PrimaryContract = primaryContract,
				PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
				Contract = contract,
				ContractOriginalClosedDate = GetOriginalClosedDate(contract),
				Operation = operation,
				Client = client,
				Msg = msgExtendLoan
			});

			// 4. Выгрузка залога
			AdditionalPawnAgreement tempAPAData = null;
			AdditionalPawnAgreementMsg msgPawnExtend = null;

			// The pawn extension is always the prolongation kind here, built from the same extend
			// as the loan agreement.
			tempAPAData = GetPawnExtendDataForProlongation(primaryContract, extend);
			if (tempAPAData == null)
			{
				throw new Exception("не удалось создать объект продления AdditionalPawnAgreement: " + contract.ID);
			}
			LoanerPawnObject tempPawnData = GetLoanerPawnObject(primaryContract, client, collateral);
			tempAPAData.PawnObjects = new List<LoanerPawnObjectSImpleInfo>();
			tempAPAData.PawnObjects.Add(tempPawnData.SimpleInfo);
			msgPawnExtend = new AdditionalPawnAgreementMsg();
			msgPawnExtend.MsgID = msgID;
			msgPawnExtend.MsgData = tempAPAData;
			msgID += 1;
			logMessages.Add(new AscortLog
			{
				PrimaryContract = primaryContract,
				PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
				Contract = contract,
				ContractOriginalClosedDate = GetOriginalClosedDate(contract),
				Operation = operation,
				Client = client,
				Msg = msgPawnExtend
			});

			// 5. выгрузить сумму тела займа
			InterestCalculationMsg oldMsgCalculationBody = null;
			// The old-term principal is reversed directly. The ID ends with the prolongation
			// number and the day before the new start, so a start on the 11th gives the 10th.
			// Amount is minus the original contract sum, e.g. -10000.
			InterestCalculationObject oldTempIOCalcObjBody = new InterestCalculationObject()
			{
				ID = contract.ID + "-начисление-тело-" + extend.Number + "-" + extend.ProngationDate.AddDays(-1).ToString(Config.DefaultDateFormat),
				Dept = "filial_" + primaryContract.FilialId,
				Date = operation.AccountingDate.ToString(AscortDateFormat),
				Client = client.ID.ToString(),
				Loan = primaryContract.ID.ToString(),
				Accrual = "тело",
				Amount = Convert.ToDouble(contract.OriginalContractSumSt) * -1,
				PayDate = extend.ProngationDate.ToString(AscortDateFormat)
			};
			oldMsgCalculationBody = new InterestCalculationMsg();
			oldMsgCalculationBody.MsgID = msgID;
			oldMsgCalculationBody.MsgData = oldTempIOCalcObjBody;
			msgID += 1;
			logMessages.Add(new AscortLog
			{
				PrimaryContract = primaryContract,
				PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
				Contract = contract,
				ContractOriginalClosedDate = GetOriginalClosedDate(contract),
				Operation = operation,
				Client = client,
				OriginalSum = calculationPercentSum,
				Msg = oldMsgCalculationBody
			});
			InterestCalculationMsg msgCalculationBody = null;
			// The new-term principal is the same original sum, payable when the prolongation ends.
			// Its ID is dated by ProlongationToDate, so it differs from the reversal's ID.
			InterestCalculationObject tempIOCalcObjBody = new InterestCalculationObject()
			{
				ID = contract.ID + "-начисление-тело-" + extend.Number + "-" + extend.ProlongationToDate.ToString(Config.DefaultDateFormat),
				Dept = "filial_" + primaryContract.FilialId,
				Date = operation.AccountingDate.ToString(AscortDateFormat),
				Client = client.ID.ToString(),
				Loan = primaryContract.ID.ToString(),
				Accrual = "тело",
				Amount = Convert.ToDouble(contract.OriginalContractSumSt),
				PayDate = extend.ProlongationToDate.ToString(AscortDateFormat)
			};
			msgCalculationBody = new InterestCalculationMsg();
			msgCalculationBody.MsgID = msgID;
			msgCalculationBody.MsgData = tempIOCalcObjBody;
			msgID += 1;
			logMessages.Add(new AscortLog
			{
				PrimaryContract = primaryContract,
				PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
				Contract = contract,
				ContractOriginalClosedDate = GetOriginalClosedDate(contract),
				Operation = operation,
				Client = client,
				OriginalSum = calculationPercentSum,
				Msg = msgCalculationBody
			});

			// 6. Формируем список сообщений для отправки
			// первое - расчет процентов на данный момент
			if (msgCalculationPercent != null)
			{
				messages.Add(msgCalculationPercent);
			}
			if (msgCalculationExtend != null)
			{
				messages.Add(msgCalculationExtend);
			}
			// второе - списания прощения
			if (msgOldACPaymentList.Count > 0)
			{
				messages.AddRange(msgOldACPaymentList);
			}
			// третье - выгрузка бордерó
			messages.Add(msgExtendLoan);
			// четвертое- выгрузка залога
			messages.Add(msgPawnExtend);
			// пятое - списание начисления тела за старый период
			if (oldMsgCalculationBody != null)
			{
				messages.Add(oldMsgCalculationBody);
			}
			// седьмое - начисление тела займа
			if (msgCalculationBody != null)
			{
				messages.Add(msgCalculationBody);
			}
			// Forgiveness messages were numbered right after the payments but are placed last in
			// the list, so MsgID order and list order differ here.
			if (msgForgivness != null && msgForgivness.Count > 0)
			{
				messages.AddRange(msgForgivness);
			}

			return messages;
		}

		/// <summary>
		/// Resolves the payment form title for an operation. The payment operation is the operation
		/// itself if it is a payment, otherwise its first related payment operation. That
		/// operation's source code gives the source, and the source's transfer type gives the
		/// title, suffixed with the branch ID. A null operation skips the lookup and yields the
		/// cash form.
		/// </summary>
		public string GetSourceTitle(Operation operation, long filialId)
        {
            SourceObject source = null;
            if(operation != null)
            {
                Operation paymentOperation = null;
                // A non-payment operation must have a related payment operation; otherwise export
                // stops with an exception.
                if (!operation.IsPaymentOperation)
                {
                    paymentOperation = operation.GetAllRelatedOperations().FirstOrDefault(x => x.IsPaymentOperation);
                    if (paymentOperation == null)
                    {
                        throw new Exception("для операции " + operation.Id + " не найдено платежной операции");
                    }
                }
                else
                {
                    paymentOperation = operation;
                }
                // A source code that SourcesManager does not resolve raises an exception instead
                // of falling back to cash.
                source = SourcesManager.GetSourceByCode(paymentOperation.SourceCode);
                if (source == null)
                {
                    throw new Exception("для операции " + paymentOperation.Id + " не задан источник оплаты");
                }
            }
            // Cash is the default form when there is no operation or the source type is NotUsed.
            MoneyTransferTypes tempTransType = MoneyTransferTypes.Cash;
            if(source != null)
            {
                if(source.AdditionalInfo != null)
                {
                    // A source with no AdditionalInfo, or with type None, keeps the cash default.
                    if(source.AdditionalInfo.SourceType != MoneyTransferTypes.None)
                    {
                        tempTransType = source.AdditionalInfo.SourceType;
                    }
                }
            }
            // The form title gets a branch suffix, e.g. "наличные-12".
            var tempResult = tempTransType.ToBaseViewRepresentation();
            // The branch suffix is added only to a non-empty title.
            if(!String.IsNullOrEmpty(tempResult))
            {
                tempResult += "-" + filialId;
            }
            // For this registry key every bank form is sent under one fixed bank title instead of
            // the branch one.
            if (Config.RegKey == "reg-key-placeholder-2")
            {
                if(tempResult.StartsWith(SourceBankTitle))
                {
                    tempResult = "банк-64";
                }
            }

            return tempResult;
        }

        #region payments objs

        /// <summary>
        /// Splits the actual payments of one payment operation into up to three rows, in the order
        /// interest, principal, penalty; a category without a positive sum gives no row. Each row's
        /// ID is the operation ID with a category suffix, each row is dated on the operation day,
        /// and its payment form comes from GetSourceTitle.
        /// </summary>
        public List<PaymentObject> GetPaymentObjectsForPaymentOperation(Operation operation,
            DogovorInfo primaryContract, PaymentObjectTypes objectType)
        {
            List<PaymentObject> msgData = new List<PaymentObject>();
            var tempPay = operation.GetPayments(null);
            // PaymentsSum adds up every payment of a category, so interest payments of 300 and 200
            // give one interest row of 500.
            var percentSum = tempPay.Where(x => x.CategoryId == PaysStandartCategories.DogovorPercentPay).PaymentsSum();
            var summSum = tempPay.Where(x => x.CategoryId == PaysStandartCategories.DogovorBaseSummPay).PaymentsSum();
            var penySum = tempPay.Where(x=>x.CategoryId == PaysStandartCategories.DogovorPeny).PaymentsSum();
            PaymentObject tempResult = null;
            if (percentSum > 0)
            {
                // Same objectType switch as below, with no default branch.
                switch (objectType)
                {
                    case PaymentObjectTypes.StandartPayemnt:
                        tempResult = new PaymentObject();
                        break;
                    case PaymentObjectTypes.FullPayment:
                        tempResult = new FullPaymentObject();
                        break;
                    case PaymentObjectTypes.EarlyFullPayment:
                        tempResult = new FullEarlyPaymentObject();
                        break;
                }
                // The ID suffix names the category, so one operation yields at most one row per
                // category.
                tempResult.ID = operation.Id + "-payment-проценты";
                tempResult.Dept = "filial_" + primaryContract.FilialId;
                tempResult.Date = operation.AccountingDate.Date.ToString(AscortDateFormat);
                tempResult.Client = primaryContract.ClientId.ToString();
                tempResult.Loan = primaryContract.ID.ToString();
                tempResult.Accrual = "проценты";
                tempResult.Amount = percentSum;
                // GetSourceTitle is called for each row and resolves the source anew each time; it
                // throws when neither the operation nor its related operations include a payment
                // operation.
                tempResult.paymentForm = GetSourceTitle(operation, primaryContract.FilialId);
                tempResult.PayDate = operation.AccountingDate.Date.ToString(AscortDateFormat);
                msgData.Add(tempResult);
            }
            if (summSum > 0)
            {
                switch (objectType)
                {
                    case PaymentObjectTypes.StandartPayemnt:
                        tempResult = new PaymentObject();
                        break;
                    case PaymentObjectTypes.FullPayment:
                        tempResult = new FullPaymentObject();
                        break;
                    case PaymentObjectTypes.EarlyFullPayment:
                        tempResult = new FullEarlyPaymentObject();
                        break;
                }
                tempResult.ID = operation.Id + "-payment-тело";
                tempResult.Dept = "filial_" + primaryContract.FilialId;
                tempResult.Date = operation.AccountingDate.Date.ToString(AscortDateFormat);
                tempResult.Client = primaryContract.ClientId.ToString();
                tempResult.Loan = primaryContract.ID.ToString();
                tempResult.Accrual = "тело";
                tempResult.Amount = summSum;
                tempResult.paymentForm = GetSourceTitle(operation, primaryContract.FilialId);
                tempResult.PayDate = operation.AccountingDate.Date.ToString(AscortDateFormat);
                msgData.Add(tempResult);
            }
            if(penySum > 0)
            {
                switch (objectType)
                {
                    case PaymentObjectTypes.StandartPayemnt:
                        tempResult = new PaymentObject();
                        break;
                    case PaymentObjectTypes.FullPayment:
                        tempResult = new FullPaymentObject();
                        break;
                    case PaymentObjectTypes.EarlyFullPayment:
                        tempResult = new FullEarlyPaymentObject();
                        break;
                }
                tempResult.ID = operation.Id + "-payment-пени";
                tempResult.Dept = "filial_" + primaryContract.FilialId;
                tempResult.Date = operation.AccountingDate.Date.ToString(AscortDateFormat);
                tempResult.Client = primaryContract.ClientId.ToString();
                tempResult.Loan = primaryContract.ID.ToString();
                tempResult.Accrual = "пени";
                tempResult.Amount = penySum;
                tempResult.paymentForm = GetSourceTitle(operation, primaryContract.FilialId);
                tempResult.PayDate = operation.AccountingDate.Date.ToString(AscortDateFormat);
                msgData.Add(tempResult);
            }
            return msgData;
        }

        /// <summary>
        /// для продления/пополнения
        /// </summary>
        public List<PaymentObject> GetPaymentObjects(Operation operation,
            DogovorInfo primaryContract, DogovorInfo contract, PaymentObjectTypes objectType, out List<ForgivenessObject> forgivenessList)
        {
            forgivenessList = new List<ForgivenessObject>();
            ForgivenessObject tempForgivnObject = null;
            List<PaymentObject> msgData = new List<PaymentObject>();
            var tempCalcs = operation.GetCalculations(null);
            var percentSum = tempCalcs.Where(x => x.CategoryId == PaysStandartCategories.DogovorPercentPay)
                .CalculationsSum();
            var summSum = tempCalcs.Where(x => x.CategoryId == PaysStandartCategories.DogovorBaseSummPay)
                .CalculationsSum();
            PaymentObject tempResult = null;
            if (percentSum > 0)
            {
                double priorSaleSum = 0;
                // Bonus detection walks through the payments of each interest calculation.
                foreach (CalculationInfo calc in tempCalcs.Where(x => x.CategoryId == PaysStandartCategories.DogovorPercentPay))
                {
                    foreach (PayTask pay in calc.GetPayments(null))
                    {
                        // Only payments of this source type whose payment operation also holds a
                        // client bonus payment of the same sum are treated as bonus-covered.
                        if (pay.SourceTypeId == SourcesManager.InnerSourceCode)
                        {
                            // Each candidate payment loads its payment operation and counts
                            // bonus-category payments of exactly the same sum, so an inner payment
                            // of 150 counts only if that operation also has a 150 bonus payment.
                            var tempOperation = new OperationItemsFactory().GetById(pay.PaymentOperationId);
                            var tempRelatedCalcSum = tempOperation.GetPayments(null).Where(x => x.CategoryId == DRADELIN.Base.PaymentCategories.Config.PaysCategoryClientBonus
                                 && x.Sum == pay.Sum).Count();
                            if(tempRelatedCalcSum > 0)
                            {
                                priorSaleSum += pay.Sum;
                            }
                        }
                    }
                }
                // Bonus-covered interest is removed from the paid amount and reported as
                // forgiveness instead.
                if(priorSaleSum > 0)
                {
                    // E.g. interest of 500 with 150 paid by bonus gives a payment row of 350 and a
                    // forgiveness row of 150.
                    percentSum -= priorSaleSum;
                }
                // If the bonus covers all of the interest, neither a payment nor a forgiveness row
                // is produced for interest.
                if (percentSum > 0)
                {
                    if (priorSaleSum > 0)
                    {
                        tempForgivnObject = new ForgivenessObject();
                        tempForgivnObject.ID = operation.Id + "-проценты-прощение";
                        tempForgivnObject.Dept = "filial_" + primaryContract.FilialId;
                        tempForgivnObject.Date = operation.AccountingDate.Date.ToString(AscortDateFormat);
                        tempForgivnObject.Client = primaryContract.ClientId.ToString();
                        tempForgivnObject.Loan = primaryContract.ID.ToString();
                        tempForgivnObject.InterestAmount = priorSaleSum;
                        tempForgivnObject.ChargeOffReason = "списание бонуса";
                        forgivenessList.Add(tempForgivnObject);
                    }
                    // No default branch; an objectType outside these three leaves tempResult null
                    // or from the previous block.
                    switch (objectType)
                    {
                        case PaymentObjectTypes.StandartPayemnt:
                            tempResult = new PaymentObject();
                            break;
                        case PaymentObjectTypes.FullPayment:
                            tempResult = new FullPaymentObject();
                            break;
                        case PaymentObjectTypes.EarlyFullPayment:
                            tempResult = new FullEarlyPaymentObject();
                            break;
                    }
                    tempResult.ID = operation.Id + "-payment-проценты";
                    tempResult.Dept = "filial_" + primaryContract.FilialId;
                    tempResult.Date = operation.AccountingDate.Date.ToString(AscortDateFormat);
                    tempResult.Client = primaryContract.ClientId.ToString();
                    tempResult.Loan = primaryContract.ID.ToString();
                    tempResult.Accrual = "проценты";
                    tempResult.Amount = percentSum;
                    tempResult.paymentForm = GetSourceTitle(operation, primaryContract.FilialId);
                    tempResult.PayDate = operation.AccountingDate.Date.ToString(AscortDateFormat);
                    msgData.Add(tempResult);
                }
            }
            if (summSum > 0)
            {
                switch (objectType)
                {
                    case PaymentObjectTypes.StandartPayemnt:
                        tempResult = new PaymentObject();
                        break;
                    case PaymentObjectTypes.FullPayment:
                        tempResult = new FullPaymentObject();
                        break;
                    case PaymentObjectTypes.EarlyFullPayment:
                        tempResult = new FullEarlyPaymentObject();
                        break;
                }
                tempResult.ID = operation.Id + "-payment-тело";
                tempResult.Dept = "filial_" + primaryContract.FilialId;
                tempResult.Date = operation.AccountingDate.Date.ToString(AscortDateFormat);
                tempResult.Client = primaryContract.ClientId.ToString();
                tempResult.Loan = primaryContract.ID.ToString();
                tempResult.Accrual = "тело";
                tempResult.Amount = summSum;
                tempResult.paymentForm = GetSourceTitle(operation, primaryContract.FilialId);
                tempResult.PayDate = operation.AccountingDate.Date.ToString(AscortDateFormat);
                msgData.Add(tempResult);
            }
            // The extension fee is read from the additional-services category of the same
            // calculations.
            var extendSumm = tempCalcs.Where(x => x.CategoryId == DRADELIN.Base.PaymentCategories.Config.PaysCategoryAddServices)
                .CalculationsSum();
            if (extendSumm > 0)
            {
                double priorSaleSum = 0;
                foreach (var calc in tempCalcs.Where(x => x.CategoryId == DRADELIN.Base.PaymentCategories.Config.PaysCategoryAddServices))
                {
                    foreach (PayTask pay in calc.GetPayments(null))
                    {
                        // For the extension fee every payment of this source type counts as bonus,
                        // with no cross-check of the payment operation.
                        if (pay.SourceTypeId == SourcesManager.InnerSourceCode)
                        {
                            priorSaleSum += pay.Sum;
                        }
                    }
                }
                if (priorSaleSum > 0)
                {
                    // E.g. a fee of 300 with 100 paid by bonus gives a 200 payment row and a 100
                    // forgiveness row; a fee paid entirely by bonus gives neither.
                    extendSumm -= priorSaleSum;
                }
                if (extendSumm > 0)
                {
                    if (priorSaleSum > 0)
                    {
                        tempForgivnObject = new ForgivenessObject();
                        tempForgivnObject.ID = operation.Id + "-продление-прощение";
                        tempForgivnObject.Dept = "filial_" + primaryContract.FilialId;
                        tempForgivnObject.Date = operation.AccountingDate.Date.ToString(AscortDateFormat);
                        tempForgivnObject.Client = primaryContract.ClientId.ToString();
                        tempForgivnObject.Loan = primaryContract.ID.ToString();
                        tempForgivnObject.FeeAmount = priorSaleSum;
                        tempForgivnObject.ChargeOffReason = "списание бонуса";
                        forgivenessList.Add(tempForgivnObject);
                    }
                    // The fee is always sent as a simple payment, whatever objectType asked for.
                    tempResult = new PaymentObject();
                    tempResult.ID = operation.Id + "-payment-продление";
                    tempResult.Dept = "filial_" + primaryContract.FilialId;
                    tempResult.Date = operation.AccountingDate.Date.ToString(AscortDateFormat);
                    tempResult.Client = primaryContract.ClientId.ToString();
                    tempResult.Loan = primaryContract.ID.ToString();
                    tempResult.Accrual = "продление";
                    tempResult.Amount = extendSumm;
                    tempResult.paymentForm = GetSourceTitle(operation, primaryContract.FilialId);
                    tempResult.PayDate = operation.AccountingDate.Date.ToString(AscortDateFormat);
                    msgData.Add(tempResult);
                }
            }

            return msgData;
        }
        #endregion
        /// <summary>
        /// Sale-of-pledge export for the prolongation flow. It derives principal, planned and
        /// extra-period interest, an overdue penalty and the refund from the tariff and sale data.
        /// It then sends the caller's interest sum, a penalty accrual and the foreclosure sale, in
        /// that order.
        /// </summary>
        public List<MsgWithId> BuildRealisationExportJson_ForExtend(double calculationSum, Operation operation,
			DogovorInfo contract, ClientInfo client, bool addCompanyIdToRealisationUser, out List<AscortLog> logMessages)
		{
			logMessages = new List<AscortLog>();
			List<MsgWithId> messages = new List<MsgWithId>();
			DogovorInfo primaryContract = null;
			if (contract.ParentContractId > 0)
			{
				var parentsContracts = contract.ParentContractsIds.Select(x => new ContractItemsFactory().GetById(x, null));
				var tempContract = parentsContracts.LastOrDefault();
				if (tempContract != null)
				{
					primaryContract = tempContract as DogovorInfo;
				}
			}
			else
			{
				primaryContract = contract;
			}

			if (primaryContract == null)
			{
				throw new Exception("не удалось получить родительский договор для текущего договора: " + contract.ItemID);
			}
			CollateralBase collateral = primaryContract.GetMainCollateral();

			// 0. Начисления
			// 0.01 по бодику договора
			double zz_zaimSum = primaryContract.ContractSum;
			// 0.02. основная плановая сумма %
			double zz_percentSumPrimary = primaryContract.Tarif.DogovorPeriodPay;
			// 0.04. сумма %, начисленных по дополнительному периоду
			double zz_dayliPeriodPay = primaryContract.Tarif.FloatDogovorDaylyPay;
			// The sale date is read from CarSaleInfo, which must be present on the primary
			// contract.
			var tempRealisationDate = primaryContract.CarSaleInfo.SaledDate;
			// Days from the planned closing date to the sale date; the sign is flipped so a sale
			// after closing gives a positive count, e.g. closed on the 10th and sold on the 25th
			// gives 15.
			var tempCountDays_5 = (-1) * Convert.ToInt32((primaryContract.ClosedDate.Date - tempRealisationDate.Date).TotalDays);
			// Extra-period interest is the daily tariff pay times those days: 50 a day over 15
			// days gives 750. A sale before the closing date gives a negative day count and so a
			// negative amount.
			double zz_fioPercentSumm = zz_dayliPeriodPay * tempCountDays_5;
			// The year length comes from the actual closing date, so 365 or 366.
			var tempCountDaysInYear = DateTools.GetCountDaysInYear(primaryContract.FactClosedDate);
			// 0.05. сумма %, начисленных как штраф
			double zz_overduePercentSumm = Math.Round((zz_percentSumPrimary + zz_zaimSum) * ((0.2 / tempCountDaysInYear) * tempCountDays_5), 2);
			// 0.06. прочие расходы - выплаты из таблицы автопогашений
			var zz_otherExpensesSum = primaryContract.GetLombardMoneyInfo(null).AutoExpenses.PaymentsSum();
			// 0.07. резервный фонд
			double zz_additSumm = 0;
			// 0.08.423 Долг заемщика по кредиту, предоставленному для проведения расчетов 
			double zz_allRevenue = zz_zaimSum + zz_percentSumPrimary + zz_fioPercentSumm + zz_overduePercentSumm + zz_otherExpensesSum -
				zz_additSumm;
			// What is left of the sale price after all debts; a negative value is clamped to zero
			// as the refund later on.
			double zzTotalBalance = Math.Round(primaryContract.CarSaleInfo.SaleSumm - zz_allRevenue, 2);

			long msgID = 1;
			InterestCalculationMsg msgCalculationPercent = null;
			double calculationPercentSum = 0.0;
			// Negative numbers stand in the ID suffix where no prolongation number exists, so the
			// IDs -1, -2, -3 and -4 built for closing, period end, sale interest and sale penalty
			// never clash with real prolongation numbers.
			InterestCalculationObject tempIOCalcObjPercent = GetInterestCalculationObjectForPercent_ForExtend(operation.AccountingDate.Date, calculationSum, operation.AccountingDate.Date, -3,
				primaryContract, client);

			if (tempIOCalcObjPercent != null)
			{
				msgCalculationPercent = new InterestCalculationMsg();
				msgCalculationPercent.MsgID = msgID;
				msgCalculationPercent.MsgData = tempIOCalcObjPercent;
				msgID += 1;
				logMessages.Add(new AscortLog
				{
					PrimaryContract = primaryContract,
					PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
					Contract = contract,
					ContractOriginalClosedDate = GetOriginalClosedDate(contract),
					Operation = operation,
					Client = client,
					OriginalSum = calculationPercentSum,
					Msg = msgCalculationPercent
				});
			}

			InterestCalculationMsg msgCalculationPenii = null;
			// The penalty accrual carries the computed overdue sum; a zero or negative penalty
			// gives null and no message.
			InterestCalculationObject tempIOCalcObjPenii = GetInterestCalculationObjectForPercent_ForExtend(operation.AccountingDate.Date, zz_overduePercentSumm, operation.AccountingDate.Date, -4,
				primaryContract, client);
			if (tempIOCalcObjPenii != null)
			{
				// Only the penalty row carries ByCD.
				tempIOCalcObjPenii.ByCD = true;
				// The ID is rebuilt so the penalty row does not share the interest row's ID built
				// from the same date and number.
				tempIOCalcObjPenii.ID = tempIOCalcObjPenii.ID.Replace("-начисление-проценты-", "-начисление-штраф-");
				tempIOCalcObjPenii.Accrual = "штраф";
				msgCalculationPenii = new InterestCalculationMsg();
				msgCalculationPenii.MsgID = msgID;
				msgCalculationPenii.MsgData = tempIOCalcObjPenii;
				msgID += 1;
				logMessages.Add(new AscortLog
				{
					PrimaryContract = primaryContract,
					PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
					Contract = contract,
					ContractOriginalClosedDate = GetOriginalClosedDate(contract),
					Operation = operation,
					Client = client,
					OriginalSum = calculationPercentSum,
					Msg = msgCalculationPenii
				});
			}

			// The sale gets extra-period plus planned interest as one interest figure, with the
			// penalty and the refund passed separately.
			RealisationObject tempCPFObj = GetRealisationObject_ForExtend(zz_zaimSum, (zz_fioPercentSumm + zz_percentSumPrimary),
				zz_overduePercentSumm, zzTotalBalance, operation, primaryContract, contract, client,
				collateral, addCompanyIdToRealisationUser);
			ClosedForeclosureSalePaymentMsg msgClosedForeclosureSalePayment = new ClosedForeclosureSalePaymentMsg();
			msgClosedForeclosureSalePayment.MsgID = msgID;
			msgClosedForeclosureSalePayment.MsgData = tempCPFObj;
			msgID += 1;
			logMessages.Add(new AscortLog
			{
				PrimaryContract = primaryContract,
				PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
				Contract = contract,
				ContractOriginalClosedDate = GetOriginalClosedDate(contract),
				Operation = operation,
				Client = client,
				Msg = msgClosedForeclosureSalePayment
			});

			if (msgCalculationPercent != null)
			{
				messages.Add(msgCalculationPercent);
			}
			if (msgCalculationPenii != null)
			{
				messages.Add(msgCalculationPenii);
			}
			messages.Add(msgClosedForeclosureSalePayment);

			return messages;
		}

        /// <summary>
        /// Sale-of-pledge export outside the prolongation flow. It sends incremental interest up to
        /// the sale day, then the foreclosure sale, whose interest and refund come from the
        /// contract's own percent calculation for that day.
        /// </summary>
        public List<MsgWithId> BuildRealisationExportJson(bool calcWithKop, bool calcThirdPercentPeriod,
            DateTime prevPeriodEnd, Operation operation, DogovorInfo contract, ClientInfo client, out List<AscortLog> logMessages)
		{
			logMessages = new List<AscortLog>();
			List<MsgWithId> messages = new List<MsgWithId>();
			DogovorInfo primaryContract = null;
			if (contract.ParentContractId > 0)
			{
				// The primary contract is found through the last parent ID, as in the other
				// builders.
				var parentsContracts = contract.ParentContractsIds.Select(x => new ContractItemsFactory().GetById(x, null));
				var tempContract = parentsContracts.LastOrDefault();
				if (tempContract != null)
				{
					primaryContract = tempContract as DogovorInfo;
				}
			}
			else
			{
				primaryContract = contract;
			}

			if (primaryContract == null)
			{
				throw new Exception("не удалось получить родительский договор для текущего договора: " + contract.ItemID);
			}
			CollateralBase collateral = primaryContract.GetMainCollateral();

			// 1. расчитать начисление по процентам на данный момент
			// Часть 1. завершение предыдущего периода (расчет идет до факт.даты закрытия)
			// часть 2. новый период до новой факт. даты закрытия
			// В результате выдается одна сумма
			DateTime realPrevPeriodEnd = prevPeriodEnd;
			// Same rule as for extension: any opening or top-up after prevPeriodEnd up to the sale
			// day makes the accrual be sent in full.
			if (contract.GetContractOperations(false).Where(x => x.Id != operation.Id && x.AccountingDate >= prevPeriodEnd.AddDays(1) && x.AccountingDate < operation.AccountingDate.Date.AddDays(1) && (x.OperationType == OperationTypes.OpenContract || x.OperationType == OperationTypes.ContractPrepayment)).Count() > 0)
			{
				realPrevPeriodEnd = DateTime2.MinSystemDate;
			}
			long msgID = 1;
			InterestCalculationMsg msgCalculationPercent = null;
			double calculationPercentSum = 0.0;
            // Interest runs on the current contract, not the primary one, up to the operation's
            // accounting day.
            InterestCalculationObject tempIOCalcObjPercent = GetInterestCalculationObjectForPercent(calcWithKop, calcThirdPercentPeriod, operation.AccountingDate.Date, realPrevPeriodEnd, 
                primaryContract, contract, client, out calculationPercentSum);
			if (tempIOCalcObjPercent != null)
			{
				msgCalculationPercent = new InterestCalculationMsg();
				msgCalculationPercent.MsgID = msgID;
				msgCalculationPercent.MsgData = tempIOCalcObjPercent;
				msgID += 1;
				logMessages.Add(new AscortLog
				{
					PrimaryContract = primaryContract,
					PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
					Contract = contract,
					ContractOriginalClosedDate = GetOriginalClosedDate(contract),
					Operation = operation,
					Client = client,
					OriginalSum = calculationPercentSum,
					Msg = msgCalculationPercent
				});
			}

			// Выведение договора в реализацию
			RealisationObject tempCPFObj = GetRealisationObject(calcThirdPercentPeriod, operation, primaryContract, contract, client, collateral);
			ClosedForeclosureSalePaymentMsg msgClosedForeclosureSalePayment = new ClosedForeclosureSalePaymentMsg();
			msgClosedForeclosureSalePayment.MsgID = msgID;
			msgClosedForeclosureSalePayment.MsgData = tempCPFObj;
			msgID += 1;
			logMessages.Add(new AscortLog
			{
				PrimaryContract = primaryContract,
				PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
				Contract = contract,
				ContractOriginalClosedDate = GetOriginalClosedDate(contract),
				Operation = operation,
				Client = client,
				Msg = msgClosedForeclosureSalePayment
			});

			// Формируем список сообщений для отправки
			// первое - расчет процентов на данный момент
			if (msgCalculationPercent != null)
			{
				messages.Add(msgCalculationPercent);
			}
			// второе - выведение в реализацию
			messages.Add(msgClosedForeclosureSalePayment);

			return messages;
		}

		//продление
		protected RealisationObject GetRealisationObject_ForExtend(double zz_zaimSum, double zz_percentSum,
			double zz_penySum, double zz_returnedSum,
			Operation operation, DogovorInfo primaryContract, DogovorInfo contract, ClientInfo client, 
			CollateralBase collateral, bool addCompanyIdToRealisationUser)
		{
			RealisationObject msgData = new RealisationObject();
			msgData.ID = operation.Id.ToString();
			msgData.Date = operation.AccountingDate.ToString(AscortDateFormat);
			msgData.Dept = "filial_" + primaryContract.FilialId;
			msgData.PawnObjectBuyer = "код-клиента-реализации-залога";
			msgData.PawnObjectBuyerAgreement = "код-договора-с-покупателем-залога";
			if (addCompanyIdToRealisationUser == true)
			{
				// The company suffix keeps buyer codes apart between companies when asked.
				msgData.PawnObjectBuyer += "_" + primaryContract.CompanyId;
				msgData.PawnObjectBuyerAgreement += "_" + primaryContract.CompanyId;
			}
			// Client comes from the primary contract's Client object, which must be loaded.
			msgData.Client = primaryContract.Client.ID.ToString();
			msgData.Loan = primaryContract.ID.ToString();
			msgData.PawnAgreement = "PawnAgrreement_" + primaryContract.ID;
			msgData.Amount = operation.Sum;
			// A zero sale amount is sent as 1, so Amount is never zero.
			if (msgData.Amount == 0)
			{
				msgData.Amount = 1;
			}
			msgData.PaymentForm = GetSourceTitle(operation, primaryContract.FilialId);
			msgData.PawnObjects = new List<PawnObject>();
			PawnObject tempPawnObj = new PawnObject();
			tempPawnObj.ID = "loan_" + primaryContract.ID;
			// The transfer operation is only checked for presence here; principal comes from the
			// caller.
			var tempTransferObj = contract.GetContractOperations(true).FirstOrDefault(x => x.OperationType == OperationTypes.MoveToRealisation);
			if (tempTransferObj == null)
			{
				throw new Exception("не найдена операция перевода в реализацию");
			}
			tempPawnObj.PrincipalAmount = zz_zaimSum;
			msgData.PrincipalAmount = zz_zaimSum;
			tempPawnObj.InterestAmount = zz_percentSum;
			msgData.InterestAmount = zz_percentSum;
			msgData.PenaltyAmountByCD = zz_penySum;
			// PawnAmount requires a collateral and reads its EvaluationValue directly.
			tempPawnObj.PawnAmount = collateral.EvaluationValue;
			tempPawnObj.Price = operation.Sum;
			// Same rule for the item price: never zero.
			if (tempPawnObj.Price == 0)
			{
				tempPawnObj.Price = 1;
			}
			tempPawnObj.RefundAmount = zz_returnedSum;
			// The refund to the borrower is never negative.
			if (tempPawnObj.RefundAmount < 0)
			{
				tempPawnObj.RefundAmount = 0;
			}
			msgData.PawnObjects.Add(tempPawnObj);
			return msgData;
		}

		/// <summary>
		/// Foreclosure sale built from the contract's own calculation for the sale day. Interest is
		/// the sum of the base, additional and penalty parts, and principal is the sum of the
		/// transfer-to-sale operation.
		/// </summary>
		protected RealisationObject GetRealisationObject(bool calcThirdPercentPeriod, Operation operation, DogovorInfo primaryContract, DogovorInfo contract,
			ClientInfo client, CollateralBase collateral)
		{
			RealisationObject msgData = new RealisationObject();
			msgData.ID = operation.Id.ToString();
			msgData.Date = operation.AccountingDate.ToString(AscortDateFormat);
			msgData.Dept = "filial_" + primaryContract.FilialId;
			msgData.PawnObjectBuyer = "код-клиента-реализации-залога";
			msgData.PawnObjectBuyerAgreement = "код-договора-с-покупателем-залога";
			msgData.Client = primaryContract.Client.ID.ToString();
			msgData.Loan = primaryContract.ID.ToString();
			msgData.PawnAgreement = "PawnAgrreement_" + primaryContract.ID;
			msgData.Amount = operation.Sum;
			if (msgData.Amount == 0)
			{
				msgData.Amount = 1;
			}
			msgData.PaymentForm = GetSourceTitle(operation, primaryContract.FilialId);
			msgData.PawnObjects = new List<PawnObject>();
			PawnObject tempPawnObj = new PawnObject();
			tempPawnObj.ID = "loan_" + primaryContract.ID;
			int tempClosedDays = 0;
			int tempOverdueDays = 0;
			double tempPercent = 0;
			double tempAdditPercent = 0;
			double tempPeny = 0;
			contract.CalculatePercentForBiletByDate(calcThirdPercentPeriod, operation.AccountingDate.Date, out tempClosedDays, out tempOverdueDays,
				out tempPercent, out tempAdditPercent, out tempPeny);
			// E.g. base 2000, additional 800 and penalty 200 give 3000 of total interest.
			double summTotalPercent = tempPercent + tempAdditPercent + tempPeny;
			var tempTransferObj = contract.GetContractOperations(true)
				.FirstOrDefault(x => x.OperationType == OperationTypes.MoveToRealisation);
			if (tempTransferObj == null)
			{
				throw new Exception("не найдена операция перевода в реализацию");
			}

			// Principal is taken from the transfer-to-sale operation, so the sale cannot be
			// exported before that operation exists.
			var tempDemure = tempTransferObj.Sum;
			tempPawnObj.PrincipalAmount = tempDemure;
			msgData.PrincipalAmount = tempDemure;
			tempPawnObj.InterestAmount = summTotalPercent;
			msgData.InterestAmount = summTotalPercent;
			tempPawnObj.PawnAmount = collateral.EvaluationValue;
			tempPawnObj.Price = operation.Sum;
			if(tempPawnObj.Price == 0)
			{
				tempPawnObj.Price = 1;
			}
			// Refund is the sale price minus principal and all interest: 15000 - (10000 + 3000) =
			// 2000.
			tempPawnObj.RefundAmount = operation.Sum - (tempDemure + summTotalPercent);
			if (tempPawnObj.RefundAmount < 0)
			{
				tempPawnObj.RefundAmount = 0;
			}
			msgData.PawnObjects.Add(tempPawnObj);
			return msgData;
		}

		/// <summary>
		/// Payment export: one PaymentMsg per row from GetPaymentObjectsForPaymentOperation, with a
		/// penalty accrual placed right before each penalty payment. Messages are numbered and
		/// returned in that order.
		/// </summary>
		public List<MsgWithId> BuildPaymentsForPaymentOperationExportJson(Operation operation,
            DogovorInfo contract, ClientInfo client, out List<AscortLog> logMessages)
        {
            logMessages = new List<AscortLog>();
            List<MsgWithId> messages = new List<MsgWithId>();
            DogovorInfo primaryContract = contract;
            if (primaryContract == null)
            {
                throw new Exception("не удалось получить родительский договор для текущего договора: " + contract.ItemID);
            }
            
            int msgID = 1;
			foreach (PaymentObject tempPaymentObj in GetPaymentObjectsForPaymentOperation(operation, primaryContract, PaymentObjectTypes.StandartPayemnt))
            {
                var tempMsgPayment = new PaymentMsg();
                tempMsgPayment.MsgID = msgID;
                tempMsgPayment.MsgData = tempPaymentObj;
                if (tempMsgPayment.MsgData.Accrual == "пени")
                {
                    // E.g. a penalty payment of 120 reached with msgID 3 gives an accrual of 120
                    // numbered 3 and payable on the payment day, and the payment itself is
                    // numbered 4.
                    var tempIOCalcObjPenii = GetInterestCalculationObjectForPeny_ForGraph(tempMsgPayment.MsgData.Amount, primaryContract, client, operation);
                    if (tempIOCalcObjPenii != null)
                    {
                        InterestCalculationMsg msgCalculationPenii = new InterestCalculationMsg();
                        msgCalculationPenii.MsgID = msgID;
                        msgCalculationPenii.MsgData = tempIOCalcObjPenii;
                        msgID += 1;
                        logMessages.Add(new AscortLog
                        {
                            PrimaryContract = primaryContract,
                            PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                            Contract = contract,
                            ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                            Operation = null,
                            Client = client,
                            Msg = msgCalculationPenii
                        });
                        messages.Add(msgCalculationPenii);
                        // The payment takes the next ID after the penalty increments.
                        tempMsgPayment.MsgID = msgID;
                    }
                }
                messages.Add(tempMsgPayment);
                msgID += 1;
                logMessages.Add(new AscortLog
                {
                    PrimaryContract = primaryContract,
                    PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                    Contract = contract,
                    ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                    Operation = operation,
                    Client = client,
                    Msg = tempMsgPayment
                });
            }

            return messages;
        }

        /// <summary>
        /// Closing export: incremental interest up to the actual closing date, then the operation's
        /// calculated payments. They go out as full payments when the contract closed on or after
        /// the planned date, and as early full payments when it closed before.
        /// </summary>
        public List<MsgWithId> BuildCloseContractExportJson(bool calcWithKop, bool calcThirdPercentPeriod,
            DateTime prevPeriodEnd, Operation operation, DogovorInfo contract, ClientInfo client, out List<AscortLog> logMessages)
        {
            logMessages = new List<AscortLog>();
            List<MsgWithId> messages = new List<MsgWithId>();
            DogovorInfo primaryContract = null;
            if (contract.ParentContractId > 0)
            {
                // Same parent lookup as the other builders.
                var parentsContracts = contract.ParentContractsIds.Select(x => new ContractItemsFactory().GetById(x, null));
                var tempContract = parentsContracts.LastOrDefault();
                if (tempContract != null)
                {
                    primaryContract = tempContract as DogovorInfo;
                }
            }
            else
            {
                primaryContract = contract;
            }

            if (primaryContract == null)
            {
                throw new Exception("не удалось получить родительский договор для текущего договора: " + contract.ItemID);
            }
            // 1. расчитать начисление по процентам на данный момент
            // Часть 1. завершение предыдущего периода (расчет идет до факт.даты закрытия)
            // часть 2. новый период до новой факт. даты закрытия
            // В результате выдается одна сумма
            DateTime realPrevPeriodEnd = prevPeriodEnd;
            // Same rule up to the actual closing day of the contract.
            if (contract.GetContractOperations(false).Where(x => x.Id != operation.Id && x.AccountingDate >= prevPeriodEnd.AddDays(1) && x.AccountingDate < contract.FactClosedDate.Date.AddDays(1) && (x.OperationType == OperationTypes.OpenContract || x.OperationType == OperationTypes.ContractPrepayment)).Count() > 0)
            {
                realPrevPeriodEnd = DateTime2.MinSystemDate;
            }
            long msgID = 1;
            InterestCalculationMsg msgCalculationPercent = null;
            double calculationPercentSum = 0.0;
            // Interest is accrued up to FactClosedDate, which can differ from the operation's
            // accounting date.
            InterestCalculationObject tempIOCalcObjPercent = GetInterestCalculationObjectForPercent(calcWithKop, calcThirdPercentPeriod, contract.FactClosedDate, realPrevPeriodEnd,
                primaryContract, contract, client, out calculationPercentSum);
            if (tempIOCalcObjPercent != null)
            {
                msgCalculationPercent = new InterestCalculationMsg();
                msgCalculationPercent.MsgID = msgID;
                msgCalculationPercent.MsgData = tempIOCalcObjPercent;
                msgID += 1;
                logMessages.Add(new AscortLog
                {
                    PrimaryContract = primaryContract,
                    PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                    Contract = contract,
                    ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                    Operation = operation,
                    Client = client,
                    OriginalSum = calculationPercentSum,
                    Msg = msgCalculationPercent
                });
            }

			// Формируем список сообщений для отправки
			// первое - расчет процентов на данный момент
			if (msgCalculationPercent != null)
			{
				messages.Add(msgCalculationPercent);
			}

			// добавляем обычный платеж или полное погашение - отправлять полное в нужную дату
			FullPaymentMsg msgFullPayRepDef = null;
            FullEarlyPaymentMsg msgFullPayAfterCalc = null;
            // The planned date of the current contract, not the primary one, decides between full
            // and early full payment.
            var originalClosedDate = GetOriginalClosedDate(contract);
            // Closing on or after the planned date is a full payment; earlier closing is an early
            // full payment.
            if (contract.FactClosedDate >= originalClosedDate)
            {
                foreach (PaymentObject tempFPObject in GetPaymentObjects(operation, primaryContract, contract, PaymentObjectTypes.FullPayment
					, out var forgivessObjectList))
                {
                    msgFullPayRepDef = new FullPaymentMsg();
                    msgFullPayRepDef.MsgID = msgID;
                    // GetPaymentObjects creates the interest and principal rows as
                    // FullPaymentObject for this objectType, and the cast relies on that.
                    msgFullPayRepDef.MsgData = tempFPObject as FullPaymentObject;
                    messages.Add(msgFullPayRepDef);
                    msgID += 1;
                    logMessages.Add(new AscortLog
                    {
                        PrimaryContract = primaryContract,
                        PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                        Contract = contract,
                        ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                        Operation = operation,
                        Client = client,
                        Msg = msgFullPayRepDef
                    });
                }
            }
            else
            {
                foreach (PaymentObject tempFPEObject in GetPaymentObjects(operation, primaryContract, contract, PaymentObjectTypes.EarlyFullPayment
					, out var forgivessObjectList))
                {
                    msgFullPayAfterCalc = new FullEarlyPaymentMsg();
                    msgFullPayAfterCalc.MsgID = msgID;
                    msgFullPayAfterCalc.MsgData = tempFPEObject as FullEarlyPaymentObject;
                    messages.Add(msgFullPayAfterCalc);
                    msgID += 1;
                    logMessages.Add(new AscortLog
                    {
                        PrimaryContract = primaryContract,
                        PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                        Contract = contract,
                        ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                        Operation = operation,
                        Client = client,
                        Msg = msgFullPayAfterCalc
                    });
                }
            }

            return messages;
        }

        /// <summary>
        /// Closing export for the prolongation flow, with the interest sum given by the caller. The
        /// planned date is the end of the last prolongation when there is one. Payment rows are
        /// full or early full depending on that date, principal and interest rows are dated to it,
        /// and forgiveness rows are appended last.
        /// </summary>
        public List<MsgWithId> BuildCloseContractExportJson_ForExtend(bool calcWithKop, bool calcThirdPercentPeriod,
            double calculationSum, Operation operation, DogovorInfo contract, ClientInfo client, out List<AscortLog> logMessages)
        {
            logMessages = new List<AscortLog>();
            List<MsgWithId> messages = new List<MsgWithId>();
            DogovorInfo primaryContract = null;
            if (contract.ParentContractId > 0)
            {
                var parentsContracts = contract.ParentContractsIds.Select(x => new ContractItemsFactory().GetById(x, null));
                var tempContract = parentsContracts.LastOrDefault();
                if (tempContract != null)
                {
                    primaryContract = tempContract as DogovorInfo;
                }
            }
            else
            {
                primaryContract = contract;
            }

            if (primaryContract == null)
            {
                throw new Exception("не удалось получить родительский договор для текущего договора: " + contract.ItemID);
            }
			var originalClosedDate = GetOriginalClosedDate(contract);
			// With prolongations the closing date is the end of the last one.
			if (contract.ProlongationsInfo.PList != null && contract.ProlongationsInfo.PList.Count > 0)
			{
				originalClosedDate = contract.ProlongationsInfo.PList.Last().ProlongationToDate;
			}
			// 1. расчитать начисление по процентам на данный момент
			// Часть 1. завершение предыдущего периода (расчет идет до факт.даты закрытия)
			// часть 2. новый период до новой факт. даты закрытия
			// В результате выдается одна сумма
			long msgID = 1;
			InterestCalculationMsg msgCalculationPercent = null;
			double calculationPercentSum = 0.0;
			// Suffix -1 marks the closing accrual, which is dated on the actual closing day and
			// payable on the planned date.
			InterestCalculationObject tempIOCalcObjPercent = GetInterestCalculationObjectForPercent_ForExtend(contract.FactClosedDate, calculationSum, originalClosedDate, -1,
				contract, client);
			if (tempIOCalcObjPercent != null)
			{
				msgCalculationPercent = new InterestCalculationMsg();
				msgCalculationPercent.MsgID = msgID;
				msgCalculationPercent.MsgData = tempIOCalcObjPercent;
				msgID += 1;
				logMessages.Add(new AscortLog
				{
					PrimaryContract = primaryContract,
					PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
					Contract = contract,
					ContractOriginalClosedDate = GetOriginalClosedDate(contract),
					Operation = operation,
					Client = client,
					OriginalSum = calculationPercentSum,
					Msg = msgCalculationPercent
				});
			}

			// Формируем список сообщений для отправки
			// первое - расчет процентов на данный момент
			if (msgCalculationPercent != null)
			{
				messages.Add(msgCalculationPercent);
			}

			//FullPaymentMsg - используем выгрузки этого типа для выгрузки в новом договоре
			// добавляем обычный платеж или полное погашение - отправлять полное в нужную дату
			FullPaymentMsg msgFullPayRepDef = null;
			List<FullPaymentMsg> msgFullPayRepDefList = new List<FullPaymentMsg>();
			FullEarlyPaymentMsg msgFullPayAfterCalc = null;
			List<FullEarlyPaymentMsg> msgFullPayAfterCalcList = new List<FullEarlyPaymentMsg>();
			List<ForgivenessObject> forgivessObjectList = null;
			if (contract.FactClosedDate >= originalClosedDate)
			{
				foreach (PaymentObject tempFPObject in GetPaymentObjects(operation, primaryContract, contract, PaymentObjectTypes.FullPayment
					, out forgivessObjectList))
				{
					// Principal and interest rows are dated to the planned closing date, not the
					// payment date.
					if (tempFPObject.Accrual == "тело" || tempFPObject.Accrual == "проценты")
					{
						tempFPObject.PayDate = originalClosedDate.ToString(AscortDateFormat);
					}
					msgFullPayRepDef = new FullPaymentMsg();
					msgFullPayRepDef.MsgID = msgID;
					msgFullPayRepDef.MsgData = tempFPObject as FullPaymentObject;
					msgFullPayRepDefList.Add(msgFullPayRepDef);
					msgID += 1;
					logMessages.Add(new AscortLog
					{
						PrimaryContract = primaryContract,
						PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
						Contract = contract,
						ContractOriginalClosedDate = GetOriginalClosedDate(contract),
						Operation = operation,
						Client = client,
						Msg = msgFullPayRepDef
					});
				}
			}
			else
			{
				foreach (PaymentObject tempFPEObject in GetPaymentObjects(operation, primaryContract, contract, PaymentObjectTypes.EarlyFullPayment
					, out forgivessObjectList))
				{
					if (tempFPEObject.Accrual == "тело" || tempFPEObject.Accrual == "проценты")
					{
						tempFPEObject.PayDate = originalClosedDate.ToString(AscortDateFormat);
					}
					msgFullPayAfterCalc = new FullEarlyPaymentMsg();
					msgFullPayAfterCalc.MsgID = msgID;
					msgFullPayAfterCalc.MsgData = tempFPEObject as FullEarlyPaymentObject;
					msgFullPayAfterCalcList.Add(msgFullPayAfterCalc);
					msgID += 1;
					logMessages.Add(new AscortLog
					{
						PrimaryContract = primaryContract,
						PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
						Contract = contract,
						ContractOriginalClosedDate = GetOriginalClosedDate(contract),
						Operation = operation,
						Client = client,
						Msg = msgFullPayAfterCalc
					});
				}
			}

			//прощение за продление
			List<ForgivenessMsg> msgForgivness = new List<ForgivenessMsg>();
			if (forgivessObjectList != null)
			{
				foreach (ForgivenessObject forgObj in forgivessObjectList)
				{
					ForgivenessMsg newForgivness = new ForgivenessMsg();
					newForgivness.MsgID = msgID;
					newForgivness.MsgData = forgObj;
					msgID += 1;
					msgForgivness.Add(newForgivness);
					logMessages.Add(new AscortLog
					{
						PrimaryContract = primaryContract,
						PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
						Contract = contract,
						ContractOriginalClosedDate = GetOriginalClosedDate(contract),
						Operation = operation,
						Client = client,
						Msg = newForgivness
					});
				}
			}
			if (msgFullPayRepDefList.Count > 0)
			{
				messages.AddRange(msgFullPayRepDefList);
			}
			if (msgFullPayAfterCalcList.Count > 0)
			{
				messages.AddRange(msgFullPayAfterCalcList);
			}
			if (msgForgivness != null && msgForgivness.Count > 0)
			{
				messages.AddRange(msgForgivness);
			}

			return messages;
		}

		#region списания не текущей операции - продления и пополнения
		/// <summary>
		/// Full payment rows from an operation's calculations, with "-fullpayment-" IDs. Unlike
		/// GetPaymentObjects there is no bonus handling, no fee row and no PayDate.
		/// </summary>
		public List<FullPaymentObject> GetFullPaymentObjects(Operation operation,
            DogovorInfo primaryContract)
        {
            List<FullPaymentObject> msgData = new List<FullPaymentObject>();
            var tempCalcs = operation.GetCalculations(null);
            var percentSum = tempCalcs.Where(x => x.CategoryId == PaysStandartCategories.DogovorPercentPay)
                .CalculationsSum();
            var summSum = tempCalcs.Where(x => x.CategoryId == PaysStandartCategories.DogovorBaseSummPay)
                .CalculationsSum();
            FullPaymentObject tempResult = null;
            if (percentSum > 0)
            {
                tempResult = new FullPaymentObject();
                tempResult.ID = operation.Id + "-fullpayment-проценты";
                tempResult.Dept = "filial_" + primaryContract.FilialId;
                tempResult.Date = operation.AccountingDate.Date.ToString(AscortDateFormat);
                tempResult.Client = primaryContract.ClientId.ToString();
                tempResult.Loan = primaryContract.ID.ToString();
                tempResult.Accrual = "проценты";
                tempResult.Amount = percentSum;
                tempResult.paymentForm = GetSourceTitle(operation, primaryContract.FilialId);
                msgData.Add(tempResult);
            }
            if (summSum > 0)
            {
                tempResult = new FullPaymentObject();
                tempResult.ID = operation.Id + "-fullpayment-тело";
                tempResult.Dept = "filial_" + primaryContract.FilialId;
                tempResult.Date = operation.AccountingDate.Date.ToString(AscortDateFormat);
                tempResult.Client = primaryContract.ClientId.ToString();
                tempResult.Loan = primaryContract.ID.ToString();
                tempResult.Accrual = "тело";
                tempResult.Amount = summSum;
                tempResult.paymentForm = GetSourceTitle(operation, primaryContract.FilialId);
                msgData.Add(tempResult);
            }
            return msgData;
        }
        #endregion

		/// <summary>
		/// Chooses the prolongation that governs a date. Worked example: A runs 1st–10th and B runs
		/// 11th–20th, with B signed on the 8th. For the 9th, A is found first and then replaced by
		/// B, since B was signed by then. For the 25th no period matches, so the last one signed on
		/// or before it, B, is taken. No prolongations gives null.
		/// </summary>
		protected ProlongationInfo GetContractExtendForDate(DogovorInfo contract, DateTime date)
		{
			ProlongationInfo extend = null;
			if(contract.ProlongationsInfo != null && contract.ProlongationsInfo.PList != null
				&& contract.ProlongationsInfo.PList.Count > 0)
			{
				foreach(var iExtend in contract.ProlongationsInfo.PList)
				{
					// The prolongation whose period contains the date is chosen, moved to the next
					// one if that was already signed by the date, and else the last signed one.
					if(iExtend.ProngationDate <= date && date <= iExtend.ProlongationToDate)
					{
						extend = iExtend;
						break;
					}
				}
				if(extend != null)
				{
					if(extend.NextItem != null && extend.NextItem.ActionDate <= date)
					{
						extend = extend.NextItem;
					}
				}
				if(extend == null)
				{
					extend = contract.ProlongationsInfo.PList.LastOrDefault(x => x.ActionDate <= date);
				}
			}
			return extend;
		}

        /// <summary>
        /// Opening-balance load for a contract already running on loadOpeningBalaceDate. It resends
        /// client, agreement, single-term schedule, pawn object and pawn agreement, then the
        /// extension and pawn extension in force at that date, then the principal and interest
        /// balances. contractState records the extension and balance figures for
        /// ExportStateLogToCsv.
        /// </summary>
        public List<MsgWithId> BuildOpeningWithContractExtendJson(bool calcWithKop, bool calcThirdPercentPeriod,
            DateTime loadOpeningBalaceDate, Operation openingOperation, DogovorInfo contract, ClientInfo client, out List<AscortLog> logMessages, out ContractStateLog contractState)
        {
            contractState = new ContractStateLog();
            logMessages = new List<AscortLog>();
            
            // Opening balances are only built from an opening operation.
            if(openingOperation.OperationType != OperationTypes.OpenContract)
            {
                throw new Exception("для выгрузки остатков необходима операция типа Открытие договора, код договора: " + contract.StringNumber);
            }

            List<MsgWithId> messages = new List<MsgWithId>();
            DogovorInfo primaryContract = null;
            if (contract.ParentContractId > 0)
            {
                // The primary contract comes from the last parent ID, as in the other builders.
                var parentsContracts = contract.ParentContractsIds.Select(x => new ContractItemsFactory().GetById(x, null));
                var tempContract = parentsContracts.LastOrDefault();
                if (tempContract != null)
                {
                    primaryContract = tempContract as DogovorInfo;
                }
            }
            else
            {
                primaryContract = contract;
            }

            if (primaryContract == null)
            {
                throw new Exception("не удалось получить родительский договор для текущего договора: " + contract.ItemID);
            }

            // The state record names this builder, and the name appears in the first CSV column.
            contractState.Operation = "BuildOpeningWithContractExtendJson";
            contractState.Id = primaryContract.ID;
            contractState.Number = primaryContract.StringNumber;
            contractState.CreationDate = primaryContract.CreationDate;

            CollateralBase collateral = primaryContract.GetMainCollateral();

            long msgID = 1;
            string xmlFormat = "";
            ClientWtIdDocMsg msgClient = null;
            ClientOrgMsg msgClientOrg = null;
            object msgLog = null;
            var tempClient = GetClientAscortData(client, out xmlFormat);
            if (tempClient is ClientPersonalObject)
            {
                msgClient = new ClientWtIdDocMsg();
                msgClient.MsgID = msgID;
                msgClient.MsgData = tempClient as ClientPersonalObject;
                msgClient.XmlFormat = xmlFormat;
                msgID += 1;
                msgLog = msgClient;
            }
            else if (tempClient is ClientOrg)
            {
                msgClientOrg = new ClientOrgMsg();
                msgClientOrg.MsgID = msgID;
                msgClientOrg.MsgData = tempClient as ClientOrg;
                msgClientOrg.XmlFormat = xmlFormat;
                msgID += 1;
                msgLog = msgClientOrg;
            }
            logMessages.Add(new AscortLog
            {
                PrimaryContract = primaryContract,
                PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                Contract = contract,
                ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                Client = client,
                Msg = msgLog
            });

            // With a null schedule the agreement gets leverage 0 and an annuity product.
            ContractObject tempContact = GetContractData(primaryContract, contract, client, null);
            SecuredLoanAgreementMsg msgContract = new SecuredLoanAgreementMsg();
            msgContract.MsgID = msgID;
            msgContract.MsgData = tempContact;
            msgID += 1;
            logMessages.Add(new AscortLog
            {
                PrimaryContract = primaryContract,
                PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                Contract = contract,
                ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                Client = client,
                Msg = msgContract
            });

            // The single-term schedule is built from the opening operation, so it holds the issue,
            // repayment and interest rows.
            PaymentGraphInfo tempPaymentGraph = GetPaymentGraphInfo(openingOperation, primaryContract, client);
            PaymentScheduleMsg msgPaymentSchedule = new PaymentScheduleMsg();
            msgPaymentSchedule.MsgID = msgID;
            msgPaymentSchedule.MsgData = tempPaymentGraph;
            msgID += 1;
            logMessages.Add(new AscortLog
            {
                PrimaryContract = primaryContract,
                PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                Contract = contract,
                ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                Client = client,
                Msg = msgPaymentSchedule
            });

            LoanerPawnObject tempPawnObj = GetLoanerPawnObject(primaryContract, client, collateral);
            LoanerPawnObjectMsg msgLoanerPawnObject = new LoanerPawnObjectMsg();
            msgLoanerPawnObject.MsgID = msgID;
            msgLoanerPawnObject.MsgData = tempPawnObj;
            msgID += 1;
            logMessages.Add(new AscortLog
            {
                PrimaryContract = primaryContract,
                PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                Contract = contract,
                ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                Client = client,
                Msg = msgLoanerPawnObject
            });

            LoanerPawnAgreement tempLoanerPawnAgreem = GetLoanerPawnAgreement(primaryContract, client, collateral);
            tempLoanerPawnAgreem.PawnObjects = new List<LoanerPawnObjectSImpleInfo>();
            tempLoanerPawnAgreem.PawnObjects.Add(tempPawnObj.SimpleInfo);
            LoanerPawnAgreementMsg msgLoanerPawn = new LoanerPawnAgreementMsg();
            msgLoanerPawn.MsgID = msgID;
            msgLoanerPawn.MsgData = tempLoanerPawnAgreem;
            msgID += 1;
            logMessages.Add(new AscortLog
            {
                PrimaryContract = primaryContract,
                PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                Contract = contract,
                ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                Client = client,
                Msg = msgLoanerPawn
            });

            #region добавляем выгрузку продления
            ProlongationInfo extend = null;
            ExtendObject tempExtendData = null;
            AdditionalLoanAgreementMsg msgExtend = null;
            // A child contract gets the new-contract extension data. The primary contract itself
            // looks up the prolongation in force at the load date, and if there is none, no
            // extension message is sent.
            if (contract.ID != primaryContract.ID)
            {
                tempExtendData = GetExtendDataForNewContract(primaryContract, contract);
            }
            else
            {
                extend = GetContractExtendForDate(contract, loadOpeningBalaceDate);
                if(extend != null)
                {
                    contractState.ExtendDate = extend.ActionDate;
                    contractState.ExtendNumber = extend.Number.ToString();
                    contractState.ExtendFrom = extend.ProngationDate;
                    contractState.ExtendTo = extend.ProlongationToDate;
                    tempExtendData = GetExtendDataForProlongation(primaryContract, extend);
                }
            }

            if (tempExtendData != null)
            {
                msgExtend = new AdditionalLoanAgreementMsg();
                msgExtend.MsgID = msgID;
                msgExtend.MsgData = tempExtendData;
                msgID += 1;
                logMessages.Add(new AscortLog
                {
                    PrimaryContract = primaryContract,
                    PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                    Contract = contract,
                    ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                    Client = client,
                    Msg = msgExtend
                });
            }
            #endregion

            #region продление залога
            AdditionalPawnAgreement tempAPData = null;
            AdditionalPawnAgreementMsg msgAPAData = null;
            if (contract.ID != primaryContract.ID)
            {
                // No operation is passed, so this pawn extension's ID ends in "-Extend-0".
                tempAPData = GetPawnExtendDataForNewContract(null, primaryContract, contract);
            }
            else
            {
                if (extend != null)
                {
                    tempAPData = GetPawnExtendDataForProlongation(primaryContract, extend);
                }
            }
            if (tempAPData != null)
            {
                tempAPData.PawnObjects = new List<LoanerPawnObjectSImpleInfo>();
                tempAPData.PawnObjects.Add(tempPawnObj.SimpleInfo);
                msgAPAData = new AdditionalPawnAgreementMsg();
                msgAPAData.MsgID = msgID;
                msgAPAData.MsgData = tempAPData;
                msgID += 1;
                logMessages.Add(new AscortLog
                {
                    PrimaryContract = primaryContract,
                    PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                    Contract = contract,
                    ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                    Client = client,
                    Msg = msgAPAData
                });
            }
            #endregion

            #region выгрузка начального баланса - тела

            InterestOpeningBalanceObject tempOpeningObjBody = null;
            // extend stays null for child contracts and for contracts with no prolongation at the
            // load date, so both take the plain balance.
            if (extend == null)
            {
                tempOpeningObjBody = GetOpeningBalanceObject_Body(loadOpeningBalaceDate, primaryContract, contract, client, collateral);
            }
            else
            {
                tempOpeningObjBody = GetOpeningBalanceObjectForExtend_Body(loadOpeningBalaceDate, primaryContract, extend, client, collateral);
            }
            InterestOpeningBalanceMsg msgOpeningBody = null;
            // A zero principal balance produces no message.
            if (tempOpeningObjBody.Amount != 0)
            {
                // BodySum is recorded only when the balance message is actually sent.
                contractState.BodySum = tempOpeningObjBody.Amount;
                msgOpeningBody = new InterestOpeningBalanceMsg();
                msgOpeningBody.MsgID = msgID;
                msgOpeningBody.MsgData = tempOpeningObjBody;
                msgID += 1;
                logMessages.Add(new AscortLog
                {
                    PrimaryContract = primaryContract,
                    PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                    Contract = contract,
                    ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                    Client = client,
                    Msg = msgOpeningBody
                });
            }

            #endregion

            #region выгрузка начального баланса - процентов
            InterestOpeningBalanceObject tempOpeningObjPercent = null;
            if (extend == null)
            {
                tempOpeningObjPercent = GetOpeningBalanceObject_Percent(calcWithKop, calcThirdPercentPeriod, loadOpeningBalaceDate,
                    primaryContract, contract, client, collateral, contractState);
            }
            else
            {
                tempOpeningObjPercent = GetOpeningBalanceObjectForExtend_Percent(calcWithKop, calcThirdPercentPeriod, loadOpeningBalaceDate,
                   primaryContract, extend, client, collateral, contractState);
            }
            InterestOpeningBalanceMsg msgOpeningPercent = null;
            PrePaymentMsg msgPrePayment = null;
            // Positive interest is an opening balance; negative means interest was paid ahead and
            // is sent as a prepayment of the absolute value.
            if (tempOpeningObjPercent.Amount != 0)
            {
                if (tempOpeningObjPercent.Amount > 0)
                {
                    contractState.PercentSum = tempOpeningObjPercent.Amount;
                    msgOpeningPercent = new InterestOpeningBalanceMsg();
                    msgOpeningPercent.MsgID = msgID;
                    msgOpeningPercent.MsgData = tempOpeningObjPercent;
                    msgID += 1;
                    logMessages.Add(new AscortLog
                    {
                        PrimaryContract = primaryContract,
                        PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                        Contract = contract,
                        ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                        Client = client,
                        Msg = msgOpeningPercent
                    });
                }
                else
                {
                    PrePaymentObject tempObjPreMent = new PrePaymentObject();
                    // E.g. a balance of -200 becomes a prepayment of 200.
                    tempObjPreMent.Amount = Math.Abs(tempOpeningObjPercent.Amount);
                    tempObjPreMent.Client = tempOpeningObjPercent.Client;
                    tempObjPreMent.Currency = "643";
                    tempObjPreMent.Date = tempOpeningObjPercent.Date;
                    tempObjPreMent.Dept = tempOpeningObjPercent.Dept;
                    // Its own ID suffix keeps the prepayment apart from the
                    // "-percent-opening-balance" message of the same contract.
                    tempObjPreMent.ID = primaryContract.ID + "-percent-opening-balance-prepayment";
                    tempObjPreMent.Loan = tempOpeningObjPercent.Loan;
                    // No operation is passed, so this prepayment is always sent as cash for the
                    // branch.
                    tempObjPreMent.paymentForm = GetSourceTitle(null, primaryContract.FilialId);
                    msgPrePayment = new PrePaymentMsg();
                    msgPrePayment.MsgID = msgID;
                    msgPrePayment.MsgData = tempObjPreMent;
                    msgID += 1;
                    logMessages.Add(new AscortLog
                    {
                        PrimaryContract = primaryContract,
                        PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                        Contract = contract,
                        ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                        Client = client,
                        Msg = msgPrePayment
                    });
                }
            }
            #endregion

            // Principal and interest balances must share a pay date, otherwise export stops.
            if ((msgOpeningPercent != null && msgOpeningBody != null) &&
                (msgOpeningPercent.MsgData.PayDate != msgOpeningBody.MsgData.PayDate))
            {
                throw new Exception("даты начального баланса начисления и тела не совпадают");
            }

            #region создание выходного массива данных
            // Here the returned order matches the numbering: client, agreement, schedule, pawn
            // object, pawn agreement, then the optional extension, pawn extension and balances.
            if (msgClient != null)
            {
                messages.Add(msgClient);
            }
            else if (msgClientOrg != null)
            {
                messages.Add(msgClientOrg);
            }
            messages.Add(msgContract);
            messages.Add(msgPaymentSchedule);
            messages.Add(msgLoanerPawnObject);
            messages.Add(msgLoanerPawn);
            if (msgExtend != null)
            {
                messages.Add(msgExtend);
            }
            if (msgAPAData != null)
            {
                messages.Add(msgAPAData);
            }
            if (msgOpeningBody != null)
            {
                messages.Add(msgOpeningBody);
            }
            if (msgOpeningPercent != null)
            {
                messages.Add(msgOpeningPercent);
            }
            if (msgPrePayment != null)
            {
                messages.Add(msgPrePayment);
            }
            #endregion

            return messages;
        }

        /// <summary>
        /// Period-end interest export: at most one incremental accrual between prevCalculationDate
        /// and calculationDate. contractState receives only its header fields here.
        /// </summary>
        public List<MsgWithId> BuildPercentCalculationsToEndPeriodJson(bool calcWithKop, bool calcThirdPercentPeriod,
            DateTime calculationDate, DateTime prevCalculationDate, DogovorInfo contract, ClientInfo client, out List<AscortLog> logMessages, out ContractStateLog contractState)
        {
            logMessages = new List<AscortLog>();
            DogovorInfo primaryContract = null;
            if (contract.ParentContractId > 0)
            {
                // The primary contract comes from the last parent ID, as in the other builders.
                var parentsContracts = contract.ParentContractsIds.Select(x => new ContractItemsFactory().GetById(x, null));
                var tempContract = parentsContracts.LastOrDefault();
                if (tempContract != null)
                {
                    primaryContract = tempContract as DogovorInfo;
                }
            }
            else
            {
                primaryContract = contract;
            }

            if (primaryContract == null)
            {
                throw new Exception("не удалось получить родительский договор для текущего договора: " + contract.ItemID);
            }

            List<MsgWithId> messages = new List<MsgWithId>();
            contractState = new ContractStateLog();
            contractState.Operation = "BuildPercentCalculationsToEndPeriodJson";
            contractState.Id = primaryContract.ID;
            contractState.Number = primaryContract.StringNumber;
            contractState.CreationDate = primaryContract.CreationDate;

            long msgID = 1;
            InterestCalculationMsg msgCalculationPercent = null;
            double calculationPercentSum = 0.0;
            // A previous date at MinSystemDate sends the whole accrued sum; a sum or difference
            // that is not positive leaves the list empty.
            InterestCalculationObject tempIOCalcObjPercent = GetInterestCalculationObjectForPercent(calcWithKop, calcThirdPercentPeriod, calculationDate, prevCalculationDate, primaryContract,
                contract, client, out calculationPercentSum);
            if (tempIOCalcObjPercent != null)
            {
                msgCalculationPercent = new InterestCalculationMsg();
                msgCalculationPercent.MsgID = msgID;
                msgCalculationPercent.MsgData = tempIOCalcObjPercent;
                msgID += 1;
                logMessages.Add(new AscortLog
                {
                    PrimaryContract = primaryContract,
                    PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                    Contract = contract,
                    ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                    OriginalSum = calculationPercentSum,
                    Client = client,
                    Msg = msgCalculationPercent
                });
            }

            if (msgCalculationPercent != null)
            {
                messages.Add(msgCalculationPercent);
            }

            return messages;
        }

        /// <summary>
        /// Prolongation-flow variant: the caller gives the sum and the pay date, and the -2 suffix
        /// marks a period-end accrual in the ID.
        /// </summary>
        public List<MsgWithId> BuildPercentCalculationsToEndPeriodJson_ForExtend(DateTime calculationDate,
            double calculationSum, DateTime payDate, DogovorInfo contract, ClientInfo client,
			out List<AscortLog> logMessages, out ContractStateLog contractState)
        {
            logMessages = new List<AscortLog>();
            DogovorInfo primaryContract = null;
            if (contract.ParentContractId > 0)
            {
                var parentsContracts = contract.ParentContractsIds.Select(x => new ContractItemsFactory().GetById(x, null));
                var tempContract = parentsContracts.LastOrDefault();
                if (tempContract != null)
                {
                    primaryContract = tempContract as DogovorInfo;
                }
            }
            else
            {
                primaryContract = contract;
            }

            if (primaryContract == null)
            {
                throw new Exception("не удалось получить родительский договор для текущего договора: " + contract.ItemID);
            }

            List<MsgWithId> messages = new List<MsgWithId>();
            contractState = new ContractStateLog();
            // The state record uses the same operation label as the non-prolongation variant.
            contractState.Operation = "BuildPercentCalculationsToEndPeriodJson";
            contractState.Id = primaryContract.ID;
            contractState.Number = primaryContract.StringNumber;
            contractState.CreationDate = primaryContract.CreationDate;

            long msgID = 1;
            InterestCalculationMsg msgCalculationPercent = null;
            double calculationPercentSum = 0.0;
            InterestCalculationObject tempIOCalcObjPercent = GetInterestCalculationObjectForPercent_ForExtend(calculationDate, calculationSum, payDate, -2, 
                contract, client);
            if (tempIOCalcObjPercent != null)
            {
                msgCalculationPercent = new InterestCalculationMsg();
                msgCalculationPercent.MsgID = msgID;
                msgCalculationPercent.MsgData = tempIOCalcObjPercent;
                msgID += 1;
                logMessages.Add(new AscortLog
                {
                    PrimaryContract = primaryContract,
                    PrimaryContractOriginalClosedDate = GetOriginalClosedDate(primaryContract),
                    Contract = contract,
                    ContractOriginalClosedDate = GetOriginalClosedDate(contract),
                    OriginalSum = calculationPercentSum,
                    Client = client,
                    Msg = msgCalculationPercent
                });
            }

            if (msgCalculationPercent != null)
            {
                messages.Add(msgCalculationPercent);
            }

            return messages;
        }

        #region загрузка начального баланса в микрокредитные компании

        #region выгрузка тела

        /// <summary>
        /// Principal balance: the contract's current ContractSum, payable on its planned closing
        /// date and dated on the load date. The ID depends only on the primary contract, so
        /// repeated loads produce the same ID.
        /// </summary>
        public InterestOpeningBalanceObject GetOpeningBalanceObject_Body(DateTime loadOpeningBalaceDate,
            DogovorInfo primaryContract, DogovorInfo contract, ClientInfo client,
            CollateralBase collateral)
        {
            InterestOpeningBalanceObject msgData = new InterestOpeningBalanceObject
            {
                ID = primaryContract.ID + "-body-opening-balance",
                Dept = "filial_" + primaryContract.FilialId,
                Date = loadOpeningBalaceDate.ToString(AscortDateFormat),
                Client = client.ID.ToString(),
                Loan = primaryContract.ID.ToString(),
                Accrual = "тело",
                Amount = (double)contract.ContractSum,
                PayDate = GetOriginalClosedDate(contract).ToString(AscortDateFormat)
            };
            return msgData;
        }

        /// <summary>
        /// Principal balance for a prolonged contract: the primary contract's ContractSum. It is
        /// payable when the governing prolongation ends, or on the pay date computed under the
        /// previous prolongation when the new one is signed but not yet started at the load date.
        /// </summary>
        public InterestOpeningBalanceObject GetOpeningBalanceObjectForExtend_Body(DateTime loadOpeningBalaceDate,
            DogovorInfo primaryContract, ProlongationInfo extend,
            ClientInfo client, CollateralBase collateral)
        {
            InterestOpeningBalanceObject msgData = new InterestOpeningBalanceObject();
            msgData.ID = primaryContract.ID + "-body-opening-balance";
            msgData.Dept = "filial_" + primaryContract.FilialId;
            msgData.Date = loadOpeningBalaceDate.ToString(AscortDateFormat);
            msgData.Client = client.ID.ToString();
            msgData.Loan = primaryContract.ID.ToString();
            msgData.Accrual = "тело";
            msgData.Amount = (double)primaryContract.ContractSum;
            // The extension was signed before its period starts and that start is still ahead of
            // the load date, so the pay date comes from the previous prolongation.
            if (extend.ActionDate < extend.ProngationDate && extend.ProngationDate > loadOpeningBalaceDate)
            {
                var preExtend = extend.PrevItem;
                DateTime payDate = DateTime2.MinSystemDate;
                int countDays;
                int overdueDays;
                double osnPercent;
                double periodPercent;
                double overduePercent;
                // Only payDate is used from this call, and both flags are fixed at true instead of
                // coming from the caller.
                primaryContract.CalculatePercentForBiletByDate_2(true, true,
                    loadOpeningBalaceDate, preExtend, out payDate, out countDays, out overdueDays, out osnPercent, out periodPercent,
                    out overduePercent);
                msgData.PayDate = payDate.ToString(AscortDateFormat);
            }
            else
            {
                msgData.PayDate = extend.ProlongationToDate.ToString(AscortDateFormat);
            }
            return msgData;
        }
        #endregion

        #region выгрузка начального баланса - процентов

        /// <summary>
        /// Interest balance for a contract without a governing prolongation: base, extra-period and
        /// overdue interest accrued by the load date, payable on the planned closing date. The
        /// figures are also written into stateLog.
        /// </summary>
        public InterestOpeningBalanceObject GetOpeningBalanceObject_Percent(bool calcWithKop, bool calcThirdPercentPeriod, DateTime loadOpeningBalaceDate, DogovorInfo primaryContract, DogovorInfo contract,
            ClientInfo client, CollateralBase collateral, ContractStateLog stateLog)
        {
            InterestOpeningBalanceObject msgData = null;
            msgData = new InterestOpeningBalanceObject();
            msgData.ID = primaryContract.ID + "-percent-opening-balance";
            msgData.Dept = "filial_" + primaryContract.FilialId;
            msgData.Date = loadOpeningBalaceDate.ToString(AscortDateFormat);
            msgData.Client = client.ID.ToString();
            msgData.Loan = primaryContract.ID.ToString();
            msgData.Accrual = "проценты";

            // * начисленные проценты за пользование займом
            // * начисленные проценты "за просрочку"
            // * начисленных доп.процентов
            int countDays;
            int overdueDays;
            double osnPercent;
            double periodPercent;
            double overduePercent;
            DateTime payDate = DateTime2.MinSystemDate;
            contract.CalculatePercentForBiletByDate_2(calcWithKop, calcThirdPercentPeriod,
                loadOpeningBalaceDate, null, out payDate, out countDays, out overdueDays, out osnPercent, out periodPercent,
                out overduePercent);
            // E.g. 1500 base, 300 extra and 100 overdue give a balance of 1900.
            msgData.Amount = osnPercent + periodPercent + overduePercent;
            // PayDate is the planned closing date, not the payDate returned by the calculation.
            DateTime tempPayDate = (GetOriginalClosedDate(contract));
            msgData.PayDate = (tempPayDate).ToString(AscortDateFormat);

            stateLog.PercentSum = msgData.Amount;
            stateLog.PercentPayDate = tempPayDate;
            stateLog.CountDaysInOverdue = overdueDays;
            stateLog.CountUsingDays = countDays;

            return msgData;
        }

        /// <summary>
        /// Interest balance for a prolonged contract. Usually it is the interest accrued by the
        /// load date within the governing prolongation, payable at its end. When that prolongation
        /// is signed but not yet started, the result is interest accrued minus interest due under
        /// the previous prolongation. That can be negative, and the caller then sends it as a
        /// prepayment.
        /// </summary>
        public InterestOpeningBalanceObject GetOpeningBalanceObjectForExtend_Percent(bool calcWithKop,
            bool calcThirdPercentPeriod,
            DateTime loadOpeningBalaceDate, DogovorInfo primaryContract, ProlongationInfo extend,
            ClientInfo client, CollateralBase collateral, ContractStateLog stateLog)
        {
            InterestOpeningBalanceObject msgData = null;
            msgData = new InterestOpeningBalanceObject();
            msgData.ID = primaryContract.ID + "-percent-opening-balance";
            msgData.Dept = "filial_" + primaryContract.FilialId;
            msgData.Date = loadOpeningBalaceDate.ToString(AscortDateFormat);
            msgData.Client = client.ID.ToString();
            msgData.Loan = primaryContract.ID.ToString();
            msgData.Accrual = "проценты";
            int countDays;
            int overdueDays;
            double osnPercent;
            double periodPercent;
            double overduePercent;
            DateTime payDate = DateTime2.MinSystemDate;
            // Same condition as in the principal helper: the prolongation is signed, but its
            // period starts after the load date.
            if (extend.ActionDate < extend.ProngationDate && extend.ProngationDate > loadOpeningBalaceDate)
            {
                var preExtend = extend.PrevItem;
                //сначала рассчитываем за дату во время предыдущего продления, с учетом даты предыдущего продления
                primaryContract.CalculatePercentForBiletByDate_2(calcWithKop, calcThirdPercentPeriod,
                    loadOpeningBalaceDate, preExtend, out payDate, out countDays, out overdueDays, out osnPercent, out periodPercent,
                    out overduePercent);
                // Accrued interest up to the load date within the previous prolongation.
                msgData.Amount = osnPercent + periodPercent + overduePercent;
                //теперь рассчитываем сумму, но уже с датой от предыдущего расчета
                primaryContract.CalculatePercentForBiletByDate_2(calcWithKop, calcThirdPercentPeriod, 
                    payDate, preExtend, out payDate, out countDays, out overdueDays, out osnPercent, out periodPercent,
                    out overduePercent);
                // Subtracting the interest accrued up to that pay date leaves the prepaid part;
                // with 800 accrued and 1000 due the result is -200, sent as a prepayment.
                msgData.Amount = msgData.Amount - (osnPercent + periodPercent + overduePercent); //это сумма предоплаты
                msgData.PayDate = payDate.ToString(AscortDateFormat);
                stateLog.ExtendPrepayment = true;
                stateLog.PercentSum = msgData.Amount;
                stateLog.PercentPayDate = payDate;
                stateLog.CountUsingDays = countDays;
                stateLog.CountDaysInOverdue = overdueDays;
            }
            else
            {
                // The governing prolongation is passed, so the calculation uses its period.
                primaryContract.CalculatePercentForBiletByDate_2(calcWithKop, calcThirdPercentPeriod,
                    loadOpeningBalaceDate, extend, out payDate, out countDays, out overdueDays, out osnPercent, out periodPercent,
                    out overduePercent);
                msgData.Amount = osnPercent + periodPercent + overduePercent;
                msgData.PayDate = extend.ProlongationToDate.ToString(AscortDateFormat);
                stateLog.PercentSum = msgData.Amount;
                stateLog.PercentPayDate = extend.ProlongationToDate;
                stateLog.CountUsingDays = countDays;
                stateLog.CountDaysInOverdue = overdueDays;
            }
            return msgData;
        }
        #endregion

        /// <summary>
        /// Sends only the increase: interest accrued up to calculationDate minus interest accrued
        /// up to previousCalculationDate, e.g. 1500 - 1200 = 300. originalSum keeps the cumulative
        /// figure before the subtraction.
        /// </summary>
        public InterestCalculationObject GetInterestCalculationObjectForPercent(bool calcWithKop, bool calcThirdPercentPeriod, DateTime calculationDate, DateTime previousCalculationDate,
			DogovorInfo primaryContract, DogovorInfo contract, ClientInfo client, out double originalSum)
		{
			InterestCalculationObject msgData = null;
			msgData = new InterestCalculationObject();
            int countDays;
            int overdueDays;
            double osnPercent;
            double periodPercent;
            double overduePercent;
            DateTime payDate = DateTime2.MinSystemDate;
            // The calculation runs on the current contract with no prolongation passed.
            contract.CalculatePercentForBiletByDate_2(calcWithKop, calcThirdPercentPeriod,
                calculationDate, null, out payDate, out countDays, out overdueDays, out osnPercent, out periodPercent,
                out overduePercent);
			var tempSum = osnPercent + periodPercent + overduePercent;
			originalSum = tempSum;
			// No message when the cumulative sum is zero or negative, or when the difference is
			// not positive; callers must handle null.
			if (tempSum > 0)
			{
				// MinSystemDate as the previous date means nothing is subtracted.
				if (previousCalculationDate > DateTime2.MinSystemDate)
				{
					contract.CalculatePercentForBiletByDate_2(calcWithKop, calcThirdPercentPeriod,
						previousCalculationDate, null, out payDate, out countDays, out overdueDays, out osnPercent, out periodPercent,
						out overduePercent);
					var prevTempSum = osnPercent + periodPercent + overduePercent;
					tempSum -= prevTempSum;
				}
				if (tempSum > 0)
				{
					// The ID carries the calculation date, so two accruals on the same day for one
					// contract would share an ID.
					msgData.ID = contract.ID + "-начисление-проценты-" + calculationDate.ToString("dd-MM-yyyy");
					msgData.Dept = "filial_" + primaryContract.FilialId;
					msgData.Date = calculationDate.ToString(AscortDateFormat);
					msgData.Client = client.ID.ToString();
					msgData.Loan = primaryContract.ID.ToString();
					msgData.Accrual = "проценты";
					msgData.Amount = tempSum;
					// PayDate is the contract's planned closing date rather than the payDate
					// returned by the calculation.
					msgData.PayDate = GetOriginalClosedDate(contract).ToString(AscortDateFormat);
					return msgData;
				}
				else
				{
					return null;
				}
			}
			else
			{
				return null;
			}
        }

        /// <summary>
        /// Wraps a sum the caller already computed into an interest accrual; a sum that is not
        /// positive gives null. The ID is the primary ID, "-начисление-проценты-", the date as
        /// dd-MM-yyyy and the number. The number, a prolongation number or a negative marker, keeps
        /// same-day accruals apart.
        /// </summary>
        public InterestCalculationObject GetInterestCalculationObjectForPercent_ForExtend(DateTime calculationDate, double calculationSum, DateTime payDate, int extendNumber, DogovorInfo primaryContract, ClientInfo client)
		{
			InterestCalculationObject msgData = null;
			if (calculationSum > 0)
			{
				msgData = new InterestCalculationObject();
				msgData.ID = primaryContract.ID + "-начисление-проценты-" + calculationDate.ToString("dd-MM-yyyy") + "-" + extendNumber;
				msgData.Dept = "filial_" + primaryContract.FilialId;
				msgData.Date = calculationDate.ToString(AscortDateFormat);
				msgData.Client = client.ID.ToString();
				msgData.Loan = primaryContract.ID.ToString();
				msgData.Accrual = "проценты";
				msgData.Amount = calculationSum;
				msgData.PayDate = payDate.ToString(AscortDateFormat);
				return msgData;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Начисление тела займа по операции открытия или пополнения
		/// </summary>
		public InterestCalculationObject GetInterestCalculationObjectForBody(Operation currentOperation, 
            bool withCurrentOperationCalculations, DogovorInfo primaryContract,
			DogovorInfo contract, ClientInfo client)
		{
			InterestCalculationObject msgData = null;
			double tempSum = 0;
			switch (currentOperation.OperationType)
			{
				case OperationTypes.OpenContract:
					// The issued sum is the first debit principal calculation of the opening
					// operation.
					var tempCalc = currentOperation.GetCalculations(null).FirstOrDefault(x => x.CategoryId == PaysStandartCategories.DogovorBaseSummPay
						&& x.Direction == MoneyDirection.Out);
					if(tempCalc == null)
					{
						// An opening without a debit principal calculation stops export.
						throw new Exception("не найдено начисление выдачи суммы займа");
					}
					tempSum = tempCalc.Sum;
					break;
				case OperationTypes.ContractPrepayment:
                    List<CalculationInfo> tempCalcList = null;
                    if(withCurrentOperationCalculations)
                    {
                        // With the current operation, calculations it created count even when
                        // dated later than its accounting date.
                        tempCalcList = contract.GetAllContractCalculations(false, null, true).Where(x => x.CategoryId == PaysStandartCategories.DogovorBaseSummPay
						     && (x.AccountingDate <= currentOperation.AccountingDate || x.CalculationOperationId == currentOperation.Id)).ToList();
                    }
                    else
                    {
                        tempCalcList = contract.GetAllContractCalculations(false, null, true).Where(x => x.CategoryId == PaysStandartCategories.DogovorBaseSummPay
						     && (x.AccountingDate <= currentOperation.AccountingDate)).ToList();
                    }
                    // E.g. calculations summing to -12000 give a principal accrual of 12000. A
                    // result that is not positive gives null, as does any other operation type.
                    tempSum = tempCalcList.CalculationsSum();
					// Top-up calculations are summed with the sign flipped; only a positive result
					// becomes a body accrual.
					tempSum *= (-1);
					break;
			}
			if (tempSum > 0)
			{
				DateTime tempOriginalDate = GetOriginalClosedDate(contract);
				msgData = new InterestCalculationObject();
				// The ID joins the contract ID, the planned closing date and the operation ID.
				msgData.ID = contract.ID 
					+ "-начисление-тело-" + tempOriginalDate.ToString(Config.DefaultDateFormat) + "-" + currentOperation.Id;
				msgData.Dept = "filial_" + primaryContract.FilialId;
				msgData.Date = currentOperation.AccountingDate.ToString(AscortDateFormat);
				msgData.Client = client.ID.ToString();
				msgData.Loan = primaryContract.ID.ToString();
				msgData.Accrual = "тело";
				msgData.Amount = tempSum;
                msgData.PayDate = tempOriginalDate.ToString(AscortDateFormat);
			}
			return msgData;
		}

        /// <summary>
        /// Principal accrual for one schedule item: BaseSumm, payable on the item's payment date,
        /// or on EndPaymentPeriodDate when useAlterPaymentDate is set and that date is set. Zero
        /// principal gives null.
        /// </summary>
        public InterestCalculationObject GetInterestCalculationObjectForBody_ForGraph(
            PaymentGraphItem item, DogovorInfo primaryContract,
            DogovorInfo contract, ClientInfo client, bool useAlterPaymentDate = false)
        {
            InterestCalculationObject msgData = null;
            double tempSum = 0;
            tempSum = Convert.ToDouble(item.BaseSumm);

            if (tempSum > 0)
            {
                msgData = new InterestCalculationObject();
                msgData.ID = contract.ID
                    + "-начисление-тело-" + item.PaymentDate.ToString(Config.DefaultDateFormat);
                msgData.Dept = "filial_" + primaryContract.FilialId;
                msgData.Date = item.PaymentDate.ToString(AscortDateFormat);
                msgData.Client = client.ID.ToString();
                msgData.Loan = primaryContract.ID.ToString();
                msgData.Accrual = "тело";
                msgData.Amount = tempSum;
                DateTime tempPayDateForBody = item.PaymentDate;
                // With useAlterPaymentDate the pay date is the end of the source period when one
                // is set.
                if (useAlterPaymentDate)
                {
                    if (item.EndPaymentPeriodDate > DateTime2.MinSystemDate)
                    {
                        tempPayDateForBody = item.EndPaymentPeriodDate;
                    }
                }
                msgData.PayDate = tempPayDateForBody.ToString(AscortDateFormat);
            }
            return msgData;
        }

        /// <summary>
        /// Interest counterpart of the principal helper: it reads PercentSumm and builds a
        /// "-начисление-проценты-" ID with the same date rules.
        /// </summary>
        public InterestCalculationObject GetInterestCalculationObjectForPercent_ForGraph(
            PaymentGraphItem item, DogovorInfo primaryContract,
            DogovorInfo contract, ClientInfo client, bool useAlterPaymentDate = false)
        {
            InterestCalculationObject msgData = null;
            double tempSum = 0;
            tempSum = Convert.ToDouble(item.PercentSumm);

            if (tempSum > 0)
            {
                msgData = new InterestCalculationObject();
                msgData.ID = contract.ID
                    + "-начисление-проценты-" + item.PaymentDate.ToString(Config.DefaultDateFormat);
                msgData.Dept = "filial_" + primaryContract.FilialId;
                msgData.Date = item.PaymentDate.ToString(AscortDateFormat);
                msgData.Client = client.ID.ToString();
                msgData.Loan = primaryContract.ID.ToString();
                msgData.Accrual = "проценты";
                msgData.Amount = tempSum;
                DateTime tempPayDateForPercent = item.PaymentDate;
                if (useAlterPaymentDate)
                {
                    if (item.EndPaymentPeriodDate > DateTime2.MinSystemDate)
                    {
                        tempPayDateForPercent = item.EndPaymentPeriodDate;
                    }
                }
                msgData.PayDate = tempPayDateForPercent.ToString(AscortDateFormat);
            }
            return msgData;
        }

        /// <summary>
        /// Penalty accrual for a penalty payment, dated and payable on the payment operation's day.
        /// The ID includes the operation ID, so penalties of different payments stay distinct.
        /// </summary>
        public InterestCalculationObject GetInterestCalculationObjectForPeny_ForGraph(double penySum, DogovorInfo contract, ClientInfo client, Operation paymentOperation)
        {
            InterestCalculationObject msgData = null;

            if (penySum > 0)
            {
                msgData = new InterestCalculationObject();
                msgData.ID = contract.ID + "-начисление-пени-" + paymentOperation.Id + "-" + paymentOperation.AccountingDate.ToString(Config.DefaultDateFormat);
                msgData.Dept = "filial_" + contract.FilialId;
                msgData.Date = paymentOperation.AccountingDate.ToString(AscortDateFormat);
                msgData.Client = client.ID.ToString();
                msgData.Loan = contract.ID.ToString();
                msgData.Accrual = "пени";
                msgData.Amount = penySum;
                msgData.PayDate = paymentOperation.AccountingDate.ToString(AscortDateFormat);
            }
            return msgData;
        }

        /// <summary>
        /// Issue message for an opening: amount and dates from the operation, payment form from its
        /// related payment operation, and the operation ID reused as the payment number.
        /// </summary>
        public IssueObject GetIssueObject(Operation currentOperation, DogovorInfo primaryContract,
            DogovorInfo contract, ClientInfo client, CollateralBase collateral)
        {
            // An issue needs a related payment operation for the payment form; otherwise export
            // stops.
            Operation payOperation = currentOperation.GetAllRelatedOperations().FirstOrDefault(x => x.IsPaymentOperation);
            if(payOperation == null)
            {
                throw new Exception("для операции " + currentOperation.Id + " не найдено платежной операции");
            }
            IssueObject msgData = new IssueObject
            {
                ID = currentOperation.Id.ToString(),
                Dept = "filial_" + primaryContract.FilialId,
                Client = client.ID.ToString(),
                Loan = primaryContract.ID.ToString(),
                Date = currentOperation.AccountingDate.ToString(AscortDateFormat),
                Amount = currentOperation.Sum,
                PaymentForm = GetSourceTitle(payOperation, primaryContract.FilialId),
                PaymentNumber = currentOperation.Id.ToString(),
                PaymentDate = currentOperation.AccountingDate.ToString(AscortDateFormat),
                PaymentComment = currentOperation.OperationComment
            };
            return msgData;
        }

        /// <summary>
        /// Pawn agreement for the primary contract. Its dates come from the creation date, it ends
        /// on the planned closing date, selling starts after the legal period, and it uses the same
        /// collateral type labels as GetLoanerPawnObject. Its "PawnAgrreement_" ID is what the
        /// extension and sale messages refer back to.
        /// </summary>
        public LoanerPawnAgreement GetLoanerPawnAgreement(DogovorInfo primaryContract, ClientInfo client, CollateralBase collateral)
        {
            LoanerPawnAgreement msgData = new LoanerPawnAgreement();
            msgData.ID = "PawnAgrreement_" + primaryContract.ID;
            msgData.Client = client.ID.ToString();
            msgData.Loan = primaryContract.ID.ToString();
            msgData.Dept = "filial_" + primaryContract.FilialId;
            msgData.Num = primaryContract.StringNumber;
            msgData.Date = primaryContract.CreationDate.ToString(AscortDateFormat);
            msgData.RegDate = primaryContract.CreationDate.ToString(AscortDateFormat);
            msgData.BeginDate = primaryContract.CreationDate.ToString(AscortDateFormat);
            DateTime tempEndDate = GetOriginalClosedDate(primaryContract);

            msgData.EndDate = tempEndDate.ToString(AscortDateFormat);
            // Same selling start arithmetic as in the extension builders, counted from the primary
            // contract's closing date.
            DateTime tempPrevDate = tempEndDate.AddDays(1);
            DateTime tempBeginLastPeriod = tempPrevDate.Date.AddDays(primaryContract.GetLegalPeriodCountDays(tempEndDate) - 1);
            msgData.SellingBeginDate = tempBeginLastPeriod.AddDays(1).ToString(AscortDateFormat);
            if (collateral != null)
            {
                // A non-null collateral whose type matches no case gets "Прочее" from the default
                // branch.
                switch (collateral.CollateralType)
                {
                    case CollateralTypes.Auto:
                        msgData.PawnType = "Движимое имущество";
                        break;
                    case CollateralTypes.Electronics:
                        msgData.PawnType = "Электроника и бытовая техника";
                        break;
                    case CollateralTypes.Jewelery:
                        msgData.PawnType = "Ювелирные украшения";
                        break;
                    case CollateralTypes.Other:
                        msgData.PawnType = "Прочее";
                        break;
                    case CollateralTypes.Realty:
                        msgData.PawnType = "Недвижимость";
                        break;
                    case CollateralTypes.Watch:
                        msgData.PawnType = "Часы";
                        break;
                    default:
                        msgData.PawnType = "Прочее";
                        break;
                }
            }
            else
            {
                msgData.PawnType = "Прочее";
            }
            return msgData;
        }
        #endregion
        #endregion 

        #region export to 1с
        public void CreateExchangeOperation(Operation operation, BaseDogovor contract, ClientInfo client, IDbTransaction transaction)
        {
        }
        #endregion
    }
}
