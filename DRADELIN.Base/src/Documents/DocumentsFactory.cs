/*
 * Maps numeric document type codes to their document pack, display name, file-name prefix and
 * default template file name, and stores the current template version of each type through DbInfo.
 * The static Packs list decides validity: GetDocumentPackByDocumentType feeds IsValidDocumentType,
 * and the name, prefix and file-name switches return empty strings for any type it rejects. Types
 * 90000 to 90199 are additional documents whose names come by position from AdditionalDocNames,
 * which this class reads but never fills. SetDocumentCurrentVersion and GetDocumentCurrentVersion
 * build the same key from legal form, type, collateral and format, and GetVersionDocumentFileName
 * turns a stored version into a "_vN" file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Tortalor.Aquilon2.Core;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.AdditionalDocuments;
using DRADELIN.Base.Utils;
using Group = DRADELIN.Base.AdditionalDocuments.Group;

namespace DRADELIN.Base.Documents
{
    /// <summary>
    /// Управляет списком типов документов. Формирует и обновляет его
    /// </summary>
    public class DocumentsFactory
    {
        /// <summary>
        /// Список пакетов документов
        /// </summary>
        public static List<DocumentsPack> Packs = new List<DocumentsPack>() {
            new DocumentsPack()
            {
                // Packs is a shared static list. Its titles can be changed at run time through
                // UpdateDocumentPackTitle, so look packs up by Alias rather than by title; the
                // rental packs all share one title.
                Title = "ДКП",
                Alias = "dkpo",
                DocumentsIds = new List<long>()
                {
                    10000,
                    10001,
                    10011,
                    10012,
                    10013,
                    10014,
                    10015,
                    10002,
                    10003,
                    10007
                }
            },
            new DocumentsPack()
            {
                Title = "Лизинг с обратным выкупом",
                Alias = "dkpo_pts",
                DocumentsIds = new List<long>()
                {
                    20000,
                    20001,
                    20011,
                    20012,
                    20013,
                    20014,
                    20015,
                    20002,
                    20003,
                    20007
                }
            },
            new DocumentsPack()
            {
                Title = "Договор залога",
                Alias = "zalog",
                DocumentsIds = new List<long>()
                {
                    30000,
                    30001,
                    30011,
                    30012,
                    30013,
                    30014,
                    30015,
                    30002,
                    30003,
                    30006,
                    30007
                }
            },
            new DocumentsPack()
            {
                Title = "Договор залога под ПТС",
                Alias = "zalog_pts",
                DocumentsIds = new List<long>()
                {
                    40000,
                    40001,
                    40011,
                    40012,
                    40013,
                    40014,
                    40015,
                    40002,
                    40003,
                    40006,
                    40007
                }
            },
            new DocumentsPack()
            {
                Title = "Залоговый билет",
                Alias = "bilet",
                DocumentsIds = new List<long>()
                {
                    50000,
                    50001,
                    50011,
                    50012,
                    50013,
                    50014,
                    50015,
                    50002,
                    50005,
                    50003,
                    50004,
                    50007
                }
            },
            new DocumentsPack()
            {
                Title = "Залоговый билет под ПТС",
                Alias = "bilet_pts",
                DocumentsIds = new List<long>()
                {
                    60000,
                    60001,
                    60011,
                    60012,
                    60013,
                    60014,
                    60015,
                    60002,
                    60005,
                    60003,
                    60004,
                    60007
                }
            },
            new DocumentsPack()
            {
                Title = "Залоговый билет 2",
                Alias = "bilet2",
                DocumentsIds = new List<long>()
                {
                    77000,
                    77001,
                    77011,
                    77012,
                    77013,
                    77014,
                    77015,
                    77002,
                    77005,
                    77003,
                    77004,
                    77007
                }
            },
            new DocumentsPack()
            {
                Title = "Залоговый билет 2 под ПТС",
                Alias = "bilet2_pts",
                DocumentsIds = new List<long>()
                {
                    78000,
                    78001,
                    78011,
                    78012,
                    78013,
                    78014,
                    78015,
                    78002,
                    78005,
                    78003,
                    78004,
                    78007
                }
            },
            new DocumentsPack()
            {
                Title = "Прокат ТС",
                Alias = "prokat",
                DocumentsIds = new List<long>()
                {
                    70000,
                    70002,
                    70003
                }
            },
            new DocumentsPack()
            {
                Title = "Прокат ТС",
                Alias = "prokatX",
                DocumentsIds = new List<long>()
                {
                    71000,
                    71002,
                    71003
                }
            },
            new DocumentsPack()
            {
                Title = "Прокат ТС",
                Alias = "prokatY",
                DocumentsIds = new List<long>()
                {
                    72000,
                    72002,
                    72003
                }
            },
            new DocumentsPack()
            {
                Title = "Прокат ТС",
                Alias = "prokatZ",
                DocumentsIds = new List<long>()
                {
                    73000,
                    73002,
                    73003
                }
            },
            new DocumentsPack()
            {
                Title = "Прокат ТС",
                Alias = "prokatD",
                DocumentsIds = new List<long>()
                {
                    74000,
                    74002,
                    74003
                }
            },
            new DocumentsPack()
            {
                Title = "Прокат ТС",
                Alias = "prokatS",
                DocumentsIds = new List<long>()
                {
                    75000,
                    75002,
                    75003
                }
            },
            new DocumentsPack()
            {
                Title = "Прокат ТС",
                Alias = "prokatT",
                DocumentsIds = new List<long>()
                {
                    75100,
                    75102,
                    75103
                }
            },
            new DocumentsPack()
            {
                Title = "Прокат ТС",
                Alias = "prokatU",
                DocumentsIds = new List<long>()
                {
                    75200,
                    75202,
                    75203
                }
            },
            new DocumentsPack()
            {
                Title = "Прокат ТС",
                Alias = "prokatV",
                DocumentsIds = new List<long>()
                {
                    75300,
                    75302,
                    75303
                }
            },
            new DocumentsPack()
            {
                Title = "Прокат ТС",
                Alias = "prokatW",
                DocumentsIds = new List<long>()
                {
                    75400,
                    75402,
                    75403
                }
            },
            new DocumentsPack()
            {
                Title = "Прокат ТС",
                Alias = "prokatW1",
                DocumentsIds = new List<long>()
                {
                    75500,
                    75502,
                    75503
                }
            },
            new DocumentsPack()
            {
                Title = "Прокат ТС",
                Alias = "prokatW2",
                DocumentsIds = new List<long>()
                {
                    75600,
                    75602,
                    75603
                }
            },
            new DocumentsPack()
            {
                Title = "Прокат ТС",
                Alias = "prokatW3",
                DocumentsIds = new List<long>()
                {
                    75700,
                    75702,
                    75703
                }
            },
            new DocumentsPack()
            {
                Title = "Прокат ТС",
                Alias = "prokatW4",
                DocumentsIds = new List<long>()
                {
                    75800,
                    75802,
                    75803
                }
            },
            new DocumentsPack()
            {
                Title = "Прокат ТС",
                Alias = "prokatW5",
                DocumentsIds = new List<long>()
                {
                    75900,
                    75902,
                    75903
                }
            },
            new DocumentsPack()
            {
                Title = "Кассовые документы",
                DocumentsIds = new List<long>()
                {
                    998,
                    997,
                    996,
                    995,
                    999,
                    99800,
                    99700,
                    99900
                }
            },
            new DocumentsPack()
            {
                Title = "Покупка имущества",
                Alias = "buyauto",
                DocumentsIds = new List<long>()
                {
                    9
                }
            },
            new DocumentsPack()
            {
                Title = "Реализация залога",
                Alias = "saleauto",
                DocumentsIds = new List<long>()
                {
                    2000,
                    2001,
                    2002,
                    2003,
                    2004,
                    2005,
                    2006
                }
            },
            new DocumentsPack()
            {
                Title = "Договор комиссии ТС",
                Alias = "komissia",
                DocumentsIds = new List<long>()
                {
                    88,
                    89,
                    90,
                    91,
                    92,
                    93,
                    94
                }
            },
            new DocumentsPack()
            {
                Title = "Прочие документы",
                DocumentsIds = new List<long>()
                {
                    5,
                    9191,
                    9190,
                    9189,
                    9192,
                    1818,
                    1819,
                    1820,
                    9193,
                    9400,
                    9401,
                    9402,
                    9506,
                    9512,
                    9518,
                    9524,
                    9536,
                    9548,
                    9560,
                    100001, // Отчет по сверке пени
                    100002,  // Кассовые книги
                }
            },
            new DocumentsPack()
            {
                Title = "Дополнительные документы",
                DocumentsIds = new List<long>()
                {
                    90000, 90001, 90002, 90003, 90004, 90005, 90006, 90007, 90008, 90009,
                    90010, 90011, 90012, 90013, 90014, 90015, 90016, 90017, 90018, 90019,
                    90020, 90021, 90022, 90023, 90024, 90025, 90026, 90027, 90028, 90029,
                }
            }
        };

        /// <summary>
        /// Список введенных групп дополнительных документов
        /// </summary>
        public static List<Group> AdditionalDocGroups = new List<Group>();

        /// <summary>
        /// Список введенных доп. документов
        /// </summary>
        public static List<DocName> AdditionalDocNames = new List<DocName>();

        /// <summary>
        /// Обновляет название пакета документов. Если пакет не найден - ничего не делает
        /// </summary>
        /// <param name="alias">Псевдоним пакета</param>
        /// <param name="title">Новое название пакета</param>
        /// <param name="updateIfEmpty">Обновлять ли название если оно на входе пустой строки</param>
        public static void UpdateDocumentPackTitle(string alias, string title, bool updateIfEmpty = false)
        {
            // An empty or null title is ignored unless updateIfEmpty is set. With the flag set,
            // the title can become empty or null.
            if (!string.IsNullOrEmpty(title) || updateIfEmpty)
            {
                // Only the first pack with this alias is changed. Packs created without an Alias
                // have a null alias, so a null alias matches the first of them.
                var dp = Packs.Where((x) =>
                {
                    // The lambda uses string ==, an ordinal and case-sensitive test, so "ProkatX"
                    // does not find the pack "prokatX". FirstOrDefault stops at the first hit, so
                    // a second pack with the same alias is never renamed by this method, whatever
                    // its title.
                    return (x.Alias == alias);
                }).FirstOrDefault();

                // When no pack has the alias, nothing changes and no error is raised.
                if (dp != null)
                {
                    // The pack object inside the shared static list is changed in place, so
                    // GetPackByAlias, GetDocumentPackByDocumentType and any code already holding
                    // that object see the new title at once. Alias and DocumentsIds stay as they
                    // were, so validity and alias lookups are unaffected. Example:
                    // UpdateDocumentPackTitle("zalog", "Залог") renames only the third pack, while
                    // UpdateDocumentPackTitle("zalog", "") leaves it as it was unless
                    // updateIfEmpty is true.
                    dp.Title = title;
                }
            }
        }


        /// <summary>
        /// Получение списка дополнительных документов, сгруппированных
        /// по группам
        /// </summary>
        /// <param name="packAlias">Для какого пакета нужны документы. Если пустая строка - для всех</param>
        /// <returns>Хэш: название групиы - список названий доп. документов (только неспрятанных)</returns>
        public static Dictionary<string, List<string>> GetAdditionalContractDocuments(string packAlias)
        {
            // Groups marked AnyPack are always included, and an empty or null packAlias includes
            // every group. ToDictionary throws if two selected groups share a name. Hidden
            // documents are left out of every list.
            var r = AdditionalDocGroups.Where(g => g.AnyPack || string.IsNullOrEmpty(packAlias) || g.PackAlias.Contains(packAlias)).Select(x => x.Name).ToDictionary(gr => gr, gr =>
            {
                // Runs once for each selected group name while the dictionary is built. A document
                // is listed only when its GroupName equals that name exactly, ordinal and
                // case-sensitive, so a document whose group was not selected for this pack, or
                // whose group name differs only by letter case, appears in no list. Documents keep
                // their order from AdditionalDocNames.
                var docs = AdditionalDocNames.Where(x => !x.Hidden && x.GroupName == gr);
                // ToList copies the names at call time, so later changes to AdditionalDocNames or
                // to a Hidden flag do not reach a dictionary that was already returned. A selected
                // group with no visible documents still gets its key, mapped to an empty list, so
                // a caller can show an empty group.
                return docs.Select(x => x.Name).ToList();
            });
            // Only documents whose GroupName is exactly the empty string land here. A null
            // GroupName equals neither "" nor any group name, so such a document shows up in no
            // list at all. Example: documents A (group "", visible), B (group "", hidden) and C
            // (group null) give the ungrouped list ["A"].
            var ungroupedDocs = AdditionalDocNames.Where(x => !x.Hidden && x.GroupName == "");
            // This key is always added, even with an empty list. It replaces any group that has
            // the same name.
            r["Документы без группы"] = ungroupedDocs.Select(x => x.Name).ToList();

            // Each call builds a new dictionary. With no groups and no documents it still holds
            // the single key "Документы без группы" with an empty list, so callers never receive
            // an empty dictionary and never need a null check on it.
            return r;
        }

        /// <summary>
        /// Проверяет - есть ли вообще готовые к печати (неспрятанные) доп. документы
        /// </summary>
        public static bool IsAnyAdditionalContractDocs
        {
            // Evaluated afresh on every read, so it follows changes to AdditionalDocNames at once,
            // and an empty list gives false. Groups and pack selection play no part, so it can be
            // true while GetAdditionalContractDocuments for a given pack lists the visible
            // document nowhere, for example when its group is not selected for that pack or its
            // GroupName is null.
            get
            {
                // The result is true when at least one additional document is not hidden.
                return AdditionalDocNames.Any(x => !x.Hidden);
            }
        }

        /// <summary>
        /// Returns the first pack with a matching alias, or null when none matches.
        /// </summary>
        public static DocumentsPack GetPackByAlias(string alias)
        {
            // Stays null when the loop finds no match, which is also the outcome when Packs is
            // empty; callers must check for null before reading Title or DocumentsIds.
            DocumentsPack dp = null;
            // Packs is walked in list order, so when two packs share an alias the one earlier in
            // the static initialiser, or earlier after any later change to the list, is the one
            // returned.
            foreach (DocumentsPack p in Packs)
            {
                // string == compares ordinally and case-sensitively. A null alias matches the
                // first pack built without an Alias, which with the list as initialised is
                // "Кассовые документы", not "Прочие документы" or "Дополнительные документы", so
                // those two cannot be fetched by alias at all.
                if (p.Alias == alias)
                {
                    dp = p;
                    // break keeps the first match, the same pick UpdateDocumentPackTitle makes, so
                    // both methods agree on which pack a given alias names.
                    break;
                }
            }
            return dp;
        }

        /// <summary>
        /// Возвращает пакет документов, в который входит заданный тип
        /// </summary>
        /// <param name="docType">Тип документа, пакет которого мы ищем</param>
        /// <returns>Пакет документов, содержащий заданный тип, или null</returns>
        public static DocumentsPack GetDocumentPackByDocumentType(long docType)
        {
            // Null is returned for a type outside 90000 to 90199 that no pack lists;
            // IsValidDocumentType reads that null as an invalid type, and GetDocumentTypeName,
            // GetDocumentPrefix and GetDefaultDocumentFileName then fall back to empty results.
            DocumentsPack result = null;

            // Прочие
            if (docType >= 90000 && docType < 90200)
            {
                // For 90000 to 90199 the id lists are not consulted, so the 90000 to 90029 entries
                // of "Дополнительные документы" never decide this result and 90030 to 90199 are
                // accepted without being listed. Example: 90005 and 90150 both return the pack
                // titled "Прочие документы". Because the match is by title, renaming that pack
                // would make these types resolve to null; UpdateDocumentPackTitle cannot reach it,
                // since it has no alias and a null alias picks "Кассовые документы" first.
                result = Packs.FirstOrDefault(x => x.Title == "Прочие документы");
            }
            else
            {
                // The first pack whose list holds the type wins, so a type listed in two packs
                // resolves to the earlier one.
                foreach (DocumentsPack dp in Packs)
                {
                    // List<long>.Contains scans each id list from its start, so a lookup walks
                    // pack by pack until one holds the code. Example: 71002 is not in the ДКП,
                    // leasing, pledge, ticket or "prokat" lists and first matches the pack with
                    // alias "prokatX"; an unlisted code such as 12345 scans every list and leaves
                    // result null.
                    if (dp.DocumentsIds.Contains(docType))
                    {
                        result = dp;
                        // In the lists as initialised no id appears in two packs, so this break
                        // only changes the outcome if a later change adds an id to a second pack.
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Определяет является ли тип валидным
        /// </summary>
        /// <param name="docType">Тип документа подлежащий проверке</param>
        /// <returns></returns>
        public static bool IsValidDocumentType(long docType)
        {
            // The test is exactly the lookup GetDocumentPackByDocumentType does, so adding a code
            // to some pack's DocumentsIds is what makes GetDocumentTypeName, GetDocumentPrefix and
            // GetDefaultDocumentFileName return non-empty values for it; a case in their switches
            // alone is not enough.
            bool result = true;
            // A type counts as valid when it falls in the 90000 to 90199 range or is listed in
            // some pack.
            if (GetDocumentPackByDocumentType(docType) == null)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The offset counts every entry in AdditionalDocNames, hidden ones included, so type
        /// numbers follow list order: inserting or removing an entry shifts the type of every later
        /// document by one. Only GetDocumentTypeName calls this method, and only for 90000 to
        /// 90199, so the offset it receives is 0 to 199.
        /// </summary>
        private static string GetAdditionalDocumentName(int docType)
        {
            // The position in the list is the offset from 90000. For example, 90003 reads
            // AdditionalDocNames[3].
            int index = docType - 90000;
            // Both bounds are checked: a type below 90000 gives a negative index, and an index at
            // or past Count would make the list indexer throw ArgumentOutOfRangeException.
            // Example: with three documents, 90002 reads index 2, while 90003 and 90199 return an
            // empty string.
            if (index < 0 || index >= AdditionalDocNames.Count)
            {
                return "";
            }
            else
            {
                // Name is returned as stored, so a null Name comes back as null rather than as an
                // empty string, and GetDocumentTypeName passes that null on to its caller.
                return AdditionalDocNames[index].Name;
            }
        }

        /// <summary>
        /// Возвращает название типа документов
        /// </summary>
        /// <param name="docType">Тип интересующего документа</param>
        /// <returns>Наименование типа документа</returns>
        static public string GetDocumentTypeName(int docType)
        {
            // Types that no pack accepts get an empty name, and the switch is skipped.
            string result = "";
            // Validity is checked before the switch, so a case added below takes effect only once
            // its code is listed in some pack's DocumentsIds or lies in 90000 to 90199; everything
            // else returns the empty string set above.
            if (IsValidDocumentType(docType) == true)
            {
                // Many cases share one block because the parallel pack series reuse the same last
                // digits. The switch therefore yields the step name, not the series, and a caller
                // that needs the series must ask GetDocumentPackByDocumentType. Example: 50011 and
                // 77011 both return "Документы при открытии 1", but belong to the packs "bilet"
                // and "bilet2".
                switch (docType)
                {
                    // Предварительный договор
                    case 10066:
                    case 20066:
                    case 30066:
                    case 40066:
                    case 50066:
                    case 60066:
                    case 77066:
                    case 78066:
                        result = "Предварительный договор";
                        break;

                    // Предварительный договор2
                    case 10067:
                    case 20067:
                    case 30067:
                    case 40067:
                    case 50067:
                    case 60067:
                    case 77067:
                    case 78067:
                        result = "Предварительный договор2";
                        break;

                    // Предварительный договор3
                    case 10068:
                    case 20068:
                    case 30068:
                    case 40068:
                    case 50068:
                    case 60068:
                    case 77068:
                    case 78068:
                        result = "Предварительный договор3";
                        break;

                    // Предварительный договор4
                    case 10069:
                    case 20069:
                    case 30069:
                    case 40069:
                    case 50069:
                    case 60069:
                    case 77069:
                    case 78069:
                        result = "Предварительный договор4";
                        break;

                    // Реструктуризация
                    case 10007:
                    case 20007:
                    case 30007:
                    case 40007:
                    case 50007:
                    case 60007:
                    case 77007:
                    case 78007:
                        // All eight xx007 codes are listed in their packs, so each of them is
                        // valid and returns this name; for example 30007 and 78007 both read
                        // "Реструктуризация". The prefix is "Реструктуризация_" for all of them,
                        // while the default files differ per series, such as "zalog_rr.docx" for
                        // 30007 and "bilet2_p_rr_pts.docx" for 78007.
                        result = "Реструктуризация";
                        break;

                    // Договор 1.0
                    case 2:
                        result = "Договор займа";
                        break;

                    // Документы при открытии
                    case 22:
                        result = "Документы при открытии";
                        break;

                    // Залоговый билет
                    case 3:
                        result = "Залоговый билет";
                        break;

                    // Акт возврата
                    case 4:
                        result = "Акт возврата";
                        break;

                    case 6:
                        result = "Пролонгация займа";
                        break;

                    // Доверенность
                    case 5:
                        // Type 5 is listed in "Прочие документы", with prefix "Доверенность_" and
                        // default file "doverenost.docx". The name, prefix and file-name switches
                        // are keyed by the same codes and kept in step by hand, so a new type
                        // needs a case in all three as well as a pack entry.
                        result = "Доверенность";
                        break;

                    // Выкуп ТС
                    case 9:
                        // Type 9 is the only id of the "buyauto" pack. It pairs with prefix
                        // "Договор_выкупа_" and default file "dog_kupli.docx", so the display name
                        // and the prefix use different wording for the same type.
                        result = "Выкуп АТС";
                        break;

                    // Договор комиссии
                    case 88:
                        // Types 88 to 94 make up the "komissia" pack. 88 pairs with prefix
                        // "Договор_комиссии_" and file "dog_komissia.docx", and 89 with
                        // "Акт_уценки_" and "dog_komissia_lowcostact.docx".
                        result = "Договор комиссии АТС";
                        break;

                    // Акт уценки
                    case 89:
                        result = "Акт уценки АТС";
                        break;

                    // Договор комиссии - акт возврата
                    case 90:
                        // 90 and 91 keep the "Договор комиссии" wording and add the act kind;
                        // their files are "dog_komissia_closed.docx" and
                        // "dog_komissia_finish.docx", and their prefixes
                        // "Договор_комиссии_акт_возврата" and
                        // "Договор_комиссии_акт_взаиморасчетов".
                        result = "Договор комиссии - акт возврата";
                        break;

                    // Договор комиссии - акт взаиморасчетов
                    case 91:
                        result = "Договор комиссии - акт взаиморасчетов";
                        break;

                    case 92:
                        // 92, 93 and 94 differ from 88 only by a trailing number: 93 gives
                        // "Договор комиссии АТС 3", prefix "Договор_комиссии3_" and file
                        // "dog_komissia3.docx".
                        result = "Договор комиссии АТС 2";
                        break;

                    case 93:
                        result = "Договор комиссии АТС 3";
                        break;

                    case 94:
                        result = "Договор комиссии АТС 4";
                        break;

                    // Документы для торгов
                    case 2000:
                        // 2000 to 2006 form the "saleauto" pack. Example 2004: name "Договор
                        // перевыкупа ТС", prefix "Договор_перевыкупа_ТС_", file "perevikup.docx";
                        // example 2001: "Договор купли-продажи банк", "Купля-продажа-банк_",
                        // "dkp2-bank.docx".
                        result = "Договор купли-продажи";
                        break;

                    case 2001:
                        result = "Договор купли-продажи банк";
                        break;

                    case 2002:
                        result = "Торги по залогу";
                        break;

                    case 2003:
                        // 2003, 2005 and 2006 are the three "Организация продажи" documents; the
                        // suffix word "два" or "три" in the name reappears in the prefix, and the
                        // files are "presale.docx", "presaleSecond.docx" and "presaleThird.docx".
                        result = "Организация продажи";
                        break;

                    case 2004:
                        result = "Договор перевыкупа ТС";
                        break;

                    case 2005:
                        result = "Организация продажи два";
                        break;

                    case 2006:
                        result = "Организация продажи три";
                        break;

                    case 2007:
                        result = "ДКП дополнительный один";
                        break;

                    case 2008:
                        result = "ДКП дополнительный два";
                        break;

                    case 2009:
                        result = "ДКП дополнительный три";
                        break;

                    // Для таблицы в торгах у аукционистов
                    case 2010:
                        result = "Договор купли-продажи (торги)";
                        break;

                    case 2011:
                        result = "Договор купли-продажи банк (торги)";
                        break;

                    case 2012:
                        result = "Прочие документы (торги)";
                        break;

                    case 2013:
                        result = "Организация продажи (торги)";
                        break;

                    // Реализация комиссии
                    case 2020:
                        result = "Реализация комиссии";
                        break;

                    case 2027:
                        result = "Реализация комиссии один";
                        break;

                    case 2028:
                        result = "Реализация комиссии два";
                        break;

                    case 2029:
                        result = "Реализация комиссии три";
                        break;

                    case 2030:
                        result = "Реализация комиссии ЮР";
                        break;

                    case 2037:
                        result = "Реализация комиссии один ЮР";
                        break;

                    case 2038:
                        result = "Реализация комиссии два ЮР";
                        break;

                    case 2039:
                        result = "Реализация комиссии три ЮР";
                        break;

                    // Кассовые документы
                    case 998:
                        // The cash types sit in the alias-less "Кассовые документы" pack. Each
                        // five-digit 99x00 code is a second form of the matching three-digit one:
                        // 998 and 99800 give "Расходный ордер" and "Расходный ордер2", with files
                        // "ko-2.docx" and "ko-22.docx".
                        result = "Расходный ордер";
                        break;

                    case 99800:
                        result = "Расходный ордер2";
                        break;

                    case 997:
                        // 997 and 99700 are the receipt orders; their prefixes are "KO1_" and
                        // "KO12_" and their files "ko-1.docx" and "ko-12.docx", so the first digit
                        // after the letters matches the one used for 998 ("KO2_", "ko-2.docx")
                        // with 1 in place of 2.
                        result = "Приходный ордер";
                        break;

                    case 99700:
                        result = "Приходный ордер2";
                        break;

                    case 996:
                        // 996 and 995 are the internal counterparts of 998 and 997; their prefixes
                        // add "внутренний_" and their files "_inner", for example 995 gives
                        // "KO1_внутренний_" and "ko-1_inner.docx".
                        result = "Расходный ордер (внутренний)";
                        break;

                    case 995:
                        result = "Приходный ордер (внутренний)";
                        break;

                    case 999:
                        // 999 and 99900 pair with prefixes "Платежное_поручение_" and
                        // "Платежное_поручение2_" and files "po.docx" and "po2.docx".
                        result = "Платежное поручение";
                        break;

                    case 99900:
                        result = "Платежное поручение2";
                        break;

                    // АТС под ПТС
                    case 3000:
                        result = "Договор займа под ПТС";
                        break;

                    case 3001:
                        result = "Документы при открытии под ПТС";
                        break;

                    case 3002:
                        result = "Продление займа под ПТС";
                        break;

                    case 3003:
                        result = "Закрытие займа под ПТС";
                        break;

                    /********************************************************/
                    // Договор купли-продажи с отсрочкой
                    case 10000:
                        // Within the 10000, 20000, 30000 and 40000 series the same offset gives
                        // the same name; only the main xx000 type differs: 10000 "ДКП с
                        // отсрочкой", 20000 "Договор лизинга", and 30000 and 40000 both "Договор
                        // займа". The series are told apart by pack: "dkpo", "dkpo_pts", "zalog"
                        // and "zalog_pts".
                        result = "ДКП с отсрочкой";
                        break;
                    // Документы при открытии
                    case 10001:
                        // xx001 is the main opening document of a series; xx011 to xx018 are
                        // numbered extra opening documents whose name ends in the last digit, so
                        // 10013 gives "Документы при открытии 3" and 40015 gives "Документы при
                        // открытии 5".
                        result = "Документы при открытии";
                        break;
                    case 10011:
                        result = "Документы при открытии 1";
                        break;
                    case 10012:
                        result = "Документы при открытии 2";
                        break;
                    case 10013:
                        result = "Документы при открытии 3";
                        break;
                    case 10014:
                        result = "Документы при открытии 4";
                        break;
                    case 10015:
                        result = "Документы при открытии 5";
                        break;
                    case 10016:
                        result = "Документы при открытии 6";
                        break;
                    case 10017:
                        result = "Документы при открытии 7";
                        break;
                    case 10018:
                        result = "Документы при открытии 8";
                        break;

                    // Документы при продлении
                    case 10002:
                        // xx002 is the prolongation step: 10002, 20002, 30002 and 40002 all read
                        // "Продление договора", while the ticket series use "Продление билета" for
                        // the same offset.
                        result = "Продление договора";
                        break;

                    // Документы при закрытии
                    case 10003:
                        // xx003 is the closing step, and xx021 to xx028 are numbered closing
                        // documents named by their last digit, so 10024 gives "Документы при
                        // закрытии 4". The closing step pairs with files ending "_c", such as
                        // "dkpo_c.docx" for 10003.
                        result = "Закрытие договора";
                        break;
                    case 10021:
                        result = "Документы при закрытии 1";
                        break;
                    case 10022:
                        result = "Документы при закрытии 2";
                        break;
                    case 10023:
                        result = "Документы при закрытии 3";
                        break;
                    case 10024:
                        result = "Документы при закрытии 4";
                        break;
                    case 10025:
                        result = "Документы при закрытии 5";
                        break;
                    case 10026:
                        result = "Документы при закрытии 6";
                        break;
                    case 10027:
                        result = "Документы при закрытии 7";
                        break;
                    case 10028:
                        result = "Документы при закрытии 8";
                        break;

                    // Типы для лизинга
                    // Договор лизинга
                    case 20000:
                        // Only this main type differs from the 10000 block. Its pack alias is
                        // "dkpo_pts", and the default files keep that alias as their base, for
                        // example 20002 gives "dkpo_pts_p.docx".
                        result = "Договор лизинга";
                        break;
                    // Документы при открытии
                    case 20001:
                        result = "Документы при открытии";
                        break;
                    case 20011:
                        result = "Документы при открытии 1";
                        break;
                    case 20012:
                        result = "Документы при открытии 2";
                        break;
                    case 20013:
                        result = "Документы при открытии 3";
                        break;
                    case 20014:
                        result = "Документы при открытии 4";
                        break;
                    case 20015:
                        result = "Документы при открытии 5";
                        break;
                    case 20016:
                        result = "Документы при открытии 6";
                        break;
                    case 20017:
                        result = "Документы при открытии 7";
                        break;
                    case 20018:
                        result = "Документы при открытии 8";
                        break;

                    // Документы при продлении
                    case 20002:
                        result = "Продление договора";
                        break;

                    // Документы при закрытии
                    case 20003:
                        result = "Закрытие договора";
                        break;
                    case 20021:
                        result = "Документы при закрытии 1";
                        break;
                    case 20022:
                        result = "Документы при закрытии 2";
                        break;
                    case 20023:
                        result = "Документы при закрытии 3";
                        break;
                    case 20024:
                        result = "Документы при закрытии 4";
                        break;
                    case 20025:
                        result = "Документы при закрытии 5";
                        break;
                    case 20026:
                        result = "Документы при закрытии 6";
                        break;
                    case 20027:
                        result = "Документы при закрытии 7";
                        break;
                    case 20028:
                        result = "Документы при закрытии 8";
                        break;

                    //=====================>ЗАЛОГ====================
                    // Договор залога
                    case 30000:
                        // Both pledge series name the main contract "Договор займа"; they differ
                        // by pack, "zalog" or "zalog_pts", and by file base, 30000 giving
                        // "zalog.docx" and 40000 giving "zalog_pts.docx".
                        result = "Договор займа";
                        break;
                    // Документы при открытии
                    case 30001:
                        result = "Документы при открытии";
                        break;
                    case 30011:
                        result = "Документы при открытии 1";
                        break;
                    case 30012:
                        result = "Документы при открытии 2";
                        break;
                    case 30013:
                        result = "Документы при открытии 3";
                        break;
                    case 30014:
                        result = "Документы при открытии 4";
                        break;
                    case 30015:
                        result = "Документы при открытии 5";
                        break;
                    case 30016:
                        result = "Документы при открытии 6";
                        break;
                    case 30017:
                        result = "Документы при открытии 7";
                        break;
                    case 30018:
                        result = "Документы при открытии 8";
                        break;

                    // Документы при продлении
                    case 30002:
                        result = "Продление договора";
                        break;

                    // Документы при закрытии
                    case 30003:
                        result = "Закрытие договора";
                        break;
                    case 30021:
                        result = "Документы при закрытии 1";
                        break;
                    case 30022:
                        result = "Документы при закрытии 2";
                        break;
                    case 30023:
                        result = "Документы при закрытии 3";
                        break;
                    case 30024:
                        result = "Документы при закрытии 4";
                        break;
                    case 30025:
                        result = "Документы при закрытии 5";
                        break;
                    case 30026:
                        result = "Документы при закрытии 6";
                        break;
                    case 30027:
                        result = "Документы при закрытии 7";
                        break;
                    case 30028:
                        result = "Документы при закрытии 8";
                        break;

                    // Документы по микрозайму
                    case 30006:
                        // The xx006 microloan type exists only in the 30000 and 40000 series, and
                        // both packs list it. Their files are "zalog_m.docx" and
                        // "zalog_pts_m.docx", and their prefixes "Договор_микрозайма" and
                        // "Договор_микрозайма_".
                        result = "Договор микрозайма";
                        break;
                    //=====================<ЗАЛОГ====================

                    //=====================>ПТС====================
                    // Договор займа
                    case 40000:
                        result = "Договор займа";
                        break;
                    // Документы при открытии
                    case 40001:
                        result = "Документы при открытии";
                        break;
                    case 40011:
                        result = "Документы при открытии 1";
                        break;
                    case 40012:
                        result = "Документы при открытии 2";
                        break;
                    case 40013:
                        result = "Документы при открытии 3";
                        break;
                    case 40014:
                        result = "Документы при открытии 4";
                        break;
                    case 40015:
                        result = "Документы при открытии 5";
                        break;
                    case 40016:
                        result = "Документы при открытии 6";
                        break;
                    case 40017:
                        result = "Документы при открытии 7";
                        break;
                    case 40018:
                        result = "Документы при открытии 8";
                        break;

                    // Документы при продлении
                    case 40002:
                        result = "Продление договора";
                        break;

                    // Документы при закрытии
                    case 40003:
                        result = "Закрытие договора";
                        break;
                    case 40021:
                        result = "Документы при закрытии 1";
                        break;
                    case 40022:
                        result = "Документы при закрытии 2";
                        break;
                    case 40023:
                        result = "Документы при закрытии 3";
                        break;
                    case 40024:
                        result = "Документы при закрытии 4";
                        break;
                    case 40025:
                        result = "Документы при закрытии 5";
                        break;
                    case 40026:
                        result = "Документы при закрытии 6";
                        break;
                    case 40027:
                        result = "Документы при закрытии 7";
                        break;
                    case 40028:
                        result = "Документы при закрытии 8";
                        break;

                    // Документы для микрозайма под ПТС
                    case 40006:
                        result = "Договор микрозайма";
                        break;
                    //=====================<ПТС====================

                    //=====================>Залоговый билет====================
                    // Залоговый билет
                    case 50000:
                    case 60000:
                    case 77000:
                    case 78000:
                        // 50000, 60000, 77000 and 78000 are the main types of the packs "bilet",
                        // "bilet_pts", "bilet2" and "bilet2_pts". The four series share every name
                        // below, so the name alone does not show which pack a document belongs to.
                        result = "Залоговый билет";
                        break;

                    // Документы при открытии
                    case 50001:
                    case 60001:
                    case 77001:
                    case 78001:
                        result = "Документы при открытии";
                        break;
                    case 50011:
                    case 60011:
                    case 77011:
                    case 78011:
                        result = "Документы при открытии 1";
                        break;
                    case 50012:
                    case 60012:
                    case 77012:
                    case 78012:
                        result = "Документы при открытии 2";
                        break;
                    case 50013:
                    case 60013:
                    case 77013:
                    case 78013:
                        result = "Документы при открытии 3";
                        break;
                    case 50014:
                    case 60014:
                    case 77014:
                    case 78014:
                        result = "Документы при открытии 4";
                        break;
                    case 50015:
                    case 60015:
                    case 77015:
                    case 78015:
                        result = "Документы при открытии 5";
                        break;
                    case 50016:
                    case 60016:
                    case 77016:
                    case 78016:
                        result = "Документы при открытии 6";
                        break;
                    case 50017:
                    case 60017:
                    case 77017:
                    case 78017:
                        result = "Документы при открытии 7";
                        break;
                    case 50018:
                    case 60018:
                    case 77018:
                    case 78018:
                        result = "Документы при открытии 8";
                        break;

                    // Документы при продлении
                    case 50002:
                    case 60002:
                    case 77002:
                    case 78002:
                        // The ticket series call xx002 "Продление билета" and xx003 "Закрытие
                        // билета", where the loan series say "договора"; the prefixes follow with
                        // "Продление_билета" and "Закрытие_билета".
                        result = "Продление билета";
                        break;

                    // Документы при закрытии
                    case 50003:
                    case 60003:
                    case 77003:
                    case 78003:
                        result = "Закрытие билета";
                        break;

                    case 50004:
                    case 60004:
                    case 77004:
                    case 78004:
                        // xx004 and xx005 exist only in the ticket series, and all four ticket
                        // packs list both: xx004 is an extra closing document and xx005 an extra
                        // prolongation document, with files "bilet_c_other.docx" and
                        // "bilet_p_other.docx" in the 50000 series.
                        result = "Документы при закрытии";
                        break;
                    case 50021:
                    case 60021:
                    case 77021:
                    case 78021:
                        result = "Документы при закрытии 1";
                        break;
                    case 50022:
                    case 60022:
                    case 77022:
                    case 78022:
                        result = "Документы при закрытии 2";
                        break;
                    case 50023:
                    case 60023:
                    case 77023:
                    case 78023:
                        result = "Документы при закрытии 3";
                        break;
                    case 50024:
                    case 60024:
                    case 77024:
                    case 78024:
                        result = "Документы при закрытии 4";
                        break;
                    case 50025:
                    case 60025:
                    case 77025:
                    case 78025:
                        result = "Документы при закрытии 5";
                        break;
                    case 50026:
                    case 60026:
                    case 77026:
                    case 78026:
                        result = "Документы при закрытии 6";
                        break;
                    case 50027:
                    case 60027:
                    case 77027:
                    case 78027:
                        result = "Документы при закрытии 7";
                        break;
                    case 50028:
                    case 60028:
                    case 77028:
                    case 78028:
                        result = "Документы при закрытии 8";
                        break;

                    case 50005:
                    case 60005:
                    case 77005:
                    case 78005:
                        result = "Документы при продлении";
                        break;
                    //=====================<Залоговый билет====================

                    /********************** РФМ *****************************/

                    // Сообщения о обязательном контроле
                    case 9201:
                        result = "РФМ: сообщение - обязательный контроль";
                        break;

                    // Сообщения о необычных сделках
                    case 9202:
                        result = "РФМ: сообщение - необычная сделка";
                        break;

                    // Анкета клиента
                    case 9191:
                        // 9189 to 9193 are listed in "Прочие документы", so they are valid. The
                        // names of 9189 to 9192 begin with "РФМ: ", and the prefixes replace ": "
                        // and the spaces by underscores, so 9190 gives "РФМ: Анкета клиента 2" and
                        // "РФМ_Анкета_клиента_2".
                        result = "РФМ: Анкета клиента";
                        break;

                    // Анкета клиента 2
                    case 9190:
                        result = "РФМ: Анкета клиента 2";
                        break;

                    case 9189:
                        result = "РФМ: Анкета клиента 3";
                        break;

                    // Акт
                    case 9192:
                        // 9192 pairs with prefix "РФМ_Акт_проверки_терроризм" and file
                        // "act_rfm.docx".
                        result = "РФМ: Акт проверки терроризм";
                        break;

                    case 9198:
                        result = "РФМ: Акт проверки оружие";
                        break;

                    case 9199:
                        result = "РФМ: Акт проверки блокировка";
                        break;
                    /********************** РФМ *****************************/

                    //Согласие ППД
                    case 9193:
                        // 9193 pairs with prefix "Согласие_ППД" and file "ppd.docx".
                        result = "Согласие ППД";
                        break;

                    // Заявка
                    case 9400:
                        // 9400 to 9402 are listed in "Прочие документы"; their file names carry a
                        // letter that follows the last digit, so 9401 gives "Документы заявки 2",
                        // "Документы_заявки_2" and "request_b.docx".
                        result = "Документы заявки 1";
                        break;

                    case 9401:
                        result = "Документы заявки 2";
                        break;

                    case 9402:
                        result = "Документы заявки 3";
                        break;

                    /********************** PERIOD DOCS *********************/
                    // Документы для периода в 6 месяцев
                    case 9506:
                        // The period types carry a month count in their last two digits, 9506 for
                        // 6 up to 9560 for 60, and that count reappears in name, prefix and file:
                        // 9524 gives "Документ периода 24", "Документ_периода_24" and
                        // "periodDoc_p24.docx". All seven are listed in "Прочие документы".
                        result = "Документ периода 6";
                        break;

                    // Документы для периода в 12 месяцев
                    case 9512:
                        result = "Документ периода 12";
                        break;

                    // Документы для периода в 18 месяцев
                    case 9518:
                        result = "Документ периода 18";
                        break;

                    // Документы для периода в 24 месяца
                    case 9524:
                        result = "Документ периода 24";
                        break;

                    // Документы для периода в 36 месяцев
                    case 9536:
                        result = "Документ периода 36";
                        break;

                    // Документы для периода в 48 месяцев
                    case 9548:
                        result = "Документ периода 48";
                        break;
                    // Документы для периода в 60 месяцев
                    case 9560:
                        result = "Документ периода 60";
                        break;
                    /********************** PERIOD DOCS *********************/

                    /****************** ОТЧЕТЫ ПО СВЕРКЕ ********************/
                    // отчет по сверкам пени
                    case 100001:
                        // 100001 and 100002 lie above every pack range and are listed only in
                        // "Прочие документы". Their prefixes keep the spaces of these names, and
                        // their files are "peny_report.docx" and "kassa_book_a.docx".
                        result = "Отчет по сверки пени";
                        break;

                    //кассовые книги
                    case 100002:
                        result = "Кассовая книга";
                        break;

                    /**************** Графики платежей **********************/

                    case 1818:
                        // 1818 to 1820 are listed in "Прочие документы"; their prefixes are
                        // "График_платежей", "График_платежей_1" and "График_платежей_2" and their
                        // files "payment_graph.docx", "payment_graph_a.docx" and
                        // "payment_graph_b.docx".
                        result = "График платежей";
                        break;
                    case 1819:
                        result = "График платежей-1";
                        break;
                    case 1820:
                        result = "График платежей-2";
                        break;

                    // Прокат ТС
                    case 70000:
                    case 71000:
                    case 72000:
                    case 73000:
                    case 74000:
                    case 75000:
                    case 75100:
                    case 75200:
                    case 75300:
                    case 75400:
                    case 75500:
                    case 75600:
                    case 75700:
                    case 75800:
                    case 75900:
                        // The fifteen rental packs share all three names. Each pack's main type is
                        // its base code: 70000 to 75000 in steps of 1000, then 75100 to 75900 in
                        // steps of 100, so 75300 is the base of "prokatV".
                        result = "Договор аренды";
                        break;

                    case 70002:
                    case 71002:
                    case 72002:
                    case 73002:
                    case 74002:
                    case 75002:
                    case 75102:
                    case 75202:
                    case 75302:
                    case 75402:
                    case 75502:
                    case 75602:
                    case 75702:
                    case 75802:
                    case 75902:
                        // Prolongation is base + 2; for example 75502 belongs to pack "prokatW1",
                        // whose base is 75500. No rental pack lists a base + 1 type.
                        result = "Продление договора";
                        break;

                    case 70003:
                    case 71003:
                    case 72003:
                    case 73003:
                    case 74003:
                    case 75003:
                    case 75103:
                    case 75203:
                    case 75303:
                    case 75403:
                    case 75503:
                    case 75603:
                    case 75703:
                    case 75803:
                    case 75903:
                        // Closing is base + 3, with the same name "Закрытие договора" that the
                        // 10000 to 40000 series use for xx003, so rental and loan closings cannot
                        // be told apart by name.
                        result = "Закрытие договора";
                        break;
                }

                // Если маленько не вписали название то берем его 
                // из установленных пользователем внешних докуменов
                if (docType >= 90000 && docType < 90200)
                {
                    // This runs after the switch and overwrites its result for 90000 to 90199, so
                    // a case in that range would have no effect. The name comes from
                    // AdditionalDocNames at call time; an offset past the end of the list gives an
                    // empty string even though IsValidDocumentType accepted the type.
                    result = GetAdditionalDocumentName(docType);
                }
            }
            // An empty result means either that validation failed or that no case named the type;
            // for 90000 to 90199 it can also mean the offset is past the end of
            // AdditionalDocNames.
            return result;
        }

        /// <summary>
        /// Возвращает префикс имени файла документа
        /// </summary>
        /// <param name="docType">Тип интересующего документа</param>
        /// <returns>Префикс имени документа</returns>
        static public string GetDocumentPrefix(long docType)
        {
            // Empty for types no pack accepts and for valid types without a case; 90000 to 90199
            // always end as "ДД_" once they pass validation.
            string result = "";
            // Types that no pack accepts get an empty prefix.
            if (IsValidDocumentType(docType) == true)
            {
                // The case codes follow GetDocumentTypeName, and most prefixes are the display
                // name with spaces replaced by underscores, many with a trailing underscore.
                switch (docType)
                {
                    // Предварительный договор
                    case 10066:
                    case 20066:
                    case 30066:
                    case 40066:
                    case 50066:
                    case 60066:
                    case 77066:
                    case 78066:
                        result = "Предварительный_договор_";
                        break;

                    case 10067:
                    case 20067:
                    case 30067:
                    case 40067:
                    case 50067:
                    case 60067:
                    case 77067:
                    case 78067:
                        result = "Предварительный_договор2_";
                        break;

                    case 10068:
                    case 20068:
                    case 30068:
                    case 40068:
                    case 50068:
                    case 60068:
                    case 77068:
                    case 78068:
                        result = "Предварительный_договор3_";
                        break;

                    case 10069:
                    case 20069:
                    case 30069:
                    case 40069:
                    case 50069:
                    case 60069:
                    case 77069:
                    case 78069:
                        result = "Предварительный_договор4_";
                        break;

                    // Реструктуризация
                    case 10007:
                    case 20007:
                    case 30007:
                    case 40007:
                    case 50007:
                    case 60007:
                    case 77007:
                    case 78007:
                        // One prefix serves all eight series, so the prefix alone does not tell
                        // the series apart; the default file name does.
                        result = "Реструктуризация_";
                        break;


                    // Договор 1.0
                    case 2:
                        result = "ДКП_";
                        break;

                    // Документы при открытии
                    case 22:
                        result = "Документы_при_открытии_";
                        break;

                    // Залоговый билет
                    case 3:
                        result = "Залоговый_билет_";
                        break;

                    // Акт возврата
                    case 4:
                        result = "Акт_возврата_";
                        break;

                    // дополнительное соглашение
                    case 6:
                        result = "Доп_соглашение_";
                        break;

                    // Доверенность
                    case 5:
                        // Type 5 keeps the display word with a trailing underscore, matching
                        // "Доверенность" in GetDocumentTypeName and "doverenost.docx" in
                        // GetDefaultDocumentFileName.
                        result = "Доверенность_";
                        break;

                    //  Договор выкупа ТС
                    case 9:
                        result = "Договор_выкупа_";
                        break;

                    // Договор комиссии
                    case 88:
                        // 88 to 94 share the "Договор_комиссии" stem except 89, whose prefix
                        // "Акт_уценки_" follows its display name "Акт уценки АТС" instead.
                        result = "Договор_комиссии_";
                        break;

                    // Акт уценки
                    case 89:
                        result = "Акт_уценки_";
                        break;

                    // Договор комиссии - акт возврата
                    case 90:
                        result = "Договор_комиссии_акт_возврата";
                        break;

                    // Договор комиссии - акт взаиморасчетов
                    case 91:
                        result = "Договор_комиссии_акт_взаиморасчетов";
                        break;

                    //  Договор комиссии 2
                    case 92:
                        result = "Договор_комиссии2_";
                        break;

                    case 93:
                        result = "Договор_комиссии3_";
                        break;

                    case 94:
                        result = "Договор_комиссии4_";
                        break;

                    // Документы для торгов
                    case 2000:
                        // The "saleauto" prefixes keep the hyphen of "Купля-продажа" and end with
                        // an underscore, such as "Купля-продажа-банк_" for 2001 and
                        // "Торги_по_залогу_" for 2002.
                        result = "Купля-продажа_";
                        break;

                    case 2001:
                        result = "Купля-продажа-банк_";
                        break;

                    case 2002:
                        result = "Торги_по_залогу_";
                        break;

                    case 2003:
                        result = "Организация_продажи_";
                        break;

                    case 2004:
                        result = "Договор_перевыкупа_ТС_";
                        break;

                    case 2005:
                        result = "Организация_продажи_два_";
                        break;

                    case 2006:
                        result = "Организация_продажи_три_";
                        break;

                    case 2007:
                        result = "ДКП_дополнительный_один_";
                        break;

                    case 2008:
                        result = "ДКП_дополнительный_два_";
                        break;

                    case 2009:
                        result = "ДКП_дополнительный_три_";
                        break;

                    // Для таблицы в торгах у аукциониста
                    case 2010:
                        result = "Купля-продажа_торги_";
                        break;

                    case 2011:
                        result = "Купля-продажа-банк_торги_";
                        break;

                    case 2012:
                        result = "Прочие_документы_торги_";
                        break;

                    case 2013:
                        result = "Организация_продажи_торги_";
                        break;

                    // Реализация комиссии
                    case 2020:
                        result = "Реализация_комиссии_";
                        break;

                    case 2027:
                        result = "Реализация_комиссии_один_";
                        break;

                    case 2028:
                        result = "Реализация_комиссии_два_";
                        break;

                    case 2029:
                        result = "Реализация_комиссии_три_";
                        break;

                    // Для юриков
                    case 2030:
                        result = "Реализация_комиссии_ЮР_";
                        break;

                    case 2037:
                        result = "Реализация_комиссии_один_ЮР_";
                        break;

                    case 2038:
                        result = "Реализация_комиссии_два_ЮР_";
                        break;

                    case 2039:
                        result = "Реализация_комиссии_три_ЮР_";
                        break;

                    // Кассовые документы
                    case 998:
                        // The digit after the letters separates receipt (997 gives "KO1_") from
                        // expense (998 gives "KO2_"), and the 99x00 forms add a second digit, so
                        // 99800 gives "KO22_" and 99700 gives "KO12_".
                        result = "KO2_";
                        break;

                    case 99800:
                        result = "KO22_";
                        break;

                    case 997:
                        result = "KO1_";
                        break;

                    case 99700:
                        result = "KO12_";
                        break;

                    case 996:
                        result = "KO2_внутренний_";
                        break;

                    case 995:
                        result = "KO1_внутренний_";
                        break;

                    case 999:
                        result = "Платежное_поручение_";
                        break;

                    case 99900:
                        result = "Платежное_поручение2_";
                        break;

                    // АТС под ПТС
                    case 3000:
                        result = "Займ_под_ПТС";
                        break;

                    case 3001:
                        result = "Документы_при_открытии_под_ПТС";
                        break;

                    case 3002:
                        result = "Продление_займа_под_ПТС";
                        break;

                    case 3003:
                        result = "Закрытие_займа_под_ПТС";
                        break;

                    /********************************************************/
                    // Договор купли-продажи с отсрочкой
                    case 10000:
                        // In the 10000 and 30000 series the main and base step prefixes have no
                        // trailing underscore, such as "ДКП_с_отсрочкой" and "Продление_договора",
                        // while the 20000 and 40000 series add one, such as "Договор_лизинга_" and
                        // "Продление_договора_"; numbered types end with their digit in all four.
                        result = "ДКП_с_отсрочкой";
                        break;

                    // Документы при открытии
                    case 10001:
                        result = "Документы_при_открытии";
                        break;
                    case 10011:
                        result = "Документы_при_открытии_1";
                        break;
                    case 10012:
                        result = "Документы_при_открытии_2";
                        break;
                    case 10013:
                        result = "Документы_при_открытии_3";
                        break;
                    case 10014:
                        result = "Документы_при_открытии_4";
                        break;
                    case 10015:
                        result = "Документы_при_открытии_5";
                        break;
                    case 10016:
                        result = "Документы_при_открытии_6";
                        break;
                    case 10017:
                        result = "Документы_при_открытии_7";
                        break;
                    case 10018:
                        result = "Документы_при_открытии_8";
                        break;

                    // Документы при продлении
                    case 10002:
                        result = "Продление_договора";
                        break;

                    // Документы при закрытии
                    case 10003:
                        result = "Закрытие_договора";
                        break;
                    case 10021:
                        result = "Документы_при_закрытии_1";
                        break;
                    case 10022:
                        result = "Документы_при_закрытии_2";
                        break;
                    case 10023:
                        result = "Документы_при_закрытии_3";
                        break;
                    case 10024:
                        result = "Документы_при_закрытии_4";
                        break;
                    case 10025:
                        result = "Документы_при_закрытии_5";
                        break;
                    case 10026:
                        result = "Документы_при_закрытии_6";
                        break;
                    case 10027:
                        result = "Документы_при_закрытии_7";
                        break;
                    case 10028:
                        result = "Документы_при_закрытии_8";
                        break;

                    // Типы для лизинга
                    // Договор лизинга
                    case 20000:
                        // Leasing main type; prefix "Договор_лизинга_" pairs with display name
                        // "Договор лизинга" and file "dkpo_pts.docx".
                        result = "Договор_лизинга_";
                        break;

                    // Документы при открытии
                    case 20001:
                        result = "Документы_при_открытии_";
                        break;
                    case 20011:
                        result = "Документы_при_открытии_1";
                        break;
                    case 20012:
                        result = "Документы_при_открытии_2";
                        break;
                    case 20013:
                        result = "Документы_при_открытии_3";
                        break;
                    case 20014:
                        result = "Документы_при_открытии_4";
                        break;
                    case 20015:
                        result = "Документы_при_открытии_5";
                        break;
                    case 20016:
                        result = "Документы_при_открытии_6";
                        break;
                    case 20017:
                        result = "Документы_при_открытии_7";
                        break;
                    case 20018:
                        result = "Документы_при_открытии_8";
                        break;

                    // Документы при продлении
                    case 20002:
                        result = "Продление_договора_";
                        break;

                    // Документы при закрытии
                    case 20003:
                        result = "Закрытие_договора_";
                        break;
                    case 20021:
                        result = "Документы_при_закрытии_1";
                        break;
                    case 20022:
                        result = "Документы_при_закрытии_2";
                        break;
                    case 20023:
                        result = "Документы_при_закрытии_3";
                        break;
                    case 20024:
                        result = "Документы_при_закрытии_4";
                        break;
                    case 20025:
                        result = "Документы_при_закрытии_5";
                        break;
                    case 20026:
                        result = "Документы_при_закрытии_6";
                        break;
                    case 20027:
                        result = "Документы_при_закрытии_7";
                        break;
                    case 20028:
                        result = "Документы_при_закрытии_8";
                        break;

                    //=====================>ЗАЛОГ====================
                    // Договор залога
                    case 30000:
                        // The pledge main type has prefix "Договор_займа", while the 40000 series
                        // uses "Договор_займа_" for the same display name "Договор займа".
                        result = "Договор_займа";
                        break;

                    // Документы при открытии
                    case 30001:
                        result = "Документы_при_открытии";
                        break;
                    case 30011:
                        result = "Документы_при_открытии_1";
                        break;
                    case 30012:
                        result = "Документы_при_открытии_2";
                        break;
                    case 30013:
                        result = "Документы_при_открытии_3";
                        break;
                    case 30014:
                        result = "Документы_при_открытии_4";
                        break;
                    case 30015:
                        result = "Документы_при_открытии_5";
                        break;
                    case 30016:
                        result = "Документы_при_открытии_6";
                        break;
                    case 30017:
                        result = "Документы_при_открытии_7";
                        break;
                    case 30018:
                        result = "Документы_при_открытии_8";
                        break;

                    // Документы при продлении
                    case 30002:
                        result = "Продление_договора";
                        break;

                    // Документы при закрытии
                    case 30003:
                        result = "Закрытие_договора";
                        break;
                    case 30021:
                        result = "Документы_при_закрытии_1";
                        break;
                    case 30022:
                        result = "Документы_при_закрытии_2";
                        break;
                    case 30023:
                        result = "Документы_при_закрытии_3";
                        break;
                    case 30024:
                        result = "Документы_при_закрытии_4";
                        break;
                    case 30025:
                        result = "Документы_при_закрытии_5";
                        break;
                    case 30026:
                        result = "Документы_при_закрытии_6";
                        break;
                    case 30027:
                        result = "Документы_при_закрытии_7";
                        break;
                    case 30028:
                        result = "Документы_при_закрытии_8";
                        break;

                    // Документы по микрозайму
                    case 30006:
                        result = "Договор_микрозайма";
                        break;

                    //=====================<ЗАЛОГ====================

                    //=====================>ПТС====================
                    // Договор займа
                    case 40000:
                        result = "Договор_займа_";
                        break;

                    // Документы при открытии
                    case 40001:
                        result = "Документы_при_открытии_";
                        break;
                    case 40011:
                        result = "Документы_при_открытии_1";
                        break;
                    case 40012:
                        result = "Документы_при_открытии_2";
                        break;
                    case 40013:
                        result = "Документы_при_открытии_3";
                        break;
                    case 40014:
                        result = "Документы_при_открытии_4";
                        break;
                    case 40015:
                        result = "Документы_при_открытии_5";
                        break;
                    case 40016:
                        result = "Документы_при_открытии_6";
                        break;
                    case 40017:
                        result = "Документы_при_открытии_7";
                        break;
                    case 40018:
                        result = "Документы_при_открытии_8";
                        break;

                    // Документы при продлении
                    case 40002:
                        result = "Продление_договора_";
                        break;

                    // Документы при закрытии
                    case 40003:
                        result = "Закрытие_договора_";
                        break;
                    case 40021:
                        result = "Документы_при_закрытии_1";
                        break;
                    case 40022:
                        result = "Документы_при_закрытии_2";
                        break;
                    case 40023:
                        result = "Документы_при_закрытии_3";
                        break;
                    case 40024:
                        result = "Документы_при_закрытии_4";
                        break;
                    case 40025:
                        result = "Документы_при_закрытии_5";
                        break;
                    case 40026:
                        result = "Документы_при_закрытии_6";
                        break;
                    case 40027:
                        result = "Документы_при_закрытии_7";
                        break;
                    case 40028:
                        result = "Документы_при_закрытии_8";
                        break;

                    // Документы для микрозайма ПТС
                    case 40006:
                        result = "Договор_микрозайма_";
                        break;
                    //=====================<ПТС====================

                    //=====================>Залоговый билет====================
                    // Залоговый билет
                    case 50000:
                    case 60000:
                    case 77000:
                    case 78000:
                        // The four ticket series share every prefix, as they share every name, so
                        // 50000, 60000, 77000 and 78000 all give "Залоговый_билет".
                        result = "Залоговый_билет";
                        break;

                    // Документы при открытии
                    case 50001:
                    case 60001:
                    case 77001:
                    case 78001:
                        result = "Документы_при_открытии";
                        break;
                    case 50011:
                    case 60011:
                    case 77011:
                    case 78011:
                        result = "Документы_при_открытии_1";
                        break;
                    case 50012:
                    case 60012:
                    case 77012:
                    case 78012:
                        result = "Документы_при_открытии_2";
                        break;
                    case 50013:
                    case 60013:
                    case 77013:
                    case 78013:
                        result = "Документы_при_открытии_3";
                        break;
                    case 50014:
                    case 60014:
                    case 77014:
                    case 78014:
                        result = "Документы_при_открытии_4";
                        break;
                    case 50015:
                    case 60015:
                    case 77015:
                    case 78015:
                        result = "Документы_при_открытии_5";
                        break;
                    case 50016:
                    case 60016:
                    case 77016:
                    case 78016:
                        result = "Документы_при_открытии_6";
                        break;
                    case 50017:
                    case 60017:
                    case 77017:
                    case 78017:
                        result = "Документы_при_открытии_7";
                        break;
                    case 50018:
                    case 60018:
                    case 77018:
                    case 78018:
                        result = "Документы_при_открытии_8";
                        break;

                    // Документы при продлении
                    case 50002:
                    case 60002:
                    case 77002:
                    case 78002:
                        result = "Продление_билета";
                        break;

                    // Документы при закрытии
                    case 50003:
                    case 60003:
                    case 77003:
                    case 78003:
                        result = "Закрытие_билета";
                        break;

                    case 50004:
                    case 60004:
                    case 77004:
                    case 78004:
                        // xx004 gives "Документы_при_закрытии" with no digit, while xx021 to xx028
                        // add theirs, such as "Документы_при_закрытии_3" for 50023.
                        result = "Документы_при_закрытии";
                        break;
                    case 50021:
                    case 60021:
                    case 77021:
                    case 78021:
                        result = "Документы_при_закрытии_1";
                        break;
                    case 50022:
                    case 60022:
                    case 77022:
                    case 78022:
                        result = "Документы_при_закрытии_2";
                        break;
                    case 50023:
                    case 60023:
                    case 77023:
                    case 78023:
                        result = "Документы_при_закрытии_3";
                        break;
                    case 50024:
                    case 60024:
                    case 77024:
                    case 78024:
                        result = "Документы_при_закрытии_4";
                        break;
                    case 50025:
                    case 60025:
                    case 77025:
                    case 78025:
                        result = "Документы_при_закрытии_5";
                        break;
                    case 50026:
                    case 60026:
                    case 77026:
                    case 78026:
                        result = "Документы_при_закрытии_6";
                        break;
                    case 50027:
                    case 60027:
                    case 77027:
                    case 78027:
                        result = "Документы_при_закрытии_7";
                        break;
                    case 50028:
                    case 60028:
                    case 77028:
                    case 78028:
                        result = "Документы_при_закрытии_8";
                        break;

                    case 50005:
                    case 60005:
                    case 77005:
                    case 78005:
                        // xx005 gives "Документы_при_продлении", which pairs with
                        // "bilet_p_other.docx" for 50005 and "bilet2_p_other_pts.docx" for 78005.
                        result = "Документы_при_продлении";
                        break;
                    //=====================<Залоговый билет====================

                    /********************** РФМ *****************************/
                    case 9201:
                        result = "РФМ_сообщение_обязательный_контроль";
                        break;

                    case 9202:
                        result = "РФМ_сообщение_необычная_сделка";
                        break;

                    // Анкета
                    case 9191:
                        // The questionnaire prefixes keep the "РФМ_" head and append the number of
                        // the variant: 9191 "РФМ_Анкета_клиента", 9190 "..._2", 9189 "..._3".
                        result = "РФМ_Анкета_клиента";
                        break;

                    case 9190:
                        result = "РФМ_Анкета_клиента_2";
                        break;

                    case 9189:
                        result = "РФМ_Анкета_клиента_3";
                        break;

                    // Акт
                    case 9192:
                        result = "РФМ_Акт_проверки_терроризм";
                        break;

                    case 9198:
                        result = "РФМ_Акт_проверки_оружие";
                        break;

                    case 9199:
                        result = "РФМ_Акт_проверки_блокировка";
                        break;

                    /********************** РФМ *****************************/

                    //Согласие ППД
                    case 9193:
                        result = "Согласие_ППД";
                        break;

                    // Заявки
                    case 9400:
                        result = "Документы_заявки_1";
                        break;

                    case 9401:
                        result = "Документы_заявки_2";
                        break;

                    case 9402:
                        result = "Документы_заявки_3";
                        break;

                    /********************** PERIOD DOCS *********************/
                    // Документы для периода в 6 месяцев
                    case 9506:
                        // The month count from the type code closes the prefix, so 9560 gives
                        // "Документ_периода_60".
                        result = "Документ_периода_6";
                        break;

                    // Документы для периода в 12 месяцев
                    case 9512:
                        result = "Документ_периода_12";
                        break;

                    // Документы для периода в 18 месяцев
                    case 9518:
                        result = "Документ_периода_18";
                        break;

                    // Документы для периода в 24 месяца
                    case 9524:
                        result = "Документ_периода_24";
                        break;

                    // Документы для периода в 36 месяцев
                    case 9536:
                        result = "Документ_периода_36";
                        break;

                    // Документы для периода в 48 месяцев
                    case 9548:
                        result = "Документ_периода_48";
                        break;
                    // Документы для периода в 60 месяцев
                    case 9560:
                        result = "Документ_периода_60";
                        break;

                    /********************** PERIOD DOCS *********************/

                    /****************** ОТЧЕТЫ ПО СВЕРКЕ ********************/

                    // отчет по сверкам пени
                    case 100001:
                        // Unlike the other prefixes this one keeps spaces and is identical to the
                        // display name from GetDocumentTypeName; 100002 likewise gives "Кассовая
                        // книга".
                        result = "Отчет по сверки пени";
                        break;

                    // Кассовая книга
                    case 100002:
                        result = "Кассовая книга";
                        break;

                    // Графики платежей
                    case 1818:
                        result = "График_платежей";
                        break;
                    case 1819:
                        result = "График_платежей_1";
                        break;
                    case 1820:
                        result = "График_платежей_2";
                        break;

                    // Прокат ТС
                    case 70000:
                    case 71000:
                    case 72000:
                    case 73000:
                    case 74000:
                    case 75000:
                    case 75100:
                    case 75200:
                    case 75300:
                    case 75400:
                    case 75500:
                    case 75600:
                    case 75700:
                    case 75800:
                    case 75900:
                        // All fifteen rental packs share these three prefixes, while their default
                        // files differ per pack.
                        result = "Договор_аренды";
                        break;

                    case 70002:
                    case 71002:
                    case 72002:
                    case 73002:
                    case 74002:
                    case 75002:
                    case 75102:
                    case 75202:
                    case 75302:
                    case 75402:
                    case 75502:
                    case 75602:
                    case 75702:
                    case 75802:
                    case 75902:
                        result = "Продление_договора";
                        break;

                    case 70003:
                    case 71003:
                    case 72003:
                    case 73003:
                    case 74003:
                    case 75003:
                    case 75103:
                    case 75203:
                    case 75303:
                    case 75403:
                    case 75503:
                    case 75603:
                    case 75703:
                    case 75803:
                    case 75903:
                        result = "Закрытие_договора";
                        break;
                }

                // Прочие
                if (docType >= 90000 && docType < 90200)
                {
                    // All additional document types share the prefix "ДД_".
                    result = "ДД_";
                }
            }
            // For an invalid type this is "", for 90000 to 90199 it is "ДД_", and for other valid
            // types it is the prefix of their case.
            return result;
        }

        /// <summary>
        /// This key carries neither the collateral part nor the format suffix. It therefore matches
        /// only the plain DOCX keys written without collateral.
        /// </summary>
        private static string GetDocumentKey(long documentType, ClientLegalStatusTypes legalType)
        {
            switch (legalType)
            {
                case ClientLegalStatusTypes.Person:
                    // For Person and type 30000 the key is "docTypeCurrentVersion_30000", the same
                    // string SetDocumentCurrentVersion writes for Person, no collateral and DOCX.
                    return $"docTypeCurrentVersion_{documentType}";
                case ClientLegalStatusTypes.Legal:
                    // For a legal entity and type 30000 the key is
                    // "docTypeCurrentVersion_legal_30000", which splits into three parts in
                    // GetVersionForVerifyTemplates.
                    return $"docTypeCurrentVersion_legal_{documentType}";
                case ClientLegalStatusTypes.Individual:
                    return $"docTypeCurrentVersion_ip_{documentType}";
                default:
                    // Values other than Person, Legal and Individual share the person key, so they
                    // read the same row as Person.
                    return $"docTypeCurrentVersion_{documentType}";
            }
        }

        /// <summary>
        /// Reads the plain DOCX version of a type straight from the DbInfo table inside the
        /// caller's transaction, returning -1 for a missing key where GetDocumentCurrentVersion
        /// returns 0.
        /// </summary>
        private static int GetVersionForVerifyTemplates(long documentType,
            ClientLegalStatusTypes legalType, IDbTransaction t)
        {
            // The method returns -1 when no row with this key exists.
            var result = -1;
            var query = GetDocumentKey(documentType, legalType);

            // The command runs on the transaction's own connection and inside that transaction.
            // The casts mean only SqlClient connections and transactions are accepted.
            var cmd = new SqlCommand("select _key, _value from DbInfo where _key = @key", (SqlConnection)t.Connection)
            {
                Transaction = (SqlTransaction)t
            };
            // The key travels as a parameter rather than in the SQL text; AddWithValue infers an
            // nvarchar parameter from the string.
            cmd.Parameters.AddWithValue("@key", query);
            var dataReader = cmd.ExecuteReader();
            if (dataReader.HasRows)
            {
                // Each row that passes the check overwrites result, so with duplicate keys the
                // last row read wins; with no rows the loop never runs and -1 remains.
                while (dataReader.Read())
                {
                    // A key of the shape GetDocumentKey builds always splits into 2 or 3 parts,
                    // since the type code itself contains no underscore.
                    var fullKey = dataReader[0].ToString();
                    // Empty pieces are dropped by the split. "docTypeCurrentVersion_30000" gives 2
                    // parts and "docTypeCurrentVersion_legal_30000" gives 3. A key with any other
                    // part count is skipped and leaves the result at -1.
                    var arKey = fullKey.Split(new char[] {'_'}, StringSplitOptions.RemoveEmptyEntries);
                    if (arKey.Length == 2 || arKey.Length == 3)
                    {
                        // A value that does not parse, or parses to a negative number, throws and
                        // shows the key and the value.
                        result = CommonTools.GetInt(dataReader[1].ToString(), -1);
                        if (result < 0)
                        {
                            throw new Exception($"версия документа: [{dataReader[0]}]-[{dataReader[1]}]");
                        }
                    }
                }
            }
            // The reader is closed before returning so the transaction's connection can run
            // further commands.
            dataReader.Close();
            // -1 stays distinct from a stored 0, so a caller can tell "no row" from "version 0"
            // here, which GetDocumentCurrentVersion cannot.
            return result;
        }

        /// <summary>
        /// Возвращает имя дефолтного файла для заданного типа документов с заданным форматом
        /// </summary>
        /// <param name="docType">Тип интересующего документа</param>
        /// <param name="documentFormat">Тип формата</param>
        /// <returns></returns>
        static public string GetDefaultDocumentFileName(long docType, DocumentFormats documentFormat,
            ClientLegalStatusTypes legalType, Collaterals.CollateralTypes collateralType)
        {
            // This empty string is also what the collateral, legal-form and extension steps start
            // from when validation fails; the extension step runs on every call.
            string result = "";
            // For a type no pack accepts, the name stays "". The collateral and legal-form steps
            // below then leave it empty.
            if (IsValidDocumentType(docType) == true)
            {
                // Each case gives the DOCX form of the name; the later steps add the collateral
                // prefix and legal-form marker and swap ".docx" for the requested extension.
                switch (docType)
                {
                    // Договор 1.0
                    case 2:
                        result = "dkp.docx";
                        break;
                    // Документы при открытии
                    case 22:
                        result = "openedDocs.docx";
                        break;
                    // Залоговый билет
                    case 3:
                        result = "zalogbilet.docx";
                        break;
                    // Акт возврата
                    case 4:
                        result = "akt_vozvrata.docx";
                        break;
                    // Дополнительное соглашение
                    case 6:
                        result = "dop_soglashenie.docx";
                        break;
                    // Доверенность
                    case 5:
                        // Type 5 is valid, so "doverenost.docx" is reached; with collateral value
                        // 1 and Individual it becomes "1_doverenost_ip.docx" before the extension
                        // step.
                        result = "doverenost.docx";
                        break;
                    // Договор выкупа ТС
                    case 9:
                        // Example: type 9, Person, no collateral and HTML give "dog_kupli.docx"
                        // here and "dog_kupli.html" at the end.
                        result = "dog_kupli.docx";
                        break;
                    // Договор комиссии
                    case 88:
                        result = "dog_komissia.docx";
                        break;
                    case 89:
                        // 89 to 91 keep the "dog_komissia" base and add a word, such as
                        // "dog_komissia_closed.docx" for 90 and "dog_komissia_finish.docx" for 91.
                        result = "dog_komissia_lowcostact.docx";
                        break;
                    case 90:
                        result = "dog_komissia_closed.docx";
                        break;
                    case 91:
                        result = "dog_komissia_finish.docx";
                        break;
                    case 92:
                        result = "dog_komissia2.docx";
                        break;
                    case 93:
                        result = "dog_komissia3.docx";
                        break;
                    case 94:
                        result = "dog_komissia4.docx";
                        break;
                    // Документы для торгов
                    case 2000:
                        // The "saleauto" files are "dkp2.docx", "dkp2-bank.docx", "torgi.docx" and
                        // the "presale" family; 2004 alone uses "perevikup.docx".
                        result = "dkp2.docx";
                        break;
                    case 2001:
                        result = "dkp2-bank.docx";
                        break;
                    case 2002:
                        result = "torgi.docx";
                        break;
                    case 2003:
                        result = "presale.docx";
                        break;
                    case 2004:
                        result = "perevikup.docx";
                        break;
                    case 2005:
                        result = "presaleSecond.docx";
                        break;
                    case 2006:
                        result = "presaleThird.docx";
                        break;
                    case 2007:
                        result = "dkpAddFirst.docx";
                        break;
                    case 2008:
                        result = "dkpAddSecond.docx";
                        break;
                    case 2009:
                        result = "dkpAddThird.docx";
                        break;
                    case 2010:
                        result = "dkp2-x.docx";
                        break;
                    case 2011:
                        result = "dkp2-bank-x.docx";
                        break;
                    case 2012:
                        result = "torgi-x.docx";
                        break;
                    case 2013:
                        result = "presale-x.docx";
                        break;
                    case 2020:
                        result = "dkp2Comm.docx";
                        break;
                    case 2027:
                        result = "dkpCommAddFirst.docx";
                        break;
                    case 2028:
                        result = "dkpCommAddSecond.docx";
                        break;
                    case 2029:
                        result = "dkpCommAddThird.docx";
                        break;
                    case 2030:
                        result = "dkp2CommUR.docx";
                        break;
                    case 2037:
                        result = "dkpCommAddFirstUR.docx";
                        break;
                    case 2038:
                        result = "dkpCommAddSecondUR.docx";
                        break;
                    case 2039:
                        result = "dkpCommAddThirdUR.docx";
                        break;

                    // Кассовые документы
                    case 998:
                        // Each cash file pairs with the digit of its prefix, so 997 gives "KO1_"
                        // and "ko-1.docx", and 99700 gives "KO12_" and "ko-12.docx".
                        result = "ko-2.docx";
                        break;
                    case 99800:
                        result = "ko-22.docx";
                        break;
                    case 997:
                        result = "ko-1.docx";
                        break;
                    case 99700:
                        result = "ko-12.docx";
                        break;
                    case 996:
                        result = "ko-2_inner.docx";
                        break;
                    case 995:
                        result = "ko-1_inner.docx";
                        break;
                    case 999:
                        // The payment orders use base "po", with a trailing "2" for 99900 in the
                        // same way the 99x00 cash orders add a second digit.
                        result = "po.docx";
                        break;
                    case 99900:
                        result = "po2.docx";
                        break;


                    case 3000:
                        result = "zaym_pts.docx";
                        break;

                    case 3001:
                        result = "zaym_pts_opened.docx";
                        break;

                    case 3002:
                        result = "zaym_pts_prolong.docx";
                        break;

                    case 3003:
                        result = "zaym_pts_closed.docx";
                        break;

                    /********************************************************/

                    // Договор купли-продажи с отсрочкой
                    case 10000:
                        // Files in the 10000 block use the pack alias "dkpo" as base and a step
                        // letter: "_o" opening, "_p" prolongation, "_c" closing and "_rr"
                        // restructuring. Numbered opening and closing types append their digit, so
                        // 10013 gives "dkpo_o3.docx" and 10023 gives "dkpo_c3.docx".
                        result = "dkpo.docx";
                        break;
                    // Документы при открытии
                    case 10001:
                        result = "dkpo_o.docx";
                        break;
                    case 10011:
                        result = "dkpo_o1.docx";
                        break;
                    case 10012:
                        result = "dkpo_o2.docx";
                        break;
                    case 10013:
                        result = "dkpo_o3.docx";
                        break;
                    case 10014:
                        result = "dkpo_o4.docx";
                        break;
                    case 10015:
                        result = "dkpo_o5.docx";
                        break;
                    case 10016:
                        result = "dkpo_o6.docx";
                        break;
                    case 10017:
                        result = "dkpo_o7.docx";
                        break;
                    case 10018:
                        result = "dkpo_o8.docx";
                        break;

                    // Документы для продолжения
                    case 10002:
                        result = "dkpo_p.docx";
                        break;

                    // Документы при закрытии
                    case 10003:
                        result = "dkpo_c.docx";
                        break;
                    case 10021:
                        result = "dkpo_c1.docx";
                        break;
                    case 10022:
                        result = "dkpo_c2.docx";
                        break;
                    case 10023:
                        result = "dkpo_c3.docx";
                        break;
                    case 10024:
                        result = "dkpo_c4.docx";
                        break;
                    case 10025:
                        result = "dkpo_c5.docx";
                        break;
                    case 10026:
                        result = "dkpo_c6.docx";
                        break;
                    case 10027:
                        result = "dkpo_c7.docx";
                        break;
                    case 10028:
                        result = "dkpo_c8.docx";
                        break;

                    // Реструктуризация
                    case 10007:
                        // 10007 is listed in the "dkpo" pack, so "dkpo_rr.docx" is reached; with
                        // Legal and HTML it ends as "dkpo_rr_legal.html".
                        result = "dkpo_rr.docx";
                        break;

                    // Предварительные договоры
                    case 10066:
                        result = "dkpo_xx.docx";
                        break;
                    case 10067:
                        result = "dkpo_xx2.docx";
                        break;
                    case 10068:
                        result = "dkpo_xx3.docx";
                        break;
                    case 10069:
                        result = "dkpo_xx4.docx";
                        break;

                    /********************************************************/

                    // Типы для лизинга
                    // Договор лизинга
                    case 20000:
                        // The leasing base "dkpo_pts" equals the pack alias, so 20001 gives
                        // "dkpo_pts_o.docx" and 20007 gives "dkpo_pts_rr.docx".
                        result = "dkpo_pts.docx";
                        break;
                    // Документы при открытии
                    case 20001:
                        result = "dkpo_pts_o.docx";
                        break;
                    case 20011:
                        result = "dkpo_pts_o1.docx";
                        break;
                    case 20012:
                        result = "dkpo_pts_o2.docx";
                        break;
                    case 20013:
                        result = "dkpo_pts_o3.docx";
                        break;
                    case 20014:
                        result = "dkpo_pts_o4.docx";
                        break;
                    case 20015:
                        result = "dkpo_pts_o5.docx";
                        break;
                    case 20016:
                        result = "dkpo_pts_o6.docx";
                        break;
                    case 20017:
                        result = "dkpo_pts_o7.docx";
                        break;
                    case 20018:
                        result = "dkpo_pts_o8.docx";
                        break;

                    // Документы для продолжения
                    case 20002:
                        result = "dkpo_pts_p.docx";
                        break;

                    // Документы при закрытии
                    case 20003:
                        result = "dkpo_pts_c.docx";
                        break;
                    case 20021:
                        result = "dkpo_pts_c1.docx";
                        break;
                    case 20022:
                        result = "dkpo_pts_c2.docx";
                        break;
                    case 20023:
                        result = "dkpo_pts_c3.docx";
                        break;
                    case 20024:
                        result = "dkpo_pts_c4.docx";
                        break;
                    case 20025:
                        result = "dkpo_pts_c5.docx";
                        break;
                    case 20026:
                        result = "dkpo_pts_c6.docx";
                        break;
                    case 20027:
                        result = "dkpo_pts_c7.docx";
                        break;
                    case 20028:
                        result = "dkpo_pts_c8.docx";
                        break;

                    // Реструктуризация
                    case 20007:
                        result = "dkpo_pts_rr.docx";
                        break;

                    // Предварительные договоры
                    case 20066:
                        result = "dkpo_pts_xx.docx";
                        break;

                    case 20067:
                        result = "dkpo_pts_xx2.docx";
                        break;

                    /********************************************************/

                    //=====================>ЗАЛОГ====================
                    // Договор залога
                    case 30000:
                        // The pledge files use base "zalog" with the same step letters as "dkpo",
                        // so 30011 gives "zalog_o1.docx" and 30003 gives "zalog_c.docx".
                        result = "zalog.docx";
                        break;
                    // Документы при открытии
                    case 30001:
                        result = "zalog_o.docx";
                        break;
                    case 30011:
                        result = "zalog_o1.docx";
                        break;
                    case 30012:
                        result = "zalog_o2.docx";
                        break;
                    case 30013:
                        result = "zalog_o3.docx";
                        break;
                    case 30014:
                        result = "zalog_o4.docx";
                        break;
                    case 30015:
                        result = "zalog_o5.docx";
                        break;
                    case 30016:
                        result = "zalog_o6.docx";
                        break;
                    case 30017:
                        result = "zalog_o7.docx";
                        break;
                    case 30018:
                        result = "zalog_o8.docx";
                        break;

                    // Документы для продолжения
                    case 30002:
                        result = "zalog_p.docx";
                        break;

                    // Документы при закрытии
                    case 30003:
                        result = "zalog_c.docx";
                        break;
                    case 30021:
                        result = "zalog_c1.docx";
                        break;
                    case 30022:
                        result = "zalog_c2.docx";
                        break;
                    case 30023:
                        result = "zalog_c3.docx";
                        break;
                    case 30024:
                        result = "zalog_c4.docx";
                        break;
                    case 30025:
                        result = "zalog_c5.docx";
                        break;
                    case 30026:
                        result = "zalog_c6.docx";
                        break;
                    case 30027:
                        result = "zalog_c7.docx";
                        break;
                    case 30028:
                        result = "zalog_c8.docx";
                        break;

                    // Документы микрозайма
                    case 30006:
                        // "_m" marks the microloan type; 30006 is listed in the "zalog" pack, so
                        // with collateral value 2 it becomes "2_zalog_m.docx".
                        result = "zalog_m.docx";
                        break;

                    // Реструктуризация
                    case 30007:
                        result = "zalog_rr.docx";
                        break;

                    // Предварительные договоры
                    case 30066:
                        result = "zalog_xx.docx";
                        break;

                    case 30067:
                        result = "zalog_xx2.docx";
                        break;
                    //=====================<ЗАЛОГ====================

                    //=====================>ПТС====================
                    // Договор займа
                    case 40000:
                        // In the "zalog_pts" series the "_pts" marker sits right after the base,
                        // before the step: 40011 gives "zalog_pts_o1.docx" and 40006 gives
                        // "zalog_pts_m.docx".
                        result = "zalog_pts.docx";
                        break;
                    // Документы при открытии
                    case 40001:
                        result = "zalog_pts_o.docx";
                        break;
                    case 40011:
                        result = "zalog_pts_o1.docx";
                        break;
                    case 40012:
                        result = "zalog_pts_o2.docx";
                        break;
                    case 40013:
                        result = "zalog_pts_o3.docx";
                        break;
                    case 40014:
                        result = "zalog_pts_o4.docx";
                        break;
                    case 40015:
                        result = "zalog_pts_o5.docx";
                        break;
                    case 40016:
                        result = "zalog_pts_o6.docx";
                        break;
                    case 40017:
                        result = "zalog_pts_o7.docx";
                        break;
                    case 40018:
                        result = "zalog_pts_o8.docx";
                        break;

                    // Документы при продлении
                    case 40002:
                        result = "zalog_pts_p.docx";
                        break;

                    // Документы при закрытии
                    case 40003:
                        result = "zalog_pts_c.docx";
                        break;
                    case 40021:
                        result = "zalog_pts_c1.docx";
                        break;
                    case 40022:
                        result = "zalog_pts_c2.docx";
                        break;
                    case 40023:
                        result = "zalog_pts_c3.docx";
                        break;
                    case 40024:
                        result = "zalog_pts_c4.docx";
                        break;
                    case 40025:
                        result = "zalog_pts_c5.docx";
                        break;
                    case 40026:
                        result = "zalog_pts_c6.docx";
                        break;
                    case 40027:
                        result = "zalog_pts_c7.docx";
                        break;
                    case 40028:
                        result = "zalog_pts_c8.docx";
                        break;

                    // Документы микрозайма
                    case 40006:
                        result = "zalog_pts_m.docx";
                        break;

                    // Реструктуризация
                    case 40007:
                        result = "zalog_pts_rr.docx";
                        break;

                    // Предварительные договоры
                    case 40066:
                        result = "zalog_pts_xx.docx";
                        break;

                    case 40067:
                        result = "zalog_pts_xx2.docx";
                        break;
                    //=====================<ПТС====================

                    //=====================>Залоговый билет====================
                    // Залоговый билет
                    case 50000:
                        // The ticket series put the step right after "bilet"; in the "_pts"
                        // variants below, the "_pts" marker goes last, so 50011 gives
                        // "bilet_o1.docx" but 60011 gives "bilet_o1_pts.docx".
                        result = "bilet.docx";
                        break;
                    case 50001:
                        result = "bilet_o.docx";
                        break;
                    case 50011:
                        result = "bilet_o1.docx";
                        break;
                    case 50012:
                        result = "bilet_o2.docx";
                        break;
                    case 50013:
                        result = "bilet_o3.docx";
                        break;
                    case 50014:
                        result = "bilet_o4.docx";
                        break;
                    case 50015:
                        result = "bilet_o5.docx";
                        break;
                    case 50016:
                        result = "bilet_o6.docx";
                        break;
                    case 50017:
                        result = "bilet_o7.docx";
                        break;
                    case 50018:
                        result = "bilet_o8.docx";
                        break;

                    // Документы для продолжения
                    case 50002:
                        result = "bilet_p.docx";
                        break;

                    // Документы при закрытии
                    case 50003:
                        result = "bilet_c.docx";
                        break;
                    case 50004:
                        // "_c_other" is the extra closing document xx004, listed in all four
                        // ticket packs.
                        result = "bilet_c_other.docx";
                        break;
                    case 50021:
                        result = "bilet_c1.docx";
                        break;
                    case 50022:
                        result = "bilet_c2.docx";
                        break;
                    case 50023:
                        result = "bilet_c3.docx";
                        break;
                    case 50024:
                        result = "bilet_c4.docx";
                        break;
                    case 50025:
                        result = "bilet_c5.docx";
                        break;
                    case 50026:
                        result = "bilet_c6.docx";
                        break;
                    case 50027:
                        result = "bilet_c7.docx";
                        break;
                    case 50028:
                        result = "bilet_c8.docx";
                        break;

                    // Документы для продления
                    case 50005:
                        // "_p_other" is the extra prolongation document xx005, so the same "_p"
                        // step holds both 50002 and 50005.
                        result = "bilet_p_other.docx";
                        break;

                    // Реструктуризация
                    case 50007:
                        // Ticket restructuring files sit under the "_p" step, "bilet_p_rr.docx",
                        // whereas the pledge series use "zalog_rr.docx" without it.
                        result = "bilet_p_rr.docx";
                        break;

                    case 50066:
                        result = "bilet_p_xx.docx";
                        break;

                    case 50067:
                        result = "bilet_p_xx2.docx";
                        break;

                    // Залоговый билет 2
                    case 77000:
                        // "bilet2" keeps the same step layout as "bilet", so 77013 gives
                        // "bilet2_o3.docx" and 77004 gives "bilet2_c_other.docx".
                        result = "bilet2.docx";
                        break;
                    case 77001:
                        result = "bilet2_o.docx";
                        break;
                    case 77011:
                        result = "bilet2_o1.docx";
                        break;
                    case 77012:
                        result = "bilet2_o2.docx";
                        break;
                    case 77013:
                        result = "bilet2_o3.docx";
                        break;
                    case 77014:
                        result = "bilet2_o4.docx";
                        break;
                    case 77015:
                        result = "bilet2_o5.docx";
                        break;
                    case 77016:
                        result = "bilet2_o6.docx";
                        break;
                    case 77017:
                        result = "bilet2_o7.docx";
                        break;
                    case 77018:
                        result = "bilet2_o8.docx";
                        break;

                    // Документы для продолжения
                    case 77002:
                        result = "bilet2_p.docx";
                        break;

                    // Документы при закрытии
                    case 77003:
                        result = "bilet2_c.docx";
                        break;
                    case 77004:
                        result = "bilet2_c_other.docx";
                        break;
                    case 77021:
                        result = "bilet2_c1.docx";
                        break;
                    case 77022:
                        result = "bilet2_c2.docx";
                        break;
                    case 77023:
                        result = "bilet2_c3.docx";
                        break;
                    case 77024:
                        result = "bilet2_c4.docx";
                        break;
                    case 77025:
                        result = "bilet2_c5.docx";
                        break;
                    case 77026:
                        result = "bilet2_c6.docx";
                        break;
                    case 77027:
                        result = "bilet2_c7.docx";
                        break;
                    case 77028:
                        result = "bilet2_c8.docx";
                        break;

                    // Документы для продления
                    case 77005:
                        result = "bilet2_p_other.docx";
                        break;

                    // Реструктуризация
                    case 77007:
                        result = "bilet2_p_rr.docx";
                        break;

                    case 77066:
                        result = "bilet2_p_xx.docx";
                        break;

                    case 77067:
                        result = "bilet2_p_xx2.docx";
                        break;


                    // Залоговый билет под ПТС
                    case 60000:
                        // The "bilet_pts" series reuses the "bilet" layout and appends "_pts" at
                        // the end, so 60003 gives "bilet_c_pts.docx".
                        result = "bilet_pts.docx";
                        break;
                    case 60001:
                        result = "bilet_o_pts.docx";
                        break;
                    case 60011:
                        result = "bilet_o1_pts.docx";
                        break;
                    case 60012:
                        result = "bilet_o2_pts.docx";
                        break;
                    case 60013:
                        result = "bilet_o3_pts.docx";
                        break;
                    case 60014:
                        result = "bilet_o4_pts.docx";
                        break;
                    case 60015:
                        result = "bilet_o5_pts.docx";
                        break;
                    case 60016:
                        result = "bilet_o6_pts.docx";
                        break;
                    case 60017:
                        result = "bilet_o7_pts.docx";
                        break;
                    case 60018:
                        result = "bilet_o8_pts.docx";
                        break;

                    // Документы для продолжения
                    case 60002:
                        result = "bilet_p_pts.docx";
                        break;

                    // Документы при закрытии
                    case 60003:
                        result = "bilet_c_pts.docx";
                        break;
                    case 60004:
                        result = "bilet_c_other_pts.docx";
                        break;
                    case 60021:
                        result = "bilet_c1_pts.docx";
                        break;
                    case 60022:
                        result = "bilet_c2_pts.docx";
                        break;
                    case 60023:
                        result = "bilet_c3_pts.docx";
                        break;
                    case 60024:
                        result = "bilet_c4_pts.docx";
                        break;
                    case 60025:
                        result = "bilet_c5_pts.docx";
                        break;
                    case 60026:
                        result = "bilet_c6_pts.docx";
                        break;
                    case 60027:
                        result = "bilet_c7_pts.docx";
                        break;
                    case 60028:
                        result = "bilet_c8_pts.docx";
                        break;

                    // Документы для продления
                    case 60005:
                        result = "bilet_p_other_pts.docx";
                        break;

                    // Реструктуризация
                    case 60007:
                        result = "bilet_p_rr_pts.docx";
                        break;

                    case 60066:
                        result = "bilet_p_xx_pts.docx";
                        break;

                    case 60067:
                        result = "bilet_p_xx2_pts.docx";
                        break;

                    // Залоговый билет 2 под ПТС
                    case 78000:
                        // "bilet2_pts" does the same with base "bilet2", so 78005 gives
                        // "bilet2_p_other_pts.docx".
                        result = "bilet2_pts.docx";
                        break;
                    case 78001:
                        result = "bilet2_o_pts.docx";
                        break;
                    case 78011:
                        result = "bilet2_o1_pts.docx";
                        break;
                    case 78012:
                        result = "bilet2_o2_pts.docx";
                        break;
                    case 78013:
                        result = "bilet2_o3_pts.docx";
                        break;
                    case 78014:
                        result = "bilet2_o4_pts.docx";
                        break;
                    case 78015:
                        result = "bilet2_o5_pts.docx";
                        break;
                    case 78016:
                        result = "bilet2_o6_pts.docx";
                        break;
                    case 78017:
                        result = "bilet2_o7_pts.docx";
                        break;
                    case 78018:
                        result = "bilet2_o8_pts.docx";
                        break;

                    // Документы для продолжения
                    case 78002:
                        result = "bilet2_p_pts.docx";
                        break;

                    // Документы при закрытии
                    case 78003:
                        result = "bilet2_c_pts.docx";
                        break;
                    case 78004:
                        result = "bilet2_c_other_pts.docx";
                        break;
                    case 78021:
                        result = "bilet2_c1_pts.docx";
                        break;
                    case 78022:
                        result = "bilet2_c2_pts.docx";
                        break;
                    case 78023:
                        result = "bilet2_c3_pts.docx";
                        break;
                    case 78024:
                        result = "bilet2_c4_pts.docx";
                        break;
                    case 78025:
                        result = "bilet2_c5_pts.docx";
                        break;
                    case 78026:
                        result = "bilet2_c6_pts.docx";
                        break;
                    case 78027:
                        result = "bilet2_c7_pts.docx";
                        break;
                    case 78028:
                        result = "bilet2_c8_pts.docx";
                        break;

                    // Документы для продления
                    case 78005:
                        result = "bilet2_p_other_pts.docx";
                        break;

                    // Реструктуризация
                    case 78007:
                        result = "bilet2_p_rr_pts.docx";
                        break;

                    case 78066:
                        result = "bilet2_p_xx_pts.docx";
                        break;

                    case 78067:
                        result = "bilet2_p_xx2_pts.docx";
                        break;
                    //=====================<Залоговый билет====================

                    /********************** РФМ *****************************/

                    // Сообщения о обязательном контроле
                    case 9201:
                        result = "rfm_operationType1.docx";
                        break;

                    // Сообщения о необычных сделках
                    case 9202:
                        result = "rfm_operationType2.docx";
                        break;

                    // Анкета
                    case 9191:
                        // 9191, 9190 and 9189 give "clientanketa_rfm.docx",
                        // "clientanketa_2_rfm.docx" and "clientanketa_3_rfm.docx"; the variant
                        // number sits before "_rfm".
                        result = "clientanketa_rfm.docx";
                        break;

                    case 9190:
                        result = "clientanketa_2_rfm.docx";
                        break;

                    case 9189:
                        result = "clientanketa_3_rfm.docx";
                        break;
                    // Акт
                    case 9192:
                        result = "act_rfm.docx";
                        break;

                    case 9198:
                        result = "act_rfm-weapon.docx";
                        break;

                    case 9199:
                        result = "act_rfm-block.docx";
                        break;

                    /********************** РФМ *****************************/

                    //Согласие ППД
                    case 9193:
                        result = "ppd.docx";
                        break;

                    // Заявки
                    case 9400:
                        // Letters a, b and c follow the last digit of 9400, 9401 and 9402.
                        result = "request_a.docx";
                        break;

                    case 9401:
                        result = "request_b.docx";
                        break;

                    case 9402:
                        result = "request_c.docx";
                        break;

                    // Документы для периода в 6 месяцев
                    case 9506:
                        // The "_pN" part repeats the month count from the type code, so 9536 gives
                        // "periodDoc_p36.docx".
                        result = "periodDoc_p6.docx";
                        break;

                    // Документы для периода в 12 месяцев
                    case 9512:
                        result = "periodDoc_p12.docx";
                        break;

                    // Документы для периода в 18 месяцев
                    case 9518:
                        result = "periodDoc_p18.docx";
                        break;

                    // Документы для периода в 24 месяца
                    case 9524:
                        result = "periodDoc_p24.docx";
                        break;

                    // Документы для периода в 36 месяцев
                    case 9536:
                        result = "periodDoc_p36.docx";
                        break;

                    // Документы для периода в 48 месяцев
                    case 9548:
                        result = "periodDoc_p48.docx";
                        break;
                    // Документы для периода в 60 месяцев
                    case 9560:
                        result = "periodDoc_p60.docx";
                        break;

                    // отчет по сверкам пени
                    case 100001:
                        result = "peny_report.docx";
                        break;

                    // Кассовая книга
                    case 100002:
                        result = "kassa_book_a.docx";
                        break;

                    // Графики платежей
                    case 1818:
                        result = "payment_graph.docx";
                        break;
                    case 1819:
                        result = "payment_graph_a.docx";
                        break;
                    case 1820:
                        result = "payment_graph_b.docx";
                        break;



                    case 70000:
                        // Each rental file base equals its pack alias, with "_p" for base + 2 and
                        // "_c" for base + 3, so 71002 gives "prokatX_p.docx".
                        result = "prokat.docx";
                        break;
                    case 70002:
                        result = "prokat_p.docx";
                        break;
                    case 70003:
                        result = "prokat_c.docx";
                        break;
                    case 71000:
                        result = "prokatX.docx";
                        break;
                    case 71002:
                        result = "prokatX_p.docx";
                        break;
                    case 71003:
                        result = "prokatX_c.docx";
                        break;
                    case 72000:
                        result = "prokatY.docx";
                        break;
                    case 72002:
                        result = "prokatY_p.docx";
                        break;
                    case 72003:
                        result = "prokatY_c.docx";
                        break;
                    case 73000:
                        result = "prokatZ.docx";
                        break;
                    case 73002:
                        result = "prokatZ_p.docx";
                        break;
                    case 73003:
                        result = "prokatZ_c.docx";
                        break;
                    case 74000:
                        result = "prokatD.docx";
                        break;
                    case 74002:
                        result = "prokatD_p.docx";
                        break;
                    case 74003:
                        result = "prokatD_c.docx";
                        break;
                    case 75000:
                        result = "prokatS.docx";
                        break;
                    case 75002:
                        result = "prokatS_p.docx";
                        break;
                    case 75003:
                        result = "prokatS_c.docx";
                        break;
                    case 75100:
                        // The 75x00 packs keep the same rule: 75100 belongs to "prokatT" and gives
                        // "prokatT.docx".
                        result = "prokatT.docx";
                        break;
                    case 75102:
                        result = "prokatT_p.docx";
                        break;
                    case 75103:
                        result = "prokatT_c.docx";
                        break;
                    case 75200:
                        result = "prokatU.docx";
                        break;
                    case 75202:
                        result = "prokatU_p.docx";
                        break;
                    case 75203:
                        result = "prokatU_c.docx";
                        break;
                    case 75300:
                        result = "prokatV.docx";
                        break;
                    case 75302:
                        result = "prokatV_p.docx";
                        break;
                    case 75303:
                        result = "prokatV_c.docx";
                        break;
                    case 75400:
                        result = "prokatW.docx";
                        break;
                    case 75402:
                        result = "prokatW_p.docx";
                        break;
                    case 75403:
                        result = "prokatW_c.docx";
                        break;
                    case 75500:
                        // Aliases with a digit keep it in the file base, so 75503 gives
                        // "prokatW1_c.docx".
                        result = "prokatW1.docx";
                        break;
                    case 75502:
                        result = "prokatW1_p.docx";
                        break;
                    case 75503:
                        result = "prokatW1_c.docx";
                        break;
                    case 75600:
                        result = "prokatW2.docx";
                        break;
                    case 75602:
                        result = "prokatW2_p.docx";
                        break;
                    case 75603:
                        result = "prokatW2_c.docx";
                        break;
                    case 75700:
                        result = "prokatW3.docx";
                        break;
                    case 75702:
                        result = "prokatW3_p.docx";
                        break;
                    case 75703:
                        result = "prokatW3_c.docx";
                        break;
                    case 75800:
                        result = "prokatW4.docx";
                        break;
                    case 75802:
                        result = "prokatW4_p.docx";
                        break;
                    case 75803:
                        result = "prokatW4_c.docx";
                        break;
                    case 75900:
                        result = "prokatW5.docx";
                        break;
                    case 75902:
                        result = "prokatW5_p.docx";
                        break;
                    case 75903:
                        result = "prokatW5_c.docx";
                        break;
                }

                // Прочие
                if (docType >= 90000 && docType < 90200)
                {
                    // Additional document types take their file name from the offset within the
                    // 90000 range. For example, 90007 gives "d7d.docx".
                    result = "d" + (docType - 90000) + "d.docx";
                }
                else if (result == "")
                {
                    // A valid type that has no case above falls back to "template.docx".
                    result = "template.docx";
                }
            }

            // The collateral kind goes in front of the name as its numeric value. For example,
            // collateral value 2 with "zalog.docx" gives "2_zalog.docx".
            if (collateralType != Collaterals.CollateralTypes.None && result != "")
            {
                // Both this step and the legal-form step skip an empty name, so an invalid type
                // does not turn into a name such as "2_" or "_legal".
                result = ((int)collateralType).ToString() + "_" + result;
            }

            // This runs after the collateral prefix and before the extension swap, because it
            // finds the insertion point by matching ".docx". For a legal entity, "2_zalog.docx"
            // becomes "2_zalog_legal.docx".
            if (legalType != ClientLegalStatusTypes.Person && result != "")
            {
                switch (legalType)
                {
                    case ClientLegalStatusTypes.Legal:
                        // Replace changes every ".docx" in the name; every name above holds it
                        // once, at the end, so "_legal" lands just before the extension. Example:
                        // type 9 for a legal entity gives "dog_kupli_legal.docx".
                        result = result.Replace(".docx", "_legal.docx");
                        break;
                    case ClientLegalStatusTypes.Individual:
                        // "_ip" is inserted the same way, so type 88 with collateral value 1
                        // becomes "1_dog_komissia_ip.docx".
                        result = result.Replace(".docx", "_ip.docx");
                        break;
                    default:
                        // Any other non-Person value leaves the name as for Person.
                        break;
                }
            }

            // Расширение заменяется на соответствующее запрашиваемому формату
            result = result.Replace(".docx", "");
            string ext = "";
            // The formats accepted here are the same three that GetDocumentCurrentVersion and
            // GetVersionDocumentFileName accept.
            switch (documentFormat)
            {
                case DocumentFormats.DOCX:
                    ext = ".docx";
                    break;
                case DocumentFormats.HTML:
                    ext = ".html";
                    break;
                case DocumentFormats.XLS:
                    ext = ".xls";
                    break;
                default:
                    // An unlisted format throws even if the document type is valid. When the type
                    // is not valid, result is still "" at this point, so the method returns only
                    // the extension, for example ".docx".
                    throw new Exception("GetDefaultDocumentFileName: неизвестный формат файла");
            }

            // Example: 60011, no collateral, Individual and XLS end as "bilet_o1_pts_ip.xls".
            result += ext;

            return result;
        }

        /// <summary>
        /// Устанавливает текущую версию формируемого шаблона
        /// </summary>
        /// <param name="docType">Тип шаблона, для которого устанавливается текущая версия формата файла</param>
        /// <param name="documentFormat">Формат файла, для которого устанавливается текущая версия</param>
        /// <param name="version">Устанавливаемая версия файла</param>
        /// <param name="collateralType">Тип залогового имущества</param>
        /// <returns>Успешно ли завершилась операция</returns>
        public static bool SetDocumentCurrentVersion(int docType, DocumentFormats documentFormat, int version,
            Collaterals.CollateralTypes collateralType, ClientLegalStatusTypes legalType, IDbTransaction transaction)
        {
            // result turns true only after SetValue returns, so any exception from DbInfo leaves
            // false for the caller.
            bool result = false;
            try
            {
                // This key must be built exactly like the one read in GetDocumentCurrentVersion,
                // or a stored version will never be found. For a legal entity, type 30000,
                // collateral 2 and HTML, the key is "docTypeCurrentVersion_legal_30000_2_html".
                string postfix = "docTypeCurrentVersion_";
                // Person and any other legal form add nothing, so their keys carry no legal-form
                // part.
                switch (legalType)
                {
                    case ClientLegalStatusTypes.Legal:
                        postfix += "legal_";
                        break;
                    case ClientLegalStatusTypes.Individual:
                        postfix += "ip_";
                        break;
                }

                string prefix = "";
                // With Unknown collateral the key has no collateral part, for example
                // "docTypeCurrentVersion_30000".
                if (collateralType != Collaterals.CollateralTypes.None)
                {
                    // Example: Individual, type 50000 and collateral value 1 give
                    // "docTypeCurrentVersion_ip_50000_1" before any format suffix.
                    prefix = postfix + docType + "_" + (int)collateralType + "";
                }
                else
                {
                    prefix = postfix + docType;
                }

                // DOCX adds no suffix, so the DOCX key is the base key itself.
                switch (documentFormat)
                {
                    // Each format of a template has its own key, so the HTML and XLS versions of a
                    // type are set separately from its DOCX version.
                    case DocumentFormats.HTML:
                        prefix = prefix + "_html";
                        break;
                    case DocumentFormats.XLS:
                        prefix = prefix + "_xls";
                        break;
                    case DocumentFormats.DOCX:
                        break;
                }

                // Если ключ еще не установлен, то установим его
                if (string.IsNullOrEmpty(DbInfo.GetValue("AZ", prefix, transaction)))
                {
                    // The placeholder "0" is overwritten by SetValue on the next line within the
                    // same transaction, so after a successful call the row holds the requested
                    // version.
                    DbInfo.AddValue("AZ", prefix, "0", transaction);
                }

                // The version is stored as decimal text, which GetDocumentCurrentVersion parses
                // back with int.TryParse. Nothing here rejects 0 or negative numbers, and
                // GetVersionDocumentFileName treats both as the default file.
                DbInfo.SetValue("AZ", prefix, version.ToString(), transaction);
                result = true;
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so a failure shows up only as a false return
                // value.
                ex.ToString();
                result = false;
            }
            return result;
        }


        /// <summary>
        /// Возвращает версию формируемого шаблона
        /// </summary>
        /// <param name="docType">Тип шаблона, для которого возвращается версия формата</param>
        /// <param name="documentFormat">Формат файла, для которого возвращается версия</param>
        /// <param name="collateralType">Тип залогового имущества</param>
        /// <param name="transaction">Транзакция, в которой проходит операция</param>
        /// <returns>Версия документа или 0 в случае неудачи</returns>
        public static int GetDocumentCurrentVersion(long docType, DocumentFormats documentFormat,
            Collaterals.CollateralTypes collateralType, ClientLegalStatusTypes legalType, IDbTransaction transaction)
        {
            int result = 0;
            // The key layout here mirrors SetDocumentCurrentVersion: the legal-form part, then the
            // type, then the optional collateral, then the format suffix.
            string prefix = "docTypeCurrentVersion_";
            switch (legalType)
            {
                case ClientLegalStatusTypes.Legal:
                    prefix += "legal_";
                    break;
                case ClientLegalStatusTypes.Individual:
                    prefix += "ip_";
                    break;
            }

            string postfix = "";
            switch (documentFormat)
            {
                case DocumentFormats.HTML:
                    postfix = "_html";
                    break;
                case DocumentFormats.XLS:
                    postfix = "_xls";
                    break;
                case DocumentFormats.DOCX:
                    break;
                // An unlisted format throws before the database is read.
                default:
                    throw new Exception("GetDocumentCurrentVersion: неизвестный формат документа");
            }

            string versionStr = "";
            // Only collateral values above Unknown get a collateral part in the key.
            if (collateralType > Collaterals.CollateralTypes.None)
            {
                // Example: Individual, type 50000, collateral value 1 and XLS read
                // "docTypeCurrentVersion_ip_50000_1_xls", the key SetDocumentCurrentVersion writes
                // for the same arguments.
                versionStr = DbInfo.GetValue("AZ",
                    prefix + docType + "_" + (int)collateralType + postfix, transaction);
            }
            else
            {
                // With no collateral the key has no collateral part, so Person, 10002 and DOCX
                // read "docTypeCurrentVersion_10002".
                versionStr = DbInfo.GetValue("AZ", prefix + docType + postfix, transaction);
            }

            // A missing, empty or non-numeric value reads as version 0, and version 0 means the
            // default file name.
            if (!int.TryParse(versionStr, out result))
            {
                result = 0;
            }

            // Passing this result to GetVersionDocumentFileName yields the file of the stored
            // version, or the default name when 0 comes back.
            return result;
        }

        /// <summary>
        /// Возвращает имя, под которым нужно искать файл указанной версии
        /// </summary>
        /// <param name="docType">Тип интересующего документа</param>
        /// <param name="documentFormat">Тип формата</param>
        /// <param name="version">Версия документа</param>
        /// <param name="collateralType">Запрашиваемый тип залогового имущества</param>
        /// <returns>Имя файла дефолтной версии</returns>
        public static string GetVersionDocumentFileName(long docType, DocumentFormats documentFormat,
            int version, ClientLegalStatusTypes legalType, Collaterals.CollateralTypes collateralType)
        {
            // The legal form and the collateral prefix are already applied here, so the version
            // suffix lands after "_legal" or "_ip". An example is "2_zalog_legal_v3.docx".
            string result = GetDefaultDocumentFileName(docType, documentFormat, legalType, collateralType);
            // A version of 0 or below means the default file name is used unchanged.
            if (version > 0)
            {
                string _ext = "";
                // GetDefaultDocumentFileName has already thrown for formats other than DOCX, HTML
                // and XLS, so for a positive version this switch only sees those three.
                switch (documentFormat)
                {
                    case DocumentFormats.DOCX:
                        _ext = ".docx";
                        break;
                    case DocumentFormats.HTML:
                        _ext = ".html";
                        break;
                    case DocumentFormats.XLS:
                        _ext = ".xls";
                        break;
                    default:
                        throw new Exception("неизвестный формат формируемого документа: " + documentFormat);
                }

                // The version goes in front of the extension. For example, "zalog.docx" with
                // version 3 gives "zalog_v3.docx".
                result = result.Replace(_ext, "") + "_v" + version + _ext;
            }
            // Example: 9191, HTML, version 2, Person and no collateral give
            // "clientanketa_rfm.html" and then "clientanketa_rfm_v2.html"; with version 0 the
            // first name is returned unchanged.
            return result;
        }


    }
}
