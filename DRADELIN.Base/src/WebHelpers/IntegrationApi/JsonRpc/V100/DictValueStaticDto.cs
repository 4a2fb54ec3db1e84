/*
 * Carries one dictionary entry: its title, code, colour code, index and whether it is a system
 * value.
 */
using System;


namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    public class DictValueStaticDto
    {
        public string Title { get; set; }
        public bool IsSystem { get; set; }
        public string Code { get; set; }
        public string ColorCode { get; set; }
        public long Index { get; set; }
    }
}
