using System;
using System.Collections.Generic;
using System.Data;
using static Tortalor.KORM.ORM;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Класс запроса к данным
    /// </summary>
    [Serializable]
    public class Query
    {
        protected string _tag = "";
        ContentLanguage _currentLanguage;
        long _catalogID;
        IDbTransaction _transaction;
        protected LogicOperators _lastOperation;
        protected AggrTypes? _aggregationType;
        private int? _pageNumber;
        private int? _pageSize;
        protected Updater _updater;
        private Inserter _inserter;
        bool _isDbErrors = false;
        bool _throwExceptions = false;
        public string MainIsolationLevel = null;

        protected FilterManager _fm = new FilterManager();
        protected SortManager _sm = new SortManager();
        protected List<AggrField> _am = new List<AggrField>();


        /// <summary>
        /// Создает новый объект запроса
        /// </summary>
        public Query() { }

        /// <summary>
        /// Создает новый объект запроса
        /// </summary>
        public Query(ContentLanguage contentLanguage, long catalogId)
        {
            // Setting the properties already pushes language and catalogue into both managers, so
            // the direct assignments below repeat them.
            this.CurrentLanguage = contentLanguage;
            this.CatalogID = catalogId;
            _fm.CurrentLanguage = contentLanguage;
            _fm.CatalogId = catalogId;
            _sm.CurrentLanguage = contentLanguage;
            _sm.CatalogId = catalogId;
        }

        /// <summary>
        /// Текущий язык
        /// </summary>
        public ContentLanguage CurrentLanguage
        {
            get
            {
                return _currentLanguage;
            }
            set
            {
                // Language and catalogue are mirrored into both managers. A manager swapped in
                // later through SetFilterManager or SetSortManager is not updated until these are
                // set again.
                _currentLanguage = value;
                _fm.CurrentLanguage = value;
                _sm.CurrentLanguage = value;
            }
        }
        /// <summary>
        /// ID каталога, для которого строится запрос
        /// </summary>
        public long CatalogID
        {
            get
            {
                return _catalogID;
            }
            set
            {
                _catalogID = value;
                _sm.CatalogId = value;
                _fm.CatalogId = value;
            }
        }

        /// <summary>
        /// Условие запроса
        /// </summary>
        public string Tag
        {
            get
            {
                return _tag;
            }
            set
			{
                _tag = value;
			}
        }

        /// <summary>
        /// Транзанкция для выполнения запросов
        /// </summary>
        public IDbTransaction Transaction
        {
            get
            {
                return _transaction;
            }
            set
            {
                _transaction = value;
            }
        }


        #region запрос
        #region менеджеры
        /// <summary>
        /// Возвращает менеджер фильтров
        /// </summary>
        /// <returns>Менеджер фильтров</returns>
        public FilterManager GetFilterManager()
        {
            return _fm;
        }

        /// <summary>
        /// Устанавливает менеджер свойств для фильтрации
        /// </summary>
        /// <param name="fm">Менеджер свойств для фильтрации <see cref="Aquilon2.FilterManager"/>.</param>
        public void SetFilterManager(FilterManager fm)
        {
            // A null manager is ignored, so _fm and _sm are never null after construction.
            if (fm != null)
            {
                _fm = fm;
            }
        }

        /// <summary>
        /// Устанавливает менеджер свойств для сортировки
        /// </summary>
        /// <param name="sm">Менеджер свойств для сортировки <see cref="SortManager"/>.</param>
        public void SetSortManager(SortManager sm)
        {
            if (sm != null)
            {
                _sm = sm;
            }
        }

		/// <summary>
        /// Возвращает менеджер агрегации
        /// </summary>
        /// <returns>Менеджер агрегации</returns>
        public List<AggrField> GetAggregationManager()
        {
            return _am;
        }
        /// <summary>
        /// Возвращает менеджер свойств для сортировки
        /// </summary>
        /// <returns>Менеджер свойств для сортировки</returns>
        public SortManager GetSortManager()
        {
            return _sm;
        }
        #endregion

        /// <summary>
        /// Поле  указывающие, произошла ли ошибка связанная с общением с базой данных
        /// </summary>
        public bool IsErrors
        {
            get
            {
                return _isDbErrors;
            }
            set
            {
                _isDbErrors = value;
            }
        }
		/// <summary>
		/// Поле, указывающее, стоит ли генерировать исключения, которые возникают при запросах к базе данных. 
		/// </summary>
		public bool ThrowExceptions
        {
            get
            {
                return _throwExceptions;
            }
            set
            {
                _throwExceptions = value;
            }
        }


        /// <summary>
        /// Номер текущей страницы, если данные запрашиваются постранично. Нумерация страниц начинается с 1.
        /// </summary>
        public int? PageNumber
        {
            get
            {
                return _pageNumber;
            }
            set
            {
                _pageNumber = value;
            }
        }
        /// <summary>
        /// Размер страницы (сколько элементов загружать на странице), если данные запрашиваются постранично.
        /// </summary>
        public int? PageSize
        {
            get
            {
                return _pageSize;
            }
            set
            {
                _pageSize = value;
            }
        }


        #region условия фильтрации
        /// <summary>
        /// Условие равенства
        /// </summary>
        /// <param name="property">Свойство</param>
        /// <param name="value">Значение</param>
        /// <returns>Текущий запрос</returns>
        public Query Condition(Property property, object value)
        {
            return Condition(property.ID, SearchSign.Equal, value);
        }

        /// <summary>
        /// Условие сравнения свойства с переданным значением
        /// </summary>
        /// <param name="property">Имя свойства</param>
        /// <param name="sign">Знак сравнения</param>
        /// <param name="value">Значение</param>
        /// <returns>Текущий запрос</returns>
        public Query Condition(Property property, SearchSign sign, object value)
        {
            return Condition(property.ID, sign, value);
        }

        /// <summary>
        /// Условие равенства
        /// </summary>
        /// <param name="id">ID свойства</param>
        /// <param name="value">Значение</param>
        /// <returns>Текущий запрос</returns>
        public Query Condition(long id, object value)
        {
            return Condition(id, SearchSign.Equal, value);
        }

        /// <summary>
        /// Условие равенства
        /// </summary>
        /// <param name="dbItem">Поле</param>
        /// <param name="value">Значение</param>
        /// <returns>Текущий запрос</returns>
        public Query Condition(DbItemField dbItem, object value)
        {
            return Condition(dbItem, SearchSign.Equal, value);
        }

        /// <summary>
        /// Условие сравнения по полю
        /// </summary>
        /// <param name="dbItem">Имя поля</param>
        /// <param name="sign">Знак сравнения</param>
        /// <param name="value">Значение</param>
        /// <returns>Текущий запрос</returns>
        public Query Condition(DbItemField dbItem, SearchSign sign, object value)
        {
            // The first condition is always joined with AND. Later ones use the operator set by
            // the last And(), Or(), AndNot() or OrNot() call, which stays in force for every
            // following condition until changed.
            SearchCondition sc = new SearchCondition(dbItem, sign,
                _fm.Conditions.Count == 0 ? LogicOperators.AND : _lastOperation, value);

            _fm.Conditions.Add(sc);

            return this;
        }

        /// <summary>
        /// Условие сравнения с переданным значением
        /// </summary>
        /// <param name="id">ID свойства</param>
        /// <param name="sign">Знак сравнения</param>
        /// <param name="value">Значение</param>
        /// <returns>Текущий запрос</returns>
        public Query Condition(long id, SearchSign sign, object value)
        {
            // Same joining rule as the DbItemField overload: AND when the list is empty, otherwise
            // the last chosen operator.
            SearchCondition sc = new SearchCondition(id, sign,
                _fm.Conditions.Count == 0 ? LogicOperators.AND : _lastOperation, value);

            _fm.Conditions.Add(sc);

            return this;
        }

        /// <summary>
        /// Условие сравнения свойства с переданным значением
        /// </summary>
        /// <param name="alias">Алиас свойства</param>
        /// <param name="sign">Знак сравнения</param>
        /// <param name="value">Значение</param>
        /// <returns>Текущий запрос</returns>
        public Query Condition(string alias, SearchSign sign, object value)
        {
            // Resolves the alias against the current language and catalogue. Those must be set
            // before this call, or the lookup runs with defaults.
            Property prop = Property.GetPropertyObject(this.CurrentLanguage, this.CatalogID, alias);
            return Condition(prop.ID, sign, value);
        }

        /// <summary>
        /// Условие равенства
        /// </summary>
        /// <param name="alias">Алиас свойства</param>
        /// <param name="value">Значение</param>
        /// <returns>Текущий запрос</returns>
        public Query Condition(string alias, object value)
        {
            Property prop = Property.GetPropertyObject(this.CurrentLanguage, this.CatalogID, alias);
            return Condition(prop.ID, SearchSign.Equal, value);
        }
        #endregion


        #region сортировки
        /// <summary>
        /// Установка максимального количества возвращаемых элементов при запросе
        /// </summary>
        /// <param name="count">Количество возвращаемых элементов</param>
        /// <returns>Текущий запрос</returns>
        public Query Top(long count)
        {
            _sm.Top = count;
            return this;
        }

        /// <summary>
        /// Сортировка по свойству
        /// </summary>
        /// <param name="propertyId">ID свойства для сортировки</param>
        /// <param name="sortMode">Режим сортировки</param>
        /// <returns>Текущий запрос</returns>
        public Query OrderBy(long propertyId, SortModes sortMode)
        {
            _sm.Conditions.Add(new SortCondition(propertyId, sortMode));
            return this;
        }
        /// <summary>
        /// Сортировка по свойству
        /// </summary>
        /// <param name="propertyId">ID свойства для сортировки</param>
        /// <returns>Текущий запрос</returns>
        public Query OrderBy(long propertyId)
        {
            _sm.Conditions.Add(new SortCondition(propertyId, SortModes.ASC));
            return this;
        }
        /// <summary>
        /// Сортировка по свойству
        /// </summary>
        /// <param name="alias">Алиас свойства для сортировки</param>
        /// <returns>Текущий запрос</returns>
        public Query OrderBy(string alias)
        {
            Property prop = Property.GetPropertyObject(this.CurrentLanguage,this.CatalogID, alias);
            _sm.Conditions.Add(new SortCondition(prop.ID, SortModes.ASC));
            return this;
        }
        /// <summary>
        /// Сортировка по свойству
        /// </summary>
        /// <param name="alias">Алиас свойства для сортировки</param>
        /// <param name="sortMode">Режим сортировки</param>
        /// <returns>Текущий запрос</returns>
        public Query OrderBy(string alias, SortModes sortMode)
        {
            Property prop = Property.GetPropertyObject(this.CurrentLanguage, this.CatalogID, alias);
            _sm.Conditions.Add(new SortCondition(prop.ID, sortMode));
            return this;
        }
        /// <summary>
        /// Сортировка по стандартному полю
        /// </summary>
        /// <param name="fieldType">Стандартное поле</param>
        /// <param name="sortMode">Режим сортировки</param>
        /// <returns>Текущий запрос</returns>
        public Query OrderBy(DbItemField fieldType, SortModes sortMode)
        {
            _sm.Conditions.Add(new SortCondition(fieldType, sortMode));
            return this;
        }
        /// <summary>
        /// Сортировка по стандартному полю
        /// </summary>
        /// <param name="fieldType">Стандартное поле</param>
        /// <returns>Текущий запрос</returns>
        public Query OrderBy(DbItemField fieldType)
        {
            _sm.Conditions.Add(new SortCondition(fieldType, SortModes.ASC));
            return this;
        }
		#endregion



        #region запрос к страницам
        /// <summary>
        /// Задает номер страницы, которую необходимо вернуть. Нумерация страниц начинается с 1.
        /// </summary>
        /// <param name="pageNumber">Номер страницы</param>
        /// <returns>Текущий запрос</returns>
        public Query ConstrainPageNumber(int pageNumber)
        {
            // Page numbers start at 1.
            _pageNumber = pageNumber; //Инициализируем номер страницы то что будем запрашивать
            // When no size has been given yet, it defaults to 1, so page N returns just the Nth
            // record.
            if (!_pageSize.HasValue) //Если не задан размер страницы, то он будет равен одному элементу
            {
                _pageSize = 1;
            }
            return this;
        }

        /// <summary>
        /// Задает размер страницы - количество элементов, которое должно быть возвращено
        /// </summary>
        /// <param name="itemsOnPage">Количество элементов на странице</param>
        /// <returns>Текущий запрос</returns>
        public Query ConstrainPageSize(int itemsOnPage)
        {
            _pageSize = itemsOnPage;
            // When no number has been given yet, it defaults to the first page.
            if (!_pageNumber.HasValue)
            {
                _pageNumber = 1;
            }
            return this;
        }


        #endregion

        #region Aggregate


        /// <summary>
        /// Суммирует значения указанного свойства.
        /// </summary>
        /// <param name="propertyId">Идентификатор свойства.</param>
        /// <returns></returns>
        public Query Sum(long propertyId)
        {
            Property prop = Property.GetPropertyObject(this.CurrentLanguage, this.CatalogID, propertyId);
            return Sum(prop);
        }

        /// <summary>
        /// Суммирует значения указанного свойства.
        /// </summary>
        /// <param name="propertyAlias">Алиас свойства.</param>
        /// <returns></returns>
        public Query Sum(string propertyAlias)
        {
            Property prop = Property.GetPropertyObject(this.CurrentLanguage,this.CatalogID, propertyAlias);
            return Sum(prop);
        }

        /// <summary>
        /// Суммирует значения указанного свойства.
        /// </summary>
        /// <param name="property">Имя свойства.</param>
        /// <returns></returns>
        public Query Sum(Property property)
        {
            _am.Add(new AggrField(property, AggrTypes.Sum));
            return this;
        }


        /// <summary>
        /// Ищет максимальное значение указанного свойства.
        /// </summary>
        /// <param name="propertyId">Идентификатор свойства.</param>
        /// <returns></returns>
        public Query Max(long propertyId)
        {
            Property prop = Property.GetPropertyObject(this.CurrentLanguage, this.CatalogID, propertyId);
            return Max(prop);
        }

        /// <summary>
        /// Ищет максимальное значение указанного свойства.
        /// </summary>
        /// <param name="propertyAlias">Алиас свойства.</param>
        /// <returns></returns>
        public Query Max(string propertyAlias)
        {
            Property prop = Property.GetPropertyObject(this.CurrentLanguage, this.CatalogID, propertyAlias);
            return Max(prop);
        }

        /// <summary>
        /// Ищет максимальное значение указанного свойства.
        /// </summary>
        /// <param name="property">Имя свойства.</param>
        /// <returns></returns>
        public Query Max(Property property)
        {
            _am.Add(new AggrField(property, AggrTypes.Max));
            return this;
        }


        /// <summary>
        /// Ищет минимальное значение указанного свойства.
        /// </summary>
        /// <param name="propertyId">Идентификатор свойства.</param>
        /// <returns></returns>
        public Query Min(long propertyId)
        {
            Property prop = Property.GetPropertyObject(this.CurrentLanguage, this.CatalogID, propertyId);
            return Min(prop);
        }

        /// <summary>
        /// Ищет минимальное значение указанного свойства.
        /// </summary>
        /// <param name="propertyAlias">Алиас свойства.</param>
        /// <returns></returns>
        public Query Min(string propertyAlias)
        {
            Property prop = Property.GetPropertyObject(this.CurrentLanguage, this.CatalogID, propertyAlias);
            return Min(prop);
        }

        /// <summary>
        /// Ищет минимальное значение указанного свойства.
        /// </summary>
        /// <param name="property">Имя свойства.</param>
        /// <returns></returns>
        public Query Min(Property property)
        {
            _am.Add(new AggrField(property, AggrTypes.Min));
            return this;
        }


        /// <summary>
        /// Вычисляет среднее значение указанного свойства
        /// </summary>
        /// <param name="propertyId">Идентификатор свойства.</param>
        /// <returns></returns>
        public Query Avg(long propertyId)
        {
            Property prop = Property.GetPropertyObject(this.CurrentLanguage, this.CatalogID, propertyId);
            return Avg(prop);
        }

        /// <summary>
        /// Вычисляет среднее значение указанного свойства.
        /// </summary>
        /// <param name="propertyAlias">Имя свойства.</param>
        /// <returns></returns>
        public Query Avg(string propertyAlias)
        {
            Property prop = Property.GetPropertyObject(this.CurrentLanguage, this.CatalogID, propertyAlias);
            return Avg(prop);
        }

        /// <summary>
        /// Вычисляет среднее значение указанного свойства.
        /// </summary>
        /// <param name="property">Имя свойства.</param>
        /// <returns></returns>
        public Query Avg(Property property)
        {
            _am.Add(new AggrField(property, AggrTypes.Avg));
            return this;
        }

        #endregion

        #region операции запроса

        /// <summary>
        /// Операция "И"
        /// Подразумевает, что условия между операцией "И", формируются единым запросом.
        /// </summary>
        /// <param name="query">Запрос, который формирует множество данных, участвующее  в условии "И"</param>
        /// <returns>Текущий запрос</returns>
        public Query And(Query query)
        {
            // A nested group is stored as a placeholder ID condition with null value. Its
            // SubConditions list is the other query's own list, not a copy, so later changes to
            // that query also change this filter.
            SearchCondition sc = new SearchCondition(DbItemField.ID, SearchSign.Equal, LogicOperators.AND, null);

            // Забираем менеджер свойств с каталогами
            sc.SubConditions = query.GetFilterManager().Conditions;

            _fm.Conditions.Add(sc);
            return this;
        }

        /// <summary>
        /// Операция "И"
        /// Подразумевает, что все условия, записанные, между операторами "И" формируют единый запрос.
        /// </summary>
        /// <returns>Текущий запрос</returns>
        public Query And()
        {
            // Changes only the operator used by following Condition calls. Conditions already
            // added keep their operator.
            _lastOperation = LogicOperators.AND;
            return this;
        }

        /// <summary>
        /// Операция "ИЛИ"
        /// Подразумевает, что условия между операцией "ИЛИ", формируются единым запросом.
		/// </summary>
		/// <param name="query">Запрос, который формирует множество данных, участвующее  в условии "ИЛИ"</param>
        /// <returns>Текущий запрос</returns>
        public Query Or(Query query)
        {
            SearchCondition sc = new SearchCondition(DbItemField.ID, SearchSign.Equal, LogicOperators.OR, null);

            // Забираем менеджер свойств с каталогами
            sc.SubConditions = query.GetFilterManager().Conditions;

            _fm.Conditions.Add(sc);
            return this;
        }

        /// <summary>
        /// Операция "ИЛИ"
        /// Подразумевает, что все условия, записанные, между операторами "ИЛИ" формируют единый запрос.
        /// </summary>
        /// <returns>Текущий запрос</returns>
        public Query Or()
        {
            _lastOperation = LogicOperators.OR;
            return this;
        }

        /// <summary>
        /// Операция "И НЕ".
        /// Подразумевает, что условия между операцией "И НЕ", формируются единым запросом.
        /// </summary>
		/// <param name="query">Запрос, который формирует множество данных, участвующее  в условии "И НЕ"</param>
        /// <returns>Текущий запрос</returns>
        public Query AndNot(Query query)
        {
            SearchCondition sc = new SearchCondition(DbItemField.ID, SearchSign.Equal, LogicOperators.ANDNOT, null);

            // Забираем менеджер свойств с каталогами
            sc.SubConditions = query.GetFilterManager().Conditions;

            _fm.Conditions.Add(sc);
            return this;
        }

        /// <summary>
        /// Операция "И НЕ"
        /// Подразумевает, что все условия, записанные, между операторами "И НЕ" формируют единый запрос.
        /// </summary>
        /// <returns>Текущий запрос</returns>
        public Query AndNot()
        {
            _lastOperation = LogicOperators.ANDNOT;
            return this;
        }

        /// <summary>
        /// Операция "ИЛИ НЕ".
        /// Подразумевает, что условия между операцией "ИЛИ НЕ", формируются единым запросом.
        /// </summary>
		/// <param name="query">Запрос, который формирует множество данных, участвующее  в условии "ИЛИ Н Е"</param>
        /// <returns>Текущий запрос</returns>
        public Query OrNot(Query query)
        {

            SearchCondition sc = new SearchCondition(DbItemField.ID, SearchSign.Equal, LogicOperators.ORNOT, null);

            // Забираем менеджер свойств с каталогами
            sc.SubConditions = query.GetFilterManager().Conditions;

            _fm.Conditions.Add(sc);
            return this;
        }

        /// <summary>
        /// Операция "ИЛИ НЕ"
        /// Подразумевает, что все условия, записанные, между операторами "ИЛИ НЕ" формируют единый запрос.
        /// </summary>
        /// <returns>Текущий запрос</returns>
        public Query OrNot()
        {

            _lastOperation = LogicOperators.ORNOT;
            return this;
        }
        #endregion
        #endregion

        #region Методы запроса данных
        /// <summary>
        /// Выполняет запрос и возвращает элементы в словаре
        /// </summary>
        /// <returns>Словарь с найденными элементами. Ключом является ID элемента</returns>
        public Dictionary<long, Item> QueryItems()
        {
            return QueryItems(-1);
        }

        /// <summary>
        /// Возвращает пустую коллекцию идентификаторов элементов
        /// </summary>
        /// <returns>Коллекция идентификаторов элементов</returns>
        public List<long> QueryIds()
        {
            // Always returns an empty list. No query is run.
            return new List<long>();
        }

        /// <summary>
        /// Выполняет запрос и возвращает список найденных элементов 
        /// </summary>
        /// <param name="groupToQuery">ID группы, из которой необходимо выбрать элементы</param>
        /// <returns>Словарь с найденными элементами. Ключом является ID элемента</returns>
        public Dictionary<long, Item> QueryItems(long groupToQuery)
        {
            return QueryItems(groupToQuery, HolderStatus.Active);
        }

        /// <summary>
        /// Выполняет запрос и возвращает список найденных элементов 
        /// </summary>
        /// <param name="groupToQuery">ID группы, из которой необходимо выбрать элементы</param>
        /// <param name="statusToQuery">Активность элементов, которые необходимо выбрать</param>
        /// <returns>Словарь с найденными элементами. Ключом является ID элемента</returns>
        public Dictionary<long, Item> QueryItems(long groupToQuery, HolderStatus statusToQuery)
        {
            return QueryItems(groupToQuery, statusToQuery, LoadingType.GlobalProperties);
        }

        /// <summary>
        /// Выполняет запрос и возвращает список найденных элементов 
        /// </summary>
        /// <param name="groupToQuery">ID группы, из которой необходимо выбрать элементы</param>
        /// <param name="statusToQuery">Активность элементов, которые необходимо выбрать</param>
        /// <param name="loadingType">Тип загрузки свойств элементов</param>
        /// <returns>Словарь с найденными элементами. Ключом является ID элемента</returns>
        public Dictionary<long, Item> QueryItems(long groupToQuery, HolderStatus statusToQuery, LoadingType loadingType)
        {
            return QueryItems(groupToQuery, statusToQuery, loadingType, false);
        }

        /// <summary>
        /// Выполняет запрос и возвращает список найденных элементов 
        /// </summary>
        /// <param name="groupToQuery">ID группы, из которой необходимо выбрать элементы</param>
        /// <param name="statusToQuery">Активность элементов, которые необходимо выбрать</param>
        /// <param name="loadingType">Тип загрузки свойств элементов</param>
        /// <param name="searchInSubGroups">Флаг, который указывает будут ли искаться элементы в подгруппах</param>
        /// <returns>Словарь с найденными элементами. Ключом является ID элемента</returns>
        public Dictionary<long, Item> QueryItems(long groupToQuery, HolderStatus statusToQuery, LoadingType loadingType, bool searchInSubGroups)
        {
            SearchCondition insertedSC = null;
            // The non-short-circuit & has the same result as && here, because both operands are
            // plain bools with no side effects.
            if (groupToQuery > 0 & searchInSubGroups)
            {
                // For a subgroup search the group filter becomes an IN over all subgroups, and the
                // group argument below becomes -1 so the loader does not narrow to the single
                // group again.
                insertedSC = new SearchCondition(DbItemField.GroupId, SearchSign.In, LogicOperators.AND,
                    SearchCondition.AllSubGroups(_catalogID, groupToQuery));

                // Inserted at position 0 so this AND condition leads the chain. The condition is
                // taken out of the shared filter manager again once the query has run, so a later
                // call on one Query does not keep this group's filter.
                _fm.Conditions.Insert(0, insertedSC);
            }
			
            if (MainIsolationLevel != null && _fm != null)
                _fm.MainIsolationLevel = MainIsolationLevel;

            try
            {
                // Paging applies only once PageNumber is set. PageSize.Value assumes a size is also
                // set, which ConstrainPageNumber guarantees but setting the PageNumber property alone
                // does not, leading to InvalidOperationException.
                if (_pageNumber.HasValue)
                {
                    // The total-pages output of the paged loader is thrown away in this overload.
                    long tp = 0;
                    // Загружаем элементы
                    return Item.GetItems(CurrentLanguage, CatalogID, groupToQuery > 0 & searchInSubGroups ? -1 : groupToQuery,
                        statusToQuery, loadingType, PageSize.Value, PageNumber.Value, _sm, Transaction, out tp,_fm);
                }
                else
                {
                    // Загружаем элементы
                    return Item.GetItems(CurrentLanguage, CatalogID, groupToQuery > 0 & searchInSubGroups ? -1 : groupToQuery,
                        statusToQuery, loadingType, _sm, _fm, Transaction);
                }
            }
            finally
            {
                if (insertedSC != null)
                    _fm.Conditions.Remove(insertedSC);
            }
        }

        /// <summary>
        /// Выполняет запрос и возвращает список найденных элементов 
        /// </summary>
        /// <param name="groupToQuery">ID группы, из которой необходимо выбрать элементы</param>
        /// <param name="statusToQuery">Активность элементов, которые необходимо выбрать</param>
        /// <param name="loadingType">Тип загрузки свойств элементов</param>
        /// <param name="searchInSubGroups">Флаг, который указывает будут ли искаться элементы в подгруппах</param>
        /// <param name="totalPagesCount">Сколько страниц вернул запрос</param>
        /// <returns>Словарь с найденными элементами. Ключом является ID элемента</returns>
        public Dictionary<long, Item> QueryItems(long groupToQuery, HolderStatus statusToQuery, LoadingType loadingType, bool searchInSubGroups,out long totalPagesCount)
        {
            // -1 means no page count is known. It stays -1 when paging is off.
            totalPagesCount =-1;
            SearchCondition insertedSC = null;
            if (groupToQuery > 0 & searchInSubGroups)
            {
                insertedSC = new SearchCondition(DbItemField.GroupId, SearchSign.In, LogicOperators.AND,
                    SearchCondition.AllSubGroups(_catalogID, groupToQuery));

                _fm.Conditions.Insert(0, insertedSC);
            }

            if (MainIsolationLevel != null && _fm != null)
                _fm.MainIsolationLevel = MainIsolationLevel;

            try
            {
                if (_pageNumber.HasValue)
                {
                    long tp = 0;
                    // Загружаем элементы
                    Dictionary<long, Item> items = Item.GetItems(CurrentLanguage, CatalogID, groupToQuery > 0 & searchInSubGroups ? -1 : groupToQuery,
                        statusToQuery, loadingType, PageSize.Value, PageNumber.Value, _sm, Transaction, out tp, _fm);
                    totalPagesCount = tp;
                    return items;
                }
                else
                {
                    // Загружаем элементы
                    return Item.GetItems(CurrentLanguage, CatalogID, groupToQuery > 0 & searchInSubGroups ? -1 : groupToQuery,
                        statusToQuery, loadingType, _sm, _fm, Transaction);
                }
            }
            finally
            {
                if (insertedSC != null)
                    _fm.Conditions.Remove(insertedSC);
            }
        }

        /// <summary>
        /// Выполняет запрос и возвращает элементы в списке
        /// </summary>
        /// <returns>Список с найденными элементами</returns>
        public List<Item> QueryItemList()
        {
            return QueryItemList(-1);
        }

        /// <summary>
        /// Выполняет запрос и возвращает элементы в списке
        /// </summary>
        /// <param name="groupToQuery">ID группы, из которой необходимо выбрать элементы</param>
        /// <returns>Список с найденными элементами</returns>
        public List<Item> QueryItemList(long groupToQuery)
        {
            return QueryItemList(groupToQuery, HolderStatus.Active);
        }

        /// <summary>
        /// Выполняет запрос и возвращает элементы в списке
        /// </summary>
        /// <param name="groupToQuery">ID группы, из которой необходимо выбрать элементы</param>
        /// <param name="statusToQuery">Активность элементов, которые необходимо выбрать</param>
        /// <returns>Список с найденными элементами</returns>
        public List<Item> QueryItemList(long groupToQuery, HolderStatus statusToQuery)
        {
            return QueryItemList(groupToQuery, statusToQuery, LoadingType.GlobalProperties);
        }

        /// <summary>
        /// Выполняет запрос и возвращает список найденных элементов 
        /// </summary>
        /// <param name="groupToQuery">ID группы, из которой необходимо выбрать элементы</param>
        /// <param name="statusToQuery">Активность элементов, которые необходимо выбрать</param>
        /// <param name="loadingType">Тип загрузки свойств элементов</param>
        /// <returns>Список с найденными элементами</returns>
        public List<Item> QueryItemList(long groupToQuery, HolderStatus statusToQuery, LoadingType loadingType)
        {
            
            // The isolation level is copied into the filter manager only when set. The _fm null
            // check never fails, since SetFilterManager ignores null.
            if (MainIsolationLevel != null && _fm != null)
                _fm.MainIsolationLevel = MainIsolationLevel;

            // Unlike QueryItems, this overload has no subgroup flag and passes groupToQuery as is.
            if (_pageNumber.HasValue)
            {
                long tp = 0;
                // Загружаем элементы
                return new List<Item>(Item.GetItems(CurrentLanguage, CatalogID, groupToQuery,
                    statusToQuery, loadingType, PageSize.Value, PageNumber.Value, _sm, Transaction, out tp, _fm).Values);
            }
            else
            {
                // Загружаем элементы
                return new List<Item>(Item.GetItems(CurrentLanguage, CatalogID, groupToQuery,
                    statusToQuery, loadingType, _sm, _fm, Transaction).Values);
            }
        }

        /// <summary>
        /// Выполняет запрос и возвращает список найденных элементов 
        /// </summary>
        /// <param name="groupToQuery">ID группы, из которой необходимо выбрать элементы</param>
        /// <param name="statusToQuery">Активность элементов, которые необходимо выбрать</param>
        /// <param name="loadingType">Тип загрузки свойств элементов</param>
        /// <param name="totalPageCount">Сколько страниц наказал запрос</param>
        /// <returns>Список с найденными элементами</returns>
        public List<Item> QueryItemList(long groupToQuery, HolderStatus statusToQuery, LoadingType loadingType,out long totalPageCount)
        {
            totalPageCount = -1;

            if (MainIsolationLevel != null && _fm != null)
                _fm.MainIsolationLevel = MainIsolationLevel;

            if (_pageNumber.HasValue)
            {
                // Загружаем элементы
                return new List<Item>(Item.GetItems(CurrentLanguage, CatalogID, groupToQuery,
                    statusToQuery, loadingType, PageSize.Value, PageNumber.Value, _sm, Transaction, out totalPageCount, _fm).Values);
            }
            else
            {
                // Загружаем элементы
                return new List<Item>(Item.GetItems(CurrentLanguage, CatalogID, groupToQuery,
                    statusToQuery, loadingType, _sm, _fm, Transaction).Values);
            }
        }

        /// <summary>
        /// Выполняет запрос и возвращает первый попавшийся в коллекцию элемент
        /// </summary>
        /// <returns>Первый найденный элемент при выполнении запроса. Если таких нет, то null</returns>
        public Item QueryItem()
        {
            return QueryItem(-1);
        }

        /// <summary>
        /// Выполняет запрос и возвращает первый попавшийся в коллекцию элемент
        /// </summary>
        /// <param name="groupToQuery">ID группы, из которой необходимо выбрать элементы</param>
        /// <returns>Первый найденный элемент при выполнении запроса. Если таких нет, то null</returns>
        public Item QueryItem(long groupToQuery)
        {
            return QueryItem(groupToQuery, HolderStatus.Active);
        }

        /// <summary>
        /// Выполняет запрос и возвращает первый попавшийся в коллекцию элемент
        /// </summary>
        /// <param name="groupToQuery">ID группы, из которой необходимо выбрать элементы</param>
        /// <param name="statusToQuery">Активность элементов, которые необходимо выбрать</param>
        /// <returns>Первый найденный элемент при выполнении запроса. Если таких нет, то null</returns>
        public Item QueryItem(long groupToQuery, HolderStatus statusToQuery)
        {
            return QueryItem(groupToQuery, statusToQuery, LoadingType.GlobalProperties);
        }

        /// <summary>
        /// Выполняет запрос и возвращает список найденных элементов 
        /// </summary>
        /// <param name="groupToQuery">ID группы, из которой необходимо выбрать элементы</param>
        /// <param name="statusToQuery">Активность элементов, которые необходимо выбрать</param>
        /// <param name="loadingType">Тип загрузки свойств элементов</param>
        /// <returns>Первый найденный элемент при выполнении запроса. Если таких нет, то null</returns>
        public Item QueryItem(long groupToQuery, HolderStatus statusToQuery, LoadingType loadingType)
        {
            // Top is forced to 1 for a single fetch and restored afterwards, because the sort
            // manager is shared by every later query on this object. If GetItems throws, the
            // restore is skipped and Top stays 1.
            long prevTop = _sm.Top;
            _sm.Top = 1;

            LoadingArguments loadingArguments = new LoadingArguments(CatalogID);
            loadingArguments.currentLanguage = CurrentLanguage;
            loadingArguments.groupId = groupToQuery;
            loadingArguments.holderStatus = statusToQuery;
            loadingArguments.loadingType = loadingType;
            // Passes an unbounded page size with page 0 in loading arguments, and an empty
            // isolation level instead of MainIsolationLevel.
            loadingArguments.pageSize = long.MaxValue;
            loadingArguments.pageNumber = 0;
            loadingArguments.sortManager = _sm;
            loadingArguments.transaction = Transaction;
            loadingArguments.filterManager = _fm;
            loadingArguments.mainIsolationLevel = "";
            
            long tp = 0;
            // Загружаем элементы
            Dictionary<long, Item> items = Item.GetItems(loadingArguments,out tp);
            _sm.Top = prevTop; //устанавливаем обратно количество возвращаемых элементов, чтобы запрос не ломался
            if (items == null || items.Count == 0)
                return null;

            // Takes the first value in dictionary enumeration order. Whether this follows the sort
            // order depends on the order in which the loader inserted entries.
            Dictionary<long, Item>.ValueCollection.Enumerator en = items.Values.GetEnumerator();
            while (en.MoveNext())
            {
                // Возвращаем элемент
                return en.Current;
            }
            return null;
        }

        /// <summary>
        /// Выполняет запрос и возвращает найденные группы в словаре
        /// </summary>
        /// <returns>Словарь с найденными группами. Ключом является ID группы</returns>
        public Dictionary<long, Group> QueryGroups()
        {
            return QueryGroups(-1);
        }

        /// <summary>
        /// Выполняет запрос и возвращает найденные группы в словаре
        /// </summary>
        /// <param name="parentGroupId">ID группы, из которой необходимо выбрать группы</param>
        /// <returns>Словарь с найденными группами. Ключом является ID группы</returns>
        public Dictionary<long, Group> QueryGroups(long parentGroupId)
        {
            return QueryGroups(parentGroupId, HolderStatus.Active);
        }

        /// <summary>
        /// Выполняет запрос и возвращает найденные группы в словаре
        /// </summary>
        /// <param name="parentGroupId">ID группы, из которой необходимо выбрать группы</param>
        /// <param name="status">Активность групп, которые необходимо выбрать</param>
        /// <returns>Словарь с найденными группами. Ключом является ID группы</returns>
        public Dictionary<long, Group> QueryGroups(long parentGroupId, HolderStatus status)
        {
            if (_pageNumber.HasValue)
            {
                long tp = 0;
                // Выполняем запрос
                return Group.GetGroups(CurrentLanguage, CatalogID, parentGroupId,
                    status, PageSize.Value, PageNumber.Value, _sm, Transaction, out tp, _fm);
            }
            else
            {
                // Выполняем запрос
                return Group.GetGroups(CurrentLanguage, CatalogID, parentGroupId,
                   status, _sm, _fm, Transaction);
            }
        }

        /// <summary>
        /// Выполняет запрос и возвращает найденные группы в списке
        /// </summary>
        /// <returns>Список с найденными группами</returns>
        public List<Group> QueryGroupList()
        {
            return QueryGroupList(-1);
        }

        /// <summary>
        /// Выполняет запрос и возвращает найденные группы в списке
        /// </summary>
        /// <param name="parentGroupId">ID группы, из которой необходимо выбрать группы</param>
        /// <returns>Список с найденными группами</returns>
        public List<Group> QueryGroupList(long parentGroupId)
        {
            return QueryGroupList(parentGroupId, HolderStatus.Active);
        }

        /// <summary>
        /// Выполняет запрос и возвращает найденные группы в списке.
        /// </summary>
        /// <param name="alias">алиас группы, из которой необходимо выбрать группы</param>
        /// <returns>Список с найденными группами</returns>
        public List<Group> QueryGroupList(string alias)
        {
            return QueryGroupList(alias, HolderStatus.Active);
        }
        /// <summary>
        /// Выполняет запрос и возвращает найденные группы в списке.
        /// </summary>
        /// <param name="alias">алиас группы, из которой необходимо выбрать группы</param>
        /// <param name="status">Активность групп, которые необходимо выбрать</param>
        /// <returns>Список с найденными группами</returns>
        public List<Group> QueryGroupList(string alias, HolderStatus status)
        {
            // Resolves the parent group by alias and loads it to get its ID. The ID that results
            // for an unknown alias depends on Group.Select.
            Group parentGroup = new Group(CurrentLanguage,CatalogID, alias);
            parentGroup.Select();
            return QueryGroupList(parentGroup.ID, status);
        }

        /// <summary>
        /// Выполняет запрос и возвращает найденные группы в списке
        /// </summary>
        /// <param name="parentGroupId">ID группы, из которой необходимо выбрать группы</param>
        /// <param name="status">Активность групп, которые необходимо выбрать</param>
        /// <returns>Список с найденными группами</returns>
        public List<Group> QueryGroupList(long parentGroupId, HolderStatus status)
        {
            if (_pageNumber.HasValue)
            {
                long tp = 0;
                // Выполняем запрос
                return new List<Group>(Group.GetGroups(CurrentLanguage, CatalogID, parentGroupId,
                    status, PageSize.Value, PageNumber.Value, _sm, Transaction, out tp, _fm).Values);
            }
            else
            {
                // Выполняем запрос
                return new List<Group>(Group.GetGroups(CurrentLanguage, CatalogID, parentGroupId,
                   status, _sm, _fm, Transaction).Values);
            }
        }

        /// <summary>
        /// Выполняет запрос и возвращает первый попавшийся в коллекцию элемент
        /// </summary>
        /// <returns>Первый найденный элемент при выполнении запроса. Если таких нет, то null</returns>
        public Group QueryGroup()
        {
            return QueryGroup(-1);
        }

        /// <summary>
        /// Выполняет запрос и возвращает первый попавшийся в коллекцию элемент
        /// </summary>
        /// <param name="parentGroupId">ID группы, из которой необходимо выбрать группы</param>
        /// <returns>Первый найденный элемент при выполнении запроса. Если таких нет, то null</returns>
        public Group QueryGroup(long parentGroupId)
        {
            return QueryGroup(parentGroupId, HolderStatus.Active);
        }

        /// <summary>
        /// Выполняет запрос и возвращает первый попавшийся в коллекцию элемент
        /// </summary>
        /// <param name="parentGroupId">ID группы, из которой необходимо выбрать группы</param>
        /// <param name="status">Активность групп, которые необходимо выбрать</param>
        /// <returns>Первый найденный элемент при выполнении запроса. Если таких нет, то null</returns>
        public Group QueryGroup(long parentGroupId, HolderStatus status)
        {
            // Same Top save-and-restore as QueryItem. Paging is ignored here, and the non-paged
            // loader is always used.
            long prevTop = _sm.Top;
            
            _sm.Top = 1;

            // Выполняем запрос
            Dictionary<long, Group> groups = Group.GetGroups(CurrentLanguage, CatalogID, parentGroupId, status, _sm, _fm, Transaction);
            
            _sm.Top = prevTop; //устанавливаем обратно количество возвращаемых элементов, чтобы запрос не ломался

            if (groups == null || groups.Count == 0)
                return null;

            Dictionary<long, Group>.ValueCollection.Enumerator en = groups.Values.GetEnumerator();
            while (en.MoveNext())
            {
                // Возвращаем элемент
                return en.Current;
            }
            return null;
        }
	
        #endregion

        #region Агрегация

        public List<AggrField> AggregateInFields()
        {
            return AggregateInFields(DbItems.Item, -1, HolderStatus.Active);
        }
        public List<AggrField> AggregateInFields(DbItems entityType)
        {
            return AggregateInFields(entityType, -1, HolderStatus.Active);
        }
        public List<AggrField> AggregateInFields(DbItems entityType, long groupId)
        {
            return AggregateInFields(entityType, groupId, HolderStatus.Active);
        }
        public List<AggrField> AggregateInFields(DbItems entityType, long groupId, HolderStatus status)
        {
            List<AggrField> result = new List<AggrField>();
            foreach (AggrField aggrField in _am)
            {
                // Result properties are cloned so the aggregation fills copies, keeping the
                // configured _am fields unchanged for repeated calls.
                result.Add(new AggrField((Property)aggrField.ResultProperty.Clone(), aggrField.AggrType));
            }
            // The aggregation result list is passed by ref and filled in place. The count it
            // returns is dropped here.
            AggregationManager.Aggregate(entityType, CatalogID, groupId, status, _fm, ref result);
            return result;
        }

        public List<Property> AggregateInProperties()
        {
            return AggregateInProperties(DbItems.Item, -1, HolderStatus.Active);
        }
        public List<Property> AggregateInProperties(DbItems entityType)
        {
            return AggregateInProperties(entityType, -1, HolderStatus.Active);
        }
        public List<Property> AggregateInProperties(DbItems entityType, long groupId)
        {
            return AggregateInProperties(entityType, groupId, HolderStatus.Active);
        }
        public List<Property> AggregateInProperties(DbItems entityType, long groupId, HolderStatus status)
        {
            List<AggrField> aggrFields = AggregateInFields(entityType, groupId, status);
            // AggregateInFields always returns a new list, so this null check never fires.
            if (aggrFields == null)
                return null;

            List<Property> result = new List<Property>();
            foreach (AggrField aggrField in aggrFields)
            {
                result.Add(aggrField.ResultProperty);
            }
            return result;
        }

        public Dictionary<long, Property> AggregateByID()
        {
            return AggregateByID(DbItems.Item, -1, HolderStatus.Active);
        }
        public Dictionary<long, Property> AggregateByID(DbItems entityType)
        {
            return AggregateByID(entityType, -1, HolderStatus.Active);
        }
        public Dictionary<long, Property> AggregateByID(DbItems entityType, long groupId)
        {
            return AggregateByID(entityType, groupId, HolderStatus.Active);
        }
        public Dictionary<long, Property> AggregateByID(DbItems entityType, long groupId, HolderStatus status)
        {
            List<AggrField> aggrFields = AggregateInFields(entityType, groupId, status);
            if (aggrFields == null)
                return null;

            Dictionary<long, Property> result = new Dictionary<long, Property>();
            foreach (AggrField aggrField in aggrFields)
            {
                // When the same property is aggregated more than once, for example Sum and Max of
                // one ID, only the first result is kept for each key.
                if (!result.ContainsKey(aggrField.ResultProperty.ID))
                {
                    result.Add(aggrField.ResultProperty.ID, aggrField.ResultProperty);
                }
            }
            return result;
        }

        public Dictionary<string, Property> AggregateByAlias()
        {
            return AggregateByAlias(DbItems.Item, -1, HolderStatus.Active);
        }
        public Dictionary<string, Property> AggregateByAlias(DbItems entityType)
        {
            return AggregateByAlias(entityType, -1, HolderStatus.Active);
        }
        public Dictionary<string, Property> AggregateByAlias(DbItems entityType, long groupId)
        {
            return AggregateByAlias(entityType, groupId, HolderStatus.Active);
        }
        public Dictionary<string, Property> AggregateByAlias(DbItems entityType, long groupId, HolderStatus status)
        {
            List<AggrField> aggrFields = AggregateInFields(entityType, groupId, status);
            if (aggrFields == null)
                return null;

            Dictionary<string, Property> result = new Dictionary<string, Property>();
            foreach (AggrField aggrField in aggrFields)
            {
                // As in AggregateByID, duplicate aliases keep only the first aggregate.
                if (!result.ContainsKey(aggrField.ResultProperty.Alias))
                {
                    result.Add(aggrField.ResultProperty.Alias, aggrField.ResultProperty);
                }
            }
            return result;
        }

        #endregion

        #region Подсчет элементов/групп

        /// <summary>
        /// Выполняет запрос на подсчет количества элементов
        /// </summary>
        /// <returns>Количество подходящих под условия запроса элементов</returns>
        public long Count()
        {
            return Count(DbItems.Item);
        }

        /// <summary>
        /// Выполняет запрос на подсчет количества элементов/групп в указанной группе с учетом условий запроса.
        /// </summary>
        /// <returns>Количество подходящих под условия запроса элементов/групп</returns>
        public long Count(DbItems entityType)
        {
            return Count(entityType, -1);
        }

        /// <summary>
        /// Выполняет запрос на подсчет количества элементов/групп в указанной группе с учетом условий запроса.
        /// </summary>
        /// <returns>Количество подходящих под условия запроса элементов/групп</returns>
        public long Count(DbItems entityType, long groupId)
        {
            return Count(entityType, groupId, HolderStatus.Active);
        }

        /// <summary>
        /// Выполняет запрос на подсчет количества элементов/групп в указанной группе с учетом условий запроса.
        /// </summary>
        /// <returns>Количество подходящих под условия запроса элементов/групп</returns>
        public long Count(DbItems entityType, long groupId, HolderStatus status)
        {
            // An empty aggregation list makes Aggregate act as a pure count. Its return value is
            // the number of matching records.
            List<AggrField> countInfo = new List<AggrField>();
            return AggregationManager.Aggregate(entityType, CatalogID, groupId, status, _fm, ref countInfo);
        }

        #endregion

        #region Удаление элементов/групп

        /// <summary>
        /// Удалевать элементы.
        /// </summary>
        /// <param name="deletedItems">Кол-во удаленных элементов</param>
        public Query DeleteItems(out long deletedItems)
        {
            // Uses the caller's transaction when present. Otherwise the delete overload without a
            // transaction runs on its own.
            if (Transaction != null)
            {
                deletedItems = Item.Delete(CatalogID, GetFilterManager(), Transaction);
            }
            else
            {
                deletedItems = Item.Delete(CatalogID, GetFilterManager());
            }
            return this;
        }

        public long DeleteItems()
        {
            if (Transaction != null)
            {
                return Item.Delete(CatalogID, GetFilterManager(), Transaction);
            }
            else
            {
                return Item.Delete(CatalogID, GetFilterManager());
            }
        }

        /// <summary>
        /// Удалевать группы.
        /// </summary>
        /// <param name="deletedGroups">Кол-во удаленных грпупп</param>
        public Query DeleteGroups(out long deletedGroups)
        {
            if (Transaction != null)
            {
                deletedGroups = Group.Delete(CatalogID, GetFilterManager(), Transaction);
            }
            else
            {
                deletedGroups = Group.Delete(CatalogID, GetFilterManager());
            }
            return this;
        }

        public long DeleteGroups()
        {
            if (Transaction != null)
            {
                return Group.Delete(CatalogID, GetFilterManager(), Transaction);
            }
            else
            {
                return Group.Delete(CatalogID, GetFilterManager());
            }
        }
        #endregion

        #region Изменение информаци об элементах/группах

        public Updater GetNewUpdater()
        {
            // Replaces any existing updater, dropping the fields already configured on it.
            _updater = new Updater(this);
            return _updater;
        }

        public Updater GetUpdater()
        {
            // Reuses the existing updater so fields set on it earlier are kept.
            if(_updater == null)
            {
                _updater = new Updater(this);
            }
            return _updater;
        }

        public long UpdateItems()
        {
            long result = -1;
            // The updater must exist before the update runs. This check comes before any
            // connection is opened, so it throws regardless of ThrowExceptions.
            if (_updater == null)
            {
                throw new Exception("Перед вызовом метода Update необходимо сконфигурировать Updater посредством метода GetUpdater.");
            }
            bool isNewT = false;
            if (Transaction == null)
            {
                // Opens a private connection and transaction only when the caller supplied none.
                // The isNewT flag records that this method owns them, so only then does it commit,
                // roll back, close the connection and reset Transaction to null.
                IDbConnection conn = KORM.ORM.DataProvider.GetNewDbConnection();
                conn.Open();
                Transaction = conn.BeginTransaction();
                isNewT = true;
            }
            try
            {
                List<Pair<SearchField, object>> itemsInfo = new List<Pair<SearchField, object>>();

                // Each field is mapped by the first identifier present: a standard field first,
                // then an alias resolved against CatalogID, then a numeric ID. A field with none
                // of these (None, null alias, ID -1) is silently dropped.
                foreach (UpdateFieldInfo ufi in _updater.FieldsInfo)
                {
                    if (ufi.StandartField != DbItemField.None)
                    {
                        itemsInfo.Add(new Pair<SearchField, object>(
                            new SearchField(ufi.StandartField), ufi.Value));
                    }

                    else if (ufi.FieldAlias != null)
                    {
                        itemsInfo.Add(new Pair<SearchField, object>(
                            new SearchField(ufi.FieldAlias, CatalogID), ufi.Value));
                    }
                    else if (ufi.FieldId != -1)
                    {
                        itemsInfo.Add(new Pair<SearchField, object>(
                            new SearchField(ufi.FieldId), ufi.Value));
                    }

                }

                result = Item.Update(CurrentLanguage, CatalogID, _fm, itemsInfo, Transaction);

                if (isNewT)
                {
                    Transaction.Commit();
                }
            }
            catch (Exception e)
            {
                // The original exception is caught but not passed on. The rethrown exception below
                // carries only a fixed message.
                e.ToString();
                if (isNewT)
                {
                    Transaction.Rollback();
                }

                // With ThrowExceptions off, a failure sets IsErrors and returns -1, so callers
                // must check the flag. IsErrors is never cleared here, so it stays true after a
                // later successful call.
                if (this.ThrowExceptions)
                {
                    throw new Exception("Ошибка при попытке обновить элементы");
                }
                else
                {
                    this.IsErrors = true;
                }
            }
            finally
            {
                // Transaction is never null here: it was either given by the caller or created
                // above. The connection is closed only for a transaction this method opened, so a
                // caller's connection is left open.
                if (isNewT && Transaction.Connection != null && Transaction.Connection.State == System.Data.ConnectionState.Open)
                {
                    Transaction.Connection.Close();
                }
                // Clears the transaction in the finally block so a later call opens a fresh one
                // instead of reusing a finished transaction and closed connection, also when
                // ThrowExceptions is set and the catch block rethrows.
                if (isNewT)
                {
                    Transaction = null;
                }
            }
            return result;
        }

        public long UpdateGroups()
        {
            long result = -1;
            if (_updater == null)
            {
                throw new Exception("Перед вызовом метода Update необходимо сконфигурировать Updater посредством метода GetUpdater.");
            }
            // Same ownership rule as UpdateItems: commit, rollback, close and reset happen only
            // for a transaction opened here.
            bool isNewT = false;
            if (Transaction == null)
            {
                IDbConnection conn = KORM.ORM.DataProvider.GetNewDbConnection();
                conn.Open();
                Transaction = conn.BeginTransaction();
                isNewT = true;
            }
            try
            {
                List<Pair<SearchField, object>> itemsInfo = new List<Pair<SearchField, object>>();

                foreach (UpdateFieldInfo ufi in _updater.FieldsInfo)
                {
                    if (ufi.StandartField != DbItemField.None)
                    {
                        itemsInfo.Add(new Pair<SearchField, object>(
                            new SearchField(ufi.StandartField), ufi.Value));
                    }

                    else if (ufi.FieldAlias != null)
                    {
                        itemsInfo.Add(new Pair<SearchField, object>(
                            new SearchField(ufi.FieldAlias, CatalogID), ufi.Value));
                    }
                    else if (ufi.FieldId != -1)
                    {
                        itemsInfo.Add(new Pair<SearchField, object>(
                            new SearchField(ufi.FieldId), ufi.Value));
                    }

                }

                result = Group.Update(CurrentLanguage, CatalogID, _fm, itemsInfo, Transaction);

                if (isNewT)
                {
                    Transaction.Commit();
                }
            }
            catch
            {
                if (isNewT)
                {
                    Transaction.Rollback();
                }

                if (this.ThrowExceptions)
                {
                    throw new Exception("Ошибка при попытке обновить элементы");
                }
                else
                {
                    this.IsErrors = true;
                }
            }
            finally
            {
                if (isNewT && Transaction.Connection != null && Transaction.Connection.State == System.Data.ConnectionState.Open)
                {
                    Transaction.Connection.Close();
                }
                if (isNewT)
                {
                    Transaction = null;
                }
            }
            return result;
        }
        #endregion

        #region Вставка элементов

        public Inserter GetNewInserter()
        {
            // Replaces any pending inserter, discarding the holders already queued on it.
            _inserter = new Inserter(this, CurrentLanguage, CatalogID);
            return _inserter;
        }

        public Inserter GetInserter()
        {
            if (_inserter == null)
            {
                _inserter = new Inserter(this, CurrentLanguage, CatalogID);
            }
            return _inserter;
        }

        public List<IHolder> InsertAndReturn()
        {
            // Thrown before any transaction is opened, regardless of ThrowExceptions.
            if (_inserter == null)
            {
                throw new Exception("Перед вызовом метода Insert необходимо сконфигурировать Inserter посредством метода GetInserter.");
            }
            bool isNewT = false;

            // Insert runs every holder in one transaction. When the transaction was opened here,
            // all inserted rows commit together at the end or roll back together.
            if (Transaction == null)
            {
                IDbConnection conn = KORM.ORM.DataProvider.GetNewDbConnection();
                conn.Open();
                Transaction = conn.BeginTransaction();
                isNewT = true;
            }
            // The result list is created before the try block, so a swallowed failure still
            // returns the holders added before the error.
            List<IHolder> result = new List<IHolder>();
            try
            {
                foreach (InsertInfo iInfo in _inserter.AllItemsInfo)
                {
                    // Создаем и вставляем типизированную группу
                    if (iInfo.HolderType == DbItems.Group)
                    {
                        Group grp = new Group(iInfo.CurrentLanguage, iInfo.CatalogId);
                        grp.ParentId = iInfo.GroupId;
                        grp.Status = iInfo.Status;
                        // The row is inserted first and then reloaded with all properties. This
                        // fills Properties and AliasProperties, so the dynamic fields below can be
                        // found by alias or ID.
                        grp.InsertIdentity(Transaction);
                        grp.Select(LoadingType.AllProperties, Transaction);

                        Type type = grp.GetType();

                        // Проходимся по всем полям для которых ставим значения
                        foreach (InsertFieldInfo fInfo in iInfo.FieldsToSet)
                        {
                            // Для стандартных полей тупо рефлексией ставим
                            if (fInfo.StandartField != DbItemField.None)
                            {
                                // Standard fields are set by reflection using the enum name as the
                                // property name. An enum value with no matching public property
                                // makes GetProperty return null, and the resulting exception
                                // reaches the outer catch.
                                type.GetProperty(fInfo.StandartField.ToString()).
                                    SetValue(grp, fInfo.Value, null);
                            }
                            // Для не стандартных полей ставим в пропертю
                            else
                            {
                                // Не стандартное поле устанавливаем по алиасу
                                if (!string.IsNullOrEmpty(fInfo.FieldAlias))
                                {
                                    // An unknown alias or ID with ThrowExceptions set rolls back
                                    // and throws. The outer catch then tries to roll back the same
                                    // transaction again.
                                    if (grp.AliasProperties.ContainsKey(fInfo.FieldAlias))
                                    {
                                        grp.AliasProperties[fInfo.FieldAlias].ObjectValue = fInfo.Value;
                                    }
                                    else
                                    {
                                        if (this.ThrowExceptions)
                                        {
                                            if (isNewT)
                                            {
                                                Transaction.Rollback();
                                            }
                                            throw new Exception("Указанное свойство " + fInfo.FieldAlias
                                                + " отсутсвует у элементов данной группы/каталога");
                                        }
                                        else
                                        {
                                            // With ThrowExceptions off, a transaction opened here
                                            // is rolled back and the method returns at once with
                                            // IsErrors set, as the outer catch does. On a caller's
                                            // transaction the field is skipped and the loop goes on.
                                            this.IsErrors = true;
                                            if (isNewT)
                                            {
                                                Transaction.Rollback();
                                                return result;
                                            }
                                        }
                                    }
                                }
                                //Не стандартное поле устанавливаем по Id
                                else if (fInfo.FieldId > 0)
                                {
                                    if (grp.Properties.ContainsKey(fInfo.FieldId))
                                    {
                                        grp.Properties[fInfo.FieldId].ObjectValue = fInfo.Value;
                                    }
                                    else
                                    {
                                        if (this.ThrowExceptions)
                                        {
                                            if (isNewT)
                                            {
                                                Transaction.Rollback();
                                            }
                                            throw new Exception("Указанное свойство ID = " + fInfo.FieldId
                                                + " отсутсвует у элементов данной группы/каталога");
                                        }
                                        else
                                        {
                                            this.IsErrors = true;
                                            if (isNewT)
                                            {
                                                Transaction.Rollback();
                                                return result;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Writes the field values onto the freshly inserted row. Without this step
                        // only the bare identity row with parent and status would remain.
                        grp.Update(Transaction);
                        result.Add(grp);
                    }

                    // Not an else: a holder type that is neither Group nor Item is skipped and
                    // adds nothing to the result.
                    if (iInfo.HolderType == DbItems.Item)
                    {
                        Item item = new Item(iInfo.CurrentLanguage, iInfo.CatalogId);
                        item.GroupId = iInfo.GroupId;
                        item.Status = iInfo.Status;
                        item.InsertIdentity(Transaction);
                        item.Select(LoadingType.AllProperties, Transaction);

                        Type type = item.GetType();

                        // Проходимся по всем полям для которых ставим значения
                        foreach (InsertFieldInfo fInfo in iInfo.FieldsToSet)
                        {
                            // Для стандартных полей тупо рефлексией ставим
                            if (fInfo.StandartField != DbItemField.None)
                            {
                                type.GetProperty(fInfo.StandartField.ToString()).
                                    SetValue(item, fInfo.Value, null);
                            }
                            // Для не стандартных полей ставим в пропертю
                            else
                            {
                                // Не стандартное поле устанавливаем по алиасу
                                if (!string.IsNullOrEmpty(fInfo.FieldAlias))
                                {
                                    if (item.AliasProperties.ContainsKey(fInfo.FieldAlias))
                                    {
                                        item.AliasProperties[fInfo.FieldAlias].ObjectValue = fInfo.Value;
                                    }
                                    else
                                    {
                                        if (this.ThrowExceptions)
                                        {
                                            if (isNewT)
                                            {
                                                Transaction.Rollback();
                                            }
                                            throw new Exception("Указанное свойство " + fInfo.FieldAlias
                                                + " отсутсвует у элементов данной группы/каталога");
                                        }
                                        else
                                        {
                                            this.IsErrors = true;
                                            if (isNewT)
                                            {
                                                Transaction.Rollback();
                                                return result;
                                            }
                                        }
                                    }
                                }
                                //Не стандартное поле устанавливаем по Id
                                else if (fInfo.FieldId > 0)
                                {
                                    if (item.Properties.ContainsKey(fInfo.FieldId))
                                    {
                                        item.Properties[fInfo.FieldId].ObjectValue = fInfo.Value;
                                    }
                                    else
                                    {
                                        if (this.ThrowExceptions)
                                        {
                                            if (isNewT)
                                            {
                                                Transaction.Rollback();
                                            }
                                            throw new Exception("Указанное свойство ID = " + fInfo.FieldId
                                                + " отсутсвует у элементов данной группы/каталога");
                                        }
                                        else
                                        {
                                            this.IsErrors = true;
                                            if (isNewT)
                                            {
                                                Transaction.Rollback();
                                                return result;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        item.Update(Transaction);
                        result.Add(item);
                    }
                }
                // Commits only a transaction owned by this method. A caller's transaction is left
                // for the caller to commit.
                if (isNewT)
                {
                    Transaction.Commit();
                }
            }
            catch
            {
                if (isNewT)
                {
                    Transaction.Rollback();
                }

                if (this.ThrowExceptions)
                {
                    throw new Exception("Ошибка при попытке обновить элементы");
                }
                else
                {
                    this.IsErrors = true;
                }
            }
            finally
            {
                if (isNewT && Transaction.Connection != null && Transaction.Connection.State == System.Data.ConnectionState.Open)
                {
                    Transaction.Connection.Close();
                }
                if (isNewT)
                {
                    Transaction = null;
                }
            }
            return result;

        }
        #endregion

        #region Клонирование запроса
        /// <summary>
        /// Makes a separate query for independent reuse. Filter, sort and aggregation managers are
        /// cloned, but the transaction is shared by reference, and the Tag and MainIsolationLevel
        /// are not copied.
        /// </summary>
        public Query Clone()
        {
            Query q = new Query();
            q._aggregationType = this._aggregationType;
            if (_am != null)
            {
                q._am = new List<AggrField>();
                foreach (AggrField k in this._am) q._am.Add(k.Clone());
            }
            q._catalogID = _catalogID;
            q._currentLanguage = _currentLanguage;
            q._fm = _fm.Clone();
            if (_inserter != null) q._inserter = _inserter.Clone(q);
            q._isDbErrors = _isDbErrors;
            q._lastOperation = _lastOperation;
            q._pageNumber = _pageNumber;
            q._pageSize = _pageSize;
            if (_sm != null) q._sm = _sm.Clone();
            q._throwExceptions = _throwExceptions;
            q._transaction = _transaction;
            // The updater is cloned against this instance, not the new one, unlike the inserter
            // above.
            if (_updater != null) q._updater = _updater.Clone(this);
            return q;
        }
        #endregion
    }
}	
