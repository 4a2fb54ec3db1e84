/*
 * Maps collateral types and states to the Russian labels shown to users. Any value without a case,
 * including None, gets the same fallback label.
 */
namespace DRADELIN.Base.Collaterals.Extensions
{
    public static class CollateralExtensions
    {
		public static string ToBaseViewRepresentation(this CollateralTypes instance)
		{
			switch (instance)
			{
				case CollateralTypes.Auto: return "Движимое имущество";
				case CollateralTypes.Realty: return "Недвижимость";
				case CollateralTypes.Electronics: return "Электроника и бытовая техника";
				case CollateralTypes.Jewelery: return "Ювелирные украшения";
				case CollateralTypes.Watch: return "Часы";
				case CollateralTypes.Other: return "Прочее";

				default: return "Не задано";
			}
		}

		/// <summary>
		/// States follow the same pattern and share the fallback label used for types.
		/// </summary>
		public static string ToBaseViewRepresentation(this CollateralStates instance)
		{
			switch (instance)
			{
				case CollateralStates.Pawned: return "В залоге";
				case CollateralStates.Selling: return "В продаже";
				case CollateralStates.Sold: return "Продан";
				case CollateralStates.Defected: return "Брак";
				case CollateralStates.Fixing: return "В ремонте";
				case CollateralStates.Utilized: return "Утилизирован";

				default: return "Не задано";
			}
		}

    }
}
