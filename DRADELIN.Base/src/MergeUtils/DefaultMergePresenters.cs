/*
 * Installs a strategy on the merge presenters factory that maps a merge type code to a presenter
 * type name read from the requests config.
 */
namespace DRADELIN.Base.MergeUtils
{
	using global::System;
	using DRADELIN.Base;
	using DRADELIN.Base.Modules.Configs.Requests;

	public static class DefaultMergePresenters
	{
		public static void Register()
		{
			MergePresentersFactory.Instance.SetCurrentPresenterStrategy(CurrentPresenterStrategy);
		}

		public static string CurrentPresenterStrategy(string mergType)
		{
			// Only this exact, case-sensitive code is handled; every other code, including null,
			// yields null.
			if (mergType == "RequestClient")
			{
				return RequestsConfig.Instance.ClientMergePresenterType;
			}

			return null;
		}
	}
}
