/*
 * Carries the settings a loading call needs, as public fields with defaults: catalog, language,
 * group, status, loading depth, paging, filter and sort managers, extra select fields, owner and
 * transaction. It is built either from a catalog id alone, keeping every default, or from a Query.
 * The Query path copies the catalog, language and filter and sort managers, and overrides paging
 * only when the query sets it.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Data;
using Tortalor.KORM;

#endregion Usings

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    ///     Входной параметр для методов загрузки
    /// </summary>
    public class LoadingArguments
    {
        public LoadingArguments(long catalogid)
        {
            catalogId = catalogid;
        }

        public LoadingArguments(Query query)
        {
            catalogId = query.CatalogID;
            currentLanguage = query.CurrentLanguage;

            filterManager = query.GetFilterManager();
            sortManager = query.GetSortManager();

            currentLanguage = query.CurrentLanguage;
            if (query.PageSize.HasValue)
            {
                pageSize = query.PageSize.Value;
            }
            if (query.PageNumber.HasValue)
            {
                pageNumber = query.PageNumber.Value;
            }
        }

        public long catalogId;

        public ContentLanguage currentLanguage = BaseInfo.ConfigSettings.DefaultLanguage;

        public long groupId = -1;

        public HolderStatus holderStatus = HolderStatus.Active;

        public LoadingType loadingType = LoadingType.GlobalProperties;

        public long pageNumber = 0;

        /// <summary>
        /// Defaults to long.MaxValue, with page 0, unless a Query supplies paging.
        /// </summary>
        public long pageSize = long.MaxValue;

        public SortManager sortManager = new SortManager();

        public FilterManager filterManager = new FilterManager();

        public List<AddField> additionalFields = new List<AddField>();

        public List<long> properties;
        
        public User owner;
        public long ownerId = -1;

        public long ItemsCount = -1;

        public string mainTableName = "maintable";
        public string mainIsolationLevel = "readpast";

        public bool loadFields = true;

        public IDbTransaction transaction = null;
    }

    public class AddField
    {
        public string Field;
        public string Alias;
        public string Table = "";

        public string FullField
        {
            get
            {
                // A field already qualified with a dot is used as it stands; otherwise it is
                // prefixed with Table, so Field "title", Alias "t" and Table "p" give "p.title as
                // t".
                if (Field.Contains("."))
                {
                    return string.Format("{0} as {1}", Field, Alias);
                }
                else
                {
                    return string.Format("{2}.{0} as {1}", Field, Alias, Table);
                }
            }
        }

        public Property Property = null;

        public AddField(string field, string alias, Property property)
        {
            Field = field;
            Alias = alias;
            Property = property;
        }
    }
}
