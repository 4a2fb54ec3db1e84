namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto
{
    /// <summary>
    /// Тип клиента
    /// </summary>
    public enum ClientTypes
    {
        /// <summary>
        /// Contact is 0 and is the default value.
        /// </summary>
        Contact,
        ContrAgent
    }
}
