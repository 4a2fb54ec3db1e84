using System;
using Newtonsoft.Json;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.CoreLink;

namespace DRADELIN.Base.Smses.Templates
{
    /// <summary>
    /// Шаблон текста sms, хранится записью в группе шаблонов (каталог 17, как шаблоны модуля Диалоги)
    /// </summary>
    public class SmsTemplate : CoreValues
    {
        public SmsTemplate(Item item)
            : base(item)
        {
        }

        /// <summary>
        /// Текст шаблона с тегами, которые заполняет SmsTemplatesManager.RenderSmsText
        /// </summary>
        public string TemplateText
        {
            get { return GetStringPropertyValue("strValue6"); }
        }

        /// <summary>
        /// Тип шаблона (intValue0)
        /// </summary>
        public SmsTemplateTypes TemplateType
        {
            get { return (SmsTemplateTypes)GetLongPropertyValue("intValue0"); }
        }

        /// <summary>
        /// Настройки шаблона, JSON в strValue1; класс настроек зависит от типа шаблона.
        /// Null, если настройки не сохранены.
        /// </summary>
        public TemplateParams Params
        {
            get
            {
                if (_params == null)
                {
                    var json = GetStringPropertyValue("strValue1");
                    if (!string.IsNullOrEmpty(json))
                    {
                        Type paramsType = typeof(TemplateParams);
                        if (TemplateType == SmsTemplateTypes.UserEvent)
                            paramsType = typeof(UserTemplateParams);
                        else if (TemplateType == SmsTemplateTypes.ClientEvent)
                            paramsType = typeof(ClientTemplateParams);
                        _params = JsonConvert.DeserializeObject(json, paramsType, DRADELIN.Base.Config.JsonDateFormatSettings) as TemplateParams;
                    }
                }
                return _params;
            }
        }
        private TemplateParams _params = null;

        /// <summary>
        /// Значения фильтра клиентов для автоматической рассылки (JSON словаря строк)
        /// </summary>
        public string FilterTags
        {
            get { return GetStringPropertyValue("strValue2"); }
        }

        /// <summary>
        /// Условия поиска клиентов для автоматической рассылки (JSON списка SearchCondition)
        /// </summary>
        public string FilterQuery
        {
            get { return GetStringPropertyValue("strValue3"); }
        }
    }
}
