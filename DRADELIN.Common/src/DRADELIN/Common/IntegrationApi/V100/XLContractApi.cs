/*
 * Carries out contract operations that arrive through the integration API and validates their
 * field values. Each public operation first rejects a missing user and a non-positive contract id.
 * It then either checks the user's drop-access level or runs the raw field values through
 * Validate, and passes the extracted values to a processor. When OptimizeListQuery is "1", the
 * contract the processor returns is pushed into the global contracts cache. Validate picks a
 * validator by the OperationCode string, so every validated operation sets that code just before
 * calling it. The same codes are published by GetValidationProcessors, and the operations with no
 * field validation are published by GetVoidValidationProcessors.
 */
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using static RennoLio.Dogovor;
using System;
using System.Collections.Generic;
using System.IO;
using DRADELIN.Base;
using DRADELIN.Base.AddServices;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Common.Contracts.Processor;
using DRADELIN.Finmonitoring;
using DRADELIN.Validator.Validation;
using Config = DRADELIN.Base.Config;

namespace DRADELIN.Common.IntegrationApi.V100
{
    /// <summary>
    /// Holds no fields, so every call works only on its own parameters and on shared singletons
    /// such as UserProfileFactory, UserLogManager and StrategyHelper.
    /// </summary>
    public class XLContractApi
    {
        #region MoveToRealisation
        /// <summary>
        /// Takes a typed input object rather than field values, so it never goes through Validate;
        /// it appears in GetVoidValidationProcessors instead.
        /// </summary>
        public VoidRequestParams MoveToRealisation(XLContract.MoveToRealisationInputDto parameters)
        {
            // The user check comes before the id check, so an anonymous call gets
            // UnauthorizedAccessException even when its id is also invalid.
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            // Zero and negative ids are rejected with ErrorCodes.ValidationError before any
            // processor runs; an id of 1 passes, an id of 0 does not.
            if (parameters.ContractId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
            }

            // The global:: path is needed because this class has its own method called
            // MoveToRealisation, which would hide the processor type of the same name despite the
            // using directive. The same holds for the other processors that share a name with a
            // method here.
            var contract = global::DRADELIN.Common.Contracts.Processor.MoveToRealisation.Execute
            (
                parameters.CurrentUser.ID,
                parameters.CurrentUser.FIO,
                parameters.ContractId,
                parameters.RealisationDate,
                parameters.NewContractState
            );

            // Only the exact string "1" turns on the cache sync; any other value, null included,
            // skips it, and the operation still succeeds.
            if (global::DRADELIN.Base.Security.Config.OptimizeListQuery == "1")
            {
                StrategyHelper.Instance.SyncItemToGlobalContractsCache.Invoke(contract);
            }

            // The result carries no data; success is signalled only by the absence of an
            // exception.
            return new VoidRequestParams();
        }
        #endregion

        /// <summary>
        /// Archiving, removing a contract and cleaning its sale parameters need the full drop level
        /// on contracts.
        /// </summary>
        private static void CheckContractDropAccess(User user)
        {
            // Builds the caller's profile and reads the drop access level that its module manager
            // reports for contract objects.
            var profile = UserProfileFactory.Instance.GetUserProfile(user, true);
            var level = profile.UserModuleManager.GetDataDropAccessLevel(BaseObjectTypes.Contract);
            // The enum is compared as a number, so any level whose value is below 30000 is
            // refused: 29999 is refused, while 30000 and above pass.
            if ((int)level < 30000)
            {
                throw new Exception("У вас недостаточно прав для совершения операции");
            }
        }

        #region MoveToArchive
        /// <summary>
        /// Archives a contract. Drop access is checked first, the move runs in a transaction, and
        /// only after that come the log entry and the cache sync.
        /// </summary>
        public VoidRequestParams MoveToArchive(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
            }

            // Checked before the transaction opens, so a refused user causes no database work at
            // all.
            CheckContractDropAccess(parameters.CurrentUser);

            // Declared outside the lambda so the processor result can still be read after
            // InTransaction returns, by the log entry and the cache sync below.
            BaseDogovor contract = null;
            TransactionHelper.InTransaction(t =>
            {
                // Passes the transaction t into the processor so its work runs inside the
                // transaction opened here.
                contract = global::DRADELIN.Common.Contracts.Processor.MoveToArchive.Execute
                (
                    parameters.CurrentUser.ID,
                    parameters.CurrentUser.FIO,
                    parameters.ObjectId,
                    true,
                    false, t
                );
            });

            // Records the archive in the user log with the Delete action type, the contract
            // number, and a detail text holding the creation date in Config.DefaultDateFormat and
            // the client name, each on its own line.
            UserLogManager.Instance.AddLogAction(UserEventTypes.UserAction,
                                                 UserActionType.Delete,
                                                 "Перемещение договора в архив " + contract.StringNumber,
                                                 null,
                                                 "", parameters.CurrentUser.ID, parameters.CurrentUser.FIO,
                                                 "дата: " + contract.CreationDate.ToString(Config.DefaultDateFormat) + Environment.NewLine +
                                                 "клиент: " + contract.ClientFIO + Environment.NewLine, "", ""
                                                );

            // Runs after the log entry, so the cache sees the contract as the processor returned
            // it.
            if (global::DRADELIN.Base.Security.Config.OptimizeListQuery == "1")
            {
                StrategyHelper.Instance.SyncItemToGlobalContractsCache.Invoke(contract);
            }

            return new VoidRequestParams();
        }
        #endregion

        #region RemoveContract
        /// <summary>
        /// Deletes a contract and follows the same order as MoveToArchive: access check,
        /// transactional processor call, log entry, then cache sync.
        /// </summary>
        public VoidRequestParams RemoveContract(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");

            }

            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
            }

            CheckContractDropAccess(parameters.CurrentUser);

            BaseDogovor contract = null;
            TransactionHelper.InTransaction(t =>
            {
                // The processor receives the user, the contract id and the open transaction t; the
                // contract it returns is what gets logged.
                contract = global::DRADELIN.Common.Contracts.Processor.RemoveContract.Execute
                (
                    parameters.CurrentUser.ID,
                    parameters.CurrentUser.FIO,
                    parameters.ObjectId, t
                );
            });

            // The log text differs from the archive case only in its message; the action type,
            // date format and client line are the same.
            UserLogManager.Instance.AddLogAction(UserEventTypes.UserAction,
                                                 UserActionType.Delete,
                                                 "Удаление договора "+contract.StringNumber,

                                                 null, "",
                                                 parameters.CurrentUser.ID, parameters.CurrentUser.FIO,
                                                 "дата: " + contract.CreationDate.ToString(Config.DefaultDateFormat) + Environment.NewLine +
                                                 "клиент: " + contract.ClientFIO + Environment.NewLine, "", ""
                                                );

            if (global::DRADELIN.Base.Security.Config.OptimizeListQuery == "1")
            {
                StrategyHelper.Instance.SyncItemToGlobalContractsCache.Invoke(contract);
            }

            return new VoidRequestParams();
        }
        #endregion

        #region ChangeClientInContract
        /// <summary>
        /// Reassigns a contract to another client, where the new client id is taken from the
        /// validated field values rather than from the request directly.
        /// </summary>
        public VoidRequestParams ChangeClientInContract(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");

            }

            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
            }

            // Overwrites whatever OperationCode the caller sent, because Validate dispatches on
            // this string and this operation must reach the ChangeClientInContract validator.
            parameters.OperationCode = "XLContractApi.ChangeClientInContract";
            var validateResponse = Validate(parameters);
            // A failed validation surfaces only as a generic message; the per-field results in the
            // summary are not passed back here.
            if (!validateResponse.TotalOk) { throw new Exception("Объект не прошёл валидацию"); }


            // Expects the validator to have put a ClientId result holding a long; if that value is
            // null, reading .Value throws InvalidOperationException before the processor runs. The
            // final argument is passed as null rather than as a transaction.
            BaseDogovor contract = global::DRADELIN.Common.Contracts.Processor.ChangeClientInContract.Execute
            (
                parameters.CurrentUser.ID, parameters.CurrentUser.FIO,
                parameters.ObjectId,
                validateResponse.Results["ClientId"].LongValue.Value, null
            );

            if (global::DRADELIN.Base.Security.Config.OptimizeListQuery == "1")
            {
                StrategyHelper.Instance.SyncItemToGlobalContractsCache.Invoke(contract);
            }

            return new VoidRequestParams();
        }
        #endregion

        #region SetPresaleSumm
        /// <summary>
        /// Stores a presale sum, a minimum price and a comment for the contract, all read from the
        /// validated field values.
        /// </summary>
        public VoidRequestParams SetPresaleSumm(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");

            }

            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
            }

            parameters.OperationCode = "XLContractApi.SetPresaleSumm";
            var validateResponse = Validate(parameters);
            if (!validateResponse.TotalOk) { throw new Exception("Объект не прошёл валидацию"); }


            // The two numbers must be present, because .Value throws on null; the comment is
            // passed as it comes and may be null.
            BaseDogovor contract = global::DRADELIN.Common.Contracts.Processor.PresaleSumm.Execute
            (
                parameters.ObjectId,
                parameters.CurrentUser,
                validateResponse.Results["txtPresaleSumm"].LongValue.Value,
                validateResponse.Results["txtMinPrice"].LongValue.Value,
                validateResponse.Results["txtPreSaleComment"].StringValue
            );

            if (global::DRADELIN.Base.Security.Config.OptimizeListQuery == "1")
            {
                StrategyHelper.Instance.SyncItemToGlobalContractsCache.Invoke(contract);
            }

            return new VoidRequestParams();
        }
        #endregion

        #region Processor

        #region CleanSaledParams
        /// <summary>
        /// Clears a contract's sale parameters. Like archiving and removal it needs drop access and
        /// skips field validation, but it runs without an explicit transaction.
        /// </summary>
        public VoidRequestParams CleanSaledParams(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");

            }

            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
            }
            
            CheckContractDropAccess(parameters.CurrentUser);

            // The processor needs only the contract id; the user is not passed on.
            BaseDogovor contract = SaledParams.Clean
            (
                parameters.ObjectId
            );

            if (global::DRADELIN.Base.Security.Config.OptimizeListQuery == "1")
            {
                StrategyHelper.Instance.SyncItemToGlobalContractsCache.Invoke(contract);
            }

            return new VoidRequestParams();
        }
        #endregion

        #region SetSaledParams
        /// <summary>
        /// Records a contract's sale parameters by turning the validated field values into a
        /// SaledParamsContainer for the processor.
        /// </summary>
        public VoidRequestParams SetSaledParams(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");

            }

            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
            }

            // Sets the code that sends Validate to the SaledParams validator.
            parameters.OperationCode = "XLContractApi.SetSaledParams";
            var validateResponse = Validate(parameters);
            if (!validateResponse.TotalOk) { throw new Exception("Объект не прошёл валидацию"); }

            // Only txtSaleCost is required, because its .Value throws when the value is empty.
            // Every other field falls back to a default: 0 for amounts and the document type, -1
            // for the ids of the manager, client and company, an empty string for texts, false for
            // the credit flag, and DateTime2.MinSystemDate for the sale date. For example, an
            // empty ddlManagers gives a DKPManagerId of -1.
            var paramsDto = new SaledParamsContainer
            {
                SaleSumm = validateResponse.Results["txtSaleCost"].DoubleValue.Value,
                DogovorSaleSumm = validateResponse.Results["txtDogovorSaleCost"].LongValue ?? 0,
                TorgiFirstCost = validateResponse.Results["txtTorgiFirstCost"].LongValue ?? 0,
                RealisationDocumentType = validateResponse.Results["chbPerevikup"].LongValue ?? 0,
                DKPManagerId = validateResponse.Results["ddlManagers"].LongValue ?? -1,
                ClientId = validateResponse.Results["ctrlSetClientInfo_Client_ID"].LongValue ?? -1,

                TorgiUser2 = validateResponse.Results["txtTorgiUser2"].StringValue ?? "",
                TorgiUser3 = validateResponse.Results["txtTorgiUser3"].StringValue ?? "",
                SaledDate = validateResponse.Results["dateSaledDate"].DateTimeValue ?? DateTime2.MinSystemDate,
                SaleComment = validateResponse.Results["txtSaledComment"].StringValue ?? "",
                SaleDogNumber = validateResponse.Results["txtSaledNumber"].StringValue ?? "",
                IsCredit = validateResponse.Results["chbCredit"].BoolValue ?? false,
                CreditBankName = validateResponse.Results["txtCreditBankName"].StringValue ?? "",
                FirstPaySumm = validateResponse.Results["txtCreditFirstPay"].DoubleValue ?? 0,
                RealisationCompanyId = validateResponse.Results["ddlCompany"].LongValue ?? -1,
                RealisationClientFio = validateResponse.Results["ctrlSetClientInfo_Client_DisplayName"].StringValue ?? "",
                RealisationAvanses = validateResponse.Results["txtRealisationAvanses"].DecimalValue ?? 0,
                SaleAdditionalServices = validateResponse.Results["addServices"].Value
                                                         .Deserialize<List<ServicePriceItem>>(Config.JsonDateFormatSettings)
            };

            // The container, the contract id and the full user object go to the processor
            // together; it returns the contract to be cached.
            BaseDogovor contract = SaledParams.Execute
            (
                parameters.ObjectId,
                parameters.CurrentUser,
                paramsDto
            );

            if (global::DRADELIN.Base.Security.Config.OptimizeListQuery == "1")
            {
                StrategyHelper.Instance.SyncItemToGlobalContractsCache.Invoke(contract);
            }

            return new VoidRequestParams();
        }
        #endregion

        #region UpdatePrimaryData
        /// <summary>
        /// Rewrites a contract's primary data: number, branch, packs, company id and XML data,
        /// territory, signer and client legal status.
        /// </summary>
        public VoidRequestParams UpdatePrimaryData(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");

            }

            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
            }

            // Sets the code that sends Validate to the UpdatePrimaryData validator.
            parameters.OperationCode = "XLContractApi.UpdatePrimaryData";
            var validateResponse = Validate(parameters);
            if (!validateResponse.TotalOk) { throw new Exception("Объект не прошёл валидацию"); }

            // The branch, company id and legal status must be present, because .Value throws on
            // null. The signer is deserialized only when its string is non-null; otherwise null is
            // passed. The numeric legal status is cast directly to ClientLegalStatusTypes.
            BaseDogovor contract = global::DRADELIN.Common.Contracts.Processor.UpdatePrimaryData.Execute
                (
                    parameters.CurrentUser, parameters.ObjectId,
                    validateResponse.Results["txtNumber"].StringValue,
                    validateResponse.Results["ddlFilial"].LongValue.Value,
                    validateResponse.Results["ddlPacks"].StringValue,
                    validateResponse.Results["ddlCompany_Id"].LongValue.Value,
                    validateResponse.Results["ddlCompany_XmlData"].StringValue,
                    validateResponse.Results["ddlUsingTerritory"].StringValue,
                    validateResponse.Results["ddlSignPerson"].StringValue?.Deserialize<ContractSignInfo>(),
                    (ClientLegalStatusTypes)validateResponse.Results["clientLegalStatus"].LongValue.Value
                );

            if (global::DRADELIN.Base.Security.Config.OptimizeListQuery == "1")
            {
                StrategyHelper.Instance.SyncItemToGlobalContractsCache.Invoke(contract);
            }

            return new VoidRequestParams();
        }
        #endregion

        #region UpdateAdditionalData
        /// <summary>
        /// Passes the whole map of validated results to the processor instead of picking fields
        /// here, so the field names it needs are known only to the processor.
        /// </summary>
        public VoidRequestParams UpdateAdditionalData(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");

            }

            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
            }

            parameters.OperationCode = "XLContractApi.UpdateAdditionalData";
            var validateResponse = Validate(parameters);
            if (!validateResponse.TotalOk) { throw new Exception("Объект не прошёл валидацию"); }

            // The processor returns a DogovorInfo rather than a BaseDogovor, and this value goes
            // to the same cache sync.
            DogovorInfo contract = global::DRADELIN.Common.Contracts.Processor.UpdateAdditionalData.Execute
            (
                parameters.ObjectId,
                validateResponse.Results
            );

            if (global::DRADELIN.Base.Security.Config.OptimizeListQuery == "1")
            {
                StrategyHelper.Instance.SyncItemToGlobalContractsCache.Invoke(contract);
            }

            return new VoidRequestParams();
        }
        #endregion

        #region AddCommentToContract

        /// <summary>
        /// Adds a comment to a contract. Its operation code, "XLContractApi.Comment.Add", differs
        /// from the method name, and unlike the contract updates it never syncs the cache.
        /// </summary>
        public VoidRequestParams AddCommentToContract(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
            }

            // This code sends Validate into the shared comment branch, which also adds the
            // contract id to the field values before validating.
            parameters.OperationCode = "XLContractApi.Comment.Add";
            var validateResponse = Validate(parameters);
            if (!validateResponse.TotalOk)
            {
                throw new Exception("Объект не прошёл валидацию");
            }

            // Only Add passes the author's id and name; Update and Remove below pass just the
            // contract id and the results.
            global::DRADELIN.Common.Contracts.Processor.Comments.Add
            (
                parameters.ObjectId,
                parameters.CurrentUser.ID,
                parameters.CurrentUser.FIO,
                validateResponse.Results
            );

            return new VoidRequestParams();
        }

        #endregion

        #region UpdateCommentToContract

        /// <summary>
        /// Edits an existing comment. Which comment is edited comes from the validated results,
        /// since only the contract id is passed beside them.
        /// </summary>
        public VoidRequestParams UpdateCommentToContract(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
            }

            // Shares the comment validator with Add and Remove; the code itself tells the
            // validator which of the three rules to apply.
            parameters.OperationCode = "XLContractApi.Comment.Update";
            var validateResponse = Validate(parameters);
            if (!validateResponse.TotalOk)
            {
                throw new Exception("Объект не прошёл валидацию");
            }

            // Returns nothing, so no contract is synced to the cache after a comment edit.
            global::DRADELIN.Common.Contracts.Processor.Comments.Update
            (
                parameters.ObjectId,
                validateResponse.Results
            );

            return new VoidRequestParams();
        }

        #endregion

        #region RemoveCommentToContract

        /// <summary>
        /// Removes a comment through the same validate-then-process sequence as Update, and
        /// likewise leaves the cache untouched.
        /// </summary>
        public VoidRequestParams RemoveCommentToContract(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
            }

            parameters.OperationCode = "XLContractApi.Comment.Remove";
            var validateResponse = Validate(parameters);
            if (!validateResponse.TotalOk)
            {
                throw new Exception("Объект не прошёл валидацию");
            }

            // The comment to delete is identified inside the validated results, which also carry
            // the ObjectId that Validate added.
            global::DRADELIN.Common.Contracts.Processor.Comments.Remove
            (
                parameters.ObjectId,
                validateResponse.Results
            );

            return new VoidRequestParams();
        }

        #endregion

        #region UpdatePartnerParams
        /// <summary>
        /// Updates a contract's partner parameters by passing the whole map of validated results to
        /// the processor, in the same way as UpdateAdditionalData.
        /// </summary>
        public VoidRequestParams UpdatePartnerParams(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
            }

            parameters.OperationCode = "XLContractApi.UpdatePartnerParams";
            var validateResponse = Validate(parameters);
            if (!validateResponse.TotalOk) { throw new Exception("Объект не прошёл валидацию"); }

            // Returns a DogovorInfo, which goes to the cache sync like the other update results.
            DogovorInfo contract = global::DRADELIN.Common.Contracts.Processor.UpdatePartnerParams.Execute
            (
                parameters.ObjectId,
                validateResponse.Results
            );

            if (global::DRADELIN.Base.Security.Config.OptimizeListQuery == "1")
            {
                StrategyHelper.Instance.SyncItemToGlobalContractsCache.Invoke(contract);
            }

            return new VoidRequestParams();
        }
        #endregion
        #endregion

        #region ValidationProcessor

        #region Validate
        /// <summary>
        /// Public so it can also be called directly, to check field values without running an
        /// operation; the caller must then set OperationCode itself.
        /// </summary>
        public ValidationSummary Validate(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            // Rejects a missing field map before dispatch, so no validator ever receives a null
            // Vals.
            if (parameters.Vals == null)
            {
                throw new ArgumentNullException("Vals", "Входные значения полей не заданы");
            }

            // Each case creates a new validator instance, so validators keep no state from one
            // call to the next. The codes here must match those in GetValidationProcessors.
            switch (parameters.OperationCode)
            {
                case "XLContractApi.SetPresaleSumm":
                    return new PresaleSumm().Validate(parameters.OperationCode, parameters.Vals);
                case "XLContractApi.SetSaledParams":
                    return new SaledParams().Validate(parameters.OperationCode, parameters.Vals);
                case "XLContractApi.ChangeClientInContract":
                    return new ChangeClientInContract().Validate(parameters.OperationCode, parameters.Vals);
                case "XLContractApi.UpdatePrimaryData":
                    return new UpdatePrimaryData().Validate(parameters.OperationCode, parameters.Vals);
                case "XLContractApi.UpdateAdditionalData":
                    return new UpdateAdditionalData().Validate(parameters.OperationCode, parameters.Vals);
                case "XLContractApi.Comment.Add":
                case "XLContractApi.Comment.Update":
                case "XLContractApi.Comment.Remove":
                    // The comment validators also get the contract id, as a string under the key
                    // "ObjectId". It is written into the caller's own Vals, so the map the
                    // operation method holds changes too.
                    parameters.Vals.Add("ObjectId", parameters.ObjectId.ToString());
                    return new Comments().Validate(parameters.OperationCode, parameters.Vals);
                case "XLContractApi.UpdatePartnerParams":
                    return new UpdatePartnerParams().Validate(parameters.OperationCode, parameters.Vals);
                // Any code not listed here fails; for example, "XLContractApi.MoveToArchive"
                // throws NotImplementedException, because that operation does no field validation.
                default:
                    throw new NotImplementedException("Не найдена реализация для проверки: " + parameters.OperationCode);
            }
        }
        #endregion
        #endregion

        #region GetValidationProcessors
        /// <summary>
        /// Each tuple holds the operation code, a display name built from the class name, and the
        /// validator type. For the comment codes the two strings are identical, for example
        /// "XLContractApi.Comment.Add" twice, and all three comment codes map to Comments. The list
        /// must stay in step with the switch in Validate.
        /// </summary>
        public static List<Tuple<string, string, Type>> GetValidationProcessors()
        {
            return new List<Tuple<string, string, Type>>
                   {
                       Tuple.Create("XLContractApi.SetPresaleSumm", nameof(XLContractApi) + "." + "SetPresaleSumm", typeof(PresaleSumm)),
                       Tuple.Create("XLContractApi.SetSaledParams", nameof(XLContractApi) + "." + "SetSaledParams", typeof(SaledParams)),
                       Tuple.Create("XLContractApi.ChangeClientInContract", nameof(XLContractApi) + "." + "ChangeClientInContract", typeof(ChangeClientInContract)),
                       Tuple.Create("XLContractApi.UpdatePrimaryData", nameof(XLContractApi) + "." + "UpdatePrimaryData", typeof(UpdatePrimaryData)),
                       Tuple.Create("XLContractApi.UpdateAdditionalData", nameof(XLContractApi) + "." + "UpdateAdditionalData", typeof(UpdateAdditionalData)),
                       Tuple.Create("XLContractApi.Comment.Add", nameof(XLContractApi) + "." + "Comment.Add", typeof(Comments)),
                       Tuple.Create("XLContractApi.Comment.Update", nameof(XLContractApi) + "." + "Comment.Update", typeof(Comments)),
                       Tuple.Create("XLContractApi.Comment.Remove", nameof(XLContractApi) + "." + "Comment.Remove", typeof(Comments)),
                       Tuple.Create("XLContractApi.UpdatePartnerParams", nameof(XLContractApi) + "." + "UpdatePartnerParams", typeof(UpdatePartnerParams))
                   };
        }
        #endregion

        #region GetVoidValidationProcessors
        /// <summary>
        /// Lists the operations that run without field validation, built with nameof so that
        /// renaming one of those methods updates its entry.
        /// </summary>
        public static List<string> GetVoidValidationProcessors()
        {
            return new List<string>
                   {
                       $"{nameof(XLContractApi)}.{nameof(MoveToRealisation)}",
                       $"{nameof(XLContractApi)}.{nameof(MoveToArchive)}",
                       $"{nameof(XLContractApi)}.{nameof(RemoveContract)}",
                       $"{nameof(XLContractApi)}.{nameof(CleanSaledParams)}"
                   };
        }
        #endregion

    }
}
