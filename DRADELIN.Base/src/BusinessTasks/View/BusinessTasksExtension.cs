/*
 * Maps business task enums to Russian display labels, with a fallback label for values not listed.
 * The two BusinessTask extensions do the same for a task's status and completion status and accept
 * a null task.
 */
using System;
using DRADELIN.Base.Common.Utils.Enums;

namespace DRADELIN.Base.BusinessTasks.View
{
    public static class BusinessTasksExtension
    {
        /// <summary>
        /// Any BooleanEnum value other than True or False gets the "Неважно" label.
        /// </summary>
        public static string ToLinkageStatusViewRepresentation(this BooleanEnum instance)
        {
            switch (instance)
            {
                case BooleanEnum.False: return "Нет";
                case BooleanEnum.True: return "Да";
                default: return "Неважно";
            }
        }
        public static string ToBaseViewRepresentation(this BusinessTaskStatuses instance)
        {
            switch (instance)
            {
                case BusinessTaskStatuses.Build: return "В проекте";
                case BusinessTaskStatuses.New: return "Новая";
                case BusinessTaskStatuses.InProgress: return "Выполняется";
                case BusinessTaskStatuses.Paused: return "Приостановлена";
                case BusinessTaskStatuses.Finished: return "Завершена";
                case BusinessTaskStatuses.Canceled: return "Отменена";
            }
            return "Неизвестно";
        }

        public static string ToBaseViewRepresentation(this BusinessTaskCompletionStatuses instance)
        {
            switch (instance)
            {
                // Unknown maps to an empty string, while a value outside the listed cases falls
                // through to "Неизвестно".
                case BusinessTaskCompletionStatuses.Unknown: return "";
                case BusinessTaskCompletionStatuses.Success: return "Успех";
                case BusinessTaskCompletionStatuses.Unsuccess: return "Неудача";
                case BusinessTaskCompletionStatuses.Rejected: return "Отклонена";
            }
            return "Неизвестно";
        }

        /// <summary>
        /// Only Start and Finish have their own labels; every other value gets "Неважно".
        /// </summary>
        public static string ToBaseViewRepresentation(this BusinessTaskOverdueStatus instance)
        {
            switch (instance)
            {
                case BusinessTaskOverdueStatus.Start: return "Просрочено начало";
                case BusinessTaskOverdueStatus.Finish: return "Просрочено завершение";
                default: return "Неважно";
            }
        }

        /// <summary>
        /// A null task yields "Неизвестно" through the null-conditional and ?? operators instead of
        /// throwing.
        /// </summary>
        public static string GetStatusViewString(this BusinessTask instance) => instance?.Status.ToBaseViewRepresentation() ?? "Неизвестно";
        public static string GetCompletionStatusViewString(this BusinessTask instance) => instance?.CompletionStatus.ToBaseViewRepresentation() ?? "Неизвестно";
    }

    public static class BusinessTaskSmartStatesExtension
    {
        /// <summary>
        /// Labels the task selections relative to the current user. Unlisted values get "Неважно".
        /// </summary>
        public static String ToBaseViewRepresentation(this BusinessTaskSmartStates instance)
        {
            switch (instance)
            {
                case BusinessTaskSmartStates.Author: return "Я автор";
                case BusinessTaskSmartStates.Executor: return "Я исполнитель";
                case BusinessTaskSmartStates.PotentialExecutor: return "Задачи для меня";
                case BusinessTaskSmartStates.AllMyTasks: return "Мои задачи";
                case BusinessTaskSmartStates.PotentialExecutorAndAllMyTasks: return "Все мои и для меня";
            }
            return "Неважно";
        }
    }
}
