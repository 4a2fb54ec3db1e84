/*
 * Assembles the client card's primary view from a loaded ClientInfo and the viewing user's
 * profile. The constructor fills grouped display fields for main data, notification policy and
 * custom codes, plus editable filter fields, JSON collections of related records, and descriptors
 * for tables and asynchronously loaded blocks. Those descriptors come from a ClientDtoFactory
 * created for each call. The profile's personal data access level decides whether the code word,
 * e-mail and notification phone are shown plainly, masked or hidden. Each field is built in one
 * reused local and appended to its group, so the order of Add calls sets the order of fields
 * within each group.
 */
namespace DRADELIN.Base.Modules.DtoFactory.Clients
{
    using System;

    using System.Collections.Generic;
    using System.Web;
    using System.Linq;


    using System.Web.Security;
    using Newtonsoft.Json;
    using DRADELIN.Base.Classes;
    using DRADELIN.Base.Modules.DtoFactory.Classes;
    using DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView;
    using DRADELIN.Base.Users.Dto;
    using DRADELIN.Controls;
    using DRADELIN.Images.Dom;
    using DRADELIN.Base.UserRoles;
    using DRADELIN.Base.Dictionaries;
    using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
    using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
    using DRADELIN.Base.Clients;
    using DRADELIN.Base.Clients.Agreement;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Clients;

    public class PrimaryClientDto : BaseClientDto
    {
        /// <summary>
        /// Leaves properties at their initializers: PhotoUrl is empty, the groups and panels are
        /// new empty objects, and the tables, blocks, filter fields and collections are null.
        /// </summary>
        public PrimaryClientDto()
        {
        }
        /// <summary>
        /// Requires a non-null item and userProfile, because both are dereferenced directly, for
        /// example item.Images and userProfile.PersonalDataAccessLevel, before any null-conditional
        /// access appears.
        /// </summary>
        public PrimaryClientDto(ClientInfo item, UserProfileDto userProfile) : base(item, DtoObjectViewType.PrimaryView, userProfile)
        {
            var dataAccessLevel = userProfile.PersonalDataAccessLevel;
            var dataModificationAccessLevel = userProfile.UserModuleManager.GetDataModificationAccessLevel(Common.BaseObjects.BaseObjectTypes.Client);

            Images = item.Images;

            FieldViewDto field;
            var clientDtoFactory = new ClientDtoFactory();

            Tables = clientDtoFactory.GetTablesForClientActivities(item);
            // Two tables are always present. Two more are appended only for the Rnd project type,
            // giving four in that case.
            AdditionalTables = new List<ModuleTableDto>()
            {
                clientDtoFactory.GetModuleTableDtoForTableId("clientTables_AccruedPaysModule"),
                clientDtoFactory.GetModuleTableDtoForTableId("clientTables_MoneyMoveModule")
            };

            if (DRADELIN.Base.Config.CurrentProjectType == DRADELIN.Base.Strategy.ProjectType.Rnd)
            {
                AdditionalTables.Add(clientDtoFactory.GetModuleTableDtoForTableId("clientTables_ClientVehicleFines"));
                AdditionalTables.Add(clientDtoFactory.GetModuleTableDtoForTableId("clientTables_ClientGeovisorViolation"));
            }

            PrimaryBlockGroup = new GroupViewDto
            {
                Code = "primaryFields",
                Title = "Основные данные",
                GroupType = GroupViewTypes.PanelList
            };

            field = new FieldViewDto
            {
                Code = "infoCategory",
                Title = "Категория"
            };

            // A set category shows its own colour code when the category object has one, and the
            // default colour otherwise. A missing category shows a gray placeholder text.
            if (!String.IsNullOrEmpty(item.ClientCategory))
            {
                field.Value = item.ClientCategory;
                if (item.ClientCategoryObject != null && !string.IsNullOrEmpty(item.ClientCategoryObject.ColorCode))
                {
                    field.CustomColor = item.ClientCategoryObject.ColorCode;
                }
                else
                {
                    field.SystemColor = DataValueTypes.Default;
                }
            }
            else
            {
                field.Value = "не установлена";
                field.SystemColor = DataValueTypes.Default_Gray;
            }

            PrimaryBlockGroup.Fields.Add(field);


            field = new FieldViewDto
            {
                Code = "ddlClientsGroup",
                Title = "Роль контрагента",
                SystemColor = DataValueTypes.Default
            };


            // Joins, with ", ", the dictionary items whose Code is among the client's group codes,
            // using each item's string form. If the dictionary is not configured, Value is left
            // unset.
            if (Dictionaries.Config.Dicts.ContainsKey("user_dicts_client_types"))
                field.Value = String.Join(", ", Dictionaries.Config.Dicts["user_dicts_client_types"].Items.Where(x => item.ClientGroupCodes.Contains(x.Code)));


            PrimaryBlockGroup.Fields.Add(field);


            field = new FieldViewDto
            {
                Code = "infoCodeWord",
                Title = "Кодовое слово"
            };

            // An existing code word is revealed only at the Extended access level or higher. Below
            // that, a warning-coloured placeholder replaces it.
            if (!String.IsNullOrEmpty(item.CodeWord))
            {
                if (dataAccessLevel >= UserRoles.RoleModuleSettings.CommonPermitionLevels.Extended)
                {
                    field.Value = item.CodeWord;
                    field.SystemColor = DataValueTypes.Default;
                }
                else
                {
                    field.Value = "закрыто";
                    field.SystemColor = DataValueTypes.Warning;
                }
            }
            else
            {
                field.Value = "не задано";
                field.SystemColor = DataValueTypes.Default_Gray;
            }

            PrimaryBlockGroup.Fields.Add(field);                       

            // The e-mail is masked for any access level below Full, and shown as is at Full.
            field = new FieldViewDto
            {
                Code = "dataMail",
                Title = "E-mail",
                Value =
                    (UserRoles.RoleModuleSettings.CommonPermitionLevels.Full > dataAccessLevel
                        ? Base.Utils.CommonTools.MaskMail(item.Email)
                        : item.Email),
                SystemColor = DataValueTypes.Default
            };

            PrimaryBlockGroup.Fields.Add(field);

            NotificationsBlockGroup = new GroupViewDto
            {
                Code = "notificationsFields",
                Title = "Политика уведомлений",
                GroupType = GroupViewTypes.PanelList
            };


            // Both notification flags map true to a Success-coloured "connected" text and false to
            // an Error-coloured "disconnected" text.
            field = new FieldViewDto
            {
                Code = "infoAgreeDogovorMessages",
                Title = "Уведомления",
                Value = (item.AgreeDogovorMessages ? "подключены" : "отключены"),
                SystemColor = (item.AgreeDogovorMessages ? DataValueTypes.Success : DataValueTypes.Error)
            };

            NotificationsBlockGroup.Fields.Add(field);


            field = new FieldViewDto
            {
                Code = "infoAgreeReklamaMessages",
                Title = "Реклама",
                Value = (item.AgreeReklamaMessages ? "подключены" : "отключены"),
                SystemColor = (item.AgreeReklamaMessages ? DataValueTypes.Success : DataValueTypes.Error)
            };

            NotificationsBlockGroup.Fields.Add(field);

            // Full access or higher gets the formatted number, and lower levels get the masked
            // one. A missing phone list or missing notification phone yields an empty string.
            field = new FieldViewDto
            {
                Code = "infoNotificationPhone",
                Title = "Телефон",
                Value = ((UserRoles.RoleModuleSettings.CommonPermitionLevels.Full <= dataAccessLevel) ? (item.Phones?.NotificationPhone?.FormattedPhone ?? "") : (item.Phones?.NotificationPhone?.MaskedPhone ?? "")),
                SystemColor = DataValueTypes.Default
            };

            NotificationsBlockGroup.Fields.Add(field);


            field = new FieldViewDto
            {
                Code = "infoDeliveryType",
                Title = "Способ отправки",
                Value = item.MessageDeliveryType,
                SystemColor = DataValueTypes.Default
            };

            NotificationsBlockGroup.Fields.Add(field);

            PrimaryClientMetrics = clientDtoFactory.GetPrimaryClientAsyncBlockInfo(item.ID);
            IsBanned = item.IsBanned;
            CommentField = new FilterFieldDto
            {
                FieldId = "txtComment",
                FieldTitle = "Характеристика клиента",
                FieldType = FilterFieldTypes.Text,
                CurrentValue = item.Comment
            };

            // Produces the photo's URL part, or an empty string when there is no photo. For a part
            // "abc", PhotoUrl becomes ServiceUrl + "clients/abc_small.jpg". Without a part,
            // PhotoUrl keeps its initial empty value.
            var e = (item?.ClientPhoto != null ? PhotoHelper.GetUrlPart(item.ClientPhoto) : null) ?? "";

            if (!string.IsNullOrEmpty(e))
            { 
                string f = e + "_small.jpg";
                PhotoUrl = DRADELIN.Base.Config.ServiceUrl + "clients/" + f;
            }

            ClientBalancePanel = clientDtoFactory.GetCurrentBalancePanel(item);
            ClientDebetPanel = clientDtoFactory.GetDebitPanel(item);
            // A descriptor is first built from the client id, with -1 standing in for a null item.
            // Unless SplitClientAccountForCompany is "1", it is then replaced by a block built
            // from the whole client that reuses the first descriptor's Code. That makes the first
            // call necessary even when its result is discarded.
            PrimaryCurrentClientAccount = clientDtoFactory.GetPrimaryCurrentClientAccountAsyncBlockInfo(item?.ID ?? -1);
            if (Money.Config.SplitClientAccountForCompany != "1" && item != null)
                PrimaryCurrentClientAccount = clientDtoFactory.GetAsyncBlockInfo(item, PrimaryCurrentClientAccount.Code, userProfile);
            ClientDiscountGroup = clientDtoFactory.GetExtendedDiscountGroup(item);
            CustomCodeGroups = new GroupViewDto
            {
                Code = "customCodes",
                Title = "Коды",
                GroupType = GroupViewTypes.PanelList
            };

            field = new FieldViewDto
            {
                Code = "infoCode1",
                Title = "Код 1",
                Value = item.CustomCode1,
                SystemColor = DataValueTypes.Default
            };

            CustomCodeGroups.Fields.Add(field);


            field = new FieldViewDto
            {
                Code = "infoCode2",
                Title = "Код 2",
                Value = item.CustomCode2,
                SystemColor = DataValueTypes.Default,
            };

            CustomCodeGroups.Fields.Add(field);
            AnketaPanel = clientDtoFactory.GetAnketaField(item);

            // No CurrentValue is set, so the promo code input starts empty.
            PromoCodeField = new FilterFieldDto
            {
                FieldId = "ctrlPromoCode1",
                FieldTitle = "Активация промокода",
                FieldType = FilterFieldTypes.Text
            };

            // EmptyObject gives the client a template for new entries. Collection is null, not
            // empty, when the client has no contact person list.
            ContactPersonsInfo = new JsonCollectionDto
            {
                EmptyObject = new ContactPersonDto(),
                Collection = item.ContactPersons?.ToDto(userProfile.PersonalDataAccessLevel).Select(x => (object)x).ToList()
            };

            ReverseContactPersonsInfo = new JsonCollectionDto
            {
                EmptyObject = new ContactPersonDto(),
                Collection = item.ReverseContactPersons?.ToDto(userProfile.PersonalDataAccessLevel).Select(x => (object)x).ToList()
            };

            BankCardsInfo = new JsonCollectionDto
            {
                EmptyObject = new BankCardDto(),
                Collection = item.BankCards?.ToDto(userProfile.PersonalDataAccessLevel).Select(x => (object)x).ToList()
            };

            // Signatures are converted through GetDto, while agreements are passed as the stored
            // objects themselves.
            ESignsInfo = new JsonCollectionDto
            {
                EmptyObject = new ESign(),
                Collection = item.ESigns?.Select(x => x.GetDto() as object).ToList()
            };

            AgreementsInfo = new JsonCollectionDto
            {
                EmptyObject = new ClientAgreement(),
                Collection = item.Agreements?.Select(x => x as object).ToList()
            };

            // Unlike the other collections, this one starts as an empty list, so the loop below
            // can add to it.
            ServiceTokens = new JsonCollectionDto
            {
                EmptyObject = new ClientServiceTokenDto(),
                Collection = new List<object>()
            };

            if (item.ClientServiceTokens != null)
            {
                // Only tokens with service code "TINKOFFASP" that are ClientServiceTokenDto
                // instances are kept. Each one gets CompanyName set before it is added.
                foreach (var code in item.ClientServiceTokens.Where(x=>x.ServiceCode == "TINKOFFASP").OfType<ClientServiceTokenDto>())
                {
                    // Uses the buffered company's short name when the id is known. Otherwise the
                    // numeric id is shown as text.
                    if (Companies.Config.CompaniesBuffer.ContainsKey(code.CompanyId))
                    {
                        code.CompanyName = Companies.Config.CompaniesBuffer[code.CompanyId].CompanyShortName;
                    }
                    else
                    {
                        code.CompanyName = code.CompanyId.ToString();
                    }

                    ServiceTokens.Collection.Add(code);
                }
            }


        }

        /// <summary>
        /// Stays an empty string when the client has no photo.
        /// </summary>
        public string PhotoUrl
        {
            get; set;
        } = "";

        public XImagesContainer Images
        {
            get;
            set;
        }

        public List<ModuleTableDto> Tables
        {
            get;
            set;
        }

        public List<ModuleTableDto> AdditionalTables
        {
            get;
            set;
        }
        /// <summary>
        /// These initializers matter only for the parameterless constructor, since the main
        /// constructor replaces each of them.
        /// </summary>
        public GroupViewDto PrimaryBlockGroup { get; set; } = new GroupViewDto();
        public GroupViewDto NotificationsBlockGroup { get; set; } = new GroupViewDto();
        public AsyncBlockDto PrimaryClientMetrics { get; set; }
        public bool IsBanned { get; set; }
        public FilterFieldDto CommentField { get; set; }
        public AsyncBlockDto PrimaryCurrentClientAccount { get; set; }
        public FieldViewDto ClientBalancePanel { get; set; } = new FieldViewDto();
        public FieldViewDto ClientDebetPanel { get; set; } = new FieldViewDto();
        public GroupViewDto ClientDiscountGroup { get; set; } = new GroupViewDto();
        public GroupViewDto CustomCodeGroups { get; set; } = new GroupViewDto();
        public FieldViewDto AnketaPanel { get; set; } = new FieldViewDto();
        public FilterFieldDto PromoCodeField { get; set; }
        public JsonCollectionDto ContactPersonsInfo { get; set; }
        public JsonCollectionDto ReverseContactPersonsInfo { get; set; }
        public JsonCollectionDto BankCardsInfo { get; set; }
        public JsonCollectionDto ESignsInfo { get; set; }
        public JsonCollectionDto AgreementsInfo { get; set; }
        public JsonCollectionDto ServiceTokens { get; set; }
    }
}
