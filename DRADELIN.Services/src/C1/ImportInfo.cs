/*
 * Turns the lines of a 1C bank export, each written as key=value, into one ImportInfo. Header keys
 * fill the matching fields. Each supported document section is handed to ImportPaymentInfo.Parse,
 * which shares the loop index, and the resulting payments are collected. Payments are linked to
 * ContragentInfo objects that are deduplicated by Inn and Kpp.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using OBBELOR.Libs;

namespace DRADELIN.Services.C1
{
    /// <summary>
    /// Информация о загружаемом файле для обработки в 1С
    /// </summary>
    public class ImportInfo
    {
        /// <summary>
        /// Версия формата выгрузки (1.02)
        /// </summary>
        public string ВерсияФормата = "";

        /// <summary>
        /// Кодировка файла выгрузки (Windows)
        /// </summary>
        public string Кодировка = "";

        /// <summary>
        /// Отправитель из 1С (Бухгалтерия, 3.0 (3.0.30.38))
        /// </summary>
        public string Отправитель = "";

        /// <summary>
        /// Получатель выгрузки (Сбербанк Бизнес Онлайн, 4.2 (4.2))
        /// </summary>
        public string Получатель = "";

        /// <summary>
        /// Дата и время создания выгрузки 
        /// </summary>
        public DateTime ДатаСоздания = DateTime2.MinSystemDate;

        /// <summary>
        /// Дата начала периода выгрузки
        /// </summary>
        public DateTime ДатаНачала = DateTime2.MinSystemDate;

        /// <summary>
        /// Дата окончания периода выгрузки
        /// </summary>
        public DateTime ДатаКонца = DateTime2.MinSystemDate;

        /// <summary>
        /// Расчетный счет из 1С
        /// </summary>
        public string РасчСчет = "";

        /// <summary>
        /// Список платежек содержащихся в выгрузке
        /// </summary>
        public List<ImportPaymentInfo> Payments = new List<ImportPaymentInfo>();

        /// <summary>
        /// Список контрагентов найденных в выгрузке
        /// </summary>
        public List<ContragentInfo> Contragents { get; protected set; }

        /// <summary>
        ///  Обойти список строк информацию о платежке в файле для импорта.
        /// </summary>
        public static ImportInfo Parse(List<string> data)
        {
            ImportInfo imf = new ImportInfo();
            // The Contragents setter is protected and has no initializer, so this line is what
            // creates the list; an ImportInfo built another way starts with it null.
            imf.Contragents = new List<ContragentInfo>();

            for (int i = 0; i < data.Count; i++)
            {
                // A line with no usable '=' or with several (e.g. "Получатель=A=B" gives three
                // parts, "Key=" gives one) is skipped silently, because only exactly two non-empty
                // parts are handled.
                string[] parts = data[i].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2)
                {
                    switch (parts[0].Trim())
                    {
                        case "ВерсияФормата":
                            imf.ВерсияФормата = parts[1].Trim();
                            break;
                        case "Кодировка":
                            imf.Кодировка = parts[1].Trim();
                            break;
                        case "Отправитель":
                            imf.Отправитель = parts[1].Trim();
                            break;
                        case "Получатель":
                            imf.Получатель = parts[1].Trim();
                            break;
                        case "ДатаСоздания":
                            // ParseExact takes only the day.month.year form, such as 05.03.2021.
                            // Any other text throws a FormatException that aborts the whole Parse.
                            imf.ДатаСоздания = DateTime.ParseExact(parts[1].Trim(), "dd.MM.yyyy", CultureInfo.InvariantCulture);
                            break;
                        case "ДатаНачала":
                            imf.ДатаНачала = DateTime.ParseExact(parts[1].Trim(), "dd.MM.yyyy", CultureInfo.InvariantCulture);
                            break;
                        case "ДатаКонца":
                            imf.ДатаКонца = DateTime.ParseExact(parts[1].Trim(), "dd.MM.yyyy", CultureInfo.InvariantCulture);
                            break;
                        case "РасчСчет":
                            imf.РасчСчет = parts[1].Trim();
                            break;
                        case "СекцияДокумент":
                            // Order matters here: РасчСчет must appear before the first document
                            // section, or the whole import fails with an exception.
                            if (imf.РасчСчет != "")
                            {
                                string tip = parts[1].Trim();
                                // Any other document type is not consumed. The lines inside its
                                // section go through this same switch as ordinary key=value lines.
                                if (tip == "Платежное поручение" || tip == "Платежное требование" || tip == "Платежный ордер" || tip == "Инкассовое поручение" || tip == "Банковский ордер" || tip == "Прочее")
                                {
                                    // i is passed by ref, so wherever ImportPaymentInfo.Parse
                                    // leaves it decides where this loop resumes, after its own
                                    // i++.
                                    ImportPaymentInfo payment = ImportPaymentInfo.Parse(data, imf.РасчСчет, ref i);
                                    imf.Payments.Add(payment);

                                    // This is a linear search on exact Inn and Kpp strings. Later
                                    // payments with the same pair reuse the first contragent and
                                    // keep its Name and AccountNumber. Payments with empty Inn and
                                    // Kpp all share whichever such contragent was registered
                                    // first, whatever their names.
                                    ContragentInfo cont = imf.Contragents.FirstOrDefault((x) => ((x.Inn == payment.ContragentInn) && (x.Kpp == payment.ContragentKpp)));
                                    if (cont == null)
                                    {
                                        cont = new ContragentInfo();
                                        cont.Inn = payment.ContragentInn;
                                        cont.Kpp = payment.ContragentKpp;
                                        cont.Name = payment.ContragentName;
                                        cont.AccountNumber = payment.ContragentAccountNumber;

                                        // A contragent whose Name, Inn and Kpp are all empty is
                                        // not stored, and the payment is left with a null
                                        // Contragent.
                                        if (!cont.IsEmpty)
                                            imf.Contragents.Add(cont);
                                        else
                                            cont = null;
                                    }

                                    payment.Contragent = cont;

                                }
                            }
                            else
                            {
                                // This throws instead of skipping, so no partial result is
                                // returned.
                                throw new Exception("Секция РасчСчет отсутвует в выгрузке");
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            return imf;
        }

    }
}
