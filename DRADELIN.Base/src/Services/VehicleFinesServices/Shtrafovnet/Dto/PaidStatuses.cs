namespace DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto
{
    /// <summary>
    /// Статус оплаты Административного штрафа
    /// </summary>
    public enum PaidStatuses
    {
        /// <summary>
        /// Unpaid is 0 and is the default value.
        /// </summary>
        Unpaid = 0,

        PartionallyPaid = 1,

        Paid = 2,

        Canceled = 3
    }
}
