/*
 * Serializes the CircleCheckConfig module settings with the shared date-format JSON settings and
 * writes the result to the "CircleCheckConfig" configuration value.
 */
using RennoLio;
using Newtonsoft.Json;
namespace DRADELIN.Common.DbMigrations.Config
{
	public static partial class Actual
	{
		/// <summary>
		/// переинициализация из Modules.CircleCheckConfig
		/// </summary>
		/// <param name="transaction"></param>
		public static void InitCircleCheckConfig(System.Data.IDbTransaction transaction = null)
		{
			string jsonStr = JsonConvert.SerializeObject(RennoLio.Config.Modules.CircleCheckConfig, DRADELIN.Base.Config.JsonDateFormatSettings);
			DRADELIN.Base.Config.SetConfigurationValue("CircleCheckConfig", jsonStr,  null);
		}
	}
}
