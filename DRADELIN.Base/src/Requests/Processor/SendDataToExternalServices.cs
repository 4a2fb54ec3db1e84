/*
 * Pushes pending requests to up to four external analytics services in a fixed order: Yandex
 * Metrica, Mango call tracking, Roistat and SmartAnalytics. Each service runs in its own
 * ExceptionsEater.TryCallDefault block, so an exception that escapes one block does not stop the
 * next. The exceptions captured through the out parameters are written to the user log only after
 * all four blocks have run. Mango, Roistat and SmartAnalytics send the requests in chunks from
 * SplitArray(20), and each stops its remaining chunks when the error text shows a rate limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Integration;
using DRADELIN.Base.Modules.Configs.Requests;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Utils;
using DRADELIN.Services.Roistat;
using DRADELIN.Services.SmartAnalytics;

namespace DRADELIN.Base.Requests.Processor
{
    //отправка данных о заявках и клиентах во внешние сервисы
    public class SendDataToExternalServices
    {
        public static void Run()
        {
            // One factory serves all four blocks, and each block calls
            // GetRequestsForExternalServices again, so it sees any flags that an earlier block
            // cleared.
            var factory = new RequestItemsFactory();
            // Keeps deal types whose base type is 0 or Request; the Where is deferred, so the
            // filter runs when a block enumerates it, not here.
            var listDealTypeForRequests = Config.DealTypesBuffer.Values.Where(x => x.DealTypeBaseType == 0 || x.DealTypeBaseType == BaseObjectTypes.Request);
            // Narrows the types to those whose Title appears in
            // RequestsConfig.Instance.TypesForAnalytics.
            listDealTypeForRequests = listDealTypeForRequests.Where(x => RequestsConfig.Instance.TypesForAnalytics.Contains(x.Title));
            // Mango, Roistat and SmartAnalytics select by the same flag, in this order; only the last
            // of them that runs clears it.
            var roistatRuns = Integration.Config.Modules_Roistat_Enabled == "1" && DRADELIN.Services.Roistat.Processor.RoistatConfigReady();
            // Worked out before any block runs, so the Mango and Roistat blocks know whether a
            // later block will pick up the same requests.
            var smartAnalyticsRuns = Integration.Config.Modules_SmartAnalytics_Enabled == "1" && DRADELIN.Services.SmartAnalytics.Processor.SmartAnalyticsConfigReady();

            Exception ex;
            // The out parameter ex carries any exception that escapes the lambda, and it is logged
            // at the end of Run.
            ExceptionsEater.TryCallDefault(() =>
            {
                // Yandex is skipped unless the module is enabled and both the counter number and
                // the API key are non-empty.
                if (Integration.Config.Modules_YandexMetric_Enabled != "1" || string.IsNullOrEmpty(Integration.Config.Modules_YandexMetric_CounterNumber) || string.IsNullOrEmpty(Integration.Config.Modules_YandexMetric_ApiKey))
                    return;

                // Each service reloads the pending requests itself; Yandex selects by its own flag,
                // NeedUploadedToExternalSystem2, which it clears below.
                var requests = factory.GetRequestsForExternalServices(listDealTypeForRequests, null, "UploadedToExternalSystem2");

                if (requests.Count() == 0)
                    return;

                // All clients are loaded in one call rather than one call per request.
                var clientsIds = requests.Select(x => x.ClientId).ToList();
                var clients = new ClientItemsFactory().GetByIds(clientsIds);

                UserLogManager.Instance.AddMessageLog("SendDataToExternalServices.YandexMetric", UserActionType.Action, $"selected: {requests.Count()}", "", "", "");

                foreach (var request in requests)
                {
                    try
                    {
                        // The lookup gives null when the request's client was not loaded, and that
                        // null is passed to AddOrder as it is.
                        var client = clients.FirstOrDefault(x => x.ItemID == request.ClientId);
                        Integration.YandexMetric.Manager.AddOrder(request, client);

                        // The flag is cleared only after AddOrder returns without throwing; if
                        // Update fails, the throw goes to the catch, which logs it and moves on to
                        // the next request.
                        request.NeedUploadedToExternalSystem2 = false;
                        if (!request.DBItem.Update())
                            throw new Exception("ошибка сохранения заявки");
                    }
                    catch (Exception e)
                    {
                        UserLogManager.Instance.AddErrorLog("ошибка отправки заявки в Яндекс.Метрика", e, request.ItemID.ToString());

                        // A 400 Bad Request message ends the whole Yandex loop, so the remaining
                        // requests keep their flag for the next run; any other error skips only
                        // the current request.
                        if (e.Message.Contains("The remote server returned an error: (400) Bad Request"))
                            break;
                    }
                }
            }, out ex);

            Exception eex;
            ExceptionsEater.TryCallDefault(() =>
            {
                if (Integration.Config.Modules_MangoCalltracking_Enabled != "1")
                    return;

                if (!DRADELIN.Services.Mango.Processor.ConfigReady())
                    return;

                // Called with only the type list, unlike the Yandex call, which also names its own
                // flag.
                var requests = factory.GetRequestsForExternalServices(listDealTypeForRequests);

                if (requests.Count() == 0)
                    return;

                UserLogManager.Instance.AddMessageLog("SendDataToExternalServices.Mango", UserActionType.Action, $"selected: {requests.Count()}", "", "", "");

                var chunks = requests.ToList().SplitArray(20);

                foreach (var chunk in chunks)
                {
                    try
                    {
                        var deals = new List<DRADELIN.Services.Mango.Models.Deal>();

                        foreach (var request in chunk)
                        {
                            // The profit is 0 unless the registration key matches the literal
                            // below and FilialId is 78. For example, a request with FilialId 77
                            // under that key sends 0.
                            decimal dealProfit = 0;

                            if (Base.Config.RegKey == "31913a04-23cf-487e-b9da-f974d8d498c1")
                            {
                                if (request.FilialId == 78)
                                    dealProfit = request.DealProfit;
                            }

                            var dealFull = Integration.Mango.GetDeal(request, dealProfit);
                            deals.Add(dealFull);
                        }

                        // One call sends the whole chunk, so if it throws, no flag in the chunk is
                        // cleared and the whole chunk is tried again on the next run.
                        Integration.Mango.AddDeals(deals);

                        if (!roistatRuns && !smartAnalyticsRuns)
                            foreach (var request in chunk)
                            {
                                request.NeedUploadedToExternalSystem = false;
                                // A failed save throws into the catch, which leaves the rest of
                                // the chunk flagged in the database.
                                if (!request.DBItem.Update())
                                    throw new Exception("ошибка обновления статуса заявки");
                            }
                    }
                    catch (Exception e)
                    {
                        UserLogManager.Instance.AddErrorLog("SendDataToExternalServices", "Ошибка отправки данных во внешние сервисы: localError", e.Message);

                        // An error message containing "429" ends the Mango loop; any other error
                        // moves on to the next chunk.
                        if (e.Message.Contains("429"))
                            break;//подождём до следующего запуска
                    }
                }

            }, out eex);

            Exception excRoistat;
            ExceptionsEater.TryCallDefault(() =>
            {
                if (Integration.Config.Modules_Roistat_Enabled != "1")
                    return;

                if (!DRADELIN.Services.Roistat.Processor.RoistatConfigReady())
                    return;

                var requests = factory.GetRequestsForExternalServices(listDealTypeForRequests);

                if (requests.Count() == 0)
                    return;

                var clientsIds = requests.Select(x => x.ClientId).ToList();
                var clients = new ClientItemsFactory().GetByIds(clientsIds);

                UserLogManager.Instance.AddMessageLog("SendDataToExternalServices.Roistat", UserActionType.Action, $"selected: {requests.Count()}", "", "", "");

                var chunks = requests.ToList().SplitArray(20);

                foreach (var chunk in chunks)
                {
                    try
                    {
                        var orders = new List<OrderInfo>();
                        var clientsInfo = new List<DRADELIN.Services.Roistat.ClientInfo>();

                        foreach (var request in chunk)
                        {
                            // Same profit rule as the Mango block: only FilialId 78 under the
                            // matching key sends DealProfit, and every other request sends 0.
                            decimal dealProfit = 0;

                            if (Base.Config.RegKey == "31913a04-23cf-487e-b9da-f974d8d498c1")
                            {
                                if (request.FilialId == 78)
                                    dealProfit = request.DealProfit;
                            }

                            // Every order is built with RequestWorkingState.Unknown.
                            var order = Integration.Roistat.GetOrderInfo(request, RequestWorkingState.Unknown, dealProfit);
                            orders.Add(order);

                            var client = clients.FirstOrDefault(x => x.ItemID == request.ClientId);
                            // A request whose client was not loaded still sends its order, but no
                            // client info is added for it.
                            if (client != null)
                            {
                                var clinetInfoRoistat = Integration.Roistat.GetClientInfo(client);
                                clientsInfo.Add(clinetInfoRoistat);
                            }
                        }

                        // Clients are sent before orders for each chunk, and if AddClients throws,
                        // the orders of that chunk are not sent.
                        Integration.Roistat.AddClients(clientsInfo);
                        Integration.Roistat.AddOrders(orders);

                        if (!smartAnalyticsRuns)
                            foreach (var request in chunk)
                            {
                                request.NeedUploadedToExternalSystem = false;
                                // The result of Update is not checked here, so the loop always
                                // goes through the whole chunk.
                                request.DBItem.Update();
                            }
                    }
                    catch (Exception e)
                    {
                        UserLogManager.Instance.AddErrorLog("SendDataToExternalServices", "Ошибка отправки данных во внешние сервисы: localError", e.Message);

                        // Any other error text skips only the current chunk and carries on with
                        // the next one.
                        if (e.Message.Contains("Превышен лимит запросов"))
                            break;//подождём до следующего запуска
                    }
                }
            }, out excRoistat);

            Exception excSmartAnalytics;
            ExceptionsEater.TryCallDefault(() =>
            {
                if (Integration.Config.Modules_SmartAnalytics_Enabled != "1")
                    return;

                if (!DRADELIN.Services.SmartAnalytics.Processor.SmartAnalyticsConfigReady())
                    return;

                var requests = factory.GetRequestsForExternalServices(listDealTypeForRequests);

                if (requests.Count() == 0)
                    return;

                var clientsIds = requests.Select(x => x.ClientId).ToList();
                var clients = new ClientItemsFactory().GetByIds(clientsIds);

                UserLogManager.Instance.AddMessageLog("SendDataToExternalServices.SmartAnalytics", UserActionType.Action, $"selected: {requests.Count()}", "", "", "");

                var chunks = requests.ToList().SplitArray(20);

                foreach (var chunk in chunks)
                {
                    try
                    {
                        var deals = new List<DRADELIN.Services.SmartAnalytics.Lead>();
                        var contacts = new List<DRADELIN.Services.SmartAnalytics.Contact>();

                        foreach (var request in chunk)
                        {
                            try
                            {
                                decimal dealProfit = 0;

                                // This rule differs from the other blocks. Under the matching key
                                // only FilialId 78 sends DealProfit, and every other request sends
                                // 0. Under any other key, every request sends its DealProfit.
                                if (Base.Config.RegKey == "31913a04-23cf-487e-b9da-f974d8d498c1")
                                {
                                    if (request.FilialId == 78)
                                        dealProfit = request.DealProfit;
                                }
                                else
                                {
                                    dealProfit = request.DealProfit;
                                }

                                // The deal is built from DealSum and the chosen profit; the "as"
                                // cast gives null if GetDeal returns something other than a Lead.
                                var order = Integration.SmartAnalytics.GetDeal<DRADELIN.Services.SmartAnalytics.Lead>(request, request.DealSum, dealProfit) as DRADELIN.Services.SmartAnalytics.Lead;
                                deals.Add(order);

                                var client = clients.FirstOrDefault(x => x.ItemID == request.ClientId);
                                if (client != null)
                                {
                                    var clinetInfoRoistat = Integration.SmartAnalytics.GetContact(client);
                                    contacts.Add(clinetInfoRoistat);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // Deals and contacts of the chunk go out in a single upload.
                        Integration.SmartAnalytics.UploadDeals<DRADELIN.Services.SmartAnalytics.Lead>(deals, contacts);

                        // Clears the flag for every request in the chunk, including any that the
                        // inner catch left out of the upload.
                        foreach (var request in chunk)
                        {
                            request.NeedUploadedToExternalSystem = false;
                            request.DBItem.Update();
                        }
                    }
                    catch (Exception e)
                    {
                        UserLogManager.Instance.AddErrorLog("SendDataToExternalServices", "Ошибка отправки данных во внешние сервисы: localError", e.Message);

                        if (e.Message.Contains("Превышен лимит запросов"))
                            break;//подождём до следующего запуска
                    }
                }
            }, out excSmartAnalytics);

            // The errors are logged in the order Roistat, Mango, SmartAnalytics, Yandex, which is
            // not the order the blocks ran in.
            if (excRoistat != null)
                UserLogManager.Instance.AddErrorLog("SendDataToExternalServices", "Ошибка отправки данных во внешние сервисы: Roistat", excRoistat.Message);

            if (eex != null)
                UserLogManager.Instance.AddErrorLog("SendDataToExternalServices", "Ошибка отправки данных во внешние сервисы: Mango", eex.Message);

            if (excSmartAnalytics != null)
                UserLogManager.Instance.AddErrorLog("SendDataToExternalServices", "Ошибка отправки данных во внешние сервисы: SmartAnalytics", excSmartAnalytics.Message);

            if (ex != null)
                UserLogManager.Instance.AddErrorLog("SendDataToExternalServices", "Ошибка отправки данных во внешние сервисы: Yandex", ex.Message);
        }
    }
}
