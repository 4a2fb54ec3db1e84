/*
 * Runs two group operations over a list of vehicle fine ids, each returning a GroupActionResult
 * table with one row per id (date, decree number, status) whose colour marks the outcome.
 * DeleteCalculations opens a separate transaction per fine, checks delete rights through
 * AccessFactory.ReadyToDrop and removes only calculations in the NotPayd or NotNeedPay state.
 * Generate1CPaymentOrder works inside a single transaction: it creates a group operation record,
 * then for each fine adds a PaymentOrderItem, links it back to the fine and appends a document
 * section to a bank-exchange text. It then stores the serialized result in the operation's
 * big-data record and writes the text to the export folder in code page 1251. The file's URL is
 * returned in FileValue, which is set to null on failure.
 */
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Integration.PaymentOrders;
using DRADELIN.Base.Modules.Configs.VehicleFines;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Money;
using DRADELIN.Base.Modules.GroupAction;
using DRADELIN.Base.Operations;
using DRADELIN.Base.PaymentOrders;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.Utils;
using DRADELIN.Services.DaData;

namespace DRADELIN.Base.VehicleFines.Processor
{
    /// <summary>
    /// Класс реализующий групповые операции
    /// </summary>
    public class GroupActions
    {
        /// <summary>
        /// Групповая операция на удаление начислений в штрафах
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="userModuleManager"></param>
        /// <param name="finesIds"></param>
        /// <param name="reCreate"></param>
        /// <returns></returns>
        public static GroupActionResult DeleteCalculations(User currentUser, Modules.ModuleManager userModuleManager, List<long> finesIds, bool reCreate)
        {
            // Only a null list throws. An empty list returns the table with columns and no rows.
            if (finesIds == null)
            {
                throw new Exception("Необходимо передать значение не как null");
            }

            // status is captured by the transaction lambda and reassigned on every path before
            // that fine's row is built, so its value always belongs to the current fine.
            var status = "";

            // The three column definitions line up, in order, with the three cells added to every
            // row below.
            var result = new GroupActionResult
            {
                BaseObjectType = BaseObjectTypes.VehicleFine,
                TableValue = new ModuleTableDto
                {
                    CurrentColumns = new List<ColumnDto>
                    {
                        new ColumnDto("colDate", "Дата", 0, 80, false),
                        new ColumnDto("colNumber", "Постановление", 0, 200, false),
                        new ColumnDto("colStatus", "Статус", 0, 180, false)
                    },
                    CurrentRows = new List<TableRowDto>()
                }
            };

            var factory = new VehicleFineItemsFactory();

            // Each id yields exactly one row, so a duplicate id is processed again and produces a
            // second row.
            foreach (var fineId in finesIds)
            {
                VehicleFine fine = null;

                CalculationInfo calculation = null;

                var curRow = new TableRowDto();

                // Any exception, whether thrown by the lambda or by TransactionHelper, is caught
                // below, so one failing fine does not stop the loop.
                try
                {
                    TransactionHelper.InTransaction((t) =>
                    {
                        fine = factory.GetById(fineId, t);

                        if (fine == null)
                        {
                            status = "штраф не найден";

                            curRow.Color = ColorUtils.ConvertColorToHex(Color.DarkRed);

                            // return leaves only the lambda, not the loop; the row is still added,
                            // with empty date and number cells.
                            return;
                        }

                        // Id is assigned only after the fine is found, so rows for missing fines
                        // keep the TableRowDto default Id.
                        curRow.Id = fine.Id;

                        calculation = fine.GetCalculation(t);

                        if (calculation == null)
                        {
                            status = "начисление отсутствует";

                            curRow.Color = ColorUtils.ConvertColorToHex(Color.Orange);

                            return;
                        }

                        string errMess;

                        // Rights are checked against the calculation's BaseObjectDate. If the
                        // check fails without a message, a generic access-error status is used
                        // instead.
                        if (!AccessFactory.ReadyToDrop(userModuleManager, calculation, currentUser, calculation.BaseObjectDate, out errMess))
                        {
                            if (string.IsNullOrEmpty(errMess))
                            {
                                status = "ошибка прав доступа";
                            }
                            else
                            {
                                status = errMess;
                            }

                            curRow.Color = ColorUtils.ConvertColorToHex(Color.DarkRed);

                            return;
                        }

                        // Only these two payment states allow deletion; any other state falls
                        // through to the "paid" status with a red row.
                        if (calculation.PaymentResultState == PaymentResultStates.NotPayd ||
                            calculation.PaymentResultState == PaymentResultStates.NotNeedPay)
                        {
                            // The third argument is the inverse of reCreate; the other flags are
                            // passed as true.
                            calculation.DeleteCalculation(true, true, !reCreate, t);

                            status = "удалено";

                            curRow.Color = ColorUtils.ConvertColorToHex(Color.LightGreen);

                            return;
                        }

                        status = "начисление оплачено";

                        curRow.Color = ColorUtils.ConvertColorToHex(Color.Red);

                    });
                }
                catch (Exception ex)
                {
                    // The exception message becomes the status. fine may already be loaded, so its
                    // date and number still appear in the row.
                    status = ex.Message;

                    curRow.Color = ColorUtils.ConvertColorToHex(Color.DarkRed);
                }

                // Cells are built outside try/catch so every outcome, including exceptions,
                // produces a full three-cell row. The null-conditional operators cover a fine that
                // was never loaded.
                curRow.Cells = new List<TableCellDto>
                {
                    new TableCellDto
                    {
                        // The date is formatted with Config.DefaultDateFormat and is empty when
                        // the fine or its date is null.
                        Value = fine?.FineAccuringDate?.ToString(Config.DefaultDateFormat) ?? "",
                        CellType = TableCellTypes.Text
                    },
                    new TableCellDto
                    {
                        Value = fine?.UniqueFineIdString ?? "",
                        CellType = TableCellTypes.Text
                    },
                    new TableCellDto
                    {
                        Value = status,
                        CellType = TableCellTypes.Text
                    }
                };

                result.TableValue.CurrentRows.Add(curRow);
            }

            return result;
        }

        /// <summary>
        /// Групповая операция на генерацию платежных поручений 1C
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="filialIdOperation"></param>
        /// <param name="companyIdOperation"></param>
        /// <param name="finesIds"></param>
        /// <returns></returns>
        public static GroupActionResult Generate1CPaymentOrder(User currentUser, long filialIdOperation, long companyIdOperation, List<long> finesIds)
        {
            // A null list throws before any lookup or transaction. An empty list still produces a
            // file with header and footer only.
            if (finesIds == null)
            {
                throw new Exception("Необходимо передать значение не как null");
            }

            // The paying company comes from VehicleFinesConfig; companyIdOperation is used only
            // for the group operation record, not for the orders.
            var companyId = VehicleFinesConfig.Instance.PaymentOrdersCompanyId;

            // The company is found by scanning the buffer values for a matching ItemID. If it is
            // missing, the method throws before any transaction starts, so nothing is written.
            var company = Companies.Config.CompaniesBuffer.Values.Where(c => c.ItemID == companyId).FirstOrDefault();

            if (company == null)
            {
                throw new Exception("Платежная компания не найдена");
            }

            var sb = new StringBuilder();

            var status = "";

            // The file header uses the current moment for creation, start and end date, and the
            // paying company's Raccount as the account. DateTime.Now is read separately for each
            // field.
            var msg = string.Concat("1CClientBankExchange\n",
                    "ВерсияФормата=1.02\n",
                    "Кодировка=Windows\n",
                    "Отправитель=XProkat\n",
                    "Получатель=\n",
                    "ДатаСоздания=", DateTime.Now.ToString(Config.DefaultDateFormat), "\n",
                    "ВремяСоздания=", DateTime.Now.ToString(Config.OnlyTimeWithSecondsDateFormat), "\n",
                    "ДатаНачала=", DateTime.Now.ToString(Config.DefaultDateFormat), "\n",
                    "ДатаКонца=", DateTime.Now.ToString(Config.DefaultDateFormat), "\n",
                    "РасчСчет=", company.Raccount, "\n",
                    "Документ=Платежное поручение");

            sb.AppendLine(msg);

            var factory = new VehicleFineItemsFactory();

            // numberSection is the Номер of each document section. It grows only after an order is
            // stored and the fine updated, so numbers run 1, 2, 3 with no gaps for failed fines.
            var numberSection = Convert.ToInt64(0);

            // Caches the correspondent account per BIK for this call, so each distinct BIK,
            // including an empty one, is requested at most once. Failed lookups are cached as
            // empty too, so later fines with the same BIK fail without a new request.
            var foundKaccount = new Dictionary<string, string>();

            var result = new GroupActionResult
            {
                BaseObjectType = BaseObjectTypes.VehicleFine,
                TableValue = new ModuleTableDto
                {
                    CurrentColumns = new List<ColumnDto>
                    {
                        new ColumnDto("colDate", "Дата", 0, 80, false),
                        new ColumnDto("colNumber", "Постановление", 0, 200, false),
                        new ColumnDto("colStatus", "Статус", 0, 180, false)
                    },
                    CurrentRows = new List<TableRowDto>()
                }
            };

            try
            {
                // All fines share transaction t. Per-fine errors are captured by ExceptionsEater,
                // but an exception outside it, such as in operation creation, the big-data update
                // or the file write, goes to the outer catch.
                TransactionHelper.InTransaction((t) =>
                {
                    //Создаем групповую операцию
                    var operation = GroupActionExtensions.CreateGroupOperation(currentUser.ID, currentUser.FIO, filialIdOperation, companyIdOperation, result, "Платежные поручения 1С", t);
                                        
                    foreach (var fineId in finesIds)
                    {
                        VehicleFine fine = null;

                        var curRow = new TableRowDto();

                        // An exception thrown inside the lambda is returned through innerEx and
                        // becomes that fine's red status row. The exceptions below carry the
                        // status text for the row.
                        ExceptionsEater.TryCall(() =>
                        {
                            fine = factory.GetById(fineId, t);

                            if (fine == null)
                            {
                                throw new Exception("штраф не найден");
                            }

                            curRow.Id = fine.Id;

                            // A fine that already has a payment order is refused, so running the
                            // operation again does not create a second order for it.
                            if (fine.PaymentOrderId > 0)
                            {
                                throw new Exception("платежное поручение уже добавлено");
                            }

                            // The discounted sum wins whenever it is positive. For example,
                            // discount 250 and total 500 give 250; discount 0 and total 500 give
                            // 500.
                            var sum = fine.FineDiscountSum > 0 ? fine.FineDiscountSum : fine.FineTotalAmount;

                            if (sum <= 0)
                            {
                                throw new Exception("сумма штрафа должна быть больше 0");
                            }

                            var koraccount = "";

                            // A null BIK is normalised to an empty string so it can serve as a
                            // dictionary key.
                            if (foundKaccount.ContainsKey(fine.FineData.WireBankBik ?? ""))
                            {
                                koraccount = foundKaccount[fine.FineData.WireBankBik ?? ""];
                            }
                            else
                            {
                                var errMsg = "";

                                // The request body is JSON of the form {"query": bik}. A non-empty
                                // errMsg means the lookup failed and the account stays empty.
                                var response = Api.ExecuteSingleRequest<BankResponse>(JsonConvert.SerializeObject(new { query = fine.FineData.WireBankBik ?? "" }), Api.OperationTypes.BankByBik, out errMsg);

                                if (string.IsNullOrEmpty(errMsg))
                                {
                                    // Only the first suggestion is used. Its correspondent_account
                                    // is preferred; otherwise the first treasury account is taken;
                                    // otherwise the result is empty.
                                    if (response != null && response.suggestions != null && response.suggestions.Count > 0)
                                    {
                                        var bankSuggestion = response.suggestions[0];
                                        if (bankSuggestion != null && bankSuggestion.data != null)
                                        {
                                            if (!string.IsNullOrEmpty(bankSuggestion.data.correspondent_account))
                                            {
                                                koraccount = bankSuggestion.data.correspondent_account;
                                            }
                                            else if (bankSuggestion.data.treasury_accounts != null && bankSuggestion.data.treasury_accounts.Count > 0)
                                            {
                                                koraccount = bankSuggestion.data.treasury_accounts[0];
                                            }
                                            else
                                            {
                                                koraccount = "";
                                            }
                                        }
                                        else
                                        {
                                            koraccount = "";
                                        }
                                    }
                                    else
                                    {
                                        koraccount = "";
                                    }
                                }
                                else
                                {
                                    koraccount = "";
                                }

                                // This branch runs only when the key is absent, so Add cannot meet
                                // a duplicate key.
                                foundKaccount.Add(fine.FineData.WireBankBik ?? "", koraccount);
                            }

                            if (string.IsNullOrEmpty(koraccount))
                            {
                                throw new Exception("не удалось найти КорСчет получателя");
                            }

                            // Each order gets a new Guid as ExternalNumber, status
                            // CreatedManually, and links to both the fine and the group operation
                            // created above.
                            var item = new PaymentOrderItem
                            {
                                Summ = Convert.ToDecimal(sum),
                                LinkedObjectId = fine.Id,
                                LinkedObjectName = fine.BaseObjectName,
                                LinkedObjectType = fine.BaseObjectType,
                                OperationId = operation.Id,
                                OperationName = operation.BaseObjectName,
                                ManagerId = currentUser.ID,
                                ManagerName = currentUser.FIO,
                                CompanyId = companyId,
                                OrderStatus = PaymentOrderStates.CreatedManually,
                                ExternalNumber = Guid.NewGuid().ToString()
                            };

                            if (!item.Add(t))
                            {
                                throw new Exception("не удалось добавить поручение в БД");
                            }

                            // Storing the order id on the fine is what makes the PaymentOrderId
                            // check above refuse it on a later run.
                            fine.PaymentOrderId = item.Id;

                            fine.PaymentOrderStatusCode = (int)item.OrderStatus;

                            if (!fine.Update(t))
                            {
                                throw new Exception("не удалось обновить данные штрафа");
                            }

                            // Incremented only after both database writes succeed, so the file's
                            // section numbers match the orders actually created.
                            numberSection += 1;

                            // The payment purpose is built from the decree number and date, the
                            // chosen sum and the vehicle's registration number.
                            var descr = $"Штраф за нарушение ПДД, пост. №{fine.FineData.DocumentNumber} от {fine.FineData.FineAccuringDate?.ToString(Config.DefaultDateFormat)}г.({sum} руб), а/м {fine.FineData.GosNumber} НДС не облагается";

                            // Payer fields come from the paying company and payee fields from
                            // fine.FineData. The fixed values are written as they stand, and the
                            // section ends with КонецДокумента.
                            var docMsg = string.Concat("СекцияДокумент=Платежное поручение\n",
                                string.Format("Номер={0}\n", numberSection),
                                "Дата=", DateTime.Now.ToString(Config.DefaultDateFormat), "\n",
                                string.Format("Сумма={0}\n", sum),
                                "ПлательщикСчет=", company.Raccount, "\n",
                                "Плательщик=ИНН ", company.INN, " ", company.CompanyName, "\n",
                                "ПлательщикИНН=", company.INN, "\n",
                                "Плательщик1=", company.CompanyName, "\n",
                                "ПлательщикРасчСчет=", company.Raccount, "\n",
                                "ПлательщикБанк1=", company.BankName, "\n",
                                "ПлательщикБанк2=", "\n",
                                "ПлательщикБИК=", company.Bik, "\n",
                                "ПлательщикКорсчет=", company.Kaccount, "\n",
                                "ПлательщикКПП=", company.KPP, "\n",
                                "ПолучательСчет=", fine.FineData.WireBankAccount, "\n",
                                "Получатель=ИНН ", fine.FineData.WireInn, " ", fine.FineData.WireUsername, "\n",
                                "ПолучательИНН=", fine.FineData.WireInn, "\n",
                                "ПолучательКПП=", fine.FineData.WireKpp, "\n",
                                "Получатель1=", fine.FineData.WireUsername, "\n",
                                "ПолучательРасчСчет=", fine.FineData.WireBankAccount, "\n",
                                "ПолучательБанк1=", fine.FineData.WireBankName, "\n",
                                "ПолучательБанк2=", "\n",
                                "ПолучательБИК=", fine.FineData.WireBankBik, "\n",
                                "ПоказательКБК=", fine.FineData.WireKbk, "\n",
                                "ПолучательКорсчет=", koraccount, "\n",
                                "ОКАТО=", fine.FineData.WireOktmo, "\n",
                                "ВидПлатежа=", "Электронно", "\n",
                                "ВидОплаты=", "01", "\n",
                                "СтатусСоставителя=", "08", "\n",
                                "ПоказательОснования=", "0", "\n",
                                "ПоказательПериода=", "0", "\n",
                                "ПоказательНомера=", "0", "\n",
                                "ПоказательДаты=", "0", "\n",
                                "ПоказательТипа=", "\n",
                                "Очередность=", "5", "\n",
                                "НазначениеПлатежа=", descr, "\n",
                                "НазначениеПлатежа1=", descr, "\n",
                                "Код=", fine.FineData.DocumentNumber, "\n",
                                "КонецДокумента");

                            // A section is appended only on success, so the file lists only fines
                            // whose order was stored.
                            sb.AppendLine(docMsg);

                            status = "успешно";

                            curRow.Color = ColorUtils.ConvertColorToHex(Color.LightGreen);
                        }, out var innerEx, new Type[]
                        {
                            //Ничего не выкидываем
                        });

                        // A fine that failed gets the exception message as its status and a red
                        // row; successful fines stay green.
                        if (innerEx != null)
                        {
                            status = innerEx.Message;

                            curRow.Color = ColorUtils.ConvertColorToHex(Color.Red);
                        }

                        curRow.Cells = new List<TableCellDto>
                        {
                            new TableCellDto
                            {
                                Value = fine?.FineAccuringDate?.ToString(Config.DefaultDateFormat) ?? "",
                                CellType = TableCellTypes.Text
                            },
                            new TableCellDto
                            {
                                Value = fine?.UniqueFineIdString ?? "",
                                CellType = TableCellTypes.Text
                            },
                            new TableCellDto
                            {
                                Value = status,
                                CellType = TableCellTypes.Text
                            }
                        };

                        result.TableValue.CurrentRows.Add(curRow);
                    }

                    // The footer is appended once after all sections.
                    sb.Append("КонецФайла");

                    // The name combines a new Guid with the current date in DefaultDateFormat, so
                    // repeated runs on the same day do not collide.
                    var fileName = $"{Guid.NewGuid()} {DateTime.Now.ToString(Config.DefaultDateFormat)}.txt";

                    // Trailing slashes are trimmed from GlobalUrlToServer so the URL has exactly
                    // one slash before ExportFiles.
                    result.FileValue = string.Concat(Config.GlobalUrlToServer.TrimEnd(new char[] { '/' }), "/ExportFiles/", fileName);

                    //Обновляем данные операции (так как там храним результат)
                    var cr = new OperationBigDataFactory().GetById(operation.BigDataId, t);

                    // FileValue and all rows are set before serialization, so the stored operation
                    // record holds the full result, including the link.
                    cr.CurrentData = JsonConvert.SerializeObject(result, Config.JsonDateFormatSettings);

                    if (!cr.Update(t))
                    {
                        throw new Exception("Не удалось обновить данные операции");
                    }

                    // The file is written last, inside the transaction lambda, using code page
                    // 1251.
                    File.WriteAllText(Path.Combine(Config.LocalExportFilesFolder, fileName), sb.ToString(), Encoding.GetEncoding(1251));
                });
            }
            catch (Exception ex)
            {
                // Rows built before the failure stay in the result. The description carries the
                // error and FileValue is cleared so no link is returned.
                result.ResultDescription = $"Ошибка в ходе выполнения операции: {ex.Message}";

                result.FileValue = null;
            }

            return result;
        }
    }
}
