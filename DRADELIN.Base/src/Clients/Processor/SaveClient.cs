/*
 * Saves a client card. Execute takes the validated form values, creates or loads the client inside
 * one transaction and overwrites its properties. It logs changes of the initial balances through
 * AppendChanges, persists the client with ClientItemsFactory.Modify, and then raises follow-up
 * events. The transaction lambda shares state through captured locals: a merge snapshot taken
 * before any write feeds the properties-changed event, and the old ban flag and display name
 * decide whether block notifications and name propagation happen. After the transaction call
 * returns, contract caches are cleared if the name changed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Events;
using DRADELIN.Base.MergeUtils;
using DRADELIN.Base.Modules;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Smses.Events;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Validation;
using DRADELIN.Base.Users;
using DRADELIN.Base.Common.BaseObjects;
using CategoriesConfig = DRADELIN.Base.PaymentCategories.Config;
using DRADELIN.Base;
using DRADELIN.Base.Model.Clients;
using DRADELIN.Images.Dom;
using JsonCollection = DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using Address = DRADELIN.Base.Classes.Address;

namespace DRADELIN.Base.Clients.Processor
{
    public partial class SaveClient : ValidationProcessor
    {
        /// <summary>
        /// Returns the saved client. It runs inside the supplied transaction when one is given,
        /// otherwise inside one handled by TransactionHelper.InTransaction, and a clientId of 0 or
        /// less creates a new client. Values that get trimmed, such as inn, snils, ogrnIp, codeWord
        /// and mail, must not be null, and passport must be non-null for person clients.
        /// </summary>
        public static ClientInfo Execute(
            long clientId,
            User currentUser,
            ModuleManager userModuleManager,
            string comment,
            bool isBan,
            ClientLegalStatusTypes legalStatus,
            List<string> clientsGroups,
            Fio fio,
            DateTime dateBirthday,
            Address livingAddress,
            DateTime? dateReg,
            IPassport passport,
            string inn,
            string snils,
            ClientAnketa anketa,
            string ogrnIp,
            BankInfo bankPerson,
            DriverLicence driverLicence,
            JobPlace jobPlace,
            string clientPhotoId,
            double discount,
            double bonus,
            bool enabledBonuses,
            long creditRaiting,
            string codeWord,
            string singleContractTitle,
            string singleContractNumber,
            DateTime? singleContractDate,
            string category,
            string deliveryType,
            List<JsonCollection.ContactPersonDto> contacts,
            string mail,
            bool agreeReklamaMessages,
            bool agreeDogovorMessages,
            Fio ceoFio,
            string companyName,
            string legalType,
            string ceoPosition,
            string companyInn,
            string companyKpp,
            string companyOgrn,
            string companyOkpo,
            DateTime? companyDateRegistration,
            Address companyAddress,
            BankInfo companyBank,
            Address companyActualAddres,
            Fio companyAccountantName,
            string okved,
            string companyMainActivity,
            string companyPlaceOKSMCode,
            Fio companyDefaultSignerName,
            string companyDefaultSignerPosition,
            string companyDefaultSignerLawBase,
            bool nonRequiredPhone,
            List<JsonCollection.PhoneDto> phones,
            XImagesContainer images,
            List<JsonCollection.BankCardDto> bankCards,
            string code1,
            string code2,
            bool apiDisabled,
            bool mobileAppExists,
            decimal initialBonuses,
            BonusCard bonusCard,
            decimal initialPersonalAccount,
            decimal initialProfit,
            long finCategoryId,
            string finSubcat,
            List<Flags.FlagInfo> externalFlags,
            IDbTransaction transaction = null)
        {
            // Declared outside the lambda so the cache clean-up after the transaction can see
            // whether the display name changed.
            var clientFioChanged = false;

            ClientInfo processingResult = TransactionHelper.InTransaction(t =>
            {
                bool clientIsNew = false;
                string oldEmail = "";
                ClientInfo client = null;
                // Filled only for existing clients, by MergeUtils.MergeClient before any property
                // is overwritten, so it reflects the stored values; for a new client it stays null
                // when SendPropertiesChangedEvent is called.
                Dictionary<string, IMergeItem> oldPropertyValues = null;

                var itemsFactory = new ClientItemsFactory();
                // A new client is created first so it has an ID for the event and log entries
                // written later; the captured clientId is updated to that ID.
                if (clientId <= 0)
                {
                    client = itemsFactory.Create(t);
                    clientId = client.ID;

                    clientIsNew = true;
                }
                else
                {
                    client = itemsFactory.GetById(clientId, t);

                    if (client == null)
                    {
                        throw new Exception(@"переданный клиент не найден");
                    }

                    // For an existing client the stored NonRequiredPhone replaces the argument, so
                    // the parameter takes effect only on creation.
                    nonRequiredPhone = client.NonRequiredPhone;

                    // The stored email is kept to decide below whether the submitted address
                    // counts as a change.
                    oldEmail = client.Email;

                    //определяем основные изменённые поля объекта для последующего оповещения партнёра
                    oldPropertyValues = MergeUtils.MergeClient(clientId, legalStatus, fio, dateBirthday, livingAddress,
                        passport, mail, driverLicence, codeWord, discount, t);
                }

                client.Description = comment;
                // The client's organization follows the current user's OrganizationId alias
                // property only when it is an IntegerProperty with a positive value; otherwise the
                // client keeps its current organization.
                if (currentUser.GetItem().AliasProperties["OrganizationId"] is IntegerProperty orgProperty && orgProperty.TypedValue > 0)
                {
                    client.OrganizationId = orgProperty.TypedValue;
                }
                // Captured before the overwrite so that only a change from not banned to banned
                // raises the block notification.
                var oldIsBan = client.IsBanned;
                client.IsBanned = isBan;

                client.ClientLegalStatus = legalStatus;
                client.ClientGroupCodes = clientsGroups;

                // This is the display name before any field changes; it is compared after the
                // status switch to detect a rename.
                var oldFio = client.DisplayName ?? "";

                // Person and Individual clients have every company field cleared, while Legal
                // clients keep their stored person fields, such as FIO and passport, untouched.
                switch (client.ClientLegalStatus)
                {
                    case ClientLegalStatusTypes.Person:
                    case ClientLegalStatusTypes.Individual:

                        client.CeoName = null;
                        client.CompanyName = "";
                        client.CompanyType = "";
                        client.CeoPositionName = "";
                        client.CompanyKpp = "";
                        client.CompanyOgrn = "";
                        client.CompanyOkpo = "";
                        client.CompanyOkved = "";
                        client.CompanyRegisterAddress = null;
                        client.CompanyFactAddress = null;
                        client.CompanyDefaultSignerLawBase = "";
                        client.CompanyDefaultSignerName = null;
                        client.CompanyDefaultSignerPosition = "";
                        // The registration date field is shared: for person kinds it takes
                        // dateReg, not companyDateRegistration.
                        client.CompanyRegistrationDate = dateReg;
                        client.CompanyAddressCodeOKSM = "";
                        client.CompanyMainActivity = "";
                        client.CompanyGeneralAccountantName = null;

                        client.FIO = fio;
                        client.Birthday = dateBirthday;
                        client.LeavingPlaceValue = livingAddress;
                        client.MainPassport = passport;
                        // Citizenship is copied from the passport, so passport must be non-null
                        // here.
                        client.CitizenShip = passport.Citizenship;
                        client.INN = inn.Trim();
                        client.Snils = snils.Trim();
                        client.Anketa = anketa;
                        client.Bank = bankPerson;
                        client.DriverLicenceInfo = driverLicence;
                        client.OgrnIp = ogrnIp.Trim();
                        client.JobPlace = jobPlace;

                        string oldPhotoPath = null;
                        if (!clientIsNew)
                        {
                            oldPhotoPath = client.ClientPhoto;
                        }
                        // The photo is written only when the real value of the submitted id
                        // differs from that of the URL part of the stored path, and for a new
                        // client the stored path is treated as null. E.g. resubmitting the photo
                        // already stored leaves ClientPhoto exactly as saved.
                        var saveUrlPart = PhotoHelper.GetUrlPart(oldPhotoPath);

                        var clientPhoto = PhotoHelper.GetRealValue(clientPhotoId) ?? "";
                        if ((clientPhoto ?? "") != (PhotoHelper.GetRealValue(saveUrlPart) ?? ""))
                        {//если фотография не изменилась, то оставляем старое значение
                            client.ClientPhoto = clientPhoto;
                        }
                        break;
                    case ClientLegalStatusTypes.Legal:

                        client.CeoName = ceoFio;
                        client.CompanyName = companyName.Trim();
                        client.CompanyType = legalType;
                        client.CeoPositionName = ceoPosition;
                        client.INN = companyInn.Trim();
                        client.CompanyKpp = companyKpp.Trim();
                        client.CompanyOgrn = companyOgrn.Trim();
                        client.CompanyOkpo = companyOkpo.Trim();
                        // A missing company registration date keeps the stored one.
                        if (companyDateRegistration != null)
                        {
                            client.CompanyRegistrationDate = companyDateRegistration;
                        }
                        client.CompanyRegisterAddress = companyAddress;
                        client.Bank = companyBank;
                        client.CompanyFactAddress = companyActualAddres;
                        client.CompanyGeneralAccountantName = companyAccountantName;
                        client.CompanyOkved = okved.Trim();
                        client.CompanyMainActivity = companyMainActivity;
                        client.CompanyAddressCodeOKSM = companyPlaceOKSMCode;
                        client.CompanyDefaultSignerName = companyDefaultSignerName;
                        client.CompanyDefaultSignerPosition = companyDefaultSignerPosition;
                        client.CompanyDefaultSignerLawBase = companyDefaultSignerLawBase;
                        break;
                }

                // Any change of DisplayName through the status switch, such as a new FIO or
                // company name, sets this flag.
                clientFioChanged = (client.DisplayName ?? "") != oldFio;

                client.SingleContractTitle = singleContractTitle;
                client.SingleContractNumber = singleContractNumber;//либо корпоративный счет, либо долгосрочный договор
                // The date is stored as text in DefaultTimeFormat, and null becomes an empty
                // string.
                client.SingleContractDate = singleContractDate?.ToString(DRADELIN.Base.Config.DefaultTimeFormat) ?? "";//либо корпоративный счет, либо долгосрочный договор
                client.ClientCategory = category;
                client.MessageDeliveryType = deliveryType;
                client.CreditRaiting = creditRaiting;
                client.CodeWord = codeWord.Trim();
                client.ContactPersons = ContactPersons.FromDto(contacts);
                client.NonRequiredPhone = nonRequiredPhone;
                client.Phones = Phones.FromDto(phones);
                string email = mail.Trim();
                // A blank address clears the email. A new non-blank address is written unless it
                // equals Config.EmptyDefaultString, in which case the stored email stays. The same
                // address as before is not rewritten.
                if ("" == email)
                    client.Email = "";
                else if (oldEmail != email && DRADELIN.Base.Config.EmptyDefaultString != mail.Trim())
                    client.Email = email;

                client.AgreeReklamaMessages = agreeReklamaMessages;
                client.AgreeDogovorMessages = agreeDogovorMessages;

                client.Images = images;

                // Any client with no positive CreationFilialId, new or old, gets the current
                // user's filial ID.
                if (clientIsNew)
                {
                    client.CreationFilialId = currentUser.GetUserFilial().ID;
                }
                if (client.CreationFilialId <= 0)
                {
                    client.CreationFilialId = currentUser.GetUserFilial().ID;
                }

                // Every client saved here is typed as Contractor, whatever it was before.
                client.ClientObjectType = ClientObjectTypes.Contractor;

                client.BankCards = BankCards.FromDto(bankCards);

                client.CustomCode1 = code1;
                client.CustomCode2 = code2;
                client.APIDisabled = apiDisabled;
                client.MobileAppExists = mobileAppExists;

                bool newValuesReceived = false;
                // Initial bonuses, initial account balance and initial profit can be changed only
                // at Super level or above; lower levels leave all three untouched, whatever was
                // submitted.
                var propertyChangeLevel = userModuleManager.GetDataModificationAccessLevel(BaseObjectTypes.Client);
                decimal propertyValue;
                //начальное значение бонусов
                if (propertyChangeLevel >= UserRoles.RoleModuleSettings.CommonPermitionLevels.Super)
                {
                    propertyValue = initialBonuses;
                    // AppendChanges runs before the assignment so it records the old stored value;
                    // e.g. changing 0 to 150 logs 0.00 to 150.00 and marks the balance for
                    // recalculation.
                    if (propertyValue != client.InitialClientBonuses)
                    {
                        AppendChanges(currentUser, client, "Начальные бонусы", client.InitialClientBonuses,
                            propertyValue, t);
                        client.InitialClientBonuses = propertyValue;
                        newValuesReceived = true;
                    }
                }
                //бонус-карта
                if (bonusCard != null && !bonusCard.IsEmpty)
                {
                    // With a card, the discount and bonus percent come from the card, and the
                    // submitted discount and bonus arguments are ignored.
                    client.BonusCardStringNumber = bonusCard.StringNumber;
                    client.Discount = bonusCard.ActualDiscountPercent;
                    client.BonusPercent = bonusCard.ActualBonusPercent;

                    // Activation happens once. Today's date is stored and a positive BonusValue is
                    // added to InitialClientBonuses (e.g. 100 plus 50 gives 150). The card is then
                    // flipped to activated, so a later save does not add the bonus again.
                    if (bonusCard.NeedActivate)
                    {
                        client.BonusCardDate = DateTime.Now.Date;
                        if (bonusCard.BonusValue > 0.0)
                        {
                            client.InitialClientBonuses += Convert.ToDecimal(bonusCard.BonusValue);
                            newValuesReceived = true;
                        }
                        bonusCard.NeedActivate = false;

                        bonusCard.IsActivated = true;
                    }

                    client.BonusCard = bonusCard;
                }
                else
                {
                    //Если пользователь не выбрал бонус-карту, то обнуляем все данные связанные с бонус-картой
                    client.BonusCard = null;
                    // Without a card every card field is reset, and the manual discount and bonus
                    // from the form take effect.
                    client.BonusCardStringNumber = "";
                    client.BonusCardCode = -1;
                    client.BonusCardDate = DateTime2.MinSystemDate;
                    client.Discount = discount;
                    client.BonusPercent = bonus;
                }

                //флаг отключения бонусов
                client.DontAddBonuses = !enabledBonuses;

                //начальное значение клиенского счета
                if (propertyChangeLevel >= UserRoles.RoleModuleSettings.CommonPermitionLevels.Super)
                {
                    propertyValue = initialPersonalAccount;
                    if (propertyValue != client.InitialClientAccountBalance)
                    {
                        AppendChanges(currentUser, client, "Начальное значение клиенского счета",
                            client.InitialClientAccountBalance,
                            propertyValue, t);
                        client.InitialClientAccountBalance = propertyValue;
                        newValuesReceived = true;
                    }
                }
                if (propertyChangeLevel >= UserRoles.RoleModuleSettings.CommonPermitionLevels.Super)
                {
                    propertyValue = initialProfit;
                    if (propertyValue != client.InitialClientProfit)
                    {
                        AppendChanges(currentUser, client, "Начальное значение дохода", client.InitialClientProfit,
                            propertyValue,
                            t);
                        client.InitialClientProfit = propertyValue;
                        newValuesReceived = true;
                    }
                }
                if (newValuesReceived)
                {
                    // The balance is recomputed once, inside the transaction, after all three
                    // initial values and any card activation have been applied.
                    client.SetMoneyBalance(t);
                }

                //Обновляем платёжные категории
                var paymentCategory = CategoriesFactory.GetCategoryByIdFromBuffer(finCategoryId);
                // The sub-category is kept only for categories that have sub-categories or are
                // PaysCategoryAddServices, the same rule ComplexValidation enforces. An unknown
                // category id resets the category to -1 and the sub-category to empty.
                if (paymentCategory != null)
                {
                    client.DefaultPaymentCategoryId = paymentCategory.ItemID;
                    if (paymentCategory.SubCategories.Count > 0 ||
                        paymentCategory.ItemID == CategoriesConfig.PaysCategoryAddServices)
                    {
                        client.DefaultPaymentSubCategory = finSubcat;
                    }
                    else
                    {
                        client.DefaultPaymentSubCategory = "";
                    }
                }
                else
                {
                    client.DefaultPaymentCategoryId = -1;
                    client.DefaultPaymentSubCategory = "";
                }

                // A null flag list leaves the stored flags as they are, while an empty list
                // replaces them.
                if (externalFlags != null)
                {
                    client.Flags = externalFlags;
                }

                // All the property writes above reach storage here, so the events below are raised
                // only after the client is saved in the same transaction.
                itemsFactory.Modify(client, t);

                MergeClientUtils.SendPropertiesChangedEvent(client, oldPropertyValues, t);//не отвлекаясь, шлём событие об измененных объединённых полях клиента

                // при создании нового клиента отправкать смс, полученного событием создания клиента
                if (clientIsNew)
                {
                    Exception eventException = null;

                    // Notification failures are caught and written to the error log, so a failed
                    // SMS does not abort the save.
                    ExceptionsEater.TryCallDefault(() =>
                    {
                        new SmsesEventManager().RaiseClientEvent(client, SystemEventTypes.AddClient, t);
                    }, out eventException);

                    if (eventException != null)
                    {
                        UserLogManager.Instance.AddErrorLog(
                            "Ошибка отправки смс клиенту о событии добавления",
                            eventException);
                    }
                }

                // Raised only on the change from not banned to banned; saving an already banned
                // client sends nothing.
                if ((!oldIsBan) && (client.IsBanned))
                {
                    Exception eventException = null;
                    ExceptionsEater.TryCallDefault(
                       () => new SmsesEventManager().RaiseClientEvent(client, SystemEventTypes.BlockClient, t),
                       out eventException);
                    if (eventException != null)
                    {
                        UserLogManager.Instance.AddErrorLog(
                            "Ошибка отправки смс клиенту о событии добавления",
                            eventException);
                    }
                }

                if (clientFioChanged)
                {
                    // Single quotes are doubled because the name is placed inside an SQL string
                    // literal.
                    var dispCurrent = (client.DisplayName ?? "").Replace("'", "''");
                    var propertyId = CoreValues.GetPropertyId(16, "fullClientFIO");
                    // The new display name is copied into the matching rows of two other item
                    // tables, keyed by the client ID, within the same transaction.
                    var sql = $"update items_16 set property_1_{propertyId} = '{dispCurrent}' where property_1_11 = {client.ID}";
                    OBBELOR.Libs.DB.Exec.ExecuteNoQuery(sql, t as SqlTransaction);
                    propertyId = 20;
                    sql = $"update items_14 set property_1_{propertyId} = '{dispCurrent}' where property_1_23 = {client.ID}";
                    OBBELOR.Libs.DB.Exec.ExecuteNoQuery(sql, t as SqlTransaction);
                }

                return client;
            }, transaction);

            //чистим кэш при изменении ФИО клиента, учитывая влияние этой информации на договор
            if (clientFioChanged && Security.Config.OptimizeListQuery == "1")
                StrategyHelper.Instance.RemoveClientContractsFromGlobalContractsCache.Invoke(processingResult.ID);

            // The global contract cache for this client was cleared just above only when the
            // display name changed and OptimizeListQuery is "1"; this happens outside the
            // InTransaction call.
            return processingResult;
        }
    }
}
