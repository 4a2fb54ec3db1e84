/*
 * Builds and runs contract lookups, searches, number checks and number generation, and reads
 * per-document-pack penalty and payment settings from configuration. GetSearchFilterForSmsEvents
 * and GetSearchFilter each set a base condition on contract state and pass it to
 * AddConditionsToQuery, which adds filial, company, client, family, text, flag and client-status
 * conditions. GetNextDogovorNumber first branches on the installation's registration key, then on
 * the document pack, and otherwise hands the work to DogovorNumbersGenerator. The bilet branches
 * call RemovePrefixFromDogNumber to strip the generator's prefix before adding the filial prefix.
 * The nested Settings class turns string configuration values into numbers or flags, returning 0
 * or false for packs it does not handle.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;

using DRADELIN.Base;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Filials;
using DRADELIN.Finmonitoring;
using DRADELIN.Common;
using DRADELIN.Common.Contracts;
using System.Collections;
using System.Xml.Serialization;
using OBBELOR.Libs.Text;

using Tortalor.Aquilon2.Core;
using DRADELIN.ARP.InterOp;
using RoleModuleSettings = DRADELIN.Base.UserRoles.RoleModuleSettings;


namespace RennoLio
{
    public partial class Dogovor
    {
        #region Начало установки функций без конфигов

        /// <summary>
        /// Writes a new creation date straight to the items_16 row whose id is dogId, bypassing the
        /// item factories. status becomes true only after ExecuteNonQuery returns, so a failed open
        /// or command throws instead of returning false. The affected-row count is not checked, so
        /// true is also returned when no row has that id.
        /// </summary>
        public static bool UpdateCreationDate(DateTime date, long dogId)
        {
            bool status = false;

            using (SqlConnection azConnection = new SqlConnection(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.ConnectionString))
            {
                azConnection.Open();
                // The command starts with empty text, and the statement is assigned next. The date
                // and id go in as parameters, not into the SQL string.
                SqlCommand azCommand = new SqlCommand("", azConnection);
                azCommand.CommandText = "update items_16 set creationdate = @creationdate where id = @id";
                azCommand.Parameters.AddWithValue("@creationdate", date);
                azCommand.Parameters.AddWithValue("@id", dogId);
                azCommand.ExecuteNonQuery();
                // The explicit Close comes before the using block ends and disposes the connection
                // anyway.
                azConnection.Close();

                status = true;
            }

            return status;
        }
        #endregion
        #region Определение полей договора

        /// <summary>
        /// Loads the record through ContractItemsFactory and converts it with "as". An item that is
        /// not a DogovorInfo therefore comes back as null rather than throwing.
        /// </summary>
        public static DogovorInfo GetDogovor(long dogId)
        {
            return new ContractItemsFactory().GetById(dogId) as DogovorInfo;
        }

        #endregion


        #region Поиск договоров
        /// <summary>
        /// Добавляет в запрос поиска договоров условия согласно настройкам доступа к просмотру договоров 
        /// </summary>
        /// <param name="filter">Запрос поиска договоров</param>
        /// <returns></returns>
        public static Query AddConditionsToQuery(Query filter, RoleModuleSettings.CommonPermitionLevels accessLevel, List<long> filialIds, List<long> companyIds,
            string text, string dogovorPackAlias, List<DRADELIN.Base.Dogovors.DogovorFamily?> familys,
            long clientId, IEnumerable<ClientLoyaltyStatusTypes?> clientLoyaltyStatuses,
            IEnumerable<ClientLegalStatusTypes?> clientLegalStatuses, List<string> flags = null, List<string> excludingFlags = null)
        {
            // A null filter is returned as null with no conditions added, so callers must check
            // the result.
            if (filter == null)
            {
                return null;
            }

            if (filialIds != null)
            {
                // The filial condition is added only when the list has at least one positive id,
                // but the whole list is passed to In. For example, {0} adds nothing, while {0, 5}
                // adds In (0, 5).
                if (filialIds.Count(fId => fId > 0) > 0)
                {
                    filter.Condition(DogovorFields.FILIAL, SearchSign.In, filialIds);
                }
            }

            if (companyIds != null)
            {
                // The company condition is skipped when the count of positive ids equals the
                // number of companies in CompaniesBuffer, which is read as "all companies
                // selected". For example, with 3 buffered companies, {1, 2, 3} adds no condition
                // and {1, 2} adds In (1, 2). Duplicate ids count twice in this comparison.
                if (companyIds.Count(compId => compId > 0) != DRADELIN.Base.Companies.Config.CompaniesBuffer.Values.Count)
                {
                    filter.Condition("companyId", SearchSign.In, companyIds);
                }
            }

            // A clientId of zero or less means no client restriction.
            if (clientId > 0)
            {
                filter.Condition((long)WellKnownContractTableFields.ClientId, clientId);
            }

            if (!string.IsNullOrEmpty(dogovorPackAlias))
            {
                filter.Condition(DbItemField.Alias, dogovorPackAlias);
            }

            if (familys != null)
            {
                // The condition is added only when at least one family is non-null. It then
                // compares against the family codes of the non-null entries only.
                if (familys.Count(f => f != null) > 0)
                {
                    filter.Condition(DogovorFields.FAMILY, SearchSign.In,
                        familys.Where(f => f != null).Select(f => f.Value.GetDogovorFamilyCode()));
                }
            }

            // At or below the Basiс access level, the text filter is built here and always joined.
            // A non-empty text matches either the client's full name or the contract number. An
            // empty text is replaced by an ID-below-zero condition, so an empty search does not
            // bring back every contract.
            if (accessLevel <= RoleModuleSettings.CommonPermitionLevels.Basiс)
            {
                Query textFilter = new Query(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, (long)ItemTypes.Contract);

                if (!string.IsNullOrEmpty(text))
                {
                    // The name pattern is the trimmed text followed by a space and a wildcard, so
                    // "Ivan" matches "Ivan Petrov" but not "Ivanov". The number pattern on the
                    // next line matches the text anywhere in StringNumber.
                    textFilter = textFilter.Or().Condition("fullClientFIO", SearchSign.LIKE, text.Trim() + " %");
                    textFilter = textFilter.Condition((long)WellKnownContractTableFields.StringNumber, SearchSign.LIKE, "%" + text.Trim() + "%");
                }
                else
                {
                    textFilter = textFilter.Condition(DbItemField.ID, SearchSign.Lower, 0);
                }

                filter = filter.And(textFilter);
            }
            else
            {
                // Above the basic level, text matching is left to
                // XLContractItemsFactory.AppendTextFilter, which returns the filter to use from
                // here on.
                filter = new XLContractItemsFactory().AppendTextFilter(filter, text);
            }

            // A configuration switch chooses between two flag storages. The first branch matches
            // template ids inside the dogFlags text. The second branch matches pipe-delimited
            // codes in flagCodes.
            if (DRADELIN.Base.Config.UseOldVersion(new DateTime(2024, 8, 1),
                "GetDogovorTarifValues", "AddConditionsToQuery"))
            {
                if (flags != null && flags.Count > 0)
                {
                    Query flagsFilter = new Query(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, (long)ItemTypes.Contract);

                    // A list holding a single empty string means "contracts without flags". That
                    // is matched as dogFlags equal to "" or "[]".
                    if (flags.Count == 1 && string.IsNullOrEmpty(flags[0]))
                    {
                        flagsFilter.Or()
                            .Condition("dogFlags", SearchSign.Equal, "")
                            .Condition("dogFlags", SearchSign.Equal, "[]");
                    }
                    else
                    {
                        foreach (string flag in flags)
                        {
                            // For flag 12 the pattern is %TemplateId":12,%. The trailing comma
                            // keeps 12 from matching a template id of 123.
                            string s = "%TemplateId\":" + flag + ",%";
                            flagsFilter.Or().Condition("dogFlags", SearchSign.LIKE, s);
                        }
                    }

                    // All flag alternatives are joined to the main filter as one group, so a
                    // contract needs any one of the listed flags.
                    filter.And(flagsFilter);
                }

                if (excludingFlags != null && excludingFlags.Count > 0)
                {
                    foreach (string flag in excludingFlags)
                    {
                        // Each excluded flag adds its own negated LIKE condition on the same
                        // pattern shape used for included flags.
                        filter.AndNot().Condition("dogFlags", SearchSign.LIKE, "%TemplateId\":" + flag + ",%");
                    }

                    filter.And();
                }
            }
            else 
            {
                if (flags != null && flags.Count > 0)
                {
                    Query flagsFilter = new Query(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, (long)ItemTypes.Contract);

                    if (flags.Count == 1 && string.IsNullOrEmpty(flags[0]))
                    {
                        // Here "no flags" is matched only as an empty flagCodes value; there is no
                        // "[]" variant.
                        flagsFilter.Condition("flagCodes", SearchSign.Equal, "");
                    }
                    else
                    {
                        foreach (string flag in flags)
                        {
                            // For code A1 the pattern is %|A1|%. The pipes on both sides stop A1
                            // from matching inside a longer code such as A12.
                            string s = "%|" + flag + "|%";
                            flagsFilter.Or().Condition("flagCodes", SearchSign.LIKE, s);
                        }
                    }

                    filter.And(flagsFilter);
                }


                if (excludingFlags != null && excludingFlags.Count > 0)
                {
                    foreach (string flag in excludingFlags)
                    {
                        filter.AndNot().Condition("flagCodes", SearchSign.LIKE, "%|" + flag + "|%");
                    }

                    filter.And();
                }
            }

            // Null statuses are dropped and the rest are cast to their numeric values. The
            // condition is added only if at least one value remains, so a list of nulls adds
            // nothing.
            var clientLegalStatusesID = clientLegalStatuses != null
                ? clientLegalStatuses.NotNull().Select(s => (long)s).ToList()
                : null;

            if (clientLegalStatusesID != null && clientLegalStatusesID.Any())
            {
                filter = filter.Condition("ClientLegalStatus", SearchSign.In, clientLegalStatusesID);
            }

            // The loyalty statuses follow the same rule: nulls are skipped, and an empty result
            // adds no condition.
            var clientLoyaltyStatusesId = clientLoyaltyStatuses != null
                ? clientLoyaltyStatuses.NotNull().Select(s => (long)s).ToList()
                : null;

            if (clientLoyaltyStatusesId != null && clientLoyaltyStatusesId.Any())
            {
                filter = filter.Condition("ClientLoyaltyStatus", SearchSign.In, clientLoyaltyStatusesId);
            }

            return filter;
        }
        #endregion

        #region Поиск договоров для sms-оповещений
        /// <summary>
        /// Возвращает условие запроса договоров для sms-оповещений
        /// </summary>
        /// <returns></returns>
        public static Query GetSearchFilterForSmsEvents(DRADELIN.Base.UserRoles.RoleModuleSettings.CommonPermitionLevels accessLevel, 
                    long filialId, List<long> aviableUserFilials, string text, string dogovorPackAlias, long clientId)
        {            
            // Определение параметров запроса
            Query query = new Query(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, (long)Tortalor.Aquilon2.Core.ItemTypes.Contract);
            
            // выбираем активные или на стадии ДКП
            query.And(new Query()
                                  .Or().Condition(DogovorFields.STATES, (long)DogovorState.Opened)
                                  .Or().Condition(DogovorFields.STATES, (long)DogovorState.Sold)
                                  .Condition(DogovorFields.STATES, (long)DogovorState.Realisation));

            //возвращаем доп. условия
            return AddConditionsToQuery(query, accessLevel, filialId > 0 ? new List<long> { filialId } : aviableUserFilials, null, text, dogovorPackAlias, null, clientId, 
                null, null, null, null);
        }
        #endregion

        #region Поиск договоров

        /// <summary>
        /// Searches contracts within a state range, optionally for one filial. A filialId of -1
        /// passes no filial list. Any other value passes a one-element list, which
        /// AddConditionsToQuery ignores unless it is positive, so 0 also means all filials.
        /// Company, family, flag and client-status filters are not used.
        /// </summary>
        public static Query GetSearchFilter(RoleModuleSettings.CommonPermitionLevels accessLevel, long filialId, string text, string dogovorPackAlias, long clientId)
        {

            Query query = new Query(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, (long)Tortalor.Aquilon2.Core.ItemTypes.Contract);

            // Only types above Active, with Graduated excluded. This depends on the numeric order
            // of DogovorState.
            query.Condition(DogovorFields.STATES, SearchSign.Greater, (long)DogovorState.Opened);
            // Removes Closed from the range the previous condition allows.
            query.Condition(DogovorFields.STATES, SearchSign.NotIn, (long)DogovorState.Closed);


            // No company list is passed, so the company condition in AddConditionsToQuery is
            // skipped.
            return AddConditionsToQuery(query, accessLevel, filialId == -1 ? null : new List<long> { filialId }, null, text, dogovorPackAlias, null, clientId, null, null, null,null);                
        }
        #endregion


        #region Проверка номера договора
        /// <summary>
        /// Returns true when another contract in a state above Rejected already has this full
        /// number. The scope of the check depends on configuration and on the document pack.
        /// currentDogovorId, when positive, is left out of the check, so a record being edited does
        /// not collide with itself.
        /// </summary>
        public static bool DogovorNumberExists(long filialId, long companyId, DogovorFamily dogFamily, 
                                               string dogovorNumber, long currentDogovorId, string docPack, bool isResident)
        {
            bool result = false;

            // When CheckOnlyStringNumberFromContract is "1", only the full number is compared. The
            // filial is added unless DogovorNumber_IgnoreFilialForNumber is set, and family and
            // company are ignored.
            if (DRADELIN.Base.Dogovors.Config.CheckOnlyStringNumberFromContract == "1")
            {
                Query dogovorIndexQuery = new Query(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, (long)ItemTypes.Contract)
                                            .Condition(DogovorFields.STATES, SearchSign.Greater, (long)DogovorState.Rejected)
                                            .Condition("DogovorFullNumber", dogovorNumber);

                if (!DRADELIN.Base.Dogovors.Config.DogovorNumber_IgnoreFilialForNumber)
                    dogovorIndexQuery = dogovorIndexQuery.Condition(DogovorFields.FILIAL, filialId);

                if (currentDogovorId > 0)
                {
                    dogovorIndexQuery.Condition(DbItemField.ID, SearchSign.NotIn, currentDogovorId);
                }
                if (dogovorIndexQuery.Count() > 0)
                    result = true;
            }
            else if (docPack == "bilet" || docPack == "bilet_pts" || docPack == "bilet2" || docPack == "bilet2_pts")
            {
                Query dogovorIndexQuery = new Query(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, (long)ItemTypes.Contract)
                    .Condition(DogovorFields.FILIAL, filialId)                    
                    .Condition(DogovorFields.STATES, SearchSign.Greater, (long)DogovorState.Rejected)
                    .Condition(DogovorFields.FAMILY, dogFamily.GetDogovorFamilyCode())
                    .Condition("DogovorFullNumber", dogovorNumber);
                if (currentDogovorId > 0)
                {
                    dogovorIndexQuery.Condition(DbItemField.ID, SearchSign.NotIn, currentDogovorId);
                }
                if (dogovorIndexQuery.Count() > 0)
                    result = true;
            }
            else
            {
                // Every other pack uses the generator's own uniqueness rules, which also receive
                // companyId and the residency flag.
                result = new DogovorNumbersGenerator(new ContractItemsFactory()).DogovorNumberExists(filialId, companyId, dogFamily, dogovorNumber, currentDogovorId, docPack, isResident);
            }
            return result;
        }
        #endregion
        

        #region Номера договоров
        /// <summary>
        /// Возвращает следующий номер договора
        /// </summary>
        /// <param name="filialId">Идентификатор филиала, чей префикс будет использован при формировании номера договора</param>
        /// <param name="date">Дата создания договора</param>
        /// <param name="dogFamily">Семейство договоров</param>
        /// <returns>Следующий номер договора</returns>
        public static string GetNextDogovorNumber(long filialId, long companyId, DateTime date, DogovorFamily dogFamily,
                                                   string docPack, string vin, bool isResident, bool isAttorney, long currentDogovorId, IDbTransaction tran = null)
        {
            // Stays empty if the chosen branch cannot build a number, for example when the filial
            // or company is missing from the buffers, or when no blank is available.
            String nextDogovorNumber = "";

            // For this registration key, the generator's number is used with every hyphen replaced
            // by a space, so "AB-12" becomes "AB 12".
            if (DRADELIN.Base.Config.RegKey == "179b6b31-e19a-4e23-ba4c-1ce4f5c3c14a")
            {
                nextDogovorNumber = new DogovorNumbersGenerator(new ContractItemsFactory()).GetNextDogovorNumber(filialId, companyId, date, dogFamily,
                                                docPack, vin, isResident, tran);
                nextDogovorNumber = nextDogovorNumber.Replace("-", " ");

                return nextDogovorNumber;
            }
            else if (DRADELIN.Base.Config.RegKey == "4a7c5815-d045-457d-9116-eebcb2f67451")
            {
                Filial fil = null;
                if (DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(filialId))
                {
                    fil = DRADELIN.Base.Filials.Config.FilialsBuffer[filialId];
                }
                Company comp = null;
                if (DRADELIN.Base.Companies.Config.CompaniesBuffer.ContainsKey(companyId))
                {
                    comp = DRADELIN.Base.Companies.Config.CompaniesBuffer[companyId];
                }

                // Both the filial and the company must be present in their buffers; otherwise an
                // empty string is returned.
                if (fil != null && comp != null)
                {
                    Query dogovorForTodayIndexQuery = new Query(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, (long)ItemTypes.Contract);
                    // Counts the company's contracts created on the given day with a state above
                    // Rejected. The number is the company prefix, the filial prefix, the date as
                    // ddMMyyyy, a hyphen and the count plus one. With 4 such contracts that day,
                    // the suffix is -5.
                    dogovorForTodayIndexQuery.Condition(DbItemField.CreationDate, date.Date);
                    dogovorForTodayIndexQuery.Condition(DogovorFields.STATES, SearchSign.Greater, (long)DogovorState.Rejected);
                    dogovorForTodayIndexQuery.Condition("companyId", comp.ItemID);

                    long dogovorForTodayCount = dogovorForTodayIndexQuery.Count();
                    nextDogovorNumber = comp.Prefix + fil.FilialPrefix + date.ToString("ddMMyyyy") + "-" + (dogovorForTodayCount + 1);
                }

                return nextDogovorNumber;
            }
            else if (DRADELIN.Base.Config.RegKey == "cfb5d0d4-589e-40c2-8789-ba0bd15d6083")
            {
                Filial fil = null;
                if (DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(filialId))
                {
                    fil = DRADELIN.Base.Filials.Config.FilialsBuffer[filialId];
                }
                Company comp = null;
                if (DRADELIN.Base.Companies.Config.CompaniesBuffer.ContainsKey(companyId))
                {
                    comp = DRADELIN.Base.Companies.Config.CompaniesBuffer[companyId];
                }

                if (fil != null && comp != null)
                {
                    Query dogovorForTodayIndexQuery = new Query(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, (long)ItemTypes.Contract);                    
                    dogovorForTodayIndexQuery.Condition(DogovorFields.STATES, SearchSign.Greater, (long)DogovorState.Rejected);
                    dogovorForTodayIndexQuery.Condition("companyId", comp.ItemID);
                    // Asks for the largest DogovorIndex among the company's contracts above
                    // Rejected, across all filials and dates. The month in the number does not
                    // restart the sequence.
                    dogovorForTodayIndexQuery.Max("DogovorIndex");

                    Dictionary<long, Property> maxDogovorNumbers = dogovorForTodayIndexQuery.AggregateByID();

                    long maxDogovorNumber = 0;
                    if (maxDogovorNumbers.Count > 0)
                    {
                        // Only the first aggregate value is read. The cast to IntegerProperty is
                        // required, and with no rows the maximum stays 0, so the first number gets
                        // index 1.
                        foreach (IntegerProperty property in maxDogovorNumbers.Values)
                        {
                            maxDogovorNumber = property.TypedValue;
                            break;
                        }
                    }
                    maxDogovorNumber = maxDogovorNumber + 1;

                    // The incremented index is padded to 6 digits, so a stored maximum of 41 gives
                    // 000042.
                    string theLastNumbers = OBBELOR.Libs.Text.Format.AppendZeroToNumber(maxDogovorNumber, 6);

                    // The result has the shape companyPrefix-MMyy-NNNNNN.
                    nextDogovorNumber = comp.Prefix + "-" + date.ToString("MMyy") + "-" + theLastNumbers;
                }

                return nextDogovorNumber;
            }
            else if (DRADELIN.Base.Config.RegKey == "50acea3b-0a3a-41dd-a2b6-2d77436a3f2b")
            {
                Filial fil = null;
                if (DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(filialId))
                {
                    fil = DRADELIN.Base.Filials.Config.FilialsBuffer[filialId];
                }
                Company comp = null;
                if (DRADELIN.Base.Companies.Config.CompaniesBuffer.ContainsKey(companyId))
                {
                    comp = DRADELIN.Base.Companies.Config.CompaniesBuffer[companyId];
                }

                if (fil != null && comp != null)
                {
                    // Like the previous branch, but the maximum index is taken per filial and
                    // company together.
                    Query dogovorForTodayIndexQuery = new Query(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, (long)ItemTypes.Contract);
                    dogovorForTodayIndexQuery.Condition(DogovorFields.STATES, SearchSign.Greater, (long)DogovorState.Rejected);
                    dogovorForTodayIndexQuery.Condition(DogovorFields.FILIAL, fil.ID);
                    dogovorForTodayIndexQuery.Condition("companyId", companyId);
                    dogovorForTodayIndexQuery.Max("DogovorIndex");

                    Dictionary<long, Property> maxDogovorNumbers = dogovorForTodayIndexQuery.AggregateByID();

                    long maxDogovorNumber = 0;
                    if (maxDogovorNumbers.Count > 0)
                    {
                        foreach (IntegerProperty property in maxDogovorNumbers.Values)
                        {
                            maxDogovorNumber = property.TypedValue;
                            break;
                        }
                    }
                    maxDogovorNumber = maxDogovorNumber + 1;

                    string theLastNumbers = OBBELOR.Libs.Text.Format.AppendZeroToNumber(maxDogovorNumber, 6);
                    // The pack part is "01", or "ПЛ" for the Loan family.
                    string docPack2 = "01";
                    if (dogFamily == DogovorFamily.Loan)
                    {
                        docPack2 = "ПЛ";
                    }
                    string typePrefix = "";
                    // The type prefix comes from ContractsHelper only when the pack alias is known
                    // to DocumentsFactory. An unknown pack or an empty prefix falls back to "ФА".
                    if (DocumentsFactory.GetPackByAlias(docPack) != null)
                    {
                        typePrefix = ContractsHelper.GetPrefixForDogovorType(docPack);
                    }
                    if (String.IsNullOrEmpty(typePrefix))
                        typePrefix = "ФА";                    
                    // The result has the shape
                    // filialPrefix/companyPrefix-type-MMyy-packPart-NNNNNN, with " ГД" appended
                    // when isAttorney is true.
                    nextDogovorNumber = fil.FilialPrefix + "/" + comp.Prefix + "-" + typePrefix + "-" + 
                                        date.ToString("MMyy") + "-" + docPack2 + "-" + theLastNumbers;
                    if (isAttorney)
                    {
                        nextDogovorNumber += " ГД";
                    }
                }

                return nextDogovorNumber;
            }
            else if (docPack == "bilet" || docPack == "bilet_pts")
            {
                // When the blank register is enabled, the number is the next blank for the filial,
                // read inside the given transaction. If no blank is returned, the result stays
                // empty.
                if (Config.Bilet.UseBSOReestr != "0")
                {
                    BSO.BSOItem maxBso = BSO.GetNextBso(filialId, tran);
                    if (maxBso != null)
                    {
                        nextDogovorNumber = maxBso.Number;
                    }
                }
                else
                {
                    if (Config.Bilet.Bilet_GenerateCustomBiletNumber != "1")
                    {
                        Property fld = new Property(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, (long)ItemTypes.Contract, "DogovorFullNumber");
                        fld.Select();
                        // The number is built only when the DogovorFullNumber property exists;
                        // otherwise the result stays empty.
                        if (fld.ID > 0)
                        {
                            DogovorNumbersGenerator dogovorGenerator = new DogovorNumbersGenerator(new ContractItemsFactory());
                            Query dogovorIndexQuery = dogovorGenerator.GetQueryForNextDogovorIndex(filialId, dogFamily, docPack);
                            // Limits the generator's next-index query to numbers starting with the
                            // configured series followed by " №". It then takes the single highest
                            // one by that property's value, inside the caller's transaction.
                            dogovorIndexQuery.Condition("DogovorFullNumber", SearchSign.LIKE, Config.Bilet.ZaimBSOSeria + " №%");
                            dogovorIndexQuery.OrderBy(fld.ID, SortModes.DESC);
                            dogovorIndexQuery.Transaction = tran;
                            dogovorIndexQuery.Top(1);
                            Item maxDogovorItem = dogovorIndexQuery.QueryItem();
                            long maxDogovorIndex = 1;
                            if (maxDogovorItem != null)
                            {
                                // The part after № is parsed. "AB №000041" splits into "AB " and
                                // "000041", which gives 41, then 42, then "AB №000042". If the
                                // split does not give exactly two parts, the index stays 1. A
                                // value of zero or less, or one that cannot be parsed, also
                                // restarts at 1.
                                String[] nums = maxDogovorItem.AliasProperties["DogovorFullNumber"].StringValue.Split(new char[] { '№' }, StringSplitOptions.RemoveEmptyEntries);
                                if (nums.Length == 2)
                                {
                                    maxDogovorIndex = CommonTools.GetLong(nums[1], false);
                                    if (maxDogovorIndex <= 0)
                                    {
                                        maxDogovorIndex = 1;
                                    }
                                    else
                                    {
                                        maxDogovorIndex++;
                                    }
                                }
                            }

                            nextDogovorNumber = Config.Bilet.ZaimBSOSeria + " №" + OBBELOR.Libs.Text.Format.AppendZeroToNumber(maxDogovorIndex, 6);
                        }
                    }
                    else
                    {
                        // With custom bilet numbers, the generator's number has its prefix
                        // removed. It then gets the filial prefix and " №" in front. If
                        // non-resident prefixing is switched on and the client is not a resident,
                        // the configured suffix is added at the end.
                        nextDogovorNumber = new DogovorNumbersGenerator(new ContractItemsFactory()).GetNextDogovorNumber(filialId, companyId, date, dogFamily,
                                                docPack, vin, isResident, tran);

                        nextDogovorNumber = RemovePrefixFromDogNumber(filialId, companyId, dogFamily, nextDogovorNumber, docPack, isResident);
                        nextDogovorNumber = DRADELIN.Base.Filials.Config.FilialsBuffer[filialId].FilialPrefix + " №" + nextDogovorNumber;
                        if (!isResident && DRADELIN.Base.Dogovors.Config.DogovorNumber_AddNonResidentPrefix == "1")
                        {
                            nextDogovorNumber += DRADELIN.Base.Dogovors.Config.DogovorNumber_NonResidentPrefixValue;
                        }
                    }
                }
            }
            else if (docPack == "bilet2" || docPack == "bilet2_pts")
            {
                // Same logic as the bilet branch above, but it reads the Bilet2 settings.
                if (Config.Bilet2.UseBSOReestr != "0")
                {
                    BSO.BSOItem maxBso = BSO.GetNextBso(filialId, tran);
                    if (maxBso != null)
                    {
                        nextDogovorNumber = maxBso.Number;
                    }
                }
                else
                {
                    if (Config.Bilet2.Bilet_GenerateCustomBiletNumber != "1")
                    {
                        Property fld = new Property(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, (long)ItemTypes.Contract, "DogovorFullNumber");
                        fld.Select();
                        if (fld.ID > 0)
                        {
                            DogovorNumbersGenerator dogovorGenerator = new DogovorNumbersGenerator(new ContractItemsFactory());
                            Query dogovorIndexQuery = dogovorGenerator.GetQueryForNextDogovorIndex(filialId, dogFamily, docPack);
                            dogovorIndexQuery.Condition("DogovorFullNumber", SearchSign.LIKE, Config.Bilet2.ZaimBSOSeria + " №%");
                            dogovorIndexQuery.OrderBy(fld.ID, SortModes.DESC);
                            dogovorIndexQuery.Transaction = tran;
                            dogovorIndexQuery.Top(1);
                            Item maxDogovorItem = dogovorIndexQuery.QueryItem();
                            long maxDogovorIndex = 1;
                            if (maxDogovorItem != null)
                            {
                                String[] nums = maxDogovorItem.AliasProperties["DogovorFullNumber"].StringValue.Split(new char[] { '№' }, StringSplitOptions.RemoveEmptyEntries);
                                if (nums.Length == 2)
                                {
                                    maxDogovorIndex = CommonTools.GetLong(nums[1], false);
                                    if (maxDogovorIndex <= 0)
                                    {
                                        maxDogovorIndex = 1;
                                    }
                                    else
                                    {
                                        maxDogovorIndex++;
                                    }
                                }
                            }

                            nextDogovorNumber = Config.Bilet2.ZaimBSOSeria + " №" + OBBELOR.Libs.Text.Format.AppendZeroToNumber(maxDogovorIndex, 6);
                        }
                    }
                    else
                    {
                        nextDogovorNumber = new DogovorNumbersGenerator(new ContractItemsFactory()).GetNextDogovorNumber(filialId, companyId, date, dogFamily,
                                                docPack, vin, isResident, tran);

                        // When Bilet_GenerateCustomBiletNumberWithPrefix is "1", the generator's
                        // number is returned unchanged, prefix included.
                        if (Config.Bilet2.Bilet_GenerateCustomBiletNumberWithPrefix != "1")
                        {
                            nextDogovorNumber = RemovePrefixFromDogNumber(filialId, companyId, dogFamily, nextDogovorNumber, docPack, isResident);
                            nextDogovorNumber = DRADELIN.Base.Filials.Config.FilialsBuffer[filialId].FilialPrefix + " №" + nextDogovorNumber;
                            if (!isResident && DRADELIN.Base.Dogovors.Config.DogovorNumber_AddNonResidentPrefix == "1")
                            {
                                nextDogovorNumber += DRADELIN.Base.Dogovors.Config.DogovorNumber_NonResidentPrefixValue;
                            }
                        }
                    }
                }
            }
            else
            {
                // Every other pack uses the generator's number as it is.
                nextDogovorNumber = new DogovorNumbersGenerator(new ContractItemsFactory()).GetNextDogovorNumber(filialId, companyId, date, dogFamily,
                                        docPack, vin, isResident, tran);
            }

            return nextDogovorNumber;
        }

        /// <summary>
        /// Убирает из номера договора префикс и возвращает оставшийся номер
        /// </summary>
        public static string RemovePrefixFromDogNumber(long filialId, long companyId, DRADELIN.Base.Dogovors.DogovorFamily dogFamily, string dogovorNumber, string docPack, bool isResident)
        {
            // Starts as the whole number in upper case. A bilet number containing № that does not
            // split into exactly two parts is returned in this form.
            string idxStr = dogovorNumber.ToUpper();
            
            if (docPack == "bilet" || docPack == "bilet_pts"
                || docPack == "bilet2" || docPack == "bilet2_pts")
            {
                if (dogovorNumber.Contains("№"))
                {
                    // "AB № 0042" splits on № into "AB " and " 0042", and the trimmed second part,
                    // "0042", is returned.
                    String[] nums = dogovorNumber.Split(new char[] { '№' }, StringSplitOptions.RemoveEmptyEntries);
                    if (nums.Length == 2)
                    {
                        idxStr = nums[1].Trim();
                    }
                }
                else
                {
                    // A bilet number without № is stripped by the generator, like numbers of any
                    // other pack.
                    idxStr = DRADELIN.Base.Contracts.DogovorNumbersGenerator.RemovePrefixFromDogNumber(filialId, companyId, dogFamily, dogovorNumber, docPack, isResident);
                }
             }
            else
            {
                idxStr = DRADELIN.Base.Contracts.DogovorNumbersGenerator.RemovePrefixFromDogNumber(filialId, companyId, dogFamily, dogovorNumber, docPack, isResident);
            }

            return idxStr;
        }
        #endregion


        /// <summary>
        /// Возвращает следующий номер договора для совместных покупок
        /// </summary>
        /// <param name="di">Договор</param>
        /// <returns>Следующий номер договора</returns>
        public static string GetNextSaledDogovorNumber(DogovorInfo di)
        {
            // The number is "П-" followed by the source contract's StringNumber. "-Н" is appended
            // only when non-resident prefixing is enabled and the client is set and is not a
            // citizen of the Russian Federation. A null client gets no suffix.
            string nextDogovorNumber = "П-" + di.StringNumber;
            if (DRADELIN.Base.Dogovors.Config.DogovorNumber_AddNonResidentPrefix == "1" &&
                di.Client != null && !di.Client.IsCitizenshipRF)
            {
                nextDogovorNumber += "-Н";
            }
            return nextDogovorNumber;
        }

        #region Настройки шаблонов договоров
        public partial class Settings
        {
            #region Пеня

            /// <summary>
            /// Возвращает день просрочки оплаты, с которого начисляется пеня
            /// </summary>
            /// <returns>День просрочки оплаты, с которого начисляется пеня</returns>
            public static int GetDayNumberPeny(string docPackName, ClientLegalStatusTypes clientLegalStatus)
            {
                // Only the dkpo and dkpo_pts packs have this setting. Persons read
                // DKP_DayNumberPeny and every other legal status reads the _LG value. Any other
                // pack, or an empty setting, gives 0, and text that cannot be parsed falls back to
                // GetInt's default of 0.
                int dayNumberPeny_int = 0;
                string dayNumberPeny = "";

                if (docPackName == "dkpo" || docPackName == "dkpo_pts")
                {
                    if (clientLegalStatus == ClientLegalStatusTypes.Person)
                    {
                        dayNumberPeny = Config.DKP.DKP_DayNumberPeny;
                    }
                    else
                    {
                        dayNumberPeny = Config.DKP.DKP_DayNumberPeny_LG;
                    }
                }

                if (dayNumberPeny != "")
                {
                    dayNumberPeny_int = DRADELIN.Base.Utils.CommonTools.GetInt(dayNumberPeny, 0);
                }
                return dayNumberPeny_int;
            }

            /// <summary>
            /// Прогрессивная неустойка. Возвращает день просрочки оплаты, с которого начисляется вторая ставка пени
            /// </summary>
            /// <returns>День просрочки оплаты для второй ставки пени</returns>
            public static int GetDayNumberPeny_Second(string docPackName, ClientLegalStatusTypes clientLegalStatus)
            {
                // Day of the second penalty rate, chosen by the same pack and legal-status rules
                // as the first day. It is 0 when not configured.
                int dayNumberPeny_int_second = 0;
                string dayNumberPeny_second = "";

                if (docPackName == "dkpo" || docPackName == "dkpo_pts")
                {
                    if (clientLegalStatus == ClientLegalStatusTypes.Person)
                    {
                        dayNumberPeny_second = Config.DKP.DKP_DayNumberPeny_Second;
                    }
                    else
                    {
                        dayNumberPeny_second = Config.DKP.DKP_DayNumberPeny_Second_LG;
                    }
                }

                if (dayNumberPeny_second != "")
                {
                    dayNumberPeny_int_second = DRADELIN.Base.Utils.CommonTools.GetInt(dayNumberPeny_second, 0);
                }
                return dayNumberPeny_int_second;
            }

            public static decimal GetDaylyPenyPercent(string docPackName, ClientLegalStatusTypes clientLegalStatus)
            {
                // Daily penalty percent for dkpo packs, read from the person or _LG setting. Any
                // other pack, an empty value or a value that cannot be parsed gives 0.
                decimal daylyPercent = 0;
                string daylyPercent_str = "";

                if (docPackName == "dkpo" || docPackName == "dkpo_pts")
                {
                    if (clientLegalStatus == ClientLegalStatusTypes.Person)
                    {
                        daylyPercent_str = Config.DKP.DKP_DaylyPenyPercent;
                    }
                    else
                    {
                        daylyPercent_str = Config.DKP.DKP_DaylyPenyPercent_LG;
                    }
                }

                if (daylyPercent_str != "")
                {
                    daylyPercent = DRADELIN.Base.Utils.CommonTools.GetDecimal(daylyPercent_str, 0);
                }

                return daylyPercent;
            }

            public static decimal GetDaylyPenyPercent_Second(string docPackName, ClientLegalStatusTypes clientLegalStatus)
            {
                // Second-rate daily percent, chosen by the same rules as the first and 0 when not
                // set.
                decimal daylyPercentSecond = 0;
                string daylyPercentSecond_str = "";

                if (docPackName == "dkpo" || docPackName == "dkpo_pts")
                {
                    if (clientLegalStatus == ClientLegalStatusTypes.Person)
                    {
                        daylyPercentSecond_str = Config.DKP.DKP_DaylyPenyPercent_Second;
                    }
                    else
                    {
                        daylyPercentSecond_str = Config.DKP.DKP_DaylyPenyPercent_Second_LG;
                    }
                }

                if (daylyPercentSecond_str != "")
                {
                    daylyPercentSecond = DRADELIN.Base.Utils.CommonTools.GetDecimal(daylyPercentSecond_str, 0);
                }

                return daylyPercentSecond;
            }
            #endregion


            #region ПКО на доп. услуги

            /// <summary>
            /// Определяет нужно ли создавать отдельный ПКО для доп. услуг
            /// </summary>
            /// <param name="docPackName">Пакет документов для которого создается платеж</param>
            /// <returns></returns>
            public static bool CreateCustomPKOForAdditionalServices(string docPackName)
            {
                // Only the bilet and bilet2 packs can return true, and only when their setting
                // equals "1". The dkpo and zalog checks set false, which is also the result for
                // any other pack.
                bool result = false;

                if (docPackName == "dkpo" || docPackName == "dkpo_pts")
                {
                    result = false;
                }

                if (docPackName == "zalog" || docPackName == "zalog_pts")
                {
                    result = false;
                }

                if (docPackName == "bilet" || docPackName == "bilet_pts")
                {
                    result = Config.Bilet.Bilet_CreateCustomPKOForAdditionalServices == "1";
                }

                if (docPackName == "bilet2" || docPackName == "bilet2_pts")
                {
                    result = Config.Bilet2.Bilet_CreateCustomPKOForAdditionalServices == "1";
                }

                return result;
            }
            #endregion
        }
        #endregion

    }
}
