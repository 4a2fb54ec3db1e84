using System.Data.SqlClient;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Money
{
    /// <summary>
    /// расчет исходящей и входящей суммы и остатка, сведенный в один объект 
    /// </summary>
    public class MoneyBalance
    {
        /// <summary>
        /// входящая сумма
        /// </summary>
        public decimal InSum { get; set; }

        /// <summary>
        /// исходящая сумма
        /// </summary>
        public decimal OutSum { get; set; }
        
        /// <summary>
        /// полный остаток суммы = входящая - исходящая
        /// </summary>
        public decimal Balance { get { return this.InSum - this.OutSum; } }

        /// <summary>
        /// код источника средств
        /// </summary>
        public long SourceCode { get; set; }
    }
}
