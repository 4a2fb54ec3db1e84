using System;
using System.Collections.Generic;
using Tortalor.Aquilon2.Core;

namespace DRADELIN.Base.Metrics.Contracts
{
    /// <summary>Фильтр метрик</summary>
    /// <typeparam name="TFilter">Тип создаваемого фильтра</typeparam>
    public interface IMetricFilter<out TFilter> : IMetricFilter
    {
        /// <summary>Создает объект фильтра (стандартизированный запрос по умолчанию)</summary>
        /// <param name="userIdForFiltering">Id пользователя, для которого нужно создать фильтрацию</param>
        /// <param name="specialKey">Код особенной фильтрации</param>
        /// <param name="contextData">Контекстные данные для фильтрации</param> 
        /// <param name="contextMapRules">Правила связок для контекстных данных</param> 
        TFilter CreateFilter(
            long userIdForFiltering, 
            string userFilterField,
            string specialKey, 
            object contextData, 
            Dictionary<string, string> contextMapRules);

        /// <summary>Создает объект фильтра с ограничением по датам (стандартизированный запрос по умолчанию)</summary>
        /// <param name="userIdForFiltering">Id пользователя, для которого нужно создать фильтрацию</param>
        /// <param name="dateFrom">Дата начала</param>
        /// <param name="dateTo">Дата конца</param>
        /// <param name="slider">Слайдер</param> 
        /// <param name="specialKey">Код особенной фильтрации</param>
        /// <param name="contextData">Контекстные данные для фильтрации</param> 
        /// <param name="contextMapRules">Правила связок для контекстных данных</param> 
        TFilter CreateFilter(
            long userIdForFiltering, 
            string userFilterField,
            DateTime? dateFrom, 
            DateTime? dateTo, 
            string slider, 
            string specialKey, 
            object contextData,
            Dictionary<string, string> contextMapRules);
    }

    /// <summary>Фильтр метрик</summary>
    public interface IMetricFilter
    {
        /// <summary>Создает объект фильтра (стандартизированный запрос по умолчанию)</summary>
        /// <param name="userIdForFiltering">Id пользователя, для которого нужно создать фильтрацию</param>
        /// <param name="specialKey">Код особенной фильтрации</param>
        /// <param name="contextData">Контекстные данные для фильтрации</param> 
        /// <param name="contextMapRules">Правила связок для контекстных данных</param> 
        object CreateFilter(
            long userIdForFiltering,
            string userFilterField, 
            string specialKey, 
            object contextData,
            Dictionary<string, string> contextMapRules);

        /// <summary>Создает объект фильтра с ограничением по датам (стандартизированный запрос по умолчанию)</summary>
        /// <param name="userIdForFiltering">Id пользователя, для которого нужно создать фильтрацию</param>
        /// <param name="dateFrom">Дата начала</param>
        /// <param name="dateTo">Дата конца</param>
        /// <param name="slider">Слайдер</param> 
        /// <param name="specialKey">Код особенной фильтрации</param>
        /// <param name="contextData">Контекстные данные для фильтрации</param> 
        /// <param name="contextMapRules">Правила связок для контекстных данных</param> 
        object CreateFilter(
            long userIdForFiltering, 
            string userFilterField,
            DateTime? dateFrom,
            DateTime? dateTo,
            string slider, 
            string specialKey, 
            object contextData,
            Dictionary<string, string> contextMapRules);

        /// <summary>Строка данных фильтра</summary>
        string FilterDataString { get; set; }

        /// <summary>
        /// Builds a SQL where clause and fills parameters with the values it refers to; the caller
        /// passes an empty dictionary and then uses it with the query.
        /// </summary>
        string CreateWhereString(
            long userIdForFiltering,
            string userFilterField, 
            Dictionary<string, object> parameters, 
            string specialKey, 
            object contextData,
            Dictionary<string, string> contextMapRules);

        /// <summary>
        /// Date-bounded form; a null dateFrom or dateTo presumably leaves that side of the range
        /// open, and slider names a preset range.
        /// </summary>
        string CreateWhereString(
            long userIdForFiltering,
            string userFilterField, 
            Dictionary<string, object> parameters, 
            DateTime? dateFrom, 
            DateTime? dateTo, 
            string slider, 
            string specialKey, 
            object contextData,
            Dictionary<string, string> contextMapRules);

        /// <summary>Пользователь модуля - владелец фильтра</summary>
        User User { get; set; } 
    }
}
