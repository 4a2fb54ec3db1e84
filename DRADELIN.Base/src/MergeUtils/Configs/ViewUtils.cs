/*
 * Maps each merge operation type to its Russian display label; any value outside the three handled
 * cases throws NotSupportedException.
 */
namespace DRADELIN.Base.MergeUtils.Configs
{
	using global::System;

	public static class ViewUtils
	{
		public static string ToBaseViewRepresentation(this MergeOperationTypes instance)
		{
			switch (instance)
			{
				case MergeOperationTypes.Auto:
					return "Автоматический";
				case MergeOperationTypes.Recomended:
					return "Рекомендованный";
				case MergeOperationTypes.Manual:
					return "Ручной";
				default:
					throw new NotSupportedException();
			}
		}
	}
}
