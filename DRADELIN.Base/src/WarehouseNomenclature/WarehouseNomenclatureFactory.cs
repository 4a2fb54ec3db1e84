using OBBELOR.Libs.Services.Tasks;
using LANBEREX.Fields;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Observers;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Warehouse;
using DRADELIN.Base.WarehouseBalance;
using DRADELIN.Base.WarehouseDocument;
namespace DRADELIN.Base.WarehouseNomenclature
{
    /// <summary>
    /// Factory for stock items on the warehouse_nomenclature table; group rows share the table and
    /// are told apart by IsGroup.
    /// </summary>
    public class WarehouseNomenclatureFactory : TaskBaseObjectFactory<WarehouseNomenclature>
    {
        protected override bool OnlyCreatedDefault { get; } = true;

        public WarehouseNomenclatureFactory()
            : base("warehouse_nomenclature")
        {

        }

        public IEnumerable<WarehouseNomenclature> GetAllNom(IDbTransaction transaction = null)
        {
            List<WarehouseNomenclature> result = new List<WarehouseNomenclature>();

            TransactionHelper.InTransaction(t =>
            {
                TaskFilter f = CreateFilter();
                // Group rows live in the same table, so they are excluded here.
                f.AdditionalFilter = "IsGroup = 0";
                result = GetByFilter(f, t).ToList();
            }, transaction);

            return result;
        }

        public WarehouseNomenclature GetNomByVendorCode(string vendorCode, IDbTransaction transaction = null)
        {
            WarehouseNomenclature result = new WarehouseNomenclature();

            TransactionHelper.InTransaction(t =>
            {
                TaskFilter f = CreateFilter();
                // Quotes are doubled because the code is spliced into the SQL filter text; a null
                // code is searched as an empty one.
                f.AdditionalFilter = "VendorCode = '"+ (vendorCode ?? "").Replace("'", "''") + "' AND IsGroup = 0";
                // Returns null when no item has the code, replacing the empty object created
                // above.
                result = GetByFilter(f, t).FirstOrDefault();
            }, transaction);

            return result;
        }

        public bool CheckExistNom(string vendoCode, IDbTransaction transaction = null)
        {
            // An empty code is rejected, so Create needs a non-empty article code.
            if (string.IsNullOrEmpty(vendoCode))
                throw new Exception("Артикул не заполнен");

            TaskFilter f = CreateFilter();
            // Only items count, so a group with the same code does not block a new item.
            f.AdditionalFilter = "VendorCode = '" + vendoCode.Replace("'", "''") + "' AND IsGroup = 0";

            if (GetCountByFilter(f, transaction) > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Создает номенклатуру - если такой артикул уже есть, выдается ошибка
        /// </summary>
        public void Create(WarehouseNomenclature nomenclature, IDbTransaction transaction = null)
        {
            if (nomenclature == null)
                return;

            TransactionHelper.InTransaction(t =>
            {
                // The check and the insert run in one transaction so a duplicate code is rejected
                // before anything is written.
                if (CheckExistNom(nomenclature.VendorCode, t))
                    throw new Exception("Номенклатура с таким артикулом уже есть в базе данных");

                Add(nomenclature, t);
            }, transaction);
        }

        /// <summary>
        /// Сохраняет данные измеенные в номенклатуре
        /// </summary>
        public void Update(WarehouseNomenclature nomenclature, IDbTransaction transaction = null)
        {
            if (nomenclature == null)
                return;

            TransactionHelper.InTransaction(t =>
            {
                //Проверка на изменение vendorcode
                TaskFilter f = CreateFilter();
                // Like CheckExistNom this filter excludes groups, so only an item with the same
                // code blocks the save.
                f.AdditionalFilter = "VendorCode = '" + (nomenclature.VendorCode ?? "").Replace("'", "''") + "' AND IsGroup = 0";
                // The item's own row is excluded so saving without changing the code passes.
                f.AdditionalFilter += " and id <> " + nomenclature.Id;
                if (GetCountByFilter(f, t) > 0)
                    throw new Exception("Номенклатура с таким артикулом уже есть в базе данных");

                // The item is saved first; the copies of name and code below are then brought in
                // line within the same transaction.
                Modify(nomenclature, t); //сохранение номенклатуры                

                //Обновление артикула и наименования в остатках и таблицах документов
                var balanceCommand = new SqlCommand(
                @"UPDATE warehouse_balance
                                SET nomenclatureName = @nomenclatureName, vendorCode = @vendorCode
                                WHERE nomenclatureId = @nomenclatureId",
                    t.Connection as SqlConnection)
                {
                    Transaction = t as SqlTransaction
                };
                // Balance rows keep their own copy of name and code, so they would show stale
                // values without this update.
                balanceCommand.Parameters.AddWithValue("@nomenclatureName", nomenclature.Title ?? "");
                balanceCommand.Parameters.AddWithValue("@vendorCode", nomenclature.VendorCode ?? "");
                balanceCommand.Parameters.AddWithValue("@nomenclatureId", nomenclature.Id);
                balanceCommand.ExecuteNonQuery();

                var tablePartCommand = new SqlCommand(
                @"UPDATE warehouse_documents_tablepart
                                SET NomenclatureTitle = @nomenclatureTitle
                                WHERE NomenclatureId = @nomenclatureId",
                    t.Connection as SqlConnection)
                {
                    Transaction = t as SqlTransaction
                };
                // Document lines keep only the title, so the code is not copied there.
                tablePartCommand.Parameters.AddWithValue("@nomenclatureTitle", nomenclature.Title ?? "");
                tablePartCommand.Parameters.AddWithValue("@nomenclatureId", nomenclature.Id);
                tablePartCommand.ExecuteNonQuery();

                
            }, transaction);
        }

        /// <summary>
        /// Метод изменения группы номенклатуры, при изменении дополняет поля требуемыми значениями из группы
        /// </summary>
        public void ChangeNomenclatureGroup(long nomenclatureId, long groupId, IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var wn = GetById(nomenclatureId, t);
                // The group is read through this item factory; if it is missing, the flag copying
                // below throws.
                var nomenclatureGroup = GetById(groupId, t);
                // When the item is not found, nothing is changed and no error is raised.
                if (wn != null)
                {
                    //устанавливаем требуемые значения из группы в номенклатуру
                    wn.GroupId = groupId;
                    wn.IsRequiredAddValue1 = nomenclatureGroup.IsRequiredAddValue1;
                    wn.IsRequiredAddValue2 = nomenclatureGroup.IsRequiredAddValue2;
                    wn.IsRequiredAddValue3 = nomenclatureGroup.IsRequiredAddValue3;
                    wn.IsRequiredAddValue4 = nomenclatureGroup.IsRequiredAddValue4;
                    wn.IsRequiredAddValue5 = nomenclatureGroup.IsRequiredAddValue5;
                    wn.IsRequiredAddValue6 = nomenclatureGroup.IsRequiredAddValue6;
                    Modify(wn, t);

                    // This second read is made without the transaction, unlike the reads above.
                    var g = new WarehouseNomenclatureGroupFactory().GetById(groupId);
                    // Balance rows carry the group ID and name, so they are rewritten to match the
                    // new group.
                    var groupCommand = new SqlCommand(
                        @"UPDATE warehouse_balance
                                SET groupId = @groupId, groupName = @groupName
                                WHERE nomenclatureId = @nomenclatureId",
                        t.Connection as SqlConnection)
                    {
                        Transaction = t as SqlTransaction
                    };
                    groupCommand.Parameters.AddWithValue("@groupId", g.Id);
                    groupCommand.Parameters.AddWithValue("@groupName", g.Title ?? "");
                    groupCommand.Parameters.AddWithValue("@nomenclatureId", nomenclatureId);
                    groupCommand.ExecuteNonQuery();
                }
            }, transaction);
        }

        /// <summary>
        /// Удаляем номенклатуру, если она не используется в одном из документов системы
        /// </summary>
        public void Delete(long nomenclatureId, IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var nom = GetById(nomenclatureId, t);
                var wdtpF = new WarehouseDocumentTablePartFactory();
                //проверяем, есть ли в документах такая номенклатура
                TaskFilter f = wdtpF.CreateFilter();
                // Any document line referring to the item blocks the delete.
                f.AdditionalFilter = string.Format("NomenclatureId = {0}", nomenclatureId);
                // The count is taken without passing the transaction.
                if (wdtpF.GetCountByFilter(f) > 0)
                    throw new Exception("Номенклатура используется в документах склада, невозможно удалить объект");

                // The document check runs before this null check, so an unknown ID still queries
                // the document lines first.
                if (nom == null)
                    throw new Exception("Не удалось получить запись номенклатуры из БД");

                if (!nom.DeleteTask(t as SqlTransaction))
                    throw new Exception("Ошибка удаления номенклатуры");
            }, transaction);
        }

        /// <summary>
        /// Создаёт и проводит документ "Перемещение" для установки маяка на авто
        /// Перемещение установки маяка разработной по ТЗ TESTXL-775 так как при нормальном переме
        /// Маяка так как номенклатура будет закрыта на перемещение
        /// </summary>
        public  long AddObserverNomenclatureToAuto(ObserverItem observerItem, long contractId = 0, string contractNumber = "", long contractClientId = 0, string contractClientFio = "",long relativeObjectId = 0, string relativeObjectTitle = "",
            BaseObjectTypes relativeObjectType = BaseObjectTypes.None,
            IDbTransaction transaction = null)
        {
            var factoryTablePart = new WarehouseDocumentTablePartFactory();
            var factoryBalance = new WarehouseBalanceFactory();
            var operationId = (long)0;

            TransactionHelper.InTransaction(t =>
            {
                //проверяем, остался ли товар на выбранном складе
                if (factoryBalance.GetCountNomenclatureOnWarehouses(
                    observerItem.NomenclatureId,
                    observerItem.WarehouseSourceId, t) == 0)
                    throw new Exception(
                        "Невозможно уставноить маяк, номенклатура отсутствует на складе");

                var n = new WarehouseNomenclatureFactory().GetById(observerItem.NomenclatureId,t);
                // The lock is set before the document is written; any later failure rolls it back
                // with the transaction.
                n.IsMoveLocked = true;
                if(!n.Update(t))
                    throw new Exception("Не удалось установить флаг номенклатуры Запрещено перемещение");

                var doc = new WarehouseDocument.WarehouseDocument()
                {
                    AccountingDate = DateTime.Now,
                    DogovorAuthorId = ClientSession.Instance.User.ID,
                    DogovorAuthorFio = ClientSession.Instance.User.FIO,
                    DocumentType = WarehouseDocumentType.Moving,
                    ContractId = contractId,
                    ContractNumber = contractNumber,
                    DogovorClientId = contractClientId,
                    DogovorClientFio = contractClientFio,
                    RelativeObjectId = relativeObjectId,
                    RelativeObjectName = relativeObjectTitle,
                    RelativeObjectType = relativeObjectType,
                    ResultComment = "Установка маяка: " + n.VendorCode,
                    IsAutoGen = true
                };

                // The document must be added first so its ID is available for the lines below.
                new WarehouseDocumentFactory().Add(doc, t);

                var outgoingLine = new WarehouseDocumentTablePart()
                {
                    Title = n.AutoCompleteDisplayName,
                    NomenclatureId = n.Id,
                    NomenclatureTitle = n.Title,
                    Count = -1,
                    WarehouseId = observerItem.WarehouseSourceId,
                    WarehouseTitle = new WarehouseConfigFactory().GetByIdFromCache(observerItem.WarehouseSourceId).Name,
                    DocumentId = doc.Id,
                    AccountingDate = doc.AccountingDate
                };

                factoryTablePart.Add(outgoingLine, t);

                var incomingLine = new WarehouseDocumentTablePart()
                {
                    Title = n.AutoCompleteDisplayName,
                    NomenclatureId = n.Id,
                    NomenclatureTitle = n.Title,
                    Count = 1,
                    WarehouseId = observerItem.WarehouseDestinationId,
                    WarehouseTitle = new WarehouseConfigFactory().GetByIdFromCache(observerItem.WarehouseDestinationId).Name,
                    DocumentId = doc.Id,
                    AccountingDate = doc.AccountingDate
                };
                factoryTablePart.Add(incomingLine, t);

                //пересчет остатков номенклатуры
                factoryBalance.RecalcBalance(observerItem.NomenclatureId
                    , new List<long>() { observerItem.WarehouseSourceId, observerItem.WarehouseDestinationId }, t);

                // The contract and client are recorded on the destination balance row, where the
                // beacon now sits.
                factoryBalance.SetContractClientIdInWarehouseBalance(observerItem.WarehouseDestinationId, observerItem.NomenclatureId, contractId,
                    contractNumber, contractClientId, contractClientFio, 0, "", BaseObjectTypes.None, t);

                operationId = doc.Id;

                var logMessage = string.Format("Маяк установлен на авто. DocMoveId: {0}, NomeneclatureId: {1}, WarehouseSourceId: {2}, WarehouseDestinationId: {3}",
                        doc.Id, n.Id, observerItem.WarehouseSourceId, observerItem.WarehouseDestinationId);
                // The log is written inside the transaction body, after all database steps have
                // succeeded.
                UserLogManager.Instance.AddMessageLog("Установка маяка: " + n.VendorCode, UserActionType.Change, logMessage, "", "", "");
            }, transaction);

            return operationId;
        }



        /// <summary>
        /// Создаёт и проводит документ "Перемещение" для снятия маяка с авто
        /// Перемещение установки маяка разработной по ТЗ TESTXL-775 так как при нормальном переме
        /// Маяка так как номенклатура будет закрыта на перемещение
        /// </summary>
        public long RemoveObserverNomenclatureFromAuto(ObserverItem observerItem, long contractId = 0, string contractNumber = "", long contractClientId = 0, string contractClientFio = "",long relativeObjectId = 0, string relativeObjectTitle = "",
            BaseObjectTypes relativeObjectType = BaseObjectTypes.None,
            IDbTransaction transaction = null)
        {
            var factoryTablePart = new WarehouseDocumentTablePartFactory();
            var factoryBalance = new WarehouseBalanceFactory();
            var operationId = (long)0;

            TransactionHelper.InTransaction(t =>
            {
                //проверяем, остался ли товар на выбранном складе
                if (factoryBalance.GetCountNomenclatureOnWarehouses(
                    observerItem.NomenclatureId,
                    observerItem.WarehouseDestinationId, t) == 0)
                    throw new Exception(
                        "Невозможно снять маяк, номенклатура отсутствует на складе");

                var n = new WarehouseNomenclatureFactory().GetById(observerItem.NomenclatureId,t);
                // Clearing the flag lets the item be moved by ordinary documents again.
                n.IsMoveLocked = false;
                if(!n.Update(t))
                    throw new Exception("Не удалось установить флаг номенклатуры Запрещено перемещение");

                var doc = new WarehouseDocument.WarehouseDocument()
                {
                    AccountingDate = DateTime.Now,
                    DogovorAuthorId = ClientSession.Instance.User.ID,
                    DogovorAuthorFio = ClientSession.Instance.User.FIO,
                    DocumentType = WarehouseDocumentType.Moving,
                    ContractId = contractId,
                    ContractNumber = contractNumber,
                    DogovorClientId = contractClientId,
                    DogovorClientFio = contractClientFio,
                    RelativeObjectId = relativeObjectId,
                    RelativeObjectName = relativeObjectTitle,
                    RelativeObjectType = relativeObjectType,
                    ResultComment = "Снятие маяка: " + n.VendorCode,
                    IsAutoGen = true
                };

                new WarehouseDocumentFactory().Add(doc, t);

                var outgoingLine = new WarehouseDocumentTablePart()
                {
                    Title = n.AutoCompleteDisplayName,
                    NomenclatureId = n.Id,
                    NomenclatureTitle = n.Title,
                    Count = -1,
                    WarehouseId = observerItem.WarehouseDestinationId,
                    WarehouseTitle = new WarehouseConfigFactory().GetByIdFromCache(observerItem.WarehouseDestinationId).Name,
                    DocumentId = doc.Id,
                    AccountingDate = doc.AccountingDate
                };

                factoryTablePart.Add(outgoingLine, t);

                var incomingLine = new WarehouseDocumentTablePart()
                {
                    Title = n.AutoCompleteDisplayName,
                    NomenclatureId = n.Id,
                    NomenclatureTitle = n.Title,
                    Count = 1,
                    WarehouseId = observerItem.WarehouseSourceId,
                    WarehouseTitle = new WarehouseConfigFactory().GetByIdFromCache(observerItem.WarehouseSourceId).Name,
                    DocumentId = doc.Id,
                    AccountingDate = doc.AccountingDate
                };
                factoryTablePart.Add(incomingLine, t);

                //пересчет остатков номенклатуры
                factoryBalance.RecalcBalance(n.Id
                    , new List<long>() { observerItem.WarehouseDestinationId, observerItem.WarehouseSourceId }, t);

                var list = new List<long>();
                list.Add(observerItem.WarehouseDestinationId);
                list.Add(observerItem.WarehouseSourceId);

                // Both warehouses get their last contract data refreshed after the beacon returns.
                factoryBalance.SetLastContractClientIdInWarehouseBalance(list, n.Id, contractId, contractNumber, contractClientId, contractClientFio, t);

                operationId = doc.Id;

                var logMessage = string.Format("Маяк снят с авто. DocMoveId: {0}, NomeneclatureId: {1}, WarehouseSourceId: {2}, WarehouseDestinationId: {3}",
                        doc.Id, n.Id, observerItem.WarehouseDestinationId, observerItem.WarehouseSourceId);
                UserLogManager.Instance.AddMessageLog("Снятие маяка: " + n.VendorCode, UserActionType.Change, logMessage, "", "", "");

            }, transaction);

            return operationId;
        }

        /// <summary>
        /// метод для генерации наименованя номенклатуры основываясь на данные в группе
        /// </summary>
        public string GenerationTitleNomeclature(string titleAutoGenFromTemplateParentGroup, string vendoCode, object groupAddValue1,
            object groupAddValue2, object groupAddValue3, object groupAddValue4, object groupAddValue5, object groupAddValue6, 
            string nomPropValue1, string nomPropValue2, string nomPropValue3, string nomPropValue4, string nomPropValue5, string nomPropValue6)
        {
            // An empty template is an error, not an empty name.
            if (string.IsNullOrEmpty(titleAutoGenFromTemplateParentGroup))//если шаблон название пустой, то выводим ошибку
                throw new Exception("Для автогенерации наименования номенклатуры необходим заполненный шаблон названия");

            Dictionary<string, string> titles = new Dictionary<string, string>();//словарь со значениями
            // For template "%Артикул% Бренд: %Brand%", code "A1" and Brand value "X" the result is
            // "A1 Бренд: X".
            titles.Add("%Артикул%", vendoCode);//добавляем в словарь артикул
            //добавляем в словарь значения установленных полей
            if (groupAddValue1 != null && !string.IsNullOrEmpty(groupAddValue1.ToString()))
                titles.Add(string.Format("%{0}%", groupAddValue1), nomPropValue1);
            if (groupAddValue2 != null && !string.IsNullOrEmpty(groupAddValue2.ToString()))
                titles.Add(string.Format("%{0}%", groupAddValue2), nomPropValue2);
            if (groupAddValue3 != null && !string.IsNullOrEmpty(groupAddValue3.ToString()))
                titles.Add(string.Format("%{0}%", groupAddValue3), nomPropValue3);
            if (groupAddValue4 != null && !string.IsNullOrEmpty(groupAddValue4.ToString()))
                titles.Add(string.Format("%{0}%", groupAddValue4), nomPropValue4);
            if (groupAddValue5 != null && !string.IsNullOrEmpty(groupAddValue5.ToString()))
                titles.Add(string.Format("%{0}%", groupAddValue5), nomPropValue5);
            if (groupAddValue6 != null && !string.IsNullOrEmpty(groupAddValue6.ToString()))
                titles.Add(string.Format("%{0}%", groupAddValue6), nomPropValue6);
            //генерируем название
            var result = string.Empty;//результат генерации
            foreach (var key in titles.Keys)//проходим по ключам и заменяем название полей на их значения
            {
                // If no key occurs in the template, the result stays empty rather than the
                // template text.
                if (titleAutoGenFromTemplateParentGroup.Contains(key))//ели в title содержится данные ключ, то меняем его
                {
                    // The first match replaces in the template, later ones in the running result,
                    // so all matched placeholders are applied.
                    if (string.IsNullOrEmpty(result))//если результат пуст, то анализируем title
                        result = titleAutoGenFromTemplateParentGroup.Replace(key, titles[key]);
                    else//результат не пуст, значит строка уже была меняна и мы маняем строку на которую отталкивались
                        result = result.Replace(key, titles[key]);
                }
            }
            return result;
        }

        /// <summary>
        /// метод для установки соответствия между авто генерацией и доп полями номенклатуры при ручном сохранении
        /// </summary>
        public void GenerationBindFieldNomeclatureWithAdditionalField(string bindingWithField, ref string value, object groupAddValue1,
            object groupAddValue2, object groupAddValue3, object groupAddValue4, object groupAddValue5, object groupAddValue6,
            ref string nomPropValue1, ref string nomPropValue2, ref string nomPropValue3, ref string nomPropValue4, ref string nomPropValue5, ref string nomPropValue6)
        {
            // A binding field name is required; an empty one throws.
            if (string.IsNullOrEmpty(bindingWithField))//если шаблон название пустой, то выводим ошибку
                throw new Exception("Для установки соответствия между полями необходимо задать правило соответствия");

            // Only the first group field whose name equals the binding is used; a null group field
            // never matches.
            if (groupAddValue1?.ToString() == bindingWithField)
            {
                // When both are empty the property is set to the empty value.
                if (string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(nomPropValue1))//если поле доп свойства 1 содержит данные и value пусто, то подставляем данные из доп свойства в title
                    value = nomPropValue1;
                else//если поле не пустое заменяем данные в доп свойстве номенклатуры
                    nomPropValue1 = value;
            } else
            if (groupAddValue2?.ToString() == bindingWithField)
            {
                if (string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(nomPropValue2))//если поле доп свойства 1 содержит данные и value пусто, то подставляем данные из доп свойства в title
                    value = nomPropValue2;
                else//если поле не пустое заменяем данные в доп свойстве номенклатуры
                    nomPropValue2 = value;
            } else
            if (groupAddValue3?.ToString() == bindingWithField)
            {
                if (string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(nomPropValue3))//если поле доп свойства 1 содержит данные и value пусто, то подставляем данные из доп свойства в title
                    value = nomPropValue3;
                else//если поле не пустое заменяем данные в доп свойстве номенклатуры
                    nomPropValue3 = value;
            } else
            if (groupAddValue4?.ToString() == bindingWithField)
            {
                if (string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(nomPropValue4))//если поле доп свойства 1 содержит данные и value пусто, то подставляем данные из доп свойства в title
                    value = nomPropValue4;
                else//если поле не пустое заменяем данные в доп свойстве номенклатуры
                    nomPropValue4 = value;
            } else
            if (groupAddValue5?.ToString() == bindingWithField)
            {
                if (string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(nomPropValue5))//если поле доп свойства 1 содержит данные и value пусто, то подставляем данные из доп свойства в title
                    value = nomPropValue5;
                else//если поле не пустое заменяем данные в доп свойстве номенклатуры
                    nomPropValue5 = value;
            } else
            if (groupAddValue6?.ToString() == bindingWithField)
            {
                if (string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(nomPropValue6))//если поле доп свойства 1 содержит данные и value пусто, то подставляем данные из доп свойства в title
                    value = nomPropValue6;
                else//если поле не пустое заменяем данные в доп свойстве номенклатуры
                    nomPropValue6 = value;
            }
        }

        /// <summary>
        /// метод для установки фильтрации символов перед сохранением
        /// </summary>
        public string CheckAllowedCharactersFieldVendorCode(long indexAllowedCharacterParentGroup, string input)
        {
            var output = string.Empty;
            switch (indexAllowedCharacterParentGroup)
            {
                //a-z A-Z а-я А-Я 0-9 -
                case 0:
                    // Rule 0 keeps the input as is, with no filtering.
                    output = input;
                    break;
                //a-z A-Z а-я А-Я 0-9
                case 1:
                    // char.IsLetterOrDigit accepts letters of any script, not only Latin and
                    // Cyrillic, so "AБ-1" becomes "AБ1".
                    output = new string(input.Where(x => (char.IsLetterOrDigit(x))).ToArray());
                    break;
                //0-9
                case 2:
                    // char.IsDigit accepts all Unicode decimal digits, not only 0 to 9.
                    output = new string(input.Where(x => (char.IsDigit(x))).ToArray());
                    break;
                //a-z A-Z а-я А-Я
                case 3:
                    output = new string(input.Where(x => (char.IsLetter(x))).ToArray());
                    break;
            }
            return output;
        }
    }
}
