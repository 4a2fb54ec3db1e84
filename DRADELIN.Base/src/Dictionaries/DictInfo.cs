/*
 * Wraps a catalog group as an in-memory list of DictValue entries, loaded either by querying the
 * group's items under a given transaction or from a supplied item collection. Lookups such as
 * GetValue, CodeExists and GetIntervalValue scan only that in-memory Items list. The add and
 * delete methods write through CoreValues inside TransactionHelper.InTransaction and then bring
 * Items into line. Loading, AddValue, AddIntervalValue and DeleteValue all end with Resort, so
 * Items stays ordered by Index and GetNextIndex can extend it. Group-level settings such as Code
 * and IsInterval are read from alias properties of the wrapped group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.CoreLink;

namespace DRADELIN.Base.Dictionaries
{
    /// <summary>
    /// обертка над системным справочником
    /// </summary>
    public class DictInfo
    {
        protected Group _group; //текущая группа (справочник)
        /// <summary>
        /// Each constructor builds a fresh list, and each Resort on a non-empty list replaces it
        /// with a new sorted one, so a reference held by a caller can go stale after adds or
        /// deletes.
        /// </summary>
        public List<DictValue> Items = new List<DictValue>(); //элементы справочника

        public DictInfo(Group group, global::System.Data.IDbTransaction transaction)
        {
            Items = new List<DictValue>();
            _group = group;

            var q = new Query(BaseInfo.ConfigSettings.DefaultLanguage, group.CatalogId);
            // The transaction is attached before QueryItems is called, so the read is made with
            // the caller's transaction.
            q.Transaction = transaction;
            // Only the Values of the returned collection are wrapped; its keys are not used.
            var items = q.QueryItems(group.ID);
            foreach (var item in items.Values)
            {
                var dictVal = new DictValue(item);

                Items.Add(dictVal);
            }
            // Sorting here makes Items follow Index order, whatever order the query returned.
            Resort();
        }

        public DictInfo(Group group, IEnumerable<Item> items)
        {
            Items = new List<DictValue>();
            _group = group;

            // Builds the list from items already loaded, with no database access.
            foreach (var item in items)
            {
                var dictVal = new DictValue(item);

                Items.Add(dictVal);
            }

            Resort();
        }

        //находит элемент по коду или названию.  false - поиск по названию, true - поиск по коду
        public DictValue GetValue(string val, bool getByCode = false)
        {
            // A null search value returns null without scanning.
            if (val == null)
            {
                return null;
            }
            // Only the search value is trimmed; stored titles and codes are lowercased but not
            // trimmed, so " Red " matches a stored "red" but not a stored "red ".
            var searchPattern = val.ToLower().Trim();

            if (!getByCode)
            {
                // When several items share a title, the first in Index order wins.
                return Items.FirstOrDefault(x => x.Title.ToLower() == searchPattern);
            }
            else
            {
                return Items.FirstOrDefault(x => x.Code.ToLower() == searchPattern);
            }
        }

        //текущая группа
        public Group DictGroup
        {
            get
            {
                return _group;
            }
        }

        //обновить название, тип и т.д.
        public bool Update()
        {
            return this._group.Update();
        }

        //отображать справочник как интервалы значений
        public bool IsInterval
        {
            get
            {
                // True only when the alias value equals "interval" exactly, with case counting.
                return this._group.AliasProperties["GroupStaticListURL"].StringValue == "interval";
            }
        }

        //название
        public string Title
        {
            get
            {
                return _group.Title;
            }
            set
            {
                _group.Title = value;
            }
        }

        public override string ToString()
        {
            return _group.Title;
        }

        //код
        public string Code
        {
            get
            {
                // The dictionary's code is kept in the group's "GroupStaticURL" alias property.
                return this._group.AliasProperties["GroupStaticURL"].StringValue;
            }
        }

        //определить след. индекс в списке (длы сортировки)
        public long GetNextIndex()
        {
            // Example: indices 1, 3 and 7 give 8, and an empty list gives 1; gaps are never
            // filled.
            long newIndex = 1;
            if (Items != null && Items.Count > 0)
            {
                newIndex = Items.Max(x => x.Index) + 1;
            }
            return newIndex;
        }

        //пересортировать список по индексу
        public void Resort()
        {
            if (Items != null && Items.Count > 0)
            {
                // OrderBy is stable, so items with equal Index keep their relative order.
                Items = Items.OrderBy(x => x.Index).ToList();
            }
        }

        //проверка, существует ли значение с таким кодом (currentValue - текущий редактируемый элемент)
        public bool CodeExists(string code, DictValue currentValue)
        {
            // While editing, a clash with the edited item itself is ignored: only the first item
            // with that code in Index order is compared with currentValue by ItemID.
            if (currentValue != null)
            {
                DictValue valueWithCode = Items.FirstOrDefault(x => x.Code.ToLower() == code.ToLower());
                return valueWithCode != null && valueWithCode.ItemID != currentValue.ItemID;
            }
            else
            {
                // Compares case-insensitively without trimming, so "ab" and "AB" clash but "ab "
                // and "ab" do not.
                return Items.Where(x => x.Code.ToLower() == code.ToLower()).Count() > 0;
            }
        }

        public bool IsSystem
        {
            get
            {
                return _group.IsSystem;
            }
            set
            {
                _group.IsSystem = value;
            }
        }

        public void DeleteValueIfExist(string itemCode, global::System.Data.IDbTransaction tran = null)
        {
            // Unlike CodeExists, this comparison is exact and case-sensitive, and only the first
            // matching item is deleted.
            var existedItem = Items.FirstOrDefault(i => i.Code == itemCode);

            if (existedItem != null)
                DeleteValue(existedItem, tran);
        }

        //удаление элемента справочника
        public void DeleteValue(DictValue val, global::System.Data.IDbTransaction tran = null)
        {
            DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction(delegate (System.Data.IDbTransaction t)
            {
                // A failed core delete throws before Items is touched, so the list still holds the
                // value.
                if (!CoreValues.DeleteCoreItem(val.DBItem, tran))
                {
                    throw new Exception("ошибка удаления элемента справочника");
                }

                // Matched by ItemID rather than by reference, so a different DictValue instance
                // for the same item is still removed.
                DictValue sdv = Items.FirstOrDefault(x => x.ItemID == val.ItemID);
                if (sdv != null)
                {
                    Items.Remove(sdv);
                }

                Resort();

            }, tran);
        }

        public DictValue AddValueIfNotExists(string title, string code, long index, string colorCode, global::System.Data.IDbTransaction tran = null, bool isSystem = false)
        {
            // The duplicate check is by code only, case-insensitively; a null result means nothing
            // was added.
            if (!CodeExists(code, null))
            {
                return AddValue(title, code, index, colorCode, tran, isSystem);
            }

            return null;
        }

        /// <summary>
        /// Добавление значения справочника если ни одно значение не имеет такой же код или название
        /// </summary>
        /// <param name="titleOrCode"></param>
        /// <param name="tran"></param>
        /// <returns></returns>
        public bool AddValueIfNotExistsWithSameCodeOrTitle(string titleOrCode, global::System.Data.IDbTransaction tran = null)
        {
            // The trimmed, lowercased pattern is checked against both codes and titles; true means
            // the value is present afterwards, not necessarily newly added.
            var pattern = titleOrCode.ToLower().Trim();

            if (CodeExists(pattern, null))
                return true;

            if (Items.Any(i => i.Title.ToLower() == pattern))
                return true;

            // The untrimmed input becomes both title and code, which AddValue then trims, and the
            // value goes to the end of the order with an empty colour.
            var isAdded = AddValue(titleOrCode, titleOrCode, GetNextIndex(), "", tran);

            return isAdded != null;
        }

        /// <summary>
        /// Сериализация справочника в транспортный объект
        /// </summary>
        /// <returns></returns>
        public DictInfoDto ToDto()
        {
            var dto =new DictInfoDto()
            {
                Code = Code,
                Title = Title,
                IsSystem = IsSystem,
                Values = Items.Select(x => x.ToDto()).ToList()
            };


            return dto;
        }

        //добавление элемента в справочник
        public DictValue AddValue(string title, string code, long index, string colorCode, global::System.Data.IDbTransaction tran = null, bool isSystem = false)
        {
            return DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction(delegate (System.Data.IDbTransaction t)
            {
                // Trim needs title, code and colorCode to be non-null.
                title = title.Trim();
                code = code.Trim();
                colorCode = colorCode.Trim();
                // A new core item is created under this group within transaction t, and its global
                // properties are loaded before it is wrapped and its properties are set.
                Tortalor.Aquilon2.Core.Item addedItem = DRADELIN.Base.Common.CoreLink.CoreValues.AddCoreItem(17L, _group.ID, t);
                addedItem.Select(LoadingType.GlobalProperties, t);
                DictValue dv = new DictValue(addedItem);
                dv.Title = title;
                dv.Code = code;
                dv.ColorCode = colorCode;
                dv.Index = index;
                dv.IsSystem = isSystem;

                // The properties set through dv are saved by updating addedItem; a failed update
                // throws, and the value reaches Items only after a successful one.
                var updateResult = DRADELIN.Base.Common.CoreLink.CoreValues.UpdateCoreItem(addedItem, t);
                if (!updateResult)
                {
                    throw new Exception("ошибка обновления элемента справочника");
                }
                Items.Add(dv);
                Resort();
                return dv;

            }, tran);
        }

        //добавление элемента-интервала в справочник
        public DictValue AddIntervalValue(string title, string code, long index, string colorCode, bool isSystem, string leftBorderStr, string rightBorderStr, global::System.Data.IDbTransaction tran = null)
        {
            return DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction(delegate (System.Data.IDbTransaction t)
            {
                title = title.Trim();
                code = code.Trim();
                colorCode = colorCode.Trim();
                Tortalor.Aquilon2.Core.Item addedItem = DRADELIN.Base.Common.CoreLink.CoreValues.AddCoreItem(17L, _group.ID, t);
                addedItem.Select(LoadingType.GlobalProperties, t);
                DictValue dv = new DictValue(addedItem);
                dv.Title = title;
                dv.Code = code;
                dv.ColorCode = colorCode;
                dv.Index = index;
                dv.IsSystem = isSystem;
                // CommonTools.GetLong is given 0 as the fallback for each border string.
                dv.LeftBorder = DRADELIN.Base.Utils.CommonTools.GetLong(leftBorderStr, 0);
                dv.RightBorder = DRADELIN.Base.Utils.CommonTools.GetLong(rightBorderStr, 0);
                var updateResult = DRADELIN.Base.Common.CoreLink.CoreValues.UpdateCoreItem(addedItem, t);
                if (!updateResult)
                {
                    throw new Exception("ошибка обновления элемента справочника");
                }
                Items.Add(dv);
                Resort();
                return dv;

            }, tran);
        }

        //вытащить элемент справочника, если его значения лежат в качестве интервалов по левой и правой границе
        public DictValue GetIntervalValue(long fixedValue)
        {
            // The match is left-open and right-closed, LeftBorder < x <= RightBorder, first in
            // Index order. Example: with (0,10] and (10,20], x = 10 gives the first, 11 gives the
            // second, and 0 gives null.
            return Items.FirstOrDefault(i => (i.LeftBorder < fixedValue && !(i.RightBorder < fixedValue)));
        }
    }
}
