using System;

namespace DRADELIN.Base.FinancialProducts.CalculationModel.Core
{
    /// <summary>Определяет перечень способов оплат в графике и по дням</summary>
    [Flags]
    public enum CalculationModelItnervals
    {
        /// <summary>Не определено</summary>
        None = 0,

        /// <summary>Только по дням</summary>
        Daily = 1,

        /// <summary>Строго по графику</summary>
        Scheduled = 2,

        /// <summary>По дням и по графику</summary>
        Both = 3
    }
}
