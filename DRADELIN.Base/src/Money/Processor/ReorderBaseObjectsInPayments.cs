/*
 * Normalises the order of the primary and secondary objects stored on payment rows in a2_tasks.
 * For each PayTypes value it reads the distinct pairs of object types present, and
 * MoneyHelpers.GetSortedBaseObjectsInMoney decides which order is correct for each pair. When the
 * stored order differs, every primary column is swapped with its secondary counterpart for all
 * rows of that pay type and pair. All reads and updates run inside the given transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Transactions;

namespace DRADELIN.Base.Money.Processor
{
    /// <summary>
    /// упорядочивание объектов оплаты
    /// </summary>
    public class ReorderBaseObjectsInPayments
    {
        /// <summary>
        /// упорядочивание объектов оплаты
        /// </summary>
        /// <param name="transaction">транзакция</param>
        public static void Execute(IDbTransaction transaction)
        {
            TransactionHelper.InTransaction(t =>
            {
                // Each pay type is handled on its own, so a pair of object types is judged and
                // swapped only among rows whose objectType equals that value.
                foreach (var val in Enum.GetValues(typeof(PayTypes)))
                {
                    var reader =
                        new SqlCommand(
                                $@"select distinct baseObjectType, SecondaryObjectType from a2_tasks where objectType = {(int) val}",
                                (SqlConnection) t.Connection)
                            {Transaction = (SqlTransaction) t}.ExecuteReader();

                    // Pairs are collected first and acted on only after the reader is closed,
                    // since ADO.NET does not allow another command on a connection while a data
                    // reader on it is open, unless multiple active result sets are enabled.
                    var objectsPairs = new System.Collections.Generic.List<System.Web.UI.Pair>();
                    var firstObjectType = BaseObjectTypes.None;
                    var secondObjectType = BaseObjectTypes.None;

                    while (reader.Read())
                    {
                        firstObjectType = (BaseObjectTypes) Convert.ToInt32(reader[0]);
                        secondObjectType = (BaseObjectTypes) Convert.ToInt32(reader[1]);

                        objectsPairs.Add(new System.Web.UI.Pair(firstObjectType, secondObjectType));
                    }

                    reader.Close();

                    foreach (var pair in objectsPairs)
                    {
                        IBaseObject correctSourceObjectType = null;
                        IBaseObject correctTargetObjectType = null;

                        BaseObjectProxy source = null;
                        BaseObjectProxy target = null;

                        firstObjectType = (BaseObjectTypes) pair.First;

                        // A type of 0 or below leaves the proxy null, so a row with no primary or
                        // no secondary object is compared as a missing object.
                        if (firstObjectType > 0)
                            source = new BaseObjectProxy(0, firstObjectType, "");

                        secondObjectType = (BaseObjectTypes) pair.Second;

                        if (secondObjectType > 0)
                            target = new BaseObjectProxy(0, (BaseObjectTypes) pair.Second, "");

                        MoneyHelpers.GetSortedBaseObjectsInMoney(source, target, out correctSourceObjectType, out correctTargetObjectType);

                        // A swap is issued when either side differs from the sorted result. SQL
                        // Server computes every right-hand side in SET from the row's values
                        // before the update, so each column pair is exchanged in one statement;
                        // for example, baseObjectType 5 with SecondaryObjectType 3 becomes 3 and
                        // 5.
                        if (!BaseObjectHelper.ObjectsAreEqual(source, correctSourceObjectType) ||
                            !BaseObjectHelper.ObjectsAreEqual(target, correctTargetObjectType))
                            new SqlCommand(
                                    $@"update a2_tasks set baseObjectType = SecondaryObjectType, SecondaryObjectType = baseObjectType, dogId = SecondaryObjectId, SecondaryObjectId = dogId, dogovorStringNumber = SecondaryObjectName, SecondaryObjectName = dogovorStringNumber, SlaveObjectCode1 = SecondaryObjectCode1, SecondaryObjectCode1 = SlaveObjectCode1, SlaveObjectCode2 = SecondaryObjectCode2, SecondaryObjectCode2 = SlaveObjectCode2, familyTypeCode = SecondaryObjectDescriptor1, SecondaryObjectDescriptor1 = familyTypeCode, docPackTypeCode = SecondaryObjectDescriptor2, SecondaryObjectDescriptor2 = docPackTypeCode " +
                                    $@"where objectType = {(int) val} and " +
                                    $@"baseObjectType = {(int) firstObjectType} and SecondaryObjectType = {(int) secondObjectType}",
                                    (SqlConnection) t.Connection)
                                {Transaction = (SqlTransaction) t}.ExecuteNonQuery();
                    }
                }
            }, transaction);
        }
    }
}
