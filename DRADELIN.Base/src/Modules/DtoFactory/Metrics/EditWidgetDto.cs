/*
 * Assembles the fields of a widget edit form: name, metric type, widget type, access level, user
 * and role lists, owner and per-metric settings. The constructor fills each FilterFieldDto from
 * the existing widget and its group when they are given. It reads metric templates from
 * MetricsManager, users from UserItemsFactory and roles from UserRoleItemsFactory. Only templates
 * that pass CheckAccessLevel for the user are offered, and that same filtered set keys
 * MetricSettings. Access-level options are linked to list sub-items by matching Key and FieldId
 * strings.
 */
using System.Collections.Generic;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Metrics.Dal;
using DRADELIN.Base.Metrics.ModuleMetrics;
using DRADELIN.Base.Metrics.Widgets;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.Users;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Modules.DtoFactory.Metrics
{
    public class EditWidgetDto
    {
        /// <summary>
        /// Leaves every property null, since none has an initializer.
        /// </summary>
        public EditWidgetDto()
        {
        }

        /// <summary>
        /// A null widgetInfo or group means a new widget, so each field falls back to its default;
        /// when the user can reach no metric template, the metric type has no default.
        /// </summary>
        public EditWidgetDto(WidgetsGroup group, WidgetInfo widgetInfo, MetricData metricData, User user)
        {
            // The profile is used only when building MetricSettings at the end of the constructor.
            var profile = UserProfileFactory.Instance.GetUserProfile(user, true);
            Name = new FilterFieldDto()
            {
                FieldId = "tbWidgetName",
                FieldTitle = "Название",
                FieldType = FilterFieldTypes.Text
            };
            Name.CurrentValue = widgetInfo?.WidgedName ?? Name.DefaultValue;

            // Where is lazy, so this filter runs again each time it is enumerated below: for the
            // Values list, for DefaultValue and for MetricSettings.
            var metricTypes = MetricsManager.Instance.MetricTemplates.Where(m => m.CheckAccessLevel(user));
            MetricType = new FilterFieldDto()
            {
                FieldId = "ddlMetricType",
                FieldTitle = "Тип метрики",
                FieldType = FilterFieldTypes.Combobox,
                Values = metricTypes.Select(m => new FilterFieldValueDto()
                {
                    Title = m.PresentationName,
                    Value = m.Id
                }).ToList(),
                DefaultValue = metricTypes.FirstOrDefault()?.Id,
                SubItems = new List<FilterFieldDto>()
            };

            // An existing widget keeps its metric; otherwise the first accessible template is
            // selected, or none when no template passes the access check.
            MetricType.CurrentValue = widgetInfo?.MetricId ?? MetricType.DefaultValue;

            WidgetType = new FilterFieldDto()
            {
                FieldId = "WidgetType",
                FieldTitle = "Тип виджета",
                FieldType = FilterFieldTypes.Combobox,
                Values = DtoUtils.GetFilterValuesFromEnum<WidgetTypes>(WidgetsViewHelper.ToBaseViewRepresentation),
                DefaultValue = "1",
                SubItems = new List<FilterFieldDto>()
            };

            // The widget type is shown as the enum's numeric value in string form, so an
            // underlying value of 2 becomes "2"; a new widget gets "1".
            WidgetType.CurrentValue = widgetInfo != null ? ((long)widgetInfo.WidgedType).ToString() : WidgetType.DefaultValue;
            // Each option's Key matches the FieldId of a sub-item in Users or Roles, which ties an
            // access level to the list it uses.
            ExecutorType = new FilterFieldDto()
            {
                FieldId = "ddlExecutorType",
                FieldTitle = "Уровень доступа",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>
                {
                    new FilterFieldValueDto
                    {
                        Title = "Текущий сотрудник",
                        Value = "0",
                        Key = "currentUser"
                    },
                    new FilterFieldValueDto
                    {
                        Title = "Сотрудник с назначенной ролью",
                        Value = "1",
                        Key = "roles"
                    },
                    new FilterFieldValueDto
                    {
                        Title = "Конкретный сотрудник",
                        Value = "2",
                        Key = "users"
                    }
                },
                DefaultValue = "0"
            };
            // Roles take precedence: a group with both roles and user codes shows "1", one with
            // only user codes shows "2", and one with neither shows "0", as does a new widget.
            ExecutorType.CurrentValue = group == null ? ExecutorType.DefaultValue : group.TargetRoles.Count > 0 ? "1" : group.TargetUserCodes.Count > 0 ? "2" : "0";

            // Every user from UserItemsFactory is offered, with the numeric ID as a string value.
            var userValues = UserItemsFactory.Instance.GetUsers().Select(x => new FilterFieldValueDto()
            {
                Title = x.Title, Value = x.ID.ToString()
            }).ToList();
            Users = new FilterFieldDto()
            {
                FieldId = "lstUsers",
                FieldTitle = "Пользователи",
                FieldType = FilterFieldTypes.CheckedList,
                SubItems = new List<FilterFieldDto>()
                {
                    new FilterFieldDto()
                    {
                        // This sub-list holds only the editing user, which is set on the next
                        // lines.
                        FieldId = "currentUser",
                        Values = new List<FilterFieldValueDto>()
                        {
                            new FilterFieldValueDto()
                            {
                                Title = user.Title, Value = user.ID.ToString()
                            }
                        }
                    },
                    new FilterFieldDto()
                    {
                        FieldId = "users",
                        Values = userValues
                    }
                }
            };
            // An existing group's target user codes go through CommonTools.JoinSeparator with a
            // comma. A new widget, or a null result, falls back to DefaultValue.
            Users.CurrentValue = (group != null ? CommonTools.JoinSeparator(group.TargetUserCodes, ",") : null) ?? Users.DefaultValue;

            // Role values use the role Id directly, with no conversion.
            var roleValues = new UserRoleItemsFactory().GetAll()
                .Select(role => new FilterFieldValueDto()
                {
                    Title = role.RoleName,
                    Value = role.Id
                }).ToList();
            Roles = new FilterFieldDto()
            {
                FieldId = "ctrlDictsRoles",
                FieldTitle = "Пользовательские роли",
                FieldType = FilterFieldTypes.CheckedList,
                SubItems = new List<FilterFieldDto>()
                {
                    new FilterFieldDto()
                    {
                        FieldId = "roles",
                        Values = roleValues
                    }
                },
            };
            // Same rule as the user list, applied to the group's target roles.
            Roles.CurrentValue = (group != null ? CommonTools.JoinSeparator(group.TargetRoles, ",") : null) ?? Roles.DefaultValue;

            // The owner is the group's author, or the editing user when there is no group or no
            // author.
            WidgetOwner = new BaseObjectProxy(new UserProxy(group?.Author ?? user));

            // Builds one settings DTO per accessible template, keyed by its Id, and each gets the
            // same widgetInfo and metricData. ToDictionary throws if two templates share an Id.
            MetricSettings = metricTypes.ToDictionary(mm => mm.Id, metricModule => new EditMetricSettingsDto(metricModule, widgetInfo, metricData, profile));
        }

        public FilterFieldDto Name { get; set; }

        public FilterFieldDto MetricType { get; set; }

        public FilterFieldDto WidgetType { get; set; }

        public FilterFieldDto ExecutorType { get; set; }
        public FilterFieldDto Users { get; set; }

        public FilterFieldDto Roles { get; set; }

        public BaseObjectProxy WidgetOwner { get; set; }

        /// <summary>
        /// Keys are the same template Ids offered in MetricType.Values.
        /// </summary>
        public Dictionary<string, EditMetricSettingsDto> MetricSettings { get; set; }
    }
}
