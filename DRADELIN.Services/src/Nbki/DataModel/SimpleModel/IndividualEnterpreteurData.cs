/*
 * Groups three identifier strings for one entrepreneur; each stays null until assigned.
 */
namespace DRADELIN.Services.Nbki.DataModel.SimpleModel {
    public class IndividualEnterpreteurData {
        public string InnIP { get; set; }
        public string OgrnIP { get; set; }
        public string Snils { get; set; }
    }
}
