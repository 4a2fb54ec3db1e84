/*
 * Keeps a process-wide buffer of sources keyed by Code, plus fields for the five system sources,
 * and reads sources from the database. The lookup, filter and next-code methods read only the
 * buffer. GetSources and GetSourceFromDB query the database and wrap items without touching the
 * buffer, so a caller has to pass results to UpdateSourceBuffer to change the cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;

namespace DRADELIN.Base.Sources
{
    public class SourcesManager
    {
        /// <summary>
        /// The key is the source Code, not its database ID.
        /// </summary>
        public static Dictionary<long, SourceObject> SourcesBuffer = new Dictionary<long, SourceObject>();
        public static SourceObject KassaSource = null;
        public static SourceObject BankSource = null;
        public static SourceObject ClientBankCard = null;
        public static SourceObject TerminalSource = null;
        public static SourceObject InnerSource = null;



        /// <summary>
        /// КАССА
        /// </summary>
        public const long KassaSourceCode = 0;

        /// <summary>
        /// РАСЧЕТНЫЙ СЧЕТ
        /// </summary>
        public const long BankSourceCode = 1;

        /// <summary>
        /// Карта клиента
        /// </summary>
        public const long ClientBankCardCode = 2;

        /// <summary>
        /// ТЕРМИНАЛ
        /// </summary>
        public const long TerminalSoureCode = 100;

        /// <summary>
        /// ВНУТРЕННИЙ ПЕРЕВОД
        /// </summary>
        public const long InnerSourceCode = 101;


        /// <summary>
        /// рассчитывает код нового источника как следующий за максимальным кодом в буфере
        /// </summary>
        /// <returns></returns>
        public static long GetNextSourceCode()
        {
            // The next code is the highest buffered code plus 1. With codes 0, 1, 2, 100 and 101
            // it returns 102, and with an empty buffer it returns 0.
            if(SourcesBuffer.Values.Count > 0)
                return SourcesBuffer.Values.Max(x => x.Code) + 1;

            return 0;
        }



        /// <summary>
        /// возвращает незаблокированные источники, доступные для указанных ролей
        /// </summary>
        /// <param name="currentRolesIds"></param>
        /// <returns></returns>
        public static List<SourceObject> GetAviableSourcesForCurrentUsers(List<string> currentRolesIds)
        {
            // Blocked sources are dropped first. A source with no role list passes for any roles,
            // even an empty list.
            var aviableSources = SourcesBuffer.Values.ToList().Where(x => !x.IsBlocked).ToList();
            aviableSources = aviableSources.Where(x => x.IsRoleEnable(currentRolesIds)).ToList();

            return aviableSources;
        }

        /// <summary>
        /// возвращает незаблокированные источники, недоступные для указанных ролей
        /// </summary>
        /// <param name="currentRolesIds"></param>
        /// <returns></returns>
        public static List<SourceObject> GetForbiddenSourcesForCurrentUsers(List<string> currentRolesIds)
        {
            var aviableSources = GetAviableSourcesForCurrentUsers(currentRolesIds);
            // The result is the unblocked sources whose role list matches none of the given roles.
            return SourcesBuffer.Values.ToList().Where(x => !x.IsBlocked).ToList().Except(aviableSources).ToList();
        }

        /// <summary>
        /// возвращает источник из буфера по названию (без учета регистра)
        /// или null (если не найден)
        /// </summary>
        /// <param name="sourceName"></param>
        /// <returns></returns>
        public static SourceObject GetSourceByTitle(string sourceName)
        {
            if (SourcesBuffer.Values.Count > 0)
            {
                // Only reached when the buffer is not empty. A null name then throws, while an
                // empty buffer returns null for any name.
                string toSearchName = sourceName.ToLower();
                // Both sides are lowered with the current culture, and the first match in
                // enumeration order wins.
                return SourcesBuffer.Values.FirstOrDefault(x => x.Title.ToLower() == toSearchName);
            }

            return null;
        }

        public static SourceObject GetSourceByCode(long sourceCode)
        {
            // Looks up by Code only; a database ID gives null unless it happens to equal some
            // code.
            if (SourcesBuffer.ContainsKey(sourceCode))
                return SourcesBuffer[sourceCode];
            return null;
        }

        /// <summary>
        /// обновить информацию в буфере
        /// </summary>
        /// <param name="source"></param>
        public static void UpdateSourceBuffer(SourceObject source)
        {
            if (source != null)
            {
                // A new code is simply added. Replacing an existing code also repoints the
                // matching system-source field, so KassaSource and the others refer to the stored
                // object.
                if (!SourcesBuffer.ContainsKey(source.Code))
                {
                    SourcesBuffer.Add(source.Code, source);
                }
                else
                {
                    SourcesBuffer[source.Code] = source;
                    if (source.Code == KassaSourceCode)
                    {
                        KassaSource = source;
                    }
                    else if (source.Code == BankSourceCode)
                    {
                        BankSource = source;
                    }
                    else if (source.Code == ClientBankCardCode)
                    {
                        ClientBankCard = source;
                    }
                    else if (source.Code == TerminalSoureCode)
                    {
                        TerminalSource = source;
                    }
                    else if (source.Code == InnerSourceCode)
                    {
                        InnerSource = source;
                    }
                }

                // The buffer is cleared and refilled in ascending SortIndex order. OrderBy is
                // stable, so sources with equal SortIndex keep their previous relative order.
                var sourcesList = SourcesBuffer.Values.OrderBy(x => x.SortIndex).ToList();

                SourcesBuffer.Clear();

                foreach (var finalSource in sourcesList)
                {
                    SourcesBuffer.Add(finalSource.Code, finalSource);
                }
            }
        }
        /// <summary>
        /// Reads one item by its database ID with the caller's transaction. It never returns null,
        /// since a missing item throws "источник не найден".
        /// </summary>
        public static SourceObject GetSourceFromDB(long sourceID, IDbTransaction transaction)
        {

            return TransactionHelper.InTransaction(t =>
            {
                var query = new Query(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, 17L)
                .Condition(DbItemField.ID, sourceID)
                .OrderBy(default(DbItemField), default(SortModes));
                query.Transaction = transaction;
                var itm = query.QueryItem(Config.SourcesBaseGroup.ID);

                if (itm == null)
                {
                    throw new Exception("источник не найден");
                }

                return new SourceObject(itm);
            }, transaction);
        }



        /// <summary>
        /// Loads every source item with the given transaction and wraps each one in a new
        /// SourceObject; the buffer is left unchanged.
        /// </summary>
        public static List<SourceObject> GetSources(IDbTransaction tran)
        {
            var rslt = new List<SourceObject>();
            // загрузка источников
            var query = new Query(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, 17L)
                .OrderBy(default(DbItemField), default(SortModes));
            query.Transaction = tran;
            // Items are read from Config.SourcesBaseGroup, the same group new sources are created
            // in by AddOrUpdateSource.
            var srcs = query.QueryItems(Config.SourcesBaseGroup.ID);

            foreach (var item in srcs.Values)
            {
                var afak = new SourceObject(item);
                rslt.Add(afak);
            }
            return rslt;
        }
    }
}
