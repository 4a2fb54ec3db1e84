/*
 * Holds one company signer's data: user, three signature text lines, position, sort order, record
 * id and default flag.
 */
using DRADELIN.Base.Classes;

namespace DRADELIN.Base.Companies
{
    public class CompanySigner
    {
        public long UserId { get; set; }
        public string UserName { get; set; } = "";
        public string SignText1 { get; set; } = "";
        public string SignText2 { get; set; } = "";
        public string SignText3 { get; set; } = "";
        public string Position { get; set; } = "";
        public long SortIndex { get; set; }
        public string RecordId { get; set; } = "";
        public bool IsDefaultSigner { get; set; }

        /// <summary>
        /// Created along with the signer, so a new signer never has a null attorney.
        /// </summary>
        public MachineReadableAttorney MachineReadableAttorney { get; set; } = new MachineReadableAttorney();
    }
}
