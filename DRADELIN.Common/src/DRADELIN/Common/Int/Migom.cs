/*
 * Links the back office to an outside HTTP service that supplies client data and issues cash
 * orders. The small DTO classes mirror the JSON the service sends and receives, and Migom does the
 * requests. Each request method builds its URL with BuildUrl, sends the call through SimpleRequest
 * and passes the reply to IsValidResponse, which accepts only a decoded status of 1. The data
 * payload is then decoded a second time by GetMigomClient or GetMigomOrders. GetClient fetches a
 * client by passport and then updates the matching local client or creates one in a transaction.
 * LinkDogovor, RollabkOperation and GetArgsNumbers act only on contracts with a non-empty
 * ExternalCode.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using OBBELOR.Libs;
using OBBELOR.Libs.SimpleHttp;
using System.Collections.Generic;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Utils;
using DRADELIN.Base.DaData;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Validator;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.PaymentCategories;
using static DRADELIN.Base.Filials.Config;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base;
using DRADELIN.Base.Print;
using DRADELIN.Base.Integration;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Services;
using DRADELIN.Base.Classes;
using System.Data.SqlClient;
using Passport = DRADELIN.Validator.Passport;
using Fio = DRADELIN.Base.Classes.Fio;

namespace DRADELIN.Common.Int
{
    /// <summary>
    /// Envelope of every reply from the service; IsValidResponse reads status and error from it,
    /// and the payload is in data.
    /// </summary>
    public class MigomResponse
    {
        /// <summary>
        /// Stays 0 when the reply has no status field, and IsValidResponse treats that as a
        /// failure, the same as any value other than 1.
        /// </summary>
        public int status = 0;
        /// <summary>
        /// Declared as object, so Newtonsoft leaves the payload as a JSON token; GetMigomClient and
        /// GetMigomOrders turn it back into text with ToString and decode it again into their own
        /// types.
        /// </summary>
        public object data = null;
        public string error = "";
    }

    /// <summary>
    /// Client record that the service returns as data for getClient. It must pass IsValid before
    /// UpdateClient copies it, because UpdateClient reads passport with no null check.
    /// </summary>
    public class MigomClient
    {
        /// <summary>
        /// Имя
        /// </summary>
        public string firstName = "";
        /// <summary>
        /// Фамилия
        /// </summary>
        public string lastName = "";
        /// <summary>
        /// Отчество
        /// </summary>
        public string middleName = "";
        /// <summary>
        /// Пол (0 - мужской. 1 - женский)
        /// </summary>
        public int gender = 0;
        /// <summary>
        /// Статус
        /// </summary>
        public int status;
        /// <summary>
        /// день рождения (дд.мм.гггг)
        /// </summary>
        public string birthday = "";
        /// <summary>
        /// Место рождения
        /// </summary>
        public string birthPlace = "";
        /// <summary>
        /// Место выбытия
        /// </summary>
        public string leavingPlace = "";
        /// <summary>
        /// Гражданство (1 - РФ)
        /// </summary>
        public string citizen = "";
        /// <summary>
        /// Телефон 1
        /// </summary>
        public string phone1 = "";
        /// <summary>
        /// Телефон 2
        /// </summary>
        public string phone2 = "";
        /// <summary>
        /// email
        /// </summary>
        public string mail = "";
        /// <summary>
        /// ИНН
        /// </summary>
        public string inn = "";
        /// <summary>
        /// СНИЛС
        /// </summary>
        public string snils = "";
        /// <summary>
        /// [DM_Send, DM_SendMail, DM_SendSMS]
        /// </summary>
        public List<string> DM_Documnets;
        /// <summary>
        /// Информация по паспорту клиента
        /// </summary>
        public MigomPassport passport;

        /// <summary>
        /// Проверяет на валидность объекты клиента
        /// </summary>
        /// <param name="error">результат валидации</param>
        /// <returns></returns>
        public bool IsValid(out string error)
        {
            // The checks stop at the first failure, so error holds one message at most. A missing
            // passport or a bad series or number leaves result false and skips the birthday check.
            bool result = true;
            error = "";
            if (passport != null) 
            {
                if (!Passport.RF.ValidateSeria(passport.series) || !Passport.RF.ValidateNumber(passport.number))
                {
                    result = false;
                    error = "серия или номер пасспорт указаны неверно";
                }
            } else
            {
                result = false;
                error = "объект passport не инциализирован";
            }
            if (result) 
            {
                // A birthday that CommonTools.GetDate cannot read comes back as
                // DateTime2.MinSystemDate, and that value counts as invalid. The passport
                // issueDate gets no such check here.
                if (CommonTools.GetDate(this.birthday) == DateTime2.MinSystemDate) 
                { 
                    result = false;
                    error = "дата рождения указана в неверном формате";
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Passport block inside MigomClient; UpdateClient copies every field of it to the local
    /// client, and issueDate goes through CommonTools.GetDate.
    /// </summary>
    public class MigomPassport
    {
        /// <summary>
        /// Серия, 4 символа
        /// </summary>
        public string series = "";
        /// <summary>
        /// Номер, 6 символов
        /// </summary>
        public string number = "";
        /// <summary>
        /// Дата выдачи
        /// </summary>
        public string issueDate = "";
        /// <summary>
        /// Орган, выдавший паспорт
        /// </summary>
        public string issuePlace = "";
        /// <summary>
        /// Код подразделения
        /// </summary>
        public string divisionNumber = "";
        /// <summary>
        /// Место прописки
        /// </summary>
        public string regPlace = "";
    }

    /// <summary>
    /// Passport of the signed-in user, read from that user's Seriya and Nomer alias properties.
    /// saveOrder receives it as JSON.
    /// </summary>
    public class MigomManager
    {
        /// <summary>
        /// Серия пасспорта менеджера
        /// </summary>
        public string passSeries = "";
        /// <summary>
        /// Номер пасспорта менеджера
        /// </summary>
        public string passNumber = "";
    }

    /// <summary>
    /// One cash line in a saveOrder request. GetArgsNumbers sets the type codes and fills cashValue
    /// with a pay's Sum as text.
    /// </summary>
    public class MigomDocument
    {
        /// <summary>
        /// docs.type (9 - на выдачу, 3 - на внесение)
        /// </summary>
        public string type = "";
        /// <summary>
        /// docs.cashValue - сумма
        /// </summary>
        public string cashValue = "";
        /// <summary>
        /// docs.description - описание операции
        /// </summary>
        public string description = "";
    }

    /// <summary>
    /// Parameter set for saveOrder. GetArgsNumbers fills it and flattens it into a form string with
    /// manager and docs as JSON; both start non-null so GetArgsNumbers can assign to manager and
    /// call docs.Add with no checks.
    /// </summary>
    public class MigomSaveOrderObject
    {
        /// <summary>
        /// РКО(Расходный кассовый ордер) - rko, ПКО(Приходный кассовый ордер) - pko
        /// </summary>
        public string orderType = "";
        /// <summary>
        /// возвращает ID операции DRADELIN
        /// </summary>
        public string XL_DocumentID = "";
        /// <summary>
        /// возвращает ID операции DM
        /// </summary>
        public string DM_DocumentID = "";
        /// <summary>
        /// Информация по менеджеру
        /// </summary>
        public MigomManager manager = new MigomManager();
        /// <summary>
        /// Дилер
        /// </summary>
        public string dealer = "";
        /// <summary>
        /// Документы
        /// </summary>
        public List<MigomDocument> docs = new List<MigomDocument>();
    }

    /// <summary>
    /// Keeps no state of its own; each request reads the API address and token again through
    /// BuildUrl. The request methods turn failures inside their try blocks into an out error string
    /// instead of an exception.
    /// </summary>
    public class Migom: IExternalServer
    {
        /// <summary>
        /// строит URL запроса с замещением токена
        /// </summary>
        /// <param name="function">имя функции</param>
        /// <param name="apiUrl">переопределенный url на сервер API</param>
        /// <param name="token">переопределенный токен</param>
        /// <returns></returns>
        protected string BuildUrl(string function, string apiUrl = "", string token = "")
        {
            // A null or empty argument falls back to the configured value, so Ping can test other
            // settings while the other methods pass nothing. Example: apiUrl "A/", function "ping"
            // and token "T" give "A/ping/T". No separator is added before function, so the
            // configured URL must already end with one.
            if (String.IsNullOrEmpty(apiUrl))
            {
                apiUrl = DRADELIN.Base.Integration.Config.Modules_BackOfficeSystem_ApiUrl;
            }
            if (String.IsNullOrEmpty(token))
            {
                token = DRADELIN.Base.Integration.Config.Modules_BackOfficeSystem_ApiToken;
            }
            return apiUrl + function + "/" + token;
        }

        /// <summary>
        /// проверяет связь с API сервером
        /// </summary>
        /// <param name="apiUrl">переопределенный url на сервер API</param>
        /// <param name="token">переопределенный токен</param>
        /// <param name="error">возвращает ошибку</param>
        /// <returns></returns>
        public bool Ping(string apiUrl, string token, out string error)
        {
            // Stays false unless the reply decodes with status 1.
            bool result = false;
            error = "";
            try
            {
                SimpleRequest request = new SimpleRequest(BuildUrl("ping", apiUrl, token));
                SimpleResponse response = request.Execute();

                MigomResponse res = null;

                // Only the status check matters here and the decoded reply is discarded; error
                // gets the server's message or a fixed message for the transport or decoding
                // failure.
                result = IsValidResponse(response, request, out res, out error);
            }
            catch (Exception ex)
            {
                // Exceptions from building or executing the request end up as their message, with
                // result false.
                result = false;
                error = ex.Message;
            }
            return result;
        }

        
        /// <summary>
        /// Возвращает данные о запросе к серверу и пытается декодировать данные запроса в объект MigomResponse
        /// </summary>
        /// <param name="response">ответ с данными</param>
        /// <param name="res">результат запроса</param>
        /// <param name="error">возвращает ошибку</param>
        /// <param name="request">запрос</param>
        /// <returns></returns>
        protected bool IsValidResponse(SimpleResponse response, SimpleRequest request, out MigomResponse res, out string error)
        {
            // Each failure has its own message: a null response (read as the server being
            // unreachable, with the request's OriginalError appended), an empty body, invalid
            // JSON, a null decoded object, or a status other than 1. res stays set when the status
            // is wrong, so a caller can still read it while the method returns false.
            error = "";
            res = null;
            bool result = false;
            if (response != null)
            {
                if (!String.IsNullOrEmpty(response.ResultHtml))
                {
                    try
                    {
                        res = (MigomResponse)JsonConvert.DeserializeObject(response.ResultHtml, typeof(MigomResponse));

                        if (res != null)
                        {
                            // Only status exactly 1 is success. A reply with no status field keeps
                            // the default 0 and fails.
                            if (res.status == 1) 
                            {
                                result = true;
                            } else
                            {
                                // The server's own error text is used when present; the fixed
                                // message applies only when the server sent none.
                                if (!String.IsNullOrEmpty(res.error))
                                {
                                    error = res.error;
                                }  else 
                                {
                                    error = "Статус ответа сервера Migom соответствует внутренней ошибке. Код ошибки не указан.";
                                }
                            }
                        } else 
                        {
                            error = "При преобразовании ответа сервера Migom возникли неизвестные ошибки. Результирующий объект null";
                        }
                    }
                    catch (Exception ex)
                    {
                        error = "Формат ответа сервера Migom не соответсвует формату JSON (" + ex.Message + ")";
                    }
                } else
                {
                    error = "Ответ сервера Migom содержит пустой результат";
                }
            }
            else
            {
                error = "Сервер Migom временно недоступен, ошибка: " + request.OriginalError;
            }
            return result;
        }

        /// <summary>
        /// Возвращает внутреннего клиента 
        /// </summary>
        /// <param name="client">клиент</param>
        /// <returns></returns>
        protected ClientInfo GetInnerClient(MigomClient client)
        {
            // Looks up local clients by last name, first name and passport series and number, and
            // returns null when nothing matches. client.passport must be non-null, and IsValid
            // ensures that on the GetClient path.
            ClientInfo result = null;

            var items = ClientItemsFactory.SearchClients(client.lastName, client.firstName, client.passport.series, client.passport.number, -1);

            if (items != null && items.Count > 0)
            {
                
                // When several clients match, only the first item in the search result's order is
                // wrapped; FirstOrDefault stops the projection after it.
                result = items.Select(x => new ClientInfo(x.Value)).FirstOrDefault();
            }

            return result;
        }

        /// <summary>
        /// Включчает внешего клиента в в результат ответа
        /// </summary>
        /// <param name="res">результат запроса</param>
        /// <param name="error">возвращает ошибку</param>
        /// <returns></returns>
        protected MigomClient GetMigomClient(MigomResponse res, out string error)
        {
            // Returns null with an empty error when data is missing, so callers must check both
            // the result and error.
            error = "";
            MigomClient result = null;

            if (res.data != null) 
            {
                try
                {
                    // res.data is the token left by the first decoding; ToString gives JSON text
                    // again to decode as MigomClient.
                    result = (MigomClient)JsonConvert.DeserializeObject(res.data.ToString(), typeof(MigomClient));
                    if (result == null)
                    {
                        error = "Ошибка преобразования объекта Migom (data is invalid format)";
                    }
                    else
                    {
                        // A client that fails IsValid is still returned with error set. GetClient
                        // goes on only when error is empty.
                        if (!result.IsValid(out error)) 
                        {
                            error = "Ошибка формата данных: " + error;
                        }
                    }
                }
                catch (Exception ex)
                {
                    error = "Формат ответа сервера Migom не соответсвует формату JSON (" + ex.Message + ")";
                }
            }

            return result;
        }

        /// <summary>
        /// обновляет данные клиента ОУ
        /// </summary>
        /// <param name="migomClient">внешний клиент</param>
        /// <param name="coreItem">ядро элемента клиента</param>
        /// <param name="tran">транзакция</param>
        /// <returns></returns>
        protected ClientInfo UpdateClient(MigomClient migomClient, Item coreItem, SqlTransaction tran)
        {
            // Copies the incoming fields onto coreItem and saves it with CoreValues.UpdateCoreItem
            // under tran, which is null when GetClient updates an existing client. Returns a new
            // ClientInfo only when the save succeeds; it returns null when coreItem is null or the
            // save fails. The direct assignments overwrite stored values even with empty strings.
            ClientInfo result = null;

            if (coreItem != null)
            {
                // коректно внести данные об клиенте
                coreItem.Properties[30L].ObjectValue = migomClient.citizen;
                coreItem.Properties[8L].ObjectValue = CommonTools.GetDate(migomClient.birthday);
                coreItem.Properties[9L].ObjectValue = migomClient.passport.series;
                coreItem.Properties[10L].ObjectValue = migomClient.passport.number;
                coreItem.Properties[11L].ObjectValue = CommonTools.GetDate(migomClient.passport.issueDate);
                coreItem.Properties[12L].ObjectValue = migomClient.passport.issuePlace;
                coreItem.Properties[13L].ObjectValue = migomClient.passport.divisionNumber;
                coreItem.Properties[26L].ObjectValue = migomClient.passport.regPlace;
                
                coreItem.AliasProperties["BirthdayPlace"].ObjectValue = migomClient.birthPlace;
                coreItem.AliasProperties["LeavingPlace"].ObjectValue = migomClient.leavingPlace;
                coreItem.AliasProperties["INN"].ObjectValue = migomClient.inn;
                coreItem.Properties[20L].ObjectValue = migomClient.snils;
                // обернуть телефоны в массив и передать в функцию
                var phones = new Phones();
                string phone1 = migomClient.phone1;
                string phone2 = migomClient.phone2;
                var phonesCount = 0;
                // Phone1 is added as the main number only when it is not blank.
                if (!String.IsNullOrWhiteSpace(phone1))
                {
                    phonesCount++;
                    PhoneInfo pi = new PhoneInfo
                    {
                        OriginalPhone = phone1,
                        Comment = "",
                        Title = "Основной"
                    };
                    phones.Add(pi);

                }
                if (!String.IsNullOrWhiteSpace(phone2))
                {
                    phonesCount++;
                    var pi = new PhoneInfo
                    {
                        Title = "Дополнительный",
                        OriginalPhone = phone2,
                        Comment = ""
                    };
                    // Phone2 is added as the additional number only when no entry already in the
                    // list has the same non-empty ClearingPhone. Example: two phones with equal
                    // non-empty ClearingPhone values give one entry.
                    if (!phones.List.Any(p => !String.IsNullOrEmpty(p.ClearingPhone) && p.ClearingPhone == pi.ClearingPhone))
                        phones.Add(pi);
                }

                // The list is passed even when both phones are blank, so it can be empty.
                ClientInfo.SetPhonesToCoreItem(coreItem, phones);
                // A mail made only of whitespace is stored as ""; any other value is stored as
                // sent, untrimmed. mail must be non-null because Trim is called on it.
                if (migomClient.mail.Trim() == "")
                {
                    coreItem.Properties[25L].ObjectValue = "";
                }
                else
                {
                    coreItem.Properties[25L].ObjectValue = migomClient.mail;
                }
                // Example: ["DM_Send", "DM_SendMail"] is stored as "DM_Send,DM_SendMail"; a null
                // or empty list stores "".
                if (migomClient.DM_Documnets != null && migomClient.DM_Documnets.Count > 0)
                {
                    coreItem.Properties[18L].ObjectValue = string.Join(",", migomClient.DM_Documnets.ToArray());
                }
                else
                {
                    coreItem.Properties[18L].ObjectValue = "";
                }

                // Both consent flags are set to true on every update, whatever the incoming data
                // says.
                coreItem.AliasProperties["agreeReklamaMessages"].ObjectValue = true;
                coreItem.AliasProperties["agreeDogovorMessages"].ObjectValue = true;
                // фио клиента
                var fio = new Fio
                {
                    FirstName = migomClient.firstName,
                    LastName = migomClient.lastName,
                    MiddleName = migomClient.middleName,
                    Result = migomClient.lastName + " " + migomClient.firstName + " " + migomClient.middleName,
                    ResultGenitive = migomClient.lastName + " " + migomClient.firstName + " " + migomClient.middleName,
                    ResultDative = migomClient.lastName + " " + migomClient.firstName + " " + migomClient.middleName,
                    ResultAblative = migomClient.lastName + " " + migomClient.firstName + " " + migomClient.middleName,
                    Source = migomClient.lastName + " " + migomClient.firstName + " " + migomClient.middleName,
                    Gender = (migomClient.gender == 0) ? Gender.Male : Gender.Female,
                    RecognitionResult = RecognitionResult.Success
                };
                // Every name form gets the same "last first middle" string, so no case forms are
                // derived. Example: lastName "A", firstName "B" and an empty middleName give "A B
                // " with a trailing space. Gender 0 maps to Male and any other value to Female.
                ClientInfo.SetFioToCoreItem(coreItem, fio);
                // A ClientInfo is built only from a saved item.
                if (CoreValues.UpdateCoreItem(coreItem, tran))
                {
                    result = new ClientInfo(coreItem);
                }
            }

            return result;
        }

        /// <summary>
        /// добавляе клиента ОУ
        /// </summary>
        /// <param name="migomClient">внешний клиент</param>
        /// <param name="error">возвращает ошибку</param>
        /// <returns></returns>
        protected ClientInfo AddClient(MigomClient migomClient, out string error)
        {
            // Creates and fills a new client inside TransactionHelper.InTransaction. When
            // TryCallDefault returns false, the message of the exception it hands back becomes
            // error; on success error stays empty.
            string internalError = "";
            ClientInfo result = null;
            Exception ex;
            if (!ExceptionsEater.TryCallDefault((System.Action)(() =>
            {
                                   
                // добавление нового клиента происходит в транзакции
                TransactionHelper.InTransaction(tran =>
                {
                    // создать нового клиента
                    ClientInfo newClient = ExceptionsEater.CallDefault((Func<ClientInfo>)(() => new ClientItemsFactory().Create(tran)), (ClientInfo)null);

                    // A null new client throws here, so UpdateClient never runs on a missing item.
                    if (newClient == null)
                    {
                        throw new SimpleErrorMessageException("при добавлении клиента возникли неизвестные ошибки");
                    }

                    // неизвестен коректный набор данных для корректного создания объекта
                    var coreItem = newClient.DBItem;
                    // Title is "last first" without the middle name, and the group id is 0.
                    // UpdateClient then fills the other fields and saves under the same
                    // transaction, cast to SqlTransaction because UpdateClient expects that type.
                    coreItem.Title = migomClient.lastName + " " + migomClient.firstName;
                    coreItem.GroupId = 0L;


                    // корректно обновить данные клиента
                    result = UpdateClient(migomClient, coreItem, (SqlTransaction)tran);

                    // A failed save throws, so the transaction body does not end normally and the
                    // message reaches error through TryCallDefault.
                    if (result == null)
                    {
                        throw new SimpleErrorMessageException("при добавлении клиента возникли неизвестные ошибки");
                    }

                }, null);

            }), out ex))
            {
                internalError = ex.Message;
            }
            error = internalError;
            
            return result;
        }

        /// <summary>
        /// Возвращает внутреннего клиента. Если он не существует - запрашивает клиента из внешней системы, и добавляет его в ОУ.
        /// </summary>
        /// <param name="searchPattern">параметры поиска клиента</param>
        /// <param name="error">возвращает ошибку</param>
        /// <returns></returns>
        public ClientInfo GetClient(string searchPattern, out string error)
        {
            // Looks up the client remotely by passport, then updates the local match or adds a new
            // one. error can come from IsValidResponse, GetMigomClient, UpdateClient, AddClient or
            // the catch.
            error = "";
            ClientInfo result = null;

            // searchPattern must be exactly two space-separated parts, passport series then
            // number. Example: "1111  222222" splits into ["1111","222222"] (RemoveEmptyEntries
            // drops the extra space) and is sent as passSeries=1111&passNumber=222222&status=2.
            // "1111222222" gives one part and the parameter error. Split runs outside the try, so
            // searchPattern must be non-null.
            string[] arrParams = searchPattern.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (arrParams.Length == 2)
            {
                try {
                    // запросить данные API сервера
                    SimpleRequest request = new SimpleRequest(BuildUrl("getClient"));
                    SimpleResponse response = request.Execute("passSeries=" + arrParams[0] + "&passNumber=" + arrParams[1] + "&status=2");

                    MigomResponse res = null;

                    // On failure this keeps IsValidResponse's error; on success GetMigomClient
                    // replaces it.
                    if (IsValidResponse(response, request, out res, out error))
                    {
                        // data является клиентом
                        MigomClient migomClient = GetMigomClient(res, out error);
                        // Continues only for a decoded client that passed IsValid. A reply with
                        // null data leaves both result and error empty.
                        if (String.IsNullOrEmpty(error) && migomClient != null)
                        {
                            // найти в ОУ такого клиента
                            result = GetInnerClient(migomClient);
                            // если клиент уже существует - обновить данные
                            if (result != null)
                            {
                                // An existing client is updated with no transaction, since null is
                                // passed.
                                result = UpdateClient(migomClient, result.DBItem, null);

                                if (result == null)
                                {
                                    error = "при обновлении клиента возникли неизвестные ошибки";
                                }

                            }
                            // если не существует - добавить нового клиента
                            else
                            {                              
                                // AddClient sets error itself, and leaves it empty on success.
                                result = AddClient(migomClient, out error);                                
                            }
                        }
                    }                    
                }
                catch (Exception ex)
                {
                    // Exceptions from the request, the lookup or the update become this message,
                    // and result keeps whatever it held when the exception was thrown.
                    error = "Необработанное исключение в интеграционной сборке Migom (" + ex.Message + ")";
                }
            }
            else
            {
                error = "Параметры поиска клиента не удовлетворяют требованиям модуля интеграции Migom";
            }
            return result;
        }

        /// <summary>
        /// Возвращает внешний код договора
        /// </summary>
        /// <param name="client">клиент</param>
        /// <returns></returns>
        public string GetDogovorExternalCode(ClientInfo client)
        {
            // Reads the client's external code as a comma-separated list and returns its last
            // non-empty item. Example: "12,34,,56" gives "56", and "" or ",," gives "". client
            // must be non-null.
            string result = "";
            if (!string.IsNullOrEmpty(client.ExternalCode))
            {
                string[] arrClientCode = client.ExternalCode.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (arrClientCode.Length > 0)
                {
                    result = arrClientCode[arrClientCode.Length - 1];
                }
            }

            return result;
        }

        /// <summary>
        /// Отвечает за связь договора с потребительским кредитом.
        /// </summary>
        /// <param name="dogovor">Договор</param>
        /// <param name="operation">операция</param>
        /// <param name="error">возвращает ошибку</param>
        /// <returns></returns>
        public bool LinkDogovor(BaseDogovor dogovor, Operation operation, out string error)
        {
            // Sends linkContract with the contract's external code, the operation id, the filial
            // title as dealer, the signed-in user's passport as a hand-built JSON object, and the
            // contract's id and number. Success means only that the reply status was 1.
            error = "";
            bool result = false;
            // An empty ExternalCode means the contract has no counterpart in the service, so
            // nothing is sent.
            if (dogovor.ExternalCode != "") // можно ли вообще интегрироваться по этому договору?
            {
                try
                {
                    // запросить данные API сервера

                    SimpleRequest request = new SimpleRequest(BuildUrl("linkContract"));
                    var passSeria = ClientSession.Instance.User.GetItem().AliasProperties["Seriya"].StringValue;
                    var passNumber = ClientSession.Instance.User.GetItem().AliasProperties["Nomer"].StringValue;
                    // Example: ExternalCode "D1" and operation Id 7 start the string
                    // "DM_DocumentID=D1&XL_DocumentID=7&dealer=". FilialsBuffer is indexed here
                    // without the ContainsKey check that GetArgsNumbers uses.
                    var parameters = "DM_DocumentID=" + dogovor.ExternalCode + "&XL_DocumentID=" + operation.Id + "&dealer=" + DRADELIN.Base.Filials.Config.FilialsBuffer[dogovor.FilialId].Title + "&manager={\"passSeries\":\"" + passSeria + "\", \"passNumber\":\"" + passNumber + "\"}&XL_ContractID=" + dogovor.ID + "&XL_ContractCode=" + dogovor.StringNumber;
                    
                    SimpleResponse response = request.Execute(parameters);
                    MigomResponse res = null;

                    if (IsValidResponse(response, request, out res, out error))
                    {
                        result = true;
                    }
                    else
                    {
                        // Fallback for the case where validation fails without giving a reason.
                        if (String.IsNullOrEmpty(error))
                        {
                            error = "неизвестная ошибка в модуле интеграции Migom";
                        }
                    }
                }
                catch (Exception ex)
                {
                    error = "Необработанное исключение в интеграционной сборке Migom (" + ex.Message + ")";
                }
            }
            else
            {
                error = "не указан параметр DM_Document";
            }
            return result;
            
        }

        /// <summary>
        /// объект номера документов (DM для морома)
        /// </summary>
        public class MigomOrdersResult
        {
            /// <summary>
            /// ID документа DRADELIN
            /// </summary>
            public string XL_DocumentID = "";
            /// <summary>
            /// ID документа DM
            /// </summary>
            public string DM_DocumentID = "";
            /// <summary>
            /// Номер выданного РКО
            /// </summary>
            public string DM_CassOrderNum = "";
            /// <summary>
            /// PP
            /// </summary>
            public string DM_CassOrderNumPP = "";
            /// <summary>
            /// PO
            /// </summary>
            public string DM_CassOrderNumPO = "";
        }

        /// <summary>
        /// объект номера документов (DM для морома)
        /// </summary>
        public class MigomOrders
        {
            /// <summary>
            /// данные о возвращаемых кодах документов
            /// </summary>
            public MigomOrdersResult result;
            /// <summary>
            /// тип операции
            /// </summary>
            public string orderType = "";
        }

        /// <summary>
        /// Возвращает данные об резултатах
        /// </summary>
        /// <param name="res">ответ сервера интеграции</param>
        /// <param name="error">возвращает ошибки при операции</param>
        /// <returns></returns>
        protected MigomOrders GetMigomOrders(MigomResponse res, out string error)
        {
            // Decodes data again as MigomOrders. It sets error when the decoding gives null or no
            // result object, and returns null with an empty error when data is missing.
            error = "";
            MigomOrders result = null;

            if (res.data != null)
            {
                try
                {
                    result = (MigomOrders)JsonConvert.DeserializeObject(res.data.ToString(), typeof(MigomOrders));
                    if (result == null || result.result == null)
                    {
                        error = "Ошибка преобразования объекта Migom (data is invalid format)";
                    }
                }
                catch (Exception ex)
                {
                    error = "Формат ответа сервера Migom не соответсвует формату JSON (" + ex.Message + ")";
                }
            }

            return result;
        }

        /// <summary>
        /// Отвечает за откат операций (удаление кассовых ордеров)
        /// </summary>
        /// <param name="dogovor">договор</param>
        /// <param name="operation">операция</param>
        /// <param name="error">ошибка</param>
        /// <returns></returns>
        public bool RollabkOperation(BaseDogovor dogovor, Operation operation, out string error)
        {
            // Asks the service to remove the cash orders of an operation. Success means only that
            // the reply status was 1. error comes from IsValidResponse, the catch, or the
            // empty-code branch.
            bool result = false;
            if (dogovor.ExternalCode != "") // можно ли вообще интегрироваться по этому договору?
            {
                try
                {
                    SimpleRequest request = new SimpleRequest(BuildUrl("rollback"));
                    string type = "";
                    // OpenContract maps to "rko", and Payment or CloseContract to "pko". Any other
                    // type leaves type empty, and the request still goes out with an empty
                    // orderType.
                    switch (operation.OperationType)
                    {
                        case OperationTypes.OpenContract:
                            type = "rko";
                            break;
                        case OperationTypes.Payment:
                        case OperationTypes.CloseContract:
                            type = "pko";
                            break;
                    }
                    var parameters = "DM_DocumentID=" + dogovor.ExternalCode + "&XL_DocumentID=" + operation.Id + "&orderType=" + type;

                    SimpleResponse response = request.Execute(parameters);
                    MigomResponse res = null;

                    if (IsValidResponse(response, request, out res, out error))
                    {
                        result = true;
                    }


                }
                catch (Exception ex)
                {
                    error = "Необработанное исключение в интеграционной сборке Migom (" + ex.Message + ")";
                }

            }
            else
            {
                error = "не указан параметр DM_Document";
            }
            return result;
        }

        /// <summary>
        /// Отвечает за получение номеров кассовых ордеров операции 
        /// </summary>
        /// <param name="dogovor">договор</param>
        /// <param name="operation">операция</param>
        /// <param name="arg1">аргумент печати операции</param>
        /// <param name="arg2">аргумент печати операции</param>
        /// <param name="arg3">аргумент печати операции</param>
        /// <param name="pays">выплаты</param>
        /// <param name="error">ошибка</param>
        /// <returns></returns>
        public bool GetArgsNumbers(BaseDogovor dogovor, Operation operation, PrintArgs arg1, PrintArgs arg2, PrintArgs arg3, List<CalculationInfo> pays, out string error)
        {
            // Each category takes the first matching pay. calcRko covers both a bill and a
            // penalty, and calcRkos keeps all of them; the other two may be null, and their use
            // below throws in the branches that need them.
            var calcPays = pays.Where(x => x.CategoryId == PaysStandartCategories.DogovorPercentPay).FirstOrDefault();
            var calcKo = pays.Where(x => x.CategoryId == PaysStandartCategories.DogovorBaseSummPay).FirstOrDefault();
            // Both a bill and a penalty match this filter. A payout sends the first of them; a
            // payment or closing sends each of them as its own cash line to the partner.
            var calcRkos = pays.Where(x => x.CategoryId == PaysStandartCategories.DogovorBill || x.CategoryId == PaysStandartCategories.DogovorPeny).ToList();
            var calcRko = calcRkos.FirstOrDefault();

            // Stays false unless saveOrder succeeds and returns order numbers for one of the three
            // handled operation types.
            error = "";
            bool result = false;
            if (dogovor.ExternalCode != "") // можно ли вообще интегрироваться по этому договору?
            {
                try
                {

                    var orderParams = new MigomSaveOrderObject();
                    orderParams.DM_DocumentID = dogovor.ExternalCode;
                    orderParams.XL_DocumentID = operation.Id.ToString();

                    // dealer stays "" when the contract's filial is not in FilialsBuffer.
                    if (DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(dogovor.FilialId))
                    {
                        orderParams.dealer = DRADELIN.Base.Filials.Config.FilialsBuffer[dogovor.FilialId].Title;
                    }
                    var document = new MigomDocument();
                    if (operation.OperationType == OperationTypes.OpenContract)
                    {
                        // Opening a contract sends a single type 9 line built from the first bill
                        // or penalty pay.
                        orderParams.orderType = "rko";

                        document = new MigomDocument();
                        document.type = "9";
                        document.cashValue = calcRko.Sum.ToString();
                        document.description = calcRko.MoneyDescription;
                        orderParams.docs.Add(document);
                    }
                    else if (operation.OperationType == OperationTypes.Payment)
                    {
                        // A payment sends one type 4 line for each bill or penalty pay, then one
                        // type 3 line for the percent pay.
                        orderParams.orderType = "pko";

                        foreach (var calc in calcRkos)
                        {
                            document = new MigomDocument();
                            document.type = "4";
                            document.cashValue = calc.Sum.ToString();
                            document.description = calc.MoneyDescription;
                            orderParams.docs.Add(document);
                        }

                        document = new MigomDocument();
                        document.type = "3";
                        document.cashValue = calcPays.Sum.ToString();
                        document.description = calcPays.MoneyDescription;
                        orderParams.docs.Add(document);


                    }
                    else if (operation.OperationType == OperationTypes.CloseContract)
                    {
                        // Closing adds a type 2 line for the base sum after the payment lines.
                        // Example: bill 100, penalty 20, percent 50 and base 1000 give docs 4:100,
                        // 4:20, 3:50, 2:1000, in that order.
                        orderParams.orderType = "pko";

                        foreach (var calc in calcRkos)
                        {
                            document = new MigomDocument();
                            document.type = "4";
                            document.cashValue = calc.Sum.ToString();
                            document.description = calc.MoneyDescription;
                            orderParams.docs.Add(document);
                        }

                        document = new MigomDocument();
                        document.type = "3";
                        document.cashValue = calcPays.Sum.ToString();
                        document.description = calcPays.MoneyDescription;
                        orderParams.docs.Add(document);

                        document = new MigomDocument();
                        document.type = "2";
                        document.cashValue = calcKo.Sum.ToString();
                        document.description = calcKo.MoneyDescription;
                        orderParams.docs.Add(document);

                    }
                    // The manager's passport comes from the signed-in user's item and is read for
                    // every operation type.
                    orderParams.manager.passSeries = ClientSession.Instance.User.GetItem().AliasProperties["Seriya"].StringValue;
                    orderParams.manager.passNumber = ClientSession.Instance.User.GetItem().AliasProperties["Nomer"].StringValue;

                    // Operation types other than the three leave orderType empty, so no request is
                    // sent and the method returns false with an empty error.
                    if (!String.IsNullOrEmpty(orderParams.orderType))
                    {

                        SimpleRequest request = new SimpleRequest(BuildUrl("saveOrder"));
                        // manager and docs go inside the form string as JSON built from their
                        // public fields, for example manager as
                        // {"passSeries":"…","passNumber":"…"} and docs as an array of
                        // {"type","cashValue","description"} objects.
                        var parameters = "DM_DocumentID=" + orderParams.DM_DocumentID + "&XL_DocumentID=" + orderParams.XL_DocumentID + "&dealer=" + orderParams.dealer + "&orderType=" + orderParams.orderType + "&manager=" + JsonConvert.SerializeObject(orderParams.manager) + "&docs=" + JsonConvert.SerializeObject(orderParams.docs);
                        
                        SimpleResponse response = request.Execute(parameters);
                        MigomResponse res = null;

                        // On success GetMigomOrders replaces error, so a decoding problem with the
                        // payload is reported even though the status was 1.
                        if (IsValidResponse(response, request, out res, out error))
                        {
                            MigomOrders orders = GetMigomOrders(res, out error);

                            if (orders != null)
                            {
                                // Opening uses DM_CassOrderNum for arg1; a payment uses
                                // DM_CassOrderNumPP for arg1; closing uses DM_CassOrderNumPP for
                                // arg1 and DM_CassOrderNumPO for arg2.
                                switch (operation.OperationType)
                                {
                                    case OperationTypes.OpenContract:
                                        arg1.StringDocumentNumber = orders.result.DM_CassOrderNum;
                                        result = true;

                                        break;
                                    case OperationTypes.Payment:
                                        arg1.StringDocumentNumber = orders.result.DM_CassOrderNumPP;
                                        result = true;

                                        break;
                                    case OperationTypes.CloseContract:
                                        arg1.StringDocumentNumber = orders.result.DM_CassOrderNumPP;
                                        arg2.StringDocumentNumber = orders.result.DM_CassOrderNumPO;

                                        result = true;

                                        break;
                                }
                                
                            }

                        }
                    }

                }
                catch (Exception ex)
                {
                    error = "Необработанное исключение в интеграционной сборке Migom (" + ex.Message + ")";
                }

            }
            else
            {
                error = "не указан параметр DM_Document";
            }
            return result;
        }
    }
}
