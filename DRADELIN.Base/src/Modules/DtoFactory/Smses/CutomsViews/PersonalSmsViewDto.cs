/*
 * Builds the custom "send SMS" view that SmsDtoFactory returns for the view name
 * "PersonalSmsView". Inside one transaction it reads optional filter keys, loads the client,
 * contract, filial and template they point to, and renders the template into the text that fills
 * the SMS text field. After the transaction it adds a WhatsApp checkbox and a channel combobox.
 * The combobox lists the active chat channels of the user's available filials, and its default is
 * set by the first channel with a name. Any missing filter key leaves its input at null, Unknown
 * or empty, and rendering still runs with those values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Smses;
using LANBEREX.Fields;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Smses.Templates;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Chat;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Integration.Wazzup24.Classes;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Base.Modules.DtoFactory.Smses.CutomsViews
{
    public class PersonalSmsViewDto : BaseSmsDto
    {
        public PersonalSmsViewDto(SmsTask item, UserProfileDto userProfile, Dictionary<String, String> filter) : base(item, DtoObjectViewType.CustomView, userProfile)
        {
            WindowTitle = "Отправка СМС";

            // Declared outside the lambda so the text rendered inside the transaction is still
            // available to build SmsTextField afterwards.
            string smsText = "";

            // Client and contract are loaded with the transaction t, and the renderer gets the
            // same t, so all three reads share it.
            TransactionHelper.InTransaction((t) => {
                ClientInfo client = null;
                Filial filial = null;
                BaseDogovor contract = null;
                string firstName = "";
                string middleName = "";
                Gender gender = Gender.Unknown;
                SmsTemplate template = null;
                if (filter != null)
                {
                    // получаем ID клиента
                    string sValue = "";
                    if (filter.TryGetValue("clientId", out sValue))
                    {
                        // The ID string is converted with -1 as the fallback value given to
                        // GetLong; the same pattern is used for filial, contract and template.
                        client = new DRADELIN.Base.Clients.ClientItemsFactory().GetById(sValue.GetLong(-1), t);
                    }
                    // ID филиала
                    if (filter.TryGetValue("filialId", out sValue))
                    {
                        filial = FilialsFactory.GetFilialByIdFromBuffer(sValue.GetLong(-1));
                    }
                    // ID логовора
                    if (filter.TryGetValue("contractId", out sValue))
                    {
                        contract = new DRADELIN.Base.Dogovors.ContractItemsFactory().GetById(sValue.GetLong(-1), t);
                    }
                    //пол адресата
                    if (filter.TryGetValue("gender", out sValue))
                    {
                        int genderAsInt = sValue.GetInt(-1);
                        // Gender changes only when the integer is a defined Gender member, so any
                        // other number leaves it Unknown.
                        if (Enum.IsDefined(typeof(Gender), genderAsInt))
                        {
                            gender = (Gender)genderAsInt;
                        }
                    }

                    if (filter.TryGetValue("template", out sValue))
                    {
                        //находим шаблон
                        template = SmsTemplatesManager.Instance.GetTemplatesForPersonal().Where(x => x.ItemID == sValue.GetLong(-1)).LastOrDefault();
                    }
                    
                    //полученное имя отчество
                    filter.TryGetValue("firstName", out firstName);
                    filter.TryGetValue("middleName", out middleName);
                }
                // рендерим шаблон
                smsText = SmsTemplatesManager.Instance.RenderSmsText(client, firstName, middleName, gender, filial, contract, null, 0, template?.TemplateText ?? "", false, true, t);

                return;
            }); //TransactionHelper.InTransaction

            SmsTextField = new FilterFieldDto()
            {
                FieldId = "txtSmsText",
                FieldTitle = "Текст сообщения",
                FieldType = FilterFieldTypes.Text,
                CurrentValue = smsText,
            };

            SendToWhatsAppField = new FilterFieldDto()
            {
                FieldId = "chbSendToWhatsApp",
                FieldTitle = "Попробовать отправить в WhatsApp",
                FieldType = FilterFieldTypes.CheckBox
            };

            ChannelField = new FilterFieldDto()
            {
                FieldId = "ddlChannel",
                FieldTitle = "Канал",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>(),
            };

            // Only channels in the active state, from the user's available filials, are offered.
            List<ChannelInfo> channelInfos = new ChatDialogsFactory().GetListChannels(userProfile.AviableFilialsIds).Where(x => x.ChannelState == ChannelState.active).ToList();

            foreach (var channelInfo in channelInfos)
            {
                FilterFieldValueDto filterFieldValue = new FilterFieldValueDto()
                {
                    Title = channelInfo.ChannelName,
                    Value = channelInfo.ChannelName
                };
                ChannelField.Values.Add(filterFieldValue);
                // The default becomes the first channel with a non-empty name. If no channel is
                // active, DefaultValue is never set.
                if (String.IsNullOrEmpty(ChannelField.DefaultValue))
                {
                    ChannelField.DefaultValue = channelInfo.ChannelName;
                }
            }
        }

        public FilterFieldDto SmsTextField { get; set; }
        public FilterFieldDto SendToWhatsAppField { get; set; }
        public FilterFieldDto ChannelField { get; set; }
    }
}
