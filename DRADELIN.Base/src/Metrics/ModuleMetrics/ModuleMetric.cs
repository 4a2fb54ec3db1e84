using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Metrics.Common;
using DRADELIN.Base.Metrics.Contracts;
using DRADELIN.Base.Metrics.Dal;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users;

namespace DRADELIN.Base.Metrics.ModuleMetrics
{
    /// <summary>
    /// Метрика модуля: агрегат (количество, сумма, среднее, минимум, максимум или своё выражение)
    /// по таблице модуля с фильтром метрики, за период по полю даты или на текущий момент, целиком
    /// или в разрезе группировок. Наследники задают таблицу, ключи группировок, колонки и их
    /// представление; фильтр строит TMetricFilter.
    /// </summary>
    public abstract class ModuleMetric : IRegularMetric, IInstantMetric
    {
        /// <summary>
        /// Ключ поля даты "текущий момент": метрика считается без периода.
        /// </summary>
        public const string NowDateKey = "NOW_DATE_KEY";

        #region Описание метрики

        public abstract string Id { get; }

        public abstract string PresentationName { get; }

        /// <summary>
        /// Модуль, на данных которого построена метрика (его фильтр и права доступа).
        /// </summary>
        public abstract string AppliableModuleId { get; }

        public abstract string ModuleListId { get; }

        /// <summary>
        /// Ключи группировок и их названия.
        /// </summary>
        public virtual Dictionary<string, string> AppliableGroupings { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Поля, по которым метрика ограничивается сотрудником, и их названия.
        /// </summary>
        public virtual Dictionary<string, string> UserFilterFields { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Колонки для агрегатов: название, тип значения, представление.
        /// </summary>
        public virtual Dictionary<string, Tuple<string, Type, IPresenter>> AppliableColumnScalars { get; } =
            new Dictionary<string, Tuple<string, Type, IPresenter>>();

        /// <summary>
        /// Поля даты, по которым берётся период, и их названия.
        /// </summary>
        public virtual Dictionary<string, string> AppliableDateTimeMetricFields { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Соответствие ключей фильтра метрики полям фильтра модуля.
        /// </summary>
        public virtual Dictionary<string, string> MapMetricFilterToModuleFilter => new Dictionary<string, string>();

        /// <summary>
        /// Правила переноса фильтра из контекста (модуль, поле) в фильтр метрики.
        /// </summary>
        public virtual Dictionary<Tuple<string, string>, Dictionary<string, string>> AppliableContextFilterMapRules { get; } =
            new Dictionary<Tuple<string, string>, Dictionary<string, string>>();

        /// <summary>
        /// Превращает объект строки метрики в DTO списка модуля; по умолчанию объект как есть.
        /// </summary>
        public virtual Func<IBaseObject, IBaseObject> ToDtoExtractor => obj => obj;

        #endregion

        #region Настройки экземпляра

        /// <summary>
        /// Ключи текущих группировок.
        /// </summary>
        public List<string> Groupings { get; set; } = new List<string>();

        /// <summary>
        /// Что считать; без настройки - количество записей.
        /// </summary>
        public ScalarData ScalarExtractor { get; set; }

        private string _metricDateTimeField;

        /// <summary>
        /// Ключ поля даты периода; без настройки - поле-источник метрики.
        /// </summary>
        public string MetricDateTimeField
        {
            get { return string.IsNullOrEmpty(_metricDateTimeField) ? MetricSourceKey : _metricDateTimeField; }
            set { _metricDateTimeField = value; }
        }

        private string _userFilterField;

        /// <summary>
        /// Поле, по которому метрика ограничивается сотрудником (ключ UserFilterFields); без
        /// настройки - первое из них.
        /// </summary>
        public string UserFilterField
        {
            get { return _userFilterField ?? UserFilterFields.Keys.FirstOrDefault(); }
            set { _userFilterField = value; }
        }

        /// <summary>
        /// Особый режим фильтра (например, PaysMetricFilter.ProfitSpecialKey).
        /// </summary>
        public string SpecialKey { get; set; }

        /// <summary>
        /// Данные контекста, в котором открыта метрика (например, филиалы).
        /// </summary>
        public object ContextData { get; set; }

        /// <summary>
        /// Метрика на текущий момент (поле даты "текущий момент") или за период.
        /// </summary>
        public MetricTypes MetricType => MetricDateTimeField == NowDateKey ? MetricTypes.Instant : MetricTypes.Regular;

        /// <summary>
        /// Фильтр метрики.
        /// </summary>
        public abstract IMetricFilter Filter { get; }

        /// <summary>
        /// Задаёт фильтр метрики из сохранённой строки данных фильтра.
        /// </summary>
        public abstract void SetFilter(string filterDataString, User user);

        /// <summary>
        /// Применяет сохранённые настройки метрики: агрегат, группировки, поле даты, фильтр.
        /// </summary>
        public void SetMetricData(MetricData metricData, User user)
        {
            ScalarExtractor = metricData.ScalarData;
            Groupings = metricData.GroupingData?.Where(x => !string.IsNullOrEmpty(x)).ToList() ?? new List<string>();
            MetricDateTimeField = metricData.DateTimeFieldString;
            SetFilter(metricData.FilterData, user);
        }

        /// <summary>
        /// Метрика доступна пользователю, у которого есть доступ к её модулю.
        /// </summary>
        public bool CheckAccessLevel(User user)
        {
            return user != null && user.GetModuleFunctionsAccessLevel(AppliableModuleId) > CommonPermitionLevels.None;
        }

        #endregion

        #region Источник данных

        /// <summary>
        /// Таблица, по которой считается метрика.
        /// </summary>
        protected abstract string TableNameString { get; }

        /// <summary>
        /// Ключ поля даты по умолчанию.
        /// </summary>
        protected virtual string MetricSourceKey { get; } = "";

        /// <summary>
        /// Даты в таблице хранятся в UTC: границы периода переводятся в UTC.
        /// </summary>
        protected virtual bool IsMetricSourceUtc { get; } = true;

        /// <summary>
        /// Колонка идентификатора записи (для count и списка записей).
        /// </summary>
        protected abstract string ItemIdFieldString { get; }

        /// <summary>
        /// Колонка по ключу; по умолчанию ключ и есть имя колонки.
        /// </summary>
        protected virtual string MapFieldByKey(string key)
        {
            return key;
        }

        /// <summary>
        /// Выражение группировки по ключу; параметры выражения добавляются в parameters.
        /// </summary>
        protected virtual string MapGroupByKey(string key, Dictionary<string, object> parameters)
        {
            return MapFieldByKey(key);
        }

        /// <summary>
        /// Выражение агрегируемой колонки по ключу; параметры выражения добавляются в parameters.
        /// </summary>
        protected virtual string MapScalarKeyToColumn(string key, Dictionary<string, object> parameters)
        {
            return MapFieldByKey(key);
        }

        /// <summary>
        /// Колонка даты периода.
        /// </summary>
        protected virtual string MetricDateTimeFieldString => MapFieldByKey(MetricDateTimeField);

        /// <summary>
        /// Название группы по её значению.
        /// </summary>
        protected virtual string MapGroupPresentation(string key, object group)
        {
            return group == null || group is DBNull ? "" : group.ToString();
        }

        /// <summary>
        /// Условие WHERE фильтра метрики (без периода или за период); параметры - в parameters.
        /// </summary>
        protected abstract string CreateWhereString(long userIdForFiltering, Dictionary<string, object> parameters, DateTime? dateFrom, DateTime? dateTo, bool withPeriod);

        #endregion

        #region Расчёт

        public IScalar Calculate(long userIdForFiltering)
        {
            return CalculateScalar(userIdForFiltering, null, null, false);
        }

        public IScalar Calculate(long userIdForFiltering, DateTime from, DateTime to)
        {
            return CalculateScalar(userIdForFiltering, from, to, true);
        }

        public List<Tuple<IScalar, List<string>>> CalculateGroups(long userIdForFiltering)
        {
            return CalculateGroups(userIdForFiltering, null, null, false);
        }

        public List<Tuple<IScalar, List<string>>> CalculateGroups(long userIdForFiltering, DateTime from, DateTime to)
        {
            return CalculateGroups(userIdForFiltering, from, to, true);
        }

        public IEnumerable<SingleMetricDataItem> CalculateItems(long userIdForFiltering)
        {
            return CalculateItems(userIdForFiltering, null, null, false);
        }

        public IEnumerable<SingleMetricDataItem> CalculateItems(long userIdForFiltering, DateTime from, DateTime to)
        {
            return CalculateItems(userIdForFiltering, from, to, true);
        }

        /// <summary>
        /// Значения по отрезкам периода: отрезки по value единиц unit от from, сдвинутого на
        /// startDateShift; последний отрезок обрезается по to.
        /// </summary>
        public Dictionary<DateTime, IScalar> CalculateList(long userIdForFiltering, DateTime from, DateTime to, DateTimeSqlRoundUnits unit, long value, TimeSpan startDateShift)
        {
            return GetIntervals(from, to, unit, value, startDateShift)
                .ToDictionary(x => x.Item1, x => Calculate(userIdForFiltering, x.Item1, x.Item2));
        }

        public Dictionary<DateTime, List<Tuple<IScalar, List<string>>>> CalculateListGroups(long userIdForFiltering, DateTime from, DateTime to, DateTimeSqlRoundUnits unit, long value, TimeSpan startDateShift)
        {
            return GetIntervals(from, to, unit, value, startDateShift)
                .ToDictionary(x => x.Item1, x => CalculateGroups(userIdForFiltering, x.Item1, x.Item2));
        }

        private static IEnumerable<Tuple<DateTime, DateTime>> GetIntervals(DateTime from, DateTime to, DateTimeSqlRoundUnits unit, long value, TimeSpan startDateShift)
        {
            if (value <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value));
            }

            var start = from + startDateShift;
            while (start < to)
            {
                var end = AddUnits(start, unit, value);
                yield return Tuple.Create(start, end < to ? end : to);
                start = end;
            }
        }

        private static DateTime AddUnits(DateTime date, DateTimeSqlRoundUnits unit, long value)
        {
            switch (unit)
            {
                case DateTimeSqlRoundUnits.Second: return date.AddSeconds(value);
                case DateTimeSqlRoundUnits.Minute: return date.AddMinutes(value);
                case DateTimeSqlRoundUnits.Hour: return date.AddHours(value);
                case DateTimeSqlRoundUnits.Day: return date.AddDays(value);
                case DateTimeSqlRoundUnits.Month: return date.AddMonths((int)value);
                default: return date.AddYears((int)value);
            }
        }

        /// <summary>
        /// Выражение агрегата и тип/представление его значения.
        /// </summary>
        private string GetScalarExpression(Dictionary<string, object> parameters, out Type type, out IPresenter presenter)
        {
            type = typeof(long);
            presenter = null;
            var scalar = ScalarExtractor;
            if (scalar == null || scalar.AggregatorType == AggregatorTypes.Count)
            {
                return "COUNT(" + ItemIdFieldString + ")";
            }

            Tuple<string, Type, IPresenter> column = null;
            if (!string.IsNullOrEmpty(scalar.AggregationKey))
            {
                AppliableColumnScalars.TryGetValue(scalar.AggregationKey, out column);
            }
            type = column?.Item2 ?? typeof(double);
            presenter = column?.Item3;

            if (scalar.AggregatorType == AggregatorTypes.SQL)
            {
                return scalar.SqlFunction;
            }

            if (column == null)
            {
                throw new InvalidOperationException("Метрика " + Id + " не поддерживает колонку " + scalar.AggregationKey);
            }

            var expression = MapScalarKeyToColumn(scalar.AggregationKey, parameters);
            switch (scalar.AggregatorType)
            {
                case AggregatorTypes.Sum: return "SUM(" + expression + ")";
                case AggregatorTypes.Avg: return "AVG(" + expression + ")";
                case AggregatorTypes.Min: return "MIN(" + expression + ")";
                default: return "MAX(" + expression + ")";
            }
        }

        private string GetWhere(long userIdForFiltering, Dictionary<string, object> parameters, DateTime? from, DateTime? to, bool withPeriod)
        {
            if (withPeriod && IsMetricSourceUtc)
            {
                from = from?.ToUniversalTime();
                to = to?.ToUniversalTime();
            }
            var where = CreateWhereString(userIdForFiltering, parameters, from, to, withPeriod);
            return string.IsNullOrWhiteSpace(where) ? "" : " WHERE " + where;
        }

        private IScalar CalculateScalar(long userIdForFiltering, DateTime? from, DateTime? to, bool withPeriod)
        {
            var parameters = new Dictionary<string, object>();
            Type type;
            IPresenter presenter;
            var sql = "SELECT " + GetScalarExpression(parameters, out type, out presenter) + " FROM " + TableNameString
                      + GetWhere(userIdForFiltering, parameters, from, to, withPeriod);

            var value = Execute(sql, parameters, cmd => cmd.ExecuteScalar());
            return new ScalarFactory().CreateScalar(value, type, presenter);
        }

        private List<Tuple<IScalar, List<string>>> CalculateGroups(long userIdForFiltering, DateTime? from, DateTime? to, bool withPeriod)
        {
            var groupings = (Groupings ?? new List<string>()).Where(x => AppliableGroupings.ContainsKey(x)).ToList();
            if (groupings.Count == 0)
            {
                return new List<Tuple<IScalar, List<string>>>();
            }

            var parameters = new Dictionary<string, object>();
            Type type;
            IPresenter presenter;
            var scalarExpression = GetScalarExpression(parameters, out type, out presenter);
            var groupExpressions = groupings.Select(x => MapGroupByKey(x, parameters)).ToList();
            var sql = "SELECT " + scalarExpression
                      + string.Concat(groupExpressions.Select((x, i) => ", " + x + " AS g" + i))
                      + " FROM " + TableNameString
                      + GetWhere(userIdForFiltering, parameters, from, to, withPeriod)
                      + " GROUP BY " + string.Join(", ", groupExpressions);

            return Execute(sql, parameters, cmd =>
            {
                var result = new List<Tuple<IScalar, List<string>>>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var scalar = new ScalarFactory().CreateScalar(reader.GetValue(0), type, presenter);
                        var titles = groupings.Select((key, i) => MapGroupPresentation(key, reader.GetValue(i + 1))).ToList();
                        result.Add(Tuple.Create(scalar, titles));
                    }
                }
                return result;
            });
        }

        private List<SingleMetricDataItem> CalculateItems(long userIdForFiltering, DateTime? from, DateTime? to, bool withPeriod)
        {
            var parameters = new Dictionary<string, object>();
            var scalar = ScalarExtractor;
            Tuple<string, Type, IPresenter> column = null;
            var hasColumn = scalar != null && scalar.AggregatorType != AggregatorTypes.Count && scalar.AggregatorType != AggregatorTypes.SQL
                            && !string.IsNullOrEmpty(scalar.AggregationKey) && AppliableColumnScalars.TryGetValue(scalar.AggregationKey, out column);
            var valueExpression = hasColumn ? MapScalarKeyToColumn(scalar.AggregationKey, parameters) : "1";
            var timeColumn = MetricDateTimeField == NowDateKey || string.IsNullOrEmpty(MetricDateTimeField) ? null : MetricDateTimeFieldString;

            var sql = "SELECT " + ItemIdFieldString + ", " + valueExpression + ", " + (timeColumn ?? "NULL")
                      + " FROM " + TableNameString
                      + GetWhere(userIdForFiltering, parameters, from, to, withPeriod);

            return Execute(sql, parameters, cmd =>
            {
                var result = new List<SingleMetricDataItem>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var time = reader.GetValue(2);
                        result.Add(new SingleMetricDataItem
                        {
                            Id = Convert.ToInt64(reader.GetValue(0)),
                            Value = new ScalarFactory().CreateScalar(reader.GetValue(1), hasColumn ? column.Item2 : typeof(long), column?.Item3),
                            ItemTime = time is DateTime dt ? dt : DateTime.MinValue
                        });
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// Runs the built SQL with its parameters in a transaction and reads the result.
        /// </summary>
        protected virtual T Execute<T>(string sql, Dictionary<string, object> parameters, Func<SqlCommand, T> read)
        {
            return TransactionHelper.InTransaction(t =>
            {
                using (var cmd = new SqlCommand(sql, (SqlConnection)t.Connection) { Transaction = (SqlTransaction)t })
                {
                    foreach (var parameter in parameters)
                    {
                        cmd.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                    }
                    return read(cmd);
                }
            });
        }

        #endregion
    }

    /// <summary>
    /// Метрика с фильтром TMetricFilter, который строит фильтр фабрики модуля TFilter.
    /// </summary>
    public abstract class ModuleMetric<TMetricFilter, TFilter> : ModuleMetric
        where TMetricFilter : IMetricFilter<TFilter>, new()
    {
        private TMetricFilter _filter = new TMetricFilter();

        public override IMetricFilter Filter => _filter;

        public override void SetFilter(string filterDataString, User user)
        {
            _filter = new TMetricFilter
            {
                FilterDataString = filterDataString,
                User = user
            };
        }

        /// <summary>
        /// Без периода (или для "текущего момента") фильтр строится без дат; иначе период
        /// задаётся по ключу поля даты.
        /// </summary>
        protected override string CreateWhereString(long userIdForFiltering, Dictionary<string, object> parameters, DateTime? dateFrom, DateTime? dateTo, bool withPeriod)
        {
            if (!withPeriod || MetricDateTimeField == NowDateKey || string.IsNullOrEmpty(MetricDateTimeField))
            {
                return _filter.CreateWhereString(userIdForFiltering, UserFilterField, parameters, SpecialKey, ContextData, MapMetricFilterToModuleFilter);
            }

            return _filter.CreateWhereString(userIdForFiltering, UserFilterField, parameters, dateFrom, dateTo, MetricDateTimeField, SpecialKey,
                ContextData, MapMetricFilterToModuleFilter);
        }
    }
}
