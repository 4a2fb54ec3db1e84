/*
 * Converts a payment source into the DTO form used to pass it on, copying each setting one to one.
 */
namespace DRADELIN.Base.Sources
{
    public static class SourceExtensions
    {
        /// <summary>
        /// Выполняет конвертацию объекта Источник платежей в его DTO-версию
        /// </summary>
        /// <param name="source">Источник платежа</param>
        /// <returns>DTO-объект источника платежа</returns>
        public static SourceDTO ToDTO(this SourceObject source)
        {
            // The ID comes from ItemID, and every other member maps to the property of the same
            // name. A null source throws NullReferenceException on the first read. A property
            // added to SourceObject reaches the DTO only if it is also listed here.
            return new SourceDTO()
                {
                    ID = source.ItemID,
                    Title = source.Title,
                    Code = source.Code,
                    SortIndex = source.SortIndex,
                    Direction = source.Direction,
                    UseInClientOperations = source.UseInClientOperations,
                    UseInKassaOperations = source.UseInKassaOperations,
                    UseInCashPointReport = source.UseInCashPointReport,
                    HideInFilters = source.HideInFilters,
                    IsBlocked = source.IsBlocked,
                    CommissionIn = source.CommissionIn,
                    CommissionOut = source.CommissionOut,
                    CalcBalanceByCompany = source.CalcBalanceByCompany,
                    TakeAccountBalanceInPaymentCalendar = source.TakeAccountBalanceInPaymentCalendar,
                    CalcBalanceByFilial = source.CalcBalanceByFilial,
                    CreateCashPointDoucments = source.CreateCashPointDoucments,
                    EnabledForRoles = source.EnabledForRoles,
                    EnabledInFilials = source.EnabledInFilials,
                    LinkedSourceId = source.LinkedSourceId,
                    ColorCode = source.ColorCode,
                };
        }
    }
}
