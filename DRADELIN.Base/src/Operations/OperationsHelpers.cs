using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Money;
using DRADELIN.Base.PaymentCategories;

namespace DRADELIN.Base.Operations
{
    /// <summary>
    /// Хелпер для работы с операциями
    /// </summary>
    public class OperationsHelpers
    {
        /// <summary>
        /// Формирует наименование по группам категорий платежа из коллекции object
        /// </summary>
        /// <param name="moneyObjects"></param>
        /// <returns></returns>
        public static string BuildCategoriesTitle(ICollection<IMoney> moneyObjects)
        {
            // A null collection gives an empty title instead of an exception.
            if (moneyObjects == null) return "";
            // Acquiring commission items are left out, and repeated category titles appear once,
            // for example "A, B" from A, B, A. An empty collection gives "".
            return moneyObjects.Count > 0 ? string.Join(", ", moneyObjects.Where(x=>x.CategoryId!=DRADELIN.Base.PaymentCategories.Config.PaysCategoryAcquiringCommission).Select(x => x.CategoryTitle).Distinct()) : "";
        }
    }
}
