/*
 * Creates and queries chat dialog records in the ChatDialogs table and builds the channel list
 * shown for them. Most lookups create a TaskFilter with CreateFilter, put a SQL condition and
 * parameters on it, run GetByFilter in the caller's transaction and throw filter.LastError when
 * the collection is null, while the two external-id lookups return null instead. Channel handling
 * depends on which integration setting equals "1", tried in the order Wazzup24, Teletype, Umnico,
 * and on the LineNumbersManager.Aliases catalog for sort order and filials.
 * RestoreCollectionFilter turns UI filter keys into GetTaskFilter arguments, and the last three
 * methods send raw SqlCommand queries through TransactionHelper.InTransaction.
 */
using System;
using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Integration;
using DRADELIN.Base.Integration.Wazzup24.Classes;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.WPF.Utils.Annotations;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Events;
using DRADELIN.Base.Log;
using DRADELIN.Base.Modules.DtoFactory;

namespace DRADELIN.Base.Chat
{
    public class ChatDialogsFactory : TaskBaseObjectFactory<ChatDialogInfo>
    {
        /// <summary>
        /// Passed to the base constructor and also spliced directly into the raw SQL text of the
        /// channel queries below, so it must hold a bare table name.
        /// </summary>
        public static String TableName = "ChatDialogs";

        public ChatDialogsFactory() : base(TableName)
        {

        }

        /// <summary>
        /// Returns the channels of the active messaging integration that the given filials may see,
        /// ordered by SortIndex; the result is empty when no integration is enabled or the
        /// integration reports no channels.
        /// </summary>
        public List<ChannelInfo> GetListChannels(List<Int64> aviableFilialsIds)
        {
            var result = new List<ChannelInfo>();
            var linesFromWazzupManager = new List<ChannelInfo>();

            // Only the first enabled integration in the order Wazzup24, Teletype, Umnico supplies
            // channels, even if several settings equal "1".
            if (Integration.Config.Wazzap24_Enabled == "1")
            {
                linesFromWazzupManager = Integration.Wazzup24.Manager.Chanells;
            }
            else if (Integration.Config.Teletype_Enabled == "1")
            {
                linesFromWazzupManager = Integration.Teletype.Manager.Chanells;
            }
            else if (Integration.Config.Umnico_Enabled == "1")
            {
                linesFromWazzupManager = Integration.Umnico.Manager.Chanells;
            }

            if (linesFromWazzupManager != null && linesFromWazzupManager.Count > 0)
            {
                // Without an alias catalog there is nothing to filter by, so every channel is
                // returned as reported by the else branch below.
                if (LineNumbersManager.Aliases != null)
                {
                    foreach (var lineFromWazzupManager in linesFromWazzupManager)
                    {
                        TypeLineNumberAlias lineType = TypeLineNumberAlias.Unknown;

                        string linePhone = "";

                        // The same precedence is checked again for each channel so that the fields
                        // used for number and type match the integration the list came from.
                        if (Integration.Config.Wazzap24_Enabled == "1")
                        {
                            linePhone = lineFromWazzupManager.plainId;
                            if (lineFromWazzupManager.transport == WazzupSettings.ChanellTransportWhatsApp || lineFromWazzupManager.transport == WazzupSettings.ChanellTransportWhatsAppBusiness)
                            {
                                lineType = TypeLineNumberAlias.MessangerWhatsapp;
                            }
                            else if (lineFromWazzupManager.transport == WazzupSettings.ChanellTransportTelegram)
                            {
                                lineType = TypeLineNumberAlias.MessangerTelegram;
                            }
                            else if (lineFromWazzupManager.transport == WazzupSettings.ChanellTransportAvito)
                            {
                                lineType = TypeLineNumberAlias.Avito;
                            }
                        }
                        else if (Integration.Config.Teletype_Enabled == "1")
                        {
                            linePhone = lineFromWazzupManager.plainId;
                            if (lineFromWazzupManager.transport == Integration.Teletype.Settings.ChannelTypeWhatsApp || lineFromWazzupManager.transport == Integration.Teletype.Settings.ChannelTypeWhatsAppBusiness)
                            {
                                lineType = TypeLineNumberAlias.MessangerWhatsapp;
                            }
                            else if (lineFromWazzupManager.transport == Integration.Teletype.Settings.ChannelTypeTelegram)
                            {
                                lineType = TypeLineNumberAlias.MessangerTelegram;
                            }
                            else if (lineFromWazzupManager.transport == Integration.Teletype.Settings.ChannelTypeAvito)
                            {
                                lineType = TypeLineNumberAlias.Avito;
                            }
                        }
                        else if (Integration.Config.Umnico_Enabled == "1")
                        {
                            // Umnico channels are keyed by identifier rather than plainId and are
                            // mapped only for whatsapp2 and telegram; any other transport, here or
                            // above, leaves lineType as Unknown.
                            linePhone = lineFromWazzupManager.identifier;
                            if (lineFromWazzupManager.ChannelType == Integration.Umnico.Classes.ChannelType.whatsapp2)
                            {
                                lineType = TypeLineNumberAlias.MessangerWhatsapp;
                            }
                            else if (lineFromWazzupManager.ChannelType == Integration.Umnico.Classes.ChannelType.telegram)
                            {
                                lineType = TypeLineNumberAlias.MessangerTelegram;
                            }
                        }


                        // The catalog entry must match both the line type and the number, so a
                        // channel with an Unknown type is only found if the catalog holds an
                        // Unknown entry for that number.
                        var lineFromCatalog = LineNumbersManager.Aliases.FirstOrDefault(x => x.TypeLineNumber == lineType && x.LineNumber == linePhone);

                        if (lineFromCatalog != null)
                        {
                            // A catalogued channel is kept when its main filial is available or,
                            // failing that, when any additional filial is: with available ids 3
                            // and 5, main 7 plus additional 5 is kept, while no main filial and no
                            // additional ones is skipped. aviableFilialsIds must not be null here.
                            if (!lineFromCatalog.MainFilial.HasValue || !aviableFilialsIds.Contains(lineFromCatalog.MainFilial.Value))
                            {
                                if (!aviableFilialsIds.Intersect(lineFromCatalog.AdditionalFilials).Any()) // допфилиалы тоже не подходят
                                {
                                    continue;
                                }
                            }

                            // The catalog's LineSortIndex overrides the channel's own SortIndex
                            // for the ordering below.
                            lineFromWazzupManager.SortIndex = lineFromCatalog.LineSortIndex;
                            result.Add(lineFromWazzupManager);
                        }
                        else
                        {
                            // Channels missing from the catalog skip the filial check entirely and
                            // keep their own SortIndex.
                            result.Add(lineFromWazzupManager);
                        }
                    }
                }
                else
                {
                    result.AddRange(linesFromWazzupManager);
                }
            }

            // OrderBy is stable, so channels with equal SortIndex keep the order the integration
            // listed them in.
            return result.OrderBy(x => x.SortIndex).ToList();
        }

        /// <summary>
        /// получить TaskFilter, получить коллекцию
        /// </summary>
        /// <param name="aviableUserFilials"> список доступных филиалов пользователя </param>
        /// <param name="currentUserFilial"> филиал по умолчанию </param>
        /// <param name="aviableUserCompanies"> список доступных юрлиц пользователя </param>
        public override object RestoreCollectionFilter(String moduleId, List<Int64> aviableUserFilials, Int64 currentUserFilial, List<Int64> aviableUserCompanies, Int64 currentUserId, List<String> currentUserRoles, Dictionary<String, String> filter, Int32? pageNumber, Int32? pageSize, String sortProperty,
            SortModes orderDirection)
        {
            var searchText = "";
            List<Int64> filialIds = null;
            DateTime? beginDateFrom = null;
            DateTime? beginDateTo = null;
            bool? isFinished = null;


            // filter must not be null, and keys other than the five handled below are ignored.
            foreach (var key in filter.Keys)
            {
                var setting = filter[key];
                switch (key)
                {
                    case "txtSmartFilter":
                        searchText = setting;
                        break;

                    case "ddlFilial":
                        // DtoUtils.RestoreFilials turns the raw setting into filial ids using the
                        // user's available filials and default filial; when the key is absent
                        // filialIds stays null and no filial condition is added.
                        filialIds = DtoUtils.RestoreFilials(setting, aviableUserFilials, currentUserFilial);
                        break;

                    case "dateDialogBeginFrom":
                        beginDateFrom = DtoUtils.RestoreDate(setting);
                        break;

                    case "dateDialogBeginTo":
                        beginDateTo = DtoUtils.RestoreDate(setting);
                        break;

                    case "ddlDialogStatus":
                        // "-1" or a non-numeric value leaves the status unfiltered; 1 selects
                        // finished dialogs and any other number, such as 0, selects open ones.
                        if (Int64.TryParse(setting, out var index) && setting != "-1")
                        {
                            isFinished = index == 1; // 0 - открыт, 1 - закрыт
                        }
                        break;
                }
            }

            // The lower bound comes from dateDialogBeginFrom and the upper bound from
            // dateDialogBeginTo. A missing date becomes MinSystemDate, which produces no clause.
            return GetTaskFilter(beginDateFrom ?? DateTime2.MinSystemDate, beginDateTo ?? DateTime2.MinSystemDate, isFinished, searchText, filialIds);
        }

        public TaskFilter GetTaskFilter(DateTime beginDateFrom, DateTime beginDateTo, bool? isFinished, String searchText, List<Int64> filialIds = null)
        {
            var result = CreateFilter();
            // A date equal to or below MinSystemDate counts as not set.
            if (beginDateFrom > DateTime2.MinSystemDate)
            {
                // The lower bound is strict and keeps its time of day, so a row created at exactly
                // that moment is excluded.
                result.AdditionalFilter = " CreationTime > @beginDateFrom";
                result.FilterParams.Add(new SqlParameter("@beginDateFrom", beginDateFrom));
            }
            if (beginDateTo > DateTime2.MinSystemDate)
            {
                if (!String.IsNullOrEmpty(result.AdditionalFilter))
                {
                    result.AdditionalFilter += " AND";
                }
                result.AdditionalFilter += " CreationTime < @beginDateTo";
                // The upper bound is moved to midnight after the To day and compared with <, so
                // every dialog created during the To day is included whatever time was passed in.
                result.FilterParams.Add(new SqlParameter("@beginDateTo", beginDateTo.Date.AddDays(1)));
            }

            if (isFinished != null)
            {
                if (!String.IsNullOrEmpty(result.AdditionalFilter))
                {
                    result.AdditionalFilter += " AND";
                }
                if (isFinished.Value)
                {
                    result.AdditionalFilter += " IsFinihed = 1";
                }
                else
                {
                    result.AdditionalFilter += " IsFinihed = 0";
                }
            }

            if (!String.IsNullOrEmpty(searchText))
            {
                if (!String.IsNullOrEmpty(result.AdditionalFilter))
                {
                    result.AdditionalFilter += " AND";
                }
                // The parentheses keep the three OR alternatives together so the AND with earlier
                // conditions applies to the whole group.
                result.AdditionalFilter += "(";

                result.AdditionalFilter += "employeename like @searchText OR DialogClientFio like @searchText OR ClientAccount like @searchText";

                result.AdditionalFilter += ")";
                // The text is wrapped in % for a contains match; % or _ typed into searchText
                // still act as LIKE wildcards.
                result.FilterParams.Add(new SqlParameter("@searchText", "%" + searchText + "%"));
            }

            if (filialIds != null && filialIds.Count > 0)
            {
                if (!String.IsNullOrEmpty(result.AdditionalFilter))
                {
                    result.AdditionalFilter += " AND ";
                }
                // The ids are Int64 values written into the SQL as literal numbers rather than
                // parameters, for example ids 3 and 5 give " objectid_3 in (3,5)".
                result.AdditionalFilter += " objectid_3 in (" + String.Join(",", filialIds) + ")";
            }

            return result;
        }

        /// <summary>
        /// Returns the newest open dialog for the client account on the channel, or null when there
        /// is none; a null collection from GetByFilter raises an exception carrying
        /// filter.LastError.
        /// </summary>
        public ChatDialogInfo GetOpenedDialogByPhone(string clientAccount, string channelId, [NotNull] IDbTransaction transaction)
        {
            ChatDialogInfo result = null;

            var filter = CreateFilter();
            filter.AdditionalFilter = " IsFinihed = 0 and ClientAccount = @clientAccount and ChannelId = @channelId";
            filter.OrderQuery = "order by CreationTime desc";
            filter.OrderColumnType = "datetime";
            filter.FilterParams.Add(new SqlParameter("@clientAccount", clientAccount));
            filter.FilterParams.Add(new SqlParameter("@channelId", channelId));

            var collection = GetByFilter(filter, transaction);

            if (collection == null)
            {
                throw new Exception(filter.LastError);
            }
            result = collection.FirstOrDefault();

            return result;
        }

        /// <summary>
        /// создать диалог
        /// </summary>
        public ChatDialogInfo AddDialog(Int64 userId, String userName, String channel, String channelId, String externalId, Int64 clientId, String clientFio, String clientAccount, String clientUsername, String chatType, [NotNull] IDbTransaction transaction)
        {
            // The creating user becomes both owner and employee, EndTime starts at the current
            // local time and FilialId starts at -1 until one of the rules below sets it.
            var dialog = new ChatDialogInfo
            {
                OwnerId = userId,
                OwnerTitle = userName,
                EmployeeId = userId,
                EmployeeTitle = userName,
                DialogClientId = clientId,
                DialogClientFio = clientFio,
                Channel = channel,
                ChannelId = channelId,
                ExternalCode = externalId,
                ClientAccount = clientAccount,
                ClientUsername = clientUsername,
                EndTime = DateTime.Now,
                FilialId = -1L
            };

            // The channel is looked up in the active integration, by id for Umnico and by
            // channelId otherwise; when found, its service name replaces the channel argument.
            ChannelInfo channelFromService = null;
            if (Integration.Config.Wazzap24_Enabled == "1")
            {
                channelFromService = Integration.Wazzup24.Manager.Chanells.FirstOrDefault(x => x.channelId == channelId);
            }
            else if (Integration.Config.Teletype_Enabled == "1")
            {
                channelFromService = Integration.Teletype.Manager.Chanells.FirstOrDefault(x => x.channelId == channelId);
            }
            else if (Integration.Config.Umnico_Enabled == "1")
            {
                channelFromService = Integration.Umnico.Manager.Chanells.FirstOrDefault(x => x.id == channelId);
            }

            if (channelFromService != null)
            {
                dialog.Channel = channelFromService.ChannelName;
            }

            // "-1" as chat type takes the filial of the current client session instead of the
            // catalog.
            if (chatType == "-1")
            {
                dialog.FilialId = ClientSession.Instance.CurrentFilial;
            }
            else if (!String.IsNullOrEmpty(chatType) && LineNumbersManager.Aliases != null)
            {
                // typeLineNumber stays 0 when chatType matches none of the known strings, which
                // skips the catalog lookup; Wazzup24 constants and Umnico enum names are both
                // accepted whatever integration is enabled.
                long typeLineNumber = 0;
                if (chatType == WazzupSettings.MessageChatTypeWhatsApp || chatType == WazzupSettings.MessageChatTypeWhatsAppBusiness || chatType == Integration.Umnico.Classes.ChannelType.whatsapp2.ToString())
                {
                    typeLineNumber = ((int)TypeLineNumberAlias.MessangerWhatsapp);
                }
                else if (chatType == WazzupSettings.MessageChatTypeTelegram || chatType == Integration.Umnico.Classes.ChannelType.telegram.ToString())
                {
                    typeLineNumber = ((int)TypeLineNumberAlias.MessangerTelegram);
                }
                else if (chatType == WazzupSettings.MessageChatTypeAvito)
                {
                    typeLineNumber = ((int)TypeLineNumberAlias.Avito);
                }

                if (typeLineNumber > 0 && channelFromService != null)
                {
                    // The catalog line may match the channel's plainId or its identifier, the two
                    // fields GetListChannels uses as the line number for the different
                    // integrations.
                    var lineFromCatalog = LineNumbersManager.Aliases.FirstOrDefault(x => (x.LineNumber == channelFromService.plainId || x.LineNumber == channelFromService.identifier) && x.TypeLineNumber == (TypeLineNumberAlias)typeLineNumber);
                    if (lineFromCatalog != null)
                    {
                        // A catalogued line with no main filial resets FilialId to -1 instead of
                        // using an additional filial.
                        dialog.FilialId = lineFromCatalog.MainFilial.HasValue ? lineFromCatalog.MainFilial.Value : -1;
                    }
                }
            }

            // The insert runs in the caller's transaction and a failure throws with the object's
            // LastError, so no half-created dialog is returned.
            if (!dialog.Add(transaction))
            {
                throw new Exception("ошибка создания диалога: " + dialog.LastError);
            }

            // The row is read back by its new Id in the same transaction so the returned object
            // holds the stored values; a read that does not load throws.
            dialog = new ChatDialogInfo(dialog.Id, transaction);

            if (!dialog.Loaded)
            {
                throw new Exception("ошибка выборки созданного диалога");
            }

            return dialog;
        }

        /// <summary>
        /// получить список диалогов по списку Id
        /// </summary>
        public List<ChatDialogInfo> GetDialogsByIds(List<Int64> ids, [NotNull] IDbTransaction transaction)
        {
            // An empty list returns at once, which also keeps the query from being built with an
            // empty in () list; ids must not be null.
            if (!ids.Any())
                return new List<ChatDialogInfo>();
            var filter = CreateFilter();
            // Ids are Int64, so they are written into the SQL as literal numbers.
            filter.AdditionalFilter = " id in (" + String.Join(",", ids) + ")";
            filter.OrderQuery = "order by CreationTime desc";
            filter.OrderColumnType = "datetime";

            var collection = GetByFilter(filter, transaction);

            if (collection == null)
            {
                throw new Exception(filter.LastError);
            }

            return collection.ToList();
        }

        /// <summary>
        /// Returns the first dialog with the given ExternalCode, open or finished, with null taken
        /// as an empty code; no ordering is set, so which match comes first is not fixed here, and
        /// a null collection yields null rather than an exception.
        /// </summary>
        public ChatDialogInfo GetDialogByExternalId(string externalId, [NotNull] IDbTransaction transaction)
        {
            var filter = CreateFilter();
            filter.AdditionalFilter = " ExternalCode = @externalId";
            filter.FilterParams.Add(new SqlParameter("@externalId", externalId ?? String.Empty));

            var collection = GetByFilter(filter, transaction);
            return collection?.FirstOrDefault();
        }

        /// <summary>
        /// Same lookup as GetDialogByExternalId but limited to dialogs with IsFinihed = 0.
        /// </summary>
        public ChatDialogInfo GetOpenedDialogByExternalId(string externalId, [NotNull] IDbTransaction transaction)
        {
            var filter = CreateFilter();
            filter.AdditionalFilter = " IsFinihed = 0 and ExternalCode = @externalId";
            filter.FilterParams.Add(new SqlParameter("@externalId", externalId ?? String.Empty));

            var collection = GetByFilter(filter, transaction);
            return collection?.FirstOrDefault();
        }

        /// <summary>
        /// Получить все незакрытые диалоги, у которых есть назначенный владелец (не системный сотрудник)
        /// исключаем диалоги пользователя, для отдельной выборки по нему.
        /// нужен для отображения или скрытия диалогов для пользователя на клиенте
        /// </summary>
        public List<ChatDialogInfo> GetNonFinishedDialogsForOtherUsers(Int64 userId, [NotNull] IDbTransaction transaction)
        {
            var filter = CreateFilter();
            // EmployeeId > 0 leaves out dialogs whose employee id is 0 or negative, and the second
            // clause drops the caller's own; userId is formatted into the SQL as a number.
            filter.AdditionalFilter = String.Format(" IsFinihed = 0 and EmployeeId > 0 and EmployeeId <> {0}", userId);
            filter.OrderQuery = "order by CreationTime desc";
            filter.OrderColumnType = "datetime";

            var collection = GetByFilter(filter, transaction);

            if (collection == null)
            {
                throw new Exception(filter.LastError);
            }

            return collection.ToList();
        }

        /// <summary>
        /// Получить все диалоги, которые еще не закрыты (и открытые и доступные для дальнейшего ответа)
        /// без пользователей, без проверки на моего пользователя, без проверки - что надо показать, а что нет
        /// </summary>
        public List<ChatDialogInfo> GetNonFinishedDialogs([NotNull] IDbTransaction transaction)
        {
            var filter = CreateFilter();
            filter.AdditionalFilter = " IsFinihed = 0";
            // Unlike the other lists, ordering is by EndTime, newest first.
            filter.OrderQuery = "order by endtime desc";
            filter.OrderColumnType = "datetime";

            var collection = GetByFilter(filter, transaction);

            if (collection == null)
            {
                throw new Exception(filter.LastError);
            }

            return collection.ToList();
        }

        /// <summary>
        /// Получить все диалоги по ответственному
        /// </summary>
        public List<ChatDialogInfo> GetDialogsForUser(Int64 userId, bool isFinished, [NotNull] IDbTransaction transaction)
        {
            var filter = CreateFilter();
            // The employee is matched through the filter's EmployeeId field rather than in
            // AdditionalFilter, which only holds the finished flag as 1 or 0.
            filter.EmployeeId = userId;
            filter.AdditionalFilter = $" IsFinihed = {(isFinished ? 1 : 0)}";
            filter.OrderQuery = "order by CreationTime desc";
            filter.OrderColumnType = "datetime";

            var collection = GetByFilter(filter, transaction);

            if (collection == null)
            {
                throw new Exception(filter.LastError);
            }

            return collection.ToList();
        }

        /// <summary>
        /// В таблице диалогов запрашиваем канал по его ChannelId в запросе
        /// </summary>
        public string GetChannelName(String channelId, IDbTransaction transaction = null)
        {
            string result = string.Empty;
            // The query runs through TransactionHelper.InTransaction with the optional caller
            // transaction, and the command is bound to the connection and transaction it hands in.
            TransactionHelper.InTransaction((t) =>
            {
                // TOP(1) without ORDER BY returns at most one name, but which row supplies it when
                // several share the ChannelId is not fixed by the query.
                var command = new SqlCommand($@"SELECT DISTINCT TOP(1) Channel 
                                FROM {TableName}
                                WHERE ChannelId = @channelId;",
                                t.Connection as SqlConnection)
                { Transaction = t as SqlTransaction };
                command.Parameters.AddWithValue("@channelId", channelId ?? String.Empty);
                SqlDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    result = reader[nameof(ChatDialogInfo.Channel)].ToString();
                }

                reader.Close();
            },
             transaction);

            // An empty string means no dialog used this ChannelId.
            return result;
        }

        /// <summary>
        /// В таблице диалогов запрашиваем канал по его Name в запросе
        /// </summary>
        public string GetChannelId(String channelName, IDbTransaction transaction = null)
        {
            string result = string.Empty;
            TransactionHelper.InTransaction((t) =>
            {
                // Without TOP, several distinct ChannelIds can share a name; the loop overwrites
                // result on each row, so the last one read is returned, and an empty string when
                // there is none.
                var command = new SqlCommand($@"SELECT DISTINCT ChannelId 
                                FROM {TableName}
                                WHERE Channel = @channelName;",
                                t.Connection as SqlConnection)
                { Transaction = t as SqlTransaction };
                command.Parameters.AddWithValue("@channelName", channelName ?? String.Empty);
                SqlDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    result = reader[nameof(ChatMessageInfo.ChannelId)].ToString();
                }
                reader.Close();
            },
             transaction);
            return result;
        }

        /// <summary>
        /// В таблице диалогов запрашиваем список ChannelId каналов клиента
        /// </summary>
        public List<String> GetChannelsIds(long clientId, IDbTransaction transaction = null)
        {
            var result = new List<String>();
            TransactionHelper.InTransaction((t) =>
            {
                // clientId is a long, so it is formatted into the SQL text as a literal number.
                SqlDataReader reader = new SqlCommand($@"SELECT DISTINCT ChannelId 
                                FROM {TableName}
                                WHERE DialogClientId = {clientId};",
                                t.Connection as SqlConnection)
                { Transaction = t as SqlTransaction }.ExecuteReader();

                while (reader.Read())
                {
                    var channelId = reader[nameof(ChatMessageInfo.ChannelId)].ToString();

                    // The Contains check guards against duplicates on top of DISTINCT, so each
                    // ChannelId appears once; no rows give an empty list.
                    if (!result.Contains(channelId))
                    {
                        result.Add(channelId);
                    }
                }

                reader.Close();
            },
             transaction);

            return result;
        }
    }
}
