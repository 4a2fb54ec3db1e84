/*
 * Offers helpers that work on base objects of any type: loading and saving go through a fresh
 * BaseObjectsFactory each call, while paging and sorting are extension methods that recognise
 * TaskFilter, MyTaskFilter and core Query at run time and set each one's own fields. Both filter
 * helpers return the same instance, so they can be chained, and leave filters of other types
 * unchanged. The remaining extensions map enum values to fixed display titles with a fallback for
 * unlisted values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.MyTasks;

namespace DRADELIN.Base.Common.BaseObjects
{
    using TaskFilter = OBBELOR.Libs.Services.Tasks.TaskFilter;

    /// <summary>
    /// Общие действия с базовыми объектами любого типа: загрузка и сохранение через
    /// BaseObjectsFactory, сравнение, постраничный вывод и сортировка фильтра любой фабрики
    /// (Query ядра, TaskFilter, MyTaskFilter), наименование типа объекта.
    /// </summary>
    public static class BaseObjectHelper
    {
        /// <summary>
        /// Объект указанного типа и кода; null, если тип не поддерживается или объект не найден.
        /// </summary>
        public static IBaseObject GetById(BaseObjectTypes baseObjectType, long id, IDbTransaction transaction = null)
        {
            return new BaseObjectsFactory().GetByIdTypeSafe(baseObjectType, id, transaction);
        }

        /// <summary>
        /// Сохраняет объект фабрикой его типа.
        /// </summary>
        public static void ModifyBaseObject(IBaseObject item, IDbTransaction transaction = null)
        {
            new BaseObjectsFactory().Modify(item, transaction);
        }

        /// <summary>
        /// Один и тот же объект: совпадают тип и код; два null тоже равны.
        /// </summary>
        public static bool ObjectsAreEqual(IBaseObject first, IBaseObject second)
        {
            // Null equals only null; otherwise identity is type plus id, so two separately loaded
            // copies of one record compare equal.
            if (first == null || second == null)
            {
                return first == null && second == null;
            }

            return first.BaseObjectType == second.BaseObjectType && first.BaseObjectId == second.BaseObjectId;
        }

        /// <summary>
        /// Ограничивает фильтр записями с start (от 0) в количестве limit. Фильтры других типов
        /// возвращаются без изменений.
        /// </summary>
        public static T ApplyPagingCommon<T>(this T filter, int start, int limit)
        {
            // T has no constraint, so the filter is boxed to object for the type patterns;
            // unrecognised types fall through unchanged.
            switch ((object)filter)
            {
                case TaskFilter taskFilter:
                    // Task filters take the raw offset and count directly.
                    taskFilter.Skip = start;
                    taskFilter.Take = limit;
                    break;
                case MyTaskFilter myTaskFilter:
                    myTaskFilter.Skip = start;
                    myTaskFilter.Take = limit;
                    break;
                case Query query:
                    // The engine pages by number from 1, so start is rounded down to its page.
                    query.PageSize = limit;
                    // Example: start 45 and limit 20 give page 3, rows 40 to 59, so five returned
                    // rows come before start. A zero or negative limit selects page 1 and avoids
                    // division by zero.
                    query.PageNumber = limit > 0 ? start / limit + 1 : 1;
                    break;
            }

            return filter;
        }

        /// <summary>
        /// Заменяет сортировку фильтра. Элемент: (свойство, 1 - по возрастанию / 0 - по убыванию,
        /// резерв). Для Query числовое свойство - код свойства, иначе алиас.
        /// </summary>
        public static T ApplySortingCommon<T>(this T filter, List<Tuple<string, int, int>> sorting)
        {
            if (sorting == null || sorting.Count == 0)
            {
                return filter;
            }

            // Item2 equal to 1 means ascending and any other value descending; Item3 is not read.
            // Example: ("Date",1,0) and ("ID",0,0) give "order by Date asc, ID desc". Only the
            // task filters use this text.
            var order = "order by " + string.Join(", ", sorting.Select(x => x.Item1 + (x.Item2 == 1 ? " asc" : " desc")));
            switch ((object)filter)
            {
                case TaskFilter taskFilter:
                    taskFilter.OrderQuery = order;
                    break;
                case MyTaskFilter myTaskFilter:
                    myTaskFilter.OrderQuery = order;
                    break;
                case Query query:
                    // A fresh empty sort manager in the query's language and catalog discards the
                    // earlier ordering, so the list replaces it rather than extending it.
                    query.SetSortManager(new SortManager(new List<SortCondition>(), query.CurrentLanguage, query.CatalogID));
                    foreach (var sort in sorting)
                    {
                        var mode = sort.Item2 == 1 ? SortModes.ASC : SortModes.DESC;
                        long propertyId;
                        // A name that parses as a long is taken as a property code, anything else
                        // as an alias. Example: "27" sorts by property 27, "DisplayNameSt" by that
                        // alias.
                        if (long.TryParse(sort.Item1, out propertyId))
                        {
                            query.OrderBy(propertyId, mode);
                        }
                        else
                        {
                            query.OrderBy(sort.Item1, mode);
                        }
                    }
                    break;
            }

            return filter;
        }

        /// <summary>
        /// Наименование типа объекта для пользователя.
        /// </summary>
        public static string ToBaseViewRepresentation(this BaseObjectTypes instance)
        {
            // Types without a case show the undefined title.
            switch (instance)
            {
                case BaseObjectTypes.Request: return "Заявка";
                case BaseObjectTypes.Contract: return "Договор";
                case BaseObjectTypes.Task: return "Задание";
                case BaseObjectTypes.Client: return "Клиент";
                case BaseObjectTypes.Payment: return "Платеж";
                case BaseObjectTypes.Operation: return "Операция";
                case BaseObjectTypes.Call: return "Звонок";
                case BaseObjectTypes.Collateral: return "Залоговый предмет";
                case BaseObjectTypes.Auto: return "Автомобиль";
                case BaseObjectTypes.VehicleFine: return "Штраф";
                case BaseObjectTypes.BusinessTask: return "Задача";
                case BaseObjectTypes.SMS: return "СМС";
                case BaseObjectTypes.CommonCheck: return "Проверка";
                case BaseObjectTypes.OperationsExchange: return "Обмен операциями";
                case BaseObjectTypes.Calculation: return "Вычисление";
                case BaseObjectTypes.Act: return "Акт";
                case BaseObjectTypes.TpsEvent: return "Событие телефонии";
                case BaseObjectTypes.PaymentRequest: return "Предварительная заявка";
                case BaseObjectTypes.UserProxy: return "Пользователь";
                case BaseObjectTypes.UserLog: return "Лог пользователя";
                case BaseObjectTypes.ChatDialog: return "Диалог";
                case BaseObjectTypes.ChatMessage: return "Сообщение";
                case BaseObjectTypes.WarehouseNomenclature: return "Номенклатура склада";
                case BaseObjectTypes.WarehouseNomenclatureGroup: return "Группа номенклатуры склада";
                case BaseObjectTypes.WarehouseDocument: return "Товарный документ на складе";
                case BaseObjectTypes.WarehouseDocumentTablePart: return "ТЧ товарного документа на складе";
                case BaseObjectTypes.WarehouseBalance: return "Остаток на складе";
                case BaseObjectTypes.KenejdaSrv: return "Событие мониторинга транспорта";
                case BaseObjectTypes.ContractHistoryItem: return "Элемент истории изменения договора";
                case BaseObjectTypes.AccountsReceivable: return "Делопроизводство по договору";
                case BaseObjectTypes.OperationBigDataItem: return "Запись мониторинга операций";
                case BaseObjectTypes.CallAnalysis: return "Анализируемый звонок";
                case BaseObjectTypes.PaymentOrder: return "Платежное поручение";
                case BaseObjectTypes.RequestBigDataItem: return "Элемент мониторинга заявки";
                case BaseObjectTypes.ContractBigDataItem: return "Элемент мониторинга договора";
                default: return "Не определен";
            }
        }

        /// <summary>
        /// Способ создания объекта для пользователя.
        /// </summary>
        public static string ToBaseViewRepresentation(this ObjectCreationMethods instance)
        {
            // Creation methods without a case show the unknown title.
            switch (instance)
            {
                case ObjectCreationMethods.Manual: return "Создано вручную";
                case ObjectCreationMethods.FromApi: return "Создано из АПИ";
                case ObjectCreationMethods.FromCallAuto: return "Создано по звонку авто";
                case ObjectCreationMethods.FromCallManual: return "Создано по звонку вручную";
                case ObjectCreationMethods.FromPartherAccount: return "Создано из счёта партнёра";
                case ObjectCreationMethods.ClientAccount: return "Создано из счёта клиента";
                case ObjectCreationMethods.FromDialogs: return "Создано в диалоге";
                case ObjectCreationMethods.FromService: return "Создано через сервис";
                default: return "Неизвестно";
            }
        }
    }
}
