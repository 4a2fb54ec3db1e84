/*
 * Builds the reminder filter fields for a user. One is a notification-time combobox whose options
 * sit in two sub-fields: times built around tomorrow for "later than now", and around yesterday
 * for "now or earlier". The other is a recipients combobox whose sub-fields offer the current user
 * and every role from UserRoleItemsFactory. Both parent fields come back through out parameters
 * with empty Values, so the choices exist only in their SubItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Modules.DtoFactory.Classes;

using DRADELIN.Base.Operations;

using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Controls;
using DRADELIN.Base.TableViewSettings;

namespace DRADELIN.Base.Modules.DtoFactory
{    
    static class CommonDtoBlock
    {
        /// <summary>
        /// userProfile must not be null, because its name and id fill the user option. The roles
        /// are queried anew on every call.
        /// </summary>
        public static void SetReminderFilterFields(UserProfileDto userProfile, out FilterFieldDto timeReminderField, out FilterFieldDto recipientReminderField)
        {
            timeReminderField = new FilterFieldDto()
            {
                FieldId = "time_reminder",
                FieldTitle = "Время уведомления",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };

            FilterFieldDto gTimeReminderField = new FilterFieldDto()
            {
                FieldId = "time_reminder_great_now",
                FieldTitle = "Время уведомления (больше текущей даты)",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };
            timeReminderField.SubItems.Add(gTimeReminderField);

            // The "greater than now" options come from a reference date one day ahead. Each
            // returned string is used as both Title and Value.
            DateTime nDate = DateTime.Now;
            foreach (var item in Reminder.GetTimeReminderList(nDate.AddDays(1)))
            {
                FilterFieldValueDto value = new FilterFieldValueDto()
                {
                    Title = item,
                    Value = item
                };
                gTimeReminderField.Values.Add(value);
            }

            FilterFieldDto lTimeReminderField = new FilterFieldDto()
            {
                FieldId = "time_reminder_less_now",
                FieldTitle = "Время уведомления (меньше или равно текущей дате)",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };
            timeReminderField.SubItems.Add(lTimeReminderField);

            // The clock is read again, so the two reference dates sit two days apart give or take
            // the small gap between reads. For example, a call at noon on day 10 builds one list
            // from noon of day 11 and the other from noon of day 9.
            nDate = DateTime.Now;
            foreach (var item in Reminder.GetTimeReminderList(nDate.AddDays(-1)))
            {
                FilterFieldValueDto value = new FilterFieldValueDto()
                {
                    Title = item,
                    Value = item
                };
                lTimeReminderField.Values.Add(value);
            }

            recipientReminderField = new FilterFieldDto()
            {
                FieldId = "recipient_reminder",
                FieldTitle = "Получатели уведомления",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };

            FilterFieldDto userReminderField = new FilterFieldDto()
            {
                FieldId = "users_reminder",
                FieldTitle = "Получатели уведомления (пользователи)",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>
                {
                    new FilterFieldValueDto() { Title = userProfile.CurrentUserName, Value = userProfile.CurrentUserId.ToString()}
                },
                SubItems = new List<FilterFieldDto>()
            };
            recipientReminderField.SubItems.Add(userReminderField);

            FilterFieldDto roleReminderField = new FilterFieldDto()
            {
                FieldId = "roles_reminder",
                FieldTitle = "Получатели уведомления (роли)",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };
            recipientReminderField.SubItems.Add(roleReminderField);

            // Every role returned becomes an option, titled by RoleName and keyed by role Id, in
            // the order the factory returns them.
            foreach (IUserRole role in new UserRoleItemsFactory().GetAll().ToList())
            {
                FilterFieldValueDto value = new FilterFieldValueDto()
                {
                    Title = role.RoleName,
                    Value = role.Id
                };
                roleReminderField.Values.Add(value);
            }
        }            
    }
}
