using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Companies;
using DRADELIN.Phone;

namespace DRADELIN.Base.Smses.Templates
{
	/// <summary>
	/// Template settings saved as JSON; the property names in the attributes are the stored keys,
	/// so renaming them breaks existing saved data.
	/// </summary>
	public class TemplateParams
	{
        /// <summary>
        /// Использовать для автоматической рассылки по типу компании
        /// </summary>
        [JsonProperty("u")]
        public bool UseForAutoDistribution { get; set; } = false;

        /// <summary>
        /// Плучатели - группа компаний по типу
        /// </summary>
        [JsonProperty("CompanyActivityType")]
        public ActivitiesTypes CompanyActivityType { get; set; } = DRADELIN.Base.Companies.ActivitiesTypes.None;

        /// <summary>
        /// Дополнительно отправлять это сообщение в WhatsApp, этот номер обязательно должен быть в настройках контактов
        /// </summary>
        [JsonProperty("SendToWhatsApp")]
        public bool SendToWhatsApp { get; set; } = false;
    }

    /// <summary>
    /// Staff notification settings: which loan and cash events trigger a message, and which phones
    /// receive it.
    /// </summary>
    public class UserTemplateParams : TemplateParams
    {
        /// <summary>
        /// Отправлять после первого заведения залога
        /// </summary>
        [JsonProperty("OnCreateDog")]
        public bool OnCreateDog { get; set; } = false;

        /// <summary>
        /// Отправлять после заведения / истечения / погашения залога
        /// </summary>
        [JsonProperty("OnOpenDog")]
        public bool OnOpenDog { get; set; } = false;

        /// <summary>
        /// Отправлять после продления залога
        /// </summary>
        [JsonProperty("OnProlongDog")]
        public bool OnProlongDog { get; set; } = false;

        /// <summary>
        /// Отправлять после погашения залога
        /// </summary>
        [JsonProperty("OnCloseDog")]
        public bool OnCloseDog { get; set; } = false;

        /// <summary>
        /// Отправлять при внесениии оплаты
        /// </summary>
        [JsonProperty("OnIncomeKassa")]
        public bool OnIncomeKassa { get; set; } = false;

        /// <summary>
        /// Отправлять при получении выручки
        /// </summary>
        [JsonProperty("OnOutcomeKassa")]
        public bool OnOutcomeKassa { get; set; } = false;

        /// <summary>
        /// Телефоны для получения уведомлений - отправлять всем, кроме пользователей, зашедших с этих номеров
        /// </summary>
        [JsonProperty("PhonesString")]
        public string PhonesString { get; set; } = "";

        /// <summary>
        /// Телефоны для получения уведомлений
        /// </summary>
        [JsonIgnore]
        public List<string> UserPhones
        {
            // The list is rebuilt from PhonesString on every read, so changes to the returned list
            // are never saved; set PhonesString instead.
            get
            {
                // Splits on commas, dropping empty pieces and trimming spaces, so "a, ,b" gives
                // "a" and "b"; an empty PhonesString gives an empty list, and entries that fail to
                // parse are skipped.
                var phoneTypes = EnumerableUtils
                    .NotNull(PhonesString
                    .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => p.Trim())
                    .Select(n => PhoneNumberUtils.ParseNumber(n)));

                // Each parsed number is converted to its clearing form; entries that yield null
                // are dropped, so the list holds only normalized numbers.
                var result = EnumerableUtils
                    .NotNull(phoneTypes.Select(pn => PhoneNumberUtils.ToClearingNumber(pn, "")))
                    .ToList();

                return result;
            }
        }

    }

    /// <summary>
    /// Client notification settings: which contract and client events trigger a message, and the
    /// reminders before the payment date and on overdue.
    /// </summary>
    public class ClientTemplateParams : TemplateParams
    {
        /// <summary>
        /// Отправлять после заведения залога
        /// </summary>
        [JsonProperty("OnOpenDog")]
        public bool OnOpenDog { get; set; } = false;

        /// <summary>
        /// Отправлять после продления залога
        /// </summary>
        [JsonProperty("OnProlongDog")]
        public bool OnProlongDog { get; set; } = false;

        /// <summary>
        /// Отправлять после погашения залога
        /// </summary>
        [JsonProperty("OnCloseDog")]
        public bool OnCloseDog { get; set; } = false;

        /// <summary>
        /// Отправлять после добавления клиента
        /// </summary>
        [JsonProperty("OnAddClient")]
        public bool OnAddClient { get; set; } = false;

        /// <summary>
        /// Отправлять после блокировки клиента
        /// </summary>
        [JsonProperty("OnBlockClient")]
        public bool OnBlockClient { get; set; } = false;

        /// <summary>
        /// Отправлять после создания заявки с сайта
        /// </summary>
        [JsonProperty("OnAR")]
        public bool OnAR { get; set; } = false;

        /// <summary>
        /// Напоминать о дате платежа
        /// </summary>
        [JsonProperty("OnMemoryCloseDog")]
        public bool OnMemoryCloseDog { get; set; } = false;

        /// <summary>
        /// Когда напоминать о дате платежа (код режима, см. SmsesAutoProcessor.GetPaymentReminderSmses)
        /// </summary>
        [JsonProperty("MemoryCloseDogDays")]
        public int MemoryCloseDogDays { get; set; } = 0;

        /// <summary>
        /// Напоминать о просрочке каждый день
        /// </summary>
        [JsonProperty("OnMemoryOverdueDog")]
        public bool OnMemoryOverdueDog { get; set; } = false;

        /// <summary>
        /// Сколько дней просрочки напоминать
        /// </summary>
        [JsonProperty("MemoryOverdueDogDays")]
        public int MemoryOverdueDogDays { get; set; } = 0;

        /// <summary>
        /// Напоминать о просрочке один раз
        /// </summary>
        [JsonProperty("OnMemoryOverdueDogSingle")]
        public bool OnMemoryOverdueDogSingle { get; set; } = false;

        /// <summary>
        /// На какой день просрочки напоминать один раз
        /// </summary>
        [JsonProperty("MemoryOverdueDogSingleDays")]
        public int MemoryOverdueDogSingleDays { get; set; } = 0;
    }

}
