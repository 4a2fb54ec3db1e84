// RollBackLastState of the pawn-loan version (old pledge-item core), moved out of Dogovor.SubContracts.cs;
// kept out of the build (README): BaseDogovor.RollBackLastState applies to these contracts.
using System;
using System.Collections.Generic;
using System.Data;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Operations;
using DRADELIN.Base.WPF.Utils.Annotations;

namespace RennoLio
{
    public partial class Dogovor
    {
        public partial class DogovorInfo
        {
            /// <summary>
            /// Restores a contract to prevState after one of its operations is undone, inside the
            /// caller's transaction. The work is wrapped in ExceptionsEater.TryCallDefault, and a
            /// failure it reports is rethrown as a SimpleErrorMessageException with a fixed prefix.
            /// The new state is stored first. Depending on prevState and operationType, pledge
            /// items are then returned to free or to pledged. For ProcessingState the payment
            /// schedule is also rebuilt.
            /// </summary>
            public override void RollBackLastState([NotNull] IDbTransaction transaction, DogovorState prevState,
                string prevData, OperationTypes operationType)
            {
                // Setting or clearing the work flag does not change the contract state, so there
                // is nothing to roll back for these operations.
                if (operationType == OperationTypes.SetWorkFlag ||
                    operationType == OperationTypes.UnSetWorkFlag)
                    return;

                Exception error;
                if (!ExceptionsEater.TryCallDefault(() =>
                {
                    DBItem.Properties[41].ObjectValue = prevState;

                    // A false result from KORM.Update aborts the rollback before any pledge item
                    // is touched.
                    if (!KORM.Update(_item, transaction))
                    {
                        throw new Exception("Не удалось установить статус договора");
                    }

                    // The comparison uses the enum's underlying values, so every state between
                    // Return and ReturnRKO inclusive takes this branch.
                    if (prevState >= DogovorState.Return && prevState <= DogovorState.ReturnRKO)
                    {
                        //перевод объектов залога в свободные, если отменили перевод договора на залог
                        if (Config.Zalog.Zalog_SetPledgeItemsFree == "1")
                        {
                            // Only contracts of the Zalog type hold pledge items to free. The
                            // setting checked just above must also equal "1".
                            if (_item.TypeId == (int) DogovorTypeId.Zalog_Id)
                            {
                                // The item id is read from the contract's PledgeItemId property. A
                                // false result aborts the whole rollback.
                                if (!ZalogInfo.SetPledgedItemsToFree(_item.GetLongPropertyValue("PledgeItemId"), transaction))
                                    throw new Exception("Не удалось установить статус имущества");
                            }
                        }
                    }
                    // This branch runs independently of the state-range branch above, so a
                    // ProcessingState rollback can take both.
                    if (operationType == OperationTypes.ProcessingState)
                    {
                        // перевод объектов залога в заложенные, если отменили переход на досрочное погашение или закрытие договора
                        if (Config.Zalog.Zalog_SetPledgeItemsFree == "1")
                        {
                            if (_item.TypeId == (int) DogovorTypeId.Zalog_Id)
                            {
                                string dogovorNumber = DBItem.Properties[4].StringValue;
                                var propCurValues = new StringProperty(prevData);

                                // prevData is parsed as a list. Sold ids are taken from its fourth
                                // entry only when all of these hold: the list has exactly seven
                                // entries, its third entry is "1", and the multi-item setting is
                                // on.
                                if (propCurValues.ListValue.Count == 7 &&
                                    propCurValues.ListValue[2] == "1" &&
                                    Config.Zalog.Zalog_IsMultiItems == "1")
                                {
                                    // если в стадии досрочного погашения осуществлялась либо полная, либо частичная
                                    // продажа залоговых объектов, то возвратить залоговые объекты в исходное положение
                                    // (Вернуть залоговые объекты в заложенные)
                                    string idsSold = propCurValues.ListValue[3];
                                    if (!string.IsNullOrEmpty(idsSold))
                                    {
                                        int usersCurRId = GetUsersCurrentRegionId(Tortalor.Aquilon2.Core.ClientSession.Instance.User.ID, transaction);
                                        // When no region can be found for the current user (-1),
                                        // the rollback stops before any item is changed.
                                        if (usersCurRId == -1)
                                        {
                                            throw new Exception("Не удалось получить текущий регион пользователя");
                                        }
                                        string ids = "";
                                        // The id list is rebuilt from parsed numbers only, and
                                        // entries that do not parse are skipped. For example, "12,
                                        // x,7" becomes "12,7", so only digits and commas reach the
                                        // SQL text below.
                                        foreach (string item in idsSold.Split(','))
                                        {
                                            long itemId;
                                            if (long.TryParse(item.Trim(), out itemId))
                                                ids += itemId + ",";
                                        }
                                        // This removes the trailing comma left by the loop.
                                        if (ids.Length > 0)
                                            ids = ids.Remove(ids.Length - 1, 1);
                                        // Apostrophes are doubled because the contract number is
                                        // placed inside a quoted SQL literal.
                                        string safeDogovorNumber = (dogovorNumber ?? "").Replace("'", "''");
                                        InnerDataClass pledgeItemCopy = new InnerDataClass();
                                        // Selects the sold rows of Items_92 together with the
                                        // Items_93 row that matches by group and by this
                                        // contract's number.
                                        List<InnerDataClass> pledgeItemsBefore = pledgeItemCopy.GetListByTemplate("select items_92.id, property_1070, items_92.Itemgroup as Groupid, items_93.id as ItemId, items_93.Itemgroup as Numenclaturgroup from Items_92 inner join Items_93 on items_93.property_790  = items_92.Itemgroup  where items_92.id in (" + ids + ") and items_93.String_property_416 = '" + safeDogovorNumber + "'", transaction);

                                        // The table, quantity column and gem-weight column of this
                                        // query come from the Zalog settings, not from fixed
                                        // names.
                                        List<InnerDataClass> pledgeItemsGr = pledgeItemCopy.GetListByTemplate("select id,"+ Config.Zalog.Zalog_PledgeItemKol + " as Kol, Itemgroup as GroupId, null as ItemId, null as Numenclaturgroup, " +Config.Zalog.Zalog_PledgeItemJewelryGemWeight+" as JewelryGemWeight from Items_"+ Config.Zalog.Zalog_PledgeItemGroup+" where id in (" + ids + ")", transaction);

                                        // Both lists are set back to pledged, first the joined
                                        // rows and then the group rows. Either call returning
                                        // false aborts the rollback.
                                        if (!SetPledgedItemsToStatusPledged(pledgeItemsBefore, transaction))
                                            throw new Exception("Не удалось установить статус имущества");

                                        if (!SetPledgedItemsToStatusPledged(pledgeItemsGr, transaction))
                                            throw new Exception("Не удалось установить статус имущества");
                                    }
                                }
                            }
                        }


                        //Обновление расчетного графика. Если создан график, обновим его 
                        decReCreateDaysPayments(transaction, ID);
                    }

                }, out error)) throw new SimpleErrorMessageException("Ошибка восстановления состояния договора: " + error.Message);
            }
        }
    }
}
