/*
 * Saves a charge from a submitted form. Execute either adds a new calculation or rewrites an
 * existing one, then recalculates the balance of the linked contract, or else of the client, all
 * in one transaction. After that it writes a user-log entry. Every input is read by field code
 * from the dictionary whose entries GetFormFields declares: client, branch, company, direction,
 * category, subcategory, sum, date, quantity and the optional linked objects. ComplexValidation
 * adds cross-field rules on fields that passed their own checks. IsAmountAviable and GetAmountUnit
 * decide together whether a quantity applies and which unit labels it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.AddServices;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Log;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Security;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Validation;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.Calculations.Processor
{
    public class SaveCalculation : ValidationProcessor
    {
        /// <summary>
        /// Fields are read through the dictionary indexer, so each code used below must be present
        /// or a KeyNotFoundException follows. Calling .Value on an empty nullable value throws.
        /// Returns the saved charge.
        /// </summary>
        public static CalculationInfo Execute(Int64 calculationId, User currentUser, Dictionary<string, FieldValidResult> fields, IDbTransaction transaction = null)
        {
            CalculationInfo calculation = null;
            // Set only on the edit path, and passed as the last argument of the edit's user-log
            // entry.
            bool isImportantChange = false;
            TransactionHelper.InTransaction(t =>
            {
                var calculationsFactory = new CalculationItemsFactory();
                // The minimum system date stands for no interval. A new charge keeps these values.
                var oldAmountIntervalBegin = DateTime2.MinSystemDate;
                var oldAmountIntervalEnd = DateTime2.MinSystemDate;
                if (calculationId > 0)
                {
                    calculation = calculationsFactory.GetById(calculationId, t);
                    if (calculation == null) throw new Exception("переданное начисление не найдено");
                    // The previous interval is kept because the form has no interval fields.
                    // Day-based charges carry it over; other units reset it.
                    oldAmountIntervalBegin = calculation.AmountIntervalBegin;
                    oldAmountIntervalEnd = calculation.AmountIntervalEnd;
                }

                // Both object fields are optional. A null DTO leaves the matching object null, and
                // the loads below are skipped.
                var baseObject = fields["baseObject"].DeserializeValue<BaseObjectDto>();
                var secondaryBaseObject = fields["secondaryBaseObject"].DeserializeValue<BaseObjectDto>();
                // A client is mandatory. A missing id throws on .Value, and an unknown id throws
                // just below.
                var clientId = fields["clientId"].LongValue.Value;

                var clientsFactory = new ClientItemsFactory();
                var client = clientsFactory.GetById(clientId, t);
                if (client == null) throw new Exception("невозможно создать начисление без привязки к клиенту");
                IBaseObject baseObj = null;
                if (baseObject != null)
                {
                    baseObj = new BaseObjectsFactory().GetById(baseObject.BaseObjectType, baseObject.BaseObjectId, t);
                }

                IBaseObject secondaryBaseObj = null;
                if (secondaryBaseObject != null)
                {
                    secondaryBaseObj = new BaseObjectsFactory().GetById(secondaryBaseObject.BaseObjectType, secondaryBaseObject.BaseObjectId, t);
                }

                // Unit and quantity come from the category or, for add-service charges, from the
                // chosen service. When no quantity applies, the amount is 0 and the unit is empty.
                var amountUnit = GetAmountUnit(fields["ctrlCategory"], fields["ddlSub"]);
                var amount = IsAmountAviable(fields["ctrlCategory"], fields["ddlSub"]) ? fields["txtAmount"].DecimalValue.Value : 0;
                // With the day unit, the old interval survives the edit. With any other unit, or
                // for a new charge, both ends are the minimum date.
                var amountIntervalBegin = amountUnit == "день" ? oldAmountIntervalBegin : DateTime2.MinSystemDate;
                var amountIntervalEnd = amountUnit == "день" ? oldAmountIntervalEnd : DateTime2.MinSystemDate;
                var amountTitle = "";
                // Day charges are titled by the interval length only when both ends are set, and
                // otherwise get an empty title. Other units get the formatted amount, a space and
                // the unit.
                if (amountUnit == "день")
                {
                    if (amountIntervalBegin > DateTime2.MinSystemDate && amountIntervalEnd > DateTime2.MinSystemDate)
                        amountTitle = CommonTools.GetTimeIntervalString(amountIntervalEnd - amountIntervalBegin, true, true, true);
                }
                else amountTitle = CommonTools.FormatSumm(amount) + " " + amountUnit;

                var filialId = fields["ddlFilials"].LongValue.Value;
                var companyId = fields["ddlCompanies"].LongValue.Value;
                var lastFree1CNumber = new OperationsExchange.OperationsExchangeItemsFactory().GetLastOperationsExchangeItem(filialId, OperationsExchangeTypes.Operations, t);
                // The integer from the form is cast straight to MoneyDirection; ComplexValidation
                // rejects 0 beforehand.
                MoneyDirection direction = (MoneyDirection)fields["ddlPayDirection"].IntValue.Value;

                IBaseObject secondaryObj = null;
                // For EProkat, the secondary object is whatever the form sent. For other project
                // types, it is loaded from the base object's first slave when the base object is a
                // master, and stays null otherwise.
                if (Config.CurrentProjectType == Strategy.ProjectType.EProkat)
                {
                    secondaryObj = secondaryBaseObj;
                }
                else if (baseObj != null)
                {
                    if (baseObj is IBaseObjectMaster master && master.BaseObjectSlave1 != null)
                    {
                        secondaryObj = new BaseObjectsFactory().GetById(master.BaseObjectSlave1.BaseObjectType, master.BaseObjectSlave1.BaseObjectId, t);
                    }
                }

                BaseDogovor dogovor = null;
                List<ContractUserTypeInfo> userTypes = null;
                // A contract is resolved only for a Contract-type base object. Whether it arrived
                // as a BaseDogovor or as a module DTO, it is reloaded through
                // ContractItemsFactory, and its user types are read in the same transaction. Any
                // other base object leaves dogovor and userTypes null.
                if (baseObj != null)
                {
                    if (baseObj.BaseObjectType == BaseObjectTypes.Contract)
                    {
                        if (baseObj is BaseDogovor)
                        {
                            dogovor = new ContractItemsFactory().GetById(baseObj.BaseObjectId, t);
                            userTypes = dogovor.GetUserTypes(t);
                        }
                        else if (baseObj is BaseContractModuleDto dogovorDto)
                        {
                            dogovor = new ContractItemsFactory().GetById(dogovorDto.BaseObjectId,t);
                            userTypes = dogovor.GetUserTypes(t);
                        }
                    }
                }

                // ComplexValidation marks an unknown category invalid, and the create path relies
                // on that when it reads category.ItemID.
                var category = CategoriesFactory.GetCategoryByIdFromBuffer(fields["ctrlCategory"].LongValue.Value);
                // The title is the comment if given. Otherwise it is the category title and
                // subcategory joined by a comma and space, or else the category title alone. For
                // example, no comment, category X and subcategory Y give 'X, Y'.
                var title = 
                    !string.IsNullOrEmpty(fields["txtComment"].StringValue) ? fields["txtComment"].StringValue :
                    !string.IsNullOrEmpty(fields["ddlSub"].StringValue) ? string.Join(", ", category?.Title, fields["ddlSub"].StringValue) :
                    category?.Title;

                ClientInfo partnerClient = null;
                var partnerSum = 0.0;
                // A partner share applies only when the contract has a partner.
                // PercentByCalculations takes PartnerShemeValue. SumByUsagePlusCalcAdditional
                // takes PartnerShemeValue2, and only for add-service charges. For example, a
                // PartnerShemeValue of 10 gives partnerSum 10.0.
                if(dogovor != null && dogovor.PartnerId > 0)
                {
                    if(dogovor.PartnerShemeType == PartnerShemeTypes.PercentByCalculations && dogovor.PartnerShemeValue > 0)
                    {
                        partnerSum = Convert.ToDouble(dogovor.PartnerShemeValue);
                    }
                    else if(dogovor.PartnerShemeType == PartnerShemeTypes.SumByUsagePlusCalcAdditional 
                        && dogovor.PartnerShemeValue2 > 0 && category?.ItemID == PaymentCategories.Config.PaysCategoryAddServices)
                    {
                        partnerSum = Convert.ToDouble(dogovor.PartnerShemeValue2);
                    }
                    // The partner client is loaded only for a positive share. Otherwise -1, an
                    // empty name and 0 go to the create or edit call.
                    if(partnerSum > 0) partnerClient = new ClientItemsFactory().GetById(dogovor.PartnerId);
                }

                // An id of zero or less creates a charge; both branches set the same properties
                // from the same form values.
                if (calculationId <= 0)
                {
                    calculation = calculationsFactory.AddCalculation(
                        filialId, companyId, direction, ""
                        , baseObj, secondaryObj, client
                        , fields["dateTimePay"].DateTimeValue.Value, false
                        , userTypes, category.ItemID, fields["ddlSub"].StringValue, currentUser.ID, currentUser.FIO
                        , title, fields["txtAnnotation"].StringValue, fields["txtSum"].DoubleValue.Value
                        , amount, amountTitle, amountIntervalBegin, amountIntervalEnd
                        , partnerClient?.ID ?? -1, partnerClient?.DisplayName ?? "", partnerSum, -1, OperationTypes.None, t);
                }
                else
                {
                    // An edit is important when the sum, accounting date or category changes. Any
                    // nonzero sum difference counts, for example 100 to 100.5.
                    if (Math.Abs(calculation.Sum - fields["txtSum"].DoubleValue.Value) > 0 ||
                        calculation.AccountingDate != fields["dateTimePay"].DateTimeValue ||
                        calculation.CategoryId != category?.ItemID)
                        isImportantChange = true;

                    // Every editable property is overwritten from the form. Owner becomes the
                    // current user even when someone else created the charge.
                    calculation.FilialId = filialId;
                    calculation.CompanyId = companyId;
                    calculation.Direction = direction;
                    calculation.CategoryId = category?.ItemID ?? -1;
                    calculation.CategoryTitle = category?.Title;
                    calculation.SubCategory = fields["ddlSub"].StringValue;
                    calculation.OwnerId = currentUser.ID;
                    calculation.OwnerTitle = currentUser.FIO;
                    calculation.MoneyDescription = title;
                    // The sum and partner data are set together, so the partner share follows the
                    // contract's current scheme.
                    calculation.SetCalculationSum(fields["txtSum"].DoubleValue.Value, partnerClient?.ID ?? -1, partnerClient?.DisplayName ?? "", partnerSum);
                    calculation.SetSlaveObjects(baseObj, secondaryObj);
                    calculation.AccountingDate = fields["dateTimePay"].DateTimeValue.Value;
                    calculation.Annotation = fields["txtAnnotation"].StringValue;
                    calculation.Amount = amount;
                    calculation.AmountTitle = amountTitle;
                    calculation.AmountIntervalBegin = amountIntervalBegin;
                    calculation.AmountIntervalEnd = amountIntervalEnd;
                    // Called after every property is set, so the recalculation sees the final
                    // values.
                    calculation.RecalcCalculation(t);
                }

                // The contract's balance is recalculated when a contract was resolved, otherwise
                // the client's. client can't be null here, because a missing client threw earlier.
                if (dogovor != null)
                {
                    dogovor.RecalcCurrentBalance(t, true);
                }
                else if (client != null)
                {
                    client.RecalcMoneyBalance(t);
                }
            }, transaction);

            // Runs after InTransaction returns and uses the finished charge. Both entries pass
            // UserActionType.Create; only the edit entry passes isImportantChange.
            if (calculationId <= 0)
                UserLogManager.Instance.AddLogAction(UserEventTypes.UserAction, UserActionType.Create, "Добавление начисления", calculation.BaseObject, calculation.GetPaymentParams(Environment.NewLine), "", "", null, false);
            else
                UserLogManager.Instance.AddLogAction(UserEventTypes.UserAction, UserActionType.Create, "Изменение начисления", calculation.BaseObject, calculation.GetPaymentParams(Environment.NewLine), "", "", null, isImportantChange);

            return calculation;
        }

        /// <summary>
        /// Returns an empty unit when no quantity applies. For the add-services category with a
        /// subcategory, only a cached service counted by value supplies a unit, its UnitType; in
        /// that case the category's unit is never used. Every other case takes the buffered
        /// category's UnitType, or empty if the category is unknown.
        /// </summary>
        private static string GetAmountUnit(FieldValidResult fieldCtrlCategory, FieldValidResult fieldDdlSub)
        {
            string amountUnit = "";
            if (IsAmountAviable(fieldCtrlCategory, fieldDdlSub))
            {
                if (fieldCtrlCategory.LongValue == PaymentCategories.Config.PaysCategoryAddServices && !string.IsNullOrEmpty(fieldDdlSub.StringValue))
                {
                    // The service is matched by exact title; if titles repeat, the first in the
                    // cache wins.
                    AddServiceInfo service = AddServices.Config.AddServicesCache.Values.FirstOrDefault(x => x.Title == fieldDdlSub.StringValue);
                    if (service != null && service.CalcByValue)
                    {
                        amountUnit = service.UnitType;
                    }
                }
                else
                {
                    amountUnit = CategoriesFactory.GetCategoryByIdFromBuffer(fieldCtrlCategory.LongValue.Value)?.UnitType ?? "";
                }
            }
            return amountUnit;
        }


        /// <summary>
        /// These field codes are the keys that Execute and ComplexValidation read, so a renamed
        /// code must change in all three places.
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            return new List<FieldValidResult>()
            {
                 new FieldValidResult()
                 {
                     // ddlPayDirection arrives as a JSON string checked by
                     // ValidateEnum<MoneyDirection>. txtAmount starts optional, and
                     // ComplexValidation can make it required. baseObject and secondaryBaseObject
                     // are optional and checked by ValidateBaseObject.
                     FieldCode = "ddlFilials", FieldTitle = "Филиал", FieldType = FieldType.Editable
                     , ValidationValueType = ValidationValueType.Long
                 },
                 new FieldValidResult()
                 {
                     FieldCode = "ddlCompanies", FieldTitle = "Компания", FieldType = FieldType.Editable
                     , ValidationValueType = ValidationValueType.Long
                 },
                 new FieldValidResult()
                 {
                     FieldCode = "ddlPayDirection", FieldTitle = "Направление движения", FieldType = FieldType.Editable
                     , ValidationValueType = ValidationValueType.JObjectStr, Validator = objectValue => DtoUtils.ValidateEnum<MoneyDirection>(objectValue)
                 },
                 new FieldValidResult(){ FieldCode = "txtSum", FieldTitle = "Сумма", FieldType = FieldType.Editable, ValidationValueType = ValidationValueType.Decimal}
                ,new FieldValidResult(){ FieldCode = "ctrlCategory", FieldTitle = "Категория", FieldType = FieldType.Editable, ValidationValueType = ValidationValueType.Decimal}
                ,new FieldValidResult(){ FieldCode = "ddlSub", FieldTitle = "Подкатегория", FieldType = FieldType.Standart}
                ,new FieldValidResult(){ FieldCode = "txtComment", FieldTitle = "Основание", FieldType = FieldType.Standart}
                ,new FieldValidResult(){ FieldCode = "txtAnnotation", FieldTitle = "Комментарий", FieldType = FieldType.Standart}
                ,new FieldValidResult(){ FieldCode = "txtAmount", FieldTitle = "Кол-во", FieldType = FieldType.Editable, IsRequired = false}
                ,new FieldValidResult(){ FieldCode = "openFromRequestPayment", FieldTitle = "Создано из заявки", FieldType = FieldType.HiddenTag }
                ,new FieldValidResult(){ FieldCode = "dateTimePay", FieldTitle = "Учетная дата", FieldType = FieldType.TextBox }
                ,new FieldValidResult()
                {
                    FieldCode = "baseObject"
                    ,FieldTitle = "baseObject"
                    ,FieldType = FieldType.Standart
                    ,ValidationValueType = ValidationValueType.JObjectStr
                    ,Validator = ValidateBaseObject
                    ,IsRequired = false
                },
                new FieldValidResult()
                {
                    FieldCode = "secondaryBaseObject"
                    ,FieldTitle = "secondaryBaseObject"
                    ,FieldType = FieldType.Standart
                    ,ValidationValueType = ValidationValueType.JObjectStr
                    ,Validator = ValidateBaseObject
                    ,IsRequired = false
                },
                new FieldValidResult(){ FieldCode = "clientId", FieldTitle = "id клиента", FieldType = FieldType.Editable, ValidationValueType = ValidationValueType.Long }
            };
        }

        /// <summary>
        /// Succeeds when val's text deserializes, with the shared JSON date settings, to a non-null
        /// BaseObjectDto. A null result is turned into an exception, so it lands in the same catch
        /// as a parse failure or a null val, giving false and the fixed message.
        /// </summary>
        private Tuple<bool, string> ValidateBaseObject(object val)
        {
            bool retValue = true;
            string errorMessage = "";

            try
            {
                bool valid = JsonConvert.DeserializeObject<BaseObjectDto>(val.ToString(), Config.JsonDateFormatSettings) != null;
                if (!valid)
                {
                    throw new Exception();
                }
            }
            catch
            {
                retValue = false;
                errorMessage = "не удалось преобразовать переданные данные в ContractSignInfo";
            }

            return Tuple.Create(retValue, errorMessage);
        }

        /// <summary>
        /// Applies rules across fields only to fields whose own checks passed. It marks fields
        /// invalid with an error code and text instead of throwing.
        /// </summary>
        public override void ComplexValidation(string functionName, Dictionary<string, FieldValidResult> fields)
        {
            var fieldCtrlCategory = fields["ctrlCategory"];
            var fieldDdlPayDirection = fields["ddlPayDirection"];
            var fieldTxtComment = fields["txtComment"];
            var fieldTxtAmount = fields["txtAmount"];
            var fieldDdlSub = fields["ddlSub"];
            var fieldddlPayDirection = fields["ddlPayDirection"];
            var fieldOpenFromRequestPayment = fields["openFromRequestPayment"];

            // A direction of 0 means none was chosen.
            if (fieldDdlPayDirection.State == FieldValidStates.Valid)
            {
                if (fieldDdlPayDirection.IntValue.Value == 0)
                {
                    fieldDdlPayDirection.State = FieldValidStates.Invalid;
                    fieldDdlPayDirection.ErrorCode = ValidErrorCodes.ValidationFailed;
                    fieldDdlPayDirection.ErrorDesription = "не указано направление движения";
                }

            }

            // An unknown category invalidates ctrlCategory. A category that needs a comment
            // invalidates an empty txtComment instead.
            if (fieldCtrlCategory.State == FieldValidStates.Valid)
            {
                var category = CategoriesFactory.GetCategoryByIdFromBuffer(fieldCtrlCategory.LongValue.Value);
                if (category == null)
                {
                    fieldCtrlCategory.State = FieldValidStates.Invalid;
                    fieldCtrlCategory.ErrorCode = ValidErrorCodes.ValidationFailed;
                    fieldCtrlCategory.ErrorDesription = "не найдена финансовая категория";
                }
                else if (category.NeedComment && string.IsNullOrEmpty(fieldTxtComment.StringValue))
                {
                    fieldTxtComment.State = FieldValidStates.Invalid;
                    fieldTxtComment.ErrorCode = ValidErrorCodes.ValidationFailed;
                    fieldTxtComment.ErrorDesription = "необходимо указать значение";
                }

                // Making txtAmount required here is what lets Execute read
                // txtAmount.DecimalValue.Value under the same IsAmountAviable test.
                if (IsAmountAviable(fieldCtrlCategory, fieldDdlSub))
                {
                    fieldTxtAmount.IsRequired = true;
                }

            }

            // A charge opened from a payment request can't be incoming: MoneyDirection.In is
            // rejected when openFromRequestPayment is true.
            if (fieldddlPayDirection.State == FieldValidStates.Valid &&
                fieldOpenFromRequestPayment.State == FieldValidStates.Valid &&
                fieldOpenFromRequestPayment.BoolValue == true)
            {
                if (fieldddlPayDirection.IntValue == (int)MoneyDirection.In)
                {
                    fieldddlPayDirection.State = FieldValidStates.Invalid;
                    fieldddlPayDirection.ErrorCode = ValidErrorCodes.ValidationFailed;
                    fieldddlPayDirection.ErrorDesription = "невозможно добавить в заявку на оплау начисление, где движение денежных средств - поступление";
                }
            }
        }

        /// <summary>
        /// True when the add-services category with a subcategory names a cached service counted by
        /// value. Otherwise it falls back to the buffered category's CalcByValue, and an unknown
        /// category gives false.
        /// </summary>
        private static bool IsAmountAviable(FieldValidResult fieldCtrlCategory, FieldValidResult fieldDdlSub)
        {
            bool retValue = false;
            if (fieldCtrlCategory.LongValue == PaymentCategories.Config.PaysCategoryAddServices && !string.IsNullOrEmpty(fieldDdlSub.StringValue))
            {
                AddServiceInfo service = AddServices.Config.AddServicesCache.Values.FirstOrDefault(x => x.Title == fieldDdlSub.StringValue);
                if (service != null && service.CalcByValue)
                {
                    retValue = true;
                }
            }
            if (!retValue)
            {
                retValue = CategoriesFactory.GetCategoryByIdFromBuffer(fieldCtrlCategory.LongValue.Value)?.CalcByValue ?? false;
            }

            return retValue;
        }
    }
}
