/*
 * Adds, edits and removes comments on a contract loaded through `XLContractItemsFactory`, and
 * declares and cross-checks the form fields each of those three operations takes. `GetFormFields`
 * is keyed by function name, and the static methods read values from a dictionary by the same
 * field codes. So `txtComment`, `chbWarning`, `ddlOperationType` and `commentNumber` must match on
 * both sides. `ComplexValidation` ties the warning flag to the allowed operation types. For edits
 * and removals it also checks that the comment number exists on the contract. Each change is
 * persisted by saving the contract's comment collection with `UpdateComments`, and no transaction
 * is passed to the factory.
 */
namespace DRADELIN.Common.Contracts.Processor
{
    using System;
    using System.Collections.Generic;

    using DRADELIN.Base.Validation;
    using DRADELIN.Validator.Validation;

    /// <summary>
    /// Процессор для работы с комментариями
    /// </summary>
    public class Comments : ValidationProcessor
    {
        /// <summary>
        /// Добавить комментарий к договору
        /// </summary>
        public static void Add(long contractId, long userId, string userFio, Dictionary<string, FieldValidResult> fields)
        {
            // Each new comment gets a fresh GUID string as its number, which `Update` and `Remove`
            // later compare against `commentNumber`. The `.Value` reads need `chbWarning` and
            // `ddlOperationType` to hold values, since `.Value` on an empty nullable throws.
            var comment = new RennoLio.Comments.Comment(userFio, DateTime.Now, fields["txtComment"].StringValue, Guid.NewGuid().ToString(), fields["chbWarning"].BoolValue.Value,
                                                       fields["ddlOperationType"].IntValue.Value);
            comment.AutorId = userId;
            // The contract is loaded with a null transaction argument, here and in every other
            // method of this class.
            var contract = (new XLContractItemsFactory()).GetById(contractId, null);
            contract.DogComments.CurrentComments.Add(comment);

            // The new comment exists only in the in-memory list until `UpdateComments` succeeds. A
            // false result becomes an exception.
            if (contract.UpdateComments() == false) {
                throw new Exception("Не удалось добавить комментарий");
            }
        }

        /// <summary>
        /// Обновить комментарий в легаси-контракте
        /// </summary>
        public static void Update(long contractId, Dictionary<string, FieldValidResult> fields)
        {
            var contract = (new XLContractItemsFactory()).GetById(contractId, null);
            // Comments are matched by exact string equality on `Number`. The first match is edited
            // and the loop stops. If nothing matches, no comment changes, but `UpdateComments`
            // still runs. `ComplexValidation` is where a missing number is reported.
            for (int i = 0; i < contract.DogComments.CurrentComments.Count; i++) {
                if (contract.DogComments.CurrentComments[i].Number == fields["commentNumber"].StringValue) {
                    contract.DogComments.CurrentComments[i].Text = fields["txtComment"].StringValue;
                    contract.DogComments.CurrentComments[i].IsRequired = fields["chbWarning"].BoolValue.Value;
                    contract.DogComments.CurrentComments[i].RequiredAction = fields["ddlOperationType"].IntValue.Value;
                    break;
                }
            }

            if (contract.UpdateComments() == false) {
                throw new Exception("Не удалось обновить комментарий");
            }
        }

        /// <summary>
        /// Удалить комментарий из легаси-договора
        /// </summary>
        public static void Remove(long contractId, Dictionary<string, FieldValidResult> fields)
        {
            // Finds the first comment whose `Number` equals `commentNumber` and removes that
            // object from the list by reference.
            var contract = (new XLContractItemsFactory()).GetById(contractId, null);
            RennoLio.Comments.Comment removedComment = null;
            for (int i = 0; i < contract.DogComments.CurrentComments.Count; i++) {
                if (contract.DogComments.CurrentComments[i].Number == fields["commentNumber"].StringValue) {
                    removedComment = contract.DogComments.CurrentComments[i];
                    break;
                }
            }
            contract.DogComments.CurrentComments.Remove(removedComment);

            if (contract.UpdateComments() == false) {
                throw new Exception("Не удалось удалить комментарий");
            }
        }

        /// <summary>
        /// Получить список полей по функциям
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            // Each case returns the fields for one API function. Any other name falls through to
            // an empty list, so no fields are declared for it.
            switch (functionName) {
                // контракт
                case "XLContractApi.Comment.Add":
                    // Add needs no `ObjectId` or `commentNumber`: the contract id arrives as a
                    // method parameter and the number is generated in `Add`.
                    return new List<FieldValidResult>() {
                        new FieldValidResult() {
                                                   FieldCode = "txtComment",
                                                   FieldTitle = "Текст комментария",
                                                   FieldType = FieldType.String,
                                                   ValidationValueType = ValidationValueType.NotEmpty
                                               },
                        new FieldValidResult() {
                                                   FieldCode = "chbWarning",
                                                   FieldTitle = "Флаг 'обязательный к прочтению'",
                                                   FieldType = FieldType.Bool,                                                   
                                               },
                        new FieldValidResult() {
                                                   FieldCode = "ddlOperationType",
                                                   FieldTitle = "Тип операции",
                                                   FieldType = FieldType.Int
                                               }
                    };
                // Update carries `ObjectId` because `ComplexValidation` reads it to load the
                // contract and look up `commentNumber`.
                case "XLContractApi.Comment.Update":
                    return new List<FieldValidResult>() {
                        new FieldValidResult() {
                                                   FieldCode = "ObjectId",
                                                   FieldTitle = "objectId",
                                                   FieldType = FieldType.Int,
                                                   ValidationValueType = ValidationValueType.NotEmptyPositive
                                               },
                        new FieldValidResult() {
                                                   FieldCode = "commentNumber",
                                                   FieldTitle = "номер комментария",
                                                   FieldType = FieldType.String,
                                                   ValidationValueType = ValidationValueType.NotEmpty
                                               },
                        new FieldValidResult() {
                                                   FieldCode = "txtComment",
                                                   FieldTitle = "Текст комментария",
                                                   FieldType = FieldType.String,
                                                   ValidationValueType = ValidationValueType.NotEmpty
                                               },
                        new FieldValidResult() {
                                                   FieldCode = "chbWarning",
                                                   FieldTitle = "Флаг 'обязательный к прочтению'",
                                                   FieldType = FieldType.Bool,                                                   
                                               },
                        new FieldValidResult() {
                                                   FieldCode = "ddlOperationType",
                                                   FieldTitle = "Тип операции",
                                                   FieldType = FieldType.Int
                                               }
                    };
                // Remove checks only the contract id and the comment number. No text, flag or type
                // is required.
                case "XLContractApi.Comment.Remove":
                    return new List<FieldValidResult>() {
                        new FieldValidResult() {
                                                   FieldCode = "ObjectId",
                                                   FieldTitle = "objectId",
                                                   FieldType = FieldType.Int,
                                                   ValidationValueType = ValidationValueType.NotEmptyPositive
                                               },
                        new FieldValidResult() {
                                                   FieldCode = "commentNumber",
                                                   FieldTitle = "номер комментария",
                                                   FieldType = FieldType.String,
                                                   ValidationValueType = ValidationValueType.NotEmpty
                                               }
                    };
            }
            return new List<FieldValidResult>();
        }

        /// <summary>
        /// Доп. валидация для операций с комментариями в легаси договоре (связка между флагом и типом операции)
        /// </summary>
        public override void ComplexValidation(string functionName, Dictionary<string, FieldValidResult> fields)
        {
            // With `chbWarning` true, `ddlOperationType` must be 0 to 3. With it false or empty (a
            // nullable compared to true), only -1 is accepted. For example: flag on with 2 passes,
            // flag on with 4 fails, flag off with 0 fails, and flag off with -1 passes.
            if (functionName == "XLContractApi.Comment.Add" || functionName == "XLContractApi.Comment.Update")
            {
                FieldValidResult warningFlag = fields["chbWarning"];
                FieldValidResult commentType = fields["ddlOperationType"];

                if (warningFlag.BoolValue == true )
                {
                    // The range check runs only when the type field already passed its basic
                    // validation, so an earlier error on that field is not replaced.
                    if(commentType.State == FieldValidStates.Valid && (commentType.IntValue < 0 || commentType.IntValue > 3)) {
                        commentType.State = FieldValidStates.Error;
                        commentType.ErrorDesription = "Тип операции доджен быть от 0 до 3";
                    }
                }else {
                     // The same guard applies here, so a type that already failed its own checks
                     // keeps its first message.
                     if(commentType.State == FieldValidStates.Valid && commentType.IntValue != -1) {
                        commentType.State = FieldValidStates.Error;
                        commentType.ErrorDesription = "При выключенном chbWarning возможно передать только -1";
                    }
                }
            }

            if (functionName == "XLContractApi.Comment.Update" || functionName == "XLContractApi.Comment.Remove")
            {
                FieldValidResult commentNumberField = fields["commentNumber"];

                // The contract lookup is skipped when `commentNumber` already failed its basic
                // checks, so no load happens for an empty number.
                if (commentNumberField.State == FieldValidStates.Valid){
                    long contractId = fields["ObjectId"].LongValue.Value;

                    // This loads the contract separately from the later load in `Update` or
                    // `Remove`, and scans its comments for the first exact `Number` match.
                    var bdItem = (new XLContractItemsFactory()).GetById(contractId, null);
                    RennoLio.Comments.Comment searchedComment = null;
                    for (int i = 0; i < bdItem.DogComments.CurrentComments.Count; i++) {
                        if(bdItem.DogComments.CurrentComments[i].Number == fields["commentNumber"].StringValue){
                            searchedComment = bdItem.DogComments.CurrentComments[i];
                            break;
                        }
                    }
                    // An unknown number is reported as a field error on `commentNumber`, not as an
                    // exception.
                    if (searchedComment == null) {
                        commentNumberField.State = FieldValidStates.Error;
                        commentNumberField.ErrorDesription = "Комментарий к текущему договору не найден";
                    }
                }                
            }
        }
    }
}
