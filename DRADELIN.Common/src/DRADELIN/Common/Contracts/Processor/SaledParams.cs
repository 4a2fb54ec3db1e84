/*
 * Writes or clears a contract's car sale details. `Execute` copies a `SaledParamsContainer` into
 * the contract's car sale info and property 36, updates the buyer's advance-payment calculation
 * when a contract sum is given, and saves the contract. For a ready buyer with a loaded client, it
 * then saves the client and, on credit, runs a recalculation and the CarCostSaled calculation.
 * `Clean` resets the same sale fields. Both run inside `TransactionHelper.InTransaction` with the
 * caller's transaction and return the changed contract. `GetFormFields` lists the sale form
 * inputs, and `ComplexValidation` relaxes the readiness check when the buyer id is not valid.
 */
namespace DRADELIN.Common.Contracts.Processor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data;

    using Tortalor.Aquilon2.Core;
    using OBBELOR.Libs;
    using DRADELIN.Base.Dogovors;
    using DRADELIN.Base.AddServices;
    using DRADELIN.Base.PaymentCategories;
    using DRADELIN.Base.Clients;
    using DRADELIN.Base.Contacts;
    using DRADELIN.Validator.Validation;
    using DRADELIN.Base.Common.Transactions;
    using DRADELIN.Base.Common.CoreLink;
    using DRADELIN.Base.Common.Core;
    using DRADELIN.Base.Calculations;
    using DRADELIN.Base.Operations;
    using DRADELIN.Base.Validation;

    public class SaledParams : ValidationProcessor
    {
        /// <summary>
        /// Resets each field `Execute` writes on the car sale info and property 36. Ids become -1,
        /// sums 0, strings empty, the date the minimum system date, references null and the service
        /// list empty. The advance-payment calculation and any saved client record are left as they
        /// are.
        /// </summary>
        public static BaseDogovor Clean(long contractId, IDbTransaction transaction = null)
        {
            RennoLio.Dogovor.DogovorInfo contract = null;

            TransactionHelper.InTransaction(t =>
            {
                BaseDogovor contractGeneric = new ContractItemsFactory().GetById(contractId, t);

                if (contractGeneric == null)
                {
                    throw new Exception("ошибка выборки контракта");
                }

                // The `as` cast is used here, while `Execute` uses a direct cast.
                contract = contractGeneric as RennoLio.Dogovor.DogovorInfo;

                contract.CarSaleInfo.SaledManager = null;
                contract.CarSaleInfo.DKPManagerId = -1;
                contract.CarSaleInfo.SaleSumm = 0;
                contract.CarSaleInfo.ClientId = -1;
                contract.CarSaleInfo.Client = null;
                contract.CarSaleInfo.SaledDate = DateTime2.MinSystemDate;
                contract.CarSaleInfo.SaleComment = "";
                // Property key 36 is the slot `Execute` fills from `SaleDogNumber`, so clearing it
                // matches what `Execute` sets.
                contract.DBItem.Properties[36L].ObjectValue = "";
                contract.CarSaleInfo.IsCredit = false;
                contract.CarSaleInfo.CreditBankName = "";
                contract.CarSaleInfo.FirstPaySumm = 0;
                // A new empty list rather than null, so readers of the services list see zero
                // items after a clean.
                contract.CarSaleInfo.SaleAdditionalServices = new List<ServicePriceItem>();

                // A false result from `Update` becomes an exception.
                if (!contract.DBItem.Update(t))
                {
                    throw new Exception("ошибка сохранения договора");
                }
            }, transaction);

            return contract;
        }

        /// <summary>
        /// `parms` is copied field by field onto the contract. Then, in order: the advance
        /// calculation is updated, the contract is saved, the client is saved, and the credit
        /// calculations run, all on `t`. Any failing step throws, so later steps do not run.
        /// </summary>
        public static BaseDogovor Execute(long contractId, User manager, SaledParamsContainer parms, IDbTransaction transaction = null)
        {
            RennoLio.Dogovor.DogovorInfo contract = null;

            TransactionHelper.InTransaction(t =>
            {
                BaseDogovor contractGeneric = new ContractItemsFactory().GetById(contractId, t);

                if (contractGeneric == null)
                {
                    throw new Exception("ошибка выборки контракта");
                }

                // A direct cast: a contract of another type throws `InvalidCastException` here.
                contract = (RennoLio.Dogovor.DogovorInfo)contractGeneric;

                contract.CarSaleInfo.SaledManager = manager;
                contract.CarSaleInfo.DKPManagerId = parms.DKPManagerId;
                contract.CarSaleInfo.SaleSumm = parms.SaleSumm;
                // A negative `ClientId` keeps the current buyer id, and 0 or more replaces it. For
                // example, -1 keeps buyer 42, while 57 replaces 42 with 57.
                if(parms.ClientId >= 0)
                {
                    contract.CarSaleInfo.ClientId = parms.ClientId;
                }
                contract.CarSaleInfo.SaledDate = parms.SaledDate;
                contract.CarSaleInfo.SaleComment = parms.SaleComment;
                // The sale contract number goes into property 36, the same slot `Clean` empties.
                contract.DBItem.Properties[36L].ObjectValue = parms.SaleDogNumber;
                contract.CarSaleInfo.IsCredit = parms.IsCredit;
                contract.CarSaleInfo.CreditBankName = parms.CreditBankName;
                contract.CarSaleInfo.FirstPaySumm = parms.FirstPaySumm;
                contract.CarSaleInfo.SaleAdditionalServices = parms.SaleAdditionalServices;

                // The advance-payment update runs only when `DogovorSaleSumm` is positive. A value
                // of 0 leaves the calculation untouched.
                if (parms.DogovorSaleSumm > 0)
                {
                    CalculationInfo calc = new CalculationInfo();

                    // It looks for the Saled-category calculation with the "Авансовый платеж"
                    // subcategory that belongs to the buyer. If none exists, there is nothing to
                    // update and the sale is saved without it.
                    calc = contract.GetAllContractCalculations(true, t).Where(x => x.CalculationClientId == contract.CarSaleInfo.ClientId && x.CategoryId == PaysStandartCategories.Saled && x.SubCategory == "Авансовый платеж").FirstOrDefault();

                    // `calc?.` skips the call when no calculation was found. Partner id, name and
                    // percent are passed back unchanged, so only the sum moves.
                    calc?.SetCalculationSum(parms.DogovorSaleSumm, calc.PartnerId, calc.PartnerName, calc.PartnerPercent);

                    // A found calculation that fails to save throws before the contract itself is
                    // saved.
                    if (calc != null && calc.Update(t) != true)
                    {
                        throw new Exception("не удалось сохранить 'Авансовый платеж' продажи");
                    }
                }
                
                // The contract save follows the calculation save, and both use `t`.
                if (!contract.DBItem.Update(t))
                {
                    throw new Exception("ошибка сохранения договора");
                }

                // The client save and the credit branch need both a loaded `Client` object on the
                // car sale info and the readiness flag from the form.
                if (contract.CarSaleInfo.Client != null && parms.ClientIsReadyToDogCreate)
                {
                    contract.CarSaleInfo.Client.SaveClient(t);

                    // Credit purchases run the recalculation and the CarCostSaled calculation.
                    // Other sales stop after the client save.
                    if (parms.IsCredit == true)
                    {
                        //значение беруться пользователь сегодняшним днем
                        decimal profitOrRiskException; // не используется
                        decimal exceptException; // не используется
                        var recalcStatusException = contract.RecalcForExceptAndProfitOrRisk(t, out profitOrRiskException, out exceptException);

                        // `firstSalePrice` stays 0 when the TradeIn calculation has no result.
                        // Otherwise it is the current "firstsaleprice" value, and the cast expects
                        // that stored object to be a decimal.
                        decimal firstSalePrice = 0;
                        WorkpaperCalculationCompilator tradeInCalc = new WorkpaperCalculationCompilator(contract, "TradeIn");
                        if (tradeInCalc.LastResult != null)
                        {
                            firstSalePrice = (decimal)tradeInCalc.GetCurrentValues()["firstsaleprice"].ObjectValue;
                        }

                        // CarCostSaled receives the contract sum from `DogovorSaleSumm`, not
                        // `SaleSumm`, together with the trade-in first price. For example, 900000
                        // and 750000.
                        Dictionary<string, AutoCalculationValue> values = new Dictionary<string, AutoCalculationValue>();
                        values.Add("carSaleSumm", new AutoCalculationValue(parms.DogovorSaleSumm));
                        values.Add("carFirstCost", new AutoCalculationValue(firstSalePrice));
                        LogManager.WriteSectionPart("WPIsCredit :: 11", "WPChEx");
                        WorkpaperCalculationCompilator saledCalc = new WorkpaperCalculationCompilator(contract, "CarCostSaled");

                        // A calculation error is replaced by an exception with a fixed message
                        // naming CarCostSaled.
                        if (saledCalc.Execute(values, t).LastError != null)
                        {
                            throw new Exception("не удалось выполнить расчет: CarCostSaled");
                        }
                    }
                }
            }, transaction);

            return contract;
        }

        /// <summary>
        /// Получить список полей по функциям
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            return new List<FieldValidResult>(){
                new FieldValidResult
                {
                    // The sale cost, manager and buyer id must be positive integers, and the sale
                    // date is marked required. Most of the remaining fields are marked optional.
                    FieldCode = "txtSaleCost",
                    FieldTitle = "Фактическая стоимость АТС",
                    FieldType = FieldType.Int,
                    ValidationValueType = ValidationValueType.NotEmptyPositive,
                },
                 new FieldValidResult
                {
                    FieldCode = "ddlManagers",
                    FieldTitle = "Mенеджер в договоре купли-продажи",
                    FieldType = FieldType.Int,
                    ValidationValueType = ValidationValueType.NotEmptyPositive,
                    ErrorDesription = "должен быть указан"
                },
                new FieldValidResult
                {
                    FieldCode = "ctrlSetClientInfo_Client_ID",
                    FieldTitle = "Клиент покупатель АТС",
                    FieldType = FieldType.Int,
                    ValidationValueType = ValidationValueType.NotEmptyPositive,
                    ErrorDesription = "должен быть указан"
                },
                 new FieldValidResult
                {
                    FieldCode = "ctrlSetClientInfo_Client_IsReadyToDogCreate",
                    FieldTitle = "Клиент",
                    FieldType = FieldType.Bool,
                    ErrorDesription = "данные указаны не полностью"
                },
                  new FieldValidResult
                {
                    FieldCode = "txtDogovorSaleCost",
                    FieldTitle = "Сумма в договоре",
                    FieldType = FieldType.Int,
                    IsRequired = false
                },
                  new FieldValidResult
                {
                    FieldCode = "txtTorgiFirstCost",
                    FieldTitle = "Начальная стоимость лота",
                    FieldType = FieldType.Int,
                    IsRequired = false
                },
                  new FieldValidResult
                {
                    FieldCode = "chbPerevikup",
                    FieldTitle = "Перевыкуп ТС",
                    FieldType = FieldType.Int,
                    IsRequired = false
                },
                  new FieldValidResult
                {
                    FieldCode = "txtTorgiUser2",
                    FieldTitle = "Участник торгов 2",
                    FieldType = FieldType.String,
                    IsRequired = false
                },
                  new FieldValidResult
                {
                    FieldCode = "txtTorgiUser3",
                    FieldTitle = "Участник торгов 3",
                    FieldType = FieldType.String,
                    IsRequired = false
                },
                  new FieldValidResult
                {
                    FieldCode = "dateSaledDate",
                    FieldTitle = "Дата продажи",
                    FieldType = FieldType.DateTime,
                    IsRequired = true
                },
                  new FieldValidResult
                {
                    FieldCode = "txtSaledComment",
                    FieldTitle = "Комментарий к продаже",
                    FieldType = FieldType.String,
                    IsRequired = false
                },
                  new FieldValidResult
                {
                    FieldCode = "txtSaledNumber",
                    FieldTitle = "Номер договора",
                    FieldType = FieldType.String,
                    IsRequired = false
                },
                  new FieldValidResult
                {
                    FieldCode = "chbCredit",
                    FieldTitle = "Покупка в кредит",
                    FieldType = FieldType.Bool,
                    IsRequired = false
                },
                  new FieldValidResult
                {
                    FieldCode = "txtCreditBankName",
                    FieldTitle = "Название банка",
                    FieldType = FieldType.String,
                    IsRequired = false
                },
                  new FieldValidResult
                {
                    FieldCode = "txtCreditFirstPay",
                    FieldTitle = "Первоначальный взнос",
                    FieldType = FieldType.Int,
                    IsRequired = false
                },
                  new FieldValidResult
                {
                    FieldCode = "ddlCompany",
                    FieldTitle = "Юридическое лицо",
                    FieldType = FieldType.Int,
                    IsRequired = false
                },
                  new FieldValidResult
                {
                    FieldCode = "ctrlSetClientInfo_Client_DisplayName",
                    FieldTitle = "Данные клиента",
                    FieldType = FieldType.String,
                    IsRequired = false
                },
                  new FieldValidResult
                {
                    FieldCode = "txtRealisationAvanses",
                    FieldTitle = "Аванс по договору",
                    FieldType = FieldType.Int,
                    IsRequired = false
                },
                  new FieldValidResult
                {
                    FieldCode = "addServices",
                    FieldTitle = "Доп.услуги",
                    FieldType = FieldType.String,
                    IsRequired = false
                }
            };
        }

        /// <summary>
        /// When the buyer id field is not valid, the readiness flag is forced to Valid, so
        /// readiness can only fail alongside a valid buyer id.
        /// </summary>
        public override void ComplexValidation(string functionName, Dictionary<string, FieldValidResult> fields)
        {
            if (fields["ctrlSetClientInfo_Client_ID"].State != FieldValidStates.Valid)
            {
                fields["ctrlSetClientInfo_Client_IsReadyToDogCreate"].State = FieldValidStates.Valid;
            }
        }
    }

    /// <summary>
    /// Carries the sale form values into `Execute`. A `ClientId` below 0 keeps the current buyer,
    /// and `DogovorSaleSumm` above 0 enables the advance-payment update and also feeds
    /// CarCostSaled. `ClientIsReadyToDogCreate` gates the client save and the credit calculations.
    /// </summary>
    public class SaledParamsContainer
    {
        public double SaleSumm;
        public long DogovorSaleSumm;
        public long TorgiFirstCost;
        public long RealisationDocumentType;
        public long DKPManagerId;
        public long ClientId;
        public string TorgiUser2;
        public string TorgiUser3;
        public DateTime SaledDate;
        public string SaleComment;
        public string SaleDogNumber;
        public bool IsCredit;
        public string CreditBankName;
        public double FirstPaySumm;
        public long RealisationCompanyId;
        public string RealisationClientFio;
        public decimal RealisationAvanses;
        public bool ClientIsReadyToDogCreate;
        public List<ServicePriceItem> SaleAdditionalServices;
    }
}
