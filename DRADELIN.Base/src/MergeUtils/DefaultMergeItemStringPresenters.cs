/*
 * Supplies display-string functions for five merge item types and hands each one to the shared
 * MergeItemStringPresentersFactory singleton through Register. Each function returns an empty
 * string, never null, when the item or the property it shows is null.
 */
namespace DRADELIN.Base.MergeUtils
{
	using global::System;
	using DRADELIN.Base.Classes;

	public static class DefaultMergeItemStringPresenters
	{
		public static void Register()
		{
			MergeItemStringPresentersFactory.Instance.RegisterStringPresenter<Fio>(FioStringPresenter);
			MergeItemStringPresentersFactory.Instance.RegisterStringPresenter<Address>(AddressStringPresenter);
			MergeItemStringPresentersFactory.Instance.RegisterStringPresenter<DriverLicence>(DriverLicenceStringPresenter);
			MergeItemStringPresentersFactory.Instance.RegisterStringPresenter<JobPlace>(JobPlaceStringPresenter);
			MergeItemStringPresentersFactory.Instance.RegisterStringPresenter<ContactPerson>(ContactPersonStringPresenter);
		}

		/// <summary>
		/// A non-empty Result wins. Otherwise Source is shown, and a null item with a null Source
		/// gives "".
		/// </summary>
		public static string FioStringPresenter(Fio item)
		{
			if (!string.IsNullOrEmpty(item?.Result))
			{
				return item.Result;
			}

			return item?.Source ?? "";
		}

		/// <summary>
		/// The remaining presenters each read a single property: DisplayAddress, ShortValue or
		/// ClientName.
		/// </summary>
		public static string AddressStringPresenter(Address item)
		{
			return item?.DisplayAddress ?? "";
		}

		public static string DriverLicenceStringPresenter(DriverLicence item)
		{
			return item?.ShortValue ?? "";
		}

		public static string JobPlaceStringPresenter(JobPlace item)
		{
			return item?.ShortValue ?? "";
		}

		public static string ContactPersonStringPresenter(ContactPerson item)
		{
			return item?.ClientName ?? "";
		}
	}
}
