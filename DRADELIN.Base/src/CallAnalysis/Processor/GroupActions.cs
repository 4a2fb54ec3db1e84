/*
 * Runs a group action over selected call analyses and reports the outcome as a three-column table
 * of date, analysis id and status. Both public methods share one shape: build the empty table,
 * create the factory and the processor service once, then for each id load the analysis, act on it
 * through the service and append one row. UpdateStatus asks the service to process each analysis,
 * while ReAnalyze resends it. Otherwise the two bodies match, so a change to the columns or the
 * row layout has to be made in both.
 */
using DRADELIN.Base.Modules;
using DRADELIN.Base.Modules.GroupAction;
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.CallAnalysis.Processor
{
    /// <summary>
    /// Групповые действия
    /// </summary>
    public class GroupActions
    {
        /// <summary>
        /// Обновляет статусы анализов звонков
        /// </summary>
        public static GroupActionResult UpdateStatus(User currentUser, ModuleManager userModuleManager, List<long> caIds)
        {
            // A null list is rejected; an empty list gives an empty table.
            if (caIds == null) throw new Exception("Необходимо передать значение не как null");

            // The column ids and titles here must line up, in order, with the three cells built
            // for each row below.
            var result = new GroupActionResult
            {
                TableValue = new ModuleTableDto
                {
                    CurrentColumns = new List<ColumnDto>
                    {
                        new ColumnDto("colDate", "Дата", 0, 80, false),
                        new ColumnDto("colId", "Код анализа", 0, 80, false),
                        new ColumnDto("colStatus", "Статус", 0, 180, false),
                    },
                    CurrentRows = new List<TableRowDto>(),
                }
            };

            // The factory and the service are created once and reused for every id in the list.
            var callAnalysisFactory = new CallAnalysisFactory();
            var service = CallAnalysisProcessor.GetService();
            // Rows follow the input order. A repeated id is loaded, processed and listed again,
            // giving one row for each time it appears.
            foreach (long caId in caIds)
            {
                var callAnalysis = callAnalysisFactory.GetById(caId);

                var rowDto = new TableRowDto();
                var status = "";
                // For a missing analysis the service is not called. The row is colored dark red
                // and carries only the not-found text.
                if (callAnalysis is null)
                {
                    status = "анализ звонка не найден";
                    rowDto.Color = ColorUtils.ConvertColorToHex(Color.DarkRed);
                }
                else
                {
                    // Asks the provider for the current state of the analysis; an exception here
                    // aborts the whole group action, and no rows are returned.
                    service.ProcessTask(callAnalysis);
                    // Status is read after processing so the row shows the refreshed state.
                    status = callAnalysis.GetStringStatus();
                }

                // The ?. and ?? pair leaves the date and id cells empty for a missing analysis.
                // For ids [5, 9] where 9 is missing, the second row reads "", "" and the not-found
                // status.
                rowDto.Cells = new List<TableCellDto>
                {
                    new TableCellDto{Value = callAnalysis?.BaseObjectDate.ToString(DRADELIN.Base.Config.DefaultDateFormat)??"", CellType = TableCellTypes.Text},
                    new TableCellDto{Value = callAnalysis?.Id.ToString()??"", CellType = TableCellTypes.Text},
                    new TableCellDto { Value = status, CellType = TableCellTypes.Text }
                };
                result.TableValue.CurrentRows.Add(rowDto);
            }

            return result;
        }

        /// <summary>
        /// Отправка анализа на повторную обработку
        /// </summary>
        public static GroupActionResult ReAnalyze(User currentUser, ModuleManager userModuleManager, List<long> caIds)
        {
            // This uses the same null rule as UpdateStatus, so an empty list returns a table with
            // its columns and no rows.
            if (caIds == null) throw new Exception("Необходимо передать значение не как null");

            var result = new GroupActionResult
            {
                TableValue = new ModuleTableDto
                {
                    CurrentColumns = new List<ColumnDto>
                    {
                        new ColumnDto("colDate", "Дата", 0, 80, false),
                        new ColumnDto("colId", "Код анализа", 0, 80, false),
                        new ColumnDto("colStatus", "Статус", 0, 180, false),
                    },
                    CurrentRows = new List<TableRowDto>(),
                }
            };
            var callAnalysisFactory = new CallAnalysisFactory();
            var service = CallAnalysisProcessor.GetService();
            foreach (long caId in caIds)
            {
                var callAnalysis = callAnalysisFactory.GetById(caId);

                var rowDto = new TableRowDto();
                var status = "";
                if (callAnalysis is null)
                {
                    status = "анализ звонка не найден";
                    rowDto.Color = ColorUtils.ConvertColorToHex(Color.DarkRed);
                }
                else
                {

                    // An exception here stops the loop; analyses already resent stay resent.
                    service.ReSendCall(callAnalysis);
                    // Status is read after ReSendCall, so the row shows the state the resend left
                    // behind.
                    status = callAnalysis.GetStringStatus();
                }

                rowDto.Cells = new List<TableCellDto>
                {
                    new TableCellDto{Value = callAnalysis?.BaseObjectDate.ToString(DRADELIN.Base.Config.DefaultDateFormat)??"", CellType = TableCellTypes.Text},
                    new TableCellDto{Value = callAnalysis?.Id.ToString()??"", CellType = TableCellTypes.Text},
                    new TableCellDto { Value = status, CellType = TableCellTypes.Text }
                };
                // The result is returned only after the loop ends, so an exception on a later id
                // leaves the caller with no table at all.
                result.TableValue.CurrentRows.Add(rowDto);
            }

            return result;
        }
    }
}
