/*
 * Turns an incoming request (a JSON string or an already built InputRequest) into a stored Request
 * linked to a client, then notifies staff and the client. AddRequest validates the input and
 * resolves the filial and phone. Inside one transaction it then creates the request, finds or
 * creates the client, fills sales-step fields, UTM and location data, and saves. After saving it
 * adds feed events, hands image downloads to an independent task, and may send SMS and Telegram
 * messages. GetLocationInfo and RenderSmsText serve that path, while UploadImagesAsync runs later,
 * outside the transaction, and attaches downloaded images to the request's feed.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Enums;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Tasks;
using DRADELIN.Base.Events;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Modules.Configs.Requests;
using DRADELIN.Base.Modules.Configs.Smses;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Smses;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.Utils;
using DRADELIN.Images.Dom;
using DRADELIN.Images.Web;
using DRADELIN.Phone;
using DRADELIN.Services.Telegram;
using DRADELIN.Base.UserLogs;
using Newtonsoft.Json;
using OBBELOR.Libs;

namespace DRADELIN.Base.WebHelpers.Requests
{
    /// <summary>
    /// Holds only static methods; the data they share comes from static configuration buffers and
    /// singletons.
    /// </summary>
    public class Methods
    {
        /// <summary>
        /// Exceptions in the body are caught by ExceptionsEater.TryCallDefault; when it reports
        /// failure, the message goes to outError and the whole input is logged, so outError is
        /// empty only on success. The request variable is set as soon as the record is created, so
        /// a failure after that point returns that object along with a non-empty outError. Example:
        /// a JSON string with DealTypeId 0 gives a null request and an outError that names code 0.
        /// </summary>
        public static Request AddRequest(object inputObj, string ipAddress, ObjectCreationMethods creationMethod, IDbTransaction transaction, out string outError)
        {
            outError = "";
            Request request = null;

            Exception subEx;
            if (!ExceptionsEater.TryCallDefault(() =>
            {
                // originalInput keeps the text for the audit log below, either as received or
                // re-serialized from the object.
                string originalInput = "";
                InputRequest input = null;
                if (inputObj is string originalInputString)
                {
                    originalInput = originalInputString;

                    // Deserializing can return null, for example for the JSON literal null; that
                    // case is rejected after the log entry is written.
                    input = (InputRequest) JsonConvert.DeserializeObject(originalInputString, typeof(InputRequest), Config.JsonDateFormatSettings);
                }
                else if (inputObj is InputRequest inputRequest)
                {
                    // Serializing with the same date settings makes the logged text look like what
                    // a JSON client would have sent.
                    originalInput = JsonConvert.SerializeObject(inputObj, Config.JsonDateFormatSettings);
                    input = inputRequest;
                }
                else
                {
                    throw new Exception("недопустимый тип объекта inputObj, ожидается string или InputRequest");
                }

                // The audit entry is written before any validation, so rejected inputs are still
                // logged.
                UserLogManager.Instance.AddMessageLog("новая заявка через API", UserActionType.Action, "", originalInput, ipAddress);

                if (input == null)
                {
                    throw new SimpleErrorMessageException("json convert fail");
                }

                // The deal type must be positive and present in the buffer, because its sales
                // steps are copied into the request later.
                if (input.DealTypeId <= 0 || !DRADELIN.Base.Requests.Config.DealTypesBuffer.ContainsKey(input.DealTypeId))
                {
                    throw new SimpleErrorMessageException($"DealTypeId с кодом {input.DealTypeId} не найдено");
                }

                // A city name is used only when no filial id was given; the comparison is trimmed
                // and case-insensitive, and the first matching filial wins, so " North " matches a
                // filial whose City is "north".
                if (input.FilialId <= 0 && !string.IsNullOrEmpty(input.FilialCity))
                {
                    var filialCity = input.FilialCity.ToLower().Trim();
                    foreach (var filial in Filials.Config.FilialsBuffer.Values)
                    {
                        if (filial.City.ToLower().Trim() == filialCity)
                        {
                            input.FilialId = filial.ID;
                            break;
                        }
                    }
                }

                // After the optional city lookup, an unknown or still unset filial id aborts the
                // whole request.
                if (!Filials.Config.FilialsBuffer.ContainsKey(input.FilialId))
                {
                    throw new Exception(string.Format("указанный филиал ({0}) не существует в конфигурации", input.FilialId));
                }

                PhoneInfo phoneInfo = null;
                // The phone is checked before any database write, so an invalid number fails
                // early; International comes from the second item of the parse result and is false
                // when parsing returns null.
                if (!string.IsNullOrEmpty(input.ClientPhone))
                {
                    phoneInfo = new PhoneInfo
                    {
                        Title = "Основной",
                        OriginalPhone = input.ClientPhone,
                        International = PhoneNumberUtils.ParseNumber(input.ClientPhone)?.Item2 ?? false,
                        Comment = "Добавление заявки с сайта"
                    };
                    if (!phoneInfo.IsValid)
                    {
                        throw new SimpleErrorMessageException("client phone is not valid");
                    }
                }

                // At least one contact channel is required: a valid phone, a mail or a Telegram
                // account.
                if (phoneInfo == null && string.IsNullOrEmpty(input.ClientMail) && string.IsNullOrEmpty(input.TelegramAccount))
                {
                    throw new Exception("персональные данные клиента не заданы. для продолжения операци");
                }

                // Everything in this lambda uses the transaction t that
                // TransactionHelper.InTransaction supplies from the caller's transaction, so the
                // request, client and SMS task writes share one transaction.
                TransactionHelper.InTransaction(t =>
                {

                    ClientInfo currentClient = null;

                    // The record is created first; later steps refer to its RequestId and ItemID.
                    request = new RequestItemsFactory().AddRequest(t);
                    request.RequestCreationMethod = creationMethod;
                    request.InitBigDataItem(t);
                    // A clone of the deal type's sales steps is set, rather than the buffered
                    // instance itself.
                    request.SetSalesSteps(DRADELIN.Base.Requests.Config.DealTypesBuffer[input.DealTypeId].SalesSteps.CloneInfo());
                    request.DealTypeId = input.DealTypeId;
                    // ClientFIO starts as the submitted name and is replaced by the client's
                    // display name once a client is found or created.
                    request.ClientFIO = input.ClientName;

                    Classes.Phones requestPhones = new Classes.Phones();

                    if (phoneInfo != null)
                    {
                        requestPhones.Add(phoneInfo);
                    }

                    // Without a client id, a client is looked up by the cleared phone, mail and
                    // Telegram account, with an empty string standing for a missing phone. Only
                    // when that returns null is a new client created, with the request's phones
                    // and ivNeedLogClientEvent set.
                    if (input.ClientId <= 0)
                    {
                        currentClient = ClientItemsFactory.GetLastClientByClearingPrimaryPhoneNumber(phoneInfo?.ClearingPhone ?? "", input.ClientMail, input.TelegramAccount, t);
                        if (currentClient == null)
                        {
                            currentClient = ClientItemsFactory.CreateClientInfo(input.ClientName, requestPhones, input.ClientMail, input.TelegramAccount, "", "", ivNeedLogClientEvent: true, transaction: t);
                        }
                    }
                    else
                    {
                        // With an explicit client id the client is loaded directly; if that
                        // returns null, the request stays unlinked and keeps the submitted name.
                        currentClient = new ClientItemsFactory().GetById(input.ClientId, t);
                    }

                    if (currentClient != null)
                    {
                        request.ClientId = currentClient.ID;
                        request.ClientFIO = currentClient.DisplayName;
                    }

                    request.Phones = requestPhones;
                    // Holds the cleared form of the submitted phone, or an empty string when only
                    // mail or Telegram was given.
                    request.SourcePhoneClearingNumber = phoneInfo?.ClearingPhone ?? "";
                    request.ReminderTime = DateTime.UtcNow;
                    request.PartnerId = CommonTools.GetLong(input.PartnerCode);
                    request.Source = input.Source ?? "";
                    request.SourceDetail = input.SourceDetails ?? "";

                    var steps = request.GetSalesSteps(t);

                    if (input.Fields != null)
                    {
                        foreach (var one in input.Fields)
                        {
                            // Each entry of Fields is written into the sales steps by its key;
                            // strings are stored as they are and any other value as JSON, so 5
                            // becomes "5" and a list of 1 and 2 becomes "[1,2]".
                            steps.SetStepValue(one.Key, (one.Value as string) ?? JsonConvert.SerializeObject(one.Value, Config.JsonDateFormatSettings));
                        }
                    }


                    // Null UTM and source values become empty strings, so these stored fields are
                    // never null.
                    request.Utm_source = input.Utm_source ?? "";
                    request.Utm_medium = input.Utm_medium ?? "";
                    request.Utm_campaign = input.Utm_campaign ?? "";
                    request.Utm_term = input.Utm_term ?? "";
                    request.Utm_content = input.Utm_content ?? "";

                    //старая интерпретация
                    request.Utm_device_type = input.Utm_device_type ?? "";
                    request.Utm_position_type = input.Utm_position_type ?? "";
                    request.Utm_region_name = input.Utm_region_name ?? "";
                    //новая интерпретация
                    request.RequestOtherFields.AdvertClientId_1 = input.AdvertClientId_1 ?? "";
                    request.RequestOtherFields.AdvertClientId_2 = input.AdvertClientId_2 ?? "";
                    request.RequestOtherFields.RefUrl = input.RefUrl ?? "";
                    request.RequestOtherFields.PledgeItem = input.PledgeItem ?? "";

                    // When no explicit source was sent, utm_source becomes the source: Source null
                    // and Utm_source "ads" gives Source "ads".
                    if (string.IsNullOrEmpty(request.Source) && !string.IsNullOrEmpty(request.Utm_source))
                    {
                        request.Source = request.Utm_source;
                    }


                    request.SessionId = input.SessionId ?? "";

                    // A positive filial id is used directly; otherwise the first key of the filial
                    // buffer is taken.
                    if (0 < input.FilialId)
                    {
                        request.FilialId = input.FilialId;
                    }
                    else if (0 < Filials.Config.FilialsBuffer.Count)
                    {
                        request.FilialId = Filials.Config.FilialsBuffer.First().Key;
                    }
                    // The location lookup may call an external region service; its failures are
                    // logged inside GetLocationInfo and do not abort the request.
                    request.LocationInfo = GetLocationInfo(input);
                    request.ProposedPromoCode = input.PromoCode;

                    // The proposed promo code is recorded in the client's history under this
                    // request's id, and the client is saved in the same transaction.
                    if (currentClient != null)
                    {
                        currentClient.PromocodeUpdateHistory(request.ProposedPromoCode, true, -1, request.RequestId);
                        new ClientItemsFactory().SimpleUpdate(currentClient, t);
                    }

                    // Runs before the saves below, so any request fields the strategy helper sets
                    // from the input and client are included in them.
                    StrategyHelper.Instance.SetRequestFieldsStrategy(request, input, currentClient, t);

                    // Additional filials are deduplicated, the main filial is appended, and every
                    // id must exist in the buffer. They are stored as hash-wrapped tokens: input
                    // 3, 3, 5 with main filial 7 gives "#3##5##7#". An empty list leaves
                    // AdditionalFilials untouched.
                    var additionalFilials = input.AdditionalFilials.Distinct().ToList();
                    if (additionalFilials.Count > 0)
                    {
                        if (!additionalFilials.Contains(request.FilialId))
                            additionalFilials.Add(request.FilialId);

                        foreach (long filialId in additionalFilials)
                        {
                            if (!Filials.Config.FilialsBuffer.ContainsKey(filialId))
                                throw new SimpleErrorMessageException("некорректный идентификатор дополнительного филиала");
                        }
                        request.AdditionalFilials = $"#{string.Join("##", additionalFilials)}#";
                    }
                    request.RequestOtherFields = request.RequestOtherFields;

                    // The big-data part is written before the main record; a false result from
                    // Update throws, which ends the lambda and is reported through outError.
                    request.UpdateBigData(t, false);

                    if (!request.Update(t))
                    {
                        throw new SimpleErrorMessageException("update request fail");
                    }

                    // A new-item notification is sent only when the request has at least one sales
                    // step; it goes to the custom user roles of the first step and to the
                    // request's available filials.
                    var step = request.GetSalesSteps(t)?.Steps?.FirstOrDefault();
                    if (step != null)
                    {
                        ClientSession.Instance.NotificationManager.UpdateEventNotification(
                            null,
                            request,
                            null,
                            "Заявка с сайта",
                            null,
                            request.AviableFiliaslIds,
                            step.CustomUserRoles.ToList(),
                            notificationTime: null,
                            type: NotificationEventTypes.NewItem,
                            transaction: t);
                    }

                    // The feed comments for client name and client comment are best effort: a
                    // failed AddEvent is logged with its exception, and the request is still
                    // created.
                    Exception exceptionInTransaction = null;
                    if (!string.IsNullOrEmpty(input.ClientName))
                    {
                        if (EventsFactory.AddEvent(0, BaseObjectTypes.Request, request.ItemID, EventSlaveObjectType.Comment, "", null, "", "", $"Имя клиента : {input.ClientName}", DateTime.Now, out exceptionInTransaction, true, t, false) == null)
                        {
                            UserLogManager.Instance.AddErrorLog("ошибка при создании заявки с сайта", exceptionInTransaction, "добавление в ленту имени клиента");
                        }
                    }
                    if (!string.IsNullOrEmpty(input.ClientComment))
                    {
                        if (EventsFactory.AddEvent(0, BaseObjectTypes.Request, request.ItemID, EventSlaveObjectType.Comment, "", null, "", "комментарий клиента", input.ClientComment, DateTime.Now, out exceptionInTransaction, true, t, false) == null)
                        {
                            UserLogManager.Instance.AddErrorLog("ошибка при создании заявки с сайта", exceptionInTransaction, "добавление в ленту комментария клиента");
                        }
                    }

                    // Image downloads go to an independent task that is not awaited; it gets no
                    // transaction and only the request's ItemID, so the request is saved whatever
                    // the downloads do.
                    if (input.ExternalImages != null && 0 < input.ExternalImages.Count)
                    {
                        IndependentTaskRunner.Instance.ProcessTask(() => UploadImagesAsync(input.ExternalImages, request.ItemID, null, CancellationToken.None));
                    }

                    // Called only after the request and its feed comments have been written, so
                    // the request reaches external services in its final form.
                    RequestUtils.SendObjectToExternalServices(request, currentClient);


                    // The client SMS, the filial notification SMS and the Telegram message are all
                    // nested inside this check, so none of them is sent while SMS is disabled or
                    // not configured.
                    if (SmsesConfig.Instance != null && SmsesConfig.Instance.Enabled)
                    {
                        var smsTemplatesManager = Smses.Templates.SmsTemplatesManager.Instance;
                        // The filial is read again by the request's FilialId as it stands after
                        // the strategy step.
                        Filial filial = null;
                        if (Filials.Config.FilialsBuffer.ContainsKey(request.FilialId))
                            filial = Filials.Config.FilialsBuffer[request.FilialId];

                        // The client SMS needs auto-SMS enabled for the filial, a submitted phone,
                        // and the first client template whose params are ClientTemplateParams with
                        // OnAR set; if any of these is missing, nothing is sent.
                        if (filial != null && !filial.AdditionalSettings.DisableAutoSms)
                        {
                            if (phoneInfo != null)
                            {

                                var smsClientTemplate = smsTemplatesManager?.GetTemplatesForClient()?.FirstOrDefault(x =>
                                    x.Params != null && x.Params is Smses.Templates.ClientTemplateParams pars && pars.OnAR);

                                if (smsClientTemplate != null)
                                {
                                    string smsText = "";
                                    // The text is rendered from the template with the client's
                                    // name parts and the filial, inside the same transaction.
                                    smsText = smsTemplatesManager.RenderSmsText(currentClient, currentClient.FIO.FirstName, currentClient.FIO.MiddleName, currentClient.FIO.Gender, filial, null, null, 0, smsClientTemplate.TemplateText, false, true, t);

                                    // The task is created for the cleared phone number and sent at
                                    // once; a null task is skipped.
                                    var newTask = new SmsTaskItemsFactory()
                                        .AddTask(-1, "system", filial.ID,
                                            filial.ID, -1, phoneInfo.ClearingPhone,
                                            smsText, currentClient.ID,
                                            currentClient.DisplayShortName, -1,
                                            Smses.SmsTaskTypes.Event, -1, t);
                                    newTask?.SendSms(t);
                                }
                            }
                        }

                        // The filial notification goes to the filial's own SmsNotificationNumber
                        // and uses the same summary text as the Telegram message.
                        if (SmsesConfig.Instance.SendFilialNotificationForNewRequest)
                        {
                            if (filial != null && !string.IsNullOrEmpty(filial.AdditionalSettings.SmsNotificationNumber))
                            {
                                string smsText = RenderSmsText(filial, input, phoneInfo, input.ClientMail, input.TelegramAccount, request, currentClient);

                                new SmsTaskItemsFactory()
                                    .AddTask(-1, "system", filial.ID,
                                        filial.ID, -1,
                                        filial.AdditionalSettings.SmsNotificationNumber,
                                        smsText, -1,
                                        "", -1, Smses.SmsTaskTypes.Event, -1, t)?.SendSms(t);
                            }
                        }

                        // Telegram needs the config flag, a resolved filial, and settings that the
                        // service reports as valid.
                        if (RequestsConfig.Instance != null && RequestsConfig.Instance.SendInfoByNewRequestToTelegram && filial != null)
                        {
                            var service = new TelegramService(
                                RequestsConfig.Instance.SendInfoByNewRequestToTelegram_BotName,
                                RequestsConfig.Instance.SendInfoByNewRequestToTelegram_BotKey,
                                RequestsConfig.Instance.SendInfoByNewRequestToTelegram_ChatId);
                            if (service.IsSettingsValid)
                            {
                                string smsText = RenderSmsText(filial, input, phoneInfo, input.ClientMail, input.TelegramAccount, request, currentClient);
                                string originalRequest = "";
                                string originalResponse = "";
                                string originalError = "";

                                // Send failures are caught and logged with the raw request,
                                // response and error text, so a Telegram problem does not abort
                                // the transaction.
                                bool responce = ExceptionsEater.TryCallDefault(() =>
                                {
                                    service.SendMessage(smsText, out originalRequest, out originalResponse, out originalError);
                                }, out Exception ex);
                                if (ex != null)
                                {
                                    UserLogManager.Instance.AddErrorLog("Ошибка отправки заявки в Телеграм", ex, "оригинальный запрос: " + originalRequest + System.Environment.NewLine + System.Environment.NewLine + "оригинальный ответ: " + originalResponse + System.Environment.NewLine + System.Environment.NewLine + "оригинальная ошибка: " + originalError, ipAddress);
                                }
                            }
                        }
                    }


                }, transaction);

            }, out subEx))
            {
                // Only the message reaches the caller; the full exception goes to the error log
                // together with the serialized input and the caller IP.
                outError = subEx.Message;
                UserLogManager.Instance.AddErrorLog("Ошибка добавления заявки", subEx, JsonConvert.SerializeObject(inputObj), ipAddress, false);
            }

            return request;
        }

        /// <summary>
        /// Builds location data from the city and time zone in the input, then replaces it with
        /// data from the region service when that service knows the city. A CityTimeZone of -100
        /// means no time zone, so RegionTz becomes null.
        /// </summary>
        private static LocationInfo GetLocationInfo(InputRequest input)
        {
            LocationInfo locationInfo = new LocationInfo()
            {
                City = input.City,
                RegionTz = input.CityTimeZone != -100 ? (int?)input.CityTimeZone : null,
            };

            // With no city there is no service call, and the input time zone is kept.
            if (!string.IsNullOrEmpty(locationInfo.City))
            {
                Exception exception;
                ExceptionsEater.TryCallDefault(() =>
                {
                    // A null result becomes an exception whose message names the service URL and
                    // the returned error, or a no-response note when the error is empty.
                    var cityData = Services.RegionBelvoRo.Api.GetFullData(out var error, "", "", locationInfo.City);
                    if (cityData == null)
                        throw new Exception($"Произошла ошибка при обращении к сервису {Services.RegionBelvoRo.Config.ApiUrl}: " + (string.IsNullOrEmpty(error) ? "Нет ответа от сервера" : error));

                    // When the city is found, the whole object is replaced, so the input time zone
                    // gives way to the service's region time zone; when it is not found, the input
                    // values stay.
                    if (cityData.TryGetCity(locationInfo.City, out var cityInfo))
                    {
                        locationInfo = new LocationInfo()
                        {
                            SubjectName = cityInfo.Region.Subject.subjectName,
                            SubjectCode = cityInfo.Region.Subject.subjectCode,
                            RegionName = cityInfo.Region.regionName,
                            RegionCode = cityInfo.Region.regionCode,
                            RegionTz = cityInfo.Region.regionTz,
                            City = cityInfo.CityName,
                        };
                    }
                }, out exception);
                // Service errors are only logged; the caller still gets the location built from
                // the input.
                if (exception != null)
                {
                    UserLogManager.Instance.AddErrorLog("region.belvoro.example", exception, "");
                }
            }

            return locationInfo;
        }

        /// <summary>
        /// Builds a one-line, comma-separated summary for staff: name, contact, source, filial
        /// title, non-empty sales-step summary values, and the request number last. Example: input
        /// name "Ann", client "Anna Smith", mail only, source "site", filial "Center", request 42,
        /// no summary values gives "Ann (Anna Smith)", then the mail, "site", "Center" and "N42".
        /// </summary>
        private static string RenderSmsText(Filial filial, InputRequest input, PhoneInfo phoneInfo, string email, string telegramAccount, Request request, ClientInfo client)
        {
            string smsText = "";

            // The client's display name is added in parentheses only when it differs from the
            // submitted name after trimming and ignoring case.
            if ((input.ClientName ?? "").Trim().ToLower() != client.DisplayName.Trim().ToLower())
            {
                smsText = input.ClientName + $" ({client.DisplayName})";
            }
            else
            {
                smsText = input.ClientName;
            }

            // The contact falls back from the formatted phone to the mail, then to the Telegram
            // account; if all are empty, an empty item still appears between the commas.
            string phone = phoneInfo?.FormattedPhoneForRecall;
            if (string.IsNullOrEmpty(phone) && !string.IsNullOrEmpty(email))
            {
                phone = email;
            }
            if (string.IsNullOrEmpty(phone) && !string.IsNullOrEmpty(telegramAccount))
            {
                phone = telegramAccount;
            }

            smsText += ", " + phone;
            if (!string.IsNullOrEmpty(request.Source))
            {
                smsText += ", " + request.Source;
            }
            smsText += ", " + filial.Title;

            // The sales steps are read without a transaction, and their summary is reset before
            // SummaryFields is read.
            var steps = request.GetSalesSteps(null);
            steps.ResetSummaryInfo();
            foreach (var one in steps.SummaryFields)
            {
                if (!string.IsNullOrEmpty(one.Value))
                {
                    smsText += ", " + one.Value;
                }
            }

            smsText += $", N{request.ItemID}";
            return smsText;
        }

        /// <summary>
        /// Downloads each link, uploads the image under one fresh container id, and then adds a
        /// single feed event to the request listing the images. A failed link is skipped and
        /// marked, and the event text then lists the original links. Errors while adding the event
        /// are caught and logged with the request id.
        /// </summary>
        private static async Task UploadImagesAsync(IEnumerable<string> links, long requestId, IDbTransaction transaction, CancellationToken ct)
        {
            if (links == null)
                throw new ArgumentNullException(nameof(links));

            var list = links.ToList();
            // fail becomes true if any one link fails; a bad link does not stop the others.
            bool fail = false;

            // A new GUID groups this batch of images under the request object type.
            var container = new XImagesContainer()
            {
                ObjectType = BaseObjectTypes.Request.ToStringEx(),
                ObjectId = Guid.NewGuid().ToString()
            };

            foreach (var link in list)
            {
                var dFail = await ExceptionsEater.TryCallDefaultAsync(async c =>
                {
                    // The last path segment is the name passed to the uploader: a link ending in
                    // "/img/a.jpg" gives "a.jpg". A link that ends with a slash gives an empty
                    // segment and is rejected.
                    var wc = link?.Split('/')?.LastOrDefault();
                    if (string.IsNullOrEmpty(wc))
                        throw new SimpleErrorMessageException("1");

                    // Only absolute http or https links pass.
                    if (!Uri.TryCreate(link, UriKind.Absolute, out var linkUri)
                        || (linkUri.Scheme != Uri.UriSchemeHttp && linkUri.Scheme != Uri.UriSchemeHttps))
                        throw new SimpleErrorMessageException("2");
                    // ссылки на адреса локальной и внутренней сети не загружаются
                    foreach (var address in await Dns.GetHostAddressesAsync(linkUri.DnsSafeHost))
                    {
                        // IPv4-mapped IPv6 addresses are converted so they go through the IPv4
                        // checks; every resolved address is checked, and one blocked address
                        // rejects the link.
                        var b = (address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address).GetAddressBytes();
                        // For IPv4 it blocks 0/8, 10/8, 127/8, 169.254/16, 172.16/12 and
                        // 192.168/16. For 172 the high nibble of the second byte must be 1, so
                        // 172.20 (0x14) is blocked and 172.32 (0x20) is not. For IPv6 it blocks
                        // loopback, link-local, site-local, fc00::/7 (first byte fc or fd) and the
                        // unspecified address.
                        if (b.Length == 4 ? b[0] == 0 || b[0] == 10 || b[0] == 127 || (b[0] == 169 && b[1] == 254) || (b[0] == 172 && (b[1] & 0xf0) == 16) || (b[0] == 192 && b[1] == 168)
                            : IPAddress.IsLoopback(address) || address.IsIPv6LinkLocal || address.IsIPv6SiteLocal || (b[0] & 0xfe) == 0xfc || address.Equals(IPAddress.IPv6Any))
                            throw new SimpleErrorMessageException("2");
                    }

                    byte[] data;
                    using (WebClient wClient = new WebClient())
                    {
                        // The whole file is held in memory before it is uploaded.
                        data = await wClient.DownloadDataTaskAsync(linkUri);
                    }

                    var ms = new MemoryStream(data);
                    using (ms)
                    {
                        var image = await Uploader.UploadImageAsync(DbInfo.GetValue("AZ", "regKey"), container.ObjectType, container.ObjectId, ms, wc, false, ct);
                        // A null image from the uploader counts as a failure for this link.
                        if (image == null)
                            throw new SimpleErrorMessageException("3");
                        container.AddImage(image);
                    }
                }, ct);

                // dFail is non-null when the call for this link failed.
                if (dFail != null)
                    fail = true;
            }

            try
            {
                // If any link failed, the message includes every original link, not only the
                // failed ones.
                string messageText = fail ? "Заявка с сайта, не все картинки удалось добавить. Оригинальные ссылки" + Environment.NewLine + string.Join(Environment.NewLine, list) : "Заявка с сайта";
                ImagesMessage message = new ImagesMessage
                {
                    MessageText = messageText,
                    Images = container.Images.ToList()
                };
                // The event is added with the given transaction, which AddRequest passes as null.
                if (EventsFactory.AddEvent(0,
                        BaseObjectTypes.Request,
                        requestId,
                        EventSlaveObjectType.JSonImagesMessage,
                        "",
                        "",
                        JsonConvert.SerializeObject(message), DateTime.Now,
                        out Exception eventException,
                        transaction) == null)
                {
                    // A null result from AddEvent becomes an exception, either the one AddEvent
                    // returned or a generic one, so the catch below logs it with the request id.
                    if (eventException != null)
                        throw eventException;

                    throw new Exception("неизвестная ошибка добавления изображений в ленту");
                }
            }
            catch (Exception ex)
            {
                UserLogManager.Instance.AddErrorLog("ошибка при загрузке изображений", ex, "добавление в ленту изображений: " + requestId);
            }
        }
    }
}
