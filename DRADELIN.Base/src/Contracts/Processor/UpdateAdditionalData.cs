/*
 * Validates and saves a contract's additional data: KPI managers, external codes, the payment QR
 * link, the internal code and ten free attributes. GetFormFields declares the field codes, types
 * and per-field validators. ValidateKpiManager limits manager codes to -1 or a positive id.
 * ComplexValidation rejects an internal code that is not unique. Execute reads those same field
 * codes from the dictionary. Inside one transaction it loads the contract, applies only the fields
 * whose state is Valid, routes the manager ids through UpdateKpiManager, and finally saves the
 * contract's DBItem.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Tortalor.KORM;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Users;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Validation;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.Contracts.Processor
{
    /// <summary>Сохранение допданных договора</summary>
    public class UpdateAdditionalData : ValidationProcessor
    {
        /// <summary>Выполнение обработчика</summary>
        /// <param name="contractId">Код договора</param>
        /// <param name="fields">Поля для сохранения</param>
        /// <param name="transaction">Транзакция</param>
        public static DRADELIN.Base.Dogovors.BaseDogovor Execute(long contractId, Dictionary<string, FieldValidResult> fields, IDbTransaction transaction = null)
        {
            DRADELIN.Base.Dogovors.BaseDogovor contract = null;
            // The loaded contract escapes the delegate through this captured variable and is
            // returned after the transaction helper finishes.
            TransactionHelper.InTransaction(t =>
            {
                // The contract is read inside the same transaction that the updates and the final
                // save use.
                contract = new DRADELIN.Base.Dogovors.ContractItemsFactory().GetById(contractId, t);
                if (contract == null) throw new Exception("ошибка выборки контракта");

                // The dictionary indexer is used for every code, so each field declared in
                // GetFormFields must be present as a key. A field in any state other than Valid
                // leaves the matching contract value unchanged.
                if (fields["infoKPIManager"].State == FieldValidStates.Valid)
                {
                    // LongValue is dereferenced with .Value, so a Valid KPI field is expected to
                    // carry a number. A value of -1 passes through to UpdateKpiManager unchanged.
                    UpdateKpiManager("KpiManager1", fields["infoKPIManager"].LongValue.Value, contract, t);
                }

                if (fields["infoKPIManager2"].State == FieldValidStates.Valid)
                {
                    UpdateKpiManager("KpiManager2", fields["infoKPIManager2"].LongValue.Value, contract, t);
                }

                if (fields["infoKPIManager3"].State == FieldValidStates.Valid)
                {
                    UpdateKpiManager("KpiManager3", fields["infoKPIManager3"].LongValue.Value, contract, t);
                }

                if (fields["infoCBRFUniqueId"].State == FieldValidStates.Valid)
                {
                    contract.CBRFUniqueId = fields["infoCBRFUniqueId"].StringValue;
                }

                if (fields["infoRFMUniqueId"].State == FieldValidStates.Valid)
                {
                    contract.RFMID = fields["infoRFMUniqueId"].StringValue;
                }

                if (fields["infoContractCode1"].State == FieldValidStates.Valid)
                {
                    contract.CustomCode1 = fields["infoContractCode1"].StringValue;
                }

                if (fields["infoContractCode2"].State == FieldValidStates.Valid)
                {
                    contract.CustomCode2 = fields["infoContractCode2"].StringValue;
                }

                if (fields["infoQRCodePaymentLink"].State == FieldValidStates.Valid)
                {
                    contract.PaymentQRCodeLink = fields["infoQRCodePaymentLink"].StringValue;
                }
                
                if (fields["infoInnerCode"].State == FieldValidStates.Valid)
                {
                    // The long value is stored as text, so 42 becomes "42"; a null LongValue would
                    // produce an empty string.
                    contract.InternalCode = fields["infoInnerCode"].LongValue.ToString();
                }

                // The ten custom attributes are copied one-to-one as strings, with
                // CustomAttributeN going to the property of the same number.
                if (fields["CustomAttribute1"].State == FieldValidStates.Valid)
                {
                    contract.CustomAttribute1 = fields["CustomAttribute1"].StringValue;
                }

                if (fields["CustomAttribute2"].State == FieldValidStates.Valid)
                {
                    contract.CustomAttribute2 = fields["CustomAttribute2"].StringValue;
                }

                if (fields["CustomAttribute3"].State == FieldValidStates.Valid)
                {
                    contract.CustomAttribute3 = fields["CustomAttribute3"].StringValue;
                }

                if (fields["CustomAttribute4"].State == FieldValidStates.Valid)
                {
                    contract.CustomAttribute4 =  fields["CustomAttribute4"].StringValue;
                }

                if (fields["CustomAttribute5"].State == FieldValidStates.Valid)
                {
                    contract.CustomAttribute5 = fields["CustomAttribute5"].StringValue;
                }

                if (fields["CustomAttribute6"].State == FieldValidStates.Valid)
                {
                    contract.CustomAttribute6 = fields["CustomAttribute6"].StringValue;
                }

                if (fields["CustomAttribute7"].State == FieldValidStates.Valid)
                {
                    contract.CustomAttribute7 = fields["CustomAttribute7"].StringValue;
                }

                if (fields["CustomAttribute8"].State == FieldValidStates.Valid)
                {
                    contract.CustomAttribute8 = fields["CustomAttribute8"].StringValue;
                }

                if (fields["CustomAttribute9"].State == FieldValidStates.Valid)
                {
                    contract.CustomAttribute9 = fields["CustomAttribute9"].StringValue;
                }

                if (fields["CustomAttribute10"].State == FieldValidStates.Valid)
                {
                    contract.CustomAttribute10 = fields["CustomAttribute10"].StringValue;
                }

                // All property changes above are held in memory until this single save of the
                // contract's DBItem. A failed save throws, and the method then does not reach its
                // return.
                if (!contract.DBItem.Update(t))
                {
                    throw new Exception("ошибка сохранения договора");
                }
            }, transaction);

            // The returned contract is the same instance that was modified and saved within the
            // transaction.
            return contract;
        }


        /// <summary>Обновление кпи-менеджера в договоре</summary>
        /// <param name="kpiField">Поле</param>
        /// <param name="userId">Код пользователя</param>
        /// <param name="contract">Договор</param>
        /// <param name="transaction">Транзакция</param>
        public static void UpdateKpiManager(string kpiField, long userId, DRADELIN.Base.Dogovors.BaseDogovor contract, IDbTransaction transaction)
        {
            Tortalor.Aquilon2.Core.User user = null;
            string fio = "";

            // Field names other than the three KPI names leave the type at ContractUserTypes.None,
            // and the call still goes through with that value.
            ContractUserTypes contractUserTypes = ContractUserTypes.None;

            switch (kpiField)
            {
                case "KpiManager1":
                    contractUserTypes = ContractUserTypes.KPI_1;
                    break;

                case "KpiManager2":
                    contractUserTypes = ContractUserTypes.KPI_2;
                    break;

                case "KpiManager3":
                    contractUserTypes = ContractUserTypes.KPI_3;
                    break;
            }

            //если userId=-1 тогда из договора удалится связка с текущим КПИ-менеджером
            if (userId > 0)
            {
                // A positive id must resolve to a user; an unknown id throws with the id in the
                // message.
                user = UserItemsFactory.Instance.GetUser(userId);
                if (user == null) throw new Exception(string.Format("Kpi менеджер с таким кодом ({0}) не найден", userId));

                // The display name is built as last name, a space, then first name, e.g. "Ivanov
                // Ivan". When userId is -1 the name stays empty.
                fio = user.LastName + " " + user.FistName;
            }

            // The id, the display name and the resolved KPI slot are handed to the contract
            // together; the false flag is passed through as is.
            contract.UpdateContractUser(contractUserTypes, userId, fio, false, transaction);
        }



        /// <summary>Получить поля</summary>
        /// <param name="functionName">Наименование функции</param>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            // A fresh list is built on each call regardless of functionName. ObjectId must be a
            // non-zero long, and ComplexValidation uses it as the contract id. The three KPI
            // fields skip the built-in value checks and rely on ValidateKpiManager instead.
            return new List<FieldValidResult>
            {
                new FieldValidResult {FieldCode = "ObjectId", FieldTitle = "objectId", FieldType = FieldType.Long, ValidationValueType = ValidationValueType.NotZeroLong},
                new FieldValidResult {FieldCode = "infoKPIManager", FieldTitle = "KPI менеджер 1", FieldType = FieldType.Long, IsRequired = false, ValidationValueType = ValidationValueType.None, Validator = ValidateKpiManager},
                new FieldValidResult {FieldCode = "infoKPIManager2", FieldTitle = "KPI менеджер 2", FieldType = FieldType.Long, IsRequired = false, ValidationValueType = ValidationValueType.None, Validator = ValidateKpiManager},
                new FieldValidResult {FieldCode = "infoKPIManager3", FieldTitle = "KPI менеджер 3", FieldType = FieldType.Long, IsRequired = false, ValidationValueType = ValidationValueType.None, Validator = ValidateKpiManager},
                new FieldValidResult {FieldCode = "infoCBRFUniqueId", FieldTitle = "Код ЦБ РФ", FieldType = FieldType.String, IsRequired = false},
                new FieldValidResult {FieldCode = "infoRFMUniqueId", FieldTitle = "Код РФМ", FieldType = FieldType.String, IsRequired = false},
                new FieldValidResult {FieldCode = "infoContractCode1", FieldTitle = "Код договора 1", FieldType = FieldType.String, IsRequired = false},
                new FieldValidResult {FieldCode = "infoContractCode2", FieldTitle = "Код договора 2", FieldType = FieldType.String, IsRequired = false},
                new FieldValidResult {FieldCode = "infoQRCodePaymentLink", FieldTitle = "QR-код оплаты", FieldType = FieldType.String, IsRequired = false},
                new FieldValidResult {FieldCode = "infoInnerCode", FieldTitle = "Внутренний код", FieldType = FieldType.Long, IsRequired = false, ValidationValueType = ValidationValueType.Double},
                new FieldValidResult {FieldCode = "CustomAttribute1", FieldTitle = "Атрибут 1", FieldType = FieldType.String, IsRequired = false},
                new FieldValidResult {FieldCode = "CustomAttribute2", FieldTitle = "Атрибут 2", FieldType = FieldType.String, IsRequired = false},
                new FieldValidResult {FieldCode = "CustomAttribute3", FieldTitle = "Атрибут 3", FieldType = FieldType.String, IsRequired = false},
                new FieldValidResult {FieldCode = "CustomAttribute4", FieldTitle = "Атрибут 4", FieldType = FieldType.String, IsRequired = false},
                new FieldValidResult {FieldCode = "CustomAttribute5", FieldTitle = "Атрибут 5", FieldType = FieldType.String, IsRequired = false},
                new FieldValidResult {FieldCode = "CustomAttribute6", FieldTitle = "Атрибут 6", FieldType = FieldType.String, IsRequired = false},
                new FieldValidResult {FieldCode = "CustomAttribute7", FieldTitle = "Атрибут 7", FieldType = FieldType.String, IsRequired = false},
                new FieldValidResult {FieldCode = "CustomAttribute8", FieldTitle = "Атрибут 8", FieldType = FieldType.String, IsRequired = false},
                new FieldValidResult {FieldCode = "CustomAttribute9", FieldTitle = "Атрибут 9", FieldType = FieldType.String, IsRequired = false},
                new FieldValidResult {FieldCode = "CustomAttribute10", FieldTitle = "Атрибут 10", FieldType = FieldType.String, IsRequired = false},
            };
        }

        /// <summary>
        /// Валидация кпи-менеджера
        /// </summary>
        /// <param name="val">Значение</param>
        /// <returns>результат валидации значения</returns>
        private Tuple<bool, string> ValidateKpiManager(object val)
        {
            var valid = true;
            var comment = "";

            // The raw value is converted to a long through its string form with
            // CommonTools.GetLong before the range check.
            var userId = CommonTools.GetLong(val.ToString());

            // Accepts exactly -1 (remove the manager) or any positive id. For example, 0 and -5
            // fail and 15 passes.
            if (userId < -1 || userId == 0)
            {
                valid = false;
                comment = $"код Kpi менеджера должен быть -1 или больше 0, текущее значение {userId}";
            }

            // The tuple pairs the validity flag with an error text that stays empty when the value
            // is valid.
            return Tuple.Create(valid, comment);
        }

        /// <summary>Сложная валидация</summary>
        /// <param name="functionName">Наименование функции</param>
        /// <param name="fields">Поля</param>
        public override void ComplexValidation(string functionName, Dictionary<string, FieldValidResult> fields)
        {
            //проверка на уникальность внутреннего кода
            var fldInnerCode = fields["infoInnerCode"];
            // The uniqueness check runs only when the internal code has already passed its
            // field-level validation.
            if (fldInnerCode.State == FieldValidStates.Valid)
            {
                // The current contract's id is passed along with the code as text, and the
                // transaction argument is null.
                if (!InnerCodeFactory.CheckUniqueInternalCode(fields["ObjectId"].LongValue.Value, fldInnerCode.LongValue.ToString(), null))
                {
                    // A duplicate code turns the field into an error with a description.
                    fldInnerCode.State = FieldValidStates.Error;
                    fldInnerCode.ErrorDesription = "Внутренний код не является уникальным";
                }
            }
        }
    }
}
