/*
 * Declares ToSell as an empty public class with no fields, methods or base type, so an instance
 * carries no state or behavior of its own.
 */
using RennoLio;
using static RennoLio.Dogovor;
using Tortalor.KORM;
using DRADELIN.Base.AddServices;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Validation;
using DRADELIN.Validator.Validation;
using System.Web;
using DRADELIN.Base.Modules.DtoFactory;

namespace DRADELIN.Common.Contracts.Processor
{
    public class ToSell
    {
    }
}
