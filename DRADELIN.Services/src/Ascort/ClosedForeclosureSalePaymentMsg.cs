/*
 * Builds the semicolon-separated CSV text for a "ClosedForeclosureSalePayment" message. The
 * payload is a RealisationObject, written as labelled "Name: value;" pairs, followed by one
 * numbered block for each of its pawn objects. A null payload gives only the message type, and a
 * null pawn-object list leaves out the whole block.
 */
namespace DRADELIN.Services.Ascort
{
    /// <summary>
    /// Командный объект сообщения "ClosedForeclosureSalePayment"
    /// </summary>
    public class ClosedForeclosureSalePaymentMsg : BasicMsg<RealisationObject>
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public ClosedForeclosureSalePaymentMsg() => MsgType = "ClosedForeclosureSalePayment";

        /// <summary>
        /// Формат сообщения для записи в csv
        /// </summary>
        /// <returns>Формат сообщения для записи в csv</returns>
        public override string ToCsvFormat()
        {
            // The type is written before the null check, so a message with no data still gives
            // "ClosedForeclosureSalePayment;".
            var res = MsgType + ";";
            if (MsgData != null)
            {
                res += "ID: " + MsgData.ID + ";";
                res += "Date: " + MsgData.Date + ";";
                res += "Dept: " + MsgData.Dept + ";";
                res += "PawnObjectBuyer: " + MsgData.PawnObjectBuyer + ";";
                res += "PawnObjectBuyerAgreement: " + MsgData.PawnObjectBuyerAgreement + ";";
                res += "Client: " + MsgData.Client + ";";
                res += "Loan: " + MsgData.Loan + ";";
                res += "PawnAgreement: " + MsgData.PawnAgreement + ";";
                // Double values are joined through their default ToString, which uses the current
                // culture, so the decimal separator in the output follows that culture.
                res += "Amount: " + MsgData.Amount + ";";
                res += "PaymentForm: " + MsgData.PaymentForm + ";";
                res += "PrincipalAmount: " + MsgData.PrincipalAmount + ";";
                res += "InterestAmount: " + MsgData.InterestAmount + ";";
                res += "PenaltyAmountByCD: " + MsgData.PenaltyAmountByCD + ";";
                // RealisationObject gives PawnObjects no initializer, so it may be null; in that
                // case neither the "PawnObjects;" header nor any item is written, while an empty
                // list writes the header alone.
                if (MsgData.PawnObjects != null)
                {
                    res += "PawnObjects;";
                    var i = 0;
                    foreach (var item in MsgData.PawnObjects)
                    {
                        // The counter goes up before it is written, so numbering starts at 1: two
                        // objects give "#: 1;ID: …;" and then "#: 2;ID: …;".
                        i++;
                        res += "#: " + i + ";";
                        res += "ID: " + item.ID + ";";
                        res += "PrincipalAmount: " + item.PrincipalAmount + ";";
                        res += "InterestAmount: " + item.InterestAmount + ";";
                        res += "PawnAmount: " + item.PawnAmount + ";";
                        res += "Price: " + item.Price + ";";
                        res += "RefundAmount: " + item.RefundAmount + ";";
                    }
                }
            }
            return res;
        }
    }
}
