using DRADELIN.Base.Operations;

namespace DRADELIN.Base
{
    public partial class Config
    {
        /// <summary>
        /// Product-specific current data of operations; the product layer sets its own factory.
        /// </summary>
        public static IOperationCurrentDataFactory OperationsCurrentDataFactory;
    }
}
