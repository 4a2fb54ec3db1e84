/*
 * Builds the client account management view. It contains a company filter, the current account
 * block, three money-movement tables and input fields for payments and bonuses. Everything is
 * filled once in the constructor from the client, the user profile and the filter dictionary. The
 * same filter instance becomes the MetaInfo of the tables and of the first account block. Company
 * and pay-source combo boxes are built per available filial and stored as sub-items keyed by that
 * filial.
 */
using System.Collections.Generic;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView;
using DRADELIN.Base.Money;
using DRADELIN.Base.Dictionaries.VirtualDictionaries;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Base.Modules.DtoFactory.Clients.CutomsViews
{
    public class ClientAccountViewDto : BaseClientDto
    {
        public FilterFieldDto CompaniesFilterField { get; set; }
        public AsyncBlockDto CurrentClientAccount { get; set; }
        public FilterFieldDto FilialField { get; set; }
        public FilterFieldDto PaySourcesField { get; set; }
        public FilterFieldDto CompaniesField { get; set; }
        public FilterFieldDto SumAccountField { get; set; }
        public FilterFieldDto CommentAccountField { get; set; }
        public FilterFieldDto BonusFilialsField { get; set; }
        public FilterFieldDto BonusCompaniesField { get; set; }
        public FilterFieldDto BonusBeforeDateField { get; set; }
        public FilterFieldDto BonusSumField { get; set; }
        public FilterFieldDto BonusDescriptionField { get; set; }

        public List<ModuleTableDto> Tables { get; set; }
        
        /// <summary>
        /// userProfile must not be null, since its filials, companies and role ids are read
        /// directly. item and filter may be null.
        /// </summary>
        public ClientAccountViewDto(ClientInfo item, UserProfileDto userProfile, Dictionary<string, string> filter) : base(item, DtoObjectViewType.CustomView, userProfile)
        {
            this.WindowTitle = "Управление лицевым счетом";

            this.CompaniesFilterField = new BaseDtoFactory().GetCompanyComboBox("ddlCompaniesFilter", "Фильтр по юридическому лицу",
                userProfile.AviableCompanies);
            // -1 means no company is selected. Example: companyId "12" gives CurrentValue "12". A
            // null filter or a missing key leaves "-1".
            long selectedCompany = -1;
            if (filter != null && filter.TryGetValue("companyId", out var cIdStr)) selectedCompany = cIdStr.GetLong(-1);
            CompaniesFilterField.CurrentValue = selectedCompany.ToString();

            // A missing client yields id -1.
            CurrentClientAccount =
                new ClientDtoFactory().GetCurrentClientAccountAsyncBlockInfo(item?.ID ?? -1);
            // MetaInfo gets the same dictionary instance, not a copy, so later changes to filter
            // are visible through it.
            CurrentClientAccount.MetaInfo = filter;
            // When the setting is anything but exactly "1", the first block only supplies its
            // Code. The MetaInfo assigned above belongs to the object being replaced.
            if (Money.Config.SplitClientAccountForCompany != "1")
            {
                CurrentClientAccount =
                    new ClientDtoFactory().GetAsyncBlockInfo(item, CurrentClientAccount.Code, userProfile, filter);
            }

            var dtoFactory = new ClientDtoFactory();
            Tables = new List<ModuleTableDto>()
            {
                dtoFactory.GetModuleTableDtoForTableId("clientAccountTablesPays_MoneyMoveModule"),
                dtoFactory.GetModuleTableDtoForTableId("clientAccountTablesBonuses_MoneyMoveModule"),
                dtoFactory.GetModuleTableDtoForTableId("clientAccountTablesImprest_MoneyMoveModule"),
            };
            // Every table shares the one filter dictionary as its MetaInfo.
            Tables.ForEach(x => x.MetaInfo = filter);

            FilialField =
                new BaseDtoFactory().GetUserFilialsField("ddlFilials", userProfile.AviableFilials);
            FilialField.FieldTitle = "Филиал";
            // Both combo boxes start with empty Values. Their options live only in SubItems, which
            // the loop below fills per filial.
            PaySourcesField = new FilterFieldDto()
            {
                FieldId = "ddlPaySources",
                FieldTitle = "Источник оплаты",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };
            CompaniesField = new FilterFieldDto()
            {
                FieldId = "ddlCompanies",
                FieldTitle = "Компания",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };
            // The loop needs a non-null Values list from GetUserFilialsField. Each filial adds
            // exactly one company entry and one pay-source entry, in the same order, so SubItems
            // of both fields line up by index.
            foreach (var filialField in FilialField.Values)
            {
                // Key is set to the filial's value. That key is then passed as the first argument
                // of each per-filial combo box, which ties those sub-items to this filial.
                filialField.Key = filialField.Value;
                // fId becomes -1 when the key does not parse as a number.
                var fId = filialField.Key.GetLong(-1);
                var companyField = new BaseDtoFactory().GetCompanyComboBoxByFilial(filialField.Key, filialField.Title, userProfile.AviableCompanies, userProfile.AviableFilials, fId);
                CompaniesField.SubItems.Add(companyField);
                // The pay-source list for this filial is built from the user's role ids and the
                // ClientOperations usage type.
                var paySourceField = new BaseDtoFactory().GetPaySourcesComboBox(filialField.Key, filialField.Title, userProfile.RoleIds, PaySourcesUsedType.ClientOperations, fId, true);
                PaySourcesField.SubItems.Add(paySourceField);
            }
            
            // Plain text inputs set no Values or SubItems, so those stay null.
            SumAccountField = new FilterFieldDto()
            {
                FieldId = "txtSum",
                FieldTitle = "Сумма",
                FieldType = FilterFieldTypes.Text
            };
            CommentAccountField = new FilterFieldDto()
            {
                FieldId = "txtComment",
                FieldTitle = "Комментарий",
                FieldType = FilterFieldTypes.Text
            };

            // The bonus section repeats the filial and company setup under its own field ids but
            // builds no pay-source list.
            BonusFilialsField =
                new BaseDtoFactory().GetUserFilialsField("ddlBonusFilials", userProfile.AviableFilials);
            BonusFilialsField.FieldTitle = "Филиал";

            BonusCompaniesField = new FilterFieldDto()
            {
                FieldId = "ddlBonusCompanies",
                FieldTitle = "Компания",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };
            foreach (var filialField in BonusFilialsField.Values)
            {
                filialField.Key = filialField.Value;
                var fId = filialField.Key.GetLong(-1);
                var companyField = new BaseDtoFactory().GetCompanyComboBoxByFilial(filialField.Key, filialField.Title, userProfile.AviableCompanies, userProfile.AviableFilials, fId);
                BonusCompaniesField.SubItems.Add(companyField);
            }

            // The remaining bonus inputs are plain date and text fields with no option lists.
            BonusBeforeDateField = new FilterFieldDto()
            {
                FieldId = "dateBonusBeforeDate",
                FieldTitle = "Сумма",
                FieldType = FilterFieldTypes.Date
            };
            BonusSumField = new FilterFieldDto()
            {
                FieldId = "txtBonusSum",
                FieldTitle = "Сумма",
                FieldType = FilterFieldTypes.Text
            };
            BonusDescriptionField = new FilterFieldDto()
            {
                FieldId = "txtBonusDescription",
                FieldTitle = "Комментарий",
                FieldType = FilterFieldTypes.Text
            };
            
        }
    }
}
