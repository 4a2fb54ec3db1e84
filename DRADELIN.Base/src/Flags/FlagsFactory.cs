/*
 * Creates flag templates and attaches flags to objects by template title. It checks that a flag
 * code is unique per object type, and records differences between an object's stored flags and a
 * new flag list as events on the object's event tape. Templates are looked up in the shared
 * Config.FlagsCache and stored as core items under Config.FlagsBaseGroup. The comparison must run
 * before the new list replaces the object's flags, because it reads the current list from the
 * object.
 */
using System;
using System.Collections.Generic;
using System.Data;
 using System.Linq;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Logging;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.ViewHelpers;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Events;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.UserLogs;

namespace DRADELIN.Base.Flags
{
    /// <summary>
    /// Фабрика работы с флагами
    /// </summary>
    public class FlagsFactory
    {
        /// <summary>
        /// Создание пустого шаблона флага
        /// </summary>
        /// <returns></returns>
        public static Flags.FlagTemplate AddFlag(IDbTransaction tran)
        {
            Flags.FlagTemplate FlagTemplate = null;
            // Returns null without creating anything when the flags base group is not configured.
            if (Config.FlagsBaseGroup != null)
            {
                FlagTemplate = new Flags.FlagTemplate(DRADELIN.Base.Common.CoreLink.CoreValues.AddCoreItem(17L, Config.FlagsBaseGroup.ID, tran));
            }

            return FlagTemplate;
        }

        /// <summary>
        /// Установка флага по его имени
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="flagTitle"></param>
        /// <param name="comment"></param>
        /// <param name="userId"></param>
        /// <param name="userName"></param>
        /// <param name="addingTime"></param>
        /// <returns></returns>
        public static bool SetFlagIfNotExistsByFlagTitle(List<Flags.FlagInfo> flags, string flagTitle, string comment, long userId, string userName, DateTime addingTime)
        {
            if (flags == null)
            {
                // A null list is replaced only locally, so in that case the caller sees the result
                // only through the return value.
                flags = new List<Flags.FlagInfo>();
            }

            // Titles are compared exactly and case-sensitively. An existing flag with the same
            // title leaves the list unchanged and returns false.
            if (flags.Count(x => x.Title == flagTitle) > 0)
                return false;

            // If several cached templates share a title, the first one in cache enumeration order
            // is used.
            Flags.FlagTemplate flagTemplate = Config.FlagsCache.Values.FirstOrDefault(x => x.Title == flagTitle);

            if (flagTemplate == null)
                return false;

            // The copy carries the template's settings and has NewFlag false, so setting a flag
            // this way triggers no notification through SendAddFlagNotification.
            Flags.FlagInfo flagInfo = flagTemplate.GetFlagInfo();

            flagInfo.Comment = comment;
            flagInfo.AddingTime = addingTime;
            flagInfo.UserId = userId;
            flagInfo.UserName = userName;

            flags.Add(flagInfo);

            return true;
        }

        /// <summary>
        /// Установка флага по его имени
        /// </summary>
        /// <param name="baseObject"></param>
        /// <param name="flagTitle"></param>
        /// <param name="comment"></param>
        /// <param name="userId"></param>
        /// <param name="userName"></param>
        public static void SetFlagIfNotExistsByFlagTitle(IFlags baseObject, string flagTitle, string comment, long userId, string userName)
        {
            if (baseObject == null)
                return;

            // When Flags is null, the comparison is false and the method continues, starting a new
            // list.
            if (baseObject.Flags?.Count(x => x.Title == flagTitle) > 0)
                return;

            Flags.FlagTemplate flagTemplate = Config.FlagsCache.Values.FirstOrDefault(x => x.Title == flagTitle);

            if (flagTemplate == null)
                return;

            Flags.FlagInfo flagInfo = flagTemplate.GetFlagInfo();

            flagInfo.Comment = comment;
            flagInfo.AddingTime = DateTime.Now;
            flagInfo.UserId = userId;
            flagInfo.UserName = userName;

            // A new list is built and assigned back, so the object's Flags setter runs instead of
            // the existing list being changed in place.
            List<Flags.FlagInfo> flags = baseObject.Flags?.ToList() ?? new List<Flags.FlagInfo>();

            flags.Add(flagInfo);

            baseObject.Flags = flags;
        }

        /// <summary>
        /// Проверка на существование шаблона флага с таким же кодом
        /// </summary>
        /// <param name="currentTemplateId">id текущего шаблона</param>
        /// <param name="code">код</param>
        /// <param name="objectType">объект</param>
        /// <param name="transaction">транзакция</param>
        /// <returns></returns>
        public static bool CheckFlagExistsByCode(long currentTemplateId, string code, Common.BaseObjects.BaseObjectTypes objectType, IDbTransaction transaction)
        {
            bool result = false;
            DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction(
                t =>
                    {
                        Query query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17L);
                        query.Transaction = t;

                        // A new template has id 0, so nothing is excluded. An existing template
                        // excludes itself so it does not match its own code.
                        if (currentTemplateId > 0)
                        {
                            query.Condition(DbItemField.ID, SearchSign.NotEqual, currentTemplateId);
                        }

                        // FlagTemplate keeps its code in MetaTitle and its object type in OwnerId,
                        // so a match means the same code under the same object type.
                        query.Condition(DbItemField.MetaTitle, code);
                        query.Condition(DbItemField.OwnerId, (long)objectType);
                        // Only items under the flags base group are searched, and any hit makes
                        // the result true.
                        if (query.QueryItem(Config.FlagsBaseGroup.ID) != null)
                            result = true;
                    }, transaction);

            return result;
        }

        public static void SetFlagsChangesToEventTape(long userId, string userName, IBaseObject baseObject, List<FlagInfo> newFlags, IDbTransaction transaction)
        {
            // Objects that do not implement IFlags produce no events.
            if (baseObject is IFlags)
            {
                IFlags obj = baseObject as IFlags;

                if (newFlags == null)
                {
                    newFlags = new List<FlagInfo>();
                }
                    // Flags are matched by TemplateId. Comments count as equal after lowercasing,
                    // removing spaces and trimming, so "Call Back" and "callback" record no
                    // change.
                    List<FlagInfo> addFlags = new List<FlagInfo>();
                List<FlagInfo> removeFlags = new List<FlagInfo>();
                List<FlagInfo> commentChanges = new List<FlagInfo>();

                if (obj.Flags != null)
                {
                    if (newFlags.Count > 0)
                    {
                        foreach (FlagInfo flag in newFlags)
                        {
                            // If several stored flags share a TemplateId, only the first is
                            // compared.
                            FlagInfo oldFlag = obj.Flags.FirstOrDefault(x => x.TemplateId == flag.TemplateId);
                            if (oldFlag == null)
                            {
                                addFlags.Add(flag);
                            }
                            else if (oldFlag.Comment.ToLower().Replace(" ", "").Trim()
                                  != flag.Comment.ToLower().Replace(" ", "").Trim())
                            {
                                // OldComment is written onto the caller's new flag object itself.
                                flag.OldComment = oldFlag.Comment;
                                commentChanges.Add(flag);
                            }
                        }
                    }

                    // The second pass finds removed flags. Its Count guard keeps each TemplateId
                    // in commentChanges at most once, even though both passes test the same
                    // comment difference.
                    if (obj.Flags.Count() > 0)
                    {
                        foreach (var flag in obj.Flags)
                        {
                            FlagInfo xFlag = newFlags.FirstOrDefault(x => x.TemplateId == flag.TemplateId);
                            if (xFlag == null)
                            {
                                removeFlags.Add(flag);
                            }
                            else if (
                                xFlag.Comment.ToLower().Replace(" ", "").Trim()
                                != flag.Comment.ToLower().Replace(" ", "").Trim() &&
                                commentChanges.Count(x => x.TemplateId == xFlag.TemplateId) == 0)
                            {
                                xFlag.OldComment = flag.Comment;
                                commentChanges.Add(xFlag);
                            }
                        }
                    }
                }
                else if (newFlags.Count > 0)
                {
                    // With no stored flags, every new flag is an addition.
                    addFlags.AddRange(newFlags);
                }

                List<FieldChange> fieldsChanges = new List<FieldChange>();

                foreach (FlagInfo flag in addFlags)
                {
                    // The list is recreated for each flag, so each event carries exactly one field
                    // change.
                    fieldsChanges = new List<FieldChange>();
                    fieldsChanges.Add(new FieldChange
                    {
                        FiledGroupName = "Параметры договора",
                        FiledName = "Флаги",
                        NewValue = flag.Title,
                        OldValue = "",
                        NewShortValue = flag.Title,
                        OldShortValue = "",
                    });
                    ChangesHistoryItemMessage ChangesHistoryItemMessage = new ChangesHistoryItemMessage
                    {
                        Changes = fieldsChanges
                    };

                    // An event is written only when the message is active. A null result from
                    // AddEvent throws, which stops all remaining events. Events are always filed
                    // under BaseObjectTypes.Contract, whatever the object's type.
                    if (ChangesHistoryItemMessage.IsActive && EventsFactory.AddEvent(0,
                        BaseObjectTypes.Contract,
                        baseObject.BaseObjectId,
                        EventSlaveObjectType.JSonChangesHistoryItem,
                        "",
                        userId,
                        userName,
                        "добавлен флаг",
                        Newtonsoft.Json.JsonConvert.SerializeObject(ChangesHistoryItemMessage),
                        DateTime.Now,
                        out var err,
                        false,
                        transaction) == null)
                    {
                        throw new SimpleErrorMessageException("ошибка добавления события в ленту");
                    }


                    // A non-blank comment posts a second event holding the trimmed text, with no
                    // user id or name.
                    if (flag.Comment.Trim() != "")
                    {
                        string cmt = flag.Comment.Trim();
                        var message = new ImagesMessage { MessageText = cmt };
                        if (EventsFactory.AddEvent(0,
                            BaseObjectTypes.Contract,
                            baseObject.BaseObjectId,
                            EventSlaveObjectType.JSonImagesMessage, "", null, null, "",
                            Newtonsoft.Json.JsonConvert.SerializeObject(message),
                            DateTime.Now,
                            out err,
                            false,
                            transaction) == null)
                        {
                            throw new SimpleErrorMessageException("ошибка добавления события в ленту");
                        }
                    }
                }

                foreach (FlagInfo flag in removeFlags)
                {
                    fieldsChanges = new List<FieldChange>();
                    // A removal stores the title in NewValue with an empty OldValue, exactly like
                    // an addition, so only the event text "удален флаг" tells the two apart.
                    fieldsChanges.Add(new FieldChange
                    {
                        FiledGroupName = "Параметры договора",
                        FiledName = "Флаги",
                        NewValue = flag.Title,
                        OldValue = "",
                        NewShortValue = flag.Title,
                        OldShortValue = "",
                    });

                    ChangesHistoryItemMessage ChangesHistoryItemMessage = new ChangesHistoryItemMessage
                    {
                        Changes = fieldsChanges
                    };

                    // This AddEvent overload takes no user id, name or trailing flag argument,
                    // unlike the one used for additions.
                    if (ChangesHistoryItemMessage.IsActive && EventsFactory.AddEvent(0,
                        BaseObjectTypes.Contract,
                        baseObject.BaseObjectId,
                        EventSlaveObjectType.JSonChangesHistoryItem,
                        "",
                        "удален флаг",
                        Newtonsoft.Json.JsonConvert.SerializeObject(ChangesHistoryItemMessage),
                        DateTime.Now,
                        out var err,
                        transaction) == null)
                    {
                        throw new SimpleErrorMessageException("ошибка добавления события в ленту");
                    }
                }

                foreach (FlagInfo flag in commentChanges)
                {
                    fieldsChanges = new List<FieldChange>();
                    // The new comment goes into NewValue and OldValue stays empty, even though
                    // OldComment was set during the comparison. The flag title appears only in the
                    // event text.
                    fieldsChanges.Add(new FieldChange
                    {
                        FiledGroupName = "Параметры договора",
                        FiledName = "Флаги",
                        NewValue = flag.Comment,
                        OldValue = "",
                        NewShortValue = flag.Comment,
                        OldShortValue = "",
                    });
                    ChangesHistoryItemMessage ChangesHistoryItemMessage = new ChangesHistoryItemMessage
                    {
                        Changes = fieldsChanges
                    };

                    if (ChangesHistoryItemMessage.IsActive && EventsFactory.AddEvent(0,
                        BaseObjectTypes.Contract,
                        baseObject.BaseObjectId,
                        EventSlaveObjectType.JSonChangesHistoryItem,
                        "",
                        "изменен флаг " + flag.Title,
                        Newtonsoft.Json.JsonConvert.SerializeObject(ChangesHistoryItemMessage),
                        DateTime.Now,
                        out var err,
                        transaction) == null)
                    {
                        throw new SimpleErrorMessageException("ошибка добавления события в ленту");
                    }
                }
            }
        }
    }
}
