/*
 * Prepares the cache of payment sources and makes sure the required ones exist before other code
 * uses them. Init finds the root group by its alias, or creates it. It loads the existing sources
 * into SourcesManager.SourcesBuffer, keyed by code. It then creates any of the five required
 * sources that are missing, in a fixed order, and stops creating once one step fails. Finally it
 * points the five SourcesManager source references at the cached objects and reports success only
 * if all five are present.
 */
namespace DRADELIN.Base.Sources
{
    using System.Collections.Generic;
    using System.Linq;
    using Tortalor.Aquilon2.Core;
    using static Tortalor.Aquilon2.Core.BaseInfo;
    using DRADELIN.Base.Common.CoreLink;

    public class Config
    {
        /// <summary>
        /// Alias used both to look up the root group and to tag it when Init has to create it.
        /// </summary>
        protected static string _sourcesBaseGroupAlias = "config_pays_sources";

        /// <summary>
        /// Shared root group that new sources are attached to through GroupId; it stays null when
        /// Init can neither find nor insert it.
        /// </summary>
        public static Group SourcesBaseGroup = null;

        public static bool Init()
        {
            var result = false;

            // The cache is replaced on every Init call, so a repeated call starts empty and
            // rebuilds from storage instead of merging with the previous contents.
            SourcesManager.SourcesBuffer = new Dictionary<long, SourceObject>();

            SourcesBaseGroup =
                new Query(ConfigSettings.DefaultLanguage, 17L)
                    .Condition(DbItemField.Alias, _sourcesBaseGroupAlias)
                    .QueryGroup();

            // No group carries the alias yet, so one is created at the top level (ParentId 0) with
            // the fixed title.
            if (SourcesBaseGroup == null)
            {
                SourcesBaseGroup = new Group(ConfigSettings.DefaultLanguage, 17L);

                SourcesBaseGroup.Alias = _sourcesBaseGroupAlias;
                SourcesBaseGroup.ParentId = 0;
                SourcesBaseGroup.Title = "Источники оплаты";

                // A null identity from InsertIdentity counts as failure: the group is cleared, the
                // source block below is skipped, and Init returns false with an empty cache.
                if (SourcesBaseGroup.InsertIdentity() == null)
                {
                    SourcesBaseGroup = null;
                }
                else
                {
                    SourcesBaseGroup.Select();
                }
            }

            // источники должны создаться/заполнится только в случае инициализации группы
            if (SourcesBaseGroup != null)
            {
                // заполняем кеш существующими источниками (оставляем старую логику, чтобы при внесении изменений мигрировальник не падал)
                foreach (var source in SourcesManager.GetSources(null))
                {
                    // Existing rows that share a code are tolerated: the first one loaded is kept
                    // and later ones are skipped, so Dictionary.Add cannot throw on a duplicate
                    // key.
                    if (!SourcesManager.SourcesBuffer.ContainsKey(source.Code))
                    {
                        SourcesManager.SourcesBuffer.Add(source.Code, source);
                    }
                }

                // проверяем наличие необходимых источников, если их нет, то создаём
                result = true;
                // The cash source is created through the raw Item, and its code is written into
                // the "intValue0" alias property after the item has been inserted and selected
                // back.
                if (!SourcesManager.SourcesBuffer.ContainsKey(SourcesManager.KassaSourceCode))
                {
                    var source = new Item(ConfigSettings.DefaultLanguage, 17L);
                    source.GroupId = SourcesBaseGroup.ID;
                    source.Title = "Наличные";
                    if (source.InsertIdentity() != null)
                    {
                        source.Select();
                        source.AliasProperties["intValue0"].ObjectValue = SourcesManager.KassaSourceCode;

                        if (CoreValues.UpdateCoreItem(source, null))
                        {
                            SourcesManager.SourcesBuffer.Add(SourcesManager.KassaSourceCode, new SourceObject(source));
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }

                // Every later creation block is guarded by result, so a single failure stops all
                // remaining creations; for example, if the bank source cannot be saved, the card
                // and terminal sources are not created either.
                if (result)
                {
                    // выводим в отдельное условие, чтобы не создавалась никакая лабудень и выходила ошибка со стороны приложествия
                    if (!SourcesManager.SourcesBuffer.ContainsKey(SourcesManager.BankSourceCode))
                    {
                        var source = new Item(ConfigSettings.DefaultLanguage, 17L);
                        source.GroupId = SourcesBaseGroup.ID;
                        source.Title = "Банковский счет";
                        if (source.InsertIdentity() != null)
                        {
                            source.Select();
                            source.AliasProperties["intValue0"].ObjectValue = SourcesManager.BankSourceCode;

                            if (CoreValues.UpdateCoreItem(source, null))
                            {
                                SourcesManager.SourcesBuffer.Add(SourcesManager.BankSourceCode, new SourceObject(source));
                            }
                            else
                            {
                                result = false;
                            }
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }

                if (result)
                {
                    // выводим в отдельное условие, чтобы не создавалась никакая лабудень и выходила ошибка со стороны приложествия
                    if (!SourcesManager.SourcesBuffer.ContainsKey(SourcesManager.ClientBankCardCode))
                    {
                        var source = new Item(ConfigSettings.DefaultLanguage, 17L);
                        source.GroupId = SourcesBaseGroup.ID;
                        source.Title = "Банковская карта клиента";
                        if (source.InsertIdentity() != null)
                        {
                            source.Select();
                            // From this source onward, settings go through SourceObject setters
                            // and the wrapped DBItem is saved, so more flags than the code can be
                            // set in one update.
                            var src = new SourceObject(source);
                            src.Code = SourcesManager.ClientBankCardCode;
                            src.UseInClientOperations = true;
                            src.UseInKassaOperations = true;
                            src.HideInFilters = true;
                            src.Direction = SourceDirection.In;
                            src.IsBlocked = true;
                            // LinkedSourceId receives the bank source's code value; the bank block
                            // runs earlier in the same Init, so that code is already cached at
                            // this point.
                            src.LinkedSourceId = SourcesManager.BankSourceCode;

                            if (CoreValues.UpdateCoreItem(src.DBItem, null))
                            {
                                SourcesManager.SourcesBuffer.Add(SourcesManager.ClientBankCardCode, src);
                            }
                            else
                            {
                                result = false;
                            }
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }

                if (result)
                {
                    // выводим в отдельное условие, чтобы не создавалась никакая лабудень и выходила ошибка со стороны приложествия
                    if (!SourcesManager.SourcesBuffer.ContainsKey(SourcesManager.TerminalSoureCode))
                    {
                        var source = new Item(ConfigSettings.DefaultLanguage, 17L);
                        source.GroupId = SourcesBaseGroup.ID;
                        source.Title = "Терминалы оплаты";
                        if (source.InsertIdentity() != null)
                        {
                            source.Select();
                            var src = new SourceObject(source);
                            src.Code = SourcesManager.TerminalSoureCode;
                            src.UseInClientOperations = false;
                            src.UseInKassaOperations = false;
                            src.HideInFilters = false;
                            src.Direction = SourceDirection.All;
                            // The terminal source accepts both directions, is not offered for
                            // client or cash operations, and stays visible in filters.
                            src.IsBlocked = true;

                            if (CoreValues.UpdateCoreItem(src.DBItem, null))
                            {
                                SourcesManager.SourcesBuffer.Add(SourcesManager.TerminalSoureCode, src);
                            }
                            else
                            {
                                result = false;
                            }
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }

                // это костылик в расчёте баланса (BG-2841)
                if (result && !SourcesManager.SourcesBuffer.ContainsKey(SourcesManager.InnerSourceCode))
                {
                    // A missing inner-movement source is created with both CalcBalanceByCompany
                    // and CalcBalanceByFilial switched on.
                    var source = new Item(ConfigSettings.DefaultLanguage, 17L);
                    source.GroupId = SourcesBaseGroup.ID;
                    source.Title = "Внутреннее перемещение";
                    if (source.InsertIdentity() != null)
                    {
                        source.Select();
                        var src = new SourceObject(source);
                        src.Code = SourcesManager.InnerSourceCode;
                        src.CalcBalanceByCompany = true;
                        src.CalcBalanceByFilial = true;
                        src.UseInClientOperations = false;
                        src.UseInKassaOperations = false;
                        src.HideInFilters = false;
                        src.Direction = SourceDirection.All;
                        src.IsBlocked = true;

                        if (CoreValues.UpdateCoreItem(src.DBItem, null))
                        {
                            SourcesManager.SourcesBuffer.Add(SourcesManager.InnerSourceCode, src);
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                else if (SourcesManager.SourcesBuffer.ContainsKey(SourcesManager.InnerSourceCode) && (!SourcesManager.SourcesBuffer[SourcesManager.InnerSourceCode].CalcBalanceByFilial || !SourcesManager.SourcesBuffer[SourcesManager.InnerSourceCode].CalcBalanceByCompany))
                {
                    // An existing inner-movement source that lacks either balance flag gets both
                    // set and is saved; this branch is reached even when result is already false.
                    SourcesManager.SourcesBuffer[SourcesManager.InnerSourceCode].CalcBalanceByFilial = true;
                    SourcesManager.SourcesBuffer[SourcesManager.InnerSourceCode].CalcBalanceByCompany = true;

                    SourcesManager.SourcesBuffer[SourcesManager.InnerSourceCode].Update();
                }

                // The references are resolved by scanning the cached values for a matching Code,
                // so any source that failed to save resolves to null here.
                SourcesManager.KassaSource = SourcesManager.SourcesBuffer.Values.Where(x => x.Code == SourcesManager.KassaSourceCode).FirstOrDefault();
                SourcesManager.BankSource = SourcesManager.SourcesBuffer.Values.Where(x => x.Code == SourcesManager.BankSourceCode).FirstOrDefault();
                SourcesManager.ClientBankCard = SourcesManager.SourcesBuffer.Values.Where(x => x.Code == SourcesManager.ClientBankCardCode).FirstOrDefault();
                SourcesManager.TerminalSource = SourcesManager.SourcesBuffer.Values.Where(x => x.Code == SourcesManager.TerminalSoureCode).FirstOrDefault();
                SourcesManager.InnerSource = SourcesManager.SourcesBuffer.Values.Where(x => x.Code == SourcesManager.InnerSourceCode).FirstOrDefault();

                // Success is decided again here from presence alone: true only when all five
                // references are non-null, whatever happened in the steps above.
                if (SourcesManager.KassaSource != null &&
                    SourcesManager.BankSource != null &&
                    SourcesManager.ClientBankCard != null &&
                    SourcesManager.TerminalSource != null &&
                    SourcesManager.InnerSource != null)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }

                if (result)
                {
                    // если вначале исправили на не создание, то теперь понадобилось, чтобы во вновь созданных ККМ источниках это возобновили.
                    if (!SourcesManager.KassaSource.CreateCashPointDoucments)
                    {
                        // The cash source must always create cash point documents; the flag is
                        // saved only when it was off, so an unchanged source causes no extra
                        // update.
                        SourcesManager.KassaSource.CreateCashPointDoucments = true;
                        SourcesManager.KassaSource.Update();
                    }
                }
            }

            // False when the root group could not be obtained, or when any of the five required
            // sources is absent after the creation steps.
            return result;
        }
    }
}
