/*
 * Flattens a loaded contract into the integration API's contract DTO and offers ways back from
 * that DTO to money info and to contract objects. ToModuleDto copies most values across in one
 * initializer. It then derives the property owner, guarantors, month count, tariff length, PSK,
 * tariff percent, product summary and vehicle sub-attributes, partly from fields already set on
 * the result. The three reverse methods key on the DTO: BaseObjectId, which ToModuleDto fills from
 * the contract's ItemID, or the DTO itself with its ClientId.
 */
using System.Linq;
using OBBELOR.Libs;
using static RennoLio.Dogovor;
using DRADELIN.Base;
using static DRADELIN.Base.Actions;
using DRADELIN.Base.AddServices;
using DRADELIN.Base.Clients;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Common.Contracts;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;

namespace DRADELIN.Common.IntegrationApi.V100.Dto.Helpers
{  
   public static class XLContractModuleHelper
   {
      /// <summary>
      /// A null contract gives null; otherwise each call builds a new DTO, and the derived fields
      /// below depend on values copied in the initializer, such as TarifTitleSt and
      /// CollateralField2.
      /// </summary>
      public static XLContractModuleDto ToModuleDto(this DogovorInfo instance)
      {
         if (instance == null)
            return null;
         
         // Most values are copied as they are. Comment descriptions have ";" turned into ":" and
         // line breaks into spaces, and a missing comment gives "". DebitTotalSumSt is negated,
         // and IsPaymentGraphNull is the inverse of IsPaymentGraphContract. LeasingDkpFormedSum
         // adds the opened services to LeasingDKPSum: 1,000,000 plus services of 50,000 and 20,000
         // gives 1,070,000. LeasingAmountOfFinancing then subtracts LeasingAvansesSum: 1,070,000 −
         // 200,000 = 870,000. DBItem, CarSaleInfo and DogovorActions are read without null checks.
         var result = new XLContractModuleDto
         {
            BaseObjectId = instance.ItemID,
            BaseObjectType = instance.BaseObjectType,
            BaseObjectName = instance.BaseObjectName,
            BaseObjectSlave1_Id = instance.BaseObjectSlave1_Id,
            BaseObjectSlave2_Id = instance.BaseObjectSlave2_Id,
            BaseObjectDescriptor1 = instance.BaseObjectDescriptor1,
            BaseObjectDescriptor2 = instance.BaseObjectDescriptor2,
            BaseObjectCode1 = instance.BaseObjectCode1,
            BaseObjectCode2 = instance.BaseObjectCode2,

            FilialId = instance.FilialId,
            CompanyId = instance.CompanyId,
            CompanyName = instance.Company?.CompanyShortName ?? "",
            State = instance.State,
            TasksInfo = instance.TasksInfo,
            StringNumber = instance.StringNumber,
            ClientId = instance.ClientId,
            CreationDate = instance.CreationDate,
            ClientFIO = instance.ClientFIO,
            MainPhone = instance.MainClientPhone,

            FeedBackReminderTime = instance.FeedBackReminderTime,
            LastEventTapeCommentText = instance.LastEventTapeComment?.Description.Replace(";", ":").Replace("\r", " ").Replace("\n", " ") ?? "",
            LastEventTapeCommentText_1 = instance.LastEventTapeComment_1?.Description.Replace(";", ":").Replace("\r", " ").Replace("\n", " ") ?? "",
            LastEventTapeCommentText_2 = instance.LastEventTapeComment_2?.Description.Replace(";", ":").Replace("\r", " ").Replace("\n", " ") ?? "",

            ParentContractsIds = instance.ParentContractsIds,
            ParentContractId = instance.ParentContractId,
            LastModification = instance.DBItem.LastModification,
            EndContractDateSt = instance.EndContractDateSt,
            FactClosedDate = instance.FactClosedDate,
            BalanceBaseSumSt = instance.BalanceBaseSumSt,

            DepositSummSt = instance.DepositSummSt,
            DepositBalanceSt = instance.DepositBalanceSt,
            BaseSumReserved = instance.BaseSumReserved,
            CircleCheckChangedDate = instance.CircleCheckChangedDate,
            CircleCheckLastDate = instance.CircleCheckLastDate,
            CircleCheckInfo_Codes = instance.CircleCheckInfo_Codes,
            CircleCheckInfo_Titles = instance.CircleCheckInfo_Titles,
            CircleCheckInfo_StopFlag = instance.CircleCheckInfo_StopFlag,
            CircleCheckInfoDelta_Codes = instance.CircleCheckInfoDelta_Codes,
            CircleCheckInfoDelta_Titles = instance.CircleCheckInfoDelta_Titles,
            CircleCheckInfoDelta_StopFlag = instance.CircleCheckInfoDelta_StopFlag,
            CollateralType = instance.CollateralType,
            CollateralField1 = instance.CollateralField1,
            
            CollateralField2 = instance.CollateralField2,
            CollateralField3 = instance.CollateralField3,
            CollateralField6 = instance.CollateralField6,
            CollateralField7 = instance.CollateralField7,
            CollateralField8 = instance.CollateralField8,
            CurrentCalculationsDebitSumSt = instance.CurrentCalculationsDebitSumSt,
            DaysToPaymentSt = instance.DaysToPaymentSt,
            OverdueDaysCountSt = instance.OverdueDaysCount,
            LostIncomeSt = instance.LostIncomeSt,
            DebitAdditionalServicesSumSt = instance.DebitAdditionalServicesSumSt,
            DebitBaseSumSt = instance.DebitBaseSumSt,
            DebitPenySumSt = instance.DebitPenySumSt,
            DebitPercentSumSt = instance.DebitPercentSumSt,
            DebitTotalSumSt = instance.DebitTotalSumSt * -1,
            DogovorActions = instance.DogovorActions.Select(a => new DRADELIN.Base.ActionInfo(a)),
            SaleIncomeSt = instance.SaleIncomeSt,
            SaleProfitSt = instance.SaleProfitSt,
            AutoExpensesSt = instance.AutoExpensesSt,
            OtherExpensesSt = instance.OtherExpensesSt,
            
            Family = instance.Family,
            FamilyTitle = instance.FamilyTitle,
            InSalonSumSt = instance.InSalonSumSt,
            InternalCode = instance.InternalCode,
            IsBanPeriod = instance.IsBanPeriod,
            IsPaymentGraphNull = !instance.IsPaymentGraphContract,
            FullCloseMinMonth = instance.FullCloseMinMonth,

            ClientPdnValue = instance.ClientPdnValue,
            MoveToRealisationDateSt = instance.MoveToRealisationDateSt,
            OperationBalanceSumSt = instance.OperationBalanceSumSt,
            OriginalContractSumSt = instance.OriginalContractSumSt,
            OriginalPercentSumSt = instance.OriginalPercentSumSt,
            PackTitle = instance.PackTitle,
            RealisationClientFio = instance.CarSaleInfo.RealisationClientFio,

            CollateralAssessedCost = instance.CollateralAssessedCost,
            TotalSumByGraphSt = instance.TotalSumByGraphSt,
            PercentSumByGraphSt = instance.PercentSumByGraphSt,
            BaseSumByGraphSt = instance.BaseSumByGraphSt,

            LastPaymentDateTime = instance.LastPaymentDateTime,
            PaydAddServicesSumSt = instance.PaydAddServicesSumSt,
            PaydBaseSumSt = instance.PaydBaseSumSt,
            PaydFineSumSt = instance.PaydFineSumSt,
            PaydPenySumSt = instance.PaydPenySumSt,
            PaydPercentSumSt = instance.PaydPercentSumSt,
            PaydTotalSumSt = instance.PaydTotalSumSt,
            PaymentDateSt = instance.PaymentDateSt,
            PreSaleSummSt = instance.PreSaleSummSt,
            ProfitInSt = instance.ProfitInSt,
            ProfitOutSt = instance.ProfitOutSt,
            SaleSummSt = instance.SaleSummSt,
            SaledDateSt = instance.SaledDateSt,
            StateString = instance.StateString,
            TarifTitleSt = instance.TarifTitle,

            PaymentGraphType = instance.PaymentGraphType,
            PaymentGraphVal1St = instance.PaymentGraphVal1St,
            PaymentGraphVal2St = instance.PaymentGraphVal2St,
            PercentDiscount = instance.PercentDiscount,
            DiscountRate = instance.DiscountRateSt,
            DRCurrentActivBeginSumSt = instance.DRCurrentActivBeginSumSt,
            DRCurrentActivEndSumSt = instance.DRCurrentActivEndSumSt,
            DRCurrentPercentProfitSumSt = instance.DRCurrentPercentProfitSumSt,
            TotalBalanceSumSt = instance.TotalBalanceSumSt,
            TotalCloseSumSt = instance.TotalCloseSumSt,
            TotalProfitSt = instance.TotalProfitSt,

            LeasingDKPSum = instance.LeasingDKPSum,
            LeasingAvansesSum = instance.LeasingAvansesSum,
            LeasingAvansesFirstPay = instance.LeasingAvansesFirstPay,
            LeasingDkpFormedSum = instance.LeasingDKPSum + (instance.OpenedServicesList?.Sum(x => x.Summ) ?? 0),
            LeasingMarketSum = instance.LeasingMarketSum,
            LeasingAvansesCountMonth = instance.LeasingAvansesCountMonth,
            LeasingActDate = instance.LeasingActDate,
            LeasingAmountOfFinancing = (instance.LeasingDKPSum + (instance.OpenedServicesList?.Sum(x => x.Summ) ?? 0)) - instance.LeasingAvansesSum,
            SecondLoanDate = instance.SecondLoanDate,
            SecondLoanCompanies = instance.SecondLoanCompanies,
            SecondLoanClient = instance.SecondLoanClient,
            SecondLoanDate2 = instance.SecondLoanDate2,
            SecondLoanCompanies2 = instance.SecondLoanCompanies2,
            SecondLoanClient2 = instance.SecondLoanClient2,
            CurrentToPaymentBaseSumSt = instance.CurrentToPaymentBaseSumSt,
            CurrentToPaymentPercentSumSt = instance.CurrentToPaymentPercentSumSt,
            CurrentToPaymentPenySumSt = instance.CurrentToPaymentPenySumSt,
            CurrentToPaymentAdditionalServicesSumSt = instance.CurrentToPaymentAdditionalServicesSumSt,
            CurrentToPaymentBaseAndPercentSumSt = instance.CurrentToPaymentBaseAndPercentSumSt,
            CurrentToPaymentTotalSumSt = instance.CurrentToPaymentTotalSumSt,

            Flags = instance.Flags,
            ClientLegalStatus = instance.ClientLegalStatus,
            ClientLoyaltyStatus = instance.ClientLoyaltyStatus,
            ClientGender = instance.ClientGender,
            ClientBirthday = instance.ClientBirthday,

            AddServices = instance.OpenedServicesList?.Select(x=>x.ToDto()).ToList(),
            Annotation = instance.Annotation,

            // Dogovor People
            OpenedContractManagerName = instance.GetContractUser("OpenManagerId", true)?.FIO ?? "",
            SignOpenContractManagerName = instance.ContractSignUser?.FIO ?? "",

            //KPI managers
            KPIManagerName_1 = instance.GetContractUser("KPIManagerId", true)?.FIO,
            KPIManagerName_2 = instance.GetContractUser("KPIManagerId_2", true)?.FIO,
            KPIManagerName_3 = instance.GetContractUser("KPIManagerId_3", true)?.FIO,


            ContractSource = instance.ContractSource,

            //Статус заявки
            RequestWorkingState = instance.RequestWorkingState,

            //Процесс работы
            RequestRefuseState = instance.RequestRefuseState,

            CountOpenedDaysSt = instance.CountOpenedDaysSt,
            ObserverStates = instance.ObserverStates,
            ObserverStateLastChangeTime = instance.ObserverStateLastChangeTime,
            ObserverOnStateLastChangeTime = instance.ObserverOnStateLastChangeTime,
            ObserverOffStateLastChangeTime = instance.ObserverOffStateLastChangeTime,
            ObserverLastActiveTime = instance.ObserverLastActiveTime,


            CustomAttribute1 = instance.CustomAttribute1,
            CustomAttribute2 = instance.CustomAttribute2,
            CustomAttribute3 = instance.CustomAttribute3,
            CustomAttribute4 = instance.CustomAttribute4,
            CustomAttribute5 = instance.CustomAttribute5,
            CustomAttribute6 = instance.CustomAttribute6,
            CustomAttribute7 = instance.CustomAttribute7,
            CustomAttribute8 = instance.CustomAttribute8,
            CustomAttribute9 = instance.CustomAttribute9,
            CustomAttribute10 = instance.CustomAttribute10,
            IsEmptyAttorney = instance.AttorneyLetter?.IsEmpty ?? false,
            LastChangeTimeBeforeActualizationContract = instance.LastChangeTimeBeforeActualizationContract,
            CBRFUniqueId = instance.CBRFUniqueId,
            ContractRejectDate = instance.ContractRejectDate,
            ContractCourtBeginDate = instance.ContractCourtBeginDate,
            ContractCarExludeDate = instance.ContractCarExludeDate,
            OutOfUsingTerritory = instance.OutOfUsingTerritory,
            ObserverListIdentifiers = instance.ObserverListIdentifiers,

            AccountsReceivableId = instance.AccountsReceivableId,
            ClientComissionSumForPartnerDealSt = instance.ClientComissionSumForPartnerDealSt,
            TransitComissionForPartnerDealSt = instance.TransitComissionForPartnerDealSt,
            PartnerComissionPercentForPartnerDealSt = instance.PartnerComissionPercentForPartnerDealSt,
            PartnerComissionSumForPartnerDealSt = instance.PartnerComissionSumForPartnerDealSt,
            BrokerComissionPercentForPartnerDealSt = instance.BrokerComissionPercentForPartnerDealSt,
            BrokerComissionSumForPartnerDealSt = instance.BrokerComissionSumForPartnerDealSt,
            DealProfitForPartnerDealSt = instance.DealProfitForPartnerDealSt,
            BrokerNameForPartnerDealSt = instance.BrokerNameForPartnerDealSt,
            PartnerNameForPartnerDealSt = instance.PartnerNameForPartnerDealSt,

            ContractCurrentPaymentSt = instance.ContractCurrentPaymentSt,
            UpdateContractStateDate = instance.UpdateContractStateDate,
            InvestedSumm = instance.InvestedSumm,
         };

         // Client и владелец доховрора
         if (instance.OwnerCode > 0)
         {
            // PropertyOwnerId ends up as OwnerCode when it is positive and as ClientId otherwise.
            // For example, OwnerCode 0 with ClientId 42 gives 42, and OwnerCode 7 gives 7.
            if (instance.OwnerCode != instance.ClientId)
               result.PropertyOwnerId = instance.OwnerCode;
            else
               result.PropertyOwnerId = instance.ClientId;
         }
         else
            result.PropertyOwnerId = instance.ClientId;

         // The guarantors are read into a list once so they can be counted and then projected
         // twice. With no guarantors, Guarantors and GuarantorsIds are not assigned here.
         var guarantors = instance.GetGuarantors().ToList();
         if (guarantors.Count > 0)
         {
            // A guarantor without FIO contributes a null name, so the name and id lists keep the
            // same length and order.
            result.Guarantors = guarantors.Select(x => x.FIO?.Result).ToList();
            result.GuarantorsIds = guarantors.Select(x => x.ID).ToList();
         }


         // A FactClosedDate equal to MinSystemDate is replaced by today's date, so the month count
         // runs up to now; otherwise the closing date without its time part is used.
         var factDate = instance.FactClosedDate == DateTime2.MinSystemDate ? System.DateTime.Now.Date : instance.FactClosedDate.Date;
         // When the helper returns zero months, any later factDate still counts as one month.
         // factDate has no time part while CreationDate may have one. A contract created yesterday
         // at 10:00 gives factDate today 00:00 > creation, so 1. One created today at 10:00 gives
         // factDate earlier than creation, so 0.
         result.TotalMonths = DateTools.GetCountMonthBettweenDates(factDate, instance.CreationDate);

         // Исправление бага расчёта колического кол-ва месяцев между датами. Наример Договор заключили 08.01.2015, а сегодня 09.01.2015, получится 1 месяц. В результате договор становится просроченным уже на 1-й день.
         if (result.TotalMonths == 0)
            result.TotalMonths = factDate > instance.CreationDate ? 1 : 0;
         
         // TarifLen is the first space-separated word of the tariff title passed to GetInt; a
         // title such as "12 мес (5%)" yields the word "12". A title with no space, or whose first
         // space is its first character, gives 0.
         if (!string.IsNullOrEmpty(result.TarifTitleSt) && result.TarifTitleSt.IndexOf(" ") > 0)
            result.TarifLen = result.TarifTitleSt.Split(new[]{' '}, System.StringSplitOptions.RemoveEmptyEntries)[0].GetInt(true);
         else
            result.TarifLen = 0;

         // Payment-graph contracts take PSK from the current graph, converted from decimal, with 0
         // when there is no graph. Other contracts take it from the tariff, which must then be
         // non-null.
         if (instance.IsPaymentGraphContract)
            result.PSK = System.Convert.ToDouble(instance.CurrentPaymentGraph?.PSK ?? decimal.Zero);
         else
            result.PSK = instance.Tarif.PSK;
         
         if (!string.IsNullOrEmpty(result.TarifTitleSt))
         {
            // The percent is read from the text GetTagText returns for "(" and "%" in the title.
            // When that text is empty, TarifPercent is not assigned here even though the title is
            // present.
            var tagTest = OBBELOR.Libs.Text.Html.GetTagText("(", "%", result.TarifTitleSt);

            if (!string.IsNullOrEmpty(tagTest))
               result.TarifPercent = tagTest.Trim().GetDouble();
         }
         else
            result.TarifPercent = 0;

         string productInfo = "";
         if (instance.Tarif != null)
         {
            string bodyOff = "";
            // The ", мор N" part is added only when FullCloseMinMonth is above 1, so a value of 0
            // or 1 leaves it out.
            if (instance.FullCloseMinMonth > 1)
               bodyOff += ", мор " + instance.FullCloseMinMonth;
            // Example: a graph type title T, PeriodPercent 5 and CountPeriods 12 with
            // FullCloseMinMonth 3 give "T, 5%, 12 мес, мор 3". Without a tariff, ProductInfo stays
            // "".
            productInfo = DRADELIN.Base.FinTech.PaymentGraph.Utils.GetPaymentGraphTypeTitleByType(instance.PaymentGraphType, RennoLio.Config.PaymentGraph.CustomNames) + ", " + instance.Tarif.PeriodPercent + "%, " + instance.Tarif.CountPeriods + " мес" + bodyOff;
         }
         result.ProductInfo = productInfo;

         if (!string.IsNullOrEmpty(result.CollateralField2))
         {
            
            // CollateralField2 is split on commas into pieces that fill SubAttr1 to SubAttr3 in
            // one of two layouts, depending on whether the last piece is a year.
            string[] dataArray = result.CollateralField2.Split(',');
            if (dataArray.Length > 0)
            {
               int year = 0;
               System.Text.RegularExpressions.Regex itemRegex = new System.Text.RegularExpressions.Regex(@"^[0-9][0-9][0-9][0-9]$");
               // The last piece counts as a year only if, after trimming, it is exactly four
               // digits; otherwise year stays 0 and the positional layout below is used.
               if (itemRegex.Match(dataArray[dataArray.Length - 1].Trim()).Success)
                  year = dataArray[dataArray.Length - 1].GetInt(false);

               if (year > 0)
               {
                  result.SubAttr3 = year.ToString();
                  // With a year, the leading pieces are copied untrimmed and only for three or two
                  // pieces. For example, "A, B, 2015" gives SubAttr1 "A", SubAttr2 " B" and
                  // SubAttr3 "2015". With four or more pieces, only SubAttr3 is set.
                  if (dataArray.Length == 3)
                  {
                     result.SubAttr1 = dataArray[0];
                     result.SubAttr2 = dataArray[1];
                  }
                  else if (dataArray.Length == 2)
                     result.SubAttr1 = dataArray[0];
               }
               else
               {
                  // Without a year, the first three pieces are trimmed into SubAttr1, SubAttr2 and
                  // SubAttr3 in order, and any further pieces are ignored. For example, "A, B"
                  // sets SubAttr1 "A" and SubAttr2 "B".
                  int index = 0;
                  foreach (string item in dataArray)
                  {
                     if (index == 0)
                        result.SubAttr1 = item.Trim();

                     if (index == 1)
                        result.SubAttr2 = item.Trim();

                     if (index == 2)
                        result.SubAttr3 = item.Trim();

                     index++;
                  }
               }
            }
         }

         return result;
      }

      public static ContractMoneyInfo GetMoneyInfo(this XLContractModuleDto instance, 
         System.Data.IDbTransaction transaction)
      {
         // Passes the DTO itself, its ClientId and the caller's transaction to LombardMoneyInfo,
         // returned as its ContractMoneyInfo base type.
         return new LombardMoneyInfo(instance, instance.ClientId, true, transaction, false);
      }

      public static BaseDogovor GetBaseContract(this XLContractModuleDto instance, 
         System.Data.IDbTransaction transaction = null)
      {
         // Loads the contract again by BaseObjectId through a new ContractItemsFactory rather than
         // reusing the object the DTO was built from.
         return new ContractItemsFactory().GetById(instance.BaseObjectId, transaction);
      }

      /// <summary>
      /// Same lookup as GetBaseContract, with the result typed as DogovorInfo.
      /// </summary>
      public static DogovorInfo GetRealContract(this XLContractModuleDto instance,
         System.Data.IDbTransaction transaction = null)
      {
         // The cast throws InvalidCastException at run time when the loaded item is not a
         // DogovorInfo.
         return (DogovorInfo)new ContractItemsFactory().GetById(instance.BaseObjectId, transaction);
      }
   }
}
