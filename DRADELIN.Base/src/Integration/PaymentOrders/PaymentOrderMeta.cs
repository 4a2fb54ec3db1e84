/*
 * Pairs a base-object id with its object type to identify what a payment order belongs to.
 */
using System;

using DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.Integration.PaymentOrders
{
    /// <summary>
    /// Мета-данные платежного поручения
    /// </summary>
    public class PaymentOrderMeta
    {
        public Int64 BaseObjectId { get; set; }
        public BaseObjectTypes BaseObjectTypes { get; set; }
    }
}
