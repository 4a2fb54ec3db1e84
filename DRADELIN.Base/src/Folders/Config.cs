/*
 * Loads folder templates into a shared static cache. Init clears the cache, then in one
 * transaction finds the base group by alias in table FoldersFactory.FoldersTableId or creates it,
 * wraps each item in a FolderTemplate and saves the title as the code for any folder whose code is
 * empty. FoldersFactory.Create reads FoldersBaseGroup, so Init must succeed before folders are
 * created.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Data;
using DRADELIN.Base.Common.Transactions;



namespace DRADELIN.Base.Folders
{
    /// <summary>
    /// Общие настройки папок
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Кеширование шаблонов папок
        /// </summary>
        public static Dictionary<long, FolderTemplate> FoldersCache = null;

        /// <summary>
        /// Null until Init finds or creates the group, and set back to null if creating it fails.
        /// </summary>
        public static Group FoldersBaseGroup = null;

        /// <summary>
        /// Инициализация настроек папок
        /// </summary>
        /// <param name="error">Текст ошибки</param>
        /// <returns></returns>
        public static bool Init(out string error)
        {
            error = "";
            FoldersBaseGroup = null;
            // Rebuilt on every call, so a repeated Init drops templates cached earlier.
            FoldersCache = new Dictionary<long, FolderTemplate>();

            string FOLDERS_BASEGROUP_ALIAS = "foldersbasegroup";

            error = TransactionHelper.InTransaction((t) =>
            {
                Query qBaseFolders = new Query(BaseInfo.ConfigSettings.DefaultLanguage, FoldersFactory.FoldersTableId).Condition(DbItemField.Alias, FOLDERS_BASEGROUP_ALIAS);
                qBaseFolders.Transaction = t;
                FoldersBaseGroup = qBaseFolders.QueryGroup();
                // A missing group is created at the root and reloaded in full so its Items can be
                // cached below.
                if (FoldersBaseGroup == null)
                {
                    FoldersBaseGroup = new Group(BaseInfo.ConfigSettings.DefaultLanguage, FoldersFactory.FoldersTableId);
                    FoldersBaseGroup.ParentId = 0;
                    FoldersBaseGroup.Title = "Папки";
                    FoldersBaseGroup.Alias = FOLDERS_BASEGROUP_ALIAS;
                    if (FoldersBaseGroup.InsertIdentity(t) == null)
                        FoldersBaseGroup = null;
                    else
                        FoldersBaseGroup.Select(LoadingType.Full, t);
                }
                if (FoldersBaseGroup != null)
                {
                    // Кеширование папок
                    foreach (var item in FoldersBaseGroup.Items.Values)
                    {
                        var folder = new FolderTemplate(item);
                        // Only the first item with a given ID is cached, which keeps Add from
                        // throwing on a duplicate.
                        if (!FoldersCache.ContainsKey(item.ID))
                        {
                            FoldersCache.Add(folder.ItemID, folder);
                        }
                    }

                    foreach (var folder in FoldersCache.Values)
                    {
                        // An empty code is filled from the title and saved at once; a failed save
                        // throws and stops the rest of the setup.
                        if (string.IsNullOrEmpty(folder.FolderCode))
                        {
                            folder.FolderCode = folder.Title;
                            if (!folder.Update(t))
                                throw new Exception("ошибка обновления поля FolderCode объекта Folder");
                        }
                    }

                    return "";
                }
                else
                {
                    return "Folders: base group is empty";
                }
            });

            // True only when the transaction returned an empty string.
            return string.IsNullOrEmpty(error);
        }
    }
}
