/*
 * Registers the editable message and button texts of the client chat bot as configuration fields
 * in one transaction. It makes one BotConfigFieldItemFactory.CreateField call per field. Each call
 * passes a dotted key under the tgClientBot prefix, a default text, a description whose leading
 * words name the section, and the same true flag. Fields are grouped as buttons, main messages,
 * request creation, branch list and request list.
 */
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Bots;
using DRADELIN.Base.Bots.Telegram;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Clients;
using System.Data.SqlClient;
using DRADELIN.Base.Money;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Common.Transactions;
using System.Data;
using DRADELIN.Base.Bots.Telegram.Common.Config;

namespace DRADELIN.Common.DbMigrations.TelegramBot
{
    public class Actual
    {
        public static void FillBotConfigFieldItems(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                /* Кнопки */
                var factory = new BotConfigFieldItemFactory();
                // The key's middle segment names the section and the last segment names the field.
                // The second argument is the default text, and the third is the description, which
                // starts with the same section name.
                factory.CreateField("tgClientBot.Кнопки.СоздатьЗаявку", "Мне нужны деньги", "Кнопки: Создание заявки", true, t);
                factory.CreateField("tgClientBot.Кнопки.СписокЗаявок", "Список заявок", "Кнопки: Список заявок клиента", true, t);
                factory.CreateField("tgClientBot.Кнопки.Контакты", "Контакты", "Кнопки: Список доступных филиалов", true, t);

                /* ОСНОВНЫЕ СООБЩЕНИЯ */
                factory.CreateField("tgClientBot.Приветствие", "Добрый день!", "Основные сообщения: Первое сообщение, в случае если клиент обращается впервые или бот был перезапущен клиентом", true, t);
                factory.CreateField("tgClientBot.ДиалогЗавершен", "Что делать дальше?", "Основные сообщения: Сообщение, которое будет возникать после завершения какого-либо диалога", true, t);

                /* Создание заявки */
                factory.CreateField("tgClientBot.СозданиеЗаявки.ЗапросКонтакта", "Отправьте Ваш контакт", "Создание заявки: Запрос контакта", true, t);
                // This is the error text for the first step, the contact request, when the contact
                // is missing or lacks data needed to create a request.
                factory.CreateField("tgClientBot.СозданиеЗаявки.КонтактНеОтправлен", "Контакт не был отправлен, либо в контакте недостаточно информации для создания заявки", "Создание заявки: Обработка ошибки, если контакт не был отправлен в первом шаге, или в контакте недостаточно информации", true, t);
                factory.CreateField("tgClientBot.СозданиеЗаявки.ПредметЗалога", "Введите краткое описание предмета залога", "Создание заявки: Запрос описания предмета залога", true, t);
                factory.CreateField("tgClientBot.СозданиеЗаявки.Сумма", "Введите желаемую сумму", "Создание заявки: Запрос желаемой суммы", true, t);
                // The description's reference to step 3 matches the order of prompts above:
                // contact, then pledge description, then amount.
                factory.CreateField("tgClientBot.СозданиеЗаявки.СуммаНекорректна", "Введена некорректная сумма", "Создание заявки: Обработка ошибки, если была введене некорректая сумма в шаге 3", true, t);
                factory.CreateField("tgClientBot.СозданиеЗаявки.ЗавкаСоздана", "Заявка отправлена", "Создание заявки: Сообщение об успешно созданой заявке", true, t);
                // The description says error details are printed after this text, so the default
                // ends with a colon.
                factory.CreateField("tgClientBot.СозданиеЗаявки.ЗавкаНеСоздана", "Не удалось создать заявку:", "Создание заявки: Если при создании возникли ошибки. После указанного текста будут выведены подробности об ошибке", true, t);

                /* Список филиалов */
                factory.CreateField("tgClientBot.СписокФилиалов.Доступные", "Доступные филиалы:", "Список филиалов: Вывести список доступных филиалов. После указанного текста будут выведены кнопки с назаваниями филиалов", true, t);
                factory.CreateField("tgClientBot.СписокФилиалов.ВыборФилиала", "Выберите филиал из списка:", "Список филиалов: Предложение выбрать филиал", true, t);

                /* Список заявок */
                factory.CreateField("tgClientBot.СписокЗаявок.ЗапросКонтакта", "Отправьте Ваш контакт", "Список заявок: Запрос контакта", true, t);
                factory.CreateField("tgClientBot.СписокЗаявок.КонтактНеОтправлен", "Контакт не был отправлен, либо в контакте недостаточно информации для создания заявки", "Список заявок: Обработка ошибки, если контакт не был отправлен в первом шаге, или в контакте недостаточно информации", true, t);
                // This text is for a client who has no requests yet.
                factory.CreateField("tgClientBot.СписокЗаявок.НетЗаявок", "У вас пока нет заявок", "Список заявок: Если у клиента нет созданных заявок", true, t);
            }, transaction);
        }
    }
}
