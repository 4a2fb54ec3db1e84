/*
 * Extension methods that decide who may edit a step group and whom to notify when steps of an
 * object change. CreateNotificationsForBaseObject walks the object's steps in order and picks at
 * most three groups from the states of the changed steps and their neighbours. It then calls
 * SendNotifications on each of them inside one transaction. SendNotifications addresses the notice
 * to the object's filial and to the group's custom roles.
 */
using System;
using LANBEREX.Fields;
using System.Linq;
using System.Collections.Generic;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.Users;
using Tortalor.Aquilon2.Core;
using Field = LANBEREX.Fields.Field;

namespace DRADELIN.Base.FieldSteps
{
    /// <summary>
    /// Расширения для групп
    /// </summary>
    public static class GroupExtension
    {
        /// <summary>
        /// Может ли пользователь изменить шаг
        /// </summary>
        public static bool CanUserEdit(this FieldGroup instance, User user)
        {
            // A null group grants no edit rights.
            if (instance == null)
                return false;

            var avaliableRoles = instance.CustomUserRoles?.ToList() ?? new List<string>();
            // A group with no custom roles is open to anyone, even a null user.
            if (avaliableRoles.Count <= 0)
                return true;

            // Otherwise the user needs at least one role id in the list. A null user or a null
            // role list makes the comparison null, and "== true" turns that into false. Example:
            // group roles "a" and "b" with user role "b" gives true.
            return user?.GetUserRoleIds()?.Any(cur => avaliableRoles.Contains(cur)) == true;
        }

        /// <summary>
        /// Может ли текущий пользователь изменить шаг
        /// </summary>
        public static bool CanCurrentUserEdit(this FieldGroup instance, User user)
        {
            return instance.CanUserEdit(user);
        }


        /// <summary>
        /// Первое поле безопасности
        /// </summary>
        public static Field GetSecurityStratus(this FieldGroup instance)
        {
            // The "security-result" field takes precedence, and the statement field is used only
            // when the group has no field of the first type. The result is null when neither
            // exists or the group is null.
            return instance?.GetFieldsByFieldType("security-result")?.FirstOrDefault() ??
                   instance?.GetFieldsByFieldType("security-statement-result")?.FirstOrDefault();
        }

        /// <summary>
        /// Отправка уведомлений для группы
        /// </summary>
        public static void SendNotifications(
            this FieldGroup instance,
            IBaseObject baseObject,
            string comment,
            System.Data.IDbTransaction transaction = null)
        {
            // A null object is an error, but a null group simply sends nothing.
            if (baseObject == null)
                throw new ArgumentNullException(nameof(baseObject));

            if (instance == null)
                return;

            // Objects that do not implement IFilialHolder put -1 in the filial list.
            var filialId = -1L;
            if (baseObject is IFilialHolder filialHolder)
                filialId = filialHolder.BaseObjectFilialId;

            ClientSession.Instance.NotificationManager.UpdateEventNotification(
                null,
                baseObject,
                null,
                comment ?? "",
                null,
                new List<long> { filialId },
                instance.CustomUserRoles.ToList(),
                null,
                NotificationEventTypes.ItemChange,
                transaction);
        }

        /// <summary>
        /// Создать уведомления для базового объекта
        /// </summary>
        public static void CreateNotificationsForBaseObject(
            this IBaseObject instance,
            IEnumerable<string> changedStepCodes,
            string comment,
            System.Data.IDbTransaction transaction = null)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));

            #region Анализ шагов и их смена

            var changedSteps = changedStepCodes?.ToList() ?? new List<string>();

            var steps = (instance as IStepsHolder)?.BaseObjectSteps?.ToList() ?? new List<FieldGroup>();

            FieldGroup preRejectedStep = null;
            FieldGroup afterSuccessStep = null;
            FieldGroup nextSuccessfulStep = null;

            // Each of the three targets holds at most one group, so one call sends at most three
            // notifications. Later changed steps can overwrite afterSuccessStep and
            // nextSuccessfulStep, while preRejectedStep keeps the first one found.
            for (var i = 0; i < steps.Count; i++)
            {
                var step = steps[i];

                if (!changedSteps.Contains(step.Code)) //шаг не изменился - пропускаем его
                    continue;

                // Null for the last step, so a change there has no successor to notify.
                var nextStep = i < steps.Count - 1
                    ? steps[i + 1]
                    : null;

                // A continue inside the switch moves to the next step. States not listed here fall
                // through to the handling below.
                switch (step.FieldGroupState)
                {
                    //шаг не проверен или черновик - уведомления не посылаются
                    case FieldGroupStates.New:
                    case FieldGroupStates.EditValues:
                        continue;

                    //отменённый шаг уведомляет только предыдущий шаг, не относящийся к СБ
                    case FieldGroupStates.EditFail:
                        // Only a rejected security step triggers this search, which picks the
                        // nearest earlier non-security step. Example: for steps A, B (security), C
                        // (security, rejected) it picks A. A rejected non-security step notifies
                        // nobody.
                        if (preRejectedStep == null && step.IsSecurity)
                        {
                            for (int j = i - 1; j >= 0; j--)
                            {
                                var preStep = steps[j];
                                if (!preStep.IsSecurity)
                                {
                                    preRejectedStep = preStep;
                                    break;
                                }
                            }
                        }
                        continue;

                    //ошибка - обрабатывается так же, как отмена
                    case FieldGroupStates.NeedAddInfo:
                        // Same search as for EditFail.
                        if (preRejectedStep == null && step.IsSecurity)
                        {
                            for (int j = i - 1; j >= 0; j--)
                            {
                                var preStep = steps[j];
                                if (!preStep.IsSecurity)
                                {
                                    preRejectedStep = preStep;
                                    break;
                                }
                            }
                        }
                        continue;
                }

                if (step.IsSecurity)
                {
                    // A changed security step in any other state notifies the step after it.
                    afterSuccessStep = nextStep;
                }
                else
                {
                    // A changed non-security step followed by a security step notifies that
                    // security step.
                    if (nextStep?.IsSecurity == true)
                        nextSuccessfulStep = nextStep;
                    else if (step != null
                        && step.CNAF
                        && nextStep != null
                        && step.FieldGroupState == FieldGroupStates.EditSuccess)
                    {
                        // Otherwise, when the CNAF flag is set and this step succeeded, the next
                        // step is notified only while it is still New or EditValues.
                        if (nextStep.FieldGroupState == FieldGroupStates.New || nextStep.FieldGroupState == FieldGroupStates.EditValues)
                            afterSuccessStep = nextStep;
                    }
                }
            }

            #region Создание уведомлений

            // Runs in the caller's transaction when one is given, so all notifications share it.
            TransactionHelper.InTransaction(t =>
                {
                    preRejectedStep?.SendNotifications(instance, comment, t);
                    afterSuccessStep?.SendNotifications(instance, comment, t);
                    nextSuccessfulStep?.SendNotifications(instance, comment, t);
                }, transaction);

            #endregion

            #endregion
        }
    }
}
