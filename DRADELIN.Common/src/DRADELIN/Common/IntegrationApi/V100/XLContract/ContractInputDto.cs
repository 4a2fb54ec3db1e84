/*
 * Holds the common input of contract API calls: the contract id, defaulting to -1, plus the module
 * and user, which Json.NET never reads from the request.
 */
namespace DRADELIN.Common.IntegrationApi.V100.XLContract
{
    using Tortalor.Aquilon2.Core;
    using Newtonsoft.Json;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc;

    public class ContractInputDto : ICurrentUser
    {
        /// <summary>
        /// Идентификатор модуля, из которого выполняется запрос
        /// </summary>
        [JsonIgnore]
        public string ModuleId { get; set; }

        /// <summary>
        /// Текущий пользователь
        /// </summary>
        [JsonIgnore]
        public User CurrentUser { get; set; }

        /// <summary>
        /// Id договора
        /// </summary>
        public long ContractId { get; set; } = -1;
    }
}
