using Newtonsoft.Json;
using DRADELIN.Services.PaymentServices.Acquirinq;

namespace DRADELIN.Services.PersonalAccount.Models

{
    /// <summary>
    /// Тип операции в личном кабинете
    /// </summary>
    public enum AccountOperation
    {
        /// <summary>
        /// None = 0 is the default value for an operation.
        /// </summary>
        None,
        AccountPing,
        AccountSendSms,
        AccountVerificationSmsCode,
        AccountLogout,
        Acquiring
    }
}
