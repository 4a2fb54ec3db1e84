/*
 * Carries the input and output of XLModulesApi.GetReports. Json.NET ignores the request's ModuleId
 * and CurrentUser, so they never come from the client's JSON and must be set by the host;
 * GetReports rejects a call whose CurrentUser is null. The response holds one PeriodData per entry
 * of Dates, in the same order, and each PeriodInfo's Values are filled from its period's
 * statistics.
 */
namespace DRADELIN.Common.IntegrationApi.V100.Requests
{
    using System;
    using System.Collections.Generic;
    using OBBELOR.Libs;
    using Tortalor.Aquilon2.Core;
    using DRADELIN.Base;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc;
    using DRADELIN.Base.Common.BaseObjects;
    using DRADELIN.Base.Contracts;
    using DRADELIN.Base.Documents;
    using DRADELIN.Base.FinTech.PaymentGraph;
    using DRADELIN.Base.Money;
    using DRADELIN.Base.Clients;
    using DRADELIN.Base.Dogovors;
    using DRADELIN.Base.Operations;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Core;
    using DRADELIN.Common.Contracts.Processor;
    using DRADELIN.Common.IntegrationApi.V100.Dto;
    using static Reports;

    /// <summary>
    /// Входные параметры для запроса получения отчетов от ЦУС
    /// </summary>
    public class GetReportsInputRequest : ICurrentUser
    {
        /// <summary>
        /// Идентификатор модуля, из которого выполняется запрос
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string ModuleId { get; set; }

        /// <summary>
        /// Текущий пользователь
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public User CurrentUser { get; set; }


        /// <summary>
        /// The default -1 is passed on to PeriodData by GetReports when the client sends no
        /// FilialId.
        /// </summary>
        public long FilialId { get; set; } = -1;
        /// <summary>
        /// If both dates keep this default they share month and year, so GetReports builds a single
        /// period from them.
        /// </summary>
        public DateTime BeginDate { get; set; } = DateTime2.MinSystemDate;
        public DateTime EndDate { get; set; } = DateTime2.MinSystemDate;
    }

    /// <summary>
    /// Выходные параметры для запроса получения отчетов
    /// </summary>
    public class GetReportsResponceDto
    {
        /// <summary>
        /// Данные по периодам
        /// </summary>
        public List<PeriodData> Periods { get; set; }

        /// <summary>
        /// Даты периодов со значениями статистики
        /// </summary>
        public List<PeriodInfo> Dates { get; set; }
    }
}
