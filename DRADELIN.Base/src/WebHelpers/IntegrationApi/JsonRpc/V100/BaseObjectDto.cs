using System;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    /// <summary>
    /// Базовый объект в запросах и ответах API: тип, идентификатор, имя и дата.
    /// </summary>
    public class BaseObjectDto : IBaseObject, IBaseObject<long>
    {
        public long BaseObjectId { get; set; }

        public BaseObjectTypes BaseObjectType { get; set; }

        public string BaseObjectName { get; set; }

        public DateTime BaseObjectDate { get; set; }
    }
}
