/*
 * Builds widget-group and widget DTOs for a user's metric dashboard. Each public method first
 * loads the widget groups and their MetricData inside TransactionHelper.InTransaction, writing the
 * results into captured locals, and only after that call returns passes them to GetGroupDto or
 * GetWidgetDto. GetWidgetDto starts a ModuleMetric for the widget and computes the current value,
 * optionally a previous-period value with a difference or percentage, threshold colours and
 * per-group breakdowns. Every public entry point passes -1 as the filtering user id, meaning
 * unfiltered data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Metrics.Common;
using DRADELIN.Base.Metrics.Contracts;
using DRADELIN.Base.Metrics.Dal;
using DRADELIN.Base.Metrics.ModuleMetrics;
using DRADELIN.Base.Metrics.Periods;
using DRADELIN.Base.Metrics.Widgets;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Metrics;
using DRADELIN.Controls;

namespace DRADELIN.Base.Metrics.Processor
{
    /// <summary>
    /// Класс, осуществляющий расчет метрик: получение данных и группировок витрины
    /// </summary>
    public class MetricProcessor
    {
        /// <summary>
        /// Получить список всех групп виджетов, привязанных к данному пользователю,
        /// при необходимости - с расчетом данных
        /// </summary>
        /// <param name="user">Пользователь, для которого ищутся группы</param>
        /// <param name="loadData">Надо ли проводить расчет данных?</param>
        /// <param name="transaction">Транзакция</param>
        /// <returns>Перечень групп виджетов в формате DTO</returns>
        public static List<MetricGroupDto> GetUserGroupList(User user, bool loadData, IDbTransaction transaction = null)
        {
	        // The lambda assigns these captured locals; the values are read only after
	        // InTransaction returns.
	        List<WidgetsGroup> groups = new List<WidgetsGroup>();
	        Dictionary<long, MetricData> metricDataBuffer = new Dictionary<long, MetricData>();

	        TransactionHelper.InTransaction(t =>
	        {
		        groups = new WidgetsGroupsFactory().GetWidgetGroupsByUser(user.ID, t).ToList();

		        // Collects the metric ids of every widget in every group so all MetricData loads
		        // in one query; ToDictionary throws if two returned items share an Id.
		        IEnumerable<long> ids = groups.SelectMany(g => g.WidgetList.Select(w => w.MetricDataId));
		        metricDataBuffer = new MetricDataItemsFactory()
			        .GetByIds(ids, t)
			        .ToDictionary(x => x.Id, x => x);

	        }, transaction);

	        // The DTOs are built, and with loadData the metrics are calculated, after the
	        // transaction callback has finished.
	        return groups.Select(g => GetGroupDto(g, user, loadData, metricDataBuffer, -1)).ToList();
        }

        ///  <summary>
        ///  Получить значения по конкретной группе виджетов
        /// </summary>
        ///  <param name="user">Пользователь, для которого ищется группа</param>
        ///  <param name="widgetGroupId">id группы</param>
        ///  <param name="transaction">Транзакция</param>
        public static MetricGroupDto GetGroupData(User user, long widgetGroupId, IDbTransaction transaction = null)
        {
	        WidgetsGroup group = null;
	        Dictionary<long, MetricData> metricDataBuffer = new Dictionary<long, MetricData>();

	        TransactionHelper.InTransaction(t =>
	        {
		        // A null result means the group does not exist or is not available to this user;
		        // both cases throw.
		        group = new WidgetsGroupsFactory().GetSpecificWidgetGroup(user.ID, widgetGroupId, t)
		                ?? throw new Exception("Пользователю не доступна данная группа виджетов");

		        IEnumerable<long> ids = group.WidgetList.Select(w => w.MetricDataId);
		        metricDataBuffer = new MetricDataItemsFactory()
			        .GetByIds(ids, t)
			        .ToDictionary(x => x.Id, x => x);

	        }, transaction);

	        // This path always calculates data, unlike GetUserGroupList where loadData is the
	        // caller's choice.
	        return GetGroupDto(group, user, true, metricDataBuffer, -1);
        }

        /// <summary>
        /// Получить значения по конкретному виджету и конкретным параметрам расчета
        /// </summary>
        /// <param name="user">Пользователь, в контексте которого происходит расчет</param>
        /// <param name="widgetGroupId">id группы</param>
        /// <param name="widgetGuid">guid виджета в группе</param>
        /// <param name="diffType">тип расчета разницы с предыдущим периодом (-1: брать из настроек)</param>
        /// <param name="groupField">Поле группировки (пусто: брать из настроек)</param>
        /// <param name="transaction">Транзакция</param>
        public static MetricWidgetDto GetWidgetDto(User user, long widgetGroupId, string widgetGuid,
	        long diffType, string groupField, IDbTransaction transaction = null)
        {
	        WidgetsGroup group = null;
	        WidgetInfo widgetInfo = null;
	        MetricData metricData = null;

	        TransactionHelper.InTransaction(t =>
	        {
		        group = new WidgetsGroupsFactory()
			                .GetSpecificWidgetGroup(user.ID, widgetGroupId, t)
		                ?? throw new Exception("Пользователю не доступна данная группа виджетов");

		        // The widget is located by comparing its WidgetId string with the requested guid.
		        widgetInfo = group.WidgetList.FirstOrDefault(wi => wi.WidgetId == widgetGuid)
		                     ?? throw new Exception("В группе не найден виджет с данным кодом");

		        metricData = new MetricDataItemsFactory().GetById(widgetInfo.MetricDataId, t);
	        }, transaction);

	        // Если пришли ненулевые значения кастомных параметров - пересчитываем
	        if (diffType > -1)
	        {
		        // The number is cast straight to the enum and overrides the stored setting on the
		        // loaded widget object just before this calculation.
		        widgetInfo.DifferenceViewType = (DifferenceViewType)diffType;
	        }
	        if (string.IsNullOrEmpty(groupField) == false)
	        {
		        // The requested field replaces the whole grouping list, so the calculation groups
		        // by that single field.
		        metricData.GroupingData = new[] { groupField };
	        }

	        return GetWidgetDto(widgetInfo, true, metricData, user, -1);
        }

        #region Приватные методы

        /// <summary>
        /// Получить Dto группы со значениями метрик
        /// </summary>
        /// <param name="loadData">Рассчитывать данные?</param>
        /// <param name="userIdForFiltering">Пользователь для фильтрации данных (-1: без фильтрации)</param>
        private static MetricGroupDto GetGroupDto(WidgetsGroup widgetGroup, User user, bool loadData, Dictionary<long, MetricData> metricDataBuffer, long userIdForFiltering = -1)
        {
	        // Editing is allowed only for the group's owner, whose UserCode equals the requesting
	        // user's ID.
	        MetricGroupDto res = new MetricGroupDto
	        {
		        Id = widgetGroup.Id,
		        Name = widgetGroup.GroupName,
		        AllowEdit = widgetGroup.UserCode == user.ID,
		        Widgets = new List<MetricWidgetDto>()
	        };

	        foreach (WidgetInfo wInfo in widgetGroup.WidgetList)
	        {
		        // When the buffer has no entry, metricData stays null: GroupField then becomes ""
		        // and, with loadData, GetWidgetDto throws.
		        metricDataBuffer.TryGetValue(wInfo.MetricDataId, out MetricData metricData);
		        MetricWidgetDto wi = GetWidgetDto(wInfo, loadData, metricData, user, userIdForFiltering);
		        res.Widgets.Add(wi);
	        }
	        return res;
        }

        /// <summary>
        /// Сформировать Dto виджета на базе объекта WidgetInfo с расчетом (опционально)
        /// по общему алгоритму текущего / предыдущего периода
        /// </summary>
        /// <param name="widgetInfo">Сведения о виджете с библиотеки</param>
        /// <param name="loadData">Рассчитывать данные?</param>
        /// <param name="metricData">Сведения о метрике с библиотеке</param>
        /// <param name="userIdForFiltering">Пользователь для фильтрации данных (-1: без фильтрации)</param>
        private static MetricWidgetDto GetWidgetDto(WidgetInfo widgetInfo, bool loadData, MetricData metricData, User user, long userIdForFiltering = -1)
        {
	        // GroupField holds the first grouping field, or "" when there is no metric data or no
	        // grouping.
	        MetricWidgetDto widget = new MetricWidgetDto
	        {
		        MetricId = widgetInfo.MetricDataId,
		        WidgetGuid = widgetInfo.WidgetId,
		        Name = widgetInfo.WidgedName,
		        GroupField = metricData?.GroupingData?.FirstOrDefault() ?? "",
		        WidgetInfoFull = widgetInfo,
		        DiffViewType = widgetInfo.DifferenceViewType
	        };

	        if (loadData)
	        {
		        if (metricData == null)
		        {
			        // Calculation needs the metric definition, so a missing one fails here before
			        // any metric is initialised.
			        throw new NullReferenceException(nameof(metricData));
		        }

		        // Инициализация метрики
		        ModuleMetric metric = MetricsManager.Instance.InitNewMetric(metricData, user);

		        // Выполнение расчета метрик
		        IScalar currValue = null;
		        IScalar prevValue = null;
		        List<Tuple<IScalar, List<string>>> groupsValue = new List<Tuple<IScalar, List<string>>>();
		        string currPresentationDetail = "";
		        string prevPresentationDetail = "";

		        // Instant metrics are calculated without a date range; Regular metrics use the
		        // widget's ActualDates start and end, and only they receive a period description.
		        if (metric.MetricType == MetricTypes.Instant)
		        {
			        currValue = metric.Calculate(userIdForFiltering);
			        groupsValue = metric.CalculateGroups(userIdForFiltering);
		        }
		        else if (metric.MetricType == MetricTypes.Regular)
		        {
			        currValue = metric.Calculate(userIdForFiltering, widgetInfo.ActualDates.Item1, widgetInfo.ActualDates.Item2);
			        groupsValue = metric.CalculateGroups(userIdForFiltering, widgetInfo.ActualDates.Item1, widgetInfo.ActualDates.Item2);

			        // The detail text is the period type's display name, a line break, then the
			        // actual period info.
			        currPresentationDetail = PeriodsHelper.ToBaseViewRepresentation(widgetInfo.PeriodType)
			                                 + Environment.NewLine + widgetInfo.ActualPeriodInfo;
		        }

		        // Рассчитываем значение за прошлый период
		        if (widgetInfo.CompareWithPrevPeriod && metric.MetricType == MetricTypes.Regular)
		        {
			        // The previous period's end is its start plus Item2; with a 30-day length it
			        // ends exactly 30 days after it starts.
			        WidgetInfo prevInfo = widgetInfo.GetWidgetPrevPeriod();
			        var prevPeriod = prevInfo.Period;
			        var widgetActualPeriodPrev = new Tuple<DateTime, DateTime>(prevPeriod.Item1,
				        prevPeriod.Item1 + prevPeriod.Item2);

			        prevValue = metric.Calculate(userIdForFiltering, widgetActualPeriodPrev.Item1, widgetActualPeriodPrev.Item2);
			        prevPresentationDetail = PeriodsHelper.ToBaseViewRepresentation(prevInfo.PeriodType)
			                                 + Environment.NewLine+ prevInfo.ActualPeriodInfo;
		        }

		        // Определение показателей
		        decimal inputCurrValue = currValue?.GetValue<decimal>() ?? 0;
		        // The current value starts in the neutral System colour, which the threshold check
		        // below may replace.
		        widget.CurrentValue = new FieldViewDto
		        {
			        Code = "Current",
			        Value = currValue.Presentation,
			        SystemColor = DataValueTypes.System,
			        Detailing = currPresentationDetail,
		        };

		        // Закрашиваем значение
		        // - их два:  для нормальных и для разниц
		        if (widgetInfo.MaxMediumBorder != decimal.MaxValue)
		        {
			        // A MaxMediumBorder of decimal.MaxValue turns colouring off. Otherwise, with
			        // Min 10 and Max 20, a value of 5 is Good, 25 is Critical, and 10, 15 or 20
			        // are Warning, because both borders are inclusive.
			        if (inputCurrValue < widgetInfo.MinMediumBorder)
			        {
				        widget.CurrentValue.SystemColor = DataValueTypes.Good;
			        }
			        else if (inputCurrValue > widgetInfo.MaxMediumBorder)
			        {
				        widget.CurrentValue.SystemColor = DataValueTypes.Critical;
			        }
			        else
			        {
				        widget.CurrentValue.SystemColor = DataValueTypes.Warning;
			        }
		        }

		        // Выведем второе значение
		        if (prevValue != null)
		        {
			        widget.PreviousValue = new FieldViewDto
			        {
				        Code = "Previous",
				        SystemColor = DataValueTypes.System,
				        Detailing = prevPresentationDetail,
			        };

			        decimal inputPrevValue = prevValue.GetValue<decimal>();
			        // The difference is current minus previous, and both the display and the
			        // colouring below use it.
			        IScalar prevDifference = currValue.Substract(prevValue);

			        switch (widgetInfo.DifferenceViewType)
			        {
				        case DifferenceViewType.SimpleValue:
					        // SimpleValue shows the previous period's value unchanged.
					        widget.PreviousValue.Value = prevValue.Presentation;
					        break;
				        case DifferenceViewType.DifferenceValue:
					        inputPrevValue = prevDifference.GetValue<decimal>();
					        // Only a positive difference gets a leading "+"; zero and negative
					        // values use the difference's own presentation.
					        widget.PreviousValue.Value = (inputPrevValue > 0 ? "+" : "") + prevDifference.Presentation;
					        break;
				        case DifferenceViewType.DifferencePercent:
					        // With a zero base a percentage cannot be computed, so any change
					        // shows as ±100; no change shows 0.
					        if (prevValue.GetValue<decimal>() == 0)
					        {
						        inputPrevValue = prevDifference.GetValue<decimal>() > 0 ? 100
							        : prevDifference.GetValue<decimal>() < 0 ? -100 : 0;
					        }
					        else
					        {
						        decimal prevVal = prevValue.GetValue<decimal>();
						        decimal currVal = currValue.GetValue<decimal>();
						        decimal difference = prevDifference.GetValue<decimal>();

						        // Значения за прошлый и текущий периоды могут иметь разные знаки
						        if (prevVal * currVal > 0)
						        {
							        // Same signs: prev 50 and curr 75 give 25 / 50 * 100 =
							        // +50.00%; prev -50 and curr -25 give a difference of 25, so
							        // also +50%.
							        inputPrevValue = (difference / Math.Abs(prevVal)) * 100;
						        }
						        else
						        {
							        // Opposite signs, or a current value of zero: prev -20 and
							        // curr 10 give (20 + 10) / 20 * 100 = 150, made positive
							        // because curr > prev; prev 40 and curr 0 give 100, made
							        // negative, so -100.
							        inputPrevValue = (Math.Abs(prevVal) + Math.Abs(currVal)) / Math.Abs(prevVal) * 100;
							        inputPrevValue *= currVal > prevVal ? 1 : -1;
						        }
					        }

					        // F2 rounds to two decimals and uses the current culture's decimal
					        // separator.
					        widget.PreviousValue.Value = (inputPrevValue > 0 ? "+" : "") + inputPrevValue.ToString("F2") + "%";
					        break;
			        }

			        // Закрашиваем разницы желательными цветами
			        if (widgetInfo.CompareDetailedSettings != 0)
			        {
				        // The sign of CompareDetailedSettings marks which direction is bad: when
				        // positive, growth is Critical; when negative, decline is Critical; every
				        // other case, including a zero difference, is Good.
				        if ((widgetInfo.CompareDetailedSettings > 0 && prevDifference.GetValue<decimal>() > 0)
				            || (widgetInfo.CompareDetailedSettings < 0 && prevDifference.GetValue<decimal>() < 0))
				        {
					        widget.PreviousValue.SystemColor = DataValueTypes.Critical;
				        }
				        else
				        {
					        widget.PreviousValue.SystemColor = DataValueTypes.Good;
				        }
			        }

			        // Lists every DifferenceViewType keyed by its int value with its display name,
			        // so the client can offer other views; this happens only when a previous value
			        // exists.
			        widget.AppliableDiffViewType = Enum
				        .GetValues(typeof(DifferenceViewType))
				        .Cast<DifferenceViewType>()
				        .ToDictionary(x => (int)x, x => WidgetsViewHelper.ToBaseViewRepresentation(x));
		        }

		        // Переносим данные о подгруппировках
		        if (groupsValue.All(g => g.Item2 != null))
		        {
			        // Groups are ranked by value, highest first, and numbered GroupDetail_0,
			        // GroupDetail_1 and so on; each title is the group's first label or "". All()
			        // on an empty list is true, so with no groups this yields an empty list and
			        // still sets AppliableGrouping.
			        widget.GroupDetails = groupsValue
				        .OrderByDescending(g => g.Item1.GetValue<decimal>())
				        .Select((g, i) => new FieldViewDto
				        {
					        Code = $"GroupDetail_{i}",
					        Title = g.Item2.FirstOrDefault() ?? "",
					        Value = g.Item1.Presentation
				        })
				        .ToList();

			        widget.AppliableGrouping = metric.AppliableGroupings;
		        }

		        // DataLoaded is set only on the calculation path, so widgets built without
		        // loadData keep its default value.
		        widget.DataLoaded = true;
	        }
	        return widget;
        }
        #endregion
    }
}
