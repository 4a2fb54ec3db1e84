/*
 * Saves the manager's and the ROP's estimates and comments on one call-analysis record inside a
 * transaction. Execute loads the record, applies the manager part only when a manager estimate or
 * comment is passed and the ROP part only when a ROP estimate or comment is passed, each behind
 * its own permission check, and then saves once. GetFormFields describes the four matching
 * optional form inputs.
 */
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Validation;
using DRADELIN.Validator.Validation;
using System.Collections.Generic;
using System.Data;
using DRADELIN.Base.CallAnalysis.Estimation;
using DRADELIN.Base.Users;
using DRADELIN.Base.UserRoles;
using System;
using DRADELIN.Base.Modules.Configs.CallAnalysis;
using System.Linq;
using Tortalor.Aquilon2.Core;

namespace DRADELIN.Base.CallAnalysis.Processor
{
    public class UpdateAdditionalData : ValidationProcessor
    {
        /// <summary>
        /// Обновление дополнительных полей анализа (оценка менеджера, оценка рданных рОП)
        /// </summary>
        /// <param name="analyseId">Id анлиза</param>
        /// <param name="currentUser">Юзер, от чьего имени выполнить редактирование</param>
        /// <param name="estimationManager">Оценка менеджера</param>
        /// <param name="managerComment">Комментарий менеджера</param>
        /// <param name="estimationRop">Оценка РОП</param>
        /// <param name="ropComment">Комментарий РОП</param>
        /// <param name="transaction">Текущая транзакция, если есть</param>
        public static void Execute(
            long analyseId,
            User currentUser,
            EstimationManager? estimationManager,
            string managerComment,
            EstimationRop? estimationRop,
            string ropComment,
            IDbTransaction transaction = null
        )
        {
            // The read, checks and write all run through TransactionHelper.InTransaction with the
            // caller's transaction; any exception thrown inside stops the work before Update is
            // reached.
            TransactionHelper.InTransaction(t =>
            {
                var analyse = new CallAnalysisFactory().GetById(analyseId, t);
                if (analyse is null)
                {
                    throw new Exception("переданный анлиз не найден");
                }

                // Если менеджер
                if (estimationManager.HasValue || !(managerComment is null))
                {
                    // Only the manager assigned to the call may set manager fields. A null comment
                    // means leave it unchanged, while an empty string is not null and overwrites
                    // the stored comment.
                    if (currentUser.ID != analyse.CallManagerId)
                    {
                        throw new Exception("недостаточно прав на изменение");
                    }

                    if (estimationManager.HasValue)
                    {
                        // The enum is stored as its integer value.
                        analyse.EstimationManager = (int)estimationManager.Value;
                    }

                    if (!(managerComment is null))
                    {
                        analyse.EstimationManagerComment = managerComment;
                    }

                    // The manager date is stamped whenever this section runs, even if only the
                    // comment changed.
                    analyse.EstimationManagerDate = DateTime.Now;
                }

                // Если рОП
                if (estimationRop.HasValue || !(ropComment is null))
                {
                    // The user needs at least one role whose Id is listed in QualityRoleIds; with
                    // none matching, no ROP field is touched.
                    if (!currentUser.GetUserRoles().Any(r => CallAnalysisConfig.Instance.QualityRoleIds.Contains(r.Id)))
                    {
                        throw new Exception("недостаточно прав на изменение");
                    }

                    if (estimationRop.HasValue)
                    {
                        analyse.EstimationRop = (int)estimationRop.Value;
                    }

                    if (!(ropComment is null))
                    {
                        analyse.EstimationRopComment = ropComment;
                    }

                    // The date, the user's Id and FIO record who made the last ROP edit.
                    analyse.EstimationRopDate = DateTime.Now;
                    analyse.EstimationRopId = currentUser.ID;
                    analyse.EstimationRopFIO = currentUser.FIO;
                }

                // A false result from Update is treated as a failure and raised as an exception.
                if (!analyse.Update(t))
                {
                    throw new Exception("ошибка сохранения данных заявки");
                }
            }, transaction);
        }
        
        /// <summary>
        /// Estimates are checked against the enum names as strings, and every field is optional,
        /// matching Execute, where a missing value means no change.
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            return new List<FieldValidResult>
            {
                new FieldValidResult
                {
                    FieldCode = "ddlEstimationManager",
                    FieldTitle = "Оценка менеджера",
                    FieldType = FieldType.ComboBox,
                    ValidationValueType = ValidationValueType.String,
                    Validator = DtoUtils.ValidateEnum<EstimationManager>,
                    IsRequired = false
                },
                new FieldValidResult
                {
                    FieldCode = "txtManagerComment",
                    FieldTitle = "Комментарий менеджера",
                    FieldType = FieldType.TextBox,
                    IsRequired = false
                }, 
                new FieldValidResult
                {
                    FieldCode = "ddlEstimationRop",
                    FieldTitle = "Оценка РОП",
                    FieldType = FieldType.ComboBox,
                    ValidationValueType = ValidationValueType.String,
                    Validator = DtoUtils.ValidateEnum<EstimationRop>,
                    IsRequired = false
                },
                new FieldValidResult
                {
                    FieldCode = "txtRopComment",
                    FieldTitle = "Комментарий РОП",
                    FieldType = FieldType.TextBox,
                    IsRequired = false
                },
            };
        }
    }
}
