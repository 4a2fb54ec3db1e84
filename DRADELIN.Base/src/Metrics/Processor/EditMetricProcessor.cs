/*
 * Loads, saves and deletes metric widgets stored inside a user's widget group, where each widget
 * points to a separate MetricData record through MetricDataId. Each operation does its reads and
 * writes inside TransactionHelper.InTransaction, passing in the caller's optional transaction, so
 * all lookups and writes of one call share the same transaction t. A widget is always found by
 * first fetching the group available to user.ID and then matching WidgetId in its WidgetList. A
 * missing group or widget raises an exception. GetFormFields declares the input fields for
 * "Metric.SaveWidget" and "Metric.DeleteWidget", and ComplexValidation then makes some of those
 * fields required, depending on the values of the others.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Metrics.Common;
using DRADELIN.Base.Metrics.Dal;
using DRADELIN.Base.Metrics.ModuleMetrics;
using DRADELIN.Base.Metrics.Periods;
using DRADELIN.Base.Metrics.Widgets;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Metrics;
using DRADELIN.Base.Validation;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.Metrics.Processor
{
    /// <summary>
    /// Обработчик методов редактирования виджетов метрик
    /// </summary>
    public class EditMetricProcessor : ValidationProcessor
    {
        /// <summary>
        /// Получение
        /// </summary>
        /// <param name="user"></param>
        /// <param name="widgetGroupId"></param>
        /// <param name="widgetGuid"></param>
        /// <param name="transaction"></param>
        public static EditWidgetDto GetEditWidgetDto(User user, long widgetGroupId, string widgetGuid,
            IDbTransaction transaction = null)
        {
            // These locals are captured by the lambda, so values read inside InTransaction are
            // still available after it returns.
            WidgetsGroup group = null;
            WidgetInfo widgetInfo = null;
            MetricData metricData = null;
            // When widgetGroupId is zero or negative no lookup is made, and EditWidgetDto receives
            // null for the group, the widget and the metric data.
            if (widgetGroupId > 0)
            {
                TransactionHelper.InTransaction(t =>
                {
                    // The ?? throw turns a null result into an exception, which stops the lambda
                    // before any further reads.
                    group = new WidgetsGroupsFactory().GetSpecificWidgetGroup(user.ID, widgetGroupId, t) ??
                        throw new Exception("Пользователю не доступна данная группа виджетов");
                    // The match is an exact, case-sensitive string comparison. SaveWidget creates
                    // identifiers in upper case, so the same identifier passed in lower case would
                    // not match.
                    widgetInfo = group.WidgetList.FirstOrDefault(wi => wi.WidgetId == widgetGuid) ??
                        throw new Exception("В группе не найден виджет с данным кодом");

                    var dataFactory = new MetricDataItemsFactory();
                    // The metric data is read by the id stored on the widget, and the result is
                    // not checked for null here.
                    metricData = dataFactory.GetById(widgetInfo.MetricDataId, t);

                }, transaction);
            }

            return new EditWidgetDto(group, widgetInfo, metricData, user);
        }

        /// <summary>
        /// Сохранение виджета
        /// </summary>
        /// <param name="user"></param>
        /// <param name="widgetGroupId"></param>
        /// <param name="widgetGuid"></param>
        /// <param name="parms"></param>
        /// <param name="transaction"></param>
        public static void SaveWidget(User user, long widgetGroupId, string widgetGuid, SaveWidgetParams parms,
            IDbTransaction transaction = null)
        {
            // These are captured by the lambda, in the same way as in GetEditWidgetDto, and are
            // filled in by whichever branch runs.
            WidgetsGroup group = null;
            WidgetInfo widgetInfo = null;
            MetricData metricData = null;
            TransactionHelper.InTransaction(t =>
                {
                    var groupFactory = new WidgetsGroupsFactory();
                    var dataFactory = new MetricDataItemsFactory();

                    // Editing needs both a positive group id and a non-empty guid. Otherwise a new
                    // group holding a new widget is built. For example, widgetGroupId 5 with an
                    // empty widgetGuid creates a new group and leaves group 5 untouched.
                    if (widgetGroupId > 0 && !string.IsNullOrEmpty(widgetGuid))
                    {
                        group = groupFactory.GetSpecificWidgetGroup(user.ID, widgetGroupId, t) ??
                            throw new Exception("Пользователю не доступна данная группа виджетов");
                        widgetInfo = group.WidgetList.FirstOrDefault(wi => wi.WidgetId == widgetGuid) ??
                            throw new Exception("В группе не найден виджет с данным кодом");

                        metricData = dataFactory.GetById(widgetInfo.MetricDataId, t);
                    }
                    else
                    {
                        // The current group count becomes GroupOrder, so a user who already has 3
                        // groups gets a new group with order 3, placed after the existing ones.
                        var groupsCount = groupFactory.GetWidgetGroupsCountByUser(user.ID, t);
                        group = new WidgetsGroup
                        {
                            Author = user,
                            GroupOrder = (int)groupsCount,
                            GroupName = parms.Name,
                        };
                        // New widget ids are GUID strings in upper case, and the lookups elsewhere
                        // compare WidgetId against them exactly.
                        widgetInfo = new WidgetInfo() { WidgetId = Guid.NewGuid().ToString().ToUpper() };
                        // Default layout JSON depends on the widget type. SimpleValue and
                        // DetailValue get fixed widths, and any other type gets an empty string.
                        widgetInfo.WidgetSizesString =
                            parms.WidgetType == WidgetTypes.SimpleValue ? "{\"TotalWidth\":150}" :
                            parms.WidgetType == WidgetTypes.DetailValue ? "{\"GroupWidth\":220,\"ValueWidth\":150}" : "";

                        metricData = dataFactory.Create();
                    }

                    // In both branches every metric setting is overwritten from parms, so an edit
                    // fully replaces the previous settings rather than merging them.
                    metricData.MetricClassId = parms.MetricType;
                    // Grouping is stored as an array of at most one element. A null or empty
                    // parms.Grouping gives an empty array.
                    metricData.GroupingData = string.IsNullOrEmpty(parms.Grouping)
                        ? new string[0]
                        : new string[] {parms.Grouping};
                    metricData.DateTimeFieldString = parms.DateTimeParam;
                    metricData.ScalarData = new ScalarData
                    {
                        AggregatorType = parms.AggregateType,
                        AggregationKey = parms.AggregateColumn,
                        SqlFunction = parms.SqlFunction,
                    };
                    // The filter dictionary is stored as a serialized JSON string, not as a
                    // structure.
                    metricData.FilterData = DRADELIN.Base.Common.Utils.Json.JsonExtension.Serialize(parms.Filter);

                    // The metric data is stored before metricData.Id is copied into the widget
                    // further down, so a newly created record's id is read only after it has been
                    // stored.
                    dataFactory.ModifyOrAdd(metricData, t);

                    widgetInfo.WidgedName = parms.Name;
                    widgetInfo.MetricId = parms.MetricType;
                    widgetInfo.WidgedType = parms.WidgetType;
                    // Nullable parameters fall back to defaults: period TillNow, shift 0,
                    // comparison detail None and comparison view SimpleValue.
                    widgetInfo.PeriodType = parms.PeriodType ?? TimeSpanPeriodType.TillNow;
                    widgetInfo.PeriodShiftSizeUnion = parms.PeriodShift ?? 0;
                    widgetInfo.CompareWithPrevPeriod = parms.CompareWithPrevious;
                    widgetInfo.CompareDetailedSettings = parms.CompareGoodOrBad ?? DifferenceDetailedType.None;
                    widgetInfo.DifferenceViewType = parms.CompareDiffViewType ?? DifferenceViewType.SimpleValue;
                    // Without the border check, or without a value, the bounds become
                    // decimal.MinValue and decimal.MaxValue, which leaves that side unbounded. For
                    // example, a check with Min 10 and Max null gives the range 10 to
                    // decimal.MaxValue.
                    widgetInfo.MinMediumBorder = parms.ValueBorderCheck && parms.ValueBorderMin != null
                        ? parms.ValueBorderMin.Value
                        : decimal.MinValue;
                    widgetInfo.MaxMediumBorder = parms.ValueBorderCheck && parms.ValueBorderMax != null
                        ? parms.ValueBorderMax.Value
                        : decimal.MaxValue;
                    widgetInfo.MetricDataId = metricData.Id;

                    // The owner is taken from parms.OwnerId on every save, for existing groups as
                    // well as new ones.
                    group.UserCode = parms.OwnerId;
                    // ExecutorType 1 keeps the role codes and 2 keeps the user ids, matching the
                    // cases in ComplexValidation. The list that is not selected is always cleared,
                    // and any other value clears both lists.
                    group.TargetRoles = parms.ExecutorType == 1 ? parms.RoleCodes : new List<string>();
                    group.TargetUserCodes = parms.ExecutorType == 2 ? parms.UserIds : new List<long>();

                    // A widget with a matching id is replaced by the edited instance, so Contains
                    // then finds it and nothing is appended. A new widget matches nothing and is
                    // added at the end.
                    var widgetList = group.WidgetList.Select(wi => wi.WidgetId == widgetInfo.WidgetId ? widgetInfo : wi).ToList();
                    if (!widgetList.Contains(widgetInfo))
                        widgetList.Add(widgetInfo);
                    group.WidgetList = widgetList;
                    // The group is written last, after its metric data has been stored.
                    groupFactory.ModifyOrAdd(group, t);
                },
                transaction);
        }

        /// <summary>
        /// Удаление виджета
        /// </summary>
        /// <param name="user"></param>
        /// <param name="widgetGroupId"></param>
        /// <param name="widgetGuid"></param>
        /// <param name="transaction"></param>
        public static void DeleteWidget(User user, long widgetGroupId, string widgetGuid, IDbTransaction transaction = null)
        {
            // Arguments are checked before any transaction is opened.
            if (widgetGroupId <= 0)
                throw new ArgumentException("не задан код группы виджетов");
            if (string.IsNullOrEmpty(widgetGuid))
                throw new ArgumentException("не задан код виджета");

            TransactionHelper.InTransaction(t =>
                {
                    var groupFactory = new WidgetsGroupsFactory();
                    var dataFactory = new MetricDataItemsFactory();

                    var group = groupFactory.GetSpecificWidgetGroup(user.ID, widgetGroupId, t) ??
                        throw new Exception("Пользователю не доступна данная группа виджетов");
                    var widgetInfo = group.WidgetList.FirstOrDefault(wi => wi.WidgetId == widgetGuid) ??
                        throw new Exception("В группе не найден виджет с данным кодом");

                    // The widget's metric data is deleted before the group is changed, inside the
                    // same transaction.
                    var metricData = dataFactory.GetById(widgetInfo.MetricDataId, t);
                    dataFactory.Delete(metricData, t);

                    // Removing the only widget deletes the whole group, so no empty group is left.
                    // For example, 3 widgets are filtered down to 2 and the group is saved, while
                    // 1 widget causes the group itself to be deleted.
                    if (group.WidgetList.Count() > 1)
                    {
                        group.WidgetList = group.WidgetList.Where(wi => wi.WidgetId != widgetGuid).ToList();
                        groupFactory.ModifyOrAdd(group, t);
                    }
                    else
                    {
                        groupFactory.Delete(group, t);
                    }
                },
                transaction);
        }

        /// <summary>
        /// Получение полей формы для переданной функции
        /// </summary>
        /// <param name="functionName">наименование функции</param>
        /// <returns></returns>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            // The field codes declared here are the keys that ComplexValidation reads from its
            // fields dictionary, so renaming a code here breaks its indexer lookups there.
            switch (functionName)
            {
                case "Metric.SaveWidget":
                    return new List<FieldValidResult>
                    {
                        new FieldValidResult
                        {
                            // GroupId and WidgetGuid are optional for saving, because leaving them
                            // out leads SaveWidget into the branch that creates a new group.
                            // Fields such as ddlPeriodType, ctrlPeriodShiftSize and ddlAggColumn
                            // start as not required, and ComplexValidation may set them to
                            // required.
                            FieldCode = "GroupId",
                            FieldType = FieldType.LngVal,
                            FieldTitle = "Код группы",
                            IsRequired = false
                        },
                        new FieldValidResult
                        {
                            FieldCode = "WidgetGuid",
                            FieldType = FieldType.StrVal,
                            FieldTitle = "Код виджета",
                            IsRequired = false
                        },

                        new FieldValidResult
                        {
                            FieldCode = "infoWorker",
                            FieldType = FieldType.LngVal,
                            ValidationValueType = ValidationValueType.mustBeExistsModel,
                            FieldTitle = "Сотрудник"
                        },
                        new FieldValidResult
                        {
                            FieldCode = "ddlExecutorType",
                            FieldType = FieldType.LngVal,
                            FieldTitle = "Уровень доступа"
                        },
                        new FieldValidResult
                        {
                            FieldCode = "lstUsers",
                            FieldType = FieldType.LngVal,
                            ValidationValueType = ValidationValueType.mustBeExistsModel,
                            IsArray = true,
                            IsRequired = false,
                            FieldTitle = "Коды пользователей"
                        },
                        new FieldValidResult
                        {
                            FieldCode = "ctrlDictsRoles",
                            FieldType = FieldType.StrVal,
                            IsArray = true,
                            IsRequired = false,
                            FieldTitle = "Роли исполнителей"
                        },

                        new FieldValidResult
                        {
                            FieldCode = "tbWidgetName",
                            FieldType = FieldType.StrVal,
                            ValidationValueType = ValidationValueType.mustBeNotEmpty,
                            FieldTitle = "Название виджета"
                        },
                        new FieldValidResult
                        {
                            FieldCode = "ddlMetricType",
                            FieldType = FieldType.StrVal,
                            ValidationValueType = ValidationValueType.mustBeNotEmpty,
                            FieldTitle = "Тип метрики"
                        },
                        new FieldValidResult
                        {
                            FieldCode = "WidgetType",
                            FieldType = FieldType.LngVal,
                            ValidationValueType = ValidationValueType.mustBeEnum,
                            Validator = DtoUtils.ValidateEnum<WidgetTypes>,
                            FieldTitle = "Визуализация"
                        },
                        new FieldValidResult
                        {
                            FieldCode = "ddlPeriodType",
                            FieldType = FieldType.LngVal,
                            ValidationValueType = ValidationValueType.mustBeEnum,
                            Validator = DtoUtils.ValidateEnum<TimeSpanPeriodType>,
                            IsRequired = false,
                            FieldTitle = "Период выборки данных"
                        },
                        new FieldValidResult
                        {
                            FieldCode = "ctrlPeriodShiftSize",
                            FieldType = FieldType.LngVal,
                            IsRequired = false,
                            FieldTitle = "Сдвиг"
                        },
                        new FieldValidResult
                        {
                            FieldCode = "ddlAggType",
                            FieldType = FieldType.LngVal,
                            ValidationValueType = ValidationValueType.mustBeEnum,
                            Validator = DtoUtils.ValidateEnum<AggregatorTypes>,
                            FieldTitle = "Функция"
                        },
                        new FieldValidResult
                        {
                            FieldCode = "ddlAggColumn",
                            FieldType = FieldType.StrVal,
                            ValidationValueType = ValidationValueType.mustBeNotEmpty,
                            IsRequired = false,
                            FieldTitle = "Столбец",
                        },
                        new FieldValidResult
                        {
                            FieldCode = "ddlGroupings",
                            IsRequired = false,
                            FieldType = FieldType.StrVal,
                            ValidationValueType = ValidationValueType.mustBeNotEmpty,
                            FieldTitle = "Детализация значений (группировка)",
                        },
                        new FieldValidResult
                        {
                            FieldCode = "ddlDateTimeParam",
                            IsRequired = false,
                            FieldType = FieldType.StrVal,
                            ValidationValueType = ValidationValueType.mustBeNotEmpty,
                            FieldTitle = "Шкала времени"
                        },
                        new FieldValidResult
                        {
                            FieldCode = "txtSqlFunction",
                            IsRequired = false,
                            FieldType = FieldType.StrVal,
                            FieldTitle = "Вычисляемое выражение"
                        },
                        new FieldValidResult
                        {
                            FieldCode = "chbCompareWithPreviousPeriod",
                            FieldType = FieldType.BoolVal,
                            FieldTitle = "Сравнить с предыдущим периодом"
                        },
                        new FieldValidResult
                        {
                            FieldCode = "ddlCompareSettings",
                            FieldType = FieldType.LngVal,
                            ValidationValueType = ValidationValueType.mustBeEnum,
                            Validator = DtoUtils.ValidateEnum<DifferenceDetailedType>,
                            IsRequired = false,
                            FieldTitle = "Детализация сравнения"
                        },
                        new FieldValidResult
                        {
                            FieldCode = "ddlCompareView",
                            FieldType = FieldType.LngVal,
                            ValidationValueType = ValidationValueType.mustBeEnum,
                            Validator = DtoUtils.ValidateEnum<DifferenceViewType>,
                            IsRequired = false,
                            FieldTitle = "Представление сравнения"
                        },
                        new FieldValidResult
                        {
                            FieldCode = "chbBorders",
                            FieldType = FieldType.BoolVal,
                            FieldTitle = "Границы нормального значения метрики"
                        },
                        new FieldValidResult
                        {
                            FieldCode = "ctrlMinMediumValue",
                            FieldType = FieldType.LngVal,
                            IsRequired = false,
                            FieldTitle = "Нижняя граница"
                        },
                        new FieldValidResult
                        {
                            FieldCode = "ctrlMaxMediumValue",
                            FieldType = FieldType.LngVal,
                            IsRequired = false,
                            FieldTitle = "Верхняя граница"
                        },
                        new FieldValidResult
                        {
                            FieldCode = "Filter",
                            FieldType = FieldType.StrVal,
                            ValidationValueType = ValidationValueType.mustBeEnum,
                            Validator = DtoUtils.ValidateDeserializeObject<Dictionary<string, string>>,
                            FieldTitle = "Фильтры"
                        }
                    };

                // Deletion needs an existing group id and a non-empty widget id, which matches the
                // argument checks in DeleteWidget.
                case "Metric.DeleteWidget":
                    return new List<FieldValidResult>
                    {
                        new FieldValidResult
                        {
                            FieldCode = "GroupId",
                            FieldType = FieldType.LngVal,
                            ValidationValueType = ValidationValueType.mustBeExistsModel,
                            FieldTitle = "Код группы"
                        },
                        new FieldValidResult
                        {
                            FieldCode = "WidgetGuid",
                            FieldType = FieldType.StrVal,
                            ValidationValueType = ValidationValueType.mustBeNotEmpty,
                            FieldTitle = "Код виджета"
                        },
                    };

                // Any function name without a declared field list throws.
                default:
                    throw new NotImplementedException(
                        "Не найдена реализация для функции: " + functionName);
            }
        }

        /// <summary>
        /// Комплексная валидация
        /// </summary>
        /// <param name="functionName"></param>
        /// <param name="fields"></param>
        public override void ComplexValidation(string functionName, Dictionary<string, FieldValidResult> fields)
        {
            // Switches the IsRequired flag on fields according to the values of other fields. It
            // also reports empty role or user lists as errors directly on the field.
            switch (functionName)
            {
                case "Metric.SaveWidget":
                    // The dictionary indexer throws if a code is absent, so every key used below
                    // must be declared in the SaveWidget field list.
                    var metricField = fields["ddlMetricType"];
                    // The returned metric is used without a null check.
                    var moduleMetric = MetricsManager.Instance.GetModuleMetric(metricField.StringValue);
                    // Only Regular metrics require a period and a date-time field. Other metric
                    // types leave both optional.
                    if (moduleMetric.MetricType == MetricTypes.Regular)
                    {
                        var periodField = fields["ddlPeriodType"];
                        periodField.IsRequired = true;
                        TimeSpanPeriodType periodValue;
                        // If the period cannot be parsed it becomes null, so an invalid or missing
                        // period never makes the shift or the comparison fields required.
                        var periodType = periodField.TryEnumValue<TimeSpanPeriodType>(out periodValue)
                            ? periodValue
                            : (TimeSpanPeriodType?)null;
                        // TillNow and AllTime need no shift or comparison. Any other period type
                        // requires the shift, and also requires the comparison settings and view
                        // when the comparison box is checked.
                        if (periodType != null &&
                            periodType != TimeSpanPeriodType.TillNow &&
                            periodType != TimeSpanPeriodType.AllTime)
                        {
                            fields["ctrlPeriodShiftSize"].IsRequired = true;

                            var compare = fields["chbCompareWithPreviousPeriod"];
                            // BoolValue.Value is read only after IsValid is true.
                            if (compare.IsValid && compare.BoolValue.Value)
                            {
                                fields["ddlCompareSettings"].IsRequired = true;
                                fields["ddlCompareView"].IsRequired = true;
                            }
                        }
                        fields["ddlDateTimeParam"].IsRequired = true;
                    }

                    AggregatorTypes aggValue;
                    var aggType = fields["ddlAggType"].TryEnumValue<AggregatorTypes>(out aggValue)
                        ? aggValue
                        : (AggregatorTypes?)null;
                    // Aggregators other than Count and SQL need a column, and SQL needs an
                    // expression instead. For example, Count requires neither, SQL requires only
                    // txtSqlFunction, and an unparsed aggregator requires neither.
                    if (aggType != null && aggType != AggregatorTypes.Count && aggType != AggregatorTypes.SQL)
                        fields["ddlAggColumn"].IsRequired = true;
                    if (aggType == AggregatorTypes.SQL)
                        fields["txtSqlFunction"].IsRequired = true;

                    // The min and max values are required only when the borders box is checked and
                    // valid.
                    var borders = fields["chbBorders"];
                    if (borders.IsValid && borders.BoolValue.Value)
                    {
                        fields["ctrlMinMediumValue"].IsRequired = true;
                        fields["ctrlMaxMediumValue"].IsRequired = true;
                    }
                    
                    // Executor type 1 means roles and 2 means users, the same values that
                    // SaveWidget uses to choose the target lists. Other values add no requirement.
                    var execType = fields["ddlExecutorType"];
                    if (execType.IsValid)
                    {
                        switch (execType.IntValue.Value)
                        {
                            case 1:
                                var roleField = fields["ctrlDictsRoles"];
                                roleField.IsRequired = true;
                                // An empty list marks the field as an error and returns from the
                                // method immediately.
                                if (roleField.LstStringValue.Count() == 0)
                                {
                                    roleField.State = FieldValidStates.Error;
                                    roleField.ErrorCode = ValidErrorCodes.notCorrectFormat;
                                    roleField.ErrorDesription = "Необходимо задать роли";
                                    return;
                                }
                                break;
                            case 2:
                                var userIdsField = fields["lstUsers"];
                                userIdsField.IsRequired = true;
                                if (userIdsField.LstLongValue.Count == 0)
                                {
                                    userIdsField.State = FieldValidStates.Error;
                                    userIdsField.ErrorCode = ValidErrorCodes.notCorrectFormat;
                                    userIdsField.ErrorDesription = "Необходимо задать пользователей";
                                    return;
                                }
                                break;
                        }
                    }

                    break;
                // Deletion has no rules that depend on more than one field.
                case "Metric.DeleteWidget":
                    break;
                default:
                    throw new NotImplementedException(
                        "Не найдена реализация для функции: " + functionName);
            }
        }
    }
}
