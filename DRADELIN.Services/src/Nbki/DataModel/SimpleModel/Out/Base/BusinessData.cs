/*
 * Carries a business name for output, starting as an empty string rather than null.
 */
namespace DRADELIN.Services.Nbki.DataModel.SimpleModel.Out.Base
{
    public class BusinessData
    {
        public string BusinessName { get; set; } = "";
    }
}
