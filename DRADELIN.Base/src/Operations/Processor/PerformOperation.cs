/*
 * Applies a user's edit to an existing operation inside one transaction. It reloads the operation,
 * checks that the user may modify it for both the old and the new date, and checks the money
 * source and the inner-move total. It then saves the new money rows, source, filial, company, date
 * and cash-desk flag, and logs a before and after description. The fields dictionary must hold
 * every code that GetFormFields lists, and the four id fields there accept only -1 or a value
 * above 0. The before text comes from prevMoneyObjects ahead of ChangeOperationParams, and the
 * after text from moneyObjects once it returns.
 */
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Money;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Sources;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Validation;
using DRADELIN.Validator.Validation;
using DRADELIN.Users.InterOp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Base.Operations.Processor
{
    public class PerformOperation : ValidationProcessor
    {
        public static void Execute(long itemId, Tortalor.Aquilon2.Core.User currentUser, UserProfileDto profile, List<MoneyHolder> prevMoneyObjects, List<MoneyHolder> moneyObjects, Dictionary<string, FieldValidResult> fields, IDbTransaction transaction = null)
        {
            // The caller's transaction (null by default) is handed to
            // TransactionHelper.InTransaction, and every load, update and log write below uses the
            // tran it supplies, so they all run in one transaction.
            TransactionHelper.InTransaction(tran => {
                var item = new OperationItemsFactory().GetById(itemId, tran);

                // Every check below reads item, so a missing id stops here before anything is
                // changed.
                if (item == null)
                    throw new Exception("Объект операции не загружен. Продолжение операции невозможно.");
                
                var accessDenied = false;
                var errorDescription = "";
                if (item != null)
                {
                    // Access is judged against both the operation's stored accounting date and the
                    // new date from dateOperation; ReadyToModify may fill errorDescription with
                    // its own reason.
                    if (!AccessFactory.ReadyToModify(profile.UserModuleManager, item, currentUser, item.AccountingDate, fields["dateOperation"].DateTimeValue.Value, out errorDescription))
                        accessDenied = true;
                }
                else if (profile.UserModuleManager.GetDataAddingAccessLevel(BaseObjectTypes.Operation) == DRADELIN.Base.UserRoles.RoleModuleSettings.CommonPermitionLevels.None)
                    accessDenied = true;
           
                if (accessDenied == true)
                {
                    // When access is refused without a reason, a generic message is thrown
                    // instead.
                    if (string.IsNullOrEmpty(errorDescription))
                        throw new Exception("У вас недостаточно прав для совершения операции");
                    else
                        throw new Exception(errorDescription);
                }

                //Для операции "внутреннее перемещение" источник отпимален (ему нельзя присвоить какой-то
                //определенный источник, так как запись о его выполнении будет дублироваться). Поэтому, если
                //мы столкнулись именно с таким случаем и \ или операцию не надо проводить через кассу, то
                //источник для операции можно опустить.
                bool sourceAsigneToOperation = true;
                // A source is not required for a money move without a positive source code, for
                // the inner source, or for a non-payment operation. For example, a payment
                // operation with an ordinary positive source code keeps the flag true.
                if (item.OperationType == OperationTypes.MoneyMove && item.SourceCode <= 0)
                    sourceAsigneToOperation = false;
                else if (item.SourceCode == SourcesManager.InnerSourceCode || item.IsPaymentOperation == false)
                    sourceAsigneToOperation = false;

                // In that example, ddlSources equal to -1 means no source was picked, so the edit
                // is refused before anything is saved.
                if (item.OperationType != OperationTypes.MoneyMove && sourceAsigneToOperation == true && fields["ddlSources"].LongValue == -1)
                    throw new Exception("Не выбран источник денежных средств. Продолжение операции невозможно.");

                //Для внутреннего перемещения надо проверить, что сумма всех платежей равна нулю
                if (item.SourceCode == SourcesManager.InnerSourceCode && item.IsPaymentOperation)
                {
                    // Each double DirectionSum is converted to decimal before summing. Rows of
                    // +100 and -100 total 0 and pass, while +100 and -50 total 50 and throw.
                    if (moneyObjects.Select(x => (decimal)x.DirectionSum).Sum() != 0)
                        throw new Exception("Сумма платежей при внутреннем перемещении должна быть равна 0");
                }

                //создадим буфер, который будет содержать все объекты, указывающие денежный движ (будущие записи в сумма_расчетов)
                var operParamsBuffer = "";
                // The previous money rows must be turned into the before text now, because item is
                // replaced by the saved result further down.
                var prevMoneyTuples = new List<Tuple<double, string>>();
                foreach (MoneyHolder eOperSum in prevMoneyObjects)
                    prevMoneyTuples.Add(new Tuple<double, string>(eOperSum.DirectionSum, eOperSum.MoneyDescription));
                operParamsBuffer = item.GetOperationParams(Environment.NewLine, prevMoneyTuples);

                //проверим, указан ли в операции источник денежных средств, если указан, то параметры этого ресурса будут выведены в лог
                //для возможного дальнейшего округления денежных средств, если источник является кассовым ресурсом
                SourceObject usedSource = null;
                // A money move gets no source object. Otherwise the source is looked up by
                // ddlSources, and when nothing matches, such as for -1, usedSource stays null.
                if (item.OperationType != OperationTypes.MoneyMove)
                    usedSource = SourcesManager.SourcesBuffer.Values.Where(x => x.ItemID == fields["ddlSources"].LongValue).FirstOrDefault();

                //в филиал перемещения записываем только в том случае, если значение в поле ddlFilialFrom больше 0 и не равно текущему филиалу. 
                //В противном случае значение отпимально и не фиксируется.
                long fromFilialId = -1;
                // With currentFilialId 5 and ddlFilialFrom 7, fromFilialId becomes 7. With
                // ddlFilialFrom 5 or -1, it stays -1.
                if (fields["currentFilialId"].LongValue > 0 && fields["ddlFilialFrom"].LongValue > 0 && fields["ddlFilialFrom"].LongValue != fields["currentFilialId"].LongValue)
                    fromFilialId = fields["ddlFilialFrom"].LongValue.Value;

                //компания аналогично проверяется - фиксируется только в случае изменения
                long fromCompanyId = -1;
                // With a stored company 3 and ddlCompanies 3, fromCompanyId stays -1. With
                // ddlCompanies 8, it becomes 8.
                if (item.CompanyId != fields["ddlCompanies"].LongValue)
                    fromCompanyId = fields["ddlCompanies"].LongValue.Value;

                var factory = new OperationItemsFactory();
                // item now refers to the operation returned after the update, and that object is
                // the log target below.
                item = factory.ChangeOperationParams(currentUser.ID, currentUser.FIO, item.Id, moneyObjects, usedSource, 
                    fromFilialId, fromCompanyId, fields["dateOperation"].DateTimeValue.Value, 
                    fields["chbNeedKassaProcessing"].BoolValue.Value, tran);

                // The after text is built from each holder's Sum, while the before text used
                // DirectionSum.
                var currentMoneyTuples = new List<Tuple<double, string>>();
                foreach (MoneyHolder eOperSum in moneyObjects)
                    currentMoneyTuples.Add(new Tuple<double, string>(eOperSum.Sum, eOperSum.MoneyDescription));

                // Both texts are written in the same transaction as the update.
                UserLogManager.Instance.AddLogAction(UserEventTypes.UserAction, UserActionType.Change, "Изменение операции", item, operParamsBuffer, item.GetOperationParams(Environment.NewLine, currentMoneyTuples), "", tran);
            }, transaction);
        }

        //Валидация
        //код филиала и компании может быть -1 и больше 0, остальные значения - нет
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            // functionName is not used. dateOperation and chbNeedKassaProcessing have no
            // validator, and Execute reads their values directly.
            return new List<FieldValidResult>
            {
                new FieldValidResult { FieldCode = "ddlSources", FieldTitle="Источник", FieldType= FieldType.Integer, ValidationValueType = ValidationValueType.AutoValidation,
                    Validator = delegate(object val) { return ValidateSourceFilialCompany(val); } },
                new FieldValidResult { FieldCode = "currentFilialId", FieldTitle="Текущий филиал", FieldType= FieldType.Integer, ValidationValueType = ValidationValueType.AutoValidation,
                    Validator = delegate(object val) { return ValidateSourceFilialCompany(val); } },
                new FieldValidResult { FieldCode = "ddlFilialFrom", FieldTitle="Новый филиал", FieldType= FieldType.Integer, ValidationValueType = ValidationValueType.AutoValidation,
                    Validator = delegate(object val) { return ValidateSourceFilialCompany(val); } },
                new FieldValidResult { FieldCode = "ddlCompanies", FieldTitle="Компания", FieldType= FieldType.Integer, ValidationValueType = ValidationValueType.AutoValidation,
                    Validator = delegate(object val) { return ValidateSourceFilialCompany(val); } },
                new FieldValidResult { FieldCode = "dateOperation", FieldTitle="Дата и время операции", FieldType= FieldType.DateTime },
                new FieldValidResult { FieldCode = "chbNeedKassaProcessing", FieldTitle="Флаг 'провести через кассу'", FieldType= FieldType.Boolean }
            };
        }

        private Tuple<bool, string> ValidateSourceFilialCompany(object val)
        {
            var fResult = true;
            var fErrorDescr = "";
            var longVal = val.ToString().GetLong(false);

            // -1 and 12 pass, while 0 and -5 fail with a message that includes the value.
            if (longVal < -1 || longVal == 0)
            {
                fResult = false;
                fErrorDescr = $"код должен быть -1 или больше 0, текущее значение {longVal}";
            }

            // The pair holds the pass flag and the message, which is empty when the value passes.
            return Tuple.Create(fResult, fErrorDescr);
        }
    }
}
