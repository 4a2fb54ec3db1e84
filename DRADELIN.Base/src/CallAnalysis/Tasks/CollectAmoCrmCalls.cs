/*
 * Synchronises call data from up to three external source configs. Null or disabled sources are
 * skipped, and an amoCRM source gets a processor built from its base URL and token, which is then
 * run. The last-sync time is written after the loop even when no source ran.
 */
using DRADELIN.Base.Modules.Configs.CallAnalysis;
using DRADELIN.Base.Services.Interaction.CallAnalysis;
using System;
using System.Collections.Generic;

namespace DRADELIN.Base.CallAnalysis.Tasks
{
    public class CollectAmoCrmCalls
    {
        public static void Run()
        {
            var sources = new List<ExternalSourceConfig>()
            {
                CallAnalysisConfig.Instance.ExternalSourceConfig1,
                CallAnalysisConfig.Instance.ExternalSourceConfig2,
                CallAnalysisConfig.Instance.ExternalSourceConfig3,
            };

            foreach (var source in sources)
            {
                if(source is null) continue;            
                if(source?.Enabled == false) continue;    
                // A source with no type set, or with a type other than amoCRM, is passed over
                // without any action.
                if (!(source.ExType is null))
                {
                    switch (source.ExType.Value)
                    {
                        case CallAnalysisExternalSourcesTypes.amoCRM:
                        {
                            var synchronizer = new Integration.AmoCRM.CallAnalysis.Processor(source.BaseURL,source.Token);
                            synchronizer.Run();
                            break;
                        }
                    }
                }
            }
            CallAnalysisConfig.Instance.DateLastExternalDataSync = DateTime.Now;
        }
    }
}
