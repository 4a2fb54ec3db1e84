/*
 * Sends each listed phone call to call analysis and reports the outcome as a table. For every id
 * it loads the call, then either submits it for processing when no analysis record exists yet or
 * passes the existing analysis back to the service. Each id gets exactly one row, in input order,
 * with date, call code and status.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DRADELIN.Base.CallAnalysis;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.GroupAction;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Telephony.Processor {
    public class GroupActions {
        public static GroupActionResult SendToAnalysis(Tortalor.Aquilon2.Core.User currentUser, ModuleManager userModuleManager, List<long> phoneCallIds) {

            // A null list is rejected with an exception, while an empty list returns the table
            // with no rows.
            if (phoneCallIds == null) {
                throw new Exception("Необходимо передать значение не как null");
            }

            var result = new GroupActionResult() {
                TableValue = new ModuleTableDto() {
                    CurrentColumns = new List<ColumnDto>() {
                        new ColumnDto("colDate", "Дата", 0, 0, false),
                        new ColumnDto("colId", "Код звонка", 0, 0, false),
                        new ColumnDto("colStatus", "Статус", 0, 180, false)
                    },
                    CurrentRows = new List<TableRowDto>()
                }
            };

            var factory = new PhoneCallsItemsFactory();
            var service = CallAnalysisProcessor.GetService();
            var callAnalysisFactory = new CallAnalysisFactory();
            foreach (var callId in phoneCallIds) {
                CallAnalysisItem callAnalysis = null;
                var status = "";
                var phoneCall = factory.GetById(callId);
                var row = new TableRowDto();
                // A call that is not found still gets a row, colored dark red, with a blank date
                // because no analysis was loaded.
                if (phoneCall == null) {
                    status = "звонок не найден";
                    row.Color = ColorUtils.ConvertColorToHex(Color.DarkRed);
                }
                else {
                    callAnalysis = callAnalysisFactory.GetById(phoneCall.CallAnalysisId);
                    if (callAnalysis == null) { //не был отправлен на распознавание
                        try {
                            service.ProcessCall(phoneCall);
                            // The lookup is repeated after ProcessCall, reading
                            // phoneCall.CallAnalysisId again; if it still finds nothing, the
                            // status stays empty.
                            callAnalysis = callAnalysisFactory.GetById(phoneCall.CallAnalysisId);
                            status = callAnalysis ?.GetStringStatus() ?? "";
                        }
                        catch (Exception processException) {
                            // The exception message becomes the row's status, so one failing call
                            // does not stop the rest.
                            status = processException.Message;
                        }
                    }
                    else {
                        // This call is outside any try block, so an exception thrown here leaves
                        // the loop and the method.
                        service.ProcessTask(callAnalysis);
                        status = callAnalysis?.GetStringStatus() ?? "";
                    }
                }
                
                // Cells follow the order of the three columns, and the date stays blank whenever
                // no analysis was found.
                row.Cells = new List<TableCellDto>() {
                    new() {Value = callAnalysis?.BaseObjectDate.ToString(Config.DefaultDateFormat)??"", CellType = TableCellTypes.Text},
                    new() {Value = callId.ToString(), CellType = TableCellTypes.Text},
                    new() {Value = status, CellType = TableCellTypes.Text}
                };
                result.TableValue.CurrentRows.Add(row);
            }

            return result;
        }

    }
}
