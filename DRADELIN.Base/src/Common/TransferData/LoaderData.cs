/*
 * Copies a set of transferred rows into database tables inside one transaction and points each
 * reference listed in an item's DependentProperties at the newly inserted Id of its target.
 * LoadData takes an insertion order and a list of cyclic tables from DependencyResolver. It then
 * runs three passes: LoadTable for the ordered tables, LoadTable again for the cyclic tables with
 * references between cyclic tables left as they are, and SolveCyclicDependency to patch those
 * references with UPDATE statements. All passes share _items, whose NewItemId and Error fields
 * carry results from one pass to the next. A reference may sit inside JSON text, which
 * TraverseJson reads and rewrites by a '|'-separated path.
 */
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Modules.DtoFactory;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

namespace DRADELIN.Base.Common.TransferData
{
    public class LoaderData
    {
        /// <summary>
        /// All rows being transferred, set by LoadData. Every other method filters this list by
        /// table name, so a NewItemId written when one table is inserted is visible when a later
        /// table resolves its references.
        /// </summary>
        private List<TransferItem> _items;
        /// <summary>
        /// Tables in the order DependencyResolver returns. LoadTable reports "связный объект не был
        /// загружен" for any reference whose target still has NewItemId -1, so each target table
        /// must come earlier in this list.
        /// </summary>
        private List<string> _orderedTables;
        /// <summary>
        /// Tables whose references form cycles. Both later passes walk this list, and LoadTable and
        /// SolveCyclicDependency compare names against it, ignoring case, to decide which
        /// references to defer.
        /// </summary>
        private List<string> _cyclicTables;

        public void LoadData(List<TransferItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException();
            }
            _items = items;
			
            //Ищем зависимости
            var dependencyResolver = new DependencyResolver();
            dependencyResolver.ProcessTables(items);

            _orderedTables = dependencyResolver.OrderedTables;
            _cyclicTables = dependencyResolver.CyclicTables;

            if (_orderedTables == null)
            {
                throw new ArgumentNullException();
            }

            if (_cyclicTables == null)
            {
                throw new ArgumentNullException();
            }

            // Every insert and update receives the same transaction object t, and the integrity
            // exception at the end is thrown from inside this delegate.
            TransactionHelper.InTransaction(t =>
            {
                // Once a table fails, isError stays true and every later table is still walked
                // with justMarker set: its references are resolved and Error messages are recorded
                // on its items, but nothing is written.
                bool isError = false;

                //Загружаем таблицу за таблицей
                foreach (string tableName in _orderedTables)
                {
                    if (!isError)
                    {
                        isError = !LoadTable(tableName, false, false, t);
                    }
                    else
                    {
                        LoadTable(tableName, true, false, t);
                    }
                }

                // The second pass inserts the cyclic tables. With cyclicTable true, LoadTable
                // skips references into cyclic tables, so those columns keep their old ids until
                // the third pass.
                foreach (string tableName in _cyclicTables)
                {
                    if (!isError)
                    {
                        isError = !LoadTable(tableName, false, true, t);
                    }
                    else
                    {
                        LoadTable(tableName, true, true, t);
                    }
                }

                // The third pass starts only after every cyclic table has NewItemIds, so
                // references between cyclic tables can now be rewritten with UPDATE statements.
                foreach (string tableName in _cyclicTables)
                {
                    if (!isError)
                    {
                        isError = !SolveCyclicDependency(tableName, false, t);
                    }
                    else
                    {
                        SolveCyclicDependency(tableName, true, t);
                    }
                }

                // This is reached after all passes have run, so every failing item already carries
                // its Error text when the exception is thrown.
                if (isError)
                {
                    throw new Exception("Нарушена целостность данных");
                }
            }, null);
        }

        /// <summary>
        /// Walks a JSON document along keys joined by '|'. Numeric keys index arrays and other keys
        /// name object properties, and a string value met along the way is parsed again as nested
        /// JSON. Returns the integer found at the end of the path. When newValue is given, it also
        /// writes that value there and reassigns json with the re-serialized document, putting
        /// edited nested parts back as strings.
        /// </summary>
        public static long TraverseJson(ref string json, string path, long? newValue = null)
        {
            // Проверка входных данных
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new ArgumentException("JSON не может быть пустым.");
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("Путь не может быть пустым.");
            }

            // Парсинг JSON
            JToken rootToken;
            try
            {
                // A parse failure becomes ArgumentException, the same type thrown for an empty
                // json or path.
                rootToken = JToken.Parse(json);
            }
            catch (JsonReaderException)
            {
                throw new ArgumentException("Неверный формат JSON.");
            }

            // Разделение пути на элементы
            var keys = path.Split('|');
            var currentToken = rootToken;

            JToken parent = null;
            string lastKey = null;

            // Each entry records a string that was parsed as JSON. Item1 is the token that held
            // the string, Item2 is the parsed token, and Item3 is the key under which the string
            // sat. The write phase uses these entries to turn edited parts back into strings.
            var parsingStack = new Stack<Tuple<JToken, JToken, string>>(); // (parent, updatedParent, key)

            // Example: for json {"a":"{\"b\":[5,7]}"} and path "a|b|1", key "a" reaches a string;
            // on key "b" that string is parsed into an object and pushed with key "a"; "b" then
            // reaches [5,7], and "1" selects 7, which is returned.
            for (var i = 0; i < keys.Length; i++)
            {
                var key = keys[i];

                // Если текущий токен является строкой, пытаемся распарсить её снова
                while (currentToken.Type == JTokenType.String)
                {
                    // The loop repeats when a string decodes to another string, and it ends once
                    // the token is an object, array or other non-string value.
                    try
                    {
                        currentToken = JToken.Parse(currentToken.ToString());
                        parsingStack.Push(Tuple.Create(parent, currentToken, lastKey));
                    }
                    catch (JsonReaderException)
                    {
                        throw new InvalidOperationException($"Ошибка парсинга JSON в ключе '{key}'.");
                    }
                }

                parent = currentToken;
                lastKey = key;

                // Если ключ является числом, текущий токен должен быть массивом
                if (int.TryParse(key, out var index))
                {
                    // A numeric key on anything but an array throws, so the path cannot reach an
                    // object property whose name is all digits.
                    if (currentToken.Type == JTokenType.Array)
                    {
                        if (index < 0 || index >= currentToken.Count())
                            throw new IndexOutOfRangeException($"Индекс {index} выходит за границы массива.");
                        currentToken = currentToken[index];
                    }
                    else
                    {
                        throw new InvalidOperationException($"Ожидался массив, но найден объект в ключе '{key}'.");
                    }
                }
                else
                {
                    // Обработка ключей, не являющихся числами
                    if (currentToken.Type == JTokenType.Object && currentToken[key] != null)
                    {
                        currentToken = currentToken[key];
                    }
                    else
                    {
                        // Reached both for a missing property and for a name key used on an array
                        // or scalar value.
                        throw new KeyNotFoundException($"Ключ '{key}' не найден в JSON.");
                    }
                }
            }

            // Добавление значения в последний элемент, если newValue определено
            if (newValue.HasValue)
            {
                if (parent == null || lastKey == null)
                {
                    throw new InvalidOperationException("Ошибка при записи в JSON: неправильный путь.");
                }

                // A numeric last key with an array parent replaces that element; otherwise an
                // object parent has the key set, or added if it is absent.
                if (int.TryParse(lastKey, out var index) && parent.Type == JTokenType.Array)
                {
                    var array = (JArray)parent;
                    if (index < 0 || index >= array.Count)
                    {
                        throw new IndexOutOfRangeException($"Индекс {index} выходит за границы массива при записи.");
                    }
                    array[index] = new JValue(newValue.Value);
                }
                else if (parent.Type == JTokenType.Object)
                {
                    var obj = (JObject)parent;
                    obj[lastKey] = new JValue(newValue.Value);
                }
                else
                {
                    throw new InvalidOperationException("Невозможно записать значение в JSON.");
                }

                // Обработка элементов в стеке для обновления всех вложенных строк
                while (parsingStack.Count > 0)
                {
                    // Entries pop from the innermost parsed string outwards, so each outer string
                    // is rebuilt after the edits nested inside it. Continuing the example with
                    // newValue 42: [5,7] becomes [5,42], then the root's "a" becomes the string
                    // {"b":[5,42]}.
                    var parsingStep = parsingStack.Pop();
                    var updatedParent = (JObject)parsingStep.Item1;
                    var originalParent = (JObject)parsingStep.Item2;
                    var updatedKey = parsingStep.Item3;
                    updatedParent[updatedKey] = originalParent.ToString(Formatting.None);
                }

                // The output is compact, so the whitespace of the original json is not kept.
                json = rootToken.ToString(Formatting.None);
            }

            // Проверка и преобразование конечного значения в число
            if (currentToken.Type == JTokenType.Integer)
            {
                // The value returned is the one found on the path before any write, because
                // currentToken still refers to the token that was replaced.
                return currentToken.Value<long>();
            }
            // Floats, numeric strings and any other non-integer tokens all end here.
            throw new InvalidOperationException($"Значение по пути '{path}' не является числом.");
        }

        /// <summary>
        /// Finds the transferred item a reference points to: one in the same table, ignoring case,
        /// whose old ItemId equals the id held by the column, either directly or inside its JSON at
        /// NestedPath. Returns null when nothing matches.
        /// </summary>
        private TransferItem GetDependentItem(TransferColumn currentProperty, DependentProperty dependentProperty)
        {
            TransferItem dependentItem = null;

            // For a non-nested reference, Value must hold a boxed long, because the (long) cast
            // unboxes; any other type throws, and that exception is not caught here.
            if (!dependentProperty.IsNested)
            {
                // Первый способ: сравнение по значению текущего свойства
                dependentItem = _items.FirstOrDefault(x =>
                    x.TableName.ToLower() == dependentProperty.TableName.ToLower() &&
                    x.ItemId == (long)currentProperty.Value
                );
            }
            else
            {
                // Второй способ: значение берётся из JSON текущего свойства по NestedPath
                try
                {
                    // Any failure while reading the path, such as a missing key or a non-integer
                    // value, is caught below and yields null, which LoadTable reports as a missing
                    // linked object.
                    var currentJson = currentProperty.Value.ToString();
                    var traverseResult = TraverseJson(ref currentJson, dependentProperty.NestedPath);
                    dependentItem = _items.FirstOrDefault(x =>
                        x.TableName.ToLower() == dependentProperty.TableName.ToLower() &&
                        x.ItemId == traverseResult
                    );
                }
                catch
                {
                    dependentItem = null;
                }
            }

            return dependentItem;
        }


        /// <summary>
        /// Chooses the column a reference describes: by name when Property is set, otherwise by
        /// PropertyId. The first match wins, and null means there is none.
        /// </summary>
        private TransferColumn GetCurrentProperty(List<TransferColumn> searchColumns,
            DependentProperty dependentProperty)
        {
            //если не задано имя свойства - будем искать по id
            if (!string.IsNullOrEmpty(dependentProperty.Property))
            {
                return searchColumns.FirstOrDefault(x => x.Property == dependentProperty.Property);
            }
            else
            {
                return searchColumns.FirstOrDefault(x => x.PropertyId == dependentProperty.PropertyId);
            }
        }
        
        /// <summary>
        /// For the tables items_14 and items_15, overwrites the filial columns of every item in
        /// that table with the ID of the first filial returned by FilialsFactory.GetFilials().
        /// </summary>
        private void FixSingleFields(string tableName)
        {
            var items = _items.Where(x => x.TableName.ToLower() == tableName.ToLower()).ToList();
            // The table name is compared in lower case, and all other tables pass through
            // unchanged.
            switch (tableName.ToLower())
            {
                case "items_14":
                    foreach (var itemData in items)
                    {
                        var kodFilialaProperty = itemData.PropertyColumns.FirstOrDefault(x => x.Property == "Kod_filiala");
                        if(kodFilialaProperty != null)
                            kodFilialaProperty.Value = FilialsFactory.GetFilials().FirstOrDefault()?.ID;
					}
					break;
				case "items_15":

					foreach (var itemData in items)
					{
						var filialIdProperty = itemData.PropertyColumns.FirstOrDefault(x => x.Property == "LastContractFilialId");
						if (filialIdProperty != null)
							filialIdProperty.Value = FilialsFactory.GetFilials().FirstOrDefault()?.ID;

						var filialIdsProperty = itemData.PropertyColumns.FirstOrDefault(x => x.Property == "FilialIds");
						// With a first filial ID of 3, FilialIds becomes ":3:"; with no filials it
						// becomes "::" and the other overwritten columns become null.
						if (filialIdsProperty != null)
							filialIdsProperty.Value = $":{FilialsFactory.GetFilials().FirstOrDefault()?.ID}:";

						var filialIdHfProperty = itemData.PropertyColumns.FirstOrDefault(x => x.PropertyId == 32);
						if (filialIdHfProperty != null)
							filialIdHfProperty.Value = FilialsFactory.GetFilials().FirstOrDefault()?.ID;
					}
					break;
            }
        }

        /// <summary>
        /// Wraps an identifier in SQL Server brackets and doubles any ']', so "a]b" becomes
        /// "[a]]b]"; null becomes "[]".
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Renders a value as T-SQL text for the UPDATE statements in SolveCyclicDependency. For
        /// example, "O'Neil" becomes N'O''Neil', and 1.5 becomes 1.5 whatever the current culture.
        /// </summary>
        private static string ToSqlLiteral(object value)
        {
            if (value == null)
            {
                return "NULL";
            }
            if (value is string text)
            {
                return "N'" + text.Replace("'", "''") + "'";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Resolves the references of every item in one table, inserts them with a single multi-row
        /// INSERT, and stores the returned Ids on the items. Returns false if any item failed or if
        /// justMarker is set; with justMarker it still records Error messages but writes nothing.
        /// </summary>
        private bool LoadTable(string tableName, bool justMarker, bool cyclicTable, IDbTransaction transaction)
        {
            // FixSingleFields runs first, so the overwritten filial values are the ones that get
            // inserted.
            FixSingleFields(tableName);
            var items = _items.Where(x => x.TableName.ToLower() == tableName.ToLower()).ToList();

            //сначала обработаем важные колонки
            var columnNames = new List<string>();
            // The column list comes from the first item alone and is shared by every row, so all
            // items of a table must carry the same columns in the same order; items[0] throws for
            // a table with no items.
            var firstItem = items[0];
            columnNames = firstItem.BaseColumns.Select(x => x.Property).ToList();

            //если это "системная таблица"(обычная таблица, которая относится к заказу/карте, а не системной таблице)
            if (firstItem.IsCoreTable)
            {
                // coreId stays -1 when the part after the first '_' is missing or cannot be
                // restored, and the check below then rejects the table and marks every item.
                var coreId = -1L;
                try
                {
                    coreId = DtoUtils.RestoreLongValue(firstItem.TableName.Split('_')[1]).Value;
                }
                catch
                {
                }

                //если id системной таблицы невалиден - то не загружаем таблицу
                if (coreId <= 0)
                {
                    items.ForEach(x => { x.Error = "ошибка названия таблицы"; });
                    return false;
                }

                //формируем имена свойств
                foreach (var propertyColumn in firstItem.PropertyColumns)
                {
                    // Each property alias maps to a column named property_1_{id}. A non-positive
                    // id drops the column from the INSERT and flags it DontExist on every item, so
                    // its value is skipped when the rows are built.
                    var propertyId = CoreValues
                        .GetPropertyId(catalogId: coreId, propertyAlias: propertyColumn.Property);
					if (propertyId <= 0)
                    {
                        //если свойство отсутствует - то оно не будет загружаться, и будет помечено ошибкой
                        items.ForEach(i =>
                        {
                            i.PropertyColumns.ForEach(p =>
                            {
                                if (p.Property == propertyColumn.Property)
                                {
                                    p.DontExist = true;
                                }
                            });
                        });
                    }
                    else
                    {
                        columnNames.Add($"property_1_{propertyId}");
                    }
                }
            }
            else
            {
                // Tables that are not core tables use their property names directly as column
                // names.
                columnNames.AddRange(firstItem.PropertyColumns.Select(x => x.Property));
            }

            var isError = false;

            var rowsValues =
                new List<string>(); //строки вида (@baseColumn_1,@baseColumn_2,@propertyColumn_1,@propertyColumn_2)
            var sqlParams = new List<SqlParameter>();
            foreach (var itemData in items)
            {
                //резолвим все зависимости
                if (itemData.DependentProperties != null && itemData.DependentProperties.Count > 0)
                {
                    foreach (var dependentProperty in itemData.DependentProperties)
                    {
                        // Property columns are searched before base columns, so a reference
                        // matching both resolves to the property column.
                        var currentProperty = GetCurrentProperty(itemData.PropertyColumns, dependentProperty);
                        if (currentProperty == null)
                        {
                            currentProperty = GetCurrentProperty(itemData.BaseColumns, dependentProperty);
                        }

                        //если свойство существует
                        if (currentProperty != null && !currentProperty.DontExist)
                        {
                            var dependentItem = GetDependentItem(currentProperty, dependentProperty);

                            //если это циклический элемент - то пропускаем
                            if (cyclicTable)
                            {
                                // In the cyclic pass, references into any cyclic table keep their
                                // old value for SolveCyclicDependency to replace. This check runs
                                // before the null check, so a missing cyclic target is not
                                // reported here.
                                if (_cyclicTables.Select(x => x.ToLower()).Contains(dependentProperty.TableName
                                    .ToLower()))
                                {
                                    continue;
                                }
                            }

                            //не должен никогда приходить, но может при малейшем сбое
                            if (dependentItem == null)
                            {
                                itemData.Error = "не найден связный объект";
                                isError = true;
                            }
                            //если связанный объект не был загружен
                            else if (dependentItem.NewItemId == -1)
                            {
                                // NewItemId -1 means the target's table has not been inserted yet
                                // or its insert failed.
                                itemData.Error = "связный объект не был загружен";
                                isError = true;
                            }
                            else
                            {
                                if (dependentProperty.IsNested == false)
                                {
                                    currentProperty.Value = dependentItem.NewItemId;
                                }
                                else
                                {
                                    try
                                    {
                                        // For a nested reference, the id inside the JSON text is
                                        // replaced, and the column receives the whole
                                        // re-serialized string.
                                        var currentJson = currentProperty.Value.ToString();
                                        TraverseJson(ref currentJson, dependentProperty.NestedPath,
                                            dependentItem.NewItemId);
                                        currentProperty.Value = currentJson;
                                    }
                                    catch (Exception ex)
                                    {
                                        itemData.Error = $"ошибка вставки в json свойство: {ex.Message}";
                                        isError = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Items that carry an Error contribute no row and no parameters.
                if (string.IsNullOrEmpty(itemData.Error))
                {
                    //строчка, которая будет вставляться в строку
                    var strArray = new List<string>();

                    //сначала идут важные базовые колонки
                    foreach (var baseProperty in itemData.BaseColumns)
                    {
                        //@2_baseColumn_filename
                        var key = $"@{itemData.ItemId}_baseColumn_{baseProperty.Property}";
                        // Parameter names embed the item's old ItemId, as in @12_baseColumn_Name,
                        // and stay distinct across rows only as long as the ItemIds differ.
                        strArray.Add(key);
                        sqlParams.Add(new SqlParameter(key, baseProperty.Value));
                    }

                    //потом добавляем нужные колонки
                    foreach (var propertyColumn in itemData.PropertyColumns.Where(x => !x.DontExist))
                    {
                        //@2_propertyColumn_name
                        var key = $"@{itemData.ItemId}_propertyColumn_{propertyColumn.Property}";
                        strArray.Add(key);
                        sqlParams.Add(new SqlParameter(key, propertyColumn.Value));
                    }

                    rowsValues.Add($"({string.Join(",", strArray)})");
                }
            }

            // A single reference error cancels the insert for the whole table, not only for the
            // failing rows.
            if (isError || justMarker)
            {
                return false;
            }

            // This uses the same filter as row building, so items[i] matches the i-th VALUES row.
            items = items.Where(x => string.IsNullOrEmpty(x.Error)).ToList();

            // New Ids are captured through OUTPUT into a table variable and read back with SELECT,
            // and the loop below assigns them to items by position.
            var ids = OBBELOR.Libs.DB.Exec.GetIdsList($"DECLARE @InsertedIds TABLE (NewId INT); " +
                                              $"INSERT INTO {QuoteName(tableName)}" +
                                              $"({string.Join(",", columnNames.Select(QuoteName))}) " +
                                              $"OUTPUT INSERTED.Id INTO @InsertedIds " +
                                              $"VALUES  " +
                                              $"{string.Join(",", rowsValues)}; " +
                                              $"SELECT * FROM @InsertedIds;",
                                              sqlParams,
                                              (SqlTransaction)transaction);

            for (var i = 0; i < items.Count; i++)
            {
                items[i].NewItemId = ids[i];
            }

            return true;
        }

        /// <summary>
        /// Finishes the cyclic handling. For each item of a cyclic table, it rewrites references
        /// that point into cyclic tables with their targets' NewItemIds, then issues one UPDATE per
        /// item, keyed by its NewItemId. References to other tables were already resolved at insert
        /// time and are left alone.
        /// </summary>
        private bool SolveCyclicDependency(string tableName, bool justMarker, IDbTransaction transaction)
        {
            var items = _items.Where(x => x.TableName.ToLower() == tableName.ToLower()).ToList();
            var isError = false;

            foreach (var itemData in items)
            {
                var updateValues = new List<string>();

                foreach (var dependentProperty in itemData.DependentProperties ?? new List<DependentProperty>())
                {
                    // propertyName is the real column name: property_1_{id} for a property column
                    // of a core table, and the plain name otherwise, matching the names LoadTable
                    // used in its INSERT.
                    string propertyName = "";
                    var currentProperty = GetCurrentProperty(itemData.PropertyColumns, dependentProperty);
                    if (currentProperty != null)
                    {
                        //если это ядровая таблица, то получаем имя property по свойствам ядра а не по названию свойства
                        if (itemData.IsCoreTable)
                        {
                            var propertyId = CoreValues
                                .GetPropertyId(catalogId: DtoUtils
                                    .RestoreLongValue(itemData.TableName.Split('_')[1]).Value,
                                    propertyAlias: currentProperty.Property);
                            propertyName = $"property_1_{propertyId}";
                        }
                        else
                        {
                            propertyName = currentProperty.Property;
                        }
                    } //если не найдено свойство с dependentProperty.PropertyId, ищем в базовых свойствах
                    else
                    {
                        currentProperty = GetCurrentProperty(itemData.BaseColumns, dependentProperty);
                        propertyName = currentProperty?.Property;
                    }

                    //если свойство существует
                    if (currentProperty != null && !currentProperty.DontExist)
                    {
                        var dependentItem = GetDependentItem(currentProperty, dependentProperty);

                        //если зависимый элемент является циклическим
                        if (_cyclicTables.Select(x => x.ToLower()).Contains(dependentProperty.TableName.ToLower()))
                        {
                            //не должен никогда приходить, но может при малейшем сбое
                            if (dependentItem == null)
                            {
                                itemData.Error = "не найден связный объект (циклическая зависимость)";
                                isError = true;
                            }
                            //если связанный объект не был загружен
                            else if (dependentItem.NewItemId == -1)
                            {
                                itemData.Error = "связный объект не был загружен (циклическая зависимость)";
                                isError = true;
                            }
                            else
                            {
                                if (dependentProperty.IsNested == false)
                                {
                                    currentProperty.Value = dependentItem.NewItemId;
                                    // The new value is written into the SQL text through
                                    // ToSqlLiteral, not passed as a parameter.
                                    updateValues.Add($"{QuoteName(propertyName)}={ToSqlLiteral(currentProperty.Value)}");
                                }
                                else
                                {
                                    try
                                    {
                                        var currentJson = currentProperty.Value.ToString();
                                        TraverseJson(ref currentJson, dependentProperty.NestedPath,
                                            dependentItem.NewItemId);
                                        currentProperty.Value = currentJson;
                                        updateValues.Add($"{QuoteName(propertyName)}={ToSqlLiteral(currentProperty.Value)}");
                                    }
                                    catch (Exception ex)
                                    {
                                        itemData.Error = $"ошибка вставки в json свойство: {ex.Message}";
                                        isError = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Items with an Error, including one set during LoadTable, get no UPDATE, and no
                // statement is sent under justMarker or when there is nothing to change.
                if (string.IsNullOrEmpty(itemData.Error))
                {
                    if (!justMarker && updateValues.Count > 0)
                        OBBELOR.Libs.DB.Exec.ExecuteNoQuery($"UPDATE {QuoteName(tableName)} " +
                                                    $"SET {string.Join(",", updateValues)} " +
                                                    $"WHERE Id = {itemData.NewItemId}", (SqlTransaction)transaction);
                }
            }

            // Returns false if any item of this table failed during this call.
            return !isError;
        }
    }
}
