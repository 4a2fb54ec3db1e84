/*
 * Carries one dictionary entry, and a list of entries, as returned by the dictionary methods. The
 * string fields start empty, so unused fields serialize as empty strings. Values has no default
 * and stays null until it is set.
 */
namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V500.Dto
{
	public class DictValueDTO
	{
		public long Id { get; set; }

		public string Title { get; set; } = "";

		public string ShortTitle { get; set; } = "";

		public string Code { get; set; } = "";

		public string Group { get; set; } = "";

		public string ResourceUrl { get; set; } = "";

		public string Value1 { get; set; } = "";

		public string Value2 { get; set; } = "";

		public string Value3 { get; set; } = "";

		public string Value4 { get; set; } = "";

		public string Value5 { get; set; } = "";

		public string Value6 { get; set; } = "";
	}

	public class GetDictValuesOutputDto
	{
		public System.Collections.Generic.List<DictValueDTO> Values { get; set; }
	}
}
