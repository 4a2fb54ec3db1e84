/*
 * Describes what a request is for: a purpose, a whole-number amount and its currency code.
 */
namespace DRADELIN.Services.Nbki.DataModel.SimpleModel
{
    public class Inquiry
    {
        public string Purpose { get; set; }
        public int Amount { get; set; }
        public string CurrencyCode { get; set; }
    }
}
