/*
 * Carries a business name and main activity, both starting as empty strings rather than null.
 */
namespace DRADELIN.Services.Nbki.DataModel.SimpleModel
{
    public class Business
    {
        public string BusinessName { get; set; } = "";
        public string MainActivity { get; set; } = "";
    }
}
