using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using Tortalor.WebSite;
using EverestListData;
using MiscTools;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using DRADELIN.Base.Blocks;
using DRADELIN.Base.Blocks.AddServices;
using DRADELIN.Base.Blocks.Stocks;
using DRADELIN.Base.Blocks.Stocks.BaseUserTypes;
using DRADELIN.Base.Blocks.Stocks.BaseUserTypes.Dto;
using DRADELIN.Base.Blocks.Stocks.Mirerel.Shop;
using DRADELIN.Base.CalcSchemas;
using DRADELIN.Base.CalcStocks;
using DRADELIN.Base.Calculations.HistoryPrices.Config;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Clients.Config;
using DRADELIN.Base.Common.Sqls;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Contracts.Config;
using DRADELIN.Base.Contracts.Dto;
using DRADELIN.Base.Contracts.Dto.JsonRpc.V100;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Echo;
using DRADELIN.Base.Finances;
using DRADELIN.Base.HistoryPrices.Dto;
using DRADELIN.Base.IntegrationStocks;
using DRADELIN.Base.IntegrationStocks.Mirerel.Shop;
using DRADELIN.Base.Log;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Modules.DdlObjDataTypeHelper;
using DRADELIN.Base.Modules.DownloadDataHandler.DataTypes.Dto;
using DRADELIN.Base.Money;
using DRADELIN.Base.NotificationSchemas;
using DRADELIN.Base.OperationsExchange.Dto;
using DRADELIN.Base.Persons;
using DRADELIN.Base.RequestSchemaModules;
using DRADELIN.Base.ReviewModules;
using DRADELIN.Base.Schemas;
using DRADELIN.Base.Security;
using DRADELIN.Base.Tasks.Tariff;
using DRADELIN.Base.TasksExecutionManager;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Validation;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseObjects;
using DRADELIN.Services.Contracts.Config;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.Calculations
{
    /// <summary>
    /// Holds no members. The using list pulls in most of the calculation, contract, client and
    /// stock namespaces, so helpers placed here can reach them without further imports.
    /// </summary>
    public class CalculationsUtils
    {
    }
}
