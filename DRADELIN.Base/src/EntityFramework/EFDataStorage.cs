/*
 * Entity Framework context for EntityCheck rows, also exposed through
 * IDataCollectionProvider<EntityCheck>, whose explicit members forward to the EnitiesChecks set
 * and the base DbContext. Set ConnectionString before reading Instance.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
using DRADELIN.Base.EntityFramework.Model;
using System.Threading.Tasks;
using DRADELIN.Base.Common.Utils.Dal;
using DRADELIN.Base.Common.Utils;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace DRADELIN.Base.EntityFramework
{
  public class EFDataStorage : DbContext, IDataCollectionProvider<EntityCheck>
  {
    /// <summary>
    /// Each read builds a new context from the current ConnectionString, so changes must be saved
    /// through the same instance that queued them.
    /// </summary>
    public static EFDataStorage Instance
    {
      get
      { return new EFDataStorage(ConnectionString); }
    }

    /// <summary>
    /// Строка подключения к базе
    /// </summary>
    public static string ConnectionString { get; set; }

    protected EFDataStorage(string connectionString):base(connectionString)
    {

    } 
    public IDbSet<EntityCheck> EnitiesChecks { get; set; }


    #region Реализация IDataCollectionProvider<EntityCheck>
    [NotMapped]
    IQueryable<EntityCheck> IDataCollectionProvider<EntityCheck>.Data => EnitiesChecks;

    EntityCheck IDataCollectionProvider<EntityCheck>.Add(EntityCheck item)
    {
      return EnitiesChecks.Add(item);
    }

    EntityCheck IDataCollectionProvider<EntityCheck>.Remove(EntityCheck item)
    {
      // Remove only works on tracked entities, so a detached item is attached first and the
      // tracked instance is then removed.
      item = EnitiesChecks.Attach(item);
      return EnitiesChecks.Remove(item);
    }

    void IDataCollectionProvider<EntityCheck>.SaveChanges()
    {
      base.SaveChanges();
    }
    async Task IDataCollectionProvider<EntityCheck>.SaveChangesAsync()
    {
      await base.SaveChangesAsync();
    }
    #endregion
  }
}
