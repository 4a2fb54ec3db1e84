/*
 * Keeps a registry of metric templates keyed by each template's Id, each paired with the factory
 * delegate that produced it. RegisterMetric calls the factory once to get the template and its
 * key. CreateNewMetric checks the template's access level against the user and then calls the same
 * factory again for a fresh instance. The InitNewMetric overloads build on it and fill the new
 * metric from a database record, a MetricData object, or another metric's settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Metrics.Dal;

namespace DRADELIN.Base.Metrics.ModuleMetrics
{
    public class MetricsManager
    {
        private static MetricsManager _instance;
        /// <summary>
        /// Created lazily on first access, with no locking.
        /// </summary>
        public static MetricsManager Instance => _instance ?? (_instance = new MetricsManager());
        /// <summary>
        /// Item1 is the template used for listing and access checks; Item2 builds new instances.
        /// </summary>
        private readonly Dictionary<string, System.Tuple<ModuleMetric, Func<ModuleMetric>>> _metrics = 
            new Dictionary<string, System.Tuple<ModuleMetric, Func<ModuleMetric>>>();

        private MetricsManager(){}

        /// <summary>
        /// Пользовательский контроллер не имеет право использовать этот метод
        /// </summary>
        public void RegisterMetric(Func<ModuleMetric> instanciator)
        {
            if (instanciator == null)
            {
                throw new ArgumentNullException(nameof(instanciator));
            }

            var metrica = instanciator();
            if (metrica == null) throw new ArgumentException("null == metric");
            // Dictionary.Add throws if a metric with the same Id is already registered, so
            // duplicate ids fail here.
            _metrics.Add(metrica.Id, new System.Tuple<ModuleMetric, Func<ModuleMetric>>(metrica, instanciator));
        }

        public IEnumerable<ModuleMetric> MetricTemplates => _metrics.Select(p => p.Value.Item1);

        public ModuleMetric CreateNewMetric(string id, User user)
        {
            if (!_metrics.ContainsKey(id))
            {
                throw new Exception("метрика с указанным ID не загружена: " + id);
            }

            var template = _metrics[id].Item1;
            // A null user skips the check, so access is granted.
            if (user != null && !template.CheckAccessLevel(user)) //если пользователя нет, то доступ всегда есть
            {
                throw new UnauthorizedAccessException();
            }

            // Returns a new instance from the factory, not the stored template.
            return _metrics[id].Item2();
        }

        /// <summary>
        /// Инициализация новой метрики по записи из БД 
        /// </summary>
        /// <exception cref="Exception"></exception>
        /// <exception cref="UnauthorizedAccessException"></exception>
        public ModuleMetric InitNewMetric(long dataId, User user, IDbTransaction transaction = null)
        {
            // The record's MetricClassId selects which registered factory builds the metric.
            var metricData = new MetricDataItemsFactory().GetById(dataId, transaction);
            var result = CreateNewMetric(metricData.MetricClassId, user);
            result.SetMetricData(metricData, user);
            return result;
        }

        public ModuleMetric InitNewMetric(MetricData metricData, User user)
        {
            var result = CreateNewMetric(metricData.MetricClassId, user);
            result.SetMetricData(metricData, user);
            return result;
        }

        public ModuleMetric InitNewMetric(ModuleMetric template, User user)
        {
            if (template == null)
            {
                throw new ArgumentNullException(nameof(template));
            }

            var result = CreateNewMetric(template.Id, user);
            // Groupings and ScalarExtractor are assigned directly, while the filter is reapplied
            // from its data string, or from an empty string when the template has none.
            result.Groupings = template.Groupings;
            result.SetFilter(template.Filter?.FilterDataString ?? String.Empty, user);
            result.ScalarExtractor = template.ScalarExtractor;
            return result;
        }

        public ModuleMetric GetModuleMetric(string metricId)
        {
            if (!_metrics.TryGetValue(metricId, out System.Tuple<ModuleMetric, Func<ModuleMetric>> result))
            {
                throw new Exception($"Не найдена метрика с кодом {metricId}");
            }

            // Returns the stored template itself, with no access check.
            return result.Item1;
        }
    }
}
