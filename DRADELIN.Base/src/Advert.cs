/*
 * Keeps the static list of contract sources. Init finds or creates the group with alias "sources"
 * and wraps each of its items as a Source. It then makes sure the two system sources exist and
 * appends an in-memory Source for each line-number alias from LineNumbersManager. The filter and
 * lookup methods read that list and give empty or null results before Init has run. A Source is
 * backed either by a stored item, whose alias properties and MetaDescription hold its type, group
 * title and extra JSON settings, or, for line numbers, by plain fields that are never saved.
 */
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Telephony;

namespace DRADELIN.Base
{
    public static class AdvertExtention
    {
        /// <summary>
        /// Display text for an API type; None and any other value give an empty string.
        /// </summary>
        public static string ToBaseViewRepresentation(this Advert.ApiTypes instance)
        {
            switch (instance)
            {
                case Advert.ApiTypes.XCoreRequestApi:
                    return "XCore Request Api";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Russian display text for a source type, empty for values outside the three defined ones.
        /// </summary>
        public static string ToBaseViewRepresentation(this Advert.SourceType instance)
        {
            switch (instance)
            {
                case Advert.SourceType.Both:
                    return "источник и партнер";

                case Advert.SourceType.Source:
                    return "источник";

                case Advert.SourceType.Partner:
                    return "партнер";

                default:
                    return string.Empty;
            }
        }
    }

    public class Advert
    {
        #region Константы

        /// <summary>
        /// Строковое название повторного обращения
        /// </summary>
        public const string SecondRequestSourceTitle = "повторное обращение";

        /// <summary>
        /// Строковое название исходящего звонка
        /// </summary>
        public const string OutcomingCallSourceTitle = "исходящий звонок";

        /// <summary>
        /// Строковое название неизвестного источника
        /// </summary>
        public const string UnknownSourceTitle = "источник неизвестен";

        #endregion Константы

        public static Group SourcesBaseGroup = null;
        public static string SourcesBaseGroupAlias = "sources";
        /// <summary>
        /// Init fills this in order: stored items, then system sources, then line-number sources.
        /// It stays null until Init runs.
        /// </summary>
        public static List<Source> Sources = null;

        #region Инициализация

        /// <summary>
        /// Получениее источников имеющих тип
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<Source> GetSourcesWithSourceType()
        {
            // Lazy: the filter runs on enumeration, against Sources as it is at that time. A
            // line-number source is dropped when its alias record has DontUseBySource set. System
            // sources always report SourceType.Source and line-number sources default to Both, so
            // both kinds pass the type test.
            foreach (var source in Sources ?? new List<Source>())
            {
                if (source.IsLineNumber)
                {
                    var lineNumber = LineNumbersManager.GetLineNumberAlias(source.Alias);
                    if (lineNumber != null && lineNumber.DontUseBySource)
                    {
                        continue;
                    }
                }

                if (source.SourceType == SourceType.Both || source.SourceType == SourceType.Source)
                {
                    yield return source;
                }
            }
        }

        /// <summary>
        /// Получениее источников имеющих тип
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<Source> GetSourcesWithPartnerType()
        {
            // Line-number sources are never offered as partners, and system sources report
            // SourceType.Source, so only user item sources typed Both or Partner come out.
            foreach (var source in Sources ?? new List<Source>())
            {
                if (!source.IsLineNumber)
                {
                    if (source.SourceType == SourceType.Both || source.SourceType == SourceType.Partner)
                    {
                        yield return source;
                    }
                }
            }
        }

        /// <summary>
        /// Получениее источника из списка найденных по его наименованию
        /// </summary>
        /// <param name="sourceTitle"></param>
        /// <returns></returns>
        public static Source GetSourceByTitle(string sourceTitle)
        {
            // First source whose title matches exactly (ordinal, case-sensitive), or null when
            // none matches or Init has not run.
            return Sources?.FirstOrDefault(x => x.Title == sourceTitle) ?? null;
        }

        /// <summary>
        /// Ensures a system source with the given alias exists. Returns true if it is already in
        /// Sources or is inserted now, and false if insertion returned null. It reads Sources and
        /// SourcesBaseGroup, so Init calls it only after both are set.
        /// </summary>
        protected static bool CheckSystemSource(string alias, string title)
        {
            bool result = false;

            if (Sources.Where(x => x.Alias == alias).FirstOrDefault() == null)
            {
                Item item = new Item(BaseInfo.ConfigSettings.DefaultLanguage, 17L);
                item.Alias = alias;
                item.Title = title;
                item.GroupId = SourcesBaseGroup.ID;
                item.IsSystem = true;

                // The new item is reloaded and appended to Sources, so later lookups see it
                // without another Init.
                if (item.InsertIdentity() != null)
                {
                    item.Select();
                    Sources.Add(new Source(item));
                    result = true;
                }
            }
            else
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Инициализация источников договоров
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        public static bool Init(out string error)
        {
            // Returns true when the group exists and Sources ends up non-empty. A failed system
            // source check appends to error without clearing the result, so a caller may get true
            // together with a non-empty error.
            bool result = false;
            error = "";

            SourcesBaseGroup = new Tortalor.Aquilon2.Core.Query(BaseInfo.ConfigSettings.DefaultLanguage, 17L).Condition(DbItemField.Alias, SourcesBaseGroupAlias).QueryGroup();
            // Sources is reset before the group check, so a failed Init leaves an empty list
            // rather than old entries.
            Sources = new List<Source>();

            if (SourcesBaseGroup == null)
            {
                // When no group has the alias, a root-level group (ParentId 0) is created; a null
                // from InsertIdentity leaves it null and Init reports the failure.
                SourcesBaseGroup = new Tortalor.Aquilon2.Core.Group(BaseInfo.ConfigSettings.DefaultLanguage, 17L);
                SourcesBaseGroup.Alias = SourcesBaseGroupAlias;
                SourcesBaseGroup.ParentId = 0;
                SourcesBaseGroup.Title = "Источники договоров";
                if (SourcesBaseGroup.InsertIdentity() == null)
                {
                    SourcesBaseGroup = null;
                }
                else
                {
                    SourcesBaseGroup.Select();
                }
            }

            if (SourcesBaseGroup != null)
            {
                foreach (KeyValuePair<long, Item> item in SourcesBaseGroup.Items)
                {
                    Sources.Add(new Source(item.Value));
                }

                if (!CheckSystemSource("source_secondary", SecondRequestSourceTitle))
                {
                    error += "source secondary init fail" + Environment.NewLine;
                }

                if (!CheckSystemSource("source_outcoming_call", OutcomingCallSourceTitle))
                {
                    error += "source secondary init fail" + Environment.NewLine;
                }

                foreach (LineNumberAlias linenumber in LineNumbersManager.Aliases)
                {
                    // Arguments go in as (title, alias): the line alias becomes Title and
                    // GroupTitle, and the line number becomes Alias, which
                    // GetSourcesWithSourceType later passes to GetLineNumberAlias.
                    Sources.Add(new Source(linenumber.Alias, linenumber.LineNumber, true));
                }

                if (Sources.Count > 0)
                {
                    result = true;
                }
                else
                {
                    error = "sources list is empty";
                }
            }
            else
            {
                error = "base group init fail";
            }

            return result;
        }

        #endregion Инициализация

        /// <summary>
        /// Extra per-source settings, kept as JSON in the source item's MetaDescription through
        /// Source.AdditionalParams.
        /// </summary>
        public class SourceAdditionalParams
        {
            public bool SendWebHook { get; set; }

            public string WebHookUrl { get; set; } = string.Empty;

            public bool UseInPartnerSheme { get; set; }

            public bool SendToTelegram { get; set; }

            public string TelegramBotName { get; set; } = string.Empty;

            public string TelegramApiKey { get; set; } = string.Empty;

            public string TelegramChatId { get; set; } = string.Empty;

            public bool BlockChange { get; set; }

            public bool SendByApi { get; set; }

            public ApiTypes ApiType { get; set; } = ApiTypes.None;

            public string ApiServerAddress { get; set; } = string.Empty;

            public string ApiKey { get; set; } = string.Empty;
        }

        /// <summary>
        /// Stored as a long in alias property "intValue0". Both is 0, so it is also the value of an
        /// unset SourceType field.
        /// </summary>
        public enum SourceType
        {
            Both = 0,
            Source = 1,
            Partner = 2
        }

        public enum ApiTypes
        {
            /// <summary>
            /// None (-1) is the default ApiType of SourceAdditionalParams.
            /// </summary>
            None = -1,
            XCoreRequestApi = 0,
        }

        public class Source
        {

            protected bool _isLineNumber;
            protected string _title = "";
            protected string _alias = "";
            protected Item _sourceObj;

            /// <summary>
            /// Line-number constructor: there is no item, so values live in fields, and Update and
            /// Delele return false.
            /// </summary>
            public Source(string sourceTitle, string sourceAlias, bool isLineNumber)
            {
                _title = sourceTitle;
                _groupTitle = _title;
                _alias = sourceAlias;
                _isLineNumber = isLineNumber;
            }

            public Source(Item sourceObj)
            {
                _sourceObj = sourceObj;
            }

            private string _groupTitle = "";

            public string GroupTitle

            {
                get
                {
                    // Returns the item's "strValue1" text. It falls back to _groupTitle when there
                    // is no item or the value is null; for item-backed sources that fallback is
                    // the empty string.
                    return _sourceObj?.AliasProperties["strValue1"].StringValue ?? _groupTitle;
                }
                set
                {
                    if (_sourceObj != null)
                    {
                        _sourceObj.AliasProperties["strValue1"].ObjectValue = value;
                    }
                    else
                    {
                        _groupTitle = value;
                    }
                }
            }

            public SourceAdditionalParams AdditionalParams
            {
                // Each read deserializes a new object, so changes to it stick only after it is
                // assigned back. Returns null when there is no item or MetaDescription is empty.
                // Assigning null clears MetaDescription, and assignments are ignored when there is
                // no item. Nothing is stored until Update.
                get
                {
                    if (_sourceObj != null)
                    {
                        var metadata = _sourceObj.MetaDescription;
                        if (!string.IsNullOrEmpty(metadata))
                        {
                            return Newtonsoft.Json.JsonConvert.DeserializeObject(metadata, typeof(SourceAdditionalParams)) as SourceAdditionalParams;
                        }
                        return null;
                    }
                    return null;
                }
                set
                {
                    if (value != null && _sourceObj != null)
                    {
                        _sourceObj.MetaDescription = Newtonsoft.Json.JsonConvert.SerializeObject(value);
                    }
                    else if (_sourceObj != null)
                    {
                        _sourceObj.MetaDescription = string.Empty;
                    }
                }
            }

            public bool IsLineNumber
            {
                get
                {
                    return _isLineNumber;
                }
            }

            public override string ToString()
            {
                return Title;
            }

            /// <summary>
            /// Items are labelled system or user by IsSystem, line numbers as an incoming line, and
            /// itemless non-line sources as unknown.
            /// </summary>
            public string TypeTitle
            {
                get
                {
                    string result = "неизвестно";
                    if (_sourceObj != null)
                    {
                        if (_sourceObj.IsSystem)
                        {
                            result = "системный";
                        }
                        else
                        {
                            result = "пользовательский";
                        }
                    }
                    else if (_isLineNumber)
                    {
                        result = "входящая линия";
                    }
                    return result;
                }
            }
            public bool IsSystem
            {
                get
                {
                    return _sourceObj != null ? _sourceObj.IsSystem : false;
                }
            }
            public Item SourceObj
            {
                get
                {
                    return _sourceObj;
                }
                set { _sourceObj = value; }
            }
            public string Title
            {
                get
                {
                    return _sourceObj != null ? _sourceObj.Title : _title;
                }
                set
                {
                    // _title is written even when an item exists, but Title reads the item's title
                    // whenever there is one.
                    _title = value;
                    if (_sourceObj != null)
                    {
                        _sourceObj.Title = value;
                    }
                }
            }
            public string Alias
            {
                get
                {
                    return _sourceObj != null ? _sourceObj.Alias : _alias;
                }
            }
            public long Id
            {
                get
                {
                    // -1 marks sources with no stored item.
                    return _sourceObj != null ? _sourceObj.ID : -1;
                }
            }

            private SourceType _sourceType;

            public SourceType SourceType
            {
                get
                {
                    // System sources always report Source, whatever is stored. Otherwise the
                    // stored text is converted with GetLong and cast. A null value falls back to
                    // _sourceType, which the setter never writes for item-backed sources, so those
                    // read as Both.
                    if (IsSystem)
                    {
                        return SourceType.Source;
                    }
                    var sourceType = _sourceObj?.AliasProperties["intValue0"].StringValue;
                    if (sourceType == null)
                    {
                        return _sourceType;
                    }
                    else
                    {
                        return (SourceType)Utils.CommonTools.GetLong(sourceType);
                    }
                }
                set
                {
                    if (_sourceObj != null)
                    {
                        _sourceObj.AliasProperties["intValue0"].ObjectValue = (long)value;
                    }
                    else
                    {
                        _sourceType = value;
                    }
                }
            }

            /// <summary>
            /// Stores the item within the given transaction; returns false for itemless sources.
            /// </summary>
            public bool Update(System.Data.IDbTransaction transaction)
            {
                bool success = false;

                if (_sourceObj != null)
                {
                    success = CoreValues.UpdateCoreItem(_sourceObj, transaction);
                }

                return success;
            }

            /// <summary>
            /// Deletes and erases the item in one transaction on its own connection. Erase runs
            /// only if Delete succeeded, either failure rolls back, and any exception yields false.
            /// The source remains in Sources.
            /// </summary>
            public bool Delele()
            {
                bool success = false;

                if (_sourceObj != null)
                {
                    try
                    {
                        using (var connection = new SqlConnection(BaseInfo.ConfigSettings.ConnectionString))
                        {
                            connection.Open();
                            SqlTransaction transaction = connection.BeginTransaction();

                            if (_sourceObj.Delete(transaction) == true && _sourceObj.Erase(transaction) == true)
                            {
                                transaction.Commit();
                                success = true;
                            }
                            else
                            {
                                transaction.Rollback();
                            }

                            connection.Close();
                        }
                    }
                    catch
                    {
                        success = false;
                    }
                }

                return success;
            }
        }
    }
}
