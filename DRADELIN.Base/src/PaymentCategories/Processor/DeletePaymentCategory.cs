/*
 * Deletes a payment category after moving every a2_tasks row that references it onto a replacement
 * category, all inside the caller's transaction. Both ids must be positive, and both categories
 * are loaded first. The rows are then repointed, the replacement's title and profit settings are
 * copied onto them through CategoriesFactory.UpdateCategoryValuesToObjects, and only then is the
 * old category deleted. Exceptions are left to the caller, which owns committing or rolling back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.WPF.Utils.Annotations;

namespace DRADELIN.Base.PaymentCategories.Processor
{
    /// <summary>
    /// Процессор удаления платежной категории
    /// </summary>
    public class DeletePaymentCategory
    {
        /// <summary>
        /// Выполняет удаление категории
        /// </summary>
        /// <param name="categoryId">ID удаляемой категорию</param>
        /// <param name="newCategoryId">ID на которую заменить удаляемую категорию</param>
        /// <param name="transaction">транзакция</param>
        public static void Execute(long categoryId, long newCategoryId, [NotNull] IDbTransaction transaction)
        {
            if (transaction == null)
                throw new Exception("не задана транзакция");
            if (categoryId<=0)
                throw new Exception("код категории не задан");
            var deletingCategory = CategoriesFactory.GetCategory(categoryId, transaction);
            if (deletingCategory == null)
                throw new Exception("категория не найдена");

            if (newCategoryId <= 0)
                throw new Exception("код новой категории не указан");
            var newCategory = CategoriesFactory.GetCategory(newCategoryId, transaction);
            if (newCategory == null)
                throw new Exception("новая категория не найдена");

            // Repointed rows still carry the old category's title and profit type until the next
            // call rewrites them.
            new SqlCommand($"update a2_tasks set objectid_1 = {newCategoryId} where objectid_1 = {categoryId}", (SqlConnection) transaction.Connection)
            { Transaction = (SqlTransaction) transaction }.ExecuteNonQuery();

            CategoriesFactory.UpdateCategoryValuesToObjects(newCategory, transaction);

            // Deletion comes last, so a failure here throws after the rows were already moved, and
            // rolling back is left to the caller.
            if (!deletingCategory.Delete(transaction))
                throw new Exception("ошибка удаления категории");
        }
    }
}
