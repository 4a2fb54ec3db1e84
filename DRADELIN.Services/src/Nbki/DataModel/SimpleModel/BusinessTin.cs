/*
 * Holds a company tax number with a fixed read-only type code and a CompanyTin that starts empty.
 */
namespace DRADELIN.Services.Nbki.DataModel.SimpleModel
{
    public class BusinessTin
    {
        public string Number { get; set; }
        public string Type { get => "81"; }
        public string CompanyTin { get; set; } = "";
    }
}
