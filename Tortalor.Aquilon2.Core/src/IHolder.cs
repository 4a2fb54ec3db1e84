/*
 * A contract for a stored entity that owns properties. It covers identity and text fields,
 * property dictionaries keyed by id or alias, and persistence calls. Every persisting call has a
 * twin that takes an IDbTransaction, so several calls can share one transaction. InsertIdentity
 * returns an object, and Select returns an IHolder loaded to the depth named by LoadingType.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Tortalor.Aquilon2.Core
{
    public interface IHolder
    {
        long ID { get; set; }
        long OwnerId { get; set; }
        long CatalogId { get; set; }
        string Title { get; set; }
        string Description { get; set; }
        string Alias { get; set; }
        string Buffer { get; set; }
        DateTime CreationDate { get; set; }
        DateTime LastModification { get; set; }
        Dictionary<long, Property> Properties { get; set; }
        Dictionary<long, Property> GlobalProperties { get; set; }
        Dictionary<string, Property> AliasProperties { get; set; }
        Dictionary<long, PropertiesGroup> PropertiesGroups { get; set; }
        HolderStatus Status { get; set; }
        ContentLanguage CurrentLanguage { get; set; }

        bool Update();
        bool Update(IDbTransaction tran);
        bool Delete();
        bool Delete(IDbTransaction tran);
        bool Erase();
        bool Erase(IDbTransaction tran);
        /// <summary>
        /// LoadingType.Full and the Cyrillic-named alias both equal AllProperties, and FLAT equals
        /// None, so an implementation receives the same value for each pair.
        /// </summary>
        IHolder Select(LoadingType loadingType);
        IHolder Select(LoadingType loadingType, IDbTransaction tran);
        Dictionary<string, object> SelectBy(string propertyName);
        Dictionary<string, object> SelectBy(string propertyName, IDbTransaction transaction);
        object InsertIdentity();
        object InsertIdentity(bool isUseId);
        object InsertIdentity(IDbTransaction tran);
        object InsertIdentity(IDbTransaction tran, bool isUseId);

        CurrentLink CurrentLink { get; set; }
        Dictionary<string, List<Property>> AdditionalFields { get; set; }
    }
}
