/*
 * Converts the check document status into the shared OperationResult through a single switch
 * extension method. Several statuses fold into one result, and a status without a case throws.
 */
using BaseKassaInteraction.Model;
using System;

namespace AtolKassaInteraction.InteractionModel
{
    public static class CheckDocumentStatusesExtension
    {
        public static OperationResult ToOperationResult(this AtolKassaInteraction.InteractionModel.CheckDocumentStatuses instance)
        {
            switch (instance)
            {
                case AtolKassaInteraction.InteractionModel.CheckDocumentStatuses.None:
                    return OperationResult.None;
                case AtolKassaInteraction.InteractionModel.CheckDocumentStatuses.Cancelled:
                    return OperationResult.Cancelled;
                case AtolKassaInteraction.InteractionModel.CheckDocumentStatuses.Aborted:
                    return OperationResult.Aborted;
                case AtolKassaInteraction.InteractionModel.CheckDocumentStatuses.Completed:
                // Completed and NoAction both fall through to Done, so a caller can't tell them
                // apart from the result.
                case AtolKassaInteraction.InteractionModel.CheckDocumentStatuses.NoAction:
                    return OperationResult.Done;
                // An aborted print is reported as NotPrinted.
                case AtolKassaInteraction.InteractionModel.CheckDocumentStatuses.PrintAborted:
                    return OperationResult.NotPrinted;
                default:
                    // Retried has no case, so it reaches this line and throws
                    // InvalidOperationException. This differs from the NotSupportedException used
                    // by the ToValue conversions.
                    throw new InvalidOperationException();
            }
                
        }

    }
}
