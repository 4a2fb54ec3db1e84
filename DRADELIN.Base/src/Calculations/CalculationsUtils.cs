/*
 * Declares CalculationsUtils, a public class in the DRADELIN.Base.Calculations namespace. It has
 * no fields, properties or methods, so it adds only a type name that other code can reference or
 * derive from.
 */
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Log;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Money;
using DRADELIN.Base.Security;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Validation;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.Calculations
{
    public class CalculationsUtils
    {
    }
}
