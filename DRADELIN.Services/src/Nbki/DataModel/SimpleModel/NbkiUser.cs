/*
 * Holds the member identity and credentials a Request carries as its Requestor: member code and
 * name, user ID, password and org unit, all strings.
 */
namespace DRADELIN.Services.Nbki.DataModel.SimpleModel
{
    public class NbkiUser
    {
        public string MemberCode { get; set; }
        public string MemberName { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
        public string OrgUnit { get; set; }
    }
}
