/*
 * Loads, searches and creates vehicle records stored as core items in catalog Config.CatalogId.
 * Every filter from CreateNewFilter excludes items flagged IsAutoModel. Each found item is turned
 * into an AutoInfo through the type registered in Config.AutoType.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Tortalor.Aquilon2.Core;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Auto
{
   public class VehicleItemsFactory : CoreBaseObjectFactory<AutoInfo>
   {
      public VehicleItemsFactory()
         : base(Config.CatalogId)
      {
      }

      public override Query CreateNewFilter()
      {
         return CreateNewEmptyFilter().Condition("IsAutoModel", false);
      }

      public override AutoInfo Create(Item item)
      {
         // Unlike AddAuto, this has no fallback: Config.AutoType must be set to a type whose
         // constructor takes an Item.
         return (AutoInfo)Activator.CreateInstance(Config.AutoType, item);
      }


      public List<AutoInfo> SearchAutos(string pattern)
      {
         // Only vehicles with a non-empty title are searched.
         var query = CreateNewFilter().Condition(DbItemField.Title, SearchSign.NotEqual, "");
         if (!String.IsNullOrEmpty(pattern))
         {
            var subQuery = CreateNewEmptyFilter().Or().Condition(DbItemField.Title, SearchSign.LIKE, "%" + pattern + "%");
            // Brand aliases let one spelling find the other, so "бмв" also adds title conditions
            // for "bmw".
            var markas = CarTypes.GetMarkaPatterns(pattern);
            foreach (var marka in markas)
			{
				subQuery = subQuery.Or().Condition(DbItemField.Title, SearchSign.LIKE, "%" + marka + "%");
			}
			subQuery.Condition("gosNumber", SearchSign.LIKE, "%" + pattern + "%");
			subQuery.Condition("CustomCode1", SearchSign.LIKE, "%" + pattern + "%");
			subQuery.Condition("CustomCode2", SearchSign.LIKE, "%" + pattern + "%");
			subQuery.Condition(DbItemField.Title, SearchSign.LIKE, "%" + pattern + "%");
			query.And(subQuery);
         }
         // A null result from GetByFilter becomes an empty list.
         return GetByFilter(query, null)?.ToList() ?? new List<AutoInfo>();
      }

      public IEnumerable<AutoInfo> GetByIds(IEnumerable<long> ids, IDbTransaction transaction)
      {
         // Non-positive and repeated ids are dropped. A null input, or one with nothing left after
         // filtering, returns an empty sequence without querying.
         var ids_ = ids?.Where(id => 0 < id).Distinct()?.ToList();
         if (ids_ == null || 0 >= ids_.Count)
         {
            return Enumerable.Empty<AutoInfo>();
         }
         var results = new List<AutoInfo>();

         // Each part from SplitArray(250) is queried with an IN condition, and the results are
         // appended in part order.
         foreach (var part in ids_.SplitArray(250))
         {
            var query = CreateNewFilter();
            query.Condition(DbItemField.ID, SearchSign.In, part);
            results.AddRange(GetByFilter(query, transaction));
         }
         return results;
      }

      public AutoInfo GetByExternalCode(string regNumber, IDbTransaction transaction)
      {
         // A null or empty number returns null without a query.
         if (!String.IsNullOrEmpty(regNumber))
         {
            return GetItemByFilter(CreateNewFilter().Condition("ExternalCode", SearchSign.LIKE, regNumber), transaction);
         }
         return null;
      }

      public AutoInfo GetByRegNumber(string regNumber, IDbTransaction transaction)
      {
         if (!String.IsNullOrEmpty(regNumber))
         {
            return GetItemByFilter(CreateNewFilter().Condition("gosNumber", SearchSign.LIKE, regNumber), transaction);
         }
         return null;
      }
      public AutoInfo AddAuto(IDbTransaction tran)
      {
         var item = CoreValues.AddCoreItem(Config.CatalogId, 0, tran);
         // Without a registered AutoType, the new core item is wrapped in a plain AutoInfo.
         if (Config.AutoType == null)
         {
            return new AutoInfo(item);
         }
         return (AutoInfo)Activator.CreateInstance(Config.AutoType, item);
      }
     
   }




}
