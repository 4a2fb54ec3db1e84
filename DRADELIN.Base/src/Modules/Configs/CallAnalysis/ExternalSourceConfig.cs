using System.Collections.Generic;
using DRADELIN.Base.CallAnalysis;
using DRADELIN.Base.Services.Interaction.CallAnalysis;

namespace DRADELIN.Base.Modules.Configs.CallAnalysis
{
    /// <summary>
    /// An outside source of calls for analysis (a CRM account).
    /// </summary>
    public class ExternalSourceConfig
    {
        public bool Enabled { get; set; }

        /// <summary> Kind of the source; null when not chosen </summary>
        public CallAnalysisExternalSourcesTypes? ExType { get; set; }

        public string BaseURL { get; set; } = "";

        public string Token { get; set; } = "";
    }

    /// <summary>
    /// How the report fields of one analysis prompt map to the fields of a call analysis.
    /// </summary>
    public class FieldsMapping
    {
        public string PromptID { get; set; } = "";

        public List<FieldMappingConfig> Mappings { get; set; } = new List<FieldMappingConfig>();
    }
}
