/*
 * Creates or updates a source from a SourceDTO inside the caller's transaction. It rejects a
 * duplicate code, loads the existing item (or creates a new core item), and copies every DTO field
 * onto the SourceObject. It then saves the item, writes the resulting ID back into the DTO and
 * refreshes the SourcesManager buffer. A failed save throws before the buffer is touched.
 */
using System.Data;
using System.Linq;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Sources;
using DRADELIN.Base.WPF.Utils.Annotations;

namespace DRADELIN.Base.Sources.Processor
{
    /// <summary>
    /// класс обработчика операции добавления и обновления информации об источнике
    /// </summary>
    public class AddOrUpdateSource
    {
        /// <summary>
        /// A null transaction or DTO throws NullReferenceException before any lookup or write.
        /// </summary>
        public static void Execute(SourceDTO sourceDTO, [NotNull]IDbTransaction transaction)
        {
            if (transaction == null)
            {
                 throw new System.NullReferenceException("не задана транзакция для выполнения операции");
            }

            if (sourceDTO == null)
            {
                throw new System.NullReferenceException("не задан объект данных источника");
            }

            // Uniqueness is checked against the in-memory buffer only, and the source's own entry
            // is excluded by ItemID. Example: DTO ID 5 with code 3 passes when item 5 holds code
            // 3, but throws if item 7 holds code 3. A new DTO (ID -1) throws on any match.
            if (SourcesManager.SourcesBuffer.Values.Count(x => x.Code == sourceDTO.Code && x.ItemID != sourceDTO.ID) > 0)
            {
                throw new System.Exception("источник с указанным кодом уже существует");
            }

            SourceObject info = null;

            //счет уже есть, необходимо только обновить информацию
            if (sourceDTO.ID > 0)
            {
                // Any ID above 0 means an existing item. GetSourceFromDB throws if that ID is not
                // found.
                info = SourcesManager.GetSourceFromDB(sourceDTO.ID, transaction);
            }
            else
            {
                //добавление нового счета
                info = new SourceObject(CoreValues.AddCoreItem(17L, Config.SourcesBaseGroup.ID, transaction));
            }

            if (info == null)
            {
                throw new System.Exception("ошибка инициализации объекта источника");
            }

            //обновление информации об источник
            info.Title = sourceDTO.Title;
            // Code is also the buffer key, so changing it moves the source to a new key in
            // UpdateSourceBuffer.
            info.Code = sourceDTO.Code;
            info.SortIndex = sourceDTO.SortIndex;
            info.Direction = sourceDTO.Direction;
            info.UseInClientOperations = sourceDTO.UseInClientOperations;
            info.UseInKassaOperations = sourceDTO.UseInKassaOperations;
            info.UseInCashPointReport = sourceDTO.UseInCashPointReport;
            info.HideInFilters = sourceDTO.HideInFilters;
            info.IsBlocked = sourceDTO.IsBlocked;
            info.CommissionIn = sourceDTO.CommissionIn;
            info.MinCommissionIn = sourceDTO.MinCommissionIn;
            info.SourceDiscountPercent = sourceDTO.SourceDiscountPercent;
            info.CommissionOut = sourceDTO.CommissionOut;
            info.MinCommissionOut = sourceDTO.MinCommissionOut;
            info.CalcBalanceByCompany = sourceDTO.CalcBalanceByCompany;
            info.CalcBalanceByFilial = sourceDTO.CalcBalanceByFilial;
            info.CreateCashPointDoucments = sourceDTO.CreateCashPointDoucments;
            info.EnabledForRoles = sourceDTO.EnabledForRoles;
            info.EnabledInFilials = sourceDTO.EnabledInFilials;
            // SourceObject stores this value plus 1000, so the DTO default of -1 is stored as 999.
            info.LinkedSourceId = sourceDTO.LinkedSourceId;
            info.MoveBalanceToLinkedSource = sourceDTO.MoveBalanceToLinkedSource;
            info.MoveBalanceToLinkedSourceRuleId = sourceDTO.MoveBalanceToLinkedSourceRuleId;
            info.LinkedCompanyId = sourceDTO.LinkedCompanyId;
            info.TakeAccountBalanceInPaymentCalendar = sourceDTO.TakeAccountBalanceInPaymentCalendar;
            info.ColorCode = sourceDTO.ColorCode;
            // These two values live inside the cached AdditionalInfo object. Changing its
            // properties alone does not touch the stored JSON.
            info.AdditionalInfo.SourceType = sourceDTO.SourceType;
            info.AdditionalInfo.ViewInOperationExchangeShortList = sourceDTO.ViewInOperationExchangeShortList;
            info.AdditionalInfo = info.AdditionalInfo; //сохранили в строку объект с настройками источника

            // Every property set above reaches the database only through this call. A false result
            // aborts the operation before the DTO or buffer change.
            if (!CoreValues.UpdateCoreItem(info.DBItem, transaction))
            {
                throw new System.Exception("ошибка сохранения источника");
            }

            // After an insert, the caller's DTO now carries the new item's ID.
            sourceDTO.ID = info.ItemID;

            SourcesManager.UpdateSourceBuffer(info);
        }
    }
}
