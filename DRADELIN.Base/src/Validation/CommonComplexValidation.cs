/*
 * Applies cross-field rules to the reminders panel by reading seven entries by fixed key from the
 * fields dictionary and changing those FieldValidResult objects in place, so the caller sees the
 * outcome in the same dictionary. When the notify checkbox is valid and true, the user and role
 * lists become required. After that, either the exact-date field or the date plus time-of-day pair
 * becomes required. A chosen moment earlier than DateTime.Now is marked invalid with
 * BusinessLogicNotValid.
 */
using OBBELOR.Libs;
using System;
using System.Collections.Generic;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.Validation
{
    /// <summary>
    /// Класс для комплексной проверки элементов с общим префиксом в ID
    /// </summary>
    public static class CommonComplexValidation
    {
        /// <summary>
        /// Проверка для панели напоминаний
        /// </summary>
        /// <param name="fields"></param>
        public static void CtrlRemindersPanel(Dictionary<string, FieldValidResult> fields)
        {
            // Every key must exist in the dictionary. The indexer throws KeyNotFoundException for
            // any missing key, even when the branch that uses that key is never reached.
            var chbCtrlRemindersPanel_RemindWorker = fields["ctrlRemindersPanel_Checked"];

            var chbCtrlRemindersPanel_RemindExactTime = fields["ctrlRemindersPanel_IsExactTime"];

            var dtCtrlRemindersPanel_ExactTime = fields["ctrlRemindersPanel_dtExact"];

            var dtCtrlRemindersPanel_Time = fields["ctrlRemindersPanel_dateRemind"];

            var txbCtrlRemindersPanel_TimeRemind = fields["ctrlRemindersPanel_ddlTimeRemind"];

            var gridCtrlRemindersPanel_UsersRemind = fields["ctrlRemindersPanel_UsersIds"];

            var gridCtrlRemindersPanel_RolesRemind = fields["ctrlRemindersPanel_RolesIds"];

            //Уведомлять сотрудников = Да
            if (chbCtrlRemindersPanel_RemindWorker.State == FieldValidStates.Valid
                && chbCtrlRemindersPanel_RemindWorker.BoolValue.Value)
            {
                // Both grids are made required together, and nothing here relaxes one when the
                // other is filled.
                gridCtrlRemindersPanel_UsersRemind.IsRequired = true;
                gridCtrlRemindersPanel_RolesRemind.IsRequired = true;

                //Точное время напоминания = Да
                if (chbCtrlRemindersPanel_RemindExactTime.State == FieldValidStates.Valid
                    && chbCtrlRemindersPanel_RemindExactTime.BoolValue.Value)
                {
                    // A valid exact date with a null DateTimeValue skips the past-date check and
                    // stays valid.
                    dtCtrlRemindersPanel_ExactTime.IsRequired = true;

                    //Дата в прошлом
                    if (dtCtrlRemindersPanel_ExactTime.State == FieldValidStates.Valid
                        && dtCtrlRemindersPanel_ExactTime.DateTimeValue.HasValue && dtCtrlRemindersPanel_ExactTime.DateTimeValue.Value < DateTime.Now)
                    {
                        // State is overridden after earlier per-field checks, so a value that
                        // passed on its own fails here.
                        dtCtrlRemindersPanel_ExactTime.State = FieldValidStates.Invalid;
                        dtCtrlRemindersPanel_ExactTime.ErrorCode = ValidErrorCodes.BusinessLogicNotValid;
                        dtCtrlRemindersPanel_ExactTime.ErrorDesription = "дата напоминания не может быть меньше текущего момента";
                    }
                }
                //Точное время напоминания = Нет
                else
                {
                    dtCtrlRemindersPanel_Time.IsRequired = true;

                    txbCtrlRemindersPanel_TimeRemind.IsRequired = true;

                    //Дата с временем в прошлом
                    if (dtCtrlRemindersPanel_Time.State == FieldValidStates.Valid && 
                        txbCtrlRemindersPanel_TimeRemind.State == FieldValidStates.Valid)
                    {
                        // When the parsed time has zero hours and zero minutes, dt stays at
                        // DateTime2.MinSystemDate, and that value is what gets compared with
                        // DateTime.Now.
                        var dt = OBBELOR.Libs.DateTime2.MinSystemDate;

                        var ts = Reminder.GetReminderTime(txbCtrlRemindersPanel_TimeRemind.StringValue);

                        // Only hours and minutes of the parsed TimeSpan are used, so seconds and
                        // whole days are dropped. For example, 9 h 30 min applied to the chosen
                        // day gives that day at 09:30.
                        if (ts.Hours > 0 || ts.Minutes > 0)
                        {
                            // .Date discards any time part stored in the date field, so the time
                            // comes only from the time-of-day field.
                            dt = dtCtrlRemindersPanel_Time.DateTimeValue.Value.Date;
                            dt = dt.AddHours(ts.Hours);
                            dt = dt.AddMinutes(ts.Minutes);
                        }

                        if (dt < DateTime.Now)
                        {
                            // Both fields are flagged because the error comes from their
                            // combination and neither value alone is at fault.
                            dtCtrlRemindersPanel_Time.State = FieldValidStates.Invalid;
                            dtCtrlRemindersPanel_Time.ErrorCode = ValidErrorCodes.BusinessLogicNotValid;
                            dtCtrlRemindersPanel_Time.ErrorDesription = "дата напоминания не может быть меньше текущего момента";

                            txbCtrlRemindersPanel_TimeRemind.State = FieldValidStates.Invalid;
                            txbCtrlRemindersPanel_TimeRemind.ErrorCode = ValidErrorCodes.BusinessLogicNotValid;
                            txbCtrlRemindersPanel_TimeRemind.ErrorDesription = "дата напоминания не может быть меньше текущего момента";
                        }
                    }
                }
            }
        }
    }
}
