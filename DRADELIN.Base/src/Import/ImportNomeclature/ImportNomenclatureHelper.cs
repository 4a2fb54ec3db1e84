/*
 * Imports warehouse nomenclature from a semicolon-separated Windows-1251 text file in two stages.
 * DoImport first rewrites the file into a sibling "_copy" file so each record sits on one line,
 * then reads it back and turns every data line into an ImportNomenclatureDto through
 * ImportNomenclatureAction. That method unpacks three tuple-shaped parameter objects, maps columns
 * by normalized header, generates vendor code, group and title through
 * WarehouseNomenclatureFactory, and checks the database. UploadToDatabase then takes the list,
 * creates each new valid item in its own transaction, and can build one receipt document with a
 * line and a balance recalculation per item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DRADELIN.Base.Utils;
using DRADELIN.Base.WarehouseDocument;
using DRADELIN.Base.WarehouseNomenclature;

namespace DRADELIN.Base.Import.ImportNomeclature
{
    public class ImportNomenclatureHelper
    {
        /// <summary>
        /// resultImport is assigned inside the try, but any failure, including a wrongly shaped
        /// parameter object or a zero group id, surfaces as a new Exception carrying only the inner
        /// message, so the caller gets no partial list. Per-line data problems do not throw; they
        /// come back as dtos flagged Invalid.
        /// </summary>
        public void DoImport(
            string filePath, 
            object importParams, 
            object groupAddFields, 
            object groupSettings, 
            out List<ImportNomenclatureDto> resultImport)
        {
            try
            {
                resultImport = new List<ImportNomenclatureDto>();

                //Предварительно обработаем файл для избежания ситуаций
                //с ';' или переносом строки внутри значения
                //Например из наименования товара типа "лук; морковь"
                using (var sr = new StreamReader(filePath, Encoding.GetEncoding(1251)))
                {
                    // Writes the normalized copy next to the source with "_copy" appended,
                    // overwriting any existing file of that name; the finally block deletes it.
                    using (var sw = new StreamWriter(filePath + "_copy", false, Encoding.GetEncoding(1251)))
                    {
                        var columnCount = 0;

                        //Первая строка (заголовок) записывается как есть
                        if (!sr.EndOfStream)
                        {
                            var firstLine = sr.ReadLine();
                            // The header is written without a line break, and every later record
                            // is preceded by WriteLine. This keeps records separated and lets a
                            // continuation line be glued onto the previous record.
                            sw.Write(firstLine);

                            // The header's field count is the target every record must reach, e.g.
                            // Наименование;Артикул;Цена;Кол-во gives 4.
                            columnCount = firstLine.Split(';').Length;
                        }

                        while (!sr.EndOfStream)
                        {
                            //Считываем следующую строку
                            var currLine = sr.ReadLine();
                            //Узнаем общее кол-во полей в строке
                            var currCount = currLine.Split(';').Length;

                            //Если count != columnCount, значит произошёл переход на новую строку
                            //в рамках одной строки файла
                            if (currCount < columnCount)
                            {
                                // A line with no ';' at all is written with no preceding line
                                // break, so it is appended directly to the last written record, or
                                // to the header if it comes first, with nothing between them.
                                if (currCount == 1)
                                {
                                    //Значит пользователь решил пойти на перенос строки без улавливания ;
                                    //пишем строку должным образом
                                    sw.Write(currLine);
                                }
                                else
                                {
                                    // Here the line has some but not all separators, so the
                                    // following lines are collected as pieces of the same record
                                    // until the separator total reaches the header's count or the
                                    // file ends.
                                    var listStrNumBreakLines = new List<string> {currLine};

                                    //Значит в этой строке находим ';' - разделители. Значит присутствует перенос на следующую строку
                                    while (currCount < columnCount)
                                    {
                                        if (sr.EndOfStream)
                                            break;

                                        //Делаем перенос
                                        var transferredFileLine = sr.ReadLine();
                                        listStrNumBreakLines.Add(transferredFileLine);
                                        // Only separators are added, because a piece's first field
                                        // continues the last field of the piece before it, e.g.
                                        // with 4 columns, Лук;A1 (2 fields) plus x;10;5 (3 fields)
                                        // gives 2 + 2 = 4.
                                        currCount += transferredFileLine.Split(';').Length - 1;
                                    }

                                    // On an exact match the pieces are joined on one new line,
                                    // each followed by a '.', so the example becomes
                                    // Лук;A1.x;10;5. with the line break turned into '.' and a
                                    // trailing '.' on the last field.
                                    if (currCount == columnCount)
                                    {
                                        //Это случай, например, когда нет полей переноса ;, но есть перенос строк. И части строки
                                        //разделяются именно переносом строки.
                                        sw.WriteLine();
                                        foreach (var strInBreakLines in listStrNumBreakLines)
                                        {
                                            sw.Write(strInBreakLines + ".");
                                        }
                                        continue;
                                    }

                                    //Закончили перенос - пишем каждую строку в файл
                                    foreach (var strInBreakLines in listStrNumBreakLines)
                                    {
                                        // Reached when the pieces overshoot the count or the file
                                        // ends first. Each piece is kept as its own line, and
                                        // later each fails the field-count check in
                                        // ImportNomenclatureAction unless its own count happens to
                                        // match the header.
                                        sw.WriteLine();
                                        sw.Write(strInBreakLines);
                                    }

                                    continue;
                                }
                            }
                            else
                            {
                                //Это последний шаг, все переносы строк были улавлены - пишем строку должным образом
                                sw.WriteLine();
                                // Lines with at least the header's field count, more included, are
                                // written as their own record; extra fields are not trimmed and
                                // make the row Invalid later.
                                sw.Write(currLine);
                            }
                        }

                        // Ends the copy with a line break so the last record is complete; ReadLine
                        // then reports end of stream after it, so no empty trailing row is parsed.
                        sw.WriteLine();
                    }
                }

                // An empty source leaves the copy holding one line break, which reads as a single
                // empty header and no data rows, so the result list is empty.
                using (var streamReader = new StreamReader(filePath + "_copy", Encoding.GetEncoding(1251)))
                {
                    //Получем заголовки для последующей очерёдности записей в БД
                    List<string> headers = null;
                    if (!streamReader.EndOfStream)
                        headers = streamReader.ReadLine()?.Split(';').ToList();

                    var strIndex = 0;
                    while (!streamReader.EndOfStream)
                    {
                        strIndex += 1;
                        var nomStr = streamReader.ReadLine();
                        
                        // Each data line is parsed on its own, and the header list is normalized
                        // again inside the call for every line. The tuple shape and group id
                        // checks also run per line, so with a header-only file they never run.
                        var currNomenclature = ImportNomenclatureAction(headers, nomStr, importParams, groupAddFields, groupSettings);
                        if (currNomenclature != null)
                            resultImport.Add(currNomenclature);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("В процессе импорта произошли ошибки: " + ex.Message);
            }
            finally
            {
                // Runs on both success and failure; File.Delete does not throw when the copy was
                // never created.
                File.Delete(filePath + "_copy");
            }
        }

        /// <summary>
        /// Заполнение ошибок валидации, сообщений об ошибках
        /// </summary>
        private ImportNomenclatureDto ImportNomenclatureAction(
            List<string> headers, 
            string sourceString, 
            object importParams,
            object groupAddFields, 
            object groupSettings)
        {
            var factory = new WarehouseNomenclatureFactory();

            //По завершению - true - нужно создание приходов по номенклатуре
            //false - нет нужды в создании приходов.
            var createAdmission = false;

            //По завершению - true - будут искаться по artikul записи в БД
            //false - будут браться строки и валидироваться
            var isImportNom = false;

            //По завершению - заголовок группы номенклатуры
            string groupName;

            //Указываем идентификатор группы
            long groupId;

            // importParams must be exactly Tuple<string, long, string, bool, bool>. Item2 is the
            // group id, Item3 the starting group name, Item4 requests a receipt, and Item5 chooses
            // between checking codes for new items and matching existing ones; Item1 is not read.
            if (importParams is Tuple<string, long, string, bool, bool> importParamsTuple)
            {
                groupName = importParamsTuple.Item3;
                groupId = importParamsTuple.Item2;
                createAdmission = importParamsTuple.Item4;
                isImportNom = importParamsTuple.Item5;
            }
            else
            {
                throw new Exception("Неверные параметры импорта.");
            }

            //По завершению - заголовки желаемого поля
            string addCaptionValue1;
            string addCaptionValue2;
            string addCaptionValue3;
            string addCaptionValue4;
            string addCaptionValue5;
            string addCaptionValue6;

            // Captions of the group's six additional fields; an empty caption leaves that field
            // unmapped.
            if (groupAddFields is Tuple<string, string, string, string, string, string> groupAddFieldsTuple)
            {
                addCaptionValue1 = groupAddFieldsTuple.Item1;
                addCaptionValue2 = groupAddFieldsTuple.Item2;
                addCaptionValue3 = groupAddFieldsTuple.Item3;
                addCaptionValue4 = groupAddFieldsTuple.Item4;
                addCaptionValue5 = groupAddFieldsTuple.Item5;
                addCaptionValue6 = groupAddFieldsTuple.Item6;
            }
            else
            {
                throw new Exception("Неверные параметры импорта, не переданы атрибуты группы номенклатуры.");
            }

            //Формат строки генерации артикула
            string bindingVendorCodeWithField;

            //Формат строки генерации группы
            string bindingGroupTitleWithField;

            //Формат строки генерации имени номенклатуры в группе
            string bindingAutoGenerateName;

            bool isUniquePosition;
            bool isPossibleReuse;

            //Фильтрация номенклатуры по артикулам.
            long ruleForVendorCode;

            // Item1 to Item3 are templates for title, group title and vendor code, Item4 is the
            // vendor-code rule passed to the code check, and Item5 and Item6 are the
            // unique-position and reuse flags copied to the dto.
            if (groupSettings is Tuple<string, string, string, long, bool, bool> groupSettingsTuple)
            {
                bindingAutoGenerateName = groupSettingsTuple.Item1;
                bindingGroupTitleWithField = groupSettingsTuple.Item2;
                bindingVendorCodeWithField = groupSettingsTuple.Item3;
                ruleForVendorCode = groupSettingsTuple.Item4;
                isUniquePosition = groupSettingsTuple.Item5;
                isPossibleReuse = groupSettingsTuple.Item6;
            }
            else
            {
                throw new Exception("Неверные параметры импорта, не переданы атрибуты группы номенклатуры.");
            }

            // Normalizes headers to lowercase with spaces and double quotes removed, e.g. "Кол -
            // во" becomes кол-во and a quoted Артикул becomes артикул. Captions are normalized the
            // same way below so they compare equal.
            headers = Enumerable.Select(headers, 
                h => h.ToLower().Replace(" ", "")
            .Replace("\"", "")).ToList();

            var result = new ImportNomenclatureDto
            {
                IsPossibleReuse = isPossibleReuse,
                IsUniquePosition = isUniquePosition,
                GroupId = groupId
            };

            // Checked after the dto is built but before any field is parsed; this throw escapes to
            // DoImport and aborts the whole import.
            if (groupId == 0)
            {
                throw new Exception("Не удалось получить идентификатор группы номенклатуры, распознавание остановлено.");
            }

            //Разделение строки должно быть разделено по ;
            string[] arrSourceString = sourceString.Split(';');
            // A line whose field count differs from the header's is marked Invalid without an
            // ErrorMessage, e.g. Лук;A1;10 under four headers.
            if (arrSourceString.Length != headers.Count)
            {
                result.Invalid = true;
                return result;
            }

            //Проверки на каждый столбец
            DRADELIN.Base.Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(() =>
            {
                // Any throw inside this block rejects the row: after the block, a non-null error
                // marks it Invalid and adds the message to ErrorMessage.
                for (var i = 0; i < headers.Count; i++)
                {
                    var currentValue = arrSourceString[i];

                    // One double quote is stripped from each end independently, e.g. a quoted Лук
                    // gives Лук, and a lone quote becomes an empty string.
                    if (currentValue.StartsWith("\""))
                        currentValue = currentValue.Substring(1, currentValue.Length - 1);

                    if (currentValue.EndsWith("\""))
                        currentValue = currentValue.Substring(0, currentValue.Length - 1);

                    //Чтение Наименование, Артикул и т.д.
                    switch (headers[i])
                    {
                        // Only these four normalized headers fill fixed fields. A repeated header
                        // overwrites the earlier value, and other columns count only if they match
                        // a caption below.
                        case "наименование":
                            result.Title = CommonTools.GetStringWithoutSpecialCharacters(currentValue);
                            break;
                        case "артикул":
                            result.VendorCode = CommonTools.GetStringWithoutSpecialCharacters(currentValue);
                            break;
                        case "цена":
                            result.PriceNom = CommonTools.GetDouble(currentValue);
                            break;
                        case "кол-во":
                            result.CountNom = CommonTools.GetDouble(currentValue);
                            break;
                    }

                    // This chain runs for every column independently of the switch, so a caption
                    // equal to a fixed header fills both fields. A column fills at most one
                    // additional field: the first caption in order 1 to 6 that matches.
                    if (!string.IsNullOrEmpty(addCaptionValue1)
                        && addCaptionValue1.ToLower().Replace(" ", "").Replace("\"", "") == headers[i])
                    {
                        result.NomenclatureAddValue1 = CommonTools.GetStringWithoutSpecialCharacters(currentValue);
                    }
                    else if (!string.IsNullOrEmpty(addCaptionValue2)
                        && addCaptionValue2.ToLower().Replace(" ", "").Replace("\"", "") == headers[i])
                    {
                        result.NomenclatureAddValue2 = CommonTools.GetStringWithoutSpecialCharacters(currentValue);
                    }
                    else if (!string.IsNullOrEmpty(addCaptionValue3)
                        && addCaptionValue3.ToLower().Replace(" ", "").Replace("\"", "") == headers[i])
                    {
                        result.NomenclatureAddValue3 = CommonTools.GetStringWithoutSpecialCharacters(currentValue);
                    }
                    else if (!string.IsNullOrEmpty(addCaptionValue4)
                        && addCaptionValue4.ToLower().Replace(" ", "").Replace("\"", "") == headers[i])
                    {
                        result.NomenclatureAddValue4 = CommonTools.GetStringWithoutSpecialCharacters(currentValue);
                    }
                    else if (!string.IsNullOrEmpty(addCaptionValue5)
                        && addCaptionValue5.ToLower().Replace(" ", "").Replace("\"", "") == headers[i])
                    {
                        result.NomenclatureAddValue5 = CommonTools.GetStringWithoutSpecialCharacters(currentValue);
                    }
                    else if (!string.IsNullOrEmpty(addCaptionValue6)
                        && addCaptionValue6.ToLower().Replace(" ", "").Replace("\"", "") == headers[i])
                    {
                        result.NomenclatureAddValue6 = CommonTools.GetStringWithoutSpecialCharacters(currentValue);
                    }
                }

                //Генерация артикула
                if (!string.IsNullOrEmpty(bindingVendorCodeWithField))
                {
                    // Properties cannot be passed by ref, so the vendor code and the additional
                    // values go through locals and are copied back after the factory may have
                    // rewritten them.
                    var nomenclatureAddValue1 = result.NomenclatureAddValue1;
                    var nomenclatureAddValue2 = result.NomenclatureAddValue2;
                    var nomenclatureAddValue3 = result.NomenclatureAddValue3;
                    var nomenclatureAddValue4 = result.NomenclatureAddValue4;
                    var nomenclatureAddValue5 = result.NomenclatureAddValue5;
                    var nomenclatureAddValue6 = result.NomenclatureAddValue6;
                    var valVendorCode = result.VendorCode;

                    factory.GenerationBindFieldNomeclatureWithAdditionalField(
                        bindingVendorCodeWithField,
                        ref valVendorCode,
                        addCaptionValue1,
                        addCaptionValue2,
                        addCaptionValue3,
                        addCaptionValue4,
                        addCaptionValue5,
                        addCaptionValue6,
                        ref nomenclatureAddValue1,
                        ref nomenclatureAddValue2,
                        ref nomenclatureAddValue3,
                        ref nomenclatureAddValue4,
                        ref nomenclatureAddValue5,
                        ref nomenclatureAddValue6);

                    result.VendorCode = valVendorCode;
                    result.NomenclatureAddValue1 = nomenclatureAddValue1;
                    result.NomenclatureAddValue2 = nomenclatureAddValue2;
                    result.NomenclatureAddValue3 = nomenclatureAddValue3;
                    result.NomenclatureAddValue4 = nomenclatureAddValue4;
                    result.NomenclatureAddValue5 = nomenclatureAddValue5;
                    result.NomenclatureAddValue6 = nomenclatureAddValue6;
                }

                //Генерация группы
                if (!string.IsNullOrEmpty(bindingGroupTitleWithField))
                {
                    // The same copy-through pattern, but the generated value goes to the local
                    // groupName, which starts from the tuple's Item3.
                    var nomAddVal1 = result.NomenclatureAddValue1;
                    var nomAddVal2 = result.NomenclatureAddValue2;
                    var nomAddVal3 = result.NomenclatureAddValue3;
                    var nomAddVal4 = result.NomenclatureAddValue4;
                    var nomAddVal5 = result.NomenclatureAddValue5;
                    var nomAddVal6 = result.NomenclatureAddValue6;

                    factory.GenerationBindFieldNomeclatureWithAdditionalField(
                        bindingGroupTitleWithField,
                        ref groupName,
                        addCaptionValue1,
                        addCaptionValue2,
                        addCaptionValue3,
                        addCaptionValue4,
                        addCaptionValue5,
                        addCaptionValue6,
                        ref nomAddVal1,
                        ref nomAddVal2,
                        ref nomAddVal3,
                        ref nomAddVal4,
                        ref nomAddVal5,
                        ref nomAddVal6);

                    result.NomenclatureAddValue1 = nomAddVal1;
                    result.NomenclatureAddValue2 = nomAddVal2;
                    result.NomenclatureAddValue3 = nomAddVal3;
                    result.NomenclatureAddValue4 = nomAddVal4;
                    result.NomenclatureAddValue5 = nomAddVal5;
                    result.NomenclatureAddValue6 = nomAddVal6;
                }

                //Если указана генерация имени - сгенерировать
                if (!string.IsNullOrEmpty(bindingAutoGenerateName))
                {
                    // Runs after vendor code and group generation, so the template sees their
                    // final values; it replaces any title read from the file.
                    result.Title = factory.GenerationTitleNomeclature(
                        bindingAutoGenerateName,
                        result.VendorCode,
                        addCaptionValue1,
                        addCaptionValue2,
                        addCaptionValue3,
                        addCaptionValue4,
                        addCaptionValue5,
                        addCaptionValue6,
                        result.NomenclatureAddValue1,
                        result.NomenclatureAddValue2,
                        result.NomenclatureAddValue3,
                        result.NomenclatureAddValue4,
                        result.NomenclatureAddValue5,
                        result.NomenclatureAddValue6);
                }

                // When Item5 is true, the vendor code is replaced by the factory's rule-checked
                // value and ExistInDb records a match. Otherwise the row is matched to an existing
                // item by vendor code and takes its title, display name, flags and id.
                if (isImportNom)
                {
                    //Если создается новая номенклатура - валидировать код по правилам на сервере
                    //Если какое-либо несоответствие, сгенерируется ошибка
                    result.VendorCode = new WarehouseNomenclatureFactory()
                        .CheckAllowedCharactersFieldVendorCode(
                        ruleForVendorCode, result.VendorCode);

                    // A match does not make the row Invalid; it gets a duplicate message after the
                    // block, and UploadToDatabase skips it.
                    result.ExistInDb = factory.CheckExistNom(result.VendorCode);
                }
                else
                {
                    //иначе получить данные для отображения в таблице
                    var nom = factory.GetNomByVendorCode(result.VendorCode);
                   
                    if (nom != null)
                    {
                        result.Title = nom.Title;
                        result.TitleTablePart = nom.AutoCompleteDisplayName;
                        result.IsPossibleReuse = nom.IsPossibleReuse;
                        result.IsUniquePosition = nom.IsUniquePosition;
                        result.DbId = nom.Id;
                    }
                    else
                    {
                        // A failed lookup does not stop the checks below; if one of them also
                        // throws, its message is appended to this one, e.g. the not-found text
                        // plus the price error.
                        result.Invalid = true;
                        result.ErrorMessage = "Номенклатура с таким артикулом не найдена в базе данных.";
                    }
                }
                
                // Falls back to the vendor code as title, e.g. no name column and vendor code A-17
                // give title A-17.
                if (string.IsNullOrEmpty(result.Title) && !string.IsNullOrEmpty(result.VendorCode))
                {
                    result.Title = result.VendorCode;
                }

                if (string.IsNullOrEmpty(result.Title))
                {
                    throw new Exception("Не удалось сформировать Наименование номенклатуры.");
                }

                // These two throws enforce the rule that every accepted row has both a title and a
                // vendor code.
                if (string.IsNullOrEmpty(result.VendorCode))
                {
                    throw new Exception("Не удалось сформировать Артикул номенклатуры.");
                }

                // Price and quantity are required when a receipt is requested or when rows are
                // matched to existing items. Only zero fails, so a negative value passes, and a
                // failure sets InvalidWarehouse as well as Invalid.
                if (createAdmission || !isImportNom)
                {
                    if (result.PriceNom == 0
                    || result.CountNom == 0)
                    {
                        result.InvalidWarehouse = true;
                        throw new Exception("Не удалось получить одно из значений: Кол-во, Цена - проверте документ импорта, в указанных столбцах должно быть положительное число.");
                    }

                    // For example, a quantity of 5 for a unique-position item becomes 1; in
                    // matching mode the flag comes from the database item.
                    if (result.IsUniquePosition && result.CountNom > 1)
                    {
                        //Не больше 1 для уникальной номенклатуры
                        result.CountNom = 1;
                    }
                }

                return;
            }, out var error);

            if (error != null)
            {
                result.Invalid = true;

                // Keeps an earlier message, such as the not-found text, ahead of the thrown one,
                // separated by a space.
                if (!string.IsNullOrEmpty(result.ErrorMessage))
                {
                    result.ErrorMessage += " " + error.Message;
                }
                else
                {
                    result.ErrorMessage = error.Message;
                }
            }
            else
            {
                // A duplicate only gets a message and stays valid, so it shows in the result but
                // is never created.
                if (result.ExistInDb)
                {
                    result.ErrorMessage = "Обнаружен дубликат записи в базе данных с одинаковым артикулом.";
                }
            }

            return result;
        }

        /// <summary>
        /// Загрузить номенклатуру в БД
        /// </summary>
        public void UploadToDatabase(
            List<ImportNomenclatureDto> listDto, 
            bool isCreateAdmission,
            long warehouseId)
        {
            // This is the outer guard. A null list, or any exception outside the per-item and
            // receipt guards, such as one from the warehouse lookup, is rethrown at the end with a
            // prefix; per-item and receipt failures are only logged.
            DRADELIN.Base.Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(() =>
            {
                var factory = new WarehouseNomenclatureFactory();
                var factoryTablePart = new WarehouseDocumentTablePartFactory();
                var factoryDoc = new WarehouseDocumentFactory();

                if (listDto == null)
                {
                    throw new Exception("listDto не может принимать null");
                }

                var errorMessages = new List<string>();

                foreach (var nomDto in listDto)
                {
                    // Invalid and already existing rows are never created. A row matched by vendor
                    // code keeps the existing item's id and goes to the receipt with it.
                    if (nomDto.Invalid)
                        continue;

                    if (nomDto.ExistInDb || nomDto.DbId > 0)
                        continue;

                    //сформировать запись
                    DRADELIN.Base.Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(() =>
                    {
                        // Each item gets its own transaction, so one failed create is logged and
                        // the others still go in. IsCreatedSuccess and DbId are set only after
                        // Create returns, and that DbId is what admits the item to the receipt.
                        DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction(t =>
                        {
                            // Every created item gets the fixed unit шт; title, group, code, flags
                            // and the six additional values come from the dto.
                            var nom = new WarehouseNomenclature.WarehouseNomenclature
                            {
                                Title = nomDto.Title,
                                MeasurementUnit = "шт",
                                GroupId = nomDto.GroupId,
                                VendorCode = nomDto.VendorCode,
                                IsUniquePosition = nomDto.IsUniquePosition,
                                IsPossibleReuse = nomDto.IsPossibleReuse,
                                NomenclatureAddValue1 = nomDto.NomenclatureAddValue1,
                                NomenclatureAddValue2 = nomDto.NomenclatureAddValue2,
                                NomenclatureAddValue3 = nomDto.NomenclatureAddValue3,
                                NomenclatureAddValue4 = nomDto.NomenclatureAddValue4,
                                NomenclatureAddValue5 = nomDto.NomenclatureAddValue5,
                                NomenclatureAddValue6 = nomDto.NomenclatureAddValue6,
                            };

                            factory.Create(nom, t);

                            nomDto.IsCreatedSuccess = true;
                            nomDto.DbId = nom.Id;

                        }, null);
                    }, out var error1);

                    if (error1 != null)
                    {
                        errorMessages.Add(error1.Message);
                    }
                }

                // All creation errors go into a single log entry, joined by a semicolon and a line
                // break.
                if (errorMessages.Count > 0)
                {
                    DRADELIN.Base.UserLogs.UserLogManager.Instance.AddErrorLog("ImportNomenclatureHelper:UploadToDatabase",
                                    "Не удалось добавить/обновить в базу данных запись номенклатуры", string.Join("; " + Environment.NewLine, errorMessages), "", false);
                }

                //Создание документа поступления

                errorMessages = new List<string>();

                // The receipt is built from items created in this run and from rows matched to
                // existing items.
                if (isCreateAdmission && warehouseId > 0)
                {
                    //Точно найти все строки, которые были обартоны с БД
                    var uploadedNomList = listDto.Where(x => !x.Invalid && x.DbId > 0);

                    //Подсчитать итоговую сумму
                    double sumAll = 0;

                    // The filter is lazy and is enumerated here and again for the lines, giving
                    // the same rows both times since nothing changes them in between. Rows that
                    // failed creation, or that matched the database in new-item mode, keep DbId 0
                    // and stay out. E.g. 3 × 10 and 1 × 250 give a sum of 280.
                    foreach (var item in uploadedNomList)
                    {
                        sumAll += item.CountNom * item.PriceNom;
                    }

                    // Looked up outside the inner guard, so an exception here reaches the outer
                    // guard and is rethrown instead of logged.
                    var warehouse = Warehouse.Config.WarehouseBuffer[warehouseId];

                    DRADELIN.Base.Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(() =>
                    {

                        //Создать документ поступления
                        DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction(t =>
                        {
                            // The document, its lines and the balance updates share one
                            // transaction, so a failure logs one message and leaves the items
                            // created above in place. The document is created even when no row
                            // qualifies, with Sum 0 and no lines, and its author comes from the
                            // current session user.
                            var doc = new WarehouseDocument.WarehouseDocument()
                            {
                                AccountingDate = DateTime.Now,
                                Sum = sumAll,
                                DogovorClientId = 0,
                                DogovorClientFio = string.Empty,
                                ResultComment = "Документ создан автоматически при импорте номенклатуры",
                                DogovorAuthorId = ClientSession.Instance.User.ID,
                                DogovorAuthorFio = ClientSession.Instance.User.FIO,
                                Number = string.Empty,
                                DocumentType = WarehouseDocumentType.Admission
                            };

                            // Added first so that doc.Id is available as ParentId for every line.
                            factoryDoc.Add(doc, t);

                            foreach (var item in uploadedNomList)
                            {
                                // Each line takes price, quantity and their product from the dto,
                                // and its Title from AutoCompleteDisplayName, not from
                                // TitleTablePart.
                                var warehouseTablePart = new WarehouseDocumentTablePart()
                                {
                                    ParentId = doc.Id,
                                    NomenclatureId = item.DbId,
                                    NomenclatureTitle = item.Title,
                                    WarehouseId = warehouse.ItemID,
                                    WarehouseTitle = warehouse.Name,
                                    Price = item.PriceNom,
                                    Count = item.CountNom,
                                    Sum = (item.PriceNom * item.CountNom),
                                    Title = item.AutoCompleteDisplayName
                                };

                                factoryTablePart.Create(warehouseTablePart, t);

                                var balanceFactory = new DRADELIN.Base.WarehouseBalance.WarehouseBalanceFactory();
                                // Each item's balance is recalculated for this warehouse only,
                                // inside the same transaction, after its line is created.
                                balanceFactory.RecalcBalance(item.DbId, new List<long> { warehouse.ItemID }, t);
                            }
                        }, null);
                    }, out var error2);

                    if (error2 != null)
                    {
                        errorMessages.Add(error2.Message);
                    }
                }

                // Receipt failures are logged separately from creation failures and are never
                // thrown.
                if (errorMessages.Count > 0)
                {
                    DRADELIN.Base.UserLogs.UserLogManager.Instance.AddErrorLog("ImportNomenclatureHelper:UploadToDatabase",
                                    "Не удалось создать операцию поступления на склад", string.Join("; " + Environment.NewLine, errorMessages), "", false);
                }
            }, out var error);

            if (error != null)
            {
                // The prefix is added to the inner message only; the original exception is not
                // attached.
                throw new Exception("Не удалось обработать список DTO номенклатуры. " + error.Message);
            }
        }
    }
}
