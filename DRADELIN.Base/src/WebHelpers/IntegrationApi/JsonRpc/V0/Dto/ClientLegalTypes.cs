namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto
{
    /// <summary>
    ///     Юридический тип клиента
    /// </summary>
    public enum ClientLegalTypes
    {
        /// <summary>
        /// Person is 0 and is the default value.
        /// </summary>
        Person,
        Entrepreneur,
        Legal
    }
}
