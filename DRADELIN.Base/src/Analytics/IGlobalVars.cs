using System;
using System.Collections.Generic;
using System.Data;

namespace DRADELIN.Base.Analytics
{
    /// <summary>
    /// Интерфейс, предоставляющий информацию о внешних переменных.
    /// </summary>
    public interface IGlobalVars
    {
        /// <summary>
        /// Names of the variables that Calculate accepts.
        /// </summary>
        List<string> GetNames();
        /// <summary>
        /// Value of the variable over the period from beginDate to endDate.
        /// </summary>
        decimal Calculate(string variableName, DateTime beginDate, DateTime endDate, IDbTransaction transaction);
    }
}
