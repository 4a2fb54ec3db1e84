using System;
using System.Collections.Generic;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Хранит данные для вставки значения одного поля
    /// </summary>
    [Serializable]
    public class InsertFieldInfo
    {
        /// <summary>
        /// Алиас обновляемого поля
        /// </summary>
        public string FieldAlias;

        /// <summary>
        ///  Новое значение поля
        /// </summary>
        public object Value;

        /// <summary>
        /// Тип обновляемого поля
        /// </summary>
        public DbItemField StandartField = DbItemField.None;

        /// <summary>
        /// ID обновляемого поля
        /// </summary>
        public long FieldId = -1;

        public InsertFieldInfo()
        { }

        public InsertFieldInfo(DbItemField standartField, object value)
        {
            StandartField = standartField;

            Value = value;
        }

        public InsertFieldInfo(long fieldId, object value)
        {
            FieldId = fieldId;

            Value = value;
        }

        public InsertFieldInfo(string fieldAlias, object value)
        {
            FieldAlias = fieldAlias;

            Value = value;
        }

        public InsertFieldInfo Clone()
        {
            // Value is shared by reference; only the alias string is copied.
            return new InsertFieldInfo { FieldAlias = FieldAlias == null ? null : (string)FieldAlias.Clone(), FieldId = FieldId, StandartField = StandartField, Value = Value };
        }
    }

    [Serializable]
    public class InsertInfo                
    {
        public DbItems HolderType;

        public List<InsertFieldInfo> FieldsToSet;
        
        /// <summary>
        ///  ContentLanguage с которым создаётся объект
        /// </summary>
        public ContentLanguage CurrentLanguage;

        /// <summary>
        /// Идентификатор каталога
        /// </summary>
        public long CatalogId;

        /// <summary>
        /// Идентификатор группы
        /// </summary>
        public long GroupId;

        public HolderStatus Status;

        public InsertInfo()
        {
        }

        /// <summary>
        /// FieldsToSet must not be null here, or the loop throws. CurrentLanguage is shared, not
        /// copied.
        /// </summary>
        public InsertInfo Clone()
        {
            var r = new InsertInfo();
            r.CatalogId = CatalogId;
            r.CurrentLanguage = CurrentLanguage;
            r.GroupId = GroupId;
            r.HolderType = HolderType;
            r.Status = Status;

            r.FieldsToSet = new List<InsertFieldInfo>();
            foreach(var f in FieldsToSet)
            {
                r.FieldsToSet.Add(f.Clone());
            }

            return r;
        }
    }

    /// <summary>
    /// Слияние информации о вставляемых объектах в один INSERT-запрос
    /// </summary>
    [Serializable]
    public class Inserter
    {
        /// <summary>
        /// Каталог по умолчанию
        /// </summary>
        private long CatalogId;

        /// <summary>
        /// Язык по умолчанию
        /// </summary>
        private ContentLanguage CurrentLanguage;
        
        /// <summary>
        /// Одновременнное создание нескольких обьектов.
        /// </summary>        
        private List<InsertInfo> _allItemsInfo = new List<InsertInfo>();

        /// <summary>
        /// Одновременнное создание нескольких обьектов
        /// </summary>
        public List<InsertInfo> AllItemsInfo
        {
            get { return _allItemsInfo; }
            set { _allItemsInfo = value; }
        }

        /// <summary>
        /// Stays null until Clear, ClearAll, NewGroup or NewItem runs, so calling SetField before
        /// any of them throws NullReferenceException.
        /// </summary>
        private List<InsertFieldInfo> _fieldsInfo;

        public List<InsertFieldInfo> FieldsInfo
        {
            get { return _fieldsInfo; }
            set { _fieldsInfo = value; }
        }

        public List<InsertFieldInfo> ToFieldsInfo()
        {
            return _fieldsInfo;
        }

        protected Query _query;
                        
        public Inserter(Query query, ContentLanguage currentLanguage, long catalogId)
        {
            _query = query;
            CurrentLanguage = currentLanguage;
            CatalogId = catalogId;
        }

        /// <summary>
        /// Меняет значение данного поля на данном языке в добавляемом обьекте.
        /// </summary>
        /// <param name="standartField">Стандартное поле</param>
        /// <param name="value">Значение</param>
        /// <returns></returns>
        public Inserter SetField(DbItemField standartField, object value)
        {
            if (standartField == DbItemField.None)
            {
                throw new ArgumentException("Argument 'standartField' can`t be 'None'.");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            _fieldsInfo.Add(new InsertFieldInfo(standartField, value));

            return this;
        }

        /// <summary>
        /// Меняет значение данного поля на данном языке в добавляемом обьекте.
        /// </summary>
        /// <param name="fieldId">ID поля</param>
        /// <param name="value">Значение</param>
        /// <returns></returns>
        public Inserter SetField(long fieldId, object value)
        {          
            // Zero is a valid id; -1 marks an id that is not set.
            if (0 > fieldId)
            {
                throw new ArgumentException("Argument 'fieldId' can`t be lower than zero.");
            }

            if (null == value)
            {
                throw new ArgumentNullException("value");
            }

            _fieldsInfo.Add(new InsertFieldInfo(fieldId, value));

            return this;
        }

        /// <summary>
        /// Меняет значение данного поля на данном языке в добавляемом обьекте.
        /// </summary>
        /// <param name="fieldAlias">Алиас поля</param>
        /// <param name="value">Значение</param>
        /// <returns></returns>
        public Inserter SetField(string fieldAlias, object value)
        {
            if (null == fieldAlias)
            {
                throw new ArgumentNullException("fieldAlias");
            }

            if (null == value)
            {
                throw new ArgumentNullException("value");
            }

            _fieldsInfo.Add(new InsertFieldInfo(fieldAlias, value));

            return this;
        }

        /// <summary>
        /// Очистка информации для вставки
        /// </summary>        
        public Inserter Clear()
        {
            _fieldsInfo = new List<InsertFieldInfo>();
            return this;
        }

        /// <summary>
        /// Очистка всей информации.
        /// </summary>
        /// <returns></returns>
        public Inserter ClearAll()
        {
            // Clear runs first so _fieldsInfo is also a fresh list unattached to any object.
            Clear();
            _allItemsInfo = new List<InsertInfo>();
            return this;
        }

        /// <summary>
        /// Добавляет новую группу в массив параметров объектов для вставки с параметрами по умолчанию.
        /// </summary>
        /// <returns></returns>
        public Inserter NewGroup()
        {
            return NewGroup(CatalogId);
        }

        /// <summary>
        /// Добавляет новую группу в массив параметров объектов для вставки с параметрами по умолчанию.
        /// </summary>
        /// <param name="catalogId">Идентификатор каталога, к которому принадлежит группа.</param>
        /// <returns></returns>
        public Inserter NewGroup(long catalogId)
        {
            return NewGroup(catalogId, -1);
        }

        /// <summary>
        /// Добавляет новую группу в массив параметров объектов для вставки с параметрами по умолчанию.
        /// </summary>
        /// <param name="parentGroupId">Идентификатор родительской группы. Если -1, то группа будет корневой.</param>
        /// <param name="catalogId">Идентификатор каталога, к которому принадлежит группа.</param>
        /// <returns></returns>
        public Inserter NewGroup(long catalogId, long parentGroupId)
        {
            return NewGroup(catalogId, parentGroupId, HolderStatus.Active);
        }

        /// <summary>
        /// Добавляет новую группу в массив параметров объектов для вставки с параметрами по умолчанию.
        /// </summary>
        /// <param name="parentGroupId">Идентификатор родительской группы. Если -1, то группа будет корневой.</param>
        /// <param name="catalogId">Идентификатор каталога, к которому принадлежит группа.</param>
        /// <param name="holderStatus">Статус.</param>
        /// <returns></returns>
        public Inserter NewGroup(long catalogId, long parentGroupId, HolderStatus holderStatus)
        {
            return NewGroup(catalogId, parentGroupId, holderStatus, CurrentLanguage);
        }

        /// <summary>
        /// Добавляет новую группу в массив параметров объектов для вставки с параметрами по умолчанию.
        /// </summary>
        /// <param name="parentGroupId">Идентификатор родительской группы. Если -1, то группа будет корневой.</param>
        /// <param name="catalogId">Идентификатор каталога, к которому принадлежит группа.</param>
        /// <param name="holderStatus">Статус.</param>
        /// <param name="language">Язык</param>
        /// <returns></returns>
        public Inserter NewGroup(long catalogId, long parentGroupId, HolderStatus holderStatus, ContentLanguage language)
        {
            _fieldsInfo = new List<InsertFieldInfo>();
            var i = new InsertInfo();
            i.CatalogId = catalogId;
            i.GroupId = parentGroupId;
            i.HolderType = DbItems.Group;
            i.Status = holderStatus;
            i.CurrentLanguage = language;
            i.FieldsToSet = _fieldsInfo;
            _allItemsInfo.Add(i);

            return this;
        }

        /// <summary> 
        /// Добавляет новый итем в массив параметров объектов для вставки с параметрами по умолчанию.
        /// </summary>
        public Inserter NewItem()
        {
            return NewItem(CatalogId);
        }

        /// <summary>
        /// Добавляет новый итем в массив параметров объектов для вставки с параметрами по умолчанию.
        /// </summary>
        /// <param name="catalogId">Идентификатор каталога, к которому принадлежит запись.</param>
        /// <returns></returns>
        public Inserter NewItem(long catalogId)
        {
            return NewItem(catalogId, -1);
        }

        /// <summary>
        /// Добавляет новый итем в массив параметров объектов для вставки с параметрами по умолчанию.
        /// </summary>
        /// <param name="groupId">Идентификатор группы, которой будет принадлежать запись. Если -1, то запись будет корневой.</param>
        /// <param name="catalogId">Идентификатор каталога, к которому принадлежит запись.</param>
        /// <returns></returns>
        public Inserter NewItem(long catalogId, long groupId)
        {
            return NewItem(catalogId, groupId, HolderStatus.Active);
        }

        /// <summary>
        /// Добавляет новый итем в массив параметров объектов для вставки с параметрами по умолчанию.
        /// </summary>
        /// <param name="groupId">Идентификатор группы, которой будет принадлежать запись. Если -1, то запись будет корневой.</param>
        /// <param name="catalogId">Идентификатор каталога, к которому принадлежит запись.</param>
        /// <param name="holderStatus">Статус.</param>        
        /// <returns></returns>
        public Inserter NewItem(long catalogId, long groupId, HolderStatus holderStatus)
        {
            return NewItem(catalogId, groupId, holderStatus, CurrentLanguage);
        }

        /// <summary>
        /// Добавляет новый итем в массив параметров объектов для вставки с параметрами по умолчанию.
        /// </summary>
        /// <param name="groupId">Идентификатор группы, которой будет принадлежать запись. Если -1, то запись будет корневой.</param>
        /// <param name="catalogId">Идентификатор каталога, к которому принадлежит запись.</param>
        /// <param name="holderStatus">Статус.</param>
        /// <param name="language">Язык</param>        
        /// <returns></returns>
        public Inserter NewItem(long catalogId, long groupId, HolderStatus holderStatus, ContentLanguage language)
        {
            _fieldsInfo = new List<InsertFieldInfo>();
            var i = new InsertInfo();
            i.CatalogId = catalogId;
            i.GroupId = groupId;
            i.HolderType = DbItems.Item;
            i.Status = holderStatus;
            i.CurrentLanguage = language;
            i.FieldsToSet = _fieldsInfo;
            _allItemsInfo.Add(i);

            return this;
        }

        /// <summary>
        /// Возвращает ссылку на запрос, из которого был вызван этот инсертер
        /// </summary>
        /// <returns></returns>
        public Query ReturnToQuery()
        {
            return _query;
        }

        /// <summary>
        /// Создает копию этого инсертера
        /// </summary>
        /// <param name="q">Запрос, который заполняется параметрами</param>        
        /// <returns>Новый заполненный инсертер</returns>
        public Inserter Clone(Query q)
        {
            // The copy keeps this inserter's default language and catalog but is bound to q.
            var r = new Inserter(q, CurrentLanguage, CatalogId);

            if (null != _allItemsInfo)
            {
                r._allItemsInfo = new List<InsertInfo>();

                foreach (InsertInfo info in _allItemsInfo)
                {
                    r._allItemsInfo.Add(info.Clone());
                }
            }

            // _fieldsInfo is cloned separately from AllItemsInfo, so in the copy it no longer
            // points at the last InsertInfo's FieldsToSet; SetField on the copy will not change
            // its cloned objects until NewGroup or NewItem is called.
            if (null != _fieldsInfo)
            {
                r._fieldsInfo = new List<InsertFieldInfo>();

                foreach (InsertFieldInfo info in _fieldsInfo)
                {
                    r._fieldsInfo.Add(info.Clone());
                }
            }

            return r;
        }
    }
}
