/*
 * Sends recorded phone calls to an external call-analysis HTTP API and stores the analysis on
 * CallAnalysisItem records. ProcessCall picks a recording URL and posts it through SendCall, with
 * a prompt id chosen by the call's line or, failing that, by the "неважно" binding entry. It then
 * creates or updates the item and links it to the call in one transaction; ReSendCall forces this
 * path by resetting the call's link id first. ProcessTask is the polling step: for unfinished
 * items it fetches the task through GetTask, stores the status and, on success, fills the item
 * through ProcessQuestions before flagging the call as analysed. ProcessQuestions uses the
 * prompt's configured field mapping (V2) when there is one and the response has a call report, and
 * otherwise reads fixed response fields (V1).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using OBBELOR.Libs.SimpleHttp;
using Newtonsoft.Json;
using DRADELIN.Base.CallAnalysis;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Common.Utils.String;
using DRADELIN.Base.Modules.Configs.CallAnalysis;
using DRADELIN.Base.Services.XReCall.Models;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Services.XReCall;
#nullable restore

/// <summary>
/// Both API calls share the key and base address below, and the line-to-prompt lookup is repeated
/// in SendCall, ProcessCall and ProcessQuestions.
/// </summary>
public class Service : CallAnalysis.ICallAnalysisService
{
    /// <summary>
    /// Used only to name the service in exception messages.
    /// </summary>
    private string _name = "XRe:Call";

    /// <summary>
    /// Sent unchanged as the Authorization header value on both the createTask and getTask
    /// requests.
    /// </summary>
    private string _key = "<API_KEY>";

    /// <summary>
    /// Public and static, so every instance and any outside code share one value; the endpoint
    /// names are appended to it with UriCombine.
    /// </summary>
    public static string _baseUrl = "https://ai-call.example/api";

    /// <summary>
    /// Posts one recording URL to createTask and returns the parsed reply; the callId parameter is
    /// not placed in the request.
    /// </summary>
    private SendCallResponse SendCall(string callId, string callURL, string callLine = "")
    {
        var Url = Common.Utils.String.UriUtils.UriCombine(_baseUrl, "createTask");

        // Tag carries Config.RegKey, or an empty string when that is null.
        var req = new SendCallRequest{  CallUrl = callURL, Tag = Config.RegKey ?? string.Empty};

        // Without a line number no line-specific prompt is looked up, and only the fallback below
        // can apply.
        if (!string.IsNullOrEmpty(callLine))
        {
            var res = Modules.Configs.CallAnalysis.CallAnalysisConfig.Instance
                .LinePromptBinding.Where(p => p.Key == callLine).FirstOrDefault();
        
            // Only a non-empty bound prompt id is applied.
            if(!string.IsNullOrEmpty(res.Value) ) 
            {               
                req.PromptID = res.Value;
            }
        }

        // The "неважно" binding acts as the default prompt for lines with no binding of their own.
        var emptyPrompt = Modules.Configs.CallAnalysis.CallAnalysisConfig.Instance
                .LinePromptBinding.Where(p => p.Key == "неважно").FirstOrDefault();

        // The fallback is used only when the line lookup left PromptID empty, so a line binding
        // always wins.
        if (string.IsNullOrEmpty(req.PromptID) && !string.IsNullOrEmpty(emptyPrompt.Value))
        {
            req.PromptID = emptyPrompt.Value;
        }

        var settings = new JsonSerializerSettings();
        
        settings.NullValueHandling = NullValueHandling.Ignore;

        var content = JsonConvert.SerializeObject(req);

        var headers = new List<KeyValuePair<string, string>>()
        {
            new KeyValuePair<string, string>("Authorization", _key)
        };

        var http = new SimpleRequest(Url, HttpMetod.POST, null, -1, "application/json", headers);

        var response = http.Execute(content);

        // A null response means the request itself failed; the library's original error text is
        // added to the message.
        if (response is null)            
        {
            throw new Exception("Ошибка отправки звонка в " + _name + ", оригинальная ошибка:" + http.OriginalError);
        }

        var callResponse = JsonConvert.DeserializeObject<SendCallResponse>(response.ResultHtml);

        // Status is a field in the JSON reply, checked separately from the HTTP exchange; any
        // value other than 200 throws with the reply's Message.
        if(callResponse.Status != 200)
        {
            throw new Exception(callResponse.Message);
        }

        return callResponse;
    }

    /// <summary>
    /// Asks getTask for the current state of one task. The parsed reply is returned without
    /// checking its status, and ProcessTask treats a reply without TaskData as failed.
    /// </summary>
    private GetTaskResponse GetTask(string taskId)
    {
        var Url = Common.Utils.String.UriUtils.UriCombine(_baseUrl, "getTask");            

        var t = new GetTaskRequest{TaskId = taskId};

        var content = JsonConvert.SerializeObject(t);

        var headers = new List<KeyValuePair<string, string>>()
        {
            new KeyValuePair<string, string>("Authorization", _key)
        };

        var http = new SimpleRequest(Url, HttpMetod.POST, null, -1, "application/json", headers);

        var response = http.Execute(content);

        if (response is null)
        {
            throw new Exception("Ошибка получения обработки звонка " + _name + ", оригинальная ошибка:" + http.OriginalError);
        }

        return JsonConvert.DeserializeObject<GetTaskResponse>(response.ResultHtml);
    }

    /// <summary>
    /// Перепроцессинг звонка
    /// </summary>
    public void ReSendCall(CallAnalysisItem ca)
    {
        // CallId must have a value, otherwise .Value throws before anything is sent.
        var call = new PhoneCallsItemsFactory().GetById(ca.CallId.Value);

        // ProcessCall only does work when CallAnalysisId is negative, so setting it to -1 makes an
        // already processed call eligible again; the existing item is updated instead of a new one
        // being added.
        call.CallAnalysisId = -1;

        ProcessCall(call, ca);
    }

    /// <summary>
    /// Обработка записи звонка
    /// </summary>
    public void ProcessCall(PhoneCall call, CallAnalysisItem item = null, string link = null, IDbTransaction transaction = null)
    {
        // A missing item means a new analysis record is inserted; a supplied one is updated in
        // place.
        bool isNew = item is null;

        // The lifted comparison is false both for a null call and for a call already linked to an
        // analysis (id 0 or more), and in either case the method does nothing.
        if (call?.CallAnalysisId < 0)
        {
            // An explicit link overrides the call's own download link.
            var url = string.IsNullOrEmpty(link) ? call.GetLinkForDownload() : link;

            if (!string.IsNullOrEmpty(url))
            {
                var sendResult = SendCall(call.Id.ToString(), url, call.LineNumberStr);

                var reportStatus = ReportStatuses.InProgress;

                // Same line binding as in SendCall, falling back to the "неважно" entry only when
                // the line's value is null.
                var promptId = Modules.Configs.CallAnalysis.CallAnalysisConfig.Instance
                .LinePromptBinding.Where(p => p.Key == call.LineNumberStr).FirstOrDefault().Value ??
                Modules.Configs.CallAnalysis.CallAnalysisConfig.Instance
                .LinePromptBinding.Where(p => p.Key == "неважно").FirstOrDefault().Value;                        

                if (isNew)
                {                     
                    // New items copy the call's date, participants, contract and recording URL,
                    // and record the task id the API returned.
                    item = new CallAnalysisItem
                    {
                        CallId = call.Id,
                        CallDate = call.CreatedDateTime.Value, 
                        ExternalSourceCallId = call.ExternalCallId,                            
                        ProviderType = (int)Modules.Configs.CallAnalysis.CallAnalysisConfig.Instance.ProviderType,
                        TalkDurationRedundancy = call.TalkDurationRedundancy,
                        CallLine = call.LineNumberStr,
                        TaskIdString = sendResult.TaskId,
                        TaskStatus = (int)reportStatus,
                        PromptId = promptId,
                        CallManagerId = call.UserCode,
                        CallManagerFIO = call.UserName,
                        CallClientId = call.ClientCode,
                        CallClientFIO = call.ClientName,
                        CallContractId = call.ContractCode,
                        CallContractName = call.ContractName,
                        ExternalCallId = call.ExternalCallId,
                        FileUrl = url,
                    };
                }
                else
                {
                    // An existing item keeps its call details; only the task id, status, provider
                    // and prompt are refreshed for the new task.
                    item.TaskIdString = sendResult.TaskId;
                    item.TaskStatus = (int)reportStatus;
                    item.ProviderType = (int)Modules.Configs.CallAnalysis.CallAnalysisConfig.Instance.ProviderType;
                    item.PromptId = promptId;
                }

                // The item and the call are written in one transaction, and the caller's
                // transaction is passed along when given.
                TransactionHelper.InTransaction(t => 
                {                                              
                    // A false result from Add or Update throws, so the call is not relinked to an
                    // item that was not saved.
                    if (!(isNew ? item.Add(t) : item.Update(t))) 
                    {
                        throw new Exception("В процессе записи данных анализа звонка в базу данных произошла ошибка.");
                    }

                    // The call is linked after the item is written so that item.Id can be stored
                    // on it; this non-negative id also keeps ProcessCall from resending the call.
                    call.CallAnalysisId = item.Id;
                
                    call.Update(t);
                }, transaction);
            }
            else 
            {
                throw new Exception("Не найдена запись звонка");
            }
        }        
    }

    /// <summary>
    /// Тик обработки сервиса
    /// </summary>
    public void ProcessTask(CallAnalysisItem item)
    {
        GetTaskResponse fullResultObject = null;

        // Items already in a final state (Success or Failed) are skipped without any request.
        if (item.TaskStatus != (int)ReportStatuses.Success &&
            item.TaskStatus != (int)ReportStatuses.Failed)                        
        {
            fullResultObject = GetTask(item.TaskIdString.ToString());
        
            // A null reply or a reply without TaskData counts as Failed; otherwise the API's
            // ReportStatus is cast to ReportStatuses as is.
            var status = fullResultObject?.TaskData is not null ? (ReportStatuses)fullResultObject.TaskData.ReportStatus : ReportStatuses.Failed;

            // The status is stored even when it is still in progress, so the item is written on
            // every tick.
            item.TaskStatus = (int)status;

            // Transcript and answers are copied only on success, and before the update below so
            // they are saved with the status.
            if (status == ReportStatuses.Success)
            {
                item.Transcipt = fullResultObject.TaskData.Transcript;

                ProcessQuestions(item, fullResultObject);
            }       
      
            // Runs in its own transaction, since no outer transaction is passed here.
            TransactionHelper.InTransaction(t =>
            {           
                if (!item.Update(t))
                {
                    throw new Exception("В процессе обновления данных анализа звонка произошла ошибка.");
                }

                var call = new PhoneCallsItemsFactory().GetByCallAnalysisId(item.Id, t);

                // The call is flagged as analysed only on success and only when a call is linked
                // to this item.
                if (status == ReportStatuses.Success && call is not null)
                {
                    call.AnalysisComplete = true;

                    if (!call.Update(t))
                    {
                        throw new Exception("В процессе обновления статуса звонка произошла ошибка.");
                    }
                }
            });        
        }
    }

    /// <summary>
    /// Обработка добавления вопросов
    /// </summary>
    public void ProcessQuestions(CallAnalysisItem ca, GetTaskResponse data)
    {
        // Picks the prompt the same way as SendCall: the call line's binding first, then the
        // "неважно" entry when that value is empty.
        var configName = Modules.Configs.CallAnalysis.CallAnalysisConfig.Instance.LinePromptBinding.
            Where(x => x.Key == ca.CallLine).FirstOrDefault();

        if (string.IsNullOrEmpty(configName.Value))            
        {
            configName = Modules.Configs.CallAnalysis.CallAnalysisConfig.Instance.LinePromptBinding.
            Where(x => x.Key == "неважно").FirstOrDefault();
        }

        var mapping = Modules.Configs.CallAnalysis.CallAnalysisConfig.Instance.FieldsMapping.Where(x => x.PromptID == configName.Value).FirstOrDefault();


        // V1 reads fixed response fields; V2 needs both a mapping for the prompt and a call report
        // to map from.
        if(mapping is null || data.TaskData.CallReport is null)
        {
            ProcessQuestionsV1(ca, data);            
        }
        else
        {
            // The item's prompt id is set to the prompt whose mapping is applied.
            ca.PromptId = mapping.PromptID;

            ProcessQuestionsV2(ca, data, mapping.Mappings);
        }

    }


    /// <summary>
    /// Обработка добавления вопросов. V1
    /// </summary>
    private void ProcessQuestionsV1(CallAnalysisItem ca, GetTaskResponse data)
    {
        ca.Summary = data.TaskData.call_resume ?? "";

        ca.SellProbability = data.TaskData.sale_probability_percent;

        // Any value other than "Клиент", null included, becomes 1.
        ca.WhoIsLeader = data.TaskData.who_is_leader == "Клиент" ? 0 : 1; // 0 - Client, 1 - Manager

        // Any value other than "Нет", null included, becomes 1, so a missing answer counts as a
        // conflict.
        ca.HasConflict = data.TaskData.has_conflict == "Нет" ? 0 : 1;

        ca.ConflictProbability = data.TaskData.conflict_probability_percent;

        ca.Question2 = data.TaskData.call_result ?? "";

        ca.Question3 = data.TaskData.next_step ?? "";

        ca.Question4 = data.TaskData.sale_probability_summary ?? "";

        ca.Question5 = data.TaskData.how_to_sell ?? "";

        ca.Question6 = data.TaskData.LPR ?? "";

        ca.Question7 = data.TaskData.facts ?? "";

        ca.Question8 = data.TaskData.needs ?? "";

        ca.Question9 = data.TaskData.pains ?? "";

        ca.Question10 = data.TaskData.objections ?? "";

        ca.Question11 = data.TaskData.correct ?? "";

        ca.Question12 = data.TaskData.needs_closed ?? "";

        ca.Question13 = data.TaskData.needs_not_closed ?? "";

        ca.QuestionNumeric2 = data.TaskData.contact_establishment_percent;

        ca.Question14 = data.TaskData.contact_establishment_summary ?? "";

        ca.QuestionNumeric3 = data.TaskData.needs_identification_percent;

        ca.Question15 = data.TaskData.needs_identification_summary ?? "";

        ca.QuestionNumeric4 = data.TaskData.pain_amplification_percent;

        ca.Question16 = data.TaskData.pain_amplification_summary ?? "";

        ca.Question17 = data.TaskData.how_to_improve ?? "";

        ca.QuestionNumeric5 = data.TaskData.presentation_percent;

        ca.Question21 = data.TaskData.presentation_summary ?? "";

        ca.QuestionNumeric6 = data.TaskData.objection_handling_percent;

        ca.Question18 = data.TaskData.objection_handling_summary ?? "";

        ca.Question19 = data.TaskData.why_leader ?? "";

        ca.Question20 = data.TaskData.conflict_probability_summary ?? "";
    }


    /// <summary>
    /// Обработка добавления вопросов. V2
    /// </summary>
    private void ProcessQuestionsV2(CallAnalysisItem ca, GetTaskResponse data, List<FieldMappingConfig> config)
    {
        var callItemType = typeof(CallAnalysisItem);

        // The lowercase key is preferred when both spellings exist; the value is stored
        // serialized.
        if (data.TaskData.CallReport.Keys.Contains("the_facts"))
        {
            ca.Facts = data.TaskData.CallReport["the_facts"]?.Serialize() ?? "";
        }
        else if(data.TaskData.CallReport.Keys.Contains("The_facts"))
        {
            ca.Facts = data.TaskData.CallReport["The_facts"]?.Serialize() ?? "";
        }      

        var fieldConfig = config.Where(m => m.DatabaseColumnName == "Summary").FirstOrDefault();

        if (fieldConfig is not null)
        {
            if (data.TaskData.CallReport.Keys.Contains(fieldConfig?.ResponseName))
            {
                ca.Summary = data.TaskData.CallReport[fieldConfig?.ResponseName]?.ToString() ?? "";
            }
        }

        // A "Facts" mapping, if present and found in the report, replaces the value set above with
        // the entry's ToString text.
        fieldConfig = config.Where(m => m.DatabaseColumnName == "Facts").FirstOrDefault();

        if (fieldConfig is not null)
        {
            if (data.TaskData.CallReport.Keys.Contains(fieldConfig?.ResponseName))
            {
                ca.Facts = data.TaskData.CallReport[fieldConfig.ResponseName]?.ToString() ?? "";
            }
        }

        fieldConfig = config.Where(m => m.DatabaseColumnName == "ConflictProbability").FirstOrDefault();

        if (fieldConfig is not null)
        {
            if (data.TaskData.CallReport.Keys.Contains(fieldConfig?.ResponseName))
            {
                ca.ConflictProbability = CommonTools.GetInt(data.TaskData.CallReport[fieldConfig.ResponseName]?.ToString());
            }
        }

        fieldConfig = config.Where(m => m.DatabaseColumnName == "ConflictProbabilityDesc").FirstOrDefault();

        if (fieldConfig is not null)
        {
            if (data.TaskData.CallReport.Keys.Contains(fieldConfig?.ResponseName))
            {
                ca.ConflictProbabilityDesc = data.TaskData.CallReport[fieldConfig.ResponseName]?.ToString() ?? "";
            }
        }

        fieldConfig = config.Where(m => m.DatabaseColumnName == "HasConflict").FirstOrDefault();

        if (fieldConfig is not null)
        {
            if (data.TaskData.CallReport.Keys.Contains(fieldConfig?.ResponseName))
            {
                // Only the exact text "Да" gives 1; any other value gives 0.
                ca.HasConflict = data.TaskData.CallReport[fieldConfig.ResponseName]?.ToString() == "Да" ? 1 : 0;
            }
        }

        fieldConfig = config.Where(m => m.DatabaseColumnName == "SellProbability").FirstOrDefault();

        if (fieldConfig is not null)
        {
            if (data.TaskData.CallReport.Keys.Contains(fieldConfig?.ResponseName))
            {
                ca.SellProbability = CommonTools.GetInt(data.TaskData.CallReport[fieldConfig.ResponseName]?.ToString());
            }
        }
        fieldConfig = config.Where(m => m.DatabaseColumnName == "SellProbabilityDesc").FirstOrDefault();

        if (fieldConfig is not null)
        {
            if (data.TaskData.CallReport.Keys.Contains(fieldConfig?.ResponseName))
            {
                ca.SellProbabilityDesc = data.TaskData.CallReport[fieldConfig.ResponseName]?.ToString() ?? "";
            }
        }

        fieldConfig = config.Where(m => m.DatabaseColumnName == "WhoIsLeader").FirstOrDefault();

        if (fieldConfig is not null)
        {
            if (data.TaskData.CallReport.Keys.Contains(fieldConfig?.ResponseName))
            {
                var value = data.TaskData.CallReport[fieldConfig.ResponseName]?.ToString();

                // The stored value is the answer's position in the configured list, e.g. with
                // ["A", "B"] the answer "B" gives 1, and an answer not in the list gives -1.
                ca.WhoIsLeader = fieldConfig.FieldEnumValues.IndexOf(value);
            }
        }

        fieldConfig = config.Where(m => m.DatabaseColumnName == "WhoIsLeaderDesc").FirstOrDefault();

        if (fieldConfig is not null)
        {
            if (data.TaskData.CallReport.Keys.Contains(fieldConfig?.ResponseName))
            {
                ca.WhoIsLeaderDesc = data.TaskData.CallReport[fieldConfig.ResponseName]?.ToString() ?? "";
            }
        }

        fieldConfig = config.Where(m => m.DatabaseColumnName == "TargetCall").FirstOrDefault();

        if (fieldConfig is not null)
        {
            if (data.TaskData.CallReport.Keys.Contains(fieldConfig?.ResponseName))
            {
                var value = data.TaskData.CallReport[fieldConfig.ResponseName]?.ToString();

                ca.TargetCall = fieldConfig.FieldEnumValues.IndexOf(value);
            }
        }

        // Checks Question1 up to Question{config.Count}, so a question column whose number is
        // above the number of mapping entries is never filled.
        for (int i = 0; i < config.Count; i++)
        {
            string fieldName = $"Question{i + 1}";

            System.Reflection.PropertyInfo prop = callItemType.GetProperty(fieldName);

            if (prop != null)
            {
                fieldConfig = config.Where(m => m.DatabaseColumnName == fieldName).FirstOrDefault();

                // With no mapping for this column, the key null matches nothing and the default
                // pair's null Value skips the assignment.
                var fieldValue = data.TaskData.CallReport.Where(x => x.Key == fieldConfig?.ResponseName).FirstOrDefault();

                if (fieldValue.Value is not null)
                {
                    // Array answers are stored serialized; any other answer is stored as its text.
                    if (fieldConfig.FieldTypeString == "array")
                    {
                        prop.SetValue(ca, fieldValue.Value.Serialize());
                    }
                    else
                    {
                        prop.SetValue(ca, fieldValue.Value.ToString());
                    }
                }
            }
        }

        // Several response keys may map to one numeric column; grouping by column lets their
        // points be added together.
        var groupsCombinedFields = config.Where(x => x.DatabaseColumnName.Contains("Numeric")).GroupBy(x => x.DatabaseColumnName).ToList();

        // Totals are reset so a repeated run does not add to earlier results.
        ca.TotalPoints = 0;

        ca.MaxPoints = 0;

        try 
        {
            for (int i = 0; i < groupsCombinedFields.Count; i++)
            {
                string fieldName = groupsCombinedFields[i].Key;

                System.Reflection.PropertyInfo prop = callItemType.GetProperty(fieldName);

                if (prop != null)
                {                
                    var fields = config.Where(m => m.DatabaseColumnName == fieldName).ToList();

                    var jsonFields = fields.Where(x => x.DatabaseColumnName == fieldName).Select(x => x.ResponseName).ToList();

                    // Each matching report value is read as an integer, and values at or below
                    // -500 are left out of the sum.
                    var totalPoints = data.TaskData.CallReport.Where(x => jsonFields.Contains(x.Key)).Select(x => CommonTools.GetInt(x.Value.ToString())).Where(x => x > -500).ToList();

                    // The column's maximum comes from the entry whose ValueOf names this column;
                    // if there is none, reading MaxPoints throws and the catch below ends the
                    // loop, leaving the remaining groups unset.
                    var field = config.Where(m => m.ValueOf == fieldName).FirstOrDefault();

                    // -999 marks a column with no usable points; it adds nothing to TotalPoints
                    // but is still written to the points property.
                    var sum = totalPoints.Count() > 0  ? totalPoints.Sum() : -999;

                    ca.TotalPoints += sum == -999 ? 0 : sum;

                    ca.MaxPoints += field.MaxPoints is not null && field.MaxPoints > 0 ? field.MaxPoints.Value : 0;

                    // Stored as a percentage of the maximum: 15 points out of 20 gives 75.
                    // Math.Round rounds halves to even, so 1 out of 8 (12.5) gives 12. Zero is
                    // stored when there is no positive maximum or the sum is not positive.
                    var fieldValue = field.MaxPoints is not null && field.MaxPoints > 0 && sum > 0 ? Math.Round((decimal)sum / Convert.ToDecimal(field.MaxPoints) * 100) : 0;

                    prop.SetValue(ca, (int)fieldValue);

                    // Removes the 15-character "QuestionNumeric" prefix, e.g. QuestionNumeric3
                    // gives "3" and so QuestionPoints3.
                    var numericField = prop.Name.Substring(15);

                    var pointsPropName = "QuestionPoints" + numericField;

                    var pointsField = callItemType.GetProperty(pointsPropName);

                    // The raw sum (or -999) goes into the matching QuestionPoints property, if the
                    // item has one.
                    pointsField?.SetValue(ca, sum);
                }
            }
        }
        catch(Exception ex)
        {
            var message = ex.Message;
        }
    }
}
