/*
 * Runs the ReestrZalogov check for one request's VIN, and the FedResurs check when checkFed is
 * set, then stores the outcome on the request. CircleCheckTask.SetSectionResult turns each
 * section's DataResult into rows. Those rows are deduplicated by Title_1 and sorted by Date, and
 * the latest row fills the request's SecondLoan fields. Per-check log entries are written as
 * recording actions in their own transaction, and a failure there is only logged. A second
 * transaction then saves the request with the whole result serialized as JSON. Any other failure
 * is logged with the request id and rethrown. GetVin supplies the VIN from form field groups.
 */
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.RecordingAction;
using DRADELIN.Base.Requests;
using DRADELIN.Base.UserLogs;
using LANBEREX.Fields;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using OBBELOR.Libs;
using Newtonsoft.Json;
using DRADELIN.Parser.Shared;

namespace DRADELIN.Common.CircleCheck
{
    public class RequestCheckProcessor
    {
        /// <summary>
        /// Returns the same SimpleCheckResult that is serialized into the request. It throws, after
        /// logging, if a section yields no data or the request cannot be saved.
        /// </summary>
        public SimpleCheckResult CheckRequest(long requestId, string vin, DateTime requestCreationDate, bool resetAutoCheckFlag)
        {
            SimpleCheckResult res = new SimpleCheckResult();
            // These flags choose which sections are queried. Each enabled section appends its
            // DataResult to res.Results, ReestrZalogov first and FedResurs second.
            bool checkFed = false;
            bool checkReestr = true;

            try
            {
                bool statisticsResult = false;
                string err = "";
                // error holds the value from the last GetResult call. It later decides isOk for
                // every recording action.
                string error = "";
                bool hasErrors = false;
                bool hasAutoCancel = false;
                // Starts empty, so any entries come from the GetResult calls that receive it. Each
                // entry becomes one recording action.
                List<CircleCheckContractLog> log = new List<CircleCheckContractLog>();
                res.CheckDate = DateTime.Now;
                res.Autor = ClientSession.Instance.CurrentUserName;

                // result is an out buffer reused by both SetSectionResult calls. Each wasLoans
                // list keeps its own section's deduplicated rows.
                List<CircleCheckTask.OverRowData> result = null;
                List<CircleCheckTask.OverRowData> wasLoansReestr = new List<CircleCheckTask.OverRowData>();
                List<CircleCheckTask.OverRowData> wasLoansFed = new List<CircleCheckTask.OverRowData>();

                // Результаты по разделам

                DRADELIN.Parser.Shared.DataResult reestrZalogovResult = null;
                DRADELIN.Parser.Shared.DataResult fedResult = null;

                if (checkReestr)
                {
                    reestrZalogovResult = CircleCheckTask.GetResult("", requestId,
                        requestCreationDate, VinInfoCheckType.ReestrZalogov, vin, out statisticsResult, out err,
                        out error, out hasErrors, out hasAutoCancel, log);

                    // A null result throws before anything is saved. The outer catch logs the
                    // exception and rethrows it.
                    if (reestrZalogovResult == null)
                    {
                        throw new Exception("при проверке данных произошли ошибки (ReestrZalogov): " + error);
                    }

                    // Produces this section's OverRowData rows through result. A null or empty
                    // list leaves wasLoansReestr empty.
                    CircleCheckTask.SetSectionResult(null,
                        DateTime2.MinSystemDate,
                        0,
                        reestrZalogovResult,
                        "autoZalog", "registerDate", "", "leasingCompany", "leasingClient", out result);
                    if (result != null && result.Count > 0)
                    {
                        foreach (CircleCheckTask.OverRowData row in result)
                        {
                            // Keeps the first row for each Title_1, compared trimmed and
                            // case-insensitively. Rows "Bank A" (2021), " bank a" (2023) and "Bank
                            // B" (2020) become Bank A 2021 and Bank B 2020.
                            if (wasLoansReestr.Count(x => x.Title_1.ToLower().Trim().Equals(row.Title_1.ToLower().Trim())) ==
                                0)
                            {
                                wasLoansReestr.Add(row);
                            }
                        }

                        // Ascending date order puts Bank A 2021 last in the example above, so
                        // LastOrDefault below picks the latest row.
                        wasLoansReestr = wasLoansReestr.OrderBy(x => x.Date).ToList();
                    }

                    res.Results.Add(reestrZalogovResult);
                }

                if (checkFed)
                {
                    fedResult = CircleCheckTask.GetResult("", requestId,
                        requestCreationDate, VinInfoCheckType.FedResurs, vin, out statisticsResult, out err,
                        out error, out hasErrors, out hasAutoCancel, log);

                    if (fedResult == null)
                    {
                        throw new Exception("при проверке данных произошли ошибки (FedResurs): " + error);
                    }

                    CircleCheckTask.SetSectionResult(null,
                        DateTime2.MinSystemDate,
                        0,
                        fedResult,
                        "fedResursTable", "bankrot_encumbrance_date", "", "bankrot_encumbrance_lisingCompany",
                        "bankrot_encumbrance_lisingClient", out result);

                    // Applies the same first-wins dedup and ascending date sort as the
                    // ReestrZalogov section, here to the FedResurs rows.
                    if (result != null && result.Count > 0)
                    {
                        foreach (CircleCheckTask.OverRowData row in result)
                        {
                            if (wasLoansFed.Count(x => x.Title_1.ToLower().Trim().Equals(row.Title_1.ToLower().Trim())) == 0)
                            {
                                wasLoansFed.Add(row);
                            }
                        }

                        wasLoansFed = wasLoansFed.OrderBy(x => x.Date).ToList();
                    }

                    res.Results.Add(fedResult);
                }

                Exception ex;
                // TryCallDefault reports failure through its return value instead of throwing. A
                // failed write of recording actions is therefore only logged and the request is
                // still saved. This work runs in its own transaction, separate from the request
                // save below.
                if (!ExceptionsEater.TryCallDefault(() =>
                {
                    RecordingActionFactory recordingFactory = new RecordingActionFactory();
                    TransactionHelper.InTransaction(t =>
                    {
                        foreach (CircleCheckContractLog l in log)
                        {
                            // A check counts as successful when its own originalOKFlag is set or
                            // when error is empty. For example, a false flag with an empty error
                            // still counts as a success.
                            bool isOk = l.originalOKFlag || string.IsNullOrEmpty(error);
                            // Each log entry yields one action with a total of one. Its
                            // BaseObjectId goes into SuccessIds or FailedIds according to isOk,
                            // and the other list stays empty.
                            RecordingActionItem rai = new RecordingActionItem()
                            {
                                ActionType = ActionTypes.CircleCheck,
                                ChecksSubActionType = l.CheckType,
                                TotalCount = 1,
                                SuccessCount = isOk ? 1 : 0,
                                FailedCount = isOk ? 0 : 1,
                                SuccessIds = !isOk ? new List<long>() : new List<long>()
                                {
                                    l.BaseObjectId
                                },
                                FailedIds = isOk ? new List<long>() : new List<long>()
                                {
                                    l.BaseObjectId
                                }
                            };
                            recordingFactory.AddRecordingAction(rai, t);

                        }
                    });
                }, out ex))
                {
                    UserLogManager.Instance.AddErrorLog("RecordingAction:RequestCheck error", ex);
                }
                TransactionHelper.InTransaction(t =>
                {
                    // Loads the request inside this transaction, so the field changes and the
                    // Update below share it.
                    Request request = new RequestItemsFactory().GetById(requestId, t);
                    request.CheckDate = DateTime.Now;
                    // NeedCheckState is cleared only when the caller asks; otherwise its stored
                    // value is kept.
                    if (resetAutoCheckFlag)
                    {
                        request.NeedCheckState = false;
                    }

                    // The whole SimpleCheckResult, including each section's DataResult, is stored
                    // on the request as indented JSON.
                    string checksStatisticAsJSONString =
                        JsonConvert.SerializeObject(res, Formatting.Indented, Formats.GetJSONSettings());

                    request.SetCheckInfo(checksStatisticAsJSONString);

                    // LastOrDefault gives the latest-dated row. It returns null when the section
                    // produced no rows, and the date then falls back to DateTime2.MinSystemDate.
                    CircleCheckTask.OverRowData reestrZalogLoanData = wasLoansReestr.LastOrDefault();
                    if (reestrZalogLoanData != null)
                    {
                        request.SecondLoanDate = reestrZalogLoanData.Date;
                    }
                    else
                    {
                        request.SecondLoanDate = DateTime2.MinSystemDate;
                    }

                    // A missing or Undefined section result blanks the company and client. A
                    // defined result with no rows stores "Информация отсутствует" in both instead.
                    if ((reestrZalogovResult == null) ||
                        ((reestrZalogovResult != null) &&
                         (reestrZalogovResult.ResultState == DataResultState.Undefined)))
                    {
                        request.SecondLoanCompanies = "";
                        request.SecondLoanClient = "";
                    }
                    else
                    {
                        request.SecondLoanCompanies = reestrZalogLoanData != null
                            ? reestrZalogLoanData.Title_1
                            : "Информация отсутствует";
                        request.SecondLoanClient = reestrZalogLoanData != null
                            ? reestrZalogLoanData.Title_2
                            : "Информация отсутствует";
                    }

                    // The FedResurs fields follow the same rules. When that section is not run,
                    // fedResult stays null, so the date is MinSystemDate and the company and
                    // client are empty.
                    CircleCheckTask.OverRowData fedLoanData = wasLoansFed.LastOrDefault();
                    if (fedLoanData != null)
                    {
                        request.SecondLoanDate2 = fedLoanData.Date;
                    }
                    else
                    {
                        request.SecondLoanDate2 = DateTime2.MinSystemDate;
                    }

                    if (fedResult == null ||
                        (fedResult != null && fedResult.ResultState == DataResultState.Undefined))
                    {
                        request.SecondLoanCompanies2 = "";
                        request.SecondLoanClient2 = "";
                    }
                    else
                    {
                        request.SecondLoanCompanies2 = fedLoanData != null
                            ? fedLoanData.Title_1
                            : "Информация отсутствует";
                        request.SecondLoanClient2 = fedLoanData != null
                            ? fedLoanData.Title_2
                            : "Информация отсутствует";
                    }

                    request.UpdateBigData(t, false);
                    // A false return from Update throws inside the transaction, and the exception
                    // reaches the outer catch.
                    if (!request.DBItem.Update(t))
                    {
                        throw new Exception("ошибка сохранения заявки");
                    }
                });
            }
            catch (Exception ex)
            {
                // Logs with the request id as extra data, then rethrows the original exception to
                // the caller.
                UserLogManager.Instance.AddErrorLog("RequestCheckProcessor:CheckRequests", ex, requestId.ToString());
                throw;
            }

            return res;
        }

        /// <summary>
        /// Walks the groups in order and returns the VIN of the first CollateralField found. It
        /// returns an empty string when no group has one.
        /// </summary>
        public string GetVin(List<FieldGroup> groups)
        {
            string vin = "";

            foreach (FieldGroup group in groups)
            {
                List<Field> collFields = group.GetFieldsByComplexFieldType(typeof(CollateralField));

                if (collFields != null && collFields.Count > 0)
                {
                    // Only the first CollateralField-typed field of each group is examined. If its
                    // ComplexValue is not a CollateralField, the loop moves on to the next group.
                    CollateralField collField = collFields[0].ComplexValue as CollateralField;
                    if (collField != null)
                    {
                        vin = collField.VIN;
                        break;
                    }
                }
            }

            return vin;
        }
    }
}
