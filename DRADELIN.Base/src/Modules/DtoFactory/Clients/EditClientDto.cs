/*
 * Builds everything the client edit form needs. Each text box, checkbox, date or combobox is a
 * FilterFieldDto with an id, title and type, and comboboxes get options from the dictionaries
 * config, payment categories and add-services. Grouped blocks such as names, addresses and bank
 * details are FieldViewDto values from FieldViewDto.CreateComplexField, and phones, bank cards and
 * contact persons are JsonCollectionDto lists. The constructor first defines every field and its
 * options, then fills CurrentValue and the complex blocks either from an existing ClientInfo or
 * with new-client defaults. E-mail, notification phone and the three collections are masked or
 * shown plainly according to the user's personal-data access level. Payment categories are tied to
 * their subcategory comboboxes by a shared Key and FieldId string.
 */
using System.Collections.Generic;
using System.Linq;
using OBBELOR.Libs;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;
using DRADELIN.Images.Dom;

namespace DRADELIN.Base.Modules.DtoFactory.Clients
{
    /// <summary>
    /// Data object for the client edit form: field definitions with option lists, plus current
    /// values taken from a client or from new-client defaults.
    /// </summary>
    public class EditClientDto : BaseClientDto
    {
        /// <summary>
        /// Leaves every field unset except PhotoId, PhotoUrl and AnketaPanel, which have
        /// initializers.
        /// </summary>
        public EditClientDto()
        {
        }

        /// <summary>
        /// A null item builds a form for a new client; otherwise the form is filled from the given
        /// client.
        /// </summary>
        public EditClientDto(ClientInfo item, UserProfileDto userProfile) :
            base(item, DtoObjectViewType.PrimaryEdit, userProfile)
        {
            // Users below the Base personal-data level see a masked e-mail and notification phone.
            // Phones, bank cards and contact persons get the same level through ToDto.
            bool maskPersonalData = userProfile.PersonalDataAccessLevel < UserRoles.RoleModuleSettings.CommonPermitionLevels.Basiс;

            // Used only for the questionnaire panel, through GetAnketaField, in both the edit and
            // the new-client branch.
            var clientDtoFactory = new ClientDtoFactory();

            // Статус клиента
            LegalStatusField = new FilterFieldDto
            {
                FieldId = "ddlLegalStatus",
                FieldTitle = "Юридический статус",
                FieldType = FilterFieldTypes.Combobox,
                DefaultValue = ((long) ClientLegalStatusTypes.Person).ToString(),
                Values = new List<FilterFieldValueDto>
                            {
                                new FilterFieldValueDto { Title = ClientLegalStatusTypes.Person.ToBaseViewRepresentation(), Value = ((long) ClientLegalStatusTypes.Person).ToString() },
                                new FilterFieldValueDto { Title = ClientLegalStatusTypes.Legal.ToBaseViewRepresentation(), Value = ((long) ClientLegalStatusTypes.Legal).ToString() },
                                new FilterFieldValueDto { Title = ClientLegalStatusTypes.Individual.ToBaseViewRepresentation(), Value = ((long) ClientLegalStatusTypes.Individual).ToString() }
                            },
                SubItems = new List<FilterFieldDto>()
            };
            
            // Категория клиета
            CategoryField = new FilterFieldDto
            {
                FieldId = "ddlCategory",
                FieldTitle = "Категория клиента",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>
                            {
                                new FilterFieldValueDto { Title = "не важно", Value = "не важно" }
                            },
                SubItems = new List<FilterFieldDto>()
            };

            // If the dictionary is absent, only the fixed "не важно" option remains. Titles serve
            // as both label and value.
            if (Dictionaries.Config.Dicts.ContainsKey("user_dicts_client_categories"))
            {
                // Options are added in the order of the dictionary's Items, after the fixed "не
                // важно" entry. The dictionary is looked up once to test for the key and again to
                // read it.
                foreach (DictValue dictClient in Dictionaries.Config.Dicts["user_dicts_client_categories"].Items)
                {
                    // Title is used as the value as well, so item.ClientCategory, written later
                    // into CurrentValue as is, lines up with an option only when it equals a
                    // dictionary Title.
                    var valueDto = new FilterFieldValueDto
                    {
                        Title = dictClient.Title,
                        Value = dictClient.Title
                    };

                    // Appending keeps "не важно" as the first option, ahead of every dictionary
                    // entry.
                    CategoryField.Values.Add(valueDto);
                }
            }
            // Скидка
            DiscountField =  new FilterFieldDto
            {
                FieldId = "txtDiscount",
                FieldTitle = "Скидка",
                FieldType = FilterFieldTypes.Text
            };
            // Бонус
            BonusField =  new FilterFieldDto
            {
                FieldId = "txtBonus",
                FieldTitle = "Бонус",
                FieldType = FilterFieldTypes.Text
            };
            // Запрет начисления бонусов
            EnabledBonusField =  new FilterFieldDto
            {
                FieldId = "chbEnabledBonuses",
                FieldTitle = "Флаг запрета начисления бонусов",
                FieldType = FilterFieldTypes.CheckBox
            };
            // К-Рейтинг
            CreditRaitingField =  new FilterFieldDto
            {
                FieldId = "txtCreditRaiting",
                FieldTitle = "К-Рейтинг",
                FieldType = FilterFieldTypes.Text
            };
            // Кодовое слово
            CodeWordField = new FilterFieldDto
            {
                FieldId = "txtCodeWord",
                FieldTitle = "Кодовое слово",
                FieldType = FilterFieldTypes.Text
            };
            // Характеристика клиента
            CommentField =  new FilterFieldDto
            {
                FieldId = "txtComment",
                FieldTitle = "Характеристика клиента",
                FieldType = FilterFieldTypes.Text
            };
            // Телефон для уведомлений
            NotifyNumberField =  new FilterFieldDto
            {
                FieldId = "txtNotifyNumber",
                FieldTitle = "Телефон для уведомлений",
                FieldType = FilterFieldTypes.Text,
                Disabled = true
            };
            // Почта
            MailField =  new FilterFieldDto
            {
                FieldId = "txtMail",
                FieldTitle = "Электронная почта",
                FieldType = FilterFieldTypes.Text
            };
            // Отсутствие почты
            NoMailField =  new FilterFieldDto
            {
                FieldId = "chbNoMail",
                FieldTitle = "Флаг отсутствия почты",
                FieldType = FilterFieldTypes.CheckBox
            };
            // Способ рассылки
            DeliveryTypeField = new FilterFieldDto
            {
                FieldId = "ddlDeliveryType",
                FieldTitle = "Способ отправки",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };

            // With no dictionary the delivery combobox has no options.
            if (Dictionaries.Config.Dicts.ContainsKey("user_dicts_message_dlivery_type"))
            {
                // Each delivery type from the dictionary becomes one option, in the dictionary's
                // order.
                foreach (DictValue dictDelivery in Dictionaries.Config.Dicts["user_dicts_message_dlivery_type"].Items)
                {
                    // Value is the Title, matching item.MessageDeliveryType, which is later stored
                    // in CurrentValue unchanged.
                    var valueDto = new FilterFieldValueDto
                    {
                        Title = dictDelivery.Title,
                        Value = dictDelivery.Title
                    };

                    // The list started empty, so when the dictionary exists but has no items, the
                    // combobox still has no options.
                    DeliveryTypeField.Values.Add(valueDto);
                }
            }
            // Уведомления
            AgreeDogovorMessagesField =  new FilterFieldDto
            {
                FieldId = "chbAgreeDogovorMessages",
                FieldTitle = "Уведомления",
                FieldType = FilterFieldTypes.CheckBox
            };
            // Реклама
            AgreeReklamaMessagesField =  new FilterFieldDto
            {
                FieldId = "chbAgreeReklamaMessages",
                FieldTitle = "Реклама",
                FieldType = FilterFieldTypes.CheckBox
            };
            // ИНН
            InnField =  new FilterFieldDto
            {
                FieldId = "txtINN",
                FieldTitle = "ИНН",
                FieldType = FilterFieldTypes.Text
            };
            // Снилс
            SnilsField =  new FilterFieldDto
            {
                FieldId = "txtSnils",
                FieldTitle = "СНИЛС",
                FieldType = FilterFieldTypes.Text
            };
            // ОГРНИП
            OgrnIpField =  new FilterFieldDto
            {
                FieldId = "txtOgrnIp",
                FieldTitle = "ОГРНИП",
                FieldType = FilterFieldTypes.Text
            };
            // Дата Регистрации ИП 
            IPDateRegField =  new FilterFieldDto
            {
                FieldId = "txtIPDateReg",
                FieldTitle = "Дата присвоения",
                FieldType = FilterFieldTypes.Date
            };
            // Наименование договора
            SingleContractTitleField =  new FilterFieldDto
            {
                FieldId = "txtSingleContractTitle",
                FieldTitle = "Название",
                FieldType = FilterFieldTypes.Text
            };
            // Номер договора
            SingleContractNumberField =  new FilterFieldDto
            {
                FieldId = "txtSingleContractNumber",
                FieldTitle = "Номер",
                FieldType = FilterFieldTypes.Text
            };
            // Дата договора
            SingleContractDateField =  new FilterFieldDto
            {
                FieldId = "txtSingleContractDate",
                FieldTitle = "Дата",
                FieldType = FilterFieldTypes.Date
            };
            // Запрет заключения договора
            BanField =  new FilterFieldDto
            {
                FieldId = "chbBan",
                FieldTitle = "Запрет на заключение договора",
                FieldType = FilterFieldTypes.CheckBox
            };
            // Категория платежа
            FinCategoryField = new FilterFieldDto
            {
                FieldId = "ctrlCategory",
                FieldTitle = "Категория оплаты",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };
            // Подкатегория платежа
            FinSubCategoryField = new FilterFieldDto
            {
                FieldId = "ctrlSubCat",
                FieldTitle = "Подкатегория оплаты",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };

            // The imprest payment category is never offered as a client's default payment
            // category.
            var categories = CategoriesFactory.GetSortedCategoryList(true)
                .Where(x => x.ItemID != PaymentCategories.Config.PaysCategoryImprest).ToList();
            // Categories keep the order GetSortedCategoryList returns; the imprest category has
            // already been filtered out. Each pass adds one option to FinCategoryField and at most
            // one sub-combobox to FinSubCategoryField.SubItems.
            foreach (FinCategory categoryInfo in categories)
            {
                // Key is built once here and reused below as the FieldId of the matching
                // sub-combobox, so the two must stay in step if the format changes.
                var catDto = new FilterFieldValueDto
                {
                    Title = categoryInfo.Title,
                    Value = categoryInfo.ItemID.ToString(),
                    Key = string.Format("subCategory_{0}", categoryInfo.ItemID)
                };
                // The option is added whether or not a sub-combobox follows, so every listed
                // category can be picked.
                FinCategoryField.Values.Add(catDto);

                // The additional-services category takes its sub-options from the add-services
                // list, not from its own SubCategories. Each sub-combobox reuses the category
                // value's Key as its FieldId, which links the two. For example, category 5 gives
                // Key and FieldId "subCategory_5".
                if (categoryInfo.ItemID == PaymentCategories.Config.PaysCategoryAddServices)
                {
                    // категория допуслуги
                    var subCatDto = new FilterFieldDto
                    {
                        FieldId = catDto.Key,
                        FieldTitle = catDto.Title,
                        FieldType = FilterFieldTypes.Combobox,
                        Values = new List<FilterFieldValueDto>(),
                        SubItems = new List<FilterFieldDto>()
                    };

                    // Add-service titles become the sub-options, with title and value the same
                    // text.
                    var adds = AddServices.Config.GetSortedAddSeviceList(true, null);
                    foreach (var add in adds)
                    {
                        var valueDto = new FilterFieldValueDto
                        {
                            Title = add.Title,
                            Value = add.Title
                        };
                        // Options are appended in the order the add-service list returns them.
                        subCatDto.Values.Add(valueDto);
                    }

                    // The add-services sub-combobox is added even when the add-service list is
                    // empty, unlike ordinary categories, which need at least one subcategory.
                    FinSubCategoryField.SubItems.Add(subCatDto);
                }
                else
                {
                    // A category with no subcategories gets no sub-combobox. The Key on its value
                    // then points at no entry in FinSubCategoryField.SubItems.
                    if (categoryInfo.SubCategories.Count > 0)
                    {
                        // Built exactly like the add-services sub-combobox, so the client side
                        // finds it by the same subCategory_{id} FieldId.
                        var subCatDto = new FilterFieldDto
                        {
                            FieldId = catDto.Key,
                            FieldTitle = catDto.Title,
                            FieldType = FilterFieldTypes.Combobox,
                            Values = new List<FilterFieldValueDto>(),
                            SubItems = new List<FilterFieldDto>()
                        };

                        // Subcategories are plain strings; each one serves as both title and
                        // value.
                        foreach (var subcatTitle in categoryInfo.SubCategories)
                        {
                            var valueDto = new FilterFieldValueDto
                            {
                                Title = subcatTitle,
                                Value = subcatTitle
                            };
                            // Order follows the category's SubCategories list.
                            subCatDto.Values.Add(valueDto);
                        }

                        // Only categories with at least one subcategory reach this point.
                        FinSubCategoryField.SubItems.Add(subCatDto);
                    }
                }
            }
            // Идентификатор клиента в системе учета
            IntegrationIdField =  new FilterFieldDto
            {
                FieldId = "txtIntegrationId",
                FieldTitle = "Идентификатор",
                FieldType = FilterFieldTypes.Text,
                Disabled = true
            };
            // Группы клиентов
            ClientsGroupField = new FilterFieldDto
            {
                FieldId = "ddlClientsGroup",
                FieldTitle = "Группы клиента",
                FieldType = FilterFieldTypes.CheckedList,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };

            // Client groups use the dictionary Code as their value, unlike the other dictionaries,
            // which use Title.
            if (Dictionaries.Config.Dicts.ContainsKey("user_dicts_client_types"))
            {
                // Each client-type entry becomes one checked-list option. Code goes into Value, so
                // the stored group codes joined below can be matched against it.
                foreach (DictValue dictDelivery in Dictionaries.Config.Dicts["user_dicts_client_types"].Items)
                {
                    var valueDto = new FilterFieldValueDto
                    {
                        Title = dictDelivery.Title,
                        Value = dictDelivery.Code
                    };

                    // With no "user_dicts_client_types" dictionary, the checked list has no
                    // options at all.
                    ClientsGroupField.Values.Add(valueDto);
                }
            }

            // Код 1
            Code1Field =  new FilterFieldDto
            {
                FieldId = "txtCode1",
                FieldTitle = "Код 1",
                FieldType = FilterFieldTypes.Text
            };
            // Код 2
            Code2Field =  new FilterFieldDto
            {
                FieldId = "txtCode2",
                FieldTitle = "Код 2",
                FieldType = FilterFieldTypes.Text
            };
            // Лицевой счет
            InitialPersonalAccountField =  new FilterFieldDto
            {
                FieldId = "txtInitialPersonalAccount",
                FieldTitle = "Лицевой счет",
                FieldType = FilterFieldTypes.Text
            };
            // Доход
            InitialProfitField =  new FilterFieldDto
            {
                FieldId = "txtInitialProfit",
                FieldTitle = "Доход",
                FieldType = FilterFieldTypes.Text
            };
            // Бонусы
            InitialBonusesField =  new FilterFieldDto
            {
                FieldId = "txtInitialBonuses",
                FieldTitle = "Бонусы",
                FieldType = FilterFieldTypes.Text
            };
            // Запрет на подключение через API
            ApiDisabledField =  new FilterFieldDto
            {
                FieldId = "chbApiDisabled",
                FieldTitle = "Запрет на подключение через API",
                FieldType = FilterFieldTypes.CheckBox
            };
            // Установлено мобильное приложение
            MobileAppExistsField = new FilterFieldDto
            {
                FieldId = "chbMobileAppExists",
                FieldTitle = "Установлено мобильное приложение",
                FieldType = FilterFieldTypes.CheckBox
            };
            // Дата рождения
            DateBirthdayField =  new FilterFieldDto
            {
                FieldId = "ctrlPersonDefaultInfo1_DateBirthday",
                FieldTitle = "Дата рождения",
                FieldType = FilterFieldTypes.Date
            };
            
            // The default citizenship serves both as the citizenship default and inside the first
            // two document-type titles.
            var defaultCitizenship = Passport.GetDefaultCitizenShip();
            // Гражданство
            RepairTypeField = new FilterFieldDto
            {
                FieldId = "",
                FieldTitle = "Гражданство",
                FieldType = FilterFieldTypes.Combobox,
                DefaultValue = defaultCitizenship,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };

            // With no citizenship dictionary, only the default value from Passport remains and
            // there are no options.
            if (Dictionaries.Config.Dicts.ContainsKey("user_dicts_client_citizenship"))
            {
                // Citizenship options use Title for both text and value. The default citizenship
                // from Passport is not checked against this list.
                foreach (DictValue dictclientCit in Dictionaries.Config.Dicts["user_dicts_client_citizenship"].Items)
                {
                    var valueDto = new FilterFieldValueDto
                    {
                        Title = dictclientCit.Title,
                        Value = dictclientCit.Title
                    };

                    // A client's CitizenShip is later written to CurrentValue as is, so it lines
                    // up with an option only when it equals one of these titles.
                    RepairTypeField.Values.Add(valueDto);
                }
            }
            //Пол
            SexField =  new FilterFieldDto
            {
                FieldId = "",
                FieldTitle = "Пол",
                FieldType = FilterFieldTypes.Combobox,
                DefaultValue = "М",
                Values = new List<FilterFieldValueDto>
                            {
                                new FilterFieldValueDto { Title = "М", Value = "М" },
                                new FilterFieldValueDto { Title = "Ж", Value = "Ж" }
                            },
                SubItems = new List<FilterFieldDto>()
            };

            // Форма собственности
            LegalTypeField = new FilterFieldDto
            {
                FieldId = "ctrlLegalDefaultInfo2_DdlLegalType",
                FieldTitle = "Форма собственности",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };

            // Company legal-type options come from their own dictionary; when it is absent, the
            // combobox stays empty.
            if (Dictionaries.Config.Dicts.ContainsKey("user_dicts_company_legal_type"))
            {
                // Each entry uses its Title as both label and value, which item.CompanyType is
                // later compared against through CurrentValue.
                foreach (DictValue dictLegalType in Dictionaries.Config.Dicts["user_dicts_company_legal_type"].Items)
                {
                    var valueDto = new FilterFieldValueDto
                    {
                        Title = dictLegalType.Title,
                        Value = dictLegalType.Title
                    };

                    LegalTypeField.Values.Add(valueDto);
                }
            }
            // Название компнии/сокращенное 
            CompanyNameField =  new FilterFieldDto
            {
                FieldId = "ctrlLegalDefaultInfo2_TxtCompanyName",
                FieldTitle = "Наименование юридического лица",
                FieldType = FilterFieldTypes.Text
            };
            // Должность руководителя
            CeoPositionField = new FilterFieldDto
            {
                FieldId = "ctrlLegalDefaultInfo2_DdlCeoPosition",
                FieldTitle = "Должность руководителя",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };

            // CEO positions follow the same pattern: no dictionary means an empty option list.
            if (Dictionaries.Config.Dicts.ContainsKey("user_dicts_ceo_position"))
            {
                // Titles become values, matching item.CeoPositionName stored later in
                // CurrentValue.
                foreach (DictValue dictCPosition in Dictionaries.Config.Dicts["user_dicts_ceo_position"].Items)
                {
                    var valueDto = new FilterFieldValueDto
                    {
                        Title = dictCPosition.Title,
                        Value = dictCPosition.Title
                    };

                    CeoPositionField.Values.Add(valueDto);
                }
            }
            // Инн юр лица
            CompanyInnField =  new FilterFieldDto
            {
                FieldId = "ctrlLegalDefaultInfo2_TxtCompanyInn",
                FieldTitle = "ИНН",
                FieldType = FilterFieldTypes.Text
            };
            // КПП
            CompanyKppField =  new FilterFieldDto
            {
                FieldId = "ctrlLegalDefaultInfo2_TxtCompanyKpp",
                FieldTitle = "КПП",
                FieldType = FilterFieldTypes.Text
            };
            // Тата регистрации юр лица
            CompanyDateRegistrationField =  new FilterFieldDto
            {
                FieldId = "ctrlLegalDefaultInfo2_TxtCompanyDateRegistration",
                FieldTitle = "Дата присвоения",
                FieldType = FilterFieldTypes.Date
            };
            // ОГРН юр лица
            CompanyOgrnField =  new FilterFieldDto
            {
                FieldId = "ctrlLegalDefaultInfo2_TxtCompanyOgrn",
                FieldTitle = "ОРГН",
                FieldType = FilterFieldTypes.Text
            };
            // ОКПО
            CompanyOkpoField =  new FilterFieldDto
            {
                FieldId = "ctrlLegalDefaultInfo2_TxtCompanyOkpo",
                FieldTitle = "ОКПО",
                FieldType = FilterFieldTypes.Text
            };
            // Документы клиента
            DocumentTypeField = new FilterFieldDto
            {
                FieldId = "DocumentType",
                FieldTitle = "Тип пасспорта",
                FieldType = FilterFieldTypes.Combobox,
                DefaultValue = "0",
                Values = new List<FilterFieldValueDto>
                            {
                                new FilterFieldValueDto { Title = "Паспорт гражданина " + defaultCitizenship, Value = "0" },
                                new FilterFieldValueDto { Title = "Вид на жительство в " + defaultCitizenship, Value = "1" },
                                new FilterFieldValueDto { Title = "Паспорт гражданина иностранного государства", Value = "2" }
                            },
                SubItems = new List<FilterFieldDto>()
            };

            // Должность подписанта 
            CompanyDefaultSignerPositionField =  new FilterFieldDto
            {
                FieldId = "txtCompanyDefaultSignerPosition",
                FieldTitle = "Должность",
                FieldType = FilterFieldTypes.Text
            };
            // Полномочия подписанта 
            CompanyDefaultSignerLawBaseField =  new FilterFieldDto
            {
                FieldId = "txtCompanyDefaultSignerLawBase",
                FieldTitle = "Действующий на основании",
                FieldType = FilterFieldTypes.Text
            };
            // Коды ОКВЭД
            OkvedField =  new FilterFieldDto
            {
                FieldId = "txtOkved",
                FieldTitle = "Коды ОКВЭД",
                FieldType = FilterFieldTypes.Text
            };
            // Основной вид деятельности
            CompanyMainActivityField =  new FilterFieldDto
            {
                FieldId = "txtCompanyMainActivity",
                FieldTitle = "Основной вид деятельности",
                FieldType = FilterFieldTypes.Text
            };
            // Код ОКСМ
            CompanyPlaceOKSMCodeField =  new FilterFieldDto
            {
                FieldId = "txtCompanyPlaceOKSMCode",
                FieldTitle = "Код ОКСМ",
                FieldType = FilterFieldTypes.Text
            };
            //Телефоны
            PhonesInfo = new JsonCollectionDto { EmptyObject = new PhoneDto(), ValsKey = "ctrlPhonesTable" };
            // Банковские карты
            BankCardsInfo = new JsonCollectionDto { EmptyObject = new BankCardDto(), ValsKey = "lstCards" };
            // Контактные лица
            ContactPersonsInfo = new JsonCollectionDto { EmptyObject = new ContactPersonDto(), ValsKey = "ctrlContactPersons_Contacts" };

            // From here the two branches only fill values. The field definitions and option lists
            // built above are the same for an existing client and a new one.
            if (item != null)
            {
                // Images come straight from the client; the new-client branch creates an empty
                // XImagesContainer instead.
                Images = item.Images;
                
                // When Phones is null the collection stays null rather than empty. The same holds
                // for bank cards and contact persons below.
                PhonesInfo.Collection = item.Phones?.ToDto(userProfile.PersonalDataAccessLevel).Select(x => (object)x).ToList();
                // The same item.BonusCard also decides, a few steps below, whether discount and
                // bonus become read-only.
                BonusCardInfo = FieldViewDto.CreateComplexField(item.BonusCard, "infoBonusCard", "");
                BankCardsInfo.Collection = item.BankCards?.ToDto(userProfile.PersonalDataAccessLevel).Select(x => (object)x).ToList();
                ContactPersonsInfo.Collection = item.ContactPersons?.ToDto(userProfile.PersonalDataAccessLevel).Select(x => (object)x).ToList();

                // This replaces the AnketaPanel set by the property initializer with the panel
                // built for this client.
                AnketaPanel = clientDtoFactory.GetAnketaField(item);

                // The legal status is sent as its numeric value so that it matches the combobox
                // option values.
                LegalStatusField.CurrentValue = ((long) item.ClientLegalStatus).ToString();
                // The category text goes in as stored, with no check that it is one of the options
                // built above.
                CategoryField.CurrentValue = item.ClientCategory;
                // A discount of zero or less is shown as an empty box, not "0".
                DiscountField.CurrentValue = item.Discount > 0 ? item.Discount.FormatSumm() : "";
                // Same rule as the discount: a bonus percent of 0 or less shows as "" rather than
                // a formatted zero.
                BonusField.CurrentValue = item.BonusPercent > 0 ? item.BonusPercent.FormatSumm() : "";
                // When the client holds a non-empty bonus card, discount and bonus are locked and
                // cannot be edited in the form.
                if (item.BonusCard != null && !item.BonusCard.IsEmpty)
                {
                    // Locking happens only here; for new clients both fields stay editable.
                    DiscountField.Disabled = true;
                    BonusField.Disabled = true;
                }
                // The checkbox value is the negation of the stored DontAddBonuses flag.
                EnabledBonusField.CurrentValue = (!item.DontAddBonuses).ToString();
                // A zero or negative rating leaves the field empty.
                if (item.CreditRaiting > 0)
                {
                    // int-style ToString, with no sum formatting, unlike discount and bonus.
                    CreditRaitingField.CurrentValue = item.CreditRaiting.ToString();
                }
                CodeWordField.CurrentValue = item.CodeWord;
                CommentField.CurrentValue = item.Comment;
                // maskPersonalData was worked out at the top of the constructor from
                // PersonalDataAccessLevel against the Basiс level.
                if (maskPersonalData)
                {
                    // The masked mail is also what NoMailField compares below, so masking changes
                    // the input to that check.
                    MailField.CurrentValue = item.Email.MaskMail();
                    // A missing notification phone shows as "".
                    NotifyNumberField.CurrentValue = item.Phones?.NotificationPhone?.MaskedPhone ?? "";
                }
                else
                {
                    // Unmasked users see the stored e-mail and the formatted notification phone;
                    // the field stays disabled either way, as set in its definition.
                    MailField.CurrentValue = item.Email;
                    NotifyNumberField.CurrentValue = item.Phones?.NotificationPhone?.FormattedPhone ?? "";
                }

                // This compares the already filled mail value, so it has to stay after the
                // masked/unmasked branch that sets MailField.
                NoMailField.CurrentValue = (MailField.CurrentValue == Config.NoMailValue).ToString();
                // The delivery type is stored text, paired with the Title-based options of
                // DeliveryTypeField.
                DeliveryTypeField.CurrentValue = item.MessageDeliveryType;
                // Both agreement flags are written as bool.ToString(), that is "True" or "False".
                AgreeDogovorMessagesField.CurrentValue = item.AgreeDogovorMessages.ToString();
                AgreeReklamaMessagesField.CurrentValue = item.AgreeReklamaMessages.ToString();
                InnField.CurrentValue = item.INN;
                SnilsField.CurrentValue = item.Snils;
                // INN, SNILS and OGRNIP are copied without formatting or masking.
                OgrnIpField.CurrentValue = item.OgrnIp;
                // IP registration date and company registration date share
                // CompanyRegistrationDate; a null date shows as "".
                IPDateRegField.CurrentValue = item.CompanyRegistrationDate?.ToShortDateString() ?? "";
                SingleContractTitleField.CurrentValue = item.SingleContractTitle;
                SingleContractNumberField.CurrentValue = item.SingleContractNumber;
                SingleContractDateField.CurrentValue = item.SingleContractDate;
                // IsBanned is shown through the ban checkbox as "True" or "False".
                BanField.CurrentValue = item.IsBanned.ToString();
                // The payment category id is sent as a string so that it matches the Value of
                // FinCategoryField options.
                FinCategoryField.CurrentValue = item.DefaultPaymentCategoryId.ToString();
                // IntegrationIdField was created with Disabled = true, so this value is shown
                // read-only.
                IntegrationIdField.CurrentValue = item.WebUiIntegrationCodeRedundancy;
                // Group codes are sent as one "|"-separated string, for example codes A and B give
                // "A|B". This matches ClientsGroupField values, which carry Code rather than
                // Title.
                ClientsGroupField.CurrentValue = item.ClientGroupCodes.JoinSeparator("|");
                // Custom codes go in unchanged; null stays null.
                Code1Field.CurrentValue = item.CustomCode1;
                Code2Field.CurrentValue = item.CustomCode2;
                // Initial balance, profit and bonuses always go through FormatSumm, so a zero
                // amount is formatted rather than left empty as discount and bonus are.
                InitialPersonalAccountField.CurrentValue = item.InitialClientAccountBalance.FormatSumm();
                InitialProfitField.CurrentValue = item.InitialClientProfit.FormatSumm();
                InitialBonusesField.CurrentValue = item.InitialClientBonuses.FormatSumm();
                ApiDisabledField.CurrentValue = item.APIDisabled.ToString();
                MobileAppExistsField.CurrentValue = item.MobileAppExists.ToString();
                // The FIO block goes under the id "ctrlPersonDefaultInfo1_CtrlFio"; item.FIO is
                // read again below for the gender.
                FioPerson = FieldViewDto.CreateComplexField(item.FIO, "ctrlPersonDefaultInfo1_CtrlFio", "ФИО");
                // Birthdays at or before the system minimum date are treated as unset and leave
                // the field empty.
                if (DateTime2.MinSystemDate < item.Birthday)
                {
                    // The birthday uses Config.DefaultDateFormat, while the registration dates use
                    // ToShortDateString, which follows the current culture.
                    DateBirthdayField.CurrentValue = item.Birthday.ToString(Config.DefaultDateFormat);
                }
                // RepairTypeField is the citizenship combobox built above; the stored citizenship
                // text goes in unchanged.
                RepairTypeField.CurrentValue = item.CitizenShip;
                // Any gender other than Male or Female leaves SexField.CurrentValue unassigned.
                switch (item.FIO.Gender)
                {
                    // "М" and "Ж" match the only two options SexField defines.
                    case Gender.Male:
                        SexField.CurrentValue = "М";
                        break;
                    case Gender.Female:
                        SexField.CurrentValue = "Ж";
                        break;
                }

                // The living-place block is built from item.LeavingPlaceValue.
                LivingPlace = FieldViewDto.CreateComplexField(item.LeavingPlaceValue, "ctrlPersonDefaultInfo1_CtrlLivingPlace", "Адрес фактического места жительства");

                // A missing photo gives an empty PhotoId. PhotoUrl is only built when a URL part
                // exists, otherwise it keeps its "" default.
                PhotoId = item.ClientPhoto?.GetRealValue() ?? "";
                // PhotoId is never null here, because of the ?? "" above; a null URL part is
                // turned into "" too, so the check below covers both.
                var partialUrl = PhotoHelper.GetUrlPart(PhotoId) ?? "";
                if (!string.IsNullOrEmpty(partialUrl))
                {
                    // For example, the part "ab/cd" gives ServiceUrl + "clients/ab/cd_small.jpg".
                    string neededSize = partialUrl + "_small.jpg";
                    // The URL points at the small variant of the photo under the clients path of
                    // Config.ServiceUrl.
                    PhotoUrl = Config.ServiceUrl + "clients/" + neededSize;
                }

                // Company fields come after the personal ones; a client of any legal status gets
                // both groups filled.
                LegalTypeField.CurrentValue = item.CompanyType;
                CompanyNameField.CurrentValue = item.CompanyName;
                CeoPositionField.CurrentValue = item.CeoPositionName;
                // The CEO name becomes a complex FIO block, like the person's own name.
                CeoFio = FieldViewDto.CreateComplexField(item.CeoName, "ctrlLegalDefaultInfo2_CtrlCeoFio", "ФИО руководителя");
                // Company INN and personal INN are filled from the same item.INN.
                CompanyInnField.CurrentValue = item.INN;
                // KPP, OGRN and OKPO are copied unchanged.
                CompanyKppField.CurrentValue = item.CompanyKpp;
                CompanyDateRegistrationField.CurrentValue = item.CompanyRegistrationDate?.ToShortDateString() ?? "";
                CompanyOgrnField.CurrentValue = item.CompanyOgrn;
                CompanyOkpoField.CurrentValue = item.CompanyOkpo;
                // Registration address block; the same CompanyFactAddress fills the actual-address
                // block further down.
                CompanyAddress = FieldViewDto.CreateComplexField(item.CompanyFactAddress, "ctrlLegalDefaultInfo2_CtrlCompanyAddress", "Адрес регистрации");
                // The numeric passport type must match the "0"/"1"/"2" values of
                // DocumentTypeField.
                DocumentTypeField.CurrentValue = ((long) item.PassportType).ToString();
                // The main passport object is passed through whole as an IPassport, not as
                // separate form fields.
                ClientDocument = item.MainPassport;
                // Driver licence, personal bank and job place are complex blocks with empty
                // titles, unlike the titled company blocks.
                DriverLicenceInfo = FieldViewDto.CreateComplexField(item.DriverLicenceInfo, "infoDriverLicence", "");
                BankPersonInfo = FieldViewDto.CreateComplexField(item.Bank, "infoBankPerson", "");
                JobPlaceInfo = FieldViewDto.CreateComplexField(item.JobPlace, "ctrlJobPlace", "");
                // The default signer's name, position and legal basis are filled together as one
                // group of three.
                CompanyDefaultSignerNameInfo = FieldViewDto.CreateComplexField(item.CompanyDefaultSignerName, "ctrlCompanyDefaultSignerName", "ФИО");
                CompanyDefaultSignerPositionField.CurrentValue = item.CompanyDefaultSignerPosition;
                CompanyDefaultSignerLawBaseField.CurrentValue = item.CompanyDefaultSignerLawBase;
                // The company bank details and the personal bank info both come from item.Bank.
                CompanyBankInfo = FieldViewDto.CreateComplexField(item.Bank, "ctrlCompanyBank", "Банковские реквизиты");
                // The company address and the actual address both come from CompanyFactAddress.
                CompanyActualAddressInfo = FieldViewDto.CreateComplexField(item.CompanyFactAddress, "ctrlCompanyActualAddress", "Фактический адрес");
                // The chief accountant's name becomes an FIO block titled "Главный бухгалтер".
                CompanyAccountantNameInfo = FieldViewDto.CreateComplexField(item.CompanyGeneralAccountantName, "ctrlCompanyAccountantName", "Главный бухгалтер");
                // The OKVED codes, main activity and OKSM code are copied as stored text.
                OkvedField.CurrentValue = item.CompanyOkved;
                CompanyMainActivityField.CurrentValue = item.CompanyMainActivity;
                CompanyPlaceOKSMCodeField.CurrentValue = item.CompanyAddressCodeOKSM;
            }
            else
            {
                // With no item the base type cannot be taken from it, so it is set to Client here.
                BaseObjectType = BaseObjectTypes.Client;
                // A new client gets an empty images container. Phones, bank cards and contact
                // persons keep the Collection JsonCollectionDto starts with, since only
                // EmptyObject and ValsKey were set above.
                Images = new XImagesContainer();
                
               
                // A fresh BonusCard stands in for the missing card, so BonusCardInfo is built for
                // new clients too.
                BonusCardInfo = FieldViewDto.CreateComplexField(new BonusCard(), "infoBonusCard", "");
                // Passing null builds the questionnaire panel for a client that does not exist
                // yet.
                AnketaPanel = clientDtoFactory.GetAnketaField(null);

                // A new client starts with every plain field empty or "False". Complex fields get
                // fresh empty objects, so none of them is null.
                LegalStatusField.CurrentValue = "";
                // CurrentValue is "" even though the field's DefaultValue holds the Person code
                // set in its definition.
                CategoryField.CurrentValue = "";
                DiscountField.CurrentValue = "";
                BonusField.CurrentValue = "";
                // For a new client this follows the money config: the string "1" gives "False", any
                // other value gives "True".
                EnabledBonusField.CurrentValue = (Money.Config.DefaultDontAddBonuses != "1").ToString();
                CreditRaitingField.CurrentValue = "";
                CodeWordField.CurrentValue = "";
                CommentField.CurrentValue = "";
                NotifyNumberField.CurrentValue = "";
                MailField.CurrentValue = "";
                // false.ToString() gives "False", the same text the edit branch produces for unset
                // flags.
                NoMailField.CurrentValue = false.ToString();
                DeliveryTypeField.CurrentValue = "";
                // A new client starts with both contract and advertising notifications agreed.
                AgreeDogovorMessagesField.CurrentValue = true.ToString();
                AgreeReklamaMessagesField.CurrentValue = true.ToString();
                InnField.CurrentValue = "";
                SnilsField.CurrentValue = "";
                OgrnIpField.CurrentValue = "";
                IPDateRegField.CurrentValue = "";
                SingleContractTitleField.CurrentValue = "";
                SingleContractNumberField.CurrentValue = "";
                SingleContractDateField.CurrentValue = "";
                BanField.CurrentValue = false.ToString();
                // Both payment combobox values start empty. This is the only place
                // FinSubCategoryField.CurrentValue is assigned; the edit branch leaves it
                // unassigned.
                FinCategoryField.CurrentValue = "";
                FinSubCategoryField.CurrentValue = "";
                IntegrationIdField.CurrentValue = "";
                // An empty string means no client groups are checked, the same as an empty join in
                // the edit branch.
                ClientsGroupField.CurrentValue = "";
                Code1Field.CurrentValue = "";
                Code2Field.CurrentValue = "";
                InitialPersonalAccountField.CurrentValue = "";
                InitialProfitField.CurrentValue = "";
                InitialBonusesField.CurrentValue = "";
                ApiDisabledField.CurrentValue = false.ToString();
                MobileAppExistsField.CurrentValue = false.ToString();
                FioPerson = FieldViewDto.CreateComplexField(new Fio(), "ctrlPersonDefaultInfo1_CtrlFio", "ФИО");
                DateBirthdayField.CurrentValue = "";
                // Citizenship and sex start as "", while their DefaultValue stays as defined
                // above: the Passport default citizenship and "М".
                RepairTypeField.CurrentValue = "";
                SexField.CurrentValue = "";
                LivingPlace = FieldViewDto.CreateComplexField(new Address(), "ctrlPersonDefaultInfo1_CtrlLivingPlace", "Адрес фактического места жительства");

                // These repeat the "" property initializers, so both photo values are explicitly
                // empty for a new client.
                PhotoId = "";
                PhotoUrl = "";
                LegalTypeField.CurrentValue = "";
                CompanyNameField.CurrentValue = "";
                
                CeoPositionField.CurrentValue = "";
                CeoFio = FieldViewDto.CreateComplexField(new Fio(), "ctrlLegalDefaultInfo2_CtrlCeoFio", "ФИО руководителя");
                CompanyInnField.CurrentValue = "";
                CompanyKppField.CurrentValue = "";
                CompanyDateRegistrationField.CurrentValue = "";
                CompanyOgrnField.CurrentValue = "";
                CompanyOkpoField.CurrentValue = "";
                CompanyAddress = FieldViewDto.CreateComplexField(new Address(), "ctrlLegalDefaultInfo2_CtrlCompanyAddress", "Адрес регистрации");
                // DocumentTypeField.CurrentValue is "" while its DefaultValue is "0".
                DocumentTypeField.CurrentValue = "";
                // A new client starts with an empty full passport as its document.
                ClientDocument = new PassportFull();
                // Each complex block gets a new empty object of the type the edit branch takes
                // from the client, so the form has the same structure in both cases.
                DriverLicenceInfo = FieldViewDto.CreateComplexField(new DriverLicence(), "infoDriverLicence", "");
                BankPersonInfo = FieldViewDto.CreateComplexField(new BankInfo(), "infoBankPerson", "");
                JobPlaceInfo = FieldViewDto.CreateComplexField(new JobPlace(), "ctrlJobPlace", "");
                CompanyDefaultSignerNameInfo = FieldViewDto.CreateComplexField(new Fio(), "ctrlCompanyDefaultSignerName", "ФИО");
                CompanyDefaultSignerPositionField.CurrentValue = "";
                CompanyDefaultSignerLawBaseField.CurrentValue = "";
                // As in the edit branch, the company bank block and the personal bank block are
                // both made from BankInfo; here each gets its own empty instance.
                CompanyBankInfo = FieldViewDto.CreateComplexField(new BankInfo(), "ctrlCompanyBank", "Банковские реквизиты");
                CompanyActualAddressInfo = FieldViewDto.CreateComplexField(new Address(), "ctrlCompanyActualAddress", "Фактический адрес");
                CompanyAccountantNameInfo = FieldViewDto.CreateComplexField(new Fio(), "ctrlCompanyAccountantName", "Главный бухгалтер");
                // The last three text fields end with "" like the rest of the new-client values.
                OkvedField.CurrentValue = "";
                CompanyMainActivityField.CurrentValue = "";
                CompanyPlaceOKSMCodeField.CurrentValue = "";
            }
        }

        /// <summary>
        /// Set in both branches: from the client, or as a new empty container.
        /// </summary>
        public XImagesContainer Images { get; set; }
        /// <summary>
        /// ValsKey names the form control for the phone list, and EmptyObject is a blank PhoneDto.
        /// </summary>
        public JsonCollectionDto PhonesInfo { get; set; }
        public FieldViewDto BonusCardInfo { get; set; }
        public JsonCollectionDto BankCardsInfo { get; set; }
        /// <summary>
        /// Holds ContactPersonDto entries, with the level-dependent masking of ToDto when a client
        /// is given.
        /// </summary>
        public JsonCollectionDto ContactPersonsInfo { get; set; }
        
        public FilterFieldDto LegalStatusField { get; set; }
        public FilterFieldDto CategoryField { get; set; }
        
        public FilterFieldDto DiscountField { get; set; }
        public FilterFieldDto BonusField { get; set; }
        /// <summary>
        /// Shown as the negation of the stored DontAddBonuses flag; for new clients it follows
        /// Money.Config.DefaultDontAddBonuses.
        /// </summary>
        public FilterFieldDto EnabledBonusField { get; set; }
        public FilterFieldDto CreditRaitingField { get; set; }
        public FilterFieldDto CodeWordField { get; set; }
        public FilterFieldDto CommentField { get; set; }
        /// <summary>
        /// Always disabled; it holds the masked or formatted notification phone.
        /// </summary>
        public FilterFieldDto NotifyNumberField { get; set; }
        public FilterFieldDto MailField { get; set; }
        /// <summary>
        /// Not read from the client; it is "True" only when the shown mail equals
        /// Config.NoMailValue.
        /// </summary>
        public FilterFieldDto NoMailField { get; set; }
        public FilterFieldDto DeliveryTypeField { get; set; }
        public FilterFieldDto AgreeDogovorMessagesField { get; set; }
        public FilterFieldDto AgreeReklamaMessagesField { get; set; }
        public FilterFieldDto InnField { get; set; }
        public FilterFieldDto SnilsField { get; set; }
        public FilterFieldDto OgrnIpField { get; set; }
        public FilterFieldDto IPDateRegField { get; set; }
        public FilterFieldDto SingleContractTitleField { get; set; }
        public FilterFieldDto SingleContractNumberField { get; set; }
        public FilterFieldDto SingleContractDateField { get; set; }
        public FilterFieldDto BanField { get; set; }
        /// <summary>
        /// Option values are category ids as strings; each option's Key names a sub-combobox in
        /// FinSubCategoryField.SubItems, when there is one.
        /// </summary>
        public FilterFieldDto FinCategoryField { get; set; }
        /// <summary>
        /// Holds no options of its own; its SubItems are the per-category sub-comboboxes.
        /// </summary>
        public FilterFieldDto FinSubCategoryField { get; set; }
        /// <summary>
        /// Always disabled, showing item.WebUiIntegrationCodeRedundancy.
        /// </summary>
        public FilterFieldDto IntegrationIdField { get; set; }
        /// <summary>
        /// Options carry dictionary codes, and CurrentValue is the codes joined with "|".
        /// </summary>
        public FilterFieldDto ClientsGroupField { get; set; }
        public FilterFieldDto Code1Field { get; set; }
        public FilterFieldDto Code2Field { get; set; }
        public FilterFieldDto InitialPersonalAccountField { get; set; }
        public FilterFieldDto InitialProfitField { get; set; }
        public FilterFieldDto InitialBonusesField { get; set; }
        public FilterFieldDto ApiDisabledField { get; set; }
        public FilterFieldDto MobileAppExistsField { get; set; }

        public FieldViewDto FioPerson { get; set; }
        public FilterFieldDto DateBirthdayField { get; set; }
        /// <summary>
        /// Despite its name, this is the citizenship combobox, with DefaultValue taken from
        /// Passport.GetDefaultCitizenShip().
        /// </summary>
        public FilterFieldDto RepairTypeField { get; set; }
        /// <summary>
        /// Never null after either constructor branch runs: "" when the client has no photo.
        /// </summary>
        public string PhotoId { get; set; } = "";
        /// <summary>
        /// Stays "" unless the photo id yields a URL part.
        /// </summary>
        public string PhotoUrl { get; set; } = "";
        public FilterFieldDto SexField { get; set; }
        public FieldViewDto LivingPlace { get; set; }

        public FilterFieldDto LegalTypeField { get; set; }
        public FilterFieldDto CompanyNameField { get; set; }
        public FilterFieldDto CeoPositionField { get; set; }
        public FieldViewDto CeoFio { get; set; }
        /// <summary>
        /// Filled from the same item.INN as InnField.
        /// </summary>
        public FilterFieldDto CompanyInnField { get; set; }
        public FilterFieldDto CompanyKppField { get; set; }
        /// <summary>
        /// Shares item.CompanyRegistrationDate with IPDateRegField, formatted the same way.
        /// </summary>
        public FilterFieldDto CompanyDateRegistrationField { get; set; }
        public FilterFieldDto CompanyOgrnField { get; set; }
        public FilterFieldDto CompanyOkpoField { get; set; }
        public FieldViewDto CompanyAddress { get; set; }

        public FilterFieldDto DocumentTypeField { get; set; }
        /// <summary>
        /// The client's MainPassport, or an empty PassportFull for a new client.
        /// </summary>
        public IPassport ClientDocument { get; set; }
        public FieldViewDto DriverLicenceInfo { get; set; }
        public FieldViewDto BankPersonInfo { get; set; }
        public FieldViewDto JobPlaceInfo { get; set; }
        public FieldViewDto CompanyDefaultSignerNameInfo { get; set; }
        public FilterFieldDto CompanyDefaultSignerPositionField { get; set; }
        public FilterFieldDto CompanyDefaultSignerLawBaseField { get; set; }
        /// <summary>
        /// Built from item.Bank, the same source as BankPersonInfo.
        /// </summary>
        public FieldViewDto CompanyBankInfo { get; set; }
        /// <summary>
        /// Built from CompanyFactAddress, the same source as CompanyAddress.
        /// </summary>
        public FieldViewDto CompanyActualAddressInfo { get; set; }
        public FieldViewDto CompanyAccountantNameInfo { get; set; }
        public FilterFieldDto OkvedField { get; set; }
        public FilterFieldDto CompanyMainActivityField { get; set; }
        public FilterFieldDto CompanyPlaceOKSMCodeField { get; set; }
        /// <summary>
        /// Initialized so that it is never null, even when the parameterless constructor is used.
        /// </summary>
        public FieldViewDto AnketaPanel { get; set; } = new FieldViewDto();
    }
}
