/*
 * Extends BaseObjectDto with two extra long, bool and string values each. The two strings start
 * empty rather than null.
 */
namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    public class ExtendBaseObjectDto : BaseObjectDto
    {
        public long LongParamValue { get; set; }
        public long LongParamValue2 { get; set; }
        public bool BoolParamValue { get; set; }
        public bool BoolParamValue2 { get; set; }
        public string StringParamValue { get; set; } = "";
        public string StringParamValue2 { get; set; } = "";
    }
}
